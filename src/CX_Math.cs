using System;
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Geometry helpers: points on circles and spheres, normals and tangents, point in polygon,
/// convex hull and smallest bounding rectangle in a plane, angles around an axis and barycentric
/// weights.
/// </summary>
public static class CX_Math
{
    #region Circles and spheres -----------------------------------------------
    /// <summary>
    /// Point at angleRad (radians) on the circle of the given radius around center, in the plane
    /// perpendicular to axis. Angle 0 lies along FindTangent(axis), a quarter turn along
    /// Cross(axis, tangent).
    /// </summary>
    public static Vector3 GetPointOnCircle(Vector3 center, Vector3 axis, float radius, float angleRad)
    {
        Vector3 normal = axis.normalized;
        Vector3 tangent = FindTangent(normal);
        Vector3 bitangent = Vector3.Cross(normal, tangent);
        return center + (tangent * Mathf.Cos(angleRad) + bitangent * Mathf.Sin(angleRad)) * radius;
    }

    /// <summary>
    /// Point on the sphere from its polar angle (radians from +y, 0 to pi) and azimuth (radians
    /// around y from +x towards +z, 0 to 2 pi).
    /// </summary>
    public static Vector3 GetPointOnSphere(Vector3 center, float radius, float polar, float azimuth)
    {
        float ring = Mathf.Sin(polar);
        Vector3 direction = new Vector3(ring * Mathf.Cos(azimuth), Mathf.Cos(polar), ring * Mathf.Sin(azimuth));
        return center + direction * radius;
    }
    #endregion

    #region Normals and tangents ----------------------------------------------
    /// <summary>
    /// Unit normal of the triangle a, b, c: normalised Cross(b - a, c - a). Zero for a degenerate
    /// triangle.
    /// </summary>
    public static Vector3 CalculateNormal(Vector3 a, Vector3 b, Vector3 c)
    {
        return Vector3.Cross(b - a, c - a).normalized;
    }

    /// <summary>
    /// A unit vector perpendicular to direction. Axis-aligned directions give axis-aligned
    /// tangents. A zero direction gives Vector3.right.
    /// </summary>
    public static Vector3 FindTangent(Vector3 direction)
    {
        if (direction.sqrMagnitude < 1e-12f)
        {
            return Vector3.right;
        }

        Vector3 normal = direction.normalized;
        Vector3 reference = Mathf.Abs(Vector3.Dot(normal, Vector3.up)) < 0.9f ? Vector3.up : Vector3.right;
        return Vector3.Cross(normal, reference).normalized;
    }
    #endregion

    #region Polygons ----------------------------------------------------------
    /// <summary>
    /// Even-odd test of point against the polygon's outline in the XZ plane; y is ignored.
    /// </summary>
    public static bool IsPointInPolyXZ(Vector3 point, List<Vector3> poly)
    {
        bool inside = false;
        int count = poly.Count;
        for (int i = 0, j = count - 1; i < count; j = i++)
        {
            Vector3 a = poly[i];
            Vector3 b = poly[j];
            if ((a.z > point.z) != (b.z > point.z))
            {
                float crossingX = a.x + (point.z - a.z) * (b.x - a.x) / (b.z - a.z);
                if (point.x < crossingX)
                {
                    inside = !inside;
                }
            }
        }
        return inside;
    }

