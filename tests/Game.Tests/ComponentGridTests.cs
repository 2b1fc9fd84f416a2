/*
 * Checks FO_ComponentGrid without a scene: which blocks of free cells it offers in both
 * orientations, how placing and removing components changes them, and how same-type neighbours are
 * grouped. Each test builds a rectangular grid of unit cells and components on inactive holders.
 * Dispose resets the engine host after each test, since xUnit makes a new instance per test and
 * disposes it afterwards.
 */
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using Xunit;

/// <summary>
/// The rules the builder's component placement rests on (FO_ComponentGrid).
/// </summary>
public class ComponentGridTests : System.IDisposable
{
    public void Dispose() { EngineHost.Reset(); }

    /// <summary>A grid of width x depth connection points, one unit apart in local XZ.</summary>
    static FO_ComponentGrid Grid(int width, int depth)
    {
        // One point per cell centre. A 3 by 2 grid gives six points, from (0.5, 0, 0.5) to (2.5,
        // 0, 1.5).
        List<Vector3> points = new List<Vector3>();
        for (int x = 0; x < width; x++)
            for (int z = 0; z < depth; z++)
                points.Add(new Vector3(x + 0.5f, 0f, z + 0.5f));
        // The border runs around the rectangle's corners, from 0 to width and from 0 to depth.
        List<Vector3> border = new List<Vector3> { Vector3.zero, new Vector3(width, 0, 0), new Vector3(width, 0, depth), new Vector3(0, 0, depth) };
        return new FO_ComponentGrid(points, border);
    }

    static T Component<T>(long id, int sizeX, int sizeZ) where T : FO_ShipComponent
    {
        GameObject holder = new GameObject(typeof(T).Name);
        holder.SetActive(false);
        T component = holder.AddComponent<T>();
        // The id is what neighbour groups list, as NeighbourGroups_OfOneType checks.
        component.Set("_ID", id);
        component.BaseSizeX = sizeX;
        component.BaseSizeZ = sizeZ;
        return component;
    }

    [Fact]
    public void FreeAreas_OfASize_InBothOrientations()
    {
        FO_ComponentGrid grid = Grid(3, 2);
        // 2x1 blocks: 2 along X in each of the 2 rows, plus 3 turned a quarter (1x2).
        Assert.Equal(7, grid.FindAvailableAreas(2, 1).Count);
        // A 2x2 block fits only twice in a 3 by 2 grid: at x 0–2 and x 1–3. A 3x3 block never
        // fits, since the depth is 2.
        Assert.Equal(2, grid.FindAvailableAreas(2, 2).Count);
        Assert.Empty(grid.FindAvailableAreas(3, 3));
        foreach (FO_ComponentPlacementOption option in grid.FindAvailableAreas(2, 1))
        {
            Assert.Equal(2, option.Cells.Count);
            Assert.Equal(1f, (option.Cells[0].LocalLocation - option.Cells[1].LocalLocation).magnitude, 3);
            // An option's location is the midpoint of its cells.
            Assert.Equal((option.Cells[0].LocalLocation + option.Cells[1].LocalLocation) / 2f, option.LocalLocation);
        }
    }

    [Fact]
    public void OccupiedCells_LeftOut_ThenFreeAgain()
    {
        FO_ComponentGrid grid = Grid(3, 2);
        FO_EngineCore engine = Component<FO_EngineCore>(1, 2, 2);
        FO_ComponentPlacementOption option = grid.FindAvailableAreas(engine)[0];
        grid.AddComponent(engine, option);

        // A 2x2 engine takes four of the six cells, leaving 2 free single cells.
        Assert.Equal(2, grid.FindAvailableAreas(1, 1).Count);
        Assert.DoesNotContain(grid.FindAvailableAreas(2, 2), o => o.Cells.Any(c => c.Component == engine));
        Assert.Equal(4, grid.GetPlacementOf(engine, out List<int> indices).Count);
        // Looking the engine's cells up again by index gives the same locations in the same order
        // as the option it was placed with.
        Assert.Equal(option.Cells.Select(c => c.LocalLocation), grid.FindCopiedCells(indices).Select(c => c.LocalLocation));

        grid.RemoveComponent(engine);
        Assert.Equal(6, grid.FindAvailableAreas(1, 1).Count);
        Assert.Empty(grid.GetPlacementOf(engine, out _));
    }

    [Fact]
    public void NeighbourGroups_OfOneType()
    {
        FO_ComponentGrid grid = Grid(5, 1);
        FO_EngineCore a = Component<FO_EngineCore>(1, 1, 1);
        FO_EngineCore b = Component<FO_EngineCore>(2, 1, 1);
        FO_EngineCore c = Component<FO_EngineCore>(3, 1, 1);
        FO_Weapon_LaserBeam beam = Component<FO_Weapon_LaserBeam>(4, 1, 1);
        // Cells sorted by x are filled engine, engine, beam, engine, and the last one is left
        // empty, so the beam splits the engines into {1, 2} and {3}.
        List<FO_ComponentPlacementOption> cells = grid.FindAvailableAreas(1, 1).OrderBy(o => o.LocalLocation.x).ToList();
        grid.AddComponent(a, cells[0]);
        grid.AddComponent(b, cells[1]);
        grid.AddComponent(beam, cells[2]);
        grid.AddComponent(c, cells[3]);

        List<FO_ComponentGridNeighbourGroup> groups = grid.FindNeighbourGroups(FO_ShipComponentType.Engine);
        Assert.Equal(2, groups.Count);
        FO_ComponentGridNeighbourGroup pair = groups.Single(g => g.Components.Count == 2);
        Assert.Equal(new long[] { 1, 2 }, pair.Components.OrderBy(id => id));
        Assert.Equal(new long[] { 3 }, groups.Single(g => g.Components.Count == 1).Components);
        // The pair's outline encloses both cells: 2 units along X, 1 along Z.
        Assert.Equal(2f, pair.Border.Max(p => p.x) - pair.Border.Min(p => p.x), 3);
        Assert.Equal(1f, pair.Border.Max(p => p.z) - pair.Border.Min(p => p.z), 3);
        // The lone beam forms one group of its own type.
        Assert.Single(grid.FindNeighbourGroups(FO_ShipComponentType.Laser_Beam));
    }
}
