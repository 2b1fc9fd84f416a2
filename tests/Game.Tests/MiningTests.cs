/*
 * Drives a running game scene through the SceneTest helpers to check mining: asteroids built from
 * voxels with meshes, scale and mass; single voxels adjusting their weighted offset and collider
 * shape from their neighbours; and the beams in mining mode. The beam tests put the ship in mining
 * mode with ReadyShipInMiningMode, position it with PlaceShipFacing, hold a mouse button through
 * Run, then step frames until the expected change appears or a frame limit runs out. Most tests
 * end by asserting that Errors stayed empty.
 */
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using Xunit;

/// <summary>Mining: asteroids built from voxels, the laser beam breaking them, the tractor beam collecting.</summary>
public class MiningTests : SceneTest
{
    /// <summary>Runs frames until the player's ship has its weapons, then picks mining mode on the HUD.</summary>
    FO_Ship ReadyShipInMiningMode()
    {
        // The show output is checked for the mode text so a missed click fails here rather than
        // later in a beam test.
        FO_Ship ship = ReadyPlayerShip();
        Run("mouse Button_Mining", "press Mouse0", "frames 1");
        Assert.Contains("EnergyModeText: Mining", Run("show"));
        return ship;
    }

    /// <summary>Places the ship at a distance from a point, facing it, at rest.</summary>
    static void PlaceShipFacing(FO_Ship ship, Vector3 target, float distance)
    {
        // The direction comes from the ship's current position, so it keeps its side of the
        // target; zeroing both velocities stops leftover motion carrying it off the placement.
        Vector3 dir = (target - ship.transform.position).normalized;
        ship.transform.position = target - dir * distance;
        ship.transform.rotation = Quaternion.LookRotation(dir);
        ship.ShipRigidBody.velocity = Vector3.zero;
        ship.ShipRigidBody.angularVelocity = Vector3.zero;
    }

    static FO_MinableVoxelManager FirstAsteroid()
    {
        return Find("Asteroid 1").GetComponent<FO_MinableVoxelManager>();
    }

    [Fact]
    public void Asteroid_IsBuiltFromVoxelsWithMeshes()
    {
        Frames(2);
        FO_MinableVoxelManager asteroid = FirstAsteroid();
        Assert.Contains(asteroid, FO_AsteroidManager.MinableAsteroids);
        FO_MinableVoxel[] voxels = asteroid.GetComponentsInChildren<FO_MinableVoxel>();
        Assert.True(voxels.Length > 30, "voxels " + voxels.Length);
        Assert.Equal(Vector3.one * 20f, asteroid.transform.localScale);
        FO_MinableVoxelMesh[] meshes = asteroid.GetComponentsInChildren<FO_MinableVoxelMesh>();
        Assert.Contains(meshes, m => m.name == "Mesh_Earth");
        Assert.All(meshes, m => Assert.True(m.Filter.mesh.triangles.Length > 0, m.name));
        // A point 1000 above the centre lies far outside, so FindClosestVoxel must still return
        // one of this asteroid's own voxels, within Radius of its centre.
        FO_MinableVoxel closest = asteroid.FindClosestVoxel(asteroid.WorldCenter + Vector3.up * 1000f);
        Assert.Contains(closest, voxels);
        Assert.InRange((closest.transform.position - asteroid.WorldCenter).magnitude, 0f, asteroid.Radius);
        Assert.True(Errors.Count == 0, string.Join("\n", Errors));
    }

    [Fact]
    public void SecondAsteroidManager_LeavesOtherAsteroidsScaledOnce()
    {
        // With a second manager running too, the first asteroid must keep the same scale of 20, so
        // its scaling is not applied again.
        new GameObject("SecondAsteroidField").AddComponent<FO_AsteroidManager>();
        Frames(2);
        Assert.Equal(Vector3.one * 20f, FirstAsteroid().transform.localScale);
        Assert.True(Errors.Count == 0, string.Join("\n", Errors));
    }

    [Fact]
    public void AsteroidMass_IsTheMassOfItsVoxels()
    {
        Frames(2);
        FO_MinableVoxelManager asteroid = FirstAsteroid();
        // Destroyed voxels are left out, since the body's mass must match only the voxels still
        // present; the comparison allows 2 decimals for float rounding.
        float mass = asteroid.GetComponentsInChildren<FO_MinableVoxel>().Where(v => !v.IsDestroyed).Sum(v => v.Mass);
        Assert.Equal(mass, asteroid.GetComponent<Rigidbody>().mass, 2);
    }