    /// <summary>
    /// Convex hull of the points projected onto the plane with the given normal that passes
    /// through their centroid. The corners come in order, counter-clockwise when looking against
    /// the normal (each turn's cross product points along normal), without duplicate or collinear
    /// points. Fewer than three points are returned when the projection is degenerate.
    /// </summary>
    public static List<Vector3> FindConvexHull2D(List<Vector3> points, Vector3 normal)
    {
        List<Vector3> hull = new List<Vector3>();
        if (points == null || points.Count == 0 || normal.sqrMagnitude < 1e-12f)
        {
            return hull;
        }

        Vector3 n = normal.normalized;
        Vector3 u = FindTangent(n);
        Vector3 v = Vector3.Cross(n, u);

        Vector3 centroid = Vector3.zero;
        foreach (Vector3 p in points)
        {
            centroid += p;
        }
        centroid /= points.Count;
        float height = Vector3.Dot(centroid, n);

        // Plane coordinates in doubles; the scale sets the tolerance for duplicates.
        int count = points.Count;
        double[] xs = new double[count];
        double[] ys = new double[count];
        int[] order = new int[count];
        double scale = 0;
        for (int i = 0; i < count; i++)
        {
            xs[i] = Vector3.Dot(points[i], u);
            ys[i] = Vector3.Dot(points[i], v);
            order[i] = i;
            scale = Math.Max(scale, Math.Max(Math.Abs(xs[i]), Math.Abs(ys[i])));
        }
        double epsilon = Math.Max(scale, 1.0) * 1e-6;

        Array.Sort(order, (a, b) =>
        {
            int byX = xs[a].CompareTo(xs[b]);
            return byX != 0 ? byX : ys[a].CompareTo(ys[b]);
        });

        List<int> unique = new List<int>();
        foreach (int index in order)
        {
            if (unique.Count > 0)
            {
                int last = unique[unique.Count - 1];
                if (Math.Abs(xs[index] - xs[last]) <= epsilon && Math.Abs(ys[index] - ys[last]) <= epsilon)
                {
                    continue;
                }
            }
            unique.Add(index);
        }

        // Andrew's monotone chain: lower hull left to right, then upper hull right to left.
        int[] chain = new int[unique.Count * 2];
        int k = 0;
        for (int i = 0; i < unique.Count; i++)
        {
            while (k >= 2 && Turn(xs, ys, chain[k - 2], chain[k - 1], unique[i], epsilon) <= 0)
            {
                k--;
            }
            chain[k++] = unique[i];
        }
        for (int i = unique.Count - 2, lower = k + 1; i >= 0; i--)
        {
            while (k >= lower && Turn(xs, ys, chain[k - 2], chain[k - 1], unique[i], epsilon) <= 0)
            {
                k--;
            }
            chain[k++] = unique[i];
        }

        // The last point repeats the first.
        int hullCount = unique.Count == 1 ? 1 : k - 1;
        for (int i = 0; i < hullCount; i++)
        {
            int index = chain[i];
            hull.Add(u * (float)xs[index] + v * (float)ys[index] + n * height);
        }
        return hull;
    }

    /// <summary>
    /// Sign of the turn o -> a -> b: positive counter-clockwise, 0 within tolerance of collinear.
    /// </summary>
    private static int Turn(double[] xs, double[] ys, int o, int a, int b, double epsilon)
    {
        double ax = xs[a] - xs[o];
        double ay = ys[a] - ys[o];
        double bx = xs[b] - xs[o];
        double by = ys[b] - ys[o];
        double cross = ax * by - ay * bx;
        double length = Math.Sqrt(ax * ax + ay * ay) * Math.Sqrt(bx * bx + by * by);
        if (Math.Abs(cross) <= length * 1e-7 + epsilon * epsilon)
        {
            return 0;
        }
        return cross > 0 ? 1 : -1;
    }

