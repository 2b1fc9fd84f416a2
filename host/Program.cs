using System;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Text;
using System.Threading;
using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// The start: does the Unity player's part. Builds the scene, runs frames and turns typed commands
/// into keyboard and mouse input (see README for the commands).
/// </summary>
public static class Program
{
    public static int Main(string[] args)
    {
        Debug.Echo = true;
        GameScene.Build();
        Run(Console.In, Console.Out);
        return 0;
    }

    /// <summary>Reads commands until the end of input, `quit` or Application.Quit.</summary>
    public static void Run(TextReader input, TextWriter output)
    {
        string line;
        while (!EngineHost.QuitRequested && (line = input.ReadLine()) != null)
        {
            try
            {
                if (!Execute(line.Trim(), output))
                    break;
            }
            catch (Exception e)
            {
                output.WriteLine("error: " + e.Message);
            }
        }
    }

    /// <summary>Runs one command; false when the game should stop.</summary>
    public static bool Execute(string line, TextWriter output)
    {
        string[] words = line.Split(' ', StringSplitOptions.RemoveEmptyEntries);
        if (words.Length == 0 || words[0].StartsWith("#"))
            return true;
        string rest = words.Length > 1 ? line.Substring(line.IndexOf(' ') + 1).Trim() : string.Empty;
        switch (words[0].ToLowerInvariant())
        {
            case "frames":
                Frames(int.Parse(words[1], CultureInfo.InvariantCulture));
                break;
            case "hold":
                Input.SetKey(Key(rest), true);
                break;
            case "release":
                Input.SetKey(Key(rest), false);
                break;
            case "press":
                Input.SetKey(Key(rest), true);
                Frames(1);
                Input.SetKey(Key(rest), false);
                break;
            case "mouse":
                Input.SetMousePosition(words.Length == 3 && float.TryParse(words[1], NumberStyles.Float, CultureInfo.InvariantCulture, out float x)
                    ? new Vector3(x, float.Parse(words[2], CultureInfo.InvariantCulture), 0f)
                    : UICentre(rest));
                break;
            case "scroll":
                Input.SetScroll(float.Parse(words[1], CultureInfo.InvariantCulture));
                Frames(1);
                break;
            case "show":
                output.Write(rest.Length == 0 ? ShowScreen() : ShowObject(rest));
                break;
            case "quit":
                return false;
            default:
                output.WriteLine("unknown command: " + words[0]);
                break;
        }
        return !EngineHost.QuitRequested;
    }

    /// <summary>Runs n frames of the stand-in's fixed step.</summary>
    public static void Frames(int n)
    {
        for (int i = 0; i < n && !EngineHost.QuitRequested; i++)
        {
            EngineHost.Step();
            WaitForWorkers();
        }
    }

    /// <summary>
    /// A player's frame takes real time, in which the part library's and the connection builder's
    /// worker threads get through their queues; here a frame takes none, so each frame waits for them.
    /// </summary>
    static void WaitForWorkers()
    {
        foreach (MonoBehaviour worker in new MonoBehaviour[] { FO_PartLibrary.Instance, FO_ConnectionBuilder.Instance })
        {
            if (worker != null && worker.Get("_builderThread") is Thread thread && !thread.Join(10000))
                Debug.LogWarning(worker.GetType().Name + " is still building after 10 s; the frame goes on without it");
        }
    }

    static KeyCode Key(string name)
    {
        KeyCode key = Input.ParseKey(name);
        if (key == KeyCode.None)
            throw new ArgumentException("unknown key " + name);
        return key;
    }

    static Vector3 UICentre(string name)
    {
        GameObject target = GameScene.Find(name);
        RectTransform rect = target != null ? target.GetComponent<RectTransform>() : null;
        if (rect == null)
            throw new ArgumentException("no UI element named " + name);
        Rect screen = rect.ScreenRect;
        return new Vector3(screen.center.x, screen.center.y, 0f);
    }

    /// <summary>The stand-in for the screen: every visible HUD text and bar (the scene names bars *Bar).</summary>
    public static string ShowScreen()
    {
        StringBuilder text = new StringBuilder();
        foreach (Graphic graphic in UnityEngine.Object.FindObjectsOfType<Graphic>().Where(g => g.isActiveAndEnabled))
        {
            if (graphic is Text label && !string.IsNullOrEmpty(label.text))
                text.AppendLine(graphic.name + ": " + label.text.Replace("\n", " / "));
            else if (graphic is Image image && graphic.name.EndsWith("Bar"))
                text.AppendLine(graphic.name + ": " + image.fillAmount.ToString("0.00", CultureInfo.InvariantCulture));
        }
        return text.ToString();
    }

    /// <summary>One object's position, rotation, velocity and children.</summary>
    public static string ShowObject(string name)
    {
        GameObject target = GameScene.Find(name);
        if (target == null)
            return "no object named " + name + "\n";
        StringBuilder text = new StringBuilder();
        Transform transform = target.transform;
        text.AppendLine(target.name + (target.activeInHierarchy ? "" : " (inactive)"));
        text.AppendLine("  position " + transform.position + "  rotation " + transform.eulerAngles);
        Rigidbody body = target.GetComponent<Rigidbody>();
        if (body != null)
            text.AppendLine("  velocity " + body.velocity + "  angular " + body.angularVelocity);
        foreach (Transform child in transform)
            text.AppendLine("  child " + child.name);
        return text.ToString();
    }
}
