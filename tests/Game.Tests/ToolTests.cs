using System;
using System.Collections.Generic;
using UnityEngine;
using Xunit;

/// <summary>
/// The game's tools: terrain fitting, mesh building, the shape tester, unique IDs and complex raycasts.
/// </summary>
public class ToolTests : IDisposable
{
    readonly List<IFO_ComplexRaycastTarget> _registered = new List<IFO_ComplexRaycastTarget>();

    public void Dispose()
    {
        foreach (IFO_ComplexRaycastTarget target in _registered)
            FO_ComplexRaycastManager.Unregister(target);
        EngineHost.Reset();
    }

    /// <summary>A square terrain 100 high with samples × samples heights over size units, a floor quad at the
    /// height of its corners from one corner to the other, and the fitting tool set on both.</summary>
    static CX_FormTerrainToPolygons TerrainTool(int samples, float size, Vector3 floorFrom, Vector3 floorTo, out Terrain terrain)
    {
        GameObject terrainObject = new GameObject("Terrain");
        terrain = terrainObject.AddComponent<Terrain>();
        terrain.terrainData = new TerrainData { heightmapResolution = samples, size = new Vector3(size, 100, size) };

        GameObject floor = new GameObject("Floor");
        Mesh quad = new Mesh();
        quad.vertices = new[] { floorFrom, new Vector3(floorFrom.x, floorFrom.y, floorTo.z), floorTo, new Vector3(floorTo.x, floorFrom.y, floorFrom.z) };
        quad.triangles = new[] { 0, 1, 2, 0, 2, 3 };
        floor.AddComponent<MeshCollider>().sharedMesh = quad;

        CX_FormTerrainToPolygons tool = new GameObject("Tool").AddComponent<CX_FormTerrainToPolygons>();
        tool.Set("_terrain", terrain).Set("_floor", floor);
        return tool;
    }

    [Fact]
    public void TerrainFitting_RaisesUnderTheFloorSmoothsAndClears()
    {
        // A 128 x 128 terrain of 65 x 65 samples (2 units apart), 100 high; a floor quad at y 50 over x, z 20..44.
        CX_FormTerrainToPolygons tool = TerrainTool(65, 128f, new Vector3(20, 50, 20), new Vector3(44, 50, 44), out Terrain terrain);

        tool.FitTerrainToFloor();
        // Under the floor the surface sits 5 units below it; the far corner, beyond the spread and smoothing, stays flat.
        Assert.Equal(45f, terrain.terrainData.GetHeight(16, 16), 3);
        Assert.Equal(45f, terrain.terrainData.GetHeight(11, 20), 3);
        Assert.Equal(0f, terrain.terrainData.GetHeight(64, 64));
        // Smoothing over 20 units (10 samples) from the edge at sample 32: 18 units out the slope is nearly down, no cliff.
        Assert.InRange(terrain.terrainData.GetHeight(41, 16), 0f, 5f);

        tool.ClearTerrain();
        float[,] heights = terrain.terrainData.GetHeights(0, 0, 65, 65);
        foreach (float h in heights)
            Assert.Equal(0f, h);
    }

    [Fact]
    public void TerrainFitting_OnA1025Heightmap_FillsBesideTheFloor()
    {
        // 1025 x 1025 samples 1 unit apart; a floor strip at y 50 over x 0..10.5 along the whole z side.
        CX_FormTerrainToPolygons tool = TerrainTool(1025, 1024f, new Vector3(-0.5f, 50, -0.5f), new Vector3(10.5f, 50, 1024.5f), out Terrain terrain);

        tool.FitTerrainToFloor();
        // The first sample beside the strip takes the strip's height; locked samples past z 1000 stand in for no other.
        Assert.Equal(45f, terrain.terrainData.GetHeight(11, 5), 3);
    }

    [Fact]
    public void MeshInfo_SubmeshWithVertsButNoTriangles_ShiftsLaterTriangles()
    {
        CX_MeshInfo info = new CX_MeshInfo();
        info.AddSubmesh();
        for (int i = 0; i < 3; i++)
        {
            info.AddVert(new Vector3(i, 0, 0), 0);
            info.AddVert(new Vector3(i, 1, i), 1);
        }
        info.AddTriangle(0, 1, 2, 1);

        Mesh mesh = info.Generate();
        Assert.Equal(new[] { 3, 4, 5 }, mesh.GetTriangles(0));
    }

    [Fact]
    public void ShapeTester_BuildsItsMeshOnStart()
    {
        GameObject go = new GameObject("ShapeTester");
        MeshFilter filter = go.AddComponent<MeshFilter>();
        go.AddComponent<MeshRenderer>();
        go.AddComponent<CX_ShapeTester>();

        EngineHost.Step();

        Assert.True(filter.sharedMesh.vertexCount > 0);
        Assert.True(filter.sharedMesh.triangles.Length >= 3);
    }

    [Fact]
    public void UniqueIDs_RiseByOneFromTheCounter()
    {
        GameObject go = HostUtil.Make("SaveData", null, typeof(FO_SaveData));
        go.GetComponent<FO_SaveData>().Set("UniqueIDCounter", 100L);
        go.SetActive(true);

        Assert.Equal(100L, FO_SaveData.Instance.RequestUniqueID());
        Assert.Equal(101L, FO_SaveData.Instance.RequestUniqueID());
        Assert.Equal(102L, FO_SaveData.Instance.RequestUniqueID());
    }

    /// <summary>A ray-vs-sphere target.</summary>
    class SphereTarget : IFO_ComplexRaycastTarget
    {
        readonly Vector3 _center;
        readonly float _radius;
        public SphereTarget(Vector3 center, float radius) { _center = center; _radius = radius; }

        public FO_ComplexRaycastCollisionInfo CheckRay(FO_ComplexRaycastInfo rayInfo)
        {
            Vector3 o = rayInfo.Ray.origin, d = rayInfo.Ray.direction;
            Vector3 toCenter = _center - o;
            float along = Vector3.Dot(toCenter, d);
            float sqrOff = toCenter.sqrMagnitude - along * along;
            if (sqrOff > _radius * _radius)
                return null;
            float t = along - Mathf.Sqrt(_radius * _radius - sqrOff);
            if (t < 0 || t > rayInfo.MaxDistance)
                return null;
            RaycastHit hit = new RaycastHit { point = o + d * t, distance = t, normal = (o + d * t - _center).normalized };
            return new FO_ComplexRaycastCollisionInfo { HitInfo = hit, Target = this };
        }
    }

    [Fact]
    public void ComplexRaycast_ReturnsTheClosestTarget()
    {
        SphereTarget far = new SphereTarget(new Vector3(0, 0, 20), 1f);
        SphereTarget near = new SphereTarget(new Vector3(0, 0, 10), 1f);
        SphereTarget aside = new SphereTarget(new Vector3(10, 0, 5), 1f);
        foreach (SphereTarget target in new[] { far, near, aside })
        {
            FO_ComplexRaycastManager.Register(target);
            _registered.Add(target);
        }

        FO_ComplexRaycastInfo info = new FO_ComplexRaycastInfo { Ray = new Ray(Vector3.zero, Vector3.forward), MaxDistance = 100f };
        FO_ComplexRaycastCollisionInfo result = FO_ComplexRaycastManager.CheckRay(info);

        Assert.NotNull(result);
        Assert.Same(near, result.Target);
        Assert.Equal(9f, result.HitInfo.distance, 3);
    }
}