    /// <summary>
    /// Smallest-area rectangle around the hull in the plane of normal. Its sides are returned as
    /// two perpendicular in-plane vectors whose lengths are the full side lengths, sideA the longer
    /// one. The smallest rectangle has one side along a hull edge, so every edge direction is
    /// tried, as the rotating calipers do; each one measures the hull's extent along the edge and
    /// across it. Zero vectors when the hull has no edge of length.
    /// </summary>
    public static void FindBoundingRect(List<Vector3> hull, Vector3 normal, out Vector3 sideA, out Vector3 sideB)
    {
        sideA = Vector3.zero;
        sideB = Vector3.zero;
        if (hull == null || hull.Count < 2 || normal.sqrMagnitude < 1e-12f)
        {
            return;
        }

        Vector3 n = normal.normalized;
        float bestArea = float.MaxValue;
        for (int i = 0; i < hull.Count; i++)
        {
            Vector3 edge = hull[(i + 1) % hull.Count] - hull[i];
            edge -= n * Vector3.Dot(edge, n);
            if (edge.sqrMagnitude < 1e-12f)
            {
                continue;
            }

            Vector3 along = edge.normalized;
            Vector3 across = Vector3.Cross(n, along).normalized;

            float minAlong = float.MaxValue, maxAlong = float.MinValue;
            float minAcross = float.MaxValue, maxAcross = float.MinValue;
            foreach (Vector3 p in hull)
            {
                float a = Vector3.Dot(p, along);
                float b = Vector3.Dot(p, across);
                minAlong = Mathf.Min(minAlong, a);
                maxAlong = Mathf.Max(maxAlong, a);
                minAcross = Mathf.Min(minAcross, b);
                maxAcross = Mathf.Max(maxAcross, b);
            }

            float lengthAlong = maxAlong - minAlong;
            float lengthAcross = maxAcross - minAcross;
            float area = lengthAlong * lengthAcross;
            if (area < bestArea)
            {
                bestArea = area;
                if (lengthAlong >= lengthAcross)
                {
                    sideA = along * lengthAlong;
                    sideB = across * lengthAcross;
                }
                else
                {
                    sideA = across * lengthAcross;
                    sideB = along * lengthAlong;
                }
            }
        }
    }
    #endregion

    #region Angles and weights ------------------------------------------------
    /// <summary>
    /// Angle in degrees (0 up to 360) that turns from onto to around axis, in the sense of
    /// Quaternion.AngleAxis(angle, axis) and Transform.Rotate(axis, angle). 0 when either vector
    /// is zero.
    /// </summary>
    public static float Angle360(Vector3 from, Vector3 to, Vector3 axis)
    {
        if (from.sqrMagnitude < 1e-12f || to.sqrMagnitude < 1e-12f)
        {
            return 0f;
        }

        float cos = Mathf.Clamp(Vector3.Dot(from.normalized, to.normalized), -1f, 1f);
        float angle = Mathf.Acos(cos) * Mathf.Rad2Deg;
        if (Vector3.Dot(Vector3.Cross(from, to), axis) < 0f)
        {
            angle = 360f - angle;
        }
        return angle >= 360f ? 0f : angle;
    }

    /// <summary>
    /// Each axis of value clamped between the same axis of min and max.
    /// </summary>
    public static Vector3 Clamp(Vector3 value, Vector3 min, Vector3 max)
    {
        return new Vector3(
            Mathf.Clamp(value.x, min.x, max.x),
            Mathf.Clamp(value.y, min.y, max.y),
            Mathf.Clamp(value.z, min.z, max.z));
    }

    /// <summary>
    /// Barycentric weights of point (projected onto the triangle's plane) for a, b and c in x, y
    /// and z; they sum to 1. A degenerate triangle gives all weight to a.
    /// </summary>
    public static Vector3 GetBarycentricCoordinates(Vector3 point, Vector3 a, Vector3 b, Vector3 c)
    {
        Vector3 v0 = b - a;
        Vector3 v1 = c - a;
        Vector3 v2 = point - a;
        double d00 = Vector3.Dot(v0, v0);
        double d01 = Vector3.Dot(v0, v1);
        double d11 = Vector3.Dot(v1, v1);
        double d20 = Vector3.Dot(v2, v0);
        double d21 = Vector3.Dot(v2, v1);
        double denominator = d00 * d11 - d01 * d01;
        if (Math.Abs(denominator) <= 1e-12 * Math.Max(d00 * d11, 1e-30))
        {
            return new Vector3(1f, 0f, 0f);
        }

        double wb = (d11 * d20 - d01 * d21) / denominator;
        double wc = (d00 * d21 - d01 * d20) / denominator;
        return new Vector3((float)(1.0 - wb - wc), (float)wb, (float)wc);
    }
    #endregion
}
