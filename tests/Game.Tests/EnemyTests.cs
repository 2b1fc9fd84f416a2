/*
 * Checks enemy behaviour in the scene that SceneTest provides, moving time forward with Frames or
 * Run. The facts cover several things: waves appear on the region's spawn sphere, out of detection
 * range, with engines that push like their design's. Builders given the same seeds make identical
 * designs. Enemies target, turn towards and fire at the player, and drop the target when the
 * player docks. Enemies are listed again after reactivation, and they steer around a rock. The
 * freighter mines its asteroid. Several facts first poll until Instance.Enemies is not empty,
 * since waves arrive only after some frames, and each fact ends by asserting that Errors is empty.
 */
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using Xunit;

/// <summary>Enemies: waves from the region, generated designs, the AI experts and the freighter.</summary>
public class EnemyTests : SceneTest
{
    [Fact]
    public void Wave_SpawnsOnRegionSpawnSphere()
    {
        Assert.Empty(Instance.Enemies);
        // Polls one frame at a time for up to 600 frames, and stops as soon as the first enemy is
        // listed.
        for (int i = 0; i < 600 && Instance.Enemies.Count == 0; i++)
            Frames(1);

        Assert.NotEmpty(Instance.Enemies);
        FO_Region region = Find("Region").GetComponent<FO_Region>();
        // Read once from the first enemy's target expert, including inactive children. It is the
        // bound for every enemy and for both places checked below.
        float detection = (float)Instance.Enemies[0].GetComponentInChildren<FO_AI_Expert_Target>(true).Get("_detectionRadius");
        // No point of the spawn sphere lies in detection range of the ship's start or the base.
        foreach (Vector3 place in new[] { GameScene.ShipStart, GameScene.BasePosition })
            Assert.True((region.transform.position - place).magnitude - region.SpawnRadius > detection, "region at " + region.transform.position);
        foreach (FO_EnemyShip enemy in Instance.Enemies)
        {
            // Precision 1 rounds both sides to one decimal place. So against a radius of 500, a
            // distance of 500.04 passes and 500.06 fails.
            Assert.Equal(region.SpawnRadius, (enemy.transform.position - region.transform.position).magnitude, 1);
            // It appears out of detection range of the ship's start, so an idle ship is not attacked at once.
            Assert.True((enemy.transform.position - GameScene.ShipStart).magnitude > detection, "enemy at " + enemy.transform.position);
            Assert.Equal(GameLayers.Enemy, enemy.gameObject.layer);
            Assert.NotEmpty(enemy.PartManager.Parts);
            // The copy's engines push as the design's do from the same places.
            FO_EngineCore[] cores = enemy.GetComponentsInChildren<FO_EngineCore>(true);
            // Enemy and design are paired by their seed strings. First throws if no generated
            // design has the same seeds.
            FO_EngineCore[] designCores = Designs().First(d => Seeds(d) == Seeds(enemy)).GetComponentsInChildren<FO_EngineCore>(true);
            // Equal counts let the loop below pair the cores by index, in the order
            // GetComponentsInChildren returns them.
            Assert.Equal(designCores.Length, cores.Length);
            for (int i = 0; i < cores.Length; i++)
            {
                // The difference vector may be up to 5 long, for torque as for force.
                Assert.True((cores[i].CalculatedForce - designCores[i].CalculatedForce).magnitude < 5f, "force " + cores[i].CalculatedForce + ", design's " + designCores[i].CalculatedForce);
                Assert.True((cores[i].CalculatedTorque - designCores[i].CalculatedTorque).magnitude < 5f, "torque " + cores[i].CalculatedTorque + ", design's " + designCores[i].CalculatedTorque);
            }
        }
        Assert.Empty(Errors);
    }

