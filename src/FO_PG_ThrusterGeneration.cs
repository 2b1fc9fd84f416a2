using CrossoverExtensions;
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Generates the engine housing that covers a group of adjacent engine cells of a component
/// manager: a raised block over the group's outline with one mounting pad under each engine core.
/// </summary>
public static class FO_PG_ThrusterGeneration
{
    // Structure

    #region Fields ------------------------------------------------------------
    private const int PadSegments = 8;
    private const float PadLift = 0.01f;
    #endregion

    // Construction

    #region Methods -----------------------------------------------------------
    #region Methods
    /// <summary>
    /// loop is the closed outline of the group and normal the face normal, both in the space the
    /// mesh is built in (the component manager's). Submesh 0 holds the pads under the engine cores
    /// (planar UVs); submesh 1 the housing: walls that rise from the outline and lean in by
    /// Engine_PG_FlatDistance up to a flat top Engine_PG_MinHeight above the highest outline point
    /// (at most Engine_PG_MaxHeight above the lowest). Submesh 1 gets zero UVs, which
    /// ApplyShapeUVs replaces. Walls are cut into pieces no longer than sectionSize.
    /// </summary>
    public static CX_MeshInfo GenerateArea_Thruster(List<Vector3> loop, Vector3 normal, float sectionSize, List<FO_EngineCore> engineCores)
    {
        CX_MeshInfo meshInfo = new CX_MeshInfo(0, 0, true, false, false);
        meshInfo.AddSubmesh(0, 0, true);

        List<Vector3> outline = CleanLoop(loop);
        if (outline.Count < 3)
        {
            Debug.LogWarning("Unable To Create Thruster Area");
            return meshInfo;
        }

        Vector3 center = outline.Average();

        Vector3 up = normal.normalized;
        Vector3 loopNormal = CX_SurfaceOfRevolution.FindNormal(outline);
        if (up == Vector3.zero)
        {
            up = loopNormal.normalized;
        }
        // The outline must wind right-handed about the normal so walls and top face outward.
        if (Vector3.Dot(loopNormal, up) < 0)
        {
            outline.Reverse();
        }

        float minHeight, maxHeight;
        FindHeightRange(outline, center, up, out minHeight, out maxHeight);
        float topHeight = FindTopHeight(minHeight, maxHeight);
        float inset = FindInset(outline);

        List<Vector3> top = new List<Vector3>();
        for (int i = 0; i < outline.Count; i++)
        {
            Vector3 flat = Flatten(outline[i] - center, up);
            top.Add(center + flat + FindInsetOffset(outline, i, up) * inset + up * topHeight);
        }

        GenerateWalls(meshInfo, outline, top, sectionSize, 1);
        GenerateTop(meshInfo, top, up, 1);
        GeneratePads(meshInfo, engineCores, center, up, topHeight, inset, 0);

        List<Vector2> housingUVs = meshInfo.GetUVs(1);
        for (int i = housingUVs.Count, iEnd = meshInfo.GetVerts(1).Count; i < iEnd; i++)
        {
            housingUVs.Add(Vector2.zero);
        }

        return meshInfo;
    }
    #endregion

    #region Private Methods
    /// <summary>
    /// Drops repeated points (also a closing copy of the first point) and points on a straight run.
    /// </summary>
    private static List<Vector3> CleanLoop(List<Vector3> loop)
    {
        List<Vector3> points = new List<Vector3>();
        if (loop == null)
        {
            return points;
        }
        foreach (Vector3 point in loop)
        {
            if (points.Count == 0 || (points[points.Count - 1] - point).sqrMagnitude > 1e-8f)
            {
                points.Add(point);
            }
        }
        while (points.Count > 1 && (points[0] - points[points.Count - 1]).sqrMagnitude <= 1e-8f)
        {
            points.RemoveAt(points.Count - 1);
        }

        bool removed = true;
        while (removed && points.Count > 3)
        {
            removed = false;
            for (int i = 0; i < points.Count; i++)
            {
                Vector3 previous = points[(i + points.Count - 1) % points.Count];
                Vector3 next = points[(i + 1) % points.Count];
                Vector3 toPoint = (points[i] - previous).normalized;
                Vector3 toNext = (next - points[i]).normalized;
                if (Vector3.Cross(toPoint, toNext).sqrMagnitude < 1e-8f && Vector3.Dot(toPoint, toNext) > 0)
                {
                    points.RemoveAt(i);
                    removed = true;
                    break;
                }
            }
        }
        return points;
    }

    private static Vector3 Flatten(Vector3 vector, Vector3 up)
    {
        return vector - up * Vector3.Dot(vector, up);
    }

