using CrossoverExtensions;
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Sweeps a profile around a closed outline, like a lathe whose path is the outline instead of a
/// circle.
/// </summary>
public static class CX_SurfaceOfRevolution
{
    /// <summary>
    /// Each profile point gives one ring: the outline scaled about its centre by
    /// profile.x / (the largest profile x), so the largest x lies on the outline and x = 0 on the
    /// centre, then lifted by profile.z along the outline's normal (its right-hand winding normal).
    /// Rings are joined in profile order into quads; a profile running inward faces the normal
    /// side, one running along the normal faces outward. useSphereUVs gives every vertex the
    /// spherical UV of CX_MeshInfo; without it the mesh has no UVs.
    /// </summary>
    public static CX_MeshInfo GenerateSurfaceOfRevolution(List<Vector3> profile, List<Vector3> outline, bool useSphereUVs)
    {
        CX_MeshInfo meshInfo = new CX_MeshInfo();
        if (profile == null || outline == null || profile.Count < 2 || outline.Count < 2)
        {
            Debug.LogError("A surface of revolution needs at least two profile and two outline points.");
            return meshInfo;
        }

        Vector3 center = outline.Average();

        Vector3 normal = FindNormal(outline);

        float maxProfileX = 0;
        foreach (Vector3 point in profile)
        {
            maxProfileX = Mathf.Max(maxProfileX, Mathf.Abs(point.x));
        }
        if (maxProfileX <= 0)
        {
            maxProfileX = 1;
        }

        int ringCount = outline.Count;
        foreach (Vector3 profilePoint in profile)
        {
            float scale = profilePoint.x / maxProfileX;
            foreach (Vector3 outlinePoint in outline)
            {
                Vector3 vert = center + (outlinePoint - center) * scale + normal * profilePoint.z;
                meshInfo.AddVert(vert, useSphereUVs);
            }
        }

        for (int ring = 0; ring < profile.Count - 1; ring++)
        {
            for (int i = 0; i < ringCount; i++)
            {
                int a = ring * ringCount + i;
                int b = ring * ringCount + (i + 1) % ringCount;
                int c = a + ringCount;
                int d = b + ringCount;
                meshInfo.AddTriangle(a, b, c);
                meshInfo.AddTriangle(b, d, c);
            }
        }

        return meshInfo;
    }

    /// <summary>
    /// Newell's normal of the closed outline; forward when the outline has no area.
    /// </summary>
    internal static Vector3 FindNormal(List<Vector3> outline)
    {
        Vector3 normal = Vector3.zero;
        for (int i = 0; i < outline.Count; i++)
        {
            Vector3 current = outline[i];
            Vector3 next = outline[(i + 1) % outline.Count];
            normal.x += (current.y - next.y) * (current.z + next.z);
            normal.y += (current.z - next.z) * (current.x + next.x);
            normal.z += (current.x - next.x) * (current.y + next.y);
        }
        if (normal.sqrMagnitude < 1e-12f)
        {
            return Vector3.forward;
        }
        return normal.normalized;
    }
}
