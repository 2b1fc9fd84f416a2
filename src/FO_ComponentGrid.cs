using System;
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Grid of component cells on one open face of a ship part, in the component manager's local
/// space. The cells sit at the face's connection points, 1 unit apart in local X and Z; local Y is
/// the face normal. Components occupy blocks of BaseSizeX by BaseSizeZ adjacent cells, in either
/// orientation.
/// </summary>
[Serializable]
public class FO_ComponentGrid
{
    // Structure

    #region Fields ------------------------------------------------------------
    #region SerializeField
    [SerializeField] private List<FO_ComponentGridCell> _cells = new List<FO_ComponentGridCell>();
    /// <summary> Outline of the face, local to the manager. Group outlines are kept inside it. </summary>
    [SerializeField] private List<Vector3> _localBorder = new List<Vector3>();
    #endregion
    #region Private Fields
    /// <summary> Cell lookup by grid coordinates, rebuilt from _cells on first use. </summary>
    [NonSerialized] private Dictionary<long, FO_ComponentGridCell> _lookup;
    /// <summary> Half the side of a cell's square when outlining groups. </summary>
    private const float HalfCellSize = 0.5f;
    #endregion
    #endregion

    // Construction

    #region Methods -----------------------------------------------------------
    #region Constructor(s)
    /// <summary> For the serializer; the grid holds no cells. </summary>
    public FO_ComponentGrid()
    { }

    /// <summary>
    /// One cell per connection point. Grid coordinates are counted in whole units from the lowest
    /// X and Z, so points 1 unit apart get neighbouring coordinates.
    /// </summary>
    public FO_ComponentGrid(List<Vector3> connectionPoints, List<Vector3> localBorder)
    {
        _localBorder = localBorder == null ? new List<Vector3>() : new List<Vector3>(localBorder);
        if (connectionPoints == null || connectionPoints.Count == 0)
        {
            return;
        }

        float minX = float.MaxValue;
        float minZ = float.MaxValue;
        foreach (Vector3 p in connectionPoints)
        {
            minX = Mathf.Min(minX, p.x);
            minZ = Mathf.Min(minZ, p.z);
        }

        foreach (Vector3 p in connectionPoints)
        {
            int x = Mathf.RoundToInt(p.x - minX);
            int z = Mathf.RoundToInt(p.z - minZ);
            // A repeated point would give two cells at one place; only the first is kept.
            if (FindCell(x, z) != null)
            {
                continue;
            }
            FO_ComponentGridCell cell = new FO_ComponentGridCell(p, x, z);
            _cells.Add(cell);
            Lookup.Add(Key(x, z), cell);
        }
    }
    #endregion
    #region Properties
    private Dictionary<long, FO_ComponentGridCell> Lookup
    {
        get
        {
            if (_lookup == null)
            {
                _lookup = new Dictionary<long, FO_ComponentGridCell>();
                foreach (FO_ComponentGridCell cell in _cells)
                {
                    _lookup[Key(cell.X, cell.Z)] = cell;
                }
            }
            return _lookup;
        }
    }
    #endregion
    #region Public Methods
    /// <summary>
    /// Free areas for this component. Cells the component itself holds count as free, so a
    /// component dragged over its own grid can stay where it is.
    /// </summary>
    public List<FO_ComponentPlacementOption> FindAvailableAreas(FO_ShipComponent component)
    {
        return FindAvailableAreas(component.BaseSizeX, component.BaseSizeZ, component);
    }

    /// <summary>
    /// Every free block of sizeX by sizeZ adjacent cells, first along X then turned a quarter
    /// (sizeZ by sizeX) when the sides differ. Blocks overlap one another; an empty list means none
    /// fits.
    /// </summary>
    public List<FO_ComponentPlacementOption> FindAvailableAreas(int sizeX, int sizeZ)
    {
        return FindAvailableAreas(sizeX, sizeZ, null);
    }

    public void AddComponent(FO_ShipComponent component, FO_ComponentPlacementOption option)
    {
        // A component is only ever in one place on the grid.
        RemoveComponent(component);

        FO_ComponentGridCell own;
        foreach (FO_ComponentGridCell cell in option.Cells)
        {
            // The option's cells are matched by coordinates, so an option found on a grid of the
            // same layout places the same way.
            own = FindCell(cell.X, cell.Z);
            if (own != null)
            {
                own.Component = component;
            }
        }
    }

    public void RemoveComponent(FO_ShipComponent component)
    {
        foreach (FO_ComponentGridCell cell in _cells)
        {
            if (!ReferenceEquals(cell.Component, null) && ReferenceEquals(cell.Component, component))
            {
                cell.Component = null;
            }
        }
    }

