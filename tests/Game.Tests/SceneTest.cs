using System;
using System.Collections.Generic;
using System.IO;
using UnityEngine;

/// <summary>
/// Base of the tests that run a job from the start: builds the scene through the host's own code,
/// feeds commands as the host reads them, and collects every error the game logs.
/// </summary>
public abstract class SceneTest : IDisposable
{
    protected readonly List<string> Errors = new List<string>();

    protected SceneTest()
    {
        EngineHost.Reset();
        Application.logMessageReceived += OnLog;
        GameScene.Build();
    }

    public virtual void Dispose()
    {
        Application.logMessageReceived -= OnLog;
        EngineHost.Reset();
    }

    void OnLog(string condition, string stackTrace, LogType type)
    {
        if (type == LogType.Error || type == LogType.Exception || type == LogType.Assert)
            Errors.Add(condition + "\n" + stackTrace);
    }

    /// <summary>Runs host commands, one a line (see README).</summary>
    protected static string Run(params string[] lines)
    {
        StringWriter output = new StringWriter();
        foreach (string line in lines)
            Program.Execute(line, output);
        return output.ToString();
    }

    protected static void Frames(int n) { Program.Frames(n); }

    protected static GameObject Find(string name) { return GameScene.Find(name); }

    protected static FO_InstanceData Instance { get { return FO_InstanceData.Instance; } }
}
