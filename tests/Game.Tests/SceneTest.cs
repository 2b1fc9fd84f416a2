using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using UnityEngine;
using Xunit;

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

    /// <summary>Runs frames until the player's ship has registered its parts and components.</summary>
    protected static FO_Ship ReadyPlayerShip()
    {
        FO_Ship ship = Instance.ActiveShip;
        for (int i = 0; i < 600 && ship.Weapons.Count == 0; i++)
            Frames(1);
        Assert.NotEmpty(ship.Weapons);
        return ship;
    }

    /// <summary>An enemy ship as the game makes one (the prefab, a generated part), finalized at a position.</summary>
    protected static FO_EnemyShip PlaceEnemy(Vector3 position, int partCount = 1)
    {
        FO_EnemyShip enemy = UnityEngine.Object.Instantiate(GamePrefabs.EnemyShip, position, Quaternion.identity);
        List<FO_PG_ShipPart> parts = new List<FO_PG_ShipPart>();
        for (int i = 0; i < partCount; i++)
        {
            FO_PG_ShipPart part = FO_PG_ShipPart.Generate(new FO_ShipPart_Details(11 + i, 0, FO_PartBuildType.SurfaceOfRevolution_Standard));
            enemy.PartManager.AddPart(part, new Vector3(8f * i, 0f, 0f));
            part.gameObject.SetActive(true);
            parts.Add(part);
        }
        for (int i = 0; i < 600 && parts.Any(p => !p.IsInitialized); i++)
            Frames(1);
        Assert.All(parts, p => Assert.True(p.IsInitialized));
        enemy.SetMaterialMode(FO_PartConfiguration.Travel);
        enemy.FinalizeEnemyShip();
        Frames(1);
        return enemy;
    }

    /// <summary>Moves the mouse onto a world point, as a player keeps the cursor on the target.</summary>
    protected static void AimAt(Vector3 world)
    {
        Vector3 screen = Camera.main.WorldToScreenPoint(world);
        Run("mouse " + screen.x.ToString(CultureInfo.InvariantCulture) + " " + screen.y.ToString(CultureInfo.InvariantCulture));
    }
}