    /// <summary>
    /// Groups of edge-adjacent cells holding components of the given type. Each group gets the
    /// closed outline of its cells (no repeated end point, counter-clockwise seen from +Y, kept
    /// inside the face border) and the IDs of its components.
    /// </summary>
    public List<FO_ComponentGridNeighbourGroup> FindNeighbourGroups(FO_ShipComponentType componentType)
    {
        List<FO_ComponentGridNeighbourGroup> groups = new List<FO_ComponentGridNeighbourGroup>();
        HashSet<FO_ComponentGridCell> visited = new HashSet<FO_ComponentGridCell>();

        foreach (FO_ComponentGridCell start in _cells)
        {
            if (visited.Contains(start) || !HoldsType(start, componentType))
            {
                continue;
            }

            // Flood fill over the four edge neighbours.
            List<FO_ComponentGridCell> groupCells = new List<FO_ComponentGridCell>();
            Queue<FO_ComponentGridCell> open = new Queue<FO_ComponentGridCell>();
            open.Enqueue(start);
            visited.Add(start);
            while (open.Count > 0)
            {
                FO_ComponentGridCell cell = open.Dequeue();
                groupCells.Add(cell);
                foreach (FO_ComponentGridCell n in FindNeighbours(cell))
                {
                    if (!visited.Contains(n) && HoldsType(n, componentType))
                    {
                        visited.Add(n);
                        open.Enqueue(n);
                    }
                }
            }

            FO_ComponentGridNeighbourGroup group = new FO_ComponentGridNeighbourGroup();
            foreach (FO_ComponentGridCell cell in groupCells)
            {
                long id = cell.Component.ID;
                if (!group.Components.Contains(id))
                {
                    group.Components.Add(id);
                }
            }
            group.Border = FindOutline(groupCells);
            groups.Add(group);
        }
        return groups;
    }

    /// <summary>
    /// The cells the component holds, in grid order, with their indices in this grid (the root
    /// indices that FindCopiedCells reads on a grid of the same layout).
    /// </summary>
    public List<FO_ComponentGridCell> GetPlacementOf(FO_ShipComponent component, out List<int> cellIndices)
    {
        List<FO_ComponentGridCell> cells = new List<FO_ComponentGridCell>();
        cellIndices = new List<int>();
        for (int i = 0; i < _cells.Count; i++)
        {
            if (!ReferenceEquals(_cells[i].Component, null) && ReferenceEquals(_cells[i].Component, component))
            {
                cells.Add(_cells[i]);
                cellIndices.Add(i);
            }
        }
        return cells;
    }

    /// <summary> The cells at the given indices; indices outside the grid are skipped. </summary>
    public List<FO_ComponentGridCell> FindCopiedCells(List<int> cellIndices)
    {
        List<FO_ComponentGridCell> cells = new List<FO_ComponentGridCell>();
        foreach (int index in cellIndices)
        {
            if (index >= 0 && index < _cells.Count)
            {
                cells.Add(_cells[index]);
            }
        }
        return cells;
    }
    #endregion
    #region Private Methods
    private static long Key(int x, int z)
    {
        return ((long)x << 32) ^ (uint)z;
    }

    private FO_ComponentGridCell FindCell(int x, int z)
    {
        FO_ComponentGridCell cell;
        Lookup.TryGetValue(Key(x, z), out cell);
        return cell;
    }

    /// <summary> A cell is free when empty, or held by the component being placed. </summary>
    private static bool IsFree(FO_ComponentGridCell cell, FO_ShipComponent ignored)
    {
        // Unity's == makes a destroyed component count as empty.
        if (cell.Component == null)
        {
            return true;
        }
        return ignored != null && ReferenceEquals(cell.Component, ignored);
    }

    private static bool HoldsType(FO_ComponentGridCell cell, FO_ShipComponentType componentType)
    {
        return cell.Component != null && cell.Component.ComponentType == componentType;
    }

    private List<FO_ComponentPlacementOption> FindAvailableAreas(int sizeX, int sizeZ, FO_ShipComponent ignored)
    {
        List<FO_ComponentPlacementOption> options = new List<FO_ComponentPlacementOption>();
        if (sizeX <= 0 || sizeZ <= 0)
        {
            return options;
        }

        AddAvailableAreas(sizeX, sizeZ, ignored, options);
        if (sizeX != sizeZ)
        {
            AddAvailableAreas(sizeZ, sizeX, ignored, options);
        }
        return options;
    }

    /// <summary> Each cell is tried as the lowest corner of a block. </summary>
    private void AddAvailableAreas(int sizeX, int sizeZ, FO_ShipComponent ignored, List<FO_ComponentPlacementOption> options)
    {
        foreach (FO_ComponentGridCell root in _cells)
        {
            List<FO_ComponentGridCell> block = new List<FO_ComponentGridCell>();
            bool fits = true;
            for (int x = 0; x < sizeX && fits; x++)
            {
                for (int z = 0; z < sizeZ; z++)
                {
                    FO_ComponentGridCell cell = FindCell(root.X + x, root.Z + z);
                    if (cell == null || !IsFree(cell, ignored))
                    {
                        fits = false;
                        break;
                    }
                    block.Add(cell);
                }
            }
            if (fits)
            {
                options.Add(new FO_ComponentPlacementOption(block));
            }
        }
    }

