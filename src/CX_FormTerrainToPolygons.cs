using UnityEngine;
using System.Collections.Generic;
using System.Xml.Serialization;


/// <summary>
/// Editor component that reshapes _terrain's heightmap to follow the MeshCollider on _floor. Its
/// public methods are called from a custom editor.
/// </summary>
public class CX_FormTerrainToPolygons : MonoBehaviour
{
    [SerializeField]
    Terrain _terrain;
    [SerializeField][HideInInspector]
    GameObject _floor;


    /// <summary>
    /// DO NOT DELETE THIS FUNCTION.  This function is used by a unity custom editor.
    /// This function does nothing.
    /// </summary>
    public void CreateNewTerrain()
    {
    }

    /// <summary>
    /// DO NOT DELETE THIS FUNCTION.  This function is used by a unity custom editor.
    /// </summary>
    public void ClearTerrain()
    {
        // A new array is all zeros, so this flattens the whole square heightmap down to the
        // terrain's base height.
        float[,] heights = new float[_terrain.terrainData.heightmapResolution, _terrain.terrainData.heightmapResolution];

        _terrain.terrainData.SetHeights(0, 0, heights);
    }

    /// <summary>
    /// DO NOT DELETE THIS FUNCTION.  This function is used by a unity custom editor.
    /// Takes a terrain and raycasts over it to mould it to fit the floor until it hits the floor.
    /// </summary>
    public void FitTerrainToFloor()
    {
        // Does nothing unless both references are set. It also does nothing when the floor has no
        // MeshCollider.
        if(_terrain == null || _floor == null)
        {
            return;
        }

        MeshCollider floorMesh = _floor.GetComponent<MeshCollider>();
        if(floorMesh == null)
        {
            return;
        }
        Ray myRay;
        RaycastHit myHit;
        HashSet<int> lockedCells = new HashSet<int>(); //Where we will store indexes

        float[,] heightArray = new float[_terrain.terrainData.heightmapResolution, _terrain.terrainData.heightmapResolution];
        for (int x = 0; x < _terrain.terrainData.heightmapResolution; x++)
        {
            for (int z = 0; z < _terrain.terrainData.heightmapResolution; z++)
            {
                myRay = new Ray(GetGridLocationInWorldSpace(_terrain, x, z), -Vector3.up);
                // The ray starts 2000 units above each grid point and reaches 5000 units, so floor
                // surfaces from 2000 above to 3000 below the terrain base are found. Cells that
                // miss keep height 0.
                myRay.origin += Vector3.up * 2000;
                float height = 0;

                if (floorMesh.Raycast(myRay, out myHit, 5000))
                {
                    // Converts to the 0..1 range SetHeights uses and puts the terrain surface 5
                    // units under the floor. For example, a hit at y 105 with the terrain at y 0
                    // and size.y 200 gives (105 - 0 - 5) / 200 = 0.5.
                    height = (myHit.point.y - _terrain.transform.position.y - 5) / _terrain.terrainData.size.y;
                    // Cells that hit the floor are locked, and the spreading passes below never
                    // change them.
                    lockedCells.Add(GetHash(x, z));
                }
                // Indexed [z, x] because SetHeights takes rows first.
                heightArray[z, x] = height;
            }
        }

        // Each of the 10 passes grows the locked region by one ring of cells. An unlocked cell
        // with locked neighbours takes their average height.
        int numberOfIterations = 10;
        List<int> xValues = new List<int>();
        List<int> zValues = new List<int>();

        for (int i = 0; i < numberOfIterations; i++)
        {
            HashSet<int> filledThisPass = new HashSet<int>();
            for (int x = 0; x < heightArray.GetLength(1); x++)
            {
                for (int z = 0; z < heightArray.GetLength(0); z++)
                {
                    int hash = GetHash(x, z);
                    if (lockedCells.Contains(hash) == false)
                    {
                        float neighboursAverage = GetLockedNeighboursAverage(heightArray, lockedCells, x, z);
                        // An average of 0 or below is treated the same as having no locked
                        // neighbour, and the cell is left alone.
                        if (neighboursAverage > 0)
                        {
                            filledThisPass.Add(hash);
                            heightArray[z, x] = neighboursAverage;

                            // Only cells filled on the last pass are kept, and they become the
                            // centres for smoothing.
                            if (i == numberOfIterations - 1)
                            {
                                xValues.Add(x);
                                zValues.Add(z);
                            }
                        }
                    }
                }
            }
            // Cells filled in this pass are locked only now, so they never feed a neighbour within
            // the same pass. This limits growth to exactly one ring per pass.
            lockedCells.UnionWith(filledThisPass);
        }
        for (int i = 0; i < xValues.Count; i++)
        {
            // Each outer-ring cell blends unlocked cells within 20 world units downward toward 0.
            SmoothAround(_terrain, heightArray, lockedCells, xValues[i], zValues[i], 20);
        }

        _terrain.terrainData.SetHeights(0, 0, heightArray);
    }

