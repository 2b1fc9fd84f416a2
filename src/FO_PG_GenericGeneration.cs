/*
 * Static mesh and collider helpers for generated parts. GenerateArea_Connection reads an outer
 * loop from submesh 0 and appends an inner loop to meshIndex. It then stitches a lead-in ring just
 * inside the outer loop to the inner loop, adds a strip between loop and ring to borderIndex, caps
 * the inner loop with a center fan and gives the new vertices planar UVs. GenerateColliders turns
 * capsule, sphere and box shapes into colliders on child objects.
 */
using System.Collections.Generic;
using UnityEngine;

public static class FO_PG_GenericGeneration
{
    public static FO_Details_Connection GenerateArea_Connection(FO_PG_ExclusionArea exclusionArea, CX_MeshInfo meshInfo, int meshIndex, int borderIndex)
    {
        // Inner-loop vertices are appended first, so they occupy the indices from startOffest
        // onward and every later index is counted from here.
        int startOffest = meshInfo.GetVerts(meshIndex).Count;

        // Loops always come from submesh 0; when no loop is found the caller receives null.
        List<Vector3> outerVerts = exclusionArea.FindLoopVerts(meshInfo.GetVerts(0));
        if (outerVerts.Count == 0)
        {
            Debug.LogWarning("Unable To Create Connection Area");
            return null;
        }
        List<Vector3> innerVerts = exclusionArea.GenerateIndentedLoop(meshInfo.GetVerts(0), outerVerts);
        for (int i = 0; i < innerVerts.Count; i++)
        {
            meshInfo.AddVert(innerVerts[i], meshIndex, false);
        }

        FO_Details_Connection details = new FO_Details_Connection(innerVerts, outerVerts);

        #region Lead in Section
        Vector3 center = CX_Utility.MinMaxCenter(innerVerts);
        Vector3 outerMin;
        Vector3 outerMax;
        CX_Utility.MinMax(outerVerts, out outerMin, out outerMax);

        // The normal comes from the first three inner vertices. tangentOne is forward when the
        // normal is within 60 degrees of up and up otherwise, so it never runs parallel to the
        // normal.
        Vector3 normal = CX_Math.CalculateNormal(innerVerts[0], innerVerts[1], innerVerts[2]);
        Vector3 tangentOne = (Mathf.Abs(Vector3.Dot(normal, Vector3.up)) > .5f ? Vector3.forward : Vector3.up);
        Vector3 tangentTwo = Vector3.Cross(normal, tangentOne);
        // The UV scale is 0.4 of the larger outer-loop extent along the tangents. For example,
        // extents 10 and 5 give 4, so a vertex 2 units from the center along tangentTwo gets u =
        // 2/4 + 0.5 = 1.
        float uvScale = Mathf.Max(Mathf.Abs(Vector3.Dot(outerMax - outerMin, tangentOne)), Mathf.Abs(Vector3.Dot(outerMax - outerMin, tangentTwo)));
        uvScale *= .4f;

        List<int> innerIndices = new List<int>();
        Vector3 point = Vector3.zero;
        Vector3 direction = Vector3.zero;
        List<int> closeInIndices = new List<int>();
        List<Vector3> closeInSpots = new List<Vector3>();
        for (int i = 0; i < outerVerts.Count; i++)
        {
            // Each outer vertex gets a lead-in point 0.15 units toward its nearest inner vertex;
            // outer (1,0,0) with the nearest inner vertex at the origin gives (0.85,0,0). The
            // variable direction holds that inner position.
            closeInIndices.Add(startOffest + GetClosestIndex(innerVerts, outerVerts[i]));
            direction = innerVerts[closeInIndices[i] - startOffest];
            point = outerVerts[i] + ((direction - outerVerts[i]).normalized) * (0.15f);
            innerIndices.Add(meshInfo.GetVerts(meshIndex).Count);
            meshInfo.AddVert(point, meshIndex, false);
            closeInSpots.Add(point);
        }
        for (int i = 0; i < closeInSpots.Count; i++)
        {
            // Each lead-in edge forms a triangle with the current nearest inner vertex. A second
            // triangle is added only when consecutive outer vertices map to different inner
            // vertices, filling the gap between them.
            meshInfo.AddTriangle(innerIndices[i], innerIndices[(i + 1) % innerIndices.Count], closeInIndices[i], meshIndex, false);
            if (closeInIndices[i] != closeInIndices[(i + 1) % closeInIndices.Count])
            {
                meshInfo.AddTriangle(innerIndices[(i + 1) % outerVerts.Count], closeInIndices[(i + 1) % closeInIndices.Count], closeInIndices[i], meshIndex, false);
            }
        }
        #endregion
        #region Border Creation
        List<Vector3> matchingBorderVerts = meshInfo.GetVerts(borderIndex);
        // Border vertices are laid out as the outer loop followed by the lead-in ring, so outer
        // vertex i sits at matchingStart + i and its lead-in point at that index plus the loop
        // count, giving two triangles per quad.
        int matchingStart = meshInfo.GetVerts(borderIndex).Count;
        for (int i = 0; i < outerVerts.Count; i++)
        {
            meshInfo.AddVert(outerVerts[i], borderIndex, false);
        }
        for (int i = 0; i < closeInSpots.Count; i++)
        {
            meshInfo.AddVert(closeInSpots[i], borderIndex, false);
        }
        // Re-read after appending, so the UV loop covers only the new border vertices, starting at
        // matchingStart.
        matchingBorderVerts = meshInfo.GetVerts(borderIndex);
        for (int i = 0; i < closeInSpots.Count; i++)
        {
            meshInfo.AddTriangle(matchingStart + i, matchingStart + ((i + 1) % closeInSpots.Count), matchingStart + i + closeInSpots.Count, borderIndex, false);
            meshInfo.AddTriangle(matchingStart + i + closeInSpots.Count, matchingStart + ((i + 1) % closeInSpots.Count), matchingStart + (((i + 1) % closeInSpots.Count)) + closeInSpots.Count, borderIndex, false);
        }
        for (int i = matchingStart; i < matchingBorderVerts.Count; i++)
        {
            meshInfo.AddUV(new Vector2(Vector3.Dot(matchingBorderVerts[i] - center, tangentTwo) / uvScale + 0.5f, Vector3.Dot(matchingBorderVerts[i] - center, tangentOne) / uvScale + 0.5f), borderIndex);
        }
        #endregion
        #region Inner Plane Creation
        // The cap is a four-triangle fan from the first four inner-loop vertices to a center
        // vertex, which is appended after the lead-in points.
        int centerIndex = meshInfo.GetVerts(meshIndex).Count;
        meshInfo.AddVert(center, meshIndex, false);
        meshInfo.AddTriangle(startOffest, startOffest + 1, centerIndex, meshIndex, false);
        meshInfo.AddTriangle(startOffest + 1, startOffest + 2, centerIndex, meshIndex, false);
        meshInfo.AddTriangle(startOffest + 2, startOffest + 3, centerIndex, meshIndex, false);
        meshInfo.AddTriangle(startOffest + 3, startOffest, centerIndex, meshIndex, false);
        List<Vector3> verts = meshInfo.GetVerts(meshIndex);
        // UVs go to every vertex this call appended to meshIndex: the inner loop, the lead-in
        // points and the center.
        for (int i = startOffest; i < verts.Count; i++)
        {
            meshInfo.AddUV(new Vector2(Vector3.Dot(verts[i] - center, tangentTwo) / uvScale + 0.5f, Vector3.Dot(verts[i] - center, tangentOne) / uvScale + 0.5f), meshIndex);
        }
        #endregion
        return details;
    }
    /// <summary>
    /// Linear scan by squared distance; ties keep the earliest index, and an empty list returns 0.
    /// </summary>
    private static int GetClosestIndex(List<Vector3> points, Vector3 poi)
    {
        int outValue = 0;
        float current = 0;
        float smallestFound = float.MaxValue;
        for (int i = 0; i < points.Count; i++)
        {
            current = (points[i] - poi).sqrMagnitude;
            if (current < smallestFound)
            {
                smallestFound = current;
                outValue = i;
            }
        }
        return outValue;
    }