    private List<FO_ComponentGridCell> FindNeighbours(FO_ComponentGridCell cell)
    {
        List<FO_ComponentGridCell> neighbours = new List<FO_ComponentGridCell>();
        FO_ComponentGridCell n;
        if ((n = FindCell(cell.X + 1, cell.Z)) != null) neighbours.Add(n);
        if ((n = FindCell(cell.X - 1, cell.Z)) != null) neighbours.Add(n);
        if ((n = FindCell(cell.X, cell.Z + 1)) != null) neighbours.Add(n);
        if ((n = FindCell(cell.X, cell.Z - 1)) != null) neighbours.Add(n);
        return neighbours;
    }

    /// <summary>
    /// Outline of the union of the cells' unit squares. Each square gives four directed edges
    /// (counter-clockwise seen from +Y); edges shared by two cells cancel, and the rest are chained
    /// into loops. The longest loop is the outer one. Straight runs are merged to their corners,
    /// and the corners are kept inside the face border.
    /// </summary>
    private List<Vector3> FindOutline(List<FO_ComponentGridCell> cells)
    {
        // Corners are counted on a doubled integer lattice around the grid coordinates: a cell
        // (x, z) spans corners (2x-1 .. 2x+1, 2z-1 .. 2z+1).
        HashSet<long> cellKeys = new HashSet<long>();
        foreach (FO_ComponentGridCell c in cells)
        {
            cellKeys.Add(Key(c.X, c.Z));
        }

        // Directed boundary edges from corner to corner. Counter-clockwise seen from +Y means the
        // inside lies to the left when walking in the X/Z plane with X right and Z up.
        Dictionary<long, List<long>> next = new Dictionary<long, List<long>>();
        Dictionary<long, int[]> corners = new Dictionary<long, int[]>();
        foreach (FO_ComponentGridCell c in cells)
        {
            int x0 = 2 * c.X - 1, x1 = 2 * c.X + 1, z0 = 2 * c.Z - 1, z1 = 2 * c.Z + 1;
            if (!cellKeys.Contains(Key(c.X, c.Z - 1))) AddEdge(next, corners, x0, z0, x1, z0);
            if (!cellKeys.Contains(Key(c.X + 1, c.Z))) AddEdge(next, corners, x1, z0, x1, z1);
            if (!cellKeys.Contains(Key(c.X, c.Z + 1))) AddEdge(next, corners, x1, z1, x0, z1);
            if (!cellKeys.Contains(Key(c.X - 1, c.Z))) AddEdge(next, corners, x0, z1, x0, z0);
        }

        List<List<long>> loops = new List<List<long>>();
        while (true)
        {
            long start = 0;
            bool found = false;
            foreach (KeyValuePair<long, List<long>> kvp in next)
            {
                if (kvp.Value.Count > 0)
                {
                    start = kvp.Key;
                    found = true;
                    break;
                }
            }
            if (!found)
            {
                break;
            }

            List<long> loop = new List<long>();
            long current = start;
            long previous = start;
            int guard = 0;
            do
            {
                loop.Add(current);
                List<long> outs = next[current];
                // Where two loops touch at a corner, turning left keeps each loop simple.
                int pick = outs.Count > 1 && loop.Count > 1 ? PickLeftTurn(corners, previous, current, outs) : 0;
                long to = outs[pick];
                outs.RemoveAt(pick);
                previous = current;
                current = to;
                guard++;
            }
            while (current != start && guard < 100000);
            loops.Add(loop);
        }

        List<Vector3> outline = new List<Vector3>();
        if (loops.Count == 0)
        {
            return outline;
        }
        List<long> outer = loops[0];
        foreach (List<long> l in loops)
        {
            if (l.Count > outer.Count)
            {
                outer = l;
            }
        }

        // Corners go back to local space through any cell of the group: one grid step is one unit.
        FO_ComponentGridCell reference = cells[0];
        Vector3 borderMin = Vector3.one * float.MinValue;
        Vector3 borderMax = Vector3.one * float.MaxValue;
        if (_localBorder.Count > 0)
        {
            CX_Utility.MinMax(_localBorder, out borderMin, out borderMax);
        }

        for (int i = 0; i < outer.Count; i++)
        {
            int[] prev = corners[outer[(i + outer.Count - 1) % outer.Count]];
            int[] cur = corners[outer[i]];
            int[] nxt = corners[outer[(i + 1) % outer.Count]];
            // Points in the middle of a straight run are left out.
            if ((prev[0] == cur[0] && cur[0] == nxt[0]) || (prev[1] == cur[1] && cur[1] == nxt[1]))
            {
                continue;
            }
            Vector3 p = new Vector3(
                reference.LocalLocation.x + cur[0] * HalfCellSize - reference.X,
                0f,
                reference.LocalLocation.z + cur[1] * HalfCellSize - reference.Z);
            p.x = Mathf.Clamp(p.x, borderMin.x, borderMax.x);
            p.z = Mathf.Clamp(p.z, borderMin.z, borderMax.z);
            // Clamping can fold neighbouring corners onto one point.
            if (outline.Count == 0 || (outline[outline.Count - 1] - p).sqrMagnitude > 1e-6f)
            {
                outline.Add(p);
            }
        }
        if (outline.Count > 1 && (outline[0] - outline[outline.Count - 1]).sqrMagnitude <= 1e-6f)
        {
            outline.RemoveAt(outline.Count - 1);
        }
        return outline;
    }

