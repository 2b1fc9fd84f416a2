/*
 * Checks procedural part generation in a scene built anew for every test. The constructor
 * subscribes to Application.logMessageReceived and calls GameScene.Build, and Dispose unsubscribes
 * and calls EngineHost.Reset. Because xUnit makes a new instance per test, each fact gets its own
 * scene and error list. Queued generation, such as part and connection-pair meshes, is driven by
 * RunUntil, which steps the host one frame at a time until a condition holds. Facts cover seeded
 * parts repeating exactly, the part library's cache, connection pairs and their re-requests,
 * thruster housings, hard-edged cut-outs, enemy copies, part centring, component details and
 * region seeds. Most end by asserting that no error was logged.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using Xunit;

/// <summary>
/// Part generation: parts of both build types from seeds, the part library's cache, connection
/// pairs, thruster housings and region part seeds, in the scene the host builds.
/// </summary>
public class PartGenerationTests : IDisposable
{
    /// <summary>
    /// Error, exception and assert entries, each with its stack trace. They are joined into the
    /// failure message of the error checks.
    /// </summary>
    readonly List<string> _errors = new List<string>();

    public PartGenerationTests()
    {
        // Subscribed before Build, so errors logged while the scene is built are collected too.
        Application.logMessageReceived += OnLog;
        GameScene.Build();
    }

    public void Dispose()
    {
        // Unsubscribed before the reset, so this instance's handler sees nothing from tearing down
        // the scene.
        Application.logMessageReceived -= OnLog;
        EngineHost.Reset();
    }

    void OnLog(string message, string stackTrace, LogType type)
    {
        // Warnings and plain log messages are ignored.
        if (type == LogType.Error || type == LogType.Exception || type == LogType.Assert)
            _errors.Add(type + ": " + message + " " + stackTrace);
    }

    /// <summary>
    /// Checks done before each step, so a condition already true costs no frames. After maxFrames
    /// steps it checks once more and fails; with 300 frames and no success the message is "not done
    /// after 300 frames".
    /// </summary>
    static void RunUntil(Func<bool> done, int maxFrames = 600)
    {
        for (int i = 0; i < maxFrames && !done(); i++)
            EngineHost.Step();
        Assert.True(done(), "not done after " + maxFrames + " frames");
    }

    static FO_PG_ShipPart BuildPart(int seed, FO_PartBuildType type)
    {
        // Generates and then waits until the part is initialized, for at most the default 600
        // frames.
        FO_PG_ShipPart part = FO_PG_ShipPart.Generate(seed, type);
        RunUntil(() => part.IsInitialized);
        return part;
    }

    [Theory]
    [InlineData(FO_PartBuildType.SurfaceOfRevolution_Standard)]
    [InlineData(FO_PartBuildType.SurfaceOfRevolution_HardEdge_8)]
    public void Part_FromSeed_HasMeshConnectionsAndManagers_AndRepeats(FO_PartBuildType type)
    {
        FO_PG_ShipPart part = BuildPart(4242, type);

        Mesh mesh = part.Filter.sharedMesh;
        Assert.True(mesh.vertexCount > 0);
        Assert.True(mesh.triangles.Length >= 3);
        Assert.NotEmpty(part.Connections);
        // Every connection has its own component manager, so the two counts match.
        Assert.Equal(part.Connections.Count, part.ComponentManagers.Count);
        Assert.NotNull(part.IntersectObject);

        // The handler stays subscribed through the reset below, so errors from both scenes gather
        // in this one list.
        Assert.True(_errors.Count == 0, string.Join("\n", _errors));

        // The same seed again, in a new scene with a new library (so it is generated anew), gives the same mesh.
        Vector3[] a = mesh.vertices;
        // The same teardown and build that Dispose and the constructor do, here in the middle of
        // one test.
        EngineHost.Reset();
        GameScene.Build();
        FO_PG_ShipPart again = BuildPart(4242, type);
        Mesh meshAgain = again.Filter.sharedMesh;
        // A different mesh object shows the second part was generated again, not handed the first
        // mesh.
        Assert.NotSame(mesh, meshAgain);
        Vector3[] b = meshAgain.vertices;
        Assert.Equal(a.Length, b.Length);
        // Vector3.Equals compares each component exactly, unlike Unity's == with its small
        // tolerance, so the vertices must match exactly.
        for (int i = 0; i < a.Length; i++)
            Assert.True(a[i].Equals(b[i]), "vertex " + i + " differs");
        Assert.True(_errors.Count == 0, string.Join("\n", _errors));
    }

    [Fact]
    public void Part_SideConnections_EachHasItsMirror()
    {
        // Side areas past 180 degrees copy their mirror's, so every normal has one mirrored across x = 0.
        FO_PG_ShipPart part = BuildPart(4242, FO_PartBuildType.SurfaceOfRevolution_Standard);
        foreach (FO_PG_Connection connection in part.Connections)
        {
            // Mirroring negates x only. A normal (0.7, 0, 0.7) needs a connection within 0.05 of
            // (-0.7, 0, 0.7); a normal with x = 0 matches itself.
            Vector3 mirror = Vector3.Scale(connection.Normal, new Vector3(-1f, 1f, 1f));
            Assert.Contains(part.Connections, c => (c.Normal - mirror).magnitude < 0.05f);
        }
    }

    [Fact]
    public void PartLibrary_ServesASecondRequestOfTheSameSeedFromTheCache()
    {
        // Building seed 77 once fills the library's entry for that seed.
        FO_PG_ShipPart first = BuildPart(77, FO_PartBuildType.SurfaceOfRevolution_Standard);

        // As FO_RegionData.Initialize does: generate and rebuild at once, no frames between.
        FO_PG_ShipPart second = FO_PG_ShipPart.Generate(77, FO_PartBuildType.SurfaceOfRevolution_Standard);
        second.Rebuild();

        // No frame has been stepped since Rebuild, so an unqueued, initialized part must have been
        // served at once.
        Assert.False(FO_PartLibrary.IsQueued(second));
        Assert.True(second.IsInitialized);
        // The very same mesh object, shared from the cache.
        Assert.Same(first.Filter.sharedMesh, second.Filter.sharedMesh);
        Assert.Equal(first.Connections.Count, second.Connections.Count);
        Assert.True(_errors.Count == 0, string.Join("\n", _errors));
    }

    [Fact]
    public void PartLibrary_APartAskedForItsLookBeforeItsFirstRebuild_GetsCollisionShapes()
    {
        // A part not yet started (inactive) is given a configuration, which asks the library for its
        // visual mesh alone; the library's entry for the seed then exists without collision shapes.
        FO_PG_ShipPart part = FO_PG_ShipPart.Generate(31, FO_PartBuildType.SurfaceOfRevolution_Standard);
        // Deactivated at once, so the part has not started when its configuration is set.
        part.gameObject.SetActive(false);
        part.SetPartConfiguration(FO_PartConfiguration.Build);
        RunUntil(part.IsMeshAssigned);

        // Shown, it starts and rebuilds.
        part.gameObject.SetActive(true);
        RunUntil(() => part.IsInitialized);
        // The first library entry lacked collision shapes, yet the started part must still get
        // physics colliders.
        Assert.NotEmpty(part.GetPhysicsColliders());
        Assert.True(_errors.Count == 0, string.Join("\n", _errors));
    }

    /// <summary>As the enemy builder: the best facing connections of two parts set apart along them, and a pair between them.</summary>
    static FO_PG_ConnectionPair NewPair(out FO_PG_ShipPart other)
    {
        FO_PG_ShipPart part = BuildPart(11, FO_PartBuildType.SurfaceOfRevolution_Standard);
        other = BuildPart(12, FO_PartBuildType.SurfaceOfRevolution_Standard);

        // Each part's connection facing the other part's side is chosen before the parts are
        // turned.
        FO_PG_Connection conA = part.FindBestConnection(Vector3.right);
        FO_PG_Connection conB = other.FindBestConnection(Vector3.left);
        // Each part is turned so its chosen normal points exactly at the other part, and the parts
        // are set 40 apart along x.
        part.transform.rotation = Quaternion.FromToRotation(conA.Normal, Vector3.right);
        other.transform.rotation = Quaternion.FromToRotation(conB.Normal, Vector3.left);
        part.transform.position = Vector3.left * 20f;
        other.transform.position = Vector3.right * 20f;

        // The third argument is the distance between the two connections, measured after the parts
        // were moved.
        return FO_PG_ConnectionPair.Instantiate(new FO_PG_ConnectionPair_Details(conA, conB,
            (conA.transform.position - conB.transform.position).magnitude));
    }

    [Fact]
    public void ConnectionPair_BetweenTwoParts_HasAMesh()
    {
        FO_PG_ConnectionPair pair = NewPair(out _);
        // Rebuild comes first, so the mesh read next is the one shown while the request is queued.
        pair.Rebuild();
        Mesh temporary = pair.Filter.sharedMesh;
        RunUntil(() => pair.IsInitialized);

        // The builder's visual mesh has replaced the temporary one shown while it was queued.
        Mesh mesh = pair.Filter.sharedMesh;
        Assert.NotNull(mesh);
        Assert.NotSame(temporary, mesh);
        Assert.True(mesh.vertexCount > 0);
        Assert.True(mesh.triangles.Length >= 3);
        Assert.True(_errors.Count == 0, string.Join("\n", _errors));
    }

    [Fact]
    public void ConnectionPair_MovedTwiceBeforeItsMeshIsBuilt_GetsTheMeshOfItsLastPose()
    {
        FO_PG_ConnectionPair pair = NewPair(out FO_PG_ShipPart other);
        pair.Rebuild();
        RunUntil(() => pair.IsInitialized);
        Mesh before = pair.Filter.sharedMesh;

        // A part moves on while the visual mesh asked for at its last place is still queued.
        FO_ConnectionRequestDetails visual = new FO_ConnectionRequestDetails(FO_ConnectionPairDetailLevel.Visual, pair.GetPartConfiguration());
        other.transform.position += Vector3.up * 2f;
        FO_ConnectionBuilder.Request(pair, visual);
        // After the second move the other part is 4 above where the pair was built, against 2 at
        // the first request.
        other.transform.position += Vector3.up * 2f;
        FO_ConnectionBuilder.Request(pair, visual);
        // Waits up to 300 frames for the shown mesh to change.
        RunUntil(() => pair.Filter.sharedMesh != before, 300);

        // The expected vertices come from the pair's details at the final pose, so the shown mesh
        // must come from the last request, not the earlier one.
        Vector3[] expected = FO_Generation_ConnectionPair.GenerateVisualMeshInfo(pair.Details,
            new FO_Generation_ConnectionPair.LocalizedConnectionDetails(pair.Details.ConnectionA, pair.Details.ConnectionB)).Generate().vertices;
        Assert.Equal(expected, pair.Filter.sharedMesh.vertices);
        Assert.True(_errors.Count == 0, string.Join("\n", _errors));
    }

    [Fact]
    public void ConnectionPair_RebuiltWhileHighlighted_IsNotTurnedInsideOutAfterwards()
    {
        FO_PG_ConnectionPair pair = NewPair(out _);
        // The pair starts in Build, the configuration it returns to below.
        pair.SetPartConfiguration(FO_PartConfiguration.Build);
        pair.Rebuild();
        RunUntil(() => pair.IsInitialized);

        // Highlighting flips the shown triangles; the rebuild puts a new, unflipped mesh in their place.
        pair.SetPartConfiguration(FO_PartConfiguration.Build_MouseOverHighlight);
        pair.Rebuild();
        RunUntil(() => pair.IsInitialized);
        // A snapshot of the triangles from the rebuild made while highlighted.
        int[] rebuilt = (int[])pair.Filter.sharedMesh.triangles.Clone();

        pair.SetPartConfiguration(FO_PartConfiguration.Build);
        // Leaving the highlight must keep these triangles as they are; flipping them again would
        // turn the new mesh inside out.
        Assert.Equal(rebuilt, pair.Filter.sharedMesh.triangles);
        Assert.True(_errors.Count == 0, string.Join("\n", _errors));
    }

    [Fact]
    public void Thruster_HousingOverTwoEngineCores_HasTriangles()
    {
        // As in the builder: the part belongs to a ship, whose part manager its component managers report to.
        FO_PG_ShipPart part = BuildPart(21, FO_PartBuildType.SurfaceOfRevolution_Standard);
        // Added to the player ship's part manager so its component managers have a ship to report
        // to.
        GameScene.Find("PlayerShip").GetComponent<FO_Ship>().PartManager.AddPart(part);
        FO_ShipComponent prefab = FO_GameData.Instance.GetComponentPrefab(FO_ShipComponentType.Engine, 1, 1);

        // A face with room for two adjacent 1x1 cores.
        FO_ComponentManager manager = null;
        foreach (FO_ComponentManager m in part.ComponentManagers)
            if (m.Grid.FindAvailableAreas(1, 2).Count > 0) { manager = m; break; }
        Assert.NotNull(manager);
        FO_ComponentPlacementOption area = manager.Grid.FindAvailableAreas(1, 2)[0];
        // Each cell gets its own 1x1 core, placed through a one-cell option, giving two adjacent
        // cores.
        foreach (FO_ComponentGridCell cell in area.Cells)
        {
            FO_ShipComponent core = UnityEngine.Object.Instantiate(prefab);
            manager.AddComponent(core, new FO_ComponentPlacementOption(new List<FO_ComponentGridCell> { cell }));
        }
        // Called once both cores are in, so one housing covers the pair.
        manager.UpdateVisuals();

        FO_ThrusterVisual housing = manager.GetComponentInChildren<FO_ThrusterVisual>();
        Assert.NotNull(housing);
        // One thruster per core.
        Assert.Equal(2, manager.Thrusters.Count);
        Mesh mesh = housing.Filter.sharedMesh;
        Assert.True(mesh.triangles.Length >= 3);
        Assert.True(_errors.Count == 0, string.Join("\n", _errors));
    }

    [Fact]
    public void HardEdge_SideAreaCutOut_EndsAtTheAreasAngles()
    {
        // Four flat faces, columns 30 degrees apart; the face through 0 degrees runs from -45 to 45
        // and holds an area from -18 to 18.
        var area = new FO_Generator_SurfaceOfRevolution.ExclusionArea(0f, 36f, -2f, 2f);
        CX_MeshInfo mesh = FO_Generator_SurfaceOfRevolution.GenerateHardEdge(10f, 1f, 1f, Mathf.PI / 6f,
            new FO_CurveFunction_SurfaceOfRevolution(1), new List<FO_Generator_SurfaceOfRevolution.ExclusionArea> { area }, 4);

        // On that face x / y runs from 1 at -45 degrees to -1 at 45, so -18 and 18 lie at 0.4 and -0.4.
        List<Vector3> loop = area.FindLoopVerts(mesh.Verts);
        Assert.NotEmpty(loop);
        foreach (Vector3 v in loop)
            Assert.True(Mathf.Abs(v.x / v.y) < 0.41f, "loop vertex " + v + " outside the area");
    }

    [Fact]
    public void Rebuild_OfAPartWithADestroyedComponent_Initializes()
    {
        FO_PG_ShipPart part = BuildPart(21, FO_PartBuildType.SurfaceOfRevolution_Standard);
        GameScene.Find("PlayerShip").GetComponent<FO_Ship>().PartManager.AddPart(part);
        // The first manager with any free 1x1 cell. Find gives null if none has one.
        FO_ComponentManager manager = part.ComponentManagers.Find(m => m.Grid.FindAvailableAreas(1, 1).Count > 0);
        FO_ShipComponent engine = UnityEngine.Object.Instantiate(FO_GameData.Instance.GetComponentPrefab(FO_ShipComponentType.Engine, 1, 1));
        manager.AddComponent(engine, manager.Grid.FindAvailableAreas(1, 1)[0]);
        // DestroyImmediate removes the engine at once, before Rebuild, rather than at the end of
        // the frame.
        UnityEngine.Object.DestroyImmediate(engine.gameObject);

        part.Rebuild();
        RunUntil(() => part.IsInitialized);
        foreach (FO_ComponentManager m in part.ComponentManagers)
            Assert.True(m.ShipComponents.TrueForAll(c => c != null), "a destroyed component is listed");
        Assert.True(_errors.Count == 0, string.Join("\n", _errors));
    }

    /// <summary>An enemy ship of two parts of a level side by side, as the enemy builder makes a design.</summary>
    static FO_PG_ShipPart[] EnemyWithParts(int level, Quaternion rotation, out FO_EnemyShip ship)
    {
        // Made from the enemy prefab at (50, 0, 0) with the given rotation.
        ship = UnityEngine.Object.Instantiate(GamePrefabs.EnemyShip, new Vector3(50f, 0f, 0f), rotation);
        FO_PG_ShipPart[] parts = new FO_PG_ShipPart[2];
        for (int i = 0; i < 2; i++)
        {
            parts[i] = FO_PG_ShipPart.Generate(new FO_ShipPart_Details(11 + i, level, FO_PartBuildType.SurfaceOfRevolution_Standard));
            // Seeds 11 and 12 are placed 20 apart along the ship's local x, at 0 and 20.
            ship.PartManager.AddPart(parts[i], new Vector3(20f * i, 0f, 0f));
            // Activated so each part starts, then the helper waits until both are initialized.
            parts[i].gameObject.SetActive(true);
        }
        RunUntil(() => parts[0].IsInitialized && parts[1].IsInitialized);
        return parts;
    }

    [Fact]
    public void EnemyCopy_OfLevelOneParts_HasTheirMeshesComponentAndPair()
    {
        FO_EnemyShip design;
        FO_PG_ShipPart[] parts = EnemyWithParts(1, Quaternion.identity, out design);
        FO_ComponentManager manager = parts[0].ComponentManagers.Find(m => m.Grid.FindAvailableAreas(1, 1).Count > 0);
        FO_ShipComponent engine = UnityEngine.Object.Instantiate(FO_GameData.Instance.GetComponentPrefab(FO_ShipComponentType.Engine, 1, 1));
        // A seed and level that differ from the defaults, so the copy must carry them over.
        engine.Seed = 5;
        engine.Level = 2;
        manager.AddComponent(engine, manager.Grid.FindAvailableAreas(1, 1)[0]);
        FO_PG_Connection conA = parts[0].FindBestConnection(Vector3.right);
        FO_PG_Connection conB = parts[1].FindBestConnection(Vector3.left);
        FO_PG_ConnectionPair pair = FO_PG_ConnectionPair.Instantiate(new FO_PG_ConnectionPair_Details(conA, conB,
            (conA.transform.position - conB.transform.position).magnitude));
        design.PartManager.AddConnectionPair(pair, false);
        pair.Rebuild();
        // The pair's mesh must exist before copying, so the copy can take it over.
        RunUntil(() => pair.IsInitialized);

        // As the actor manager spawns one.
        FO_EnemyShip copy = FO_EnemyShip.Generate(design);
        Assert.Equal(2, copy.PartManager.Parts.Count);
        for (int i = 0; i < 2; i++)
            Assert.Same(parts[i].Filter.sharedMesh, copy.PartManager.Parts[i].Filter.sharedMesh);
        // Assert.Single fails unless there is exactly one core and returns it.
        FO_EngineCore copiedEngine = Assert.Single(copy.PartManager.FindEngineCores());
        Assert.Equal((5, 2), (copiedEngine.Seed, copiedEngine.Level));
        Assert.Single(copy.PartManager.ConnectionPairs);
        Assert.True(_errors.Count == 0, string.Join("\n", _errors));
    }

    [Fact]
    public void PartManager_OfATurnedShip_CentresItsPartsInItsOwnSpace()
    {
        FO_EnemyShip ship;
        FO_PG_ShipPart[] parts = EnemyWithParts(0, Quaternion.Euler(0f, 90f, 0f), out ship);
        // Waits until the part manager reports it is no longer building.
        RunUntil(() => !ship.PartManager.IsBuilding);
        // Parts added at local x 0 and 20 have their midpoint, 10, moved to the origin, giving -10
        // and 10. The 90-degree turn of the ship does not matter, since this is the ship's own
        // space.
        Assert.True((parts[0].transform.localPosition - new Vector3(-10f, 0f, 0f)).magnitude < 0.01f, "first part at " + parts[0].transform.localPosition);
        Assert.True((parts[1].transform.localPosition - new Vector3(10f, 0f, 0f)).magnitude < 0.01f, "second part at " + parts[1].transform.localPosition);
    }

    [Fact]
    public void Component_FromItsDetails_KeepsSeedAndLevel()
    {
        // As the builder makes a component from an inventory entry's details.
        FO_ShipComponent_Details details = new FO_ShipComponent_Details(5, 2, 1, 1, FO_ShipComponentType.Engine);
        // A round trip from details to component and back to details.
        FO_ShipComponent_Details again = FO_ShipComponent.Generate(details).GenerateDetails();
        Assert.Equal((details.Seed, details.Level), (again.Seed, again.Level));
    }

    [Fact]
    public void Region_SeedsRepeat_AndTheRandomStateIsRestored()
    {
        // Seeding the global generator fixes the sequence, so the state captured next can be
        // compared with later.
        UnityEngine.Random.InitState(5);
        UnityEngine.Random.State before = UnityEngine.Random.state;

        FO_RegionData region = new FO_RegionData(1001, 1);
        FO_RegionData same = new FO_RegionData(1001, 1);
        FO_RegionData other = new FO_RegionData(1002, 1);

        // Each region of level 1 here holds five part seeds.
        Assert.Equal(5, region.PartSeeds.Count);
        Assert.Equal(region.PartSeeds, same.PartSeeds);
        Assert.NotEqual(region.PartSeeds, other.PartSeeds);
        // The value drawn after building three regions must equal the value drawn right after
        // restoring the saved state. So the constructors leave the global random state as they
        // found it.
        float next = UnityEngine.Random.value;
        UnityEngine.Random.state = before;
        Assert.Equal(UnityEngine.Random.value, next);

        // As the enemy builder starts it: one part a frame, then all of them initialize.
        FO_EnemyShipBuilder builder = GameScene.Find("EnemyShipBuilder").GetComponent<FO_EnemyShipBuilder>();
        // The first part exists as soon as StartCoroutine returns, since a coroutine runs up to
        // its first yield at once.
        builder.StartCoroutine(region.Initialize(GameScene.Find("RegionParts").transform));
        Assert.Single(region.Parts);
        // Each step adds one more part.
        EngineHost.Step();
        Assert.Equal(2, region.Parts.Count);
        RunUntil(region.IsInitialized);
        // The fifth part carries the fifth seed, so parts follow the seed list's order.
        Assert.Equal(region.PartSeeds[4], region.Parts[4].Seed);
        Assert.True(_errors.Count == 0, string.Join("\n", _errors));
    }
}