    [Fact]
    public void VoxelLosingNeighboursOnTwoAxes_LeansAwayFromBoth()
    {
        // A voxel with all six neighbours, linked as an asteroid's build links them.
        Dictionary<CX_GridIndex, FO_MinableVoxelData> grid = new Dictionary<CX_GridIndex, FO_MinableVoxelData>();
        // Cells are unit steps, so casting each component to int gives the grid index exactly.
        Vector3[] cells = { Vector3.zero, Vector3.left, Vector3.right, Vector3.up, Vector3.down, Vector3.forward, Vector3.back };
        foreach (Vector3 cell in cells)
        {
            FO_MinableVoxel voxel = Object.Instantiate(FO_GameData.Instance.Prefab_MinableVoxel_Default);
            voxel.transform.localPosition = cell;
            CX_GridIndex index = new CX_GridIndex((int)cell.x, (int)cell.y, (int)cell.z);
            grid.Add(index, new FO_MinableVoxelData(index, voxel, FO_MinableVoxelType.Earth));
        }
        foreach (FO_MinableVoxelData data in grid.Values)
            FO_MinableVoxelData.InitializeNeighbours(data, data.GridIndex, grid);
        FO_MinableVoxelData centre = grid[new CX_GridIndex(0, 0, 0)];
        FO_MinableVoxelData.UpdateWeightedPosition(centre);

        // The left neighbour goes, then the one below: the centre leans toward those left each time.
        grid[new CX_GridIndex(-1, 0, 0)].OnDestroy(0f);
        FO_MinableVoxelData.UpdateWeightedPosition(centre);
        // Losing the left neighbour shifts the offset 0.25 along x; losing the one below then adds
        // 0.25 along y while the x shift stays.
        Assert.Equal(new Vector3(0.25f, 0f, 0f), centre.WeightedOffset);
        grid[new CX_GridIndex(0, -1, 0)].OnDestroy(0f);
        FO_MinableVoxelData.UpdateWeightedPosition(centre);
        Assert.Equal(new Vector3(0.25f, 0.25f, 0f), centre.WeightedOffset);
    }

    [Fact]
    public void OuterVoxelCollider_FitsACubeSeenAlongAnEdgeDiagonal()
    {
        FO_MinableVoxel voxel = Object.Instantiate(FO_GameData.Instance.Prefab_MinableVoxel_Default);
        Dictionary<FO_MinableVoxelIndex, FO_MinableVoxelVert> corners = new Dictionary<FO_MinableVoxelIndex, FO_MinableVoxelVert>();
        for (int i = 0; i < 8; i++)
        {
            // Bit 0 of i picks left or right, bit 1 down or up, bit 2 back or forward, so i = 0..7
            // visits each corner once; halving the sum puts the corners at ±0.5, a unit cube.
            Vector3 x = (i & 1) == 0 ? Vector3.left : Vector3.right, y = (i & 2) == 0 ? Vector3.down : Vector3.up, z = (i & 4) == 0 ? Vector3.back : Vector3.forward;
            corners.Add(new FO_MinableVoxelIndex(x, y, z, FO_VoxelNeighbourDirection.Right, FO_VoxelNeighbourDirection.Up, FO_VoxelNeighbourDirection.Forward),
                new FO_MinableVoxelVert { Vert = (x + y + z) * 0.5f });
        }
        // A main axis at 45 degrees to up: the box spans the cube's diagonal twice and its edge once.
        voxel.SetColliderShape(corners, new Vector3(1f, 1f, 0f));
        Vector3 size = voxel.Collider.size;
        // √2 ≈ 1.414 is the diagonal of a unit face; each size is checked to 3 decimals.
        Assert.Equal(Mathf.Sqrt(2f), size.x, 3);
        Assert.Equal(1f, size.y, 3);
        Assert.Equal(Mathf.Sqrt(2f), size.z, 3);
    }

    /// <summary>Triangles of a mesh whose centre lies well inside the cell of the voxel at a local position.</summary>
    static int TrianglesInCell(int[] triangles, Vector3[] vertices, Vector3 cellCenter)
    {
        int count = 0;
        for (int i = 0; i < triangles.Length; i += 3)
        {
            Vector3 center = (vertices[triangles[i]] + vertices[triangles[i + 1]] + vertices[triangles[i + 2]]) / 3f;
            // 0.45 is under half the cell spacing of 1, so a triangle centre this close to one
            // cell centre is over 0.55 from any other and counts for one cell only.
            if ((center - cellCenter).magnitude < 0.45f)
                count++;
        }
        return count;
    }

