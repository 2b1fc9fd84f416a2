/*
 * Builds the game's scene in code and then finishes the player's starting ship once its generated
 * parts exist. GameScene.Build makes each object inactive through HostUtil.Make, fills its
 * serialized fields by name with HostUtil.Set, and only then activates roots, so every field is in
 * place before that object's Awake runs and the order of activation sets the order objects wake.
 * The managers wake first, then the world, cameras, HUD and menus, and last the freighter and the
 * G-force effect. ShipSeeder, made before everything else, waits in Update until both seeded parts
 * report IsInitialized, then joins them with a connection pair and puts engines and weapons on
 * them through PlaceComponent, which FreighterSeeder also calls.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

/// <summary>
/// What the game's scene file holds, built in code: managers, HUD and menus, cameras, the player's ship,
/// the base with its ship builder, the asteroid field, the region with its enemy spawner and a freighter.
/// Objects are made inactive, their serialized fields set, then activated root by root.
/// </summary>
public static class GameScene
{
    #region Layout ------------------------------------------------------------
    // The play area lies 1000 below the world origin: there the enemy builder assembles its design ships and the
    // region's part sets stand, hidden but with their colliders (both are built at the origin).
    public static readonly Vector3 ShipStart = new Vector3(0f, -1000f, 0f);
    /// <summary>
    /// 150 ahead of the ship's start on z, so the base sits at (0, -1000, 150) and the ship starts
    /// outside its 80-unit access box, which reaches only 40 from the base's centre.
    /// </summary>
    public static readonly Vector3 BasePosition = ShipStart + new Vector3(0f, 0f, 150f);
    /// <summary>
    /// Offsets from ShipStart, so the first asteroid sits at (250, -1000, 350). BuildFreightVessel
    /// parks the freighter by the first of these.
    /// </summary>
    public static readonly Vector3[] AsteroidPositions =
    {
        ShipStart + new Vector3(250f, 0f, 350f),
        ShipStart + new Vector3(-320f, 40f, 380f),
        ShipStart + new Vector3(120f, -60f, -420f),
    };
    /// <summary>The game camera's place over the ship's shoulder, relative to the ship.</summary>
    public static readonly Vector3 CameraOffset = new Vector3(0f, 6f, -22f);
    /// <summary>
    /// Used for the base's access area and the G-force shells so that raycasts pass through them.
    /// </summary>
    const int IgnoreRaycastLayer = 2; // Unity's built-in "Ignore Raycast" layer
    #endregion

    #region Lookup ------------------------------------------------------------
    /// <summary>The live scene object with that name (an active one first), or null.</summary>
    public static GameObject Find(string name)
    {
        // One pass over every live object: the first active match is returned at once, otherwise
        // the first inactive match seen, otherwise null. With duplicate names, the order of
        // AllLiveObjects decides which one wins.
        GameObject inactive = null;
        foreach (GameObject go in EngineHost.AllLiveObjects)
        {
            // Destroyed objects compare equal to null in Unity and are skipped here.
            if (go == null || go.name != name) continue;
            if (go.activeInHierarchy) return go;
            // Only the first inactive match is kept, so a later inactive duplicate never replaces
            // it.
            if (inactive == null) inactive = go;
        }
        return inactive;
    }
    #endregion

    #region Build -------------------------------------------------------------
    public static void Build()
    {
        EngineHost.SceneBuilder = Build;
        // Prefabs must exist before anything below reads them: the game data, the audio source,
        // the gravity device, the part button and the freighter all come from GamePrefabs.
        GamePrefabs.Build();

        // The seeder goes first so its Update runs before the ship's part manager in the frame its parts finish:
        // the pair and components go on then, before the ship is finished and the inventory takes stock of it.
        GameObject seederObject = HostUtil.Make("ShipSeeder", null, typeof(ShipSeeder));

        // Managers and singletons.
        GameObject gameDataObject = HostUtil.Make("GameData", null, typeof(FO_GameData));
        FO_GameData gameData = gameDataObject.GetComponent<FO_GameData>();
        // Filled while the object is still inactive, so FO_GameData's Awake already sees its
        // prefabs.
        GamePrefabs.Assign(gameData);
        GameObject instanceObject = HostUtil.Make("InstanceData", null, typeof(FO_InstanceData));
        // Kept so the player's ship can be stored on it before the ship is activated.
        FO_InstanceData instanceData = instanceObject.GetComponent<FO_InstanceData>();
        GameObject inputObject = HostUtil.Make("Input", null, typeof(FO_Input));
        GameObject saveObject = HostUtil.Make("SaveData", null, typeof(FO_SaveData));
        GameObject audioObject = BuildAudioManager();
        GameObject libraryObject = HostUtil.Make("PartLibrary", null, typeof(FO_PartLibrary));
        GameObject connectionObject = HostUtil.Make("ConnectionBuilder", null, typeof(FO_ConnectionBuilder));
        GameObject destructionObject = HostUtil.Make("DestructionHandler", null, typeof(FO_DestructionHandler));
        GameObject levelObject = HostUtil.Make("LevelObjectManager", null, typeof(FO_LevelObjectManager));
        GameObject eventSystemObject = HostUtil.Make("EventSystem", null, typeof(EventSystem));
        // Activating an object runs its Awake, so the managers wake in this array order before any
        // world object has been built.
        foreach (GameObject go in new[] { gameDataObject, instanceObject, inputObject, saveObject, audioObject, libraryObject,
                                          connectionObject, destructionObject, levelObject, eventSystemObject })
            go.SetActive(true);

        // The world.
        FO_Ship ship = BuildPlayerShip();
        // Set while the ship is still inactive, so ActiveShip is already there when the ship and
        // the objects that read it wake.
        instanceData.ActiveShip = ship;
        // Made before the base: its Update must see Escape before FO_PlayerBase leaves the base on the
        // same key (the project's script execution order).
        GameObject exitMenu = BuildExitMenu();
        // The slider manager is a root of its own beside the base, handed back so Build can
        // activate it and the HUD's mode buttons can call it.
        GameObject baseObject = BuildBase(out FO_EnergySlider_Manager sliderManager);
        GameObject asteroidField = BuildAsteroidField();
        GameObject regionObject = BuildRegion();

        // Cameras, HUD and menus.
        GameObject cameraObject = BuildCameras(ship);
        // The HUD needs the slider manager because its three mode buttons call SetEnergyMode on
        // it.
        GameObject hud = BuildHud(sliderManager);
        GameObject inventory = BuildInventory();

        // The seeder's only input. It is set before activation, and the seeder wakes after the
        // ship in the list below.
        seederObject.GetComponent<ShipSeeder>().Ship = ship;
        // Each root wakes in this order: asteroid field, base, sliders, ship, seeder, region,
        // cameras, HUD, exit menu, inventory. Every child was already switched on, so a whole
        // hierarchy wakes together as its root turns on.
        foreach (GameObject go in new[] { asteroidField, baseObject, sliderManager.gameObject, ship.gameObject, seederObject,
                                          regionObject, cameraObject, hud, exitMenu, inventory })
            go.SetActive(true);

        // Built after everything else because it needs the asteroid positions.
        // FreighterSeeder.Seed keeps the freighter inactive until its own part and a nearby
        // asteroid have been built.
        BuildFreightVessel();
        // Built last and activated inside the call itself, unlike the roots in the list above.
        BuildGForceEffect();
    }
    #endregion

    #region Managers ----------------------------------------------------------
    static GameObject BuildAudioManager()
    {
        GameObject go = HostUtil.Make("AudioManager", null, typeof(FO_AudioManager_SFX));
        FO_AudioManager_SFX audio = go.GetComponent<FO_AudioManager_SFX>();
        // A blank clip profile, used as the default entry.
        audio.Set("_default", new FO_ClipProfile());
        audio.Set("_audioSourcePrefab", GamePrefabs.AudioSourcePrefab);
        // Callers index these with their own serialized indices (0 by default; rock damage uses 0, 1 and 2).
        // Blaster shots, collisions and rock hits are played without a stop: their clips are one-shots.
        audio.Audio_LaserBlast_Profiles = Profiles("LaserBlast", 4, 0.3f, false);
        // Beams and thrusters loop one-second clips while active, unlike the one-shot sounds
        // above.
        audio.Audio_LaserBeam_Profiles = Profiles("LaserBeam", 4, 1.0f);
        audio.Audio_TractorBeam_Profiles = Profiles("TractorBeam", 4, 1.0f);
        audio.Audio_Thruster_Profiles = Profiles("Thruster", 4, 1.0f);
        audio.Audio_ShipCollision_Profiles = Profiles("ShipCollision", 4, 0.5f, false);
        audio.Audio_RockDamage_Profiles = Profiles("RockDamage", 4, 0.5f, false);
        return go;
    }

    /// <summary>
    /// Builds count profiles, each with five clips. For example, Profiles("Thruster", 4, 1f) yields
    /// PF_000 to PF_003, with clips such as Thruster_Start_0 and Thruster_Loop_0. The start,
    /// variation-start and end clips are always 0.2 s and never loop; only the active and variation
    /// clips take seconds and loop.
    /// </summary>
    static FO_AudioProfile[] Profiles(string name, int count, float seconds, bool loop = true)
    {
        FO_AudioProfile[] profiles = new FO_AudioProfile[count];
        for (int i = 0; i < count; i++)
        {
            profiles[i] = new FO_AudioProfile
            {
                Name = "PF_" + i.ToString("000"),
                PlayOnStart = Clip(name + "_Start_" + i, 0.2f, false),
                PlayWhileActive = Clip(name + "_Loop_" + i, seconds, loop),
                PlayOnVariation = Clip(name + "_VariationStart_" + i, 0.2f, false),
                PlayWhileVariation = Clip(name + "_VariationLoop_" + i, seconds, loop),
                PlayAtEnd = Clip(name + "_End_" + i, 0.2f, false),
            };
        }
        return profiles;
    }

    static FO_ClipProfile Clip(string name, float seconds, bool loop)
    {
        return new FO_ClipProfile
        {
            Clip = AudioClip.Create(name, Mathf.Max(1, (int)(44100 * seconds)), 1, 44100, false),
            Loop = loop,
        };
    }
    #endregion

    #region Player ship -------------------------------------------------------
    static FO_Ship BuildPlayerShip()
    {
        // The Rigidbody is added before FO_Ship, so it is already present when FO_Ship's Awake
        // runs on activation.
        GameObject go = HostUtil.Make("PlayerShip", null, typeof(Rigidbody), typeof(FO_Ship), typeof(FO_LevelObject));
        go.layer = GameLayers.Player;
        go.transform.position = ShipStart;
        Rigidbody body = go.GetComponent<Rigidbody>();
        // Space flight: no gravity, and a mass of 1 against the asteroids' 500.
        body.useGravity = false;
        body.mass = 1f;

        // Parent for the ship's colliders, handed to FO_Ship as _colliderParent and put on the
        // player layer.
        GameObject colliders = HostUtil.Make("Colliders", go.transform);
        colliders.layer = GameLayers.Player;
        GameObject managerObject = HostUtil.Make("PartManager", go.transform, typeof(FO_PG_ShipPartManager));
        GameObject parts = HostUtil.Make("Parts", managerObject.transform);
        GameObject connections = HostUtil.Make("Connections", managerObject.transform);
        FO_PG_ShipPartManager manager = managerObject.GetComponent<FO_PG_ShipPartManager>();
        // Set returns its target, so calls chain. The manager receives separate parents for its
        // parts and its connections.
        manager.Set("_partsParent", parts.transform).Set("_connectionsParent", connections.transform);

        FO_Ship ship = go.GetComponent<FO_Ship>();
        ship.Set("_colliderParent", colliders.transform);
        ship.Set("TEMP_GravDevice", GamePrefabs.GravityDevice());
        ship.Set("_clickableLayer", GameLayers.WeaponHits);
        ship.TimeToStopRotating = 0.5f;

        // Runs before ActivateChildren below, so the DestructionManager object, as a child of the
        // ship, is switched on by that call.
        BuildDestructionManager(go, true);

        // Two mirrored parts of one seed, as the enemy builder starts a ship; the seeder joins them with a
        // connection pair and puts engines, a laser beam, a tractor beam and a blaster on them once they are built.
        for (int i = 0; i < 2; i++)
        {
            // Both parts use the same seed and index, so they come out as the same shape;
            // ShipSeeder mirrors them once they are built.
            FO_PG_ShipPart part = FO_PG_ShipPart.Generate(new FO_ShipPart_Details(ShipSeeder.PartSeed, 0,
                FO_PartBuildType.SurfaceOfRevolution_Standard));
            part.name = "PlayerShip_Part" + (i + 1);
            // The x positions ±4 are only a start; ShipSeeder.PlaceParts sets both positions again
            // once the parts are built.
            manager.AddPart(part, new Vector3(i == 0 ? 4f : -4f, 0f, 0f));
            part.gameObject.SetActive(true);
        }
        // Switches on every descendant while the ship root stays off, so the whole ship wakes at
        // once when Build activates it.
        ActivateChildren(go.transform);
        return ship;
    }

    static void BuildDestructionManager(GameObject owner, bool player)
    {
        GameObject go = HostUtil.Make("DestructionManager", owner.transform, typeof(FO_DestructionManager));
        // The manager is told which object it belongs to: the ship here.
        go.GetComponent<FO_DestructionManager>().Set("_owner", owner);
        // The explosion and the debris both run 1.5 s and linger 0.5 s; the debris also moves 5
        // toward the camera.
        GameObject explosion = HostUtil.Make("Explosion", go.transform, typeof(ParticleSystem), typeof(CX_Effect_Particles_OneShot));
        explosion.GetComponent<CX_Effect_Particles_OneShot>()
            .Set("_particles", explosion.GetComponent<ParticleSystem>()).Set("_duration", 1.5f).Set("_lingerTime", 0.5f);
        GameObject debris = HostUtil.Make("Debris", go.transform, typeof(ParticleSystem), typeof(FO_Effect_Particles_MoveTowardCamera));
        debris.GetComponent<FO_Effect_Particles_MoveTowardCamera>()
            .Set("_particles", debris.GetComponent<ParticleSystem>()).Set("_duration", 1.5f).Set("_lingerTime", 0.5f).Set("_moveDistance", 5f);
        // Only the player's destruction manager gets the ship-destroyed effect.
        if (player)
            HostUtil.Make("PlayerShipDestroyed", go.transform, typeof(FO_Effect_PlayerShipDestroyed));
        // The DestructionManager object itself is turned on by its owner's ActivateChildren, not
        // here.
        ActivateChildren(go.transform);
    }
    #endregion

    #region Base --------------------------------------------------------------
    static GameObject BuildBase(out FO_EnergySlider_Manager sliderManager)
    {
        GameObject go = HostUtil.Make("Base", null, typeof(FO_PlayerBase), typeof(FO_LevelObject));
        go.layer = GameLayers.Base;
        go.transform.position = BasePosition;

        GameObject glow = HostUtil.Make("BaseGlow", go.transform, typeof(MeshFilter), typeof(MeshRenderer));
        glow.layer = GameLayers.Base;
        // A 30 × 6 × 30 box centred on the base: the renderer FO_PlayerBase is given as
        // _glowRenderer.
        glow.GetComponent<MeshFilter>().sharedMesh = GamePrefabs.BoxMesh(new Vector3(30f, 6f, 30f), Vector3.zero);
        glow.GetComponent<MeshRenderer>().sharedMaterial = HostUtil.Material("BaseGlow");

        // FO_PlayerBase tests the ship's position against this collider's bounds; it takes no raycasts.
        GameObject access = HostUtil.Make("BaseAccessArea", go.transform, typeof(BoxCollider));
        access.layer = IgnoreRaycastLayer;
        BoxCollider box = access.GetComponent<BoxCollider>();
        box.isTrigger = true;
        // An 80-unit cube around the base, reaching 40 from its centre on each axis; the ship's
        // start, 150 away on z, lies well outside it.
        box.size = new Vector3(80f, 80f, 80f);

        GameObject builder = HostUtil.Make("ShipBuilder", go.transform, typeof(FO_ShipBuilder));
        GameObject ghosts = HostUtil.Make("GhostConnections", builder.transform);
        GameObject floating = HostUtil.Make("FloatingComponents", builder.transform);
        // Parents for the builder's ghost connections and its floating components.
        builder.GetComponent<FO_ShipBuilder>()
            .Set("_ghostParent", ghosts.transform).Set("_floatingComponentParent", floating.transform);

        go.GetComponent<FO_PlayerBase>()
            .Set("_accessArea", box).Set("_glowRenderer", glow.GetComponent<MeshRenderer>())
            .Set("tempColor1", new Color(0.2f, 0.4f, 1f)).Set("tempColor2", new Color(0.2f, 1f, 0.4f));
        // Glow, access area, builder and its two parents are switched on; the base root waits for
        // Build.
        ActivateChildren(go.transform);

        // The energy sliders of the builder stand beside the base (shown only while docked).
        GameObject sliders = HostUtil.Make("EnergySliders", null, typeof(FO_EnergySlider_Manager), typeof(FO_LevelObject));
        // 25 to the base's left, at (-25, -1000, 150) in world space.
        sliders.transform.position = BasePosition + new Vector3(-25f, 0f, 0f);
        GameObject origin = HostUtil.Make("SliderOrigin", sliders.transform);
        sliderManager = sliders.GetComponent<FO_EnergySlider_Manager>();
        // The game starts in Mining: FO_Ship's starting weapon slots (laser beam, tractor beam) are that mode's.
        sliderManager.Set("_sliderOrigin", origin.transform).Set("_sliderSpacing", 3f).Set("_startMode", TEMP_EnergyMode.Mining);
        // Parallel arrays: index i pairs a slider's object name with the manager field it fills.
        string[] names = { "Slider_Mobility", "Slider_Weapons", "Slider_Shields" };
        string[] fields = { "_mobilitySlider", "_weaponsSlider", "_shieldsSlider" };
        for (int i = 0; i < 3; i++)
        {
            GameObject slider = HostUtil.Make(names[i], sliders.transform, typeof(CapsuleCollider), typeof(FO_Tool_Slider));
            slider.layer = GameLayers.Builder;
            // Steps of 3 match _sliderSpacing, so the sliders stand at x = 0, 3 and 6 from the
            // sliders root.
            slider.transform.localPosition = new Vector3(3f * i, 0f, 0f);
            CapsuleCollider capsule = slider.GetComponent<CapsuleCollider>();
            capsule.radius = 0.5f;
            capsule.height = 10f;
            // Direction 1 is the Y axis, so each slider is an upright capsule 10 tall and 1
            // across.
            capsule.direction = 1;
            GameObject handle = HostUtil.Make(names[i] + "_Handle", slider.transform, typeof(SphereCollider));
            handle.layer = GameLayers.Builder;
            // The handle's sphere collider sits on the builder layer like the slider, with a
            // radius of 1.
            handle.GetComponent<SphereCollider>().radius = 1f;
            handle.SetActive(true);
            slider.GetComponent<FO_Tool_Slider>().Set("_collider", capsule).Set("_handle", handle);
            sliderManager.Set(fields[i], slider.GetComponent<FO_Tool_Slider>());
            // Switched on under the still-inactive sliders root, which Build activates with the
            // other roots.
            slider.SetActive(true);
        }
        origin.SetActive(true);
        return go;
    }
    #endregion

    #region Asteroids ---------------------------------------------------------
    static GameObject BuildAsteroidField()
    {
        GameObject field = HostUtil.Make("AsteroidField", null, typeof(FO_AsteroidManager));
        for (int i = 0; i < AsteroidPositions.Length; i++)
        {
            // Named "Asteroid 1" to "Asteroid 3". The field root sits at the origin, so local
            // positions equal world positions.
            GameObject asteroid = HostUtil.Make("Asteroid " + (i + 1), field.transform,
                typeof(Rigidbody), typeof(FO_MinableAsteroid), typeof(FO_MinableVoxelManager), typeof(FO_LevelObject));
            asteroid.layer = GameLayers.Voxel;
            asteroid.transform.localPosition = AsteroidPositions[i];
            Rigidbody body = asteroid.GetComponent<Rigidbody>();
            body.useGravity = false;
            // Heavy against the ship's mass of 1, with drag so that pushed rocks slow down.
            body.mass = 500f;
            body.drag = 0.5f;
            body.angularDrag = 0.5f;
            asteroid.GetComponent<FO_MinableVoxelManager>()
                .Set("_placer", asteroid.GetComponent<FO_MinableAsteroid>()).Set("_minimumMass", 1f);
            // Each asteroid is switched on under the inactive field, so the whole field wakes when
            // Build activates it.
            asteroid.SetActive(true);
        }
        return field;
    }
    #endregion

    #region Region and enemies ------------------------------------------------
    static GameObject BuildRegion()
    {
        GameObject go = HostUtil.Make("Region", null, typeof(FO_Region), typeof(FO_LevelObject));
        // Every point of the spawn sphere lies farther than an enemy's detection radius (500) from the ship's start and the base.
        go.transform.position = ShipStart + new Vector3(0f, 0f, 1200f);
        FO_Region region = go.GetComponent<FO_Region>();
        // Taking the spawn sphere as centred on the region, its nearest point to the ship's start
        // is 1200 − 500 = 700 away and to the base 1050 − 500 = 550, both beyond the 500 detection
        // radius.
        region.Set("_ID", 0).Set("_radius", 1500f).Set("_spawnRadius", 500f);

        GameObject builder = HostUtil.Make("EnemyShipBuilder", go.transform, typeof(FO_EnemyShipBuilder));
        // Region part sets are generated under this parent; they keep the world origin as their place.
        GameObject regionParts = HostUtil.Make("RegionParts", builder.transform);
        FO_EnemyShipBuilder enemyBuilder = builder.GetComponent<FO_EnemyShipBuilder>();
        // One region seed and two desired ship seeds, passed as lists.
        enemyBuilder.Set("_regionsParent", regionParts.transform)
            .Set("_regionSeeds", new List<int> { 1001 })
            .Set("_desiredShipSeeds", new List<int> { 2001, 2002 })
            // Room for the first mirrored pair of generated parts (each up to about 13 across) and secondary parts beside them.
            .Set("_shipSize", new Vector3(50f, 25f, 50f));
        // Turned on while the builder and region are still off; ActivateChildren below then
        // reaches the builder.
        regionParts.SetActive(true);

        // Outside the region: the enemies it parents move with a floating-origin shift by their own FO_LevelObject.
        GameObject actors = HostUtil.Make("ActorManager", null, typeof(FO_ActorManager));
        // At most 3 enemies; the enemy layer is passed as a layer mask, not as a layer index.
        actors.GetComponent<FO_ActorManager>()
            .Set("_activeRegion", region).Set("_enemyBuilder", enemyBuilder)
            .Set("_maxSpawnCount", 3).Set("_enemyLayer", GameLayers.Mask(GameLayers.Enemy));
        // The actor manager is a root that is activated here at once, while the region it points
        // to waits for Build's list.
        actors.SetActive(true);
        // Switches on the enemy builder and its part parent; the region root itself waits for
        // Build.
        ActivateChildren(go.transform);
        return go;
    }

    static void BuildFreightVessel()
    {
        FO_FreightVessel prefab = GamePrefabs.FreightVessel;
        // Without a freighter prefab, the scene simply has no freighter.
        if (prefab == null) return;
        Vector3 asteroid = AsteroidPositions[0];
        // 30 above and 160 behind the first asteroid, at (250, -970, 190), facing it.
        // FreighterSeeder later moves the freighter to just off the asteroid's surface.
        Vector3 position = asteroid + new Vector3(0f, 30f, -160f);
        FO_FreightVessel vessel = UnityEngine.Object.Instantiate(prefab, position,
            Quaternion.LookRotation(asteroid - position));
        vessel.name = "FreightVessel";
        // Seed switches the freighter off again and builds its part; the rest happens in
        // FreighterSeeder.Update.
        FreighterSeeder.Seed(vessel);
    }
    #endregion

    #region Cameras -----------------------------------------------------------
    static GameObject BuildCameras(FO_Ship ship)
    {
        GameObject go = HostUtil.Make("CameraManager", null, typeof(FO_CameraManager));
        // The manager sits at the ship's start, so the game camera's local offset puts it at (0,
        // -994, -22).
        go.transform.position = ShipStart;

        // FO_GameCamera_OTS keeps its distance from its local position: the over-the-shoulder offset.
        GameObject game = HostUtil.Make("GameCamera", go.transform, typeof(Camera), typeof(FO_GameCamera_OTS));
        game.tag = "MainCamera";
        game.transform.localPosition = CameraOffset;
        // Looks at a point 2 above the ship's start.
        game.transform.LookAt(ShipStart + new Vector3(0f, 2f, 0f));
        Camera gameCamera = game.GetComponent<Camera>();
        gameCamera.fieldOfView = 60f;
        gameCamera.nearClipPlane = 0.3f;
        // A far plane of 20000 reaches well past the region, which lies 1200 ahead with a 1500
        // radius.
        gameCamera.farClipPlane = 20000f;
        game.GetComponent<FO_GameCamera_OTS>()
            .Set("_target", ship).Set("_collisionLayers", GameLayers.Obstacles)
            .Set("_baseFocalPoint", new Vector3(0f, 2f, 10f)).Set("_dampening", 5f);

        GameObject builder = HostUtil.Make("BuilderCamera", go.transform, typeof(Camera), typeof(FO_Builder_Camera));
        // Also tagged MainCamera, but it stays inactive, so only the game camera is live at the
        // start.
        builder.tag = "MainCamera";
        // 40 above and 60 behind the base, looking at it.
        builder.transform.position = BasePosition + new Vector3(0f, 40f, -60f);
        builder.transform.LookAt(BasePosition);
        Camera builderCamera = builder.GetComponent<Camera>();
        builderCamera.fieldOfView = 60f;
        builderCamera.nearClipPlane = 0.3f;
        builderCamera.farClipPlane = 20000f;
        GameObject focal = HostUtil.Make("FocalPoint", go.transform, typeof(MeshFilter), typeof(MeshRenderer));
        focal.GetComponent<MeshFilter>().sharedMesh = GamePrefabs.BoxMesh(Vector3.one * 0.5f, Vector3.zero);
        focal.GetComponent<MeshRenderer>().sharedMaterial = HostUtil.Material("FocalPoint");
        // The zoom ranges from 10 to 200, and the focal point is kept within ±60 on x and z and
        // ±40 on y.
        builder.GetComponent<FO_Builder_Camera>()
            .Set("temp", HostUtil.Material("BuilderGrid")).Set("TEMP_HalfSize", new CX_GridIndex(10, 10, 10))
            .Set("_focalPointVisual", focal.transform).Set("_cameraSmoothTime", 0.25f)
            .Set("_zoomDistance", new Vector2(10f, 200f)).Set("_zoomSpeed", 5f).Set("_trackballSpeed", 0.2f)
            .Set("_maxDot", 0.95f).Set("_gridSize", 10)
            .Set("_XY", new Color(0f, 0f, 1f, 0.3f)).Set("_XZ", new Color(0f, 1f, 0f, 0.3f)).Set("_YZ", new Color(1f, 0f, 0f, 0.3f))
            .Set("_focalPointBoundsMax", new Vector3(60f, 40f, 60f)).Set("_focalPointBoundsMin", new Vector3(-60f, -40f, -60f));

        go.GetComponent<FO_CameraManager>()
            .Set("_buildCamera", builder.GetComponent<FO_Builder_Camera>())
            .Set("_gameCamera", game.GetComponent<FO_GameCamera_OTS>());
        // The game camera is switched on while the focal marker stays off, and the builder camera
        // is left inactive.
        game.SetActive(true);
        focal.SetActive(false);
        // The builder camera stays off until the ship docks (FO_CameraManager switches them).
        return go;
    }

    /// <summary>The G-force effect: two tinted shells that follow the player's ship and fade in with its acceleration.</summary>
    static void BuildGForceEffect()
    {
        GameObject go = HostUtil.Make("GForceEffect", null, typeof(FO_VisualEffect_GForce));
        // Starts at the ship's start; the two shells are 12 × 12 × 24 boxes on the Ignore Raycast
        // layer.
        go.transform.position = ShipStart;
        MeshRenderer[] shells = new MeshRenderer[2];
        string[] names = { "GForceBase", "GForcePolish" };
        for (int i = 0; i < 2; i++)
        {
            GameObject shell = HostUtil.Make(names[i], go.transform, typeof(MeshFilter), typeof(MeshRenderer));
            shell.layer = IgnoreRaycastLayer;
            shell.GetComponent<MeshFilter>().sharedMesh = GamePrefabs.BoxMesh(new Vector3(12f, 12f, 24f), Vector3.zero);
            Material material = HostUtil.Material(names[i]);
            // The base shell is more opaque, at an alpha of 0.4, than the polish shell at 0.25.
            material.SetColor("_TintColor", new Color(1f, 1f, 1f, i == 0 ? 0.4f : 0.25f));
            shells[i] = shell.GetComponent<MeshRenderer>();
            shells[i].sharedMaterial = material;
            shell.SetActive(true);
        }
        go.GetComponent<FO_VisualEffect_GForce>().Set("_effectBase", shells[0]).Set("_effectPolish", shells[1]);
        // Activated here directly, root and shells together, after all the other roots.
        go.SetActive(true);
    }
    #endregion

    #region HUD ---------------------------------------------------------------
    static GameObject BuildHud(FO_EnergySlider_Manager sliderManager)
    {
        // A root with no components; it stays inactive until Build's list, so every HUD script
        // wakes together.
        GameObject hud = HostUtil.Make("HUD", null);

        // Energy bars and the three energy-mode entries.
        GameObject bars = UI("EnergyBars", hud.transform, new Vector2(220f, 960f), new Vector2(400f, 240f));
        bars.AddComponent<FO_EnergyBars_Manager>();
        // The bars are 28 apart, from 1040 down to 928, each 360 × 20 and centred at x = 220.
        Image health = Bar("HealthBar", bars.transform, 1040f, new Color(0.9f, 0.2f, 0.2f));
        Image shield = Bar("ShieldBar", bars.transform, 1012f, new Color(0.2f, 0.6f, 1f));
        Image weapons = Bar("WeaponsBar", bars.transform, 984f, new Color(1f, 0.6f, 0.2f));
        Image boost = Bar("BoostBar", bars.transform, 956f, new Color(1f, 1f, 0.3f));
        Image engines = Bar("EnginesBar", bars.transform, 928f, new Color(0.3f, 1f, 0.3f));
        // Starts at "Mining" to match the slider manager's starting mode.
        Text modeText = Label("EnergyModeText", bars.transform, new Vector2(220f, 895f), new Vector2(300f, 30f), "Mining");
        string[] modes = { "Mining", "Combat", "Travel" };
        Text[] modeTexts = new Text[3];
        Image[] modeImages = new Image[3];
        for (int i = 0; i < 3; i++)
        {
            // A for loop shares one variable across iterations, so without this copy every
            // listener would see i after the loop ends (3) rather than its own 0, 1 or 2.
            int mode = i;
            Button button = MakeButton("Button_" + modes[i], bars.transform, new Vector2(110f + 110f * i, 855f), new Vector2(100f, 40f), modes[i],
                out modeImages[i], out modeTexts[i]);
            // The index order Mining, Combat, Travel is what SetEnergyMode receives, as 0, 1 and
            // 2.
            button.onClick.AddListener(() => sliderManager.SetEnergyMode(mode));
        }
        bars.GetComponent<FO_EnergyBars_Manager>()
            .Set("_healthBar", health).Set("_shieldBar", shield).Set("_weaponsBar", weapons).Set("_boostBar", boost)
            .Set("_enginesBar", engines).Set("_energyMode_Text", modeText)
            .Set("_activeTexts", modeTexts).Set("_activeImages", modeImages)
            .Set("_startColor", Color.white).Set("_endColor", new Color(1f, 0.8f, 0.2f));

        // Mouse button weapon display.
        GameObject mouse = UI("MouseButtons", hud.transform, new Vector2(1760f, 70f), new Vector2(260f, 120f));
        FO_MouseButton_Manager mouseManager = mouse.AddComponent<FO_MouseButton_Manager>();
        // The left-button icon sits at x = 1700 and the right-button icon at 1820, each with its
        // caption 60 below.
        Image lmb = Graphic<Image>("LMB", mouse.transform, new Vector2(1700f, 90f), new Vector2(80f, 80f));
        Text lmbText = Label("LMB_Text", mouse.transform, new Vector2(1700f, 30f), new Vector2(120f, 30f), "");
        Image rmb = Graphic<Image>("RMB", mouse.transform, new Vector2(1820f, 90f), new Vector2(80f, 80f));
        Text rmbText = Label("RMB_Text", mouse.transform, new Vector2(1820f, 30f), new Vector2(120f, 30f), "");
        // One 1 × 1 sprite for each weapon and for no weapon.
        mouseManager.Set("_laserBeam", MakeSprite("LaserBeam")).Set("_laserBlaster", MakeSprite("LaserBlaster"))
            .Set("_tractorBeam", MakeSprite("TractorBeam")).Set("_none", MakeSprite("None"))
            .Set("_LMB", lmb).Set("_LMB_Text", lmbText).Set("_RMB", rmb).Set("_RMB_Text", rmbText);

        // The "F" prompt near the base.
        GameObject message = UI("ActiveMessage", hud.transform, new Vector2(960f, 300f), new Vector2(200f, 60f));
        FO_UI_ActiveMessage active = message.AddComponent<FO_UI_ActiveMessage>();
        Text messageText = Label("ActiveMessageText", message.transform, new Vector2(960f, 300f), new Vector2(200f, 60f), "");
        // The prompt's text starts empty; FO_UI_ActiveMessage writes it.
        active.Set("_text", messageText);
        return hud;
    }

    /// <summary>
    /// Full at the start. The names end in Bar, so Program.ShowScreen prints their fill amount.
    /// </summary>
    static Image Bar(string name, Transform parent, float y, Color color)
    {
        Image image = Graphic<Image>(name, parent, new Vector2(220f, y), new Vector2(360f, 20f));
        image.color = color;
        image.fillAmount = 1f;
        return image;
    }
    #endregion

    #region Inventory ---------------------------------------------------------
    static GameObject BuildInventory()
    {
        GameObject go = HostUtil.Make("Inventory", null);
        FO_Inventory inventory = go.AddComponent<FO_Inventory>();

        // Centred at x = 1620 and 600 wide, the panel spans x 1320 to 1920 at full height, with a
        // translucent black backing.
        GameObject panel = UI("InventoryPanel", go.transform, new Vector2(1620f, 540f), new Vector2(600f, 1080f));
        panel.AddComponent<Image>().color = new Color(0f, 0f, 0f, 0.6f);
        GameObject buttonParent = UI("InventoryButtons", panel.transform, new Vector2(1620f, 760f), new Vector2(560f, 560f));
        // The buttons are added at run time; as a grid layout group in the UI, this places them in rows.
        buttonParent.AddComponent<HostGridLayout>();
        Text owned = Label("ResourceOwnedText", panel.transform, new Vector2(1620f, 1050f), new Vector2(300f, 40f), "0");

        GameObject preview = UI("PreviewPanel", panel.transform, new Vector2(1620f, 300f), new Vector2(560f, 300f));
        preview.AddComponent<Image>().color = new Color(0f, 0f, 0f, 0.8f);
        Text previewName = Label("PreviewName", preview.transform, new Vector2(1620f, 430f), new Vector2(500f, 30f), "");
        Text previewDetails = Label("PreviewDetails", preview.transform, new Vector2(1620f, 390f), new Vector2(500f, 30f), "");

        GameObject forge = UI("ForgeOptions", panel.transform, new Vector2(1620f, 90f), new Vector2(560f, 120f));
        // FO_Button is added to the Button's object, and the Button's click forwards to its
        // ButtonPressed.
        Button forgeButton = MakeButton("Forge", forge.transform, new Vector2(1620f, 80f), new Vector2(200f, 60f), "Forge",
            out Image forgeImage, out Text forgeText);
        FO_Button forgeFO = forgeButton.gameObject.AddComponent<FO_Button>();
        forgeButton.onClick.AddListener(forgeFO.ButtonPressed);
        Text cost = Label("ResourceCostText", forge.transform, new Vector2(1620f, 140f), new Vector2(300f, 30f), "0");

        // The inventory button sits at the top right and is wired to FO_Button in the same way as
        // the forge button.
        Button invButton = MakeButton("InventoryButton", go.transform, new Vector2(1850f, 1030f), new Vector2(120f, 60f), "Inventory",
            out Image invImage, out Text invText);
        FO_Button invFO = invButton.gameObject.AddComponent<FO_Button>();
        invButton.onClick.AddListener(invFO.ButtonPressed);

        // Preview models sit in world space under these parents, shown by the inventory cameras.
        GameObject partsParent = HostUtil.Make("InventoryParts", go.transform);
        GameObject componentsParent = HostUtil.Make("InventoryComponents", go.transform);
        // The preview camera draws into a 256-pixel texture and the inventory camera into a
        // 128-pixel one.
        Camera previewCam = TextureCamera("PreviewCamera", go.transform, 256);
        Camera inventoryCam = TextureCamera("InventoryCamera", go.transform, 128);

        // The open-inventory viewport is 1300/1920 ≈ 0.68 of the width, so the view ends at x =
        // 1300, just left of the panel's edge at 1320.
        inventory.Set("_inventoryPanel", panel.GetComponent<RectTransform>())
            .Set("_previewPanel", preview.GetComponent<RectTransform>())
            .Set("_default", new FO_CameraSetup { ViewportRectXY = Vector2.zero, ViewportRectWH = Vector2.one })
            .Set("_inventoryOpen", new FO_CameraSetup { ViewportRectXY = Vector2.zero, ViewportRectWH = new Vector2(1300f / 1920f, 1f) })
            .Set("_previewCamera", previewCam)
            .Set("_inventoryCamera", inventoryCam)
            .Set("_renderTexture_inventory", inventoryCam.targetTexture)
            .Set("_viewableLayer", GameLayers.Mask(GameLayers.Preview))
            .Set("_previewRotation", new Vector3(0f, 45f, 0f))
            .Set("_buttonPrefab", GamePrefabs.PartButtonPrefab)
            .Set("_buttonParent", buttonParent.transform)
            .Set("_partsParent", partsParent.transform)
            .Set("_componentsParent", componentsParent.transform)
            .Set("_forgeOptions", forge)
            .Set("_forgeButton", forgeFO)
            .Set("_resouceOwnedText", owned)
            .Set("_resouceCostText", cost)
            .Set("_previewName", previewName)
            .Set("_previewDetails", previewDetails)
            .Set("_inventoryButton", invFO);

        // These children are switched on; the inventory root waits for Build's list.
        foreach (GameObject child in new[] { partsParent, componentsParent, previewCam.gameObject, inventoryCam.gameObject })
            child.SetActive(true);
        // Closed at start: panel, preview and forge options are shown by the inventory itself.
        panel.SetActive(false);
        // The preview and forge options start hidden, like the panel.
        preview.SetActive(false);
        forge.SetActive(false);
        return go;
    }
    #endregion

    #region Exit menu ---------------------------------------------------------
    static GameObject BuildExitMenu()
    {
        GameObject go = HostUtil.Make("ExitMenu", null);
        FO_ExitMenu menu = go.AddComponent<FO_ExitMenu>();
        GameObject panel = UI("ExitMenuPanel", go.transform, new Vector2(960f, 540f), new Vector2(600f, 400f));
        panel.AddComponent<Image>().color = new Color(0f, 0f, 0f, 0.8f);
        // The button images and labels are not needed here and are discarded.
        Button resume = MakeButton("Button_Resume", panel.transform, new Vector2(960f, 600f), new Vector2(300f, 80f), "Resume", out _, out _);
        Button exit = MakeButton("Button_Exit", panel.transform, new Vector2(960f, 480f), new Vector2(300f, 80f), "Exit", out _, out _);
        resume.onClick.AddListener(menu.OnResumePressed);
        exit.onClick.AddListener(menu.OnExitPressed);
        menu.Set("_exitMenuPanel", panel);
        // Hidden at start; FO_ExitMenu keeps the panel in _exitMenuPanel.
        panel.SetActive(false);
        return go;
    }
    #endregion

    #region UI helpers --------------------------------------------------------
    /// <summary>A UI element (RectTransform) centred at a screen point, under an inactive root.</summary>
    static GameObject UI(string name, Transform parent, Vector2 center, Vector2 size)
    {
        // Created active, not through Make, but parented under an inactive root, so it is not
        // active in the hierarchy until that root is.
        GameObject go = new GameObject(name, typeof(RectTransform));
        go.layer = GameLayers.UI;
        // Not keeping the world position; the centre is set afterwards.
        go.transform.SetParent(parent, false);
        RectTransform rect = go.GetComponent<RectTransform>();
        rect.sizeDelta = size;
        // Centres are in screen pixels: the layout assumes the 1920-wide screen that the inventory
        // viewport divides by.
        rect.position = new Vector3(center.x, center.y, 0f);
        return go;
    }

    /// <summary>
    /// Adds a graphic of type T to a new UI element and turns its raycasts off.
    /// </summary>
    static T Graphic<T>(string name, Transform parent, Vector2 center, Vector2 size) where T : Graphic
    {
        T graphic = UI(name, parent, center, size).AddComponent<T>();
        graphic.raycastTarget = false; // HUD graphics must not block the play area
        return graphic;
    }

    static Text Label(string name, Transform parent, Vector2 center, Vector2 size, string text)
    {
        Text label = Graphic<Text>(name, parent, center, size);
        label.text = text;
        return label;
    }

    /// <summary>
    /// The image takes raycasts so the button can be clicked, while the caption, made by Label,
    /// does not, so it never blocks the button beneath it.
    /// </summary>
    static Button MakeButton(string name, Transform parent, Vector2 center, Vector2 size, string caption, out Image image, out Text text)
    {
        GameObject go = UI(name, parent, center, size);
        image = go.AddComponent<Image>();
        image.raycastTarget = true;
        Button button = go.AddComponent<Button>();
        text = Label(name + "_Text", go.transform, center, size, caption);
        return button;
    }

    static Sprite MakeSprite(string name)
    {
        // A 1 × 1 texture with its pivot at the corner.
        Sprite sprite = Sprite.Create(new Texture2D(1, 1), new Rect(0f, 0f, 1f, 1f), Vector2.zero);
        sprite.name = name;
        return sprite;
    }
    #endregion

    #region Misc helpers ------------------------------------------------------
    /// <summary>A camera above the preview models that draws into a square render texture of the given size.</summary>
    static Camera TextureCamera(string name, Transform parent, int size)
    {
        Camera camera = HostUtil.Make(name, parent, typeof(Camera)).GetComponent<Camera>();
        // 16 above the world origin, looking straight down at it.
        camera.transform.position = new Vector3(0f, 16f, 0f);
        camera.transform.LookAt(Vector3.zero);
        // A square texture with a 16-bit depth buffer.
        camera.targetTexture = new RenderTexture(size, size, 16);
        // A low depth, so it renders before cameras with higher depth values.
        camera.depth = -10f;
        return camera;
    }

    /// <summary>Activates every object below parent (not parent itself).</summary>
    static void ActivateChildren(Transform parent)
    {
        // Depth first: each child is switched on and then its own children, while parent's own
        // active flag is left as it is.
        for (int i = 0; i < parent.childCount; i++)
        {
            parent.GetChild(i).gameObject.SetActive(true);
            ActivateChildren(parent.GetChild(i));
        }
    }
    #endregion
}

/// <summary>
/// Scene-side helper that finishes the player's starting ship the way the enemy builder assembles a
/// ship: once the two seeded parts are built it mirrors them, joins them with a connection pair and puts
/// engines (rear faces), a laser beam, a tractor beam and a blaster (front faces) on their component grids.
/// </summary>
public class ShipSeeder : MonoBehaviour
{
    /// <summary>
    /// The same seed BuildPlayerShip gives both starting parts.
    /// </summary>
    public const int PartSeed = 7;
    public FO_Ship Ship;
    /// <summary>
    /// Each phase runs once; the flags stop a repeat should Update run again.
    /// </summary>
    bool _partsPlaced;
    bool _componentsPlaced;
    FO_PG_ConnectionPair _pair;
    /// <summary>
    /// The pair's two connections, kept so that no component is placed over them.
    /// </summary>
    FO_PG_Connection _conA, _conB;

    void Update()
    {
        // With no ship, the seeder switches itself off for good.
        if (Ship == null) { enabled = false; return; }
        List<FO_PG_ShipPart> parts = Ship.PartManager.Parts;
        // Fewer than two parts means there is nothing to pair, so the seeder stops.
        if (parts.Count < 2) { enabled = false; return; }
        // Waits, frame after frame, until every part the manager holds is built, not only the
        // first two.
        foreach (FO_PG_ShipPart part in parts)
            if (!part.IsInitialized) return;

        if (!_partsPlaced)
        {
            _partsPlaced = true;
            // Only the first two parts are paired.
            PlaceParts(parts[0], parts[1]);
        }
        if (!_componentsPlaced)
        {
            _componentsPlaced = true;
            PlaceComponents(parts);
            // If the part manager already finished, the ship registered without them: register again.
            if (!Ship.PartManager.IsBuilding)
            {
                // Only when the part manager has finished building; otherwise its own finish
                // registers the new components.
                Ship.RegisterComponents();
                // The material mode is set to Travel after registering again.
                Ship.SetMaterialMode(FO_PartConfiguration.Travel);
            }
            enabled = false;
        }
    }

    /// <summary>As FO_EnemyShipBuilder.AddInitialPartSet: a mirrored pair facing each other across x = 0.</summary>
    void PlaceParts(FO_PG_ShipPart part, FO_PG_ShipPart otherPart)
    {
        // Each part records the other as its pair.
        part.PairedPart = otherPart;
        otherPart.PairedPart = part;
        // The connection whose normal is closest to sideways, so the pair sits side by side.
        FO_PG_Connection conA = null;
        // The score is |x| − 0.5·|z|: a normal of (1, 0, 0) scores 1, (0.7, 0, 0.7) scores 0.35
        // and (0, 0, 1) scores −0.5. On ties the first connection wins.
        float best = float.MinValue;
        foreach (FO_PG_Connection con in part.Connections)
        {
            float side = Mathf.Abs(con.Normal.x) - Mathf.Abs(con.Normal.z) * 0.5f;
            if (side > best) { best = side; conA = con; }
        }
        // Without a suitable connection on either part, no pair is made and the parts stay where
        // they are.
        if (conA == null) return;
        FO_PG_Connection conB = otherPart.FindBestReflectedConnection(conA.Normal);
        if (conB == null) return;
        // Turned about their axis of revolution only, which stays on the ship's forward axis: the end caps face
        // straight ahead and back, so engines on the rear caps push along the ship.
        part.transform.localRotation = Quaternion.FromToRotation(new Vector3(conA.Normal.x, conA.Normal.y, 0f), Vector3.left);
        otherPart.transform.localRotation = Quaternion.FromToRotation(new Vector3(conB.Normal.x, conB.Normal.y, 0f), Vector3.right);
        float xSize = part.WorldBounds.extents.x;
        float min = FO_GameData.Instance.ConnectionPair_minPartSpacing + xSize;
        // With spacing s and half-width e, x = e + 1.5s. For example, e = 5 and s = 2 give parts
        // at x = ±8. Only the first part's size is used for both.
        Vector3 pos = Vector3.right * (min + FO_GameData.Instance.ConnectionPair_minPartSpacing * 0.5f);
        part.transform.localPosition = pos;
        otherPart.transform.localPosition = -pos;

        _conA = conA;
        _conB = conB;
        // The pair's length is the distance between the two connections after the parts have been
        // moved.
        _pair = FO_PG_ConnectionPair.Instantiate(new FO_PG_ConnectionPair_Details(conA, conB,
            (conA.transform.position - conB.transform.position).magnitude));
        _pair.name = "PlayerShip_Connection";
        _pair.SetPartConfiguration(FO_PartConfiguration.Build_Invisible);
        _pair.Rebuild();
        // The pair is built invisible and rebuilt before it is handed to the part manager.
        Ship.PartManager.AddConnectionPair(_pair, true);
    }

    void PlaceComponents(List<FO_PG_ShipPart> parts)
    {
        // The paired faces start as used, so no component covers them.
        HashSet<FO_PG_Connection> used = new HashSet<FO_PG_Connection> { _conA, _conB };
        // Each component manager is collected once, so its visuals are updated once at the end.
        HashSet<FO_ComponentManager> touched = new HashSet<FO_ComponentManager>();
        // Engines on both parts' most rear-facing faces as twins (FO_EnemyShipBuilder.GenerateTwinComponents), the
        // second at the first one's mirror image across x = 0, so their thrust is balanced; weapons on the most
        // forward-facing faces.
        FO_ShipComponent engine = Place(parts[0], Vector3.back, FO_ShipComponentType.Engine, used, touched);
        // For example, an engine at ship-local (8.5, −1, −6) gives a target of (−8.5, −1, −6) for
        // its twin. Without a first engine, the twin is not placed.
        if (engine != null)
            Place(parts[1], Vector3.back, FO_ShipComponentType.Engine, used, touched, Ship.transform.TransformPoint(
                Vector3.Scale(Ship.transform.InverseTransformPoint(engine.transform.position), new Vector3(-1f, 1f, 1f))));
        // The blaster also goes on part 0, but the laser's face is already used, so it lands on
        // the next most forward face.
        Place(parts[0], Vector3.forward, FO_ShipComponentType.Laser_Beam, used, touched);
        Place(parts[1], Vector3.forward, FO_ShipComponentType.Tractor_Beam, used, touched);
        Place(parts[0], Vector3.forward, FO_ShipComponentType.Laser_Blaster, used, touched);
        foreach (FO_ComponentManager manager in touched)
            manager.UpdateVisuals();
    }

    /// <summary>
    /// The footprints are tried largest first: 2×2, then 1×2, 2×1 and 1×1.
    /// </summary>
    static readonly int[,] Sizes = { { 2, 2 }, { 1, 2 }, { 2, 1 }, { 1, 1 } };

    FO_ShipComponent Place(FO_PG_ShipPart part, Vector3 direction, FO_ShipComponentType type,
        HashSet<FO_PG_Connection> used, HashSet<FO_ComponentManager> touched, Vector3? near = null)
    {
        List<FO_PG_Connection> connections = part.Connections;
        // Faces that are already used are dropped from this list.
        connections.RemoveAll(c => used.Contains(c));
        // Sorted by the dot product with direction in world axes, most aligned first: for back, a
        // normal of (0, 0, −1) comes first and (0, 0, 1) last.
        connections.Sort((a, b) => Vector3.Dot(b.WorldNormal, direction).CompareTo(Vector3.Dot(a.WorldNormal, direction)));
        FO_ShipComponent component = PlaceComponent(connections, type, "PlayerShip_" + type, near);
        if (component != null)
        {
            // The face now holding the component is marked as used for later calls.
            used.Add(component.ComponentManager.Connection);
            touched.Add(component.ComponentManager);
            return component;
        }
        // Returns null, so the engine's twin is skipped when the first engine found no room.
        Debug.LogWarning("ShipSeeder: no room for " + type + " on " + part.name);
        return null;
    }

    /// <summary>
    /// As the builder's AddComponent: the largest prefab of the type that fits on the first of the
    /// connections (in order) whose component grid has room, at the free area nearest the given world
    /// point (else the face's centre). Null when none has.
    /// </summary>
    public static FO_ShipComponent PlaceComponent(List<FO_PG_Connection> connections, FO_ShipComponentType type, string name,
        Vector3? near = null)
    {
        foreach (FO_PG_Connection con in connections)
        {
            // Faces without a component manager are skipped.
            FO_ComponentManager manager = con.Owner.FindManager(con);
            if (manager == null) continue;
            for (int s = 0; s < Sizes.GetLength(0); s++)
            {
                // A size with no prefab for this type is skipped.
                FO_ShipComponent prefab = FO_GameData.Instance.GetComponentPrefab(type, Sizes[s, 0], Sizes[s, 1]);
                if (prefab == null) continue;
                List<FO_ComponentPlacementOption> options = manager.Grid.FindAvailableAreas(prefab);
                if (options.Count == 0) continue;
                // FreighterSeeder passes no point, so its beam goes to the free area nearest the
                // face's centre.
                Vector3 target = near ?? con.transform.position;
                // The free areas are ordered by squared world distance to the target, and the
                // nearest one is used.
                options.Sort((a, b) => (manager.transform.TransformPoint(a.LocalLocation) - target).sqrMagnitude
                    .CompareTo((manager.transform.TransformPoint(b.LocalLocation) - target).sqrMagnitude));
                FO_ShipComponent component = Instantiate(prefab);
                component.name = name;
                // The first face and size that fit win; later faces are never tried.
                manager.AddComponent(component, options[0]);
                return component;
            }
        }
        // Null when no face has room for any size of the type.
        return null;
    }
}
