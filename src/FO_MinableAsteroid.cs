/*
 * Generates the voxel layout of a random asteroid and returns it to the base placer as a
 * dictionary keyed by grid index. FindVoxels builds a union of five random spheres and flood-fills
 * outward from a fixed start point. It collects every half-integer location reachable through
 * cells that lie inside some sphere. GetPlacementData wraps each location in placement data.
 * ApplyOtherVoxelTypes then grows clusters of a mineral type through that same dictionary,
 * spreading only into cells whose type is still Empty.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

public class FO_MinableAsteroid : FO_MinableVoxelPlacer
{
    internal override Dictionary<CX_GridIndex, FO_MinableVoxelPlacementData> GetPlacementData()
    {
        List<Vector3> voxels = FindVoxels();

        Dictionary<CX_GridIndex, FO_MinableVoxelPlacementData> grid = new Dictionary<CX_GridIndex, FO_MinableVoxelPlacementData>();

        CX_GridIndex index = default(CX_GridIndex);

        FO_MinableVoxelPlacementData placementData = null;

        foreach (Vector3 location in voxels)
        {
            placementData = new FO_MinableVoxelPlacementData(location);

            index = placementData.GridIndex;

            grid.Add(index, new FO_MinableVoxelPlacementData(location));
        }

        // Typing runs after the grid is complete, because cluster growth looks up neighbours in
        // it.
        ApplyOtherVoxelTypes(grid);

        return grid;
    }

    private void ApplyOtherVoxelTypes(Dictionary<CX_GridIndex, FO_MinableVoxelPlacementData> grid)
    {
        // Called twice with the same type, so two Iron clusters are seeded, each from its own
        // random start cell; the second seed may land inside the first cluster.
        ApplyVoxelType(grid, FO_MinableVoxelType.Iron);
        ApplyVoxelType(grid, FO_MinableVoxelType.Iron);
    }

    private void ApplyVoxelType(Dictionary<CX_GridIndex, FO_MinableVoxelPlacementData> grid, FO_MinableVoxelType voxelType)
    {
        Dictionary<CX_GridIndex, FO_MinableVoxelPlacementData> neighbours = new Dictionary<CX_GridIndex, FO_MinableVoxelPlacementData>();

        // The seed cell is the first candidate, and its type is set on the first pass of the loop
        // below.
        KeyValuePair<CX_GridIndex, FO_MinableVoxelPlacementData> random = CX_Utility.SelectRandom(grid);

        neighbours.Add(random.Key, random.Value);
        
        // chance starts at 1, so the first pass always runs, and it shrinks by 2% per pass: about
        // 0.82 after 10 passes and about 0.36 after 50. Entries are never removed from neighbours,
        // so the loop ends only when the roll exceeds chance, and the same cell can be picked more
        // than once.
        for (float chance = 1f; neighbours.Count > 0 && UnityEngine.Random.value <= chance; chance *= 0.98f)
        {
            KeyValuePair<CX_GridIndex, FO_MinableVoxelPlacementData> selected = CX_Utility.SelectRandom(neighbours);

            selected.Value.VoxelType = voxelType;
            // The next pick is random over every candidate gathered so far, so the cluster grows
            // as an irregular blob rather than a shell.
            AddUnchangedNeighbours(grid, selected.Key, neighbours);
        }
    }

    private void AddUnchangedNeighbours(Dictionary<CX_GridIndex, FO_MinableVoxelPlacementData> grid, CX_GridIndex index, Dictionary<CX_GridIndex, FO_MinableVoxelPlacementData> neighbours)
    {
        // Only the six face-adjacent cells are candidates; diagonal cells never are.
        List<CX_GridIndex> inspectIndices = new List<CX_GridIndex>() { new CX_GridIndex(index.x, index.y, index.z + 1), new CX_GridIndex(index.x, index.y, index.z - 1), new CX_GridIndex(index.x, index.y + 1, index.z), new CX_GridIndex(index.x, index.y - 1, index.z), new CX_GridIndex(index.x + 1, index.y, index.z), new CX_GridIndex(index.x - 1, index.y, index.z) };

        foreach (CX_GridIndex i in inspectIndices)
        {
            // Cells outside the grid, already typed, or already queued are skipped.
            if (grid.TryGetValue(i, out FO_MinableVoxelPlacementData voxel) && voxel.VoxelType == FO_MinableVoxelType.Empty && !neighbours.ContainsKey(i))
            {
                neighbours.Add(i, voxel);
            }
        }
    }

    private List<FO_Shape> GetRandomShapes()
    {
        List<FO_Shape> shapes = new List<FO_Shape>();
        // A central sphere at the origin, with radius between 2 and 4, sits around the flood-fill
        // start point.
        shapes.Add(new FO_Sphere(Vector3.zero, UnityEngine.Random.Range(2f, 4f)));

        for (int index = 0; index < 4; index++)
        {
            // Four more spheres are centred 2 to 4 units out in random directions, each with
            // radius 2 to 4, which makes the outline lumpy.
            shapes.Add(new FO_Sphere(UnityEngine.Random.onUnitSphere * UnityEngine.Random.Range(2f, 4f), UnityEngine.Random.Range(2f, 4f)));
        }

        return shapes;
    }

    private List<Vector3> FindVoxels()
    {
        List<FO_Shape> shapes = GetRandomShapes();

        Dictionary<Vector3, Vector3> checkedLocations = new Dictionary<Vector3, Vector3>();

        // Starting at (0.5, 0.5, 0.5) puts every found location at half-integer coordinates, since
        // each step moves one unit along one axis.
        return FindVoxels(shapes, Vector3.one * 0.5f, checkedLocations);
    }

    private List<Vector3> FindVoxels(List<FO_Shape> shapes, Vector3 location, Dictionary<Vector3, Vector3> checkedLocations)
    {
        // Every visited location is recorded, including those outside the shapes, so each boundary
        // cell is tested only once; the caller's ContainsKey check keeps Add from seeing a
        // duplicate key.
        checkedLocations.Add(location, location);

        // An outside cell stops the fill there, so only cells connected to the start point are
        // collected, and a sphere detached from the rest adds nothing.
        if (!Contains(shapes, location))
            return new List<Vector3>();

        List<Vector3> voxelLocations = new List<Vector3>() { location };

        List<Vector3> neighbours = new List<Vector3>() { new Vector3(location.x, location.y, location.z + 1), new Vector3(location.x, location.y, location.z - 1), new Vector3(location.x, location.y + 1, location.z), new Vector3(location.x, location.y - 1, location.z), new Vector3(location.x + 1, location.y, location.z), new Vector3(location.x - 1, location.y, location.z) };

        foreach (Vector3 foundLocation in neighbours)
        {
            // Recursion depth grows with the size of the fill, one stack frame per step along the
            // current path.
            if (!checkedLocations.ContainsKey(foundLocation))
                voxelLocations.AddRange(FindVoxels(shapes, foundLocation, checkedLocations));
        }

        return voxelLocations;
    }

    private static bool Contains(List<FO_Shape> shapes, Vector3 location)
    {
        foreach (FO_Shape shape in shapes)
        {
            if (shape.Contains(location)) return true;
        }

        return false;
    }
}