    [Fact]
    public void LaserBeam_HeldOnAsteroid_BreaksVoxel_AndRebuildsNeighbours()
    {
        FO_Ship ship = ReadyShipInMiningMode();
        FO_MinableVoxelManager asteroid = FirstAsteroid();
        PlaceShipFacing(ship, asteroid.WorldCenter, asteroid.Radius + 100f);
        float massBefore = asteroid.GetComponent<Rigidbody>().mass;
        // These Mesh objects are kept from the start and read again after the break, so the
        // own-mesh check holds only if the mesh is changed in place.
        Dictionary<string, Mesh> meshes = asteroid.GetComponentsInChildren<FO_MinableVoxelMesh>().ToDictionary(m => m.name, m => m.Filter.mesh);
        List<FO_MinableVoxel> voxels = asteroid.GetComponentsInChildren<FO_MinableVoxel>().ToList();

        AimAt(asteroid.WorldCenter);
        Run("hold Mouse0");
        FO_MinableVoxel broken = null;
        Dictionary<FO_MinableVoxel, Bounds> shapes = null;
        Dictionary<string, (int[] triangles, Vector3[] vertices)> before = null;
        Vector3 centerBefore = Vector3.zero;
        // The loop stops after the first frame that leaves any voxel destroyed, or after 1200
        // frames; re-aiming every 5 frames keeps the beam on the centre.
        for (int frame = 0; frame < 1200 && broken == null; frame++)
        {
            if (frame % 5 == 0)
                AimAt(asteroid.WorldCenter);
            // Shapes and meshes as they were just before the frame that breaks a voxel.
            shapes = voxels.ToDictionary(v => v, v => new Bounds(v.transform.localPosition + v.Collider.center, v.Collider.size));
            // Mesh.triangles and Mesh.vertices return copies, so this snapshot keeps the old
            // arrays even after the mesh changes.
            before = meshes.ToDictionary(m => m.Key, m => (m.Value.triangles, m.Value.vertices));
            centerBefore = asteroid.transform.InverseTransformPoint(asteroid.WorldCenter);
            Frames(1);
            broken = voxels.FirstOrDefault(v => v.IsDestroyed);
        }
        Assert.NotNull(broken);
        Assert.False(broken.gameObject.activeSelf);
        Assert.NotEmpty(Object.FindObjectsOfType<FO_VoxelDestruction>());
        Assert.True(asteroid.GetComponent<Rigidbody>().mass < massBefore);
        // Looking up the broken voxel's own position returns another voxel, so destroyed voxels
        // are no longer candidates.
        Assert.NotSame(broken, asteroid.FindClosestVoxel(broken.transform.position));

        // The broken voxel leaves the asteroid (its centre moves) and its mesh; its face neighbours change shape.
        Assert.NotEqual(centerBefore, asteroid.transform.InverseTransformPoint(asteroid.WorldCenter));
        Vector3 cell = broken.transform.localPosition;
        var own = before["Mesh_" + broken.VoxelType];
        Mesh ownNow = meshes["Mesh_" + broken.VoxelType];
        // Fewer triangles centred in the broken cell than just before means its faces left the
        // mesh named for its type.
        Assert.True(TrianglesInCell(ownNow.triangles, ownNow.vertices, cell) < TrianglesInCell(own.triangles, own.vertices, cell));
        // A squared distance under 1.01 keeps face neighbours (squared 1) and drops edge
        // neighbours (squared 2); the extra 0.01 absorbs float error.
        List<FO_MinableVoxel> neighbours = voxels.Where(v => v != broken && !v.IsDestroyed
            && (v.transform.localPosition - cell).sqrMagnitude < 1.01f).ToList();
        Assert.NotEmpty(neighbours);
        // At least one neighbour's local collider bounds must differ from the snapshot taken
        // before the breaking frame.
        Assert.Contains(neighbours, v => shapes[v] != new Bounds(v.transform.localPosition + v.Collider.center, v.Collider.size));
        Assert.True(Errors.Count == 0, string.Join("\n", Errors));
    }