    private static void AddEdge(Dictionary<long, List<long>> next, Dictionary<long, int[]> corners, int xa, int za, int xb, int zb)
    {
        long a = Key(xa, za);
        long b = Key(xb, zb);
        corners[a] = new int[] { xa, za };
        corners[b] = new int[] { xb, zb };
        List<long> outs;
        if (!next.TryGetValue(a, out outs))
        {
            outs = new List<long>();
            next.Add(a, outs);
        }
        outs.Add(b);
        if (!next.ContainsKey(b))
        {
            next.Add(b, new List<long>());
        }
    }

    private static int PickLeftTurn(Dictionary<long, int[]> corners, long previous, long current, List<long> outs)
    {
        int[] p = corners[previous];
        int[] c = corners[current];
        int dx = c[0] - p[0];
        int dz = c[1] - p[1];
        for (int i = 0; i < outs.Count; i++)
        {
            int[] n = corners[outs[i]];
            int ex = n[0] - c[0];
            int ez = n[1] - c[1];
            // Positive cross product: the next edge turns left.
            if (dx * ez - dz * ex > 0)
            {
                return i;
            }
        }
        return 0;
    }
    #endregion
    #endregion
}

/// <summary>
/// One cell of a component grid: a connection point and the component on it, if any.
/// </summary>
[Serializable]
public class FO_ComponentGridCell
{
    // Structure

    #region Fields ------------------------------------------------------------
    #region Public Fields
    /// <summary> Position in the component manager's local space. </summary>
    public Vector3 LocalLocation = Vector3.zero;
    /// <summary> Grid coordinates, whole units from the grid's lowest X and Z. </summary>
    public int X;
    public int Z;
    /// <summary> The component on this cell; null when the cell is free. </summary>
    public FO_ShipComponent Component;
    #endregion
    #endregion

    // Construction

    #region Methods -----------------------------------------------------------
    #region Constructor(s)
    public FO_ComponentGridCell()
    { }

    public FO_ComponentGridCell(Vector3 localLocation, int x, int z)
    {
        LocalLocation = localLocation;
        X = x;
        Z = z;
    }
    #endregion
    #endregion
}

/// <summary>
/// A block of free cells a component could take. ComponentManager is left for the caller to set.
/// </summary>
public class FO_ComponentPlacementOption
{
    // Structure

    #region Fields ------------------------------------------------------------
    #region Public Fields
    public List<FO_ComponentGridCell> Cells = new List<FO_ComponentGridCell>();
    /// <summary> Centre of the cells, in the component manager's local space. </summary>
    public Vector3 LocalLocation = Vector3.zero;
    public FO_ComponentManager ComponentManager;
    #endregion
    #endregion

    // Construction

    #region Methods -----------------------------------------------------------
    #region Constructor(s)
    public FO_ComponentPlacementOption(List<FO_ComponentGridCell> cells)
    {
        Cells = cells == null ? new List<FO_ComponentGridCell>() : cells;
        if (Cells.Count == 0)
        {
            return;
        }

        Vector3 sum = Vector3.zero;
        foreach (FO_ComponentGridCell cell in Cells)
        {
            sum += cell.LocalLocation;
        }
        LocalLocation = sum / Cells.Count;
    }
    #endregion
    #endregion
}

/// <summary>
/// Adjacent cells holding components of one type, such as the engines a thruster housing covers.
/// </summary>
public class FO_ComponentGridNeighbourGroup
{
    // Structure

    #region Fields ------------------------------------------------------------
    #region Public Fields
    /// <summary> Closed outline of the group in the manager's local space (last point joins the first). </summary>
    public List<Vector3> Border = new List<Vector3>();
    /// <summary> IDs of the components in the group. </summary>
    public List<long> Components = new List<long>();
    #endregion
    #endregion
}