    /// <summary>
    /// Combines two indexes into a unique hash (fails if z >= 10000, beyond the largest heightmap
    /// resolution of 4097, or x * 10000 + z > int.MaxValue)
    /// </summary>
    static int GetHash(int x, int z)
    {
        return x * 10000 + z;
    }

    /// <summary>
    /// Averages all neighbouring cells that are safe to access. 
    /// </summary>
    /// <param name="heights">All variable heights</param>
    /// <param name="locked">All safe cells</param>
    /// <param name="x">Central horizonatal index</param>
    /// <param name="z">Central vertical index</param>
    static float GetLockedNeighboursAverage(float[,] heights, HashSet<int> locked, int x, int z)
    {
        float sum = 0;
        float count = 0;

        if (x > 0 && locked.Contains(GetHash(x - 1, z)))
        {
            sum += heights[z, x - 1];
            count++;
        }

        if (z > 0 && locked.Contains(GetHash(x, z - 1)))
        {
            sum += heights[z - 1, x];
            count++;
        }
        if (z + 1 < heights.GetLength(0) && locked.Contains(GetHash(x, z + 1)))
        {
            sum += heights[z + 1, x];
            count++;
        }
        if (x + 1 < heights.GetLength(1) && locked.Contains(GetHash(x + 1, z)))
        {
            sum += heights[z, x + 1];
            count++;
        }

        if (x + 1 < heights.GetLength(1) && z + 1 < heights.GetLength(0) && locked.Contains(GetHash(x + 1, z + 1)))
        {
            sum += heights[z + 1, x + 1];
            count++;
        }
        if (x > 0 && z > 0 && z > 0 && locked.Contains(GetHash(x - 1, z - 1)))
        {
            sum += heights[z - 1, x - 1];
            count++;
        }

        if (x > 0 && z + 1 < heights.GetLength(0) && locked.Contains(GetHash(x - 1, z + 1)))
        {
            sum += heights[z + 1, x-1];
            count++;
        }
        if (x + 1 < heights.GetLength(1) && z > 0 && z > 0 && locked.Contains(GetHash(x + 1, z - 1)))
        {
            sum += heights[z - 1, x + 1];
            count++;
        }

        // Returns 0 when no neighbour is locked, and the caller reads that as nothing to copy.
        return (count == 0 ? 0 : sum / count);
    }

    /// <summary>
    /// Averages all touching cells (circle mask) with fall's smoothstep.
    /// </summary>
    /// <param name="heights">All variable heights</param>
    /// <param name="locked">All safe cells</param>
    /// <param name="xValue">Horizontal centre</param>
    /// <param name="zValue">Vertical centre</param>
    /// <param name="radius">World unit distance</param>
    static void SmoothAround(Terrain terrain, float[,] heights, HashSet<int> locked, int xValue, int zValue, float radius)
    {
        // Converts the world radius into cells, rounded up. For example, a radius of 20 with
        // heightmapScale.x of 3 gives 7 cells each way.
        int xRadius = Mathf.CeilToInt(radius / terrain.terrainData.heightmapScale.x);
        int zRadius = Mathf.CeilToInt(radius / terrain.terrainData.heightmapScale.z);

        int leftEdge = Mathf.Max(0, xValue - xRadius);
        int topEdge = Mathf.Max(0, zValue - zRadius);

        // The right and bottom edges are exclusive and clamped to the array size.
        int rightEdge = Mathf.Min(heights.GetLength(1), xValue + xRadius);
        int bottomEdge = Mathf.Min(heights.GetLength(0), zValue + zRadius);

        float height = heights[zValue, xValue];

        float smallXDis = 0;
        float smallZDis = 0;

        float normalised = 1 / (radius * radius); //since we get distance squared, we can prestore 1/radius squared for a slight speed up
        float normalisedDistanceSqr = 0;

        for (int x = leftEdge; x < rightEdge; x++)
        {
            smallXDis = Mathf.Abs(xValue - x) * terrain.terrainData.heightmapScale.x;
            for (int z = topEdge; z < bottomEdge; z++)
            {
                if (locked.Contains(GetHash(x, z)) == false)
                {
                    smallZDis = Mathf.Abs(zValue - z) * terrain.terrainData.heightmapScale.z;
                    normalisedDistanceSqr = (smallXDis * smallXDis + smallZDis * smallZDis) * normalised;
                    if (normalisedDistanceSqr < 1)
                    {
                        // Max keeps any height that is already higher, so smoothing only ever
                        // raises cells.
                        heights[z, x] = Mathf.Max(heights[z, x], Mathf.SmoothStep(height, 0, normalisedDistanceSqr));
                    }
                }
            }
        }
    }

    static Vector3 GetGridLocationInWorldSpace(Terrain terrain, int x, int z)
    {
        // Cell x, z lies at x * scale.x, z * scale.z from the terrain origin, at the terrain's
        // base height.
        Vector3 localPosition = new Vector3(x * terrain.terrainData.heightmapScale.x, 0, z * terrain.terrainData.heightmapScale.z);
        Vector3 globalPosition = terrain.transform.position + localPosition;
        return globalPosition;
    }
}