    [Fact]
    public void TractorBeam_OnAsteroid_RaisesResources()
    {
        FO_Ship ship = ReadyShipInMiningMode();
        FO_MinableVoxelManager asteroid = FirstAsteroid();
        FO_Weapon tractor = ship.Weapons.First(w => w.ComponentType == FO_ShipComponentType.Tractor_Beam);
        // The tractor beam faces the asteroid with it where the beam holds its catch: the radius plus the ship's size ahead.
        PlaceShipFacing(ship, asteroid.WorldCenter, asteroid.Radius);
        // The rotation aims the tractor's forward, not the ship's, at the centre, and must precede
        // the hold point because that point follows the tractor's forward; the shift then puts the
        // centre exactly on it.
        ship.transform.rotation = Quaternion.FromToRotation(tractor.transform.forward, asteroid.WorldCenter - tractor.transform.position) * ship.transform.rotation;
        Vector3 holdPoint = tractor.transform.position + tractor.transform.forward * (asteroid.Radius + ship.Bounds.extents.magnitude);
        ship.transform.position += asteroid.WorldCenter - holdPoint;
        // The count is read before the beam is held; the loop below ends as soon as it changes, or
        // after 600 frames.
        int before = Instance.TEMP_NumResources;
        float massBefore = asteroid.GetComponent<Rigidbody>().mass;

        // The cursor in the middle of the screen keeps the ship on its heading.
        Run("mouse 960 540", "hold Mouse1");
        for (int frame = 0; frame < 600 && Instance.TEMP_NumResources == before; frame++)
            Frames(1);
        Assert.True(Instance.TEMP_NumResources > before, "resources " + Instance.TEMP_NumResources);
        Assert.True(asteroid.GetComponent<Rigidbody>().mass < massBefore);
        Assert.True(Errors.Count == 0, string.Join("\n", Errors));
    }

    [Fact]
    public void TractorBeam_OnStaticRock_RunsOn()
    {
        FO_Ship ship = ReadyShipInMiningMode();
        FO_Weapon tractor = ship.Weapons.First(w => w.ComponentType == FO_ShipComponentType.Tractor_Beam);
        // Scenery: a collider with no body, in the tractor beam's path.
        GameObject rock = new GameObject("Rock", typeof(BoxCollider));
        rock.GetComponent<BoxCollider>().size = Vector3.one * 40f;
        rock.transform.position = tractor.transform.position + tractor.transform.forward * 80f;
        AimAt(rock.transform.position);
        Run("hold Mouse1", "frames 30");
        Assert.True(Errors.Count == 0, string.Join("\n", Errors));
    }

    [Fact]
    public void TractorBeam_OnFreePart_CollectsItIntoInventory()
    {
        FO_Ship ship = ReadyShipInMiningMode();
        FO_Weapon tractor = ship.Weapons.First(w => w.ComponentType == FO_ShipComponentType.Tractor_Beam);

        // An enemy ship as the game makes one, destroyed in front of the player: its parts drift free.
        FO_EnemyShip enemy = PlaceEnemy(tractor.transform.position + ship.transform.forward * 60f, 4);
        // The enemy takes 1000 damage, and one frame later its parts are expected in FreeParts.
        enemy.InflictDamage(1000f);
        Frames(1);
        Assert.NotEmpty(Instance.FreeParts);
        FO_PG_ShipPart part = Instance.FreeParts[0];
        // Every other free part is deactivated so the beam can catch only the chosen one.
        foreach (FO_PG_ShipPart other in Instance.FreeParts.Skip(1))
            other.gameObject.SetActive(false);
        int seed = part.Seed;
        Transform inventoryButtons = Find("InventoryButtons").transform;
        // The seed identifies the part; passing true counts inactive buttons too, so hidden ones
        // are included.
        int buttonsBefore = inventoryButtons.GetComponentsInChildren<FO_PartButton>(true).Count(b => b.PartDetails != null && b.PartDetails.Seed == seed);

        Run("hold Mouse1");
        for (int frame = 0; frame < 900 && Instance.FreeParts.Contains(part); frame++)
        {
            // Unity's overloaded == makes a destroyed part compare equal to null, so its transform
            // is not read after collection.
            if (frame % 5 == 0 && part != null)
                AimAt(part.transform.position);
            Frames(1);
        }
        Assert.DoesNotContain(part, Instance.FreeParts);
        FO_PartButton[] buttons = inventoryButtons.GetComponentsInChildren<FO_PartButton>(true);
        // The collection must both add buttons with the seed and leave one holding at least one
        // part.
        Assert.True(buttons.Count(b => b.PartDetails != null && b.PartDetails.Seed == seed) > buttonsBefore);
        Assert.Contains(buttons, b => b.PartDetails != null && b.PartDetails.Seed == seed && b.NumberOfParts >= 1);
        Run("release Mouse1", "frames 120");
        // The same overloaded == means this asserts the part's object is destroyed within 120
        // frames of release.
        Assert.True(part == null);
        Assert.True(Errors.Count == 0, string.Join("\n", Errors));
    }
}
