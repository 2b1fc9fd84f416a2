/*
 * Builds every game prefab in code once, each root parented under one "Prefabs" holder object and
 * stored in a static property. Build loads the shared part materials first and then runs the
 * builders in dependency order, because later prefabs hold references to earlier ones. Assign then
 * copies those properties, plus further materials and tuning values, into an FO_GameData. The
 * private builders read the shared material fields and the holder, so they only work once Build
 * has set them. Fields are filled by name as strings, and those names must match the game scripts'
 * fields. GameLayers supplies the layer numbers and bitmasks used by colliders, weapons and the
 * AI.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

/// <summary>Layer numbers used by the prefabs and the scene (Unity's tag manager holds these).</summary>
public static class GameLayers
{
    public const int Default = 0;
    public const int UI = 5;
    public const int Player = 8;      // the player's ship
    public const int Enemy = 9;       // enemy ships and freighters (FO_ActorManager._enemyLayer)
    public const int Voxel = 10;      // asteroid voxels
    public const int Builder = 11;    // clickable parts/components in the ship builder
    public const int Preview = 12;    // inventory preview model (FO_Inventory._viewableLayer)
    public const int Projectile = 13; // blaster shots
    public const int Base = 14;       // the player base and scenery

    /// <summary>
    /// Sets one bit per layer number, the bit layout Unity layer masks use. For example,
    /// Mask(Default, Player) is 1 | 256 = 257. Passing a layer twice adds nothing because OR is
    /// idempotent, and C# keeps only the low five bits of an int shift count.
    /// </summary>
    public static LayerMask Mask(params int[] layers)
    {
        int m = 0;
        foreach (int l in layers) m |= 1 << l;
        return m;
    }

    /// <summary>What weapons, projectiles and the tractor beam hit.</summary>
    public static LayerMask WeaponHits { get { return Mask(Default, Player, Enemy, Voxel, Base); } }
    /// <summary>What the AI avoids and the camera collides with.</summary>
    public static LayerMask Obstacles { get { return Mask(Default, Voxel, Base); } }
}

/// <summary>
/// The game's prefabs, built in code the way Unity's prefab files hold them: the object tree, the
/// components and every serialized field the scripts read. Built once, kept out of the frame loop.
/// </summary>
public static class GamePrefabs
{
    // Sizes (x, z) made for every engine core and weapon type: the enemy builder asks 2x2 then 1x2.
    static readonly int[][] ComponentSizes = { new[] { 1, 1 }, new[] { 1, 2 }, new[] { 2, 2 } };

    /// <summary>
    /// Parent of every prefab root. It is created by Build and read by Root and BuildPartButton, so
    /// those helpers need Build to have started first.
    /// </summary>
    static GameObject _holder;
    /// <summary>
    /// Loaded once by MakeMaterials and shared by reference across parts, components and submesh
    /// setups, so editing one of these materials changes every prefab that uses it.
    /// </summary>
    static Material _standard, _selected, _transparent, _ghost, _error, _errorSelected, _mouseOver, _travel;

    public static FO_MeshComponent ConnectionBorderVisual { get; private set; }
    public static FO_PG_Connection Connection { get; private set; }
    public static FO_PG_ConnectionNode ConnectionNode { get; private set; }
    public static FO_ComponentManager ComponentManager { get; private set; }
    public static FO_Ship Ship { get; private set; }
    public static FO_EnemyShip EnemyShip { get; private set; }
    public static FO_FreightVessel FreightVessel { get; private set; }
    public static FO_PG_ShipPart Part { get; private set; }
    public static FO_PG_ConnectionPair ConnectionPair { get; private set; }
    public static FO_EngineCore[] EngineCores { get; private set; }
    public static FO_Weapon[] LaserBlasters { get; private set; }
    public static FO_Weapon[] LaserBeams { get; private set; }
    public static FO_Weapon[] TractorBeams { get; private set; }
    public static FO_EngineDetails[] EngineDetails { get; private set; }
    public static FO_ThrusterVisual Thruster { get; private set; }
    public static FO_MinableVoxelManager MinableObject { get; private set; }
    public static FO_MinableVoxel MinableVoxel { get; private set; }
    public static FO_MinableVoxelMesh MinableMesh { get; private set; }
    public static FO_VoxelDestruction VoxelDestruction { get; private set; }
    public static FO_Projectile Projectile { get; private set; }
    public static FO_LaserWave LaserWave { get; private set; }
    public static FO_AudioSource_SFX AudioSourcePrefab { get; private set; }
    public static FO_PartButton PartButtonPrefab { get; private set; }

    /// <summary>
    /// Part serves as the marker that Build has run and stays null until then.
    /// </summary>
    public static bool IsBuilt { get { return Part != null; } }

    #region Build
    public static void Build()
    {
        // Repeated calls, including the one inside Assign, return the existing prefabs instead of
        // building duplicates.
        if (IsBuilt) return;
        // The previous value is kept so that the finally block restores it rather than clearing
        // it, even when a builder throws.
        bool was = EngineHost.BuildingPrefabs;
        EngineHost.BuildingPrefabs = true;
        try
        {
            // Must come first, because Root parents every prefab to this holder.
            _holder = new GameObject("Prefabs");
            // Runs before any MeshObject or Visual call, since both assign _standard.
            MakeMaterials();
            ConnectionBorderVisual = MeshObject<FO_MeshComponent>("ConnectionBorderVisual", BoxMesh(new Vector3(1f, 0.02f, 1f), Vector3.zero));
            Connection = BuildConnection();
            ConnectionNode = MeshObject<FO_PG_ConnectionNode>("ConnectionNode", BoxMesh(Vector3.one * 0.2f, Vector3.zero));
            ComponentManager = BuildComponentManager();
            Part = BuildPart();
            ConnectionPair = BuildConnectionPair();
            Thruster = BuildThruster();
            EngineDetails = new[] { BuildEngineDetails("EngineDetails_A", 1f), BuildEngineDetails("EngineDetails_B", 0.8f) };
            // LaserWave and Projectile are built before the weapons, because BuildWeapon stores
            // them in the beam and blaster prefabs.
            LaserWave = BuildLaserWave();
            Projectile = BuildProjectile();
            // One prefab per ComponentSizes entry, in the same order: index 0 is 1x1, index 1 is
            // 1x2 and index 2 is 2x2.
            EngineCores = Array.ConvertAll(ComponentSizes, s => BuildEngineCore(s[0], s[1]));
            LaserBlasters = Array.ConvertAll(ComponentSizes, s => BuildWeapon(FO_ShipComponentType.Laser_Blaster, s[0], s[1]));
            LaserBeams = Array.ConvertAll(ComponentSizes, s => BuildWeapon(FO_ShipComponentType.Laser_Beam, s[0], s[1]));
            TractorBeams = Array.ConvertAll(ComponentSizes, s => BuildWeapon(FO_ShipComponentType.Tractor_Beam, s[0], s[1]));
            // VoxelDestruction is built before MinableVoxel, which stores it as its destruction
            // prefab.
            VoxelDestruction = BuildVoxelDestruction();
            MinableVoxel = BuildMinableVoxel();
            // The null mesh leaves the filter empty.
            MinableMesh = MeshObject<FO_MinableVoxelMesh>("MinableMesh", null);
            MinableMesh.gameObject.layer = GameLayers.Voxel;
            MinableObject = BuildMinableObject();
            // Only the player ship gets the player-destroyed effect and a default energy
            // configuration, as BuildShip shows.
            Ship = BuildShip<FO_Ship>("PlayerShip", GameLayers.Player, true);
            EnemyShip = BuildShip<FO_EnemyShip>("EnemyShip", GameLayers.Enemy, false);
            // The fighter's AI gets all six experts and a collection range of 0.
            EnemyShip.Set("_blackboard", BuildAI(EnemyShip.transform, 0f, typeof(FO_AI_Expert_Target), typeof(FO_AI_Expert_Travel),
                typeof(FO_AI_Expert_AvoidObject), typeof(FO_AI_Expert_AvoidFire), typeof(FO_AI_Expert_Aim), typeof(FO_AI_Expert_Fire)));
            FreightVessel = BuildShip<FO_FreightVessel>("FreightVessel", GameLayers.Enemy, false);
            // The freighter only travels and avoids objects, with a collection range of 200.
            FreightVessel.Set("_blackboard", BuildAI(FreightVessel.transform, 200f, typeof(FO_AI_Expert_Travel), typeof(FO_AI_Expert_AvoidObject)));
            AudioSourcePrefab = BuildAudioSource();
            PartButtonPrefab = BuildPartButton();
        }
        finally
        {
            EngineHost.BuildingPrefabs = was;
        }
    }

    /// <summary>Sets every prefab and asset field of the game data (before its Awake is fine).</summary>
    public static void Assign(FO_GameData data)
    {
        // Builds on first use, so Assign can be called without a prior Build.
        Build();
        data.Prefab_ConnectionBorderVisual = ConnectionBorderVisual;
        data.Prefab_Connection = Connection;
        data.Prefab_ConnectionNode = ConnectionNode;
        data.Prefab_ComponentManager = ComponentManager;
        data.Prefab_Ship = Ship;
        data.Prefab_EnemyShip = EnemyShip;
        data.Prefab_Part = Part;
        data.Prefab_ConnectionPair = ConnectionPair;
        // The arrays are assigned by reference, so the game data and GamePrefabs share the same
        // array instances.
        data.Prefabs_EngineCores = EngineCores;
        data.Prefab_LaserBlasters = LaserBlasters;
        data.Prefab_LaserBeams = LaserBeams;
        data.Prefab_TractorBeams = TractorBeams;
        data.Prefabs_Details_Engine = EngineDetails;
        data.Prefab_Thruster = Thruster;
        data.Prefab_MinableObject_Default = MinableObject;
        data.Prefab_MinableVoxel_Default = MinableVoxel;
        data.Prefab_MinableMesh = MinableMesh;

        // These materials are fetched from HostUtil.Material by string, separately from the part
        // materials MakeMaterials loads.
        data.SelectorMaterial_Default = HostUtil.Material("Selector_Default");
        data.SelectorMaterial_Selected = HostUtil.Material("Selector_Selected");
        data.SelectorMaterial_Highlight = HostUtil.Material("Selector_Highlight");
        // Both part shaders are the built-in Standard shader; Shader.Find returns null when that
        // shader is not included in the build.
        data.PartShader_Default = Shader.Find("Standard");
        data.PartShader_Selected = Shader.Find("Standard");
        data.GridLineMaterial = HostUtil.Material("GridLine");
        data.MinableVoxelTransitionMaterial = HostUtil.Material("Voxel_Transition");
        // Min-max pairs stored as Vector2, with x as the minimum and y as the maximum.
        data.RB_VerticalScale_MinMax = new Vector2(0.5f, 1f);
        data.CR_TopCurveVerticalScale_MinMax = new Vector2(0.3f, 0.7f);
        data.CR_BottomCurveVerticalScale_MinMax = new Vector2(0.3f, 0.7f);
        // Two voxel types, Earth and Iron, each paired with its own material.
        data.VoxelGameData = new List<FO_MinableVoxelGameData>
        {
            new FO_MinableVoxelGameData { VoxelType = FO_MinableVoxelType.Earth, VoxelMaterial = HostUtil.Material("Voxel_Earth") },
            new FO_MinableVoxelGameData { VoxelType = FO_MinableVoxelType.Iron, VoxelMaterial = HostUtil.Material("Voxel_Iron") },
        };
        // Submesh counts: standard parts 4 (hull, exclusion/cap fill, connection rim, connection face), engine housing 2, connection pairs 1.
        data.Set("SubmeshSetups", new List<FO_GameData.FO_PG_SubmeshSetup>
        {
            SubmeshSetup(FO_PG_PartType.Standard, 4),
            SubmeshSetup(FO_PG_PartType.Engine, 2),
            SubmeshSetup(FO_PG_PartType.Connection, 1),
        });
    }

    /// <summary>
    /// The ship's gravity device (movement without engines): force, torque, energy. A weak fallback: an engine
    /// group is taken when its useful force per energy, after the device's compensation, beats the device's own
    /// (ratio 1), which well-placed engine cores (10 per energy against 0.8) do.
    /// </summary>
    public static FO_GravityDeviceData GravityDevice()
    {
        // Returns a new instance on each call, so each ship prefab that stores one gets its own
        // object rather than a shared one.
        return new FO_GravityDeviceData(40f, 40f, 50f) { AdditiveRatio = 1f };
    }
    #endregion

    #region Assets
    static void MakeMaterials()
    {
        _standard = HostUtil.Material("Part_Standard");
        _selected = HostUtil.Material("Part_Selected");
        _transparent = HostUtil.Material("Part_Transparent");
        _ghost = HostUtil.Material("Part_Ghost");
        _error = HostUtil.Material("Part_Error");
        _errorSelected = HostUtil.Material("Part_ErrorSelected");
        _mouseOver = HostUtil.Material("Part_MouseOver");
        _travel = HostUtil.Material("Part_Travel");
    }

    /// <summary>
    /// Fills every slot with the same material, one slot per submesh; an n of 0 gives an empty
    /// array.
    /// </summary>
    static Material[] Mats(Material m, int n)
    {
        Material[] a = new Material[n];
        for (int i = 0; i < n; i++) a[i] = m;
        return a;
    }

    /// <summary>
    /// With firstOnly false every entry is true; with firstOnly true only index 0 is, so Visible(3,
    /// true) gives true, false, false.
    /// </summary>
    static bool[] Visible(int n, bool firstOnly)
    {
        bool[] a = new bool[n];
        for (int i = 0; i < n; i++) a[i] = !firstOnly || i == 0;
        return a;
    }

    /// <summary>
    /// Every render state of the part type gets n copies of one material, so n must equal that
    /// type's submesh count. All submeshes are visible in both the build and the travel
    /// configuration.
    /// </summary>
    static FO_GameData.FO_PG_SubmeshSetup SubmeshSetup(FO_PG_PartType type, int n)
    {
        return new FO_GameData.FO_PG_SubmeshSetup
        {
            PartType = type,
            Name = type.ToString(),
            BuildConfig_Materials = Mats(_standard, n),
            BuildConfigSelected_Materials = Mats(_selected, n),
            BuildConfigTransparent_Materials = Mats(_transparent, n),
            BuildConfigGhost_Materials = Mats(_ghost, n),
            BuildConfig_ErrorState_Materials = Mats(_error, n),
            BuildConfig_ErrorState_Selected_Materials = Mats(_errorSelected, n),
            BuildConfigMouseOver_Materials = Mats(_mouseOver, n),
            BuildConfig_VisibleMeshes = Visible(n, false),
            TravelConfig_Materials = Mats(_travel, n),
            TravelConfig_VisibleMeshes = Visible(n, false),
        };
    }

    /// <summary>An axis-aligned box mesh of the given size around center.</summary>
    internal static Mesh BoxMesh(Vector3 size, Vector3 center)
    {
        // Half extents: the unit corner offsets of ±1 are scaled by these, so a size of (1, 0.02,
        // 1) spans ±0.5, ±0.01 and ±0.5.
        Vector3 h = size * 0.5f;
        var v = new List<Vector3>();
        var t = new List<int>();
        Vector3[] axes = { Vector3.right, Vector3.up, Vector3.forward };
        // Two faces per axis with four vertices each, giving 24 vertices and 36 indices. Faces
        // share no vertices, so RecalculateNormals gives each face flat normals.
        for (int a = 0; a < 3; a++)
        {
            for (int s = -1; s <= 1; s += 2)
            {
                // n is the face normal; u and w are the other two axes in cyclic order and span
                // the face.
                Vector3 n = axes[a] * s, u = axes[(a + 1) % 3], w = axes[(a + 2) % 3];
                // Swapping the spanning axes on the negative side reverses the corner order, so
                // opposite faces of an axis wind in opposite directions, as their normals do.
                if (s < 0) { Vector3 tmp = u; u = w; w = tmp; }
                int b = v.Count;
                // Corners run around the face along u and w; each is pushed out by n and scaled by
                // the half size.
                foreach (Vector2 c in new[] { new Vector2(-1, -1), new Vector2(1, -1), new Vector2(1, 1), new Vector2(-1, 1) })
                    v.Add(center + Vector3.Scale(n + u * c.x + w * c.y, h));
                // Two triangles per face, split along the diagonal from b to b+2.
                t.AddRange(new[] { b, b + 2, b + 1, b, b + 3, b + 2 });
            }
        }
        Mesh mesh = new Mesh { name = "Box" };
        mesh.vertices = v.ToArray();
        mesh.triangles = t.ToArray();
        // Normals and bounds are computed only after the vertices and triangles are set, because
        // both are derived from them.
        mesh.RecalculateNormals();
        mesh.RecalculateBounds();
        return mesh;
    }
    #endregion

    #region Object helpers
    static GameObject Root(string name)
    {
        GameObject go = new GameObject(name);
        // worldPositionStays false keeps the new object's local transform at identity under the
        // holder.
        go.transform.SetParent(_holder.transform, false);
        return go;
    }

    /// <summary>
    /// Creates the object with the given components already added, then parents it without changing
    /// its local transform.
    /// </summary>
    static GameObject Child(string name, Transform parent, params Type[] comps)
    {
        GameObject go = new GameObject(name, comps);
        go.transform.SetParent(parent, false);
        return go;
    }

    /// <summary>A renderer child showing a box (optionally with a box collider of the same size).</summary>
    static MeshRenderer Visual(string name, Transform parent, Vector3 size, Vector3 center, bool collider, int layer = 0)
    {
        GameObject go = Child(name, parent, typeof(MeshFilter), typeof(MeshRenderer));
        // Layer 0 unless the caller passes another, such as Builder for clickable housings and
        // turrets.
        go.layer = layer;
        // Each call makes its own mesh. The optional collider below uses the same size and centre,
        // so the collision shape matches what is drawn.
        go.GetComponent<MeshFilter>().sharedMesh = BoxMesh(size, center);
        MeshRenderer r = go.GetComponent<MeshRenderer>();
        r.sharedMaterial = _standard;
        if (collider)
        {
            BoxCollider box = go.AddComponent<BoxCollider>();
            box.size = size;
            box.center = center;
        }
        return r;
    }

    /// <summary>A root object with a FO_MeshComponent-like script, MeshFilter and MeshRenderer.</summary>
    static T MeshObject<T>(string name, Mesh mesh) where T : Component
    {
        GameObject go = Root(name);
        MeshFilter f = go.AddComponent<MeshFilter>();
        MeshRenderer r = go.AddComponent<MeshRenderer>();
        r.sharedMaterial = _standard;
        // A null mesh leaves the filter empty.
        if (mesh != null) f.sharedMesh = mesh;
        T c = go.AddComponent<T>();
        // Only FO_MeshComponent subclasses get their filter and renderer fields filled; other
        // types just receive the three components.
        if (c is FO_MeshComponent mc) mc.Set("_filter", f).Set("_renderer", r);
        return c;
    }

    /// <summary>The selection child of parts and pairs: FO_PG_SelectableMesh with a MeshCollider, not drawn.</summary>
    static FO_PG_SelectableMesh SelectableChild(Transform parent)
    {
        GameObject go = Child("Selection", parent, typeof(MeshFilter), typeof(MeshRenderer), typeof(MeshCollider));
        // Placed on the Builder layer, so only raycasts whose mask includes Builder reach its
        // MeshCollider.
        go.layer = GameLayers.Builder;
        MeshRenderer r = go.GetComponent<MeshRenderer>();
        // The renderer is kept but disabled, so this child never draws.
        r.enabled = false;
        FO_PG_SelectableMesh s = go.AddComponent<FO_PG_SelectableMesh>();
        s.Set("_filter", go.GetComponent<MeshFilter>()).Set("_renderer", r);
        return s;
    }

    static ParticleSystem Particles(string name, Transform parent, float duration, bool loop)
    {
        ParticleSystem ps = Child(name, parent, typeof(ParticleSystem)).GetComponent<ParticleSystem>();
        // MainModule is a struct view onto the particle system, so setting its properties changes
        // the system itself.
        ParticleSystem.MainModule main = ps.main;
        main.duration = duration;
        main.loop = loop;
        // Every particle system made here gets a fixed half-second start lifetime.
        main.startLifetime = 0.5f;
        return ps;
    }

    #endregion

    #region Parts and connections
    static FO_PG_Connection BuildConnection()
    {
        // The connection box is scaled to the connection loop's extents (x, 1, z): a unit plate.
        FO_PG_Connection c = MeshObject<FO_PG_Connection>("Connection", BoxMesh(new Vector3(1f, 0.05f, 1f), Vector3.zero));
        // Builder layer, so builder raycasts can hit the plate.
        c.gameObject.layer = GameLayers.Builder;
        // The collider matches the 1 x 0.05 x 1 plate mesh.
        BoxCollider box = c.gameObject.AddComponent<BoxCollider>();
        box.size = new Vector3(1f, 0.05f, 1f);
        return c;
    }

    static FO_ComponentManager BuildComponentManager()
    {
        FO_ComponentManager m = MeshObject<FO_ComponentManager>("ComponentManager", null);
        Transform t = m.transform;
        // Three empty child transforms become the parents for nodes, generated visuals and
        // components.
        m.Set("_nodeParent", Child("Nodes", t).transform)
         .Set("_generatedVisualsParent", Child("GeneratedVisuals", t).transform)
         .Set("_componentParent", Child("Components", t).transform);
        return m;
    }

    static FO_PG_ShipPart BuildPart()
    {
        FO_PG_ShipPart p = MeshObject<FO_PG_ShipPart>("ShipPart", null);
        Transform t = p.transform;
        // The shield starts with the Shield material and its renderer disabled; only its
        // MeshFilter is stored on the part.
        GameObject shield = Child("Shield", t, typeof(MeshFilter), typeof(MeshRenderer));
        shield.GetComponent<MeshRenderer>().sharedMaterial = HostUtil.Material("Shield");
        shield.GetComponent<MeshRenderer>().enabled = false;
        // Base part stats are mass 1, no cargo space and a construction cost of 12.
        p.Set("_connectionParent", Child("Connections", t).transform)
         .Set("_componentsParent", Child("Components", t).transform)
         .Set("_shieldFilter", shield.GetComponent<MeshFilter>())
         .Set("_selectableMesh", SelectableChild(t))
         .Set("_shipPartStats", new FO_Details_ShipPart { Mass = 1f, CargoSpace = 0, ConstructionCost = 12 });
        return p;
    }

    static FO_PG_ConnectionPair BuildConnectionPair()
    {
        FO_PG_ConnectionPair p = MeshObject<FO_PG_ConnectionPair>("ConnectionPair", null);
        p.Set("_selectableMesh", SelectableChild(p.transform));
        return p;
    }

    static FO_ThrusterVisual BuildThruster()
    {
        FO_ThrusterVisual v = MeshObject<FO_ThrusterVisual>("ThrusterVisual", null);
        // Builder layer, with the added box collider stored as the thruster visual's collider.
        v.gameObject.layer = GameLayers.Builder;
        v.Set("_collider", v.gameObject.AddComponent<BoxCollider>());
        return v;
    }
    #endregion

    #region Engines
    static FO_EngineDetails BuildEngineDetails(string name, float scale)
    {
        GameObject root = Root(name);
        FO_EngineDetails details = root.AddComponent<FO_EngineDetails>();
        // The stored scale and the root's actual scale get the same value: 1 for details A and 0.8
        // for details B.
        details.Set("_storedScale", scale);
        root.transform.localScale = Vector3.one * scale;
        GameObject thr = Child("Thruster", root.transform);
        FO_ThrusterController ctl = thr.AddComponent<FO_ThrusterController>();

        // SliderRenderer / FlashRenderer are private nested classes: made through the field types.
        Type sliderType = ctl.GetType().GetField("_sliders", System.Reflection.BindingFlags.Instance | System.Reflection.BindingFlags.NonPublic).FieldType.GetElementType();
        // Two slider instances of the private element type go into an array of that exact type, so
        // the field accepts it.
        Array sliders = Array.CreateInstance(sliderType, 2);
        for (int i = 0; i < 2; i++)
        {
            MeshRenderer r = Visual("Slider" + i, thr.transform, new Vector3(0.3f, 0.3f, 1f), new Vector3(0, 0, 0.5f), false);
            r.sharedMaterial = HostUtil.Material("ThrusterSlider");
            // The true argument lets Activator use a non-public parameterless constructor.
            object s = Activator.CreateInstance(sliderType, true);
            s.Set("Renderer", r).Set("Range", new Vector2(0.2f, 2f)).Set("SpeedRange", new Vector2(0.1f, 1f));
            sliders.SetValue(s, i);
        }
        MeshRenderer flashR = Visual("Flash", thr.transform, new Vector3(0.6f, 0.6f, 0.1f), Vector3.zero, false);
        flashR.sharedMaterial = HostUtil.Material("ThrusterFlash");
        // The same reflection route is used for the single flash renderer field.
        Type flashType = ctl.GetType().GetField("_flashRenderer", System.Reflection.BindingFlags.Instance | System.Reflection.BindingFlags.NonPublic).FieldType;
        object flash = Activator.CreateInstance(flashType, true);
        flash.Set("Renderer", flashR).Set("Range", new Vector2(0.5f, 1.2f));
        Light light = Child("Light", thr.transform, typeof(Light)).GetComponent<Light>();
        // Light intensity starts at 0; the controller is given the 0 to 2 intensity range below.
        light.intensity = 0f;
        ctl.Set("_sliders", sliders).Set("_flashRenderer", flash).Set("_light", light)
           .Set("_particles", Particles("Particles", thr.transform, 1f, true))
           .Set("_particleLifetime", new Vector2(0.1f, 0.6f)).Set("_intensityRange", new Vector2(0f, 2f))
           .Set("_scaleRangeXY", new Vector2(0.5f, 1f));
        return details;
    }

    static FO_EngineCore BuildEngineCore(int x, int z)
    {
        // Named by size, for example EngineCore_1x2.
        FO_EngineCore core = MeshObject<FO_EngineCore>("EngineCore_" + x + "x" + z, null);
        Vector3 size = new Vector3(x, 0.5f, z);
        MeshRenderer r = Visual("Housing", core.transform, size, new Vector3(0, 0.25f, 0), true, GameLayers.Builder);
        SetComponentBasics(core, x, z, r);
        // Thrust and energy both scale with area. A 2x2 core gives 2000 thrust for 200 energy,
        // which is 10 per energy.
        core.Thrust = 500f * x * z;
        core.EnergyRequired_Thrust = 50f * x * z;
        // The housing's box collider is the only collider listed for the core.
        core.Set("_colliders", new List<Collider> { r.GetComponent<Collider>() });
        // _controller/_details stay empty: the core makes its details from Prefabs_Details_Engine,
        // turned to its mounting, the first time the controller is needed.
        return core;
    }

    static void SetComponentBasics(FO_ShipComponent c, int x, int z, MeshRenderer r)
    {
        c.BaseSizeX = x;
        c.BaseSizeZ = z;
        // Radius is half the shorter side: 0.5 for 1x1 and 1x2, and 1 for 2x2.
        c.BaseRadius = Mathf.Min(x, z) * 0.5f;
        // Cost is 10 per cell, so 10, 20 and 40 for the three sizes. Each state uses one renderer
        // with one material.
        c.Set("_constructionCost", 10 * x * z)
         .Set("_renderers", new List<MeshRenderer> { r })
         .Set("_standardMaterials", new[] { _standard })
         .Set("_selectedMaterials", new[] { _selected })
         .Set("_mouseOverMaterials", new[] { _mouseOver });
    }
    #endregion

    #region Weapons
    static FO_LaserWave BuildLaserWave()
    {
        GameObject go = Root("LaserWave");
        // A flat 1 x 1 x 0.05 panel drawn with the LaserWave material.
        Visual("Wave", go.transform, new Vector3(1f, 1f, 0.05f), Vector3.zero, false).sharedMaterial = HostUtil.Material("LaserWave");
        return go.AddComponent<FO_LaserWave>();
    }

    static FO_Projectile BuildProjectile()
    {
        GameObject go = Root("Projectile");
        // The root and the bolt are both on the Projectile layer, which WeaponHits leaves out, so
        // casts using that mask pass over shots.
        go.layer = GameLayers.Projectile;
        Visual("Bolt", go.transform, new Vector3(0.2f, 0.2f, 2f), Vector3.zero, false, GameLayers.Projectile);
        SphereCollider col = go.AddComponent<SphereCollider>();
        col.radius = 0.5f;
        // A trigger collider on a kinematic, gravity-free Rigidbody: Unity reports trigger
        // contacts only when a Rigidbody is involved, and a kinematic body is moved by script, not
        // by forces.
        col.isTrigger = true;
        Rigidbody body = go.AddComponent<Rigidbody>();
        body.isKinematic = true;
        body.useGravity = false;
        FO_Projectile p = go.AddComponent<FO_Projectile>();
        // Speed 400 and damage 1, with hits masked by WeaponHits.
        p.Set("_collider", col).Set("_mask", GameLayers.WeaponHits).Set("_speed", 400f).Set("_damage", 1f);
        return p;
    }

    /// <summary>One weapon prefab of a type and base size.</summary>
    static FO_Weapon BuildWeapon(FO_ShipComponentType type, int x, int z)
    {
        // For example, Laser_Blaster_2x2.
        string name = type + "_" + x + "x" + z;
        FO_Weapon w;
        switch (type)
        {
            case FO_ShipComponentType.Laser_Beam: w = MeshObject<FO_Weapon_LaserBeam>(name, null); break;
            case FO_ShipComponentType.Tractor_Beam: w = MeshObject<FO_Weapon_TractorBeam>(name, null); break;
            // Laser_Blaster, and any type not listed above, becomes a projectile weapon.
            default: w = MeshObject<FO_Weapon_Projectile>(name, null); break;
        }
        Transform t = w.transform;
        // Stats scale with the square root of the area: 1 for 1x1, about 1.414 for 1x2 and 2 for
        // 2x2. A 2x2 weapon therefore has a maximum energy consumption of 0.3.
        float scale = Mathf.Sqrt(x * z);
        // The turret footprint is 80% of the base size on x and z.
        MeshRenderer r = Visual("Turret", t, new Vector3(x * 0.8f, 0.6f, z * 0.8f), new Vector3(0, 0.3f, 0), true, GameLayers.Builder);
        SetComponentBasics(w, x, z, r);
        // Tractor beams reach 300 and other weapons 500.
        w.Set("_weaponSelectionColliders", new List<Collider> { r.GetComponent<Collider>() })
         .Set("_mask", GameLayers.WeaponHits)
         .Set("_range", type == FO_ShipComponentType.Tractor_Beam ? 300f : 500f)
         .Set("_maxEnergyConsumption", 0.15f * scale);

        // Projectile weapons stop here. They fire the shared Projectile prefab with a 0.25 s
        // cooldown and get none of the beam objects below.
        if (w is FO_Weapon_Projectile)
        {
            w.Set("_damage", 1f * scale).Set("_cooldown", 0.25f).Set("_projectilePrefab", Projectile);
            return w;
        }
        // Beam damage per unit of scale is 2 for the laser beam and 0.5 for the tractor beam, so 4
        // and 1 at 2x2, with no cooldown.
        w.Set("_damage", (type == FO_ShipComponentType.Laser_Beam ? 2f : 0.5f) * scale).Set("_cooldown", 0f);
        // The straight beam: CX_VisualEffect_Beam stretches its visual (a mesh from z 0 to 1) along z, from the
        // weapon's pivot, where FO_Weapon_Beam casts its ray and turns the beam toward the hit.
        GameObject beam = Child("Beam", t);
        MeshRenderer beamR = Visual("BeamVisual", beam.transform, new Vector3(0.2f * scale, 0.2f * scale, 1f), new Vector3(0, 0, 0.5f), false);
        beamR.sharedMaterial = HostUtil.Material("Beam_" + type);
        CX_VisualEffect_Beam fx = beam.AddComponent<CX_VisualEffect_Beam>();
        fx.Set("_beamVisual", beamR.transform);
        // Both flashes start inactive; flashFire sits under the beam child and flashContact on the
        // weapon root.
        GameObject flashFire = Visual("FlashFire", beam.transform, Vector3.one * 0.5f * scale, Vector3.zero, false).gameObject;
        GameObject flashContact = Visual("FlashContact", t, Vector3.one * scale, Vector3.zero, false).gameObject;
        flashFire.SetActive(false);
        flashContact.SetActive(false);
        w.Set("_beam", fx)
         .Set("_dustParticles", Particles("Dust", t, 1f, true))
         .Set("_flashFire", flashFire)
         .Set("_flashContact", flashContact)
         .Set("_beamWavePrefab", LaserWave)
         .Set("_beamWaveColor", type == FO_ShipComponentType.Laser_Beam ? new Color(1f, 0.3f, 0.2f, 1f) : new Color(0.3f, 0.8f, 1f, 1f));
        // Tractor beams also get a curved beam of 8 segments, plus pull force and collection rate
        // that grow with scale, for example 200 force and a rate of 4 at 2x2.
        if (w is FO_Weapon_TractorBeam)
        {
            GameObject bez = Child("BezierBeam", t);
            var segments = new List<Transform>();
            for (int i = 0; i < 8; i++)
                segments.Add(Visual("Segment" + i, bez.transform, new Vector3(0.2f, 0.2f, 1f), new Vector3(0, 0, 0.5f), false).transform);
            CX_VisualEffect_Beam_Bezier bfx = bez.AddComponent<CX_VisualEffect_Beam_Bezier>();
            bfx.Set("_segments", segments);
            w.Set("_bezierBeam", bfx).Set("_maxForce", 100f * scale).Set("_maxSpeed", 50f)
             .Set("_collectionDistance", 10f).Set("_collectionRate", 2f * scale);
        }
        return w;
    }
    #endregion

    #region Mining
    static FO_VoxelDestruction BuildVoxelDestruction()
    {
        GameObject go = Root("VoxelDestruction");
        // Two non-looping particle systems: 1.5 s of debris and 1 s of dust.
        Particles("Debris", go.transform, 1.5f, false);
        Particles("Dust", go.transform, 1f, false);
        return go.AddComponent<FO_VoxelDestruction>();
    }

    static FO_MinableVoxel BuildMinableVoxel()
    {
        GameObject go = Root("MinableVoxel");
        go.layer = GameLayers.Voxel;
        // A unit-cube box collider on the Voxel layer.
        go.AddComponent<BoxCollider>().size = Vector3.one;
        FO_MinableVoxel v = go.AddComponent<FO_MinableVoxel>();
        // Reads VoxelDestruction, so Build calls this after BuildVoxelDestruction.
        v._destructionPrefab = VoxelDestruction;
        return v;
    }

    static FO_MinableVoxelManager BuildMinableObject()
    {
        GameObject go = Root("Asteroid");
        go.layer = GameLayers.Voxel;
        // Floats without gravity and slows with linear and angular drag of 0.5.
        Rigidbody body = go.AddComponent<Rigidbody>();
        body.useGravity = false;
        body.drag = 0.5f;
        body.angularDrag = 0.5f;
        FO_MinableAsteroid placer = go.AddComponent<FO_MinableAsteroid>();
        FO_MinableVoxelManager m = go.AddComponent<FO_MinableVoxelManager>();
        go.AddComponent<FO_LevelObject>();
        // The manager holds a reference to the FO_MinableAsteroid on the same object.
        m.Set("_placer", placer);
        return m;
    }
    #endregion

    #region Ships
    /// <summary>
    /// Ship root (script, Rigidbody), "Colliders" (the physics colliders' parent), "PartManager"
    /// with "Parts" and "Connections", and a destruction manager with its effects.
    /// </summary>
    static T BuildShip<T>(string name, int layer, bool player) where T : FO_Ship
    {
        GameObject go = Root(name);
        // Mass 1 and no gravity. Angular drag of 2 against linear drag of 0.5 damps turning faster
        // than drifting.
        Rigidbody body = go.AddComponent<Rigidbody>();
        body.useGravity = false;
        body.mass = 1f;
        body.drag = 0.5f;
        body.angularDrag = 2f;
        T ship = go.AddComponent<T>();
        go.AddComponent<FO_LevelObject>();
        Transform t = go.transform;
        GameObject pm = Child("PartManager", t);
        // The player ship and the freighter use the base part manager; only the enemy fighter gets
        // FO_PG_EnemyShipPartManager.
        FO_PG_ShipPartManager manager = player || typeof(T) == typeof(FO_FreightVessel)
            ? pm.AddComponent<FO_PG_ShipPartManager>() : pm.AddComponent<FO_PG_EnemyShipPartManager>();
        manager.Set("_partsParent", Child("Parts", pm.transform).transform)
               .Set("_connectionsParent", Child("Connections", pm.transform).transform);

        GameObject dm = Child("Destruction", t);
        FO_DestructionManager destruction = dm.AddComponent<FO_DestructionManager>();
        // _owner points back at the ship root.
        destruction.Set("_owner", go);
        // The explosion lasts 1.5 s and the flash 0.5 s, and each effect's _duration matches its
        // particle system's duration.
        ParticleSystem blast = Particles("Explosion", dm.transform, 1.5f, false);
        blast.gameObject.AddComponent<CX_Effect_Particles_OneShot>().Set("_particles", blast).Set("_duration", 1.5f);
        ParticleSystem flash = Particles("Flash", dm.transform, 0.5f, false);
        flash.gameObject.AddComponent<FO_Effect_Particles_MoveTowardCamera>().Set("_particles", flash).Set("_duration", 0.5f);
        // Only the player ship gets the destroyed effect.
        if (player)
            Child("PlayerDestroyed", dm.transform).AddComponent<FO_Effect_PlayerShipDestroyed>();

        ship.TimeToStopRotating = 0.5f;
        // The clickable mask has the same bits as WeaponHits: 1 + 256 + 512 + 1024 + 16384 =
        // 18177. AI ships get AIEnergy, while the player and both max-requirement fields start as
        // empty configurations.
        ship.Set("_colliderParent", Child("Colliders", t).transform)
            .Set("TEMP_GravDevice", GravityDevice())
            .Set("_clickableLayer", GameLayers.Mask(GameLayers.Default, GameLayers.Enemy, GameLayers.Voxel, GameLayers.Base, GameLayers.Player))
            .Set("_energyConfig", player ? new FO_EnergyConfiguration() : AIEnergy())
            .Set("_maxEnergyRequirements", new FO_EnergyConfiguration());
        // The layer is set last, once all children exist.
        go.SetLayer(layer, true);
        return ship;
    }

    /// <summary>
    /// The energy an AI ship's prefab holds (nothing throws energy updates to it): an even share for engines,
    /// weapons and shields, in the units of FO_Ship.Energy / MaxEnergy.
    /// </summary>
    static FO_EnergyConfiguration AIEnergy()
    {
        return new FO_EnergyConfiguration
        {
            Engine = 500f, Weapons = 500f, Shields = 500f,
            Engine_Normalized = 0.5f, Weapons_Normalized = 0.5f, Shields_Normalized = 0.5f,
        };
    }

    /// <summary>The AI: blackboard and experts on an "AI" child of the ship.</summary>
    static FO_AI_Blackboard BuildAI(Transform ship, float collectionRange, params Type[] experts)
    {
        GameObject ai = Child("AI", ship);
        // The AI child is added after BuildShip has set the ship's layer, so it copies that layer
        // here.
        ai.layer = ship.gameObject.layer;
        FO_AI_Blackboard bb = ai.AddComponent<FO_AI_Blackboard>();
        // The ship is found as FO_Ship, which every BuildShip result is, since T is constrained to
        // FO_Ship.
        bb.Set("_ship", ship.GetComponent<FO_Ship>()).Set("_collectionRange", collectionRange);
        // Experts are added in the order given. Only avoid-object experts get masks: obstacles
        // plus Enemy for collisions, and Player on its own.
        foreach (Type e in experts)
        {
            Component c = ai.AddComponent(e);
            if (c is FO_AI_Expert_AvoidObject)
                c.Set("_collisionMask", GameLayers.Mask(GameLayers.Default, GameLayers.Voxel, GameLayers.Base, GameLayers.Enemy))
                 .Set("_playerMask", GameLayers.Mask(GameLayers.Player));
        }
        return bb;
    }
    #endregion

    #region Audio and UI
    static FO_AudioSource_SFX BuildAudioSource()
    {
        GameObject go = Root("AudioSource_SFX");
        AudioSource src = go.AddComponent<AudioSource>();
        // The component stores the AudioSource added to the same object.
        return go.AddComponent<FO_AudioSource_SFX>().Set("_source", src);
    }

    static FO_PartButton BuildPartButton()
    {
        // Created with a RectTransform from the start, as UI objects need one in place of
        // Transform, so it bypasses Root and is parented to the holder by hand.
        GameObject go = new GameObject("PartButton", typeof(RectTransform), typeof(UnityEngine.UI.Image));
        go.transform.SetParent(_holder.transform, false);
        go.layer = GameLayers.UI;
        ((RectTransform)go.transform).sizeDelta = new Vector2(100f, 100f);
        GameObject img = new GameObject("PartImage", typeof(RectTransform), typeof(UnityEngine.UI.Image));
        img.transform.SetParent(go.transform, false);
        ((RectTransform)img.transform).sizeDelta = new Vector2(80f, 80f);
        // The child image ignores raycasts, so clicks land on the root Image.
        img.GetComponent<UnityEngine.UI.Image>().raycastTarget = false;
        GameObject num = new GameObject("Number", typeof(RectTransform), typeof(UnityEngine.UI.Text));
        num.transform.SetParent(go.transform, false);
        ((RectTransform)num.transform).sizeDelta = new Vector2(30f, 20f);
        // The number text ignores raycasts for the same reason.
        num.GetComponent<UnityEngine.UI.Text>().raycastTarget = false;
        FO_PartButton b = go.AddComponent<FO_PartButton>();
        b.Set("_image", go.GetComponent<UnityEngine.UI.Image>())
         .Set("_partImage", img.GetComponent<UnityEngine.UI.Image>())
         .Set("_numberText", num.GetComponent<UnityEngine.UI.Text>());
        return b;
    }
    #endregion
}