    public static List<Collider> GenerateColliders(List<FO_Shape> shapes, Transform transform)
    {
        List<Collider> colliders = new List<Collider>();
        // Shapes are tested as capsule, then sphere, then box; any other type gets no collider, so
        // the result can be shorter than shapes.
        foreach (FO_Shape shape in shapes)
        {
            FO_Capsule capsule = shape as FO_Capsule;
            if (capsule != null)
            {
                colliders.Add(Generate(capsule, transform));
                continue;
            }
            FO_Sphere sphere = shape as FO_Sphere;
            if (sphere != null)
            {
                colliders.Add(Generate(sphere, transform));
                continue;
            }
            FO_Box box = shape as FO_Box;
            if (box != null)
            {
                colliders.Add(Generate(box, transform));
                continue;
            }
        }
        return colliders;
    }

    private static CapsuleCollider Generate(FO_Capsule capsuleData, Transform transform)
    {
        GameObject colliderObject = new GameObject("Capsule_Collider");
        colliderObject.transform.SetParent(transform);
        CX_Utility.ResetLocal(colliderObject.transform);

        CapsuleCollider collider = colliderObject.AddComponent<CapsuleCollider>();
        // Direction 2 aligns the capsule with the local Z axis. Its height is the start-to-end
        // distance and its radius is 75% of the shape's radius.
        collider.direction = 2;
        collider.height = (capsuleData.End - capsuleData.Start).magnitude;
        collider.radius = capsuleData.Radius * .75f;

        return collider;
    }

    private static SphereCollider Generate(FO_Sphere sphereData, Transform transform)
    {
        GameObject colliderObject = new GameObject("Sphere_Collider");
        colliderObject.transform.SetParent(transform);
        CX_Utility.ResetLocal(colliderObject.transform);

        SphereCollider collider = colliderObject.AddComponent<SphereCollider>();
        collider.radius = sphereData.Radius;

        return collider;
    }

    private static BoxCollider Generate(FO_Box boxData, Transform transform)
    {
        GameObject colliderObject = new GameObject("Box_Collider");
        colliderObject.transform.SetParent(transform);
        CX_Utility.ResetLocal(colliderObject.transform);

        BoxCollider collider = colliderObject.AddComponent<BoxCollider>();
        // The position is set in world space to the bounds center, and the box is 75% of the
        // bounds size.
        collider.transform.position = boxData.Bounds.center;
        collider.size = boxData.Bounds.size * .75f;

        return collider;
    }
}