    private static void FindHeightRange(List<Vector3> outline, Vector3 center, Vector3 up, out float min, out float max)
    {
        min = float.MaxValue;
        max = float.MinValue;
        foreach (Vector3 point in outline)
        {
            float height = Vector3.Dot(point - center, up);
            min = Mathf.Min(min, height);
            max = Mathf.Max(max, height);
        }
    }

    private static float FindTopHeight(float minHeight, float maxHeight)
    {
        float clearance = 0.5f;
        float cap = 1.5f;
        FO_GameData gameData = FO_GameData.Instance;
        if (gameData != null)
        {
            clearance = gameData.Engine_PG_MinHeight;
            cap = gameData.Engine_PG_MaxHeight;
        }
        return Mathf.Max(maxHeight, Mathf.Min(maxHeight + clearance, minHeight + cap));
    }

    /// <summary>
    /// Engine_PG_FlatDistance, kept below a quarter of the shortest edge so narrow groups keep a
    /// top.
    /// </summary>
    private static float FindInset(List<Vector3> outline)
    {
        float inset = 0.25f;
        FO_GameData gameData = FO_GameData.Instance;
        if (gameData != null)
        {
            inset = gameData.Engine_PG_FlatDistance;
        }
        float shortestEdge = float.MaxValue;
        for (int i = 0; i < outline.Count; i++)
        {
            shortestEdge = Mathf.Min(shortestEdge, (outline[(i + 1) % outline.Count] - outline[i]).magnitude);
        }
        return Mathf.Max(0, Mathf.Min(inset, shortestEdge * 0.25f));
    }

    /// <summary>
    /// The mitred inward offset of a unit inset at point index: both neighbouring edges move in by
    /// one. Inside lies at Cross(up, edge) for a right-handed outline.
    /// </summary>
    private static Vector3 FindInsetOffset(List<Vector3> outline, int index, Vector3 up)
    {
        Vector3 previous = outline[(index + outline.Count - 1) % outline.Count];
        Vector3 current = outline[index];
        Vector3 next = outline[(index + 1) % outline.Count];
        Vector3 inwardA = Vector3.Cross(up, Flatten(current - previous, up)).normalized;
        Vector3 inwardB = Vector3.Cross(up, Flatten(next - current, up)).normalized;
        float denominator = Mathf.Max(0.1f, 1f + Vector3.Dot(inwardA, inwardB));
        return (inwardA + inwardB) / denominator;
    }

    /// <summary>
    /// One strip per outline edge with its own vertices, so the corners stay sharp.
    /// </summary>
    private static void GenerateWalls(CX_MeshInfo meshInfo, List<Vector3> bottom, List<Vector3> top, float sectionSize, int meshIndex)
    {
        for (int i = 0; i < bottom.Count; i++)
        {
            int next = (i + 1) % bottom.Count;
            float length = (bottom[next] - bottom[i]).magnitude;
            int pieces = sectionSize > 0 ? Mathf.Max(1, Mathf.CeilToInt(length / sectionSize)) : 1;
            int start = meshInfo.GetVerts(meshIndex).Count;
            for (int p = 0; p <= pieces; p++)
            {
                float t = (float)p / pieces;
                meshInfo.AddVert(Vector3.Lerp(bottom[i], bottom[next], t), meshIndex);
                meshInfo.AddVert(Vector3.Lerp(top[i], top[next], t), meshIndex);
            }
            for (int p = 0; p < pieces; p++)
            {
                int bottomA = start + p * 2;
                int topA = bottomA + 1;
                int bottomB = bottomA + 2;
                int topB = bottomA + 3;
                meshInfo.AddTriangle(bottomA, bottomB, topA, meshIndex);
                meshInfo.AddTriangle(topA, bottomB, topB, meshIndex);
            }
        }
    }