    /// <summary>
    /// Reads the builder's private _generatedShipDesigns through Get and yields each entry's ship.
    /// The cast fails if the field holds any other type.
    /// </summary>
    static IEnumerable<FO_EnemyShip> Designs()
    {
        return ((List<FO_ShipDesign>)Find("EnemyShipBuilder").GetComponent<FO_EnemyShipBuilder>().Get("_generatedShipDesigns")).Select(d => d.ShipDesign);
    }

    /// <summary>
    /// Joins the part seeds in part order. Parts seeded 3, 7, 7 give "3,7,7", so both order and
    /// repeats must match.
    /// </summary>
    static string Seeds(FO_EnemyShip ship) { return string.Join(",", ship.PartManager.Parts.Select(p => p.Seed)); }

    [Fact]
    public void Designs_SameSeedsGiveSameParts()
    {
        FO_EnemyShipBuilder first = Find("EnemyShipBuilder").GetComponent<FO_EnemyShipBuilder>();
        List<FO_EnemyShip> designs = new List<FO_EnemyShip>();
        // Subscribed before any frames run, so the scene builder's first completed design is
        // caught.
        first.OnShipCompleted += designs.Add;

        // A second builder with the same region and ship seeds and ship size.
        GameObject go = HostUtil.Make("EnemyShipBuilder2", null, typeof(FO_EnemyShipBuilder));
        // The second builder gets its own parts parent, so its parts are kept apart from the first
        // builder's.
        GameObject parts = HostUtil.Make("RegionParts2", go.transform);
        parts.SetActive(true);
        FO_EnemyShipBuilder second = go.GetComponent<FO_EnemyShipBuilder>();
        // The Set calls chain, so all four fields are in place before the builder is activated
        // below.
        second.Set("_regionsParent", parts.transform).Set("_shipSize", first.Get("_shipSize"))
              .Set("_regionSeeds", new List<int> { 1001 })
              .Set("_desiredShipSeeds", new List<int> { 2001 });
        List<FO_EnemyShip> otherDesigns = new List<FO_EnemyShip>();
        second.OnShipCompleted += otherDesigns.Add;
        // Activated only after its handler is attached, so its first design is not missed.
        go.SetActive(true);

        // Up to 100 rounds of 10 frames (1000 frames), ending once each builder has completed at
        // least one design.
        for (int i = 0; i < 100 && (designs.Count == 0 || otherDesigns.Count == 0); i++)
            Frames(10);

        Assert.NotEmpty(designs);
        Assert.NotEmpty(otherDesigns);
        Assert.Equal(Describe(designs[0]), Describe(otherDesigns[0]));
        // The design grew past its first part set (one centred part or a mirrored pair).
        Assert.True(designs[0].PartManager.Parts.Count > 2, "parts " + designs[0].PartManager.Parts.Count);
        // Weapons count whether they are in the Weapons list or only found among the children.
        Assert.True(designs[0].Weapons.Count > 0 || designs[0].GetComponentsInChildren<FO_Weapon>(true).Length > 0);
        Assert.Empty(Errors);
    }

    /// <summary>
    /// One entry per part, joined by ";": seed, rounded local position, rounded Euler angles and
    /// the sorted component types. A part seeded 5 at (0.12, 0, 1), unrotated, holding one Engine
    /// gives "5@12,0,100/0,0,0:Engine". Sorting makes the child order irrelevant.
    /// </summary>
    static string Describe(FO_EnemyShip ship)
    {
        return string.Join(";", ship.PartManager.Parts.Select(p =>
            p.Seed + "@" + Round(p.transform.localPosition) + "/" + Round(p.transform.localRotation.eulerAngles) + ":" +
            string.Join(",", p.GetComponentsInChildren<FO_ShipComponent>(true).Select(c => c.ComponentType.ToString()).OrderBy(n => n))));
    }

    /// <summary>
    /// Scales each axis by 100 and rounds, so 1.234 becomes 123 and differences under about 0.005
    /// disappear.
    /// </summary>
    static string Round(Vector3 v) { return Mathf.Round(v.x * 100f) + "," + Mathf.Round(v.y * 100f) + "," + Mathf.Round(v.z * 100f); }

    [Fact]
    public void Enemy_NearPlayer_TargetsTurnsAndFires()
    {
        for (int i = 0; i < 60 && Instance.Enemies.Count == 0; i++)
            Frames(10);
        FO_EnemyShip enemy = Instance.Enemies[0];
        FO_Ship player = Instance.ActiveShip;

        // Bring the enemy within its detection radius, looking sideways past the player.
        enemy.transform.position = player.transform.position + new Vector3(0f, 0f, 150f);
        enemy.transform.rotation = Quaternion.LookRotation(Vector3.right);
        // Transform and rigidbody are both given the new pose, so the two agree.
        enemy.ShipRigidBody.position = enemy.transform.position;
        enemy.ShipRigidBody.rotation = enemy.transform.rotation;
        // This is the cosine between the nose and the way to the player. The player lies along -z
        // and the nose along +x, so it starts at 0.
        float startDot = Vector3.Dot(enemy.transform.forward, (player.transform.position - enemy.transform.position).normalized);

        int projectiles = 0;
        // Polls every 5 frames, up to 600 frames, until a projectile fired by this enemy exists.
        for (int i = 0; i < 120 && projectiles == 0; i++)
        {
            Frames(5);
            projectiles = Object.FindObjectsOfType<FO_Projectile>().Count(p => p.FiredFrom == enemy);
        }

        Assert.Same(player, enemy.TargetedShip);
        float endDot = Vector3.Dot(enemy.transform.forward, (player.transform.position - enemy.transform.position).normalized);
        // Above 0.5 means within 60 degrees of the player. It must also exceed the start value, so
        // the enemy has turned towards the player.
        Assert.True(endDot > 0.5f && endDot > startDot, "start " + startDot + " end " + endDot);
        Assert.True(projectiles > 0);
        Assert.Empty(Errors);
    }

    [Fact]
    public void Enemy_PlayerDocks_DropsTheTarget()
    {
        FO_Ship player = ReadyPlayerShip();
        // A point 20 units on the base's -z side. The F press below docks the ship from here.
        Vector3 access = GameScene.BasePosition + new Vector3(0f, 0f, -20f);
        player.ShipRigidBody.position = access;
        player.transform.position = access;
        // The enemy is 150 further along -z, 170 from the base.
        FO_EnemyShip enemy = PlaceEnemy(access + new Vector3(0f, 0f, -150f));
        // Polls every 5 frames, up to 300 frames, until the enemy has a target.
        for (int i = 0; i < 60 && enemy.TargetedShip == null; i++)
            Frames(5);
        Assert.Same(player, enemy.TargetedShip);
        Assert.True(Instance.IsPlayerTargeted());

        // Docked, there is no active ship to target.
        Run("press F", "frames 30");
        Assert.True(Instance.IsInBase);
        Assert.Null(enemy.TargetedShip);
        Assert.False(Instance.IsPlayerTargeted());
        Assert.Empty(Errors);
    }

    [Fact]
    public void Enemy_DisabledAndEnabled_IsListedAgain()
    {
        FO_EnemyShip enemy = PlaceEnemy(GameScene.ShipStart + new Vector3(0f, 0f, 600f));
        // The listing follows the object's active state: deactivating removes the enemy and
        // reactivating adds it back.
        enemy.gameObject.SetActive(false);
        Assert.DoesNotContain(enemy, Instance.Enemies);
        enemy.gameObject.SetActive(true);
        Assert.Contains(enemy, Instance.Enemies);
        Assert.Empty(Errors);
    }