    /// <summary>
    /// The flat top, cut into triangles by ear clipping in the plane of up.
    /// </summary>
    private static void GenerateTop(CX_MeshInfo meshInfo, List<Vector3> top, Vector3 up, int meshIndex)
    {
        Vector3 axisX = FindTangent(up);
        Vector3 axisY = Vector3.Cross(up, axisX);
        List<Vector2> flat = new List<Vector2>();
        int start = meshInfo.GetVerts(meshIndex).Count;
        foreach (Vector3 point in top)
        {
            flat.Add(new Vector2(Vector3.Dot(point, axisX), Vector3.Dot(point, axisY)));
            meshInfo.AddVert(point, meshIndex);
        }

        List<int> remaining = new List<int>();
        for (int i = 0; i < top.Count; i++)
        {
            remaining.Add(i);
        }

        int guard = top.Count * top.Count + 10;
        while (remaining.Count > 3 && guard-- > 0)
        {
            bool clipped = false;
            for (int i = 0; i < remaining.Count; i++)
            {
                int a = remaining[(i + remaining.Count - 1) % remaining.Count];
                int b = remaining[i];
                int c = remaining[(i + 1) % remaining.Count];
                if (IsEar(flat, remaining, a, b, c))
                {
                    meshInfo.AddTriangle(start + a, start + b, start + c, meshIndex);
                    remaining.RemoveAt(i);
                    clipped = true;
                    break;
                }
            }
            if (!clipped)
            {
                // A self-touching outline has no clean ear left; the rest is closed as a fan.
                break;
            }
        }
        for (int i = 1; i < remaining.Count - 1; i++)
        {
            meshInfo.AddTriangle(start + remaining[0], start + remaining[i], start + remaining[i + 1], meshIndex);
        }
    }

    private static bool IsEar(List<Vector2> flat, List<int> remaining, int a, int b, int c)
    {
        // Only convex corners of the counter-clockwise outline are ears.
        if (Cross2D(flat[b] - flat[a], flat[c] - flat[a]) <= 1e-8f)
        {
            return false;
        }
        foreach (int index in remaining)
        {
            if (index == a || index == b || index == c)
            {
                continue;
            }
            if (IsInTriangle(flat[index], flat[a], flat[b], flat[c]))
            {
                return false;
            }
        }
        return true;
    }

    private static float Cross2D(Vector2 a, Vector2 b)
    {
        return a.x * b.y - a.y * b.x;
    }

    private static bool IsInTriangle(Vector2 p, Vector2 a, Vector2 b, Vector2 c)
    {
        return Cross2D(b - a, p - a) >= 0 && Cross2D(c - b, p - b) >= 0 && Cross2D(a - c, p - c) >= 0;
    }

    /// <summary>
    /// One flat octagon on the top under each engine core, sized by the core's footprint and
    /// kept inside the top.
    /// </summary>
    private static void GeneratePads(CX_MeshInfo meshInfo, List<FO_EngineCore> engineCores, Vector3 center, Vector3 up, float topHeight, float inset, int meshIndex)
    {
        if (engineCores == null)
        {
            return;
        }
        Vector3 axisX = FindTangent(up);
        Vector3 axisY = Vector3.Cross(up, axisX);
        foreach (FO_EngineCore core in engineCores)
        {
            if (core == null)
            {
                continue;
            }
            Vector3 local = FindCoreLocation(core);
            Vector3 padCenter = center + Flatten(local - center, up) + up * (topHeight + PadLift);
            float radius = Mathf.Min(core.BaseSizeX, core.BaseSizeZ) * 0.5f - inset;
            radius = Mathf.Max(0.05f, Mathf.Min(core.BaseRadius, radius) * 0.8f);

            int centerIndex = meshInfo.GetVerts(meshIndex).Count;
            meshInfo.AddVert(padCenter, meshIndex);
            meshInfo.AddUV(new Vector2(0.5f, 0.5f), meshIndex);
            for (int s = 0; s < PadSegments; s++)
            {
                float angle = s * Mathf.PI * 2f / PadSegments;
                float x = Mathf.Cos(angle);
                float y = Mathf.Sin(angle);
                meshInfo.AddVert(padCenter + (axisX * x + axisY * y) * radius, meshIndex);
                meshInfo.AddUV(new Vector2(0.5f + x * 0.5f, 0.5f + y * 0.5f), meshIndex);
            }
            for (int s = 0; s < PadSegments; s++)
            {
                meshInfo.AddTriangle(centerIndex, centerIndex + 1 + s, centerIndex + 1 + (s + 1) % PadSegments, meshIndex);
            }
        }
    }

    /// <summary>
    /// The core's position in its component manager's space, which the outline shares; the local
    /// position when it has no manager.
    /// </summary>
    private static Vector3 FindCoreLocation(FO_EngineCore core)
    {
        FO_ComponentManager manager = core.ComponentManager;
        if (manager != null)
        {
            return manager.transform.InverseTransformPoint(core.transform.position);
        }
        return core.transform.localPosition;
    }

    private static Vector3 FindTangent(Vector3 direction)
    {
        Vector3 reference = Mathf.Abs(Vector3.Dot(direction, Vector3.up)) > 0.5f ? Vector3.forward : Vector3.up;
        return Vector3.Cross(direction, reference).normalized;
    }
    #endregion
    #endregion
}