    /// <summary>A wave's enemy near enough to target the player, turned as given and rushing at it, with a rock on the
    /// way that it reaches in about a second.</summary>
    static FO_EnemyShip EnemyRushingAtRock(Vector3 fromPlayer, Quaternion rotation)
    {
        FO_Ship player = ReadyPlayerShip();
        for (int i = 0; i < 60 && Instance.Enemies.Count == 0; i++)
            Frames(10);
        FO_EnemyShip enemy = Instance.Enemies[0];
        // A unit vector from the enemy's new place to the player.
        Vector3 toPlayer = -fromPlayer.normalized;
        enemy.transform.position = player.transform.position + fromPlayer;
        enemy.transform.rotation = rotation;
        enemy.ShipRigidBody.position = enemy.transform.position;
        enemy.ShipRigidBody.rotation = rotation;
        // 30 units per second straight at the player, so the rock below is reached in about a
        // second.
        enemy.ShipRigidBody.velocity = toPlayer * 30f;
        GameObject rock = new GameObject("Rock", typeof(BoxCollider));
        // Cubes of side 20, so the near face is 10 short of the centre placed below.
        rock.GetComponent<BoxCollider>().size = Vector3.one * 20f;
        // Its near face 30 beyond the sphere the enemy casts (its bounds' half-diagonal).
        rock.transform.position = enemy.transform.position + toPlayer * (enemy.Bounds.extents.magnitude + 40f);
        // The rock is not returned; it stays in the scene as the obstacle.
        return enemy;
    }

    [Fact]
    public void AvoidObject_RockClose_KeepsOwnHeading()
    {
        // Facing the player along the world's x axis: the close rock leaves the nose where it is.
        FO_EnemyShip enemy = EnemyRushingAtRock(new Vector3(300f, 0f, 0f), Quaternion.LookRotation(Vector3.left));
        Frames(30);
        // After 30 frames the nose may stray at most 2 degrees from -x.
        Assert.True(Vector3.Angle(enemy.transform.forward, Vector3.left) < 2f, "forward " + enemy.transform.forward);
        Assert.Empty(Errors);
    }

    [Fact]
    public void AvoidObject_RockBelow_DodgesOffTheLine()
    {
        // The player straight below: the way the AI steers still leads well off the line through the rock.
        FO_EnemyShip enemy = EnemyRushingAtRock(new Vector3(0f, 300f, 0f), Quaternion.identity);
        Frames(10);
        Vector3 toPlayer = Instance.ActiveShip.transform.position - enemy.transform.position;
        // The blackboard's DesiredDirection is read, not the ship's forward, so the test checks
        // the heading the AI chooses.
        Vector3 steer = enemy.GetComponentInChildren<FO_AI_Blackboard>().DesiredDirection;
        // The straight line to the player runs through the rock, so more than 30 degrees off it
        // counts as a dodge.
        Assert.True(Vector3.Angle(steer, toPlayer) > 30f, "steers " + steer + " to player " + toPlayer);
        Assert.Empty(Errors);
    }

    [Fact]
    public void Freighter_DrainsItsAsteroid()
    {
        FO_FreightVessel vessel = Find("FreightVessel").GetComponent<FO_FreightVessel>();
        Frames(30);
        // The vessel must be listed in Instance.FreightVessels after 30 frames.
        Assert.Contains(vessel, Instance.FreightVessels);
        FO_MinableVoxelManager asteroid = Find("Asteroid 1").GetComponent<FO_MinableVoxelManager>();
        float start = Health(asteroid);

        // Polls in 10-frame steps, up to 1200 frames, until total health drops below the start.
        for (int i = 0; i < 120 && Health(asteroid) >= start; i++)
            Frames(10);

        // The blackboard's CollectionTarget must be this asteroid.
        Assert.Same(asteroid, vessel.GetComponentInChildren<FO_AI_Blackboard>().CollectionTarget);
        Assert.True(Health(asteroid) < start);
        Assert.Empty(Errors);
    }

    /// <summary>
    /// Sums NormalizedHealth over active child voxels only, as includeInactive is not passed.
    /// Voxels at 1, 1 and 0.5 give 2.5.
    /// </summary>
    static float Health(FO_MinableVoxelManager asteroid)
    {
        return asteroid.GetComponentsInChildren<FO_MinableVoxel>().Sum(v => v.NormalizedHealth);
    }
}
