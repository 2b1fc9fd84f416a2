/*
 * Base class for the collision shapes and home of the static geometry routines they share. Each
 * shape holds an optional Unity Transform and a dirty flag, and subclasses consult NeedsUpdate in
 * UpdateCoordinates to decide whether to recompute world coordinates. The instance Intersects
 * overloads on subclasses refresh both shapes and then call the static pairwise tests here. Those
 * tests rely on closest-point routines for segments and on separating-axis projections for boxes.
 * In the distance-based tests leeway is subtracted from the measured gap, so a positive leeway
 * lets shapes count as touching from farther apart.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

public abstract class CX_IntersectObject
{
    /// <summary>
    /// Set by AssignTransform and cleared by UpdateCoordinates; it only decides NeedsUpdate while
    /// no transform is assigned.
    /// </summary>
    bool _isDirty;
    /// <summary>
    /// Snapshot compared against the active transform in NeedsUpdate.
    /// </summary>
    protected CX_Transform _storedTransform = new CX_Transform();
    protected Transform _activeTransform;

    protected CX_IntersectObject()
    {
    }
    public Transform Transform
    {
        get { return _activeTransform; }
    }

    /// <summary>
    /// Marks the shape dirty and then calls the virtual UpdateCoordinates, so the subclass
    /// recomputes its coordinates for the new transform at once.
    /// </summary>
    public virtual void AssignTransform(Transform transform)
    {
        _isDirty = true;
        _activeTransform = transform;
        UpdateCoordinates();
    }
    public virtual void UpdateCoordinates()
    {
        _isDirty = false;
    }

    /// <summary>
    /// With a transform, a change is detected by comparing it with the stored snapshot; without
    /// one, only the dirty flag counts.
    /// </summary>
    protected bool NeedsUpdate()
    {
        if (_activeTransform != null) {
            return _storedTransform.IsDifferent(_activeTransform);
        } else {
            return _isDirty;
        }
    }

    public abstract CX_IntersectObject Clone();

    public abstract bool Intersects(CX_Capsule capsule);
    public abstract bool Intersects(CX_Capsule capsule, float leeway);
    public abstract bool Intersects(CX_CompoundIntersectObject compound);
    public abstract bool Intersects(CX_CompoundIntersectObject compound, float leeway);
    public abstract bool Intersects(CX_Line line);
    public abstract bool Intersects(CX_Line line, float leeway);
    public abstract bool Intersects(CX_Sphere sphere);
    public abstract bool Intersects(CX_Sphere sphere, float leeway);
    public abstract bool Intersects(CX_Box box);
    public abstract bool Intersects(CX_Box box, float leeway);

    public abstract void Draw(Color color, float time, bool depthTest);

    /// <summary>
    /// Euclidean distance from the point to the nearest point of the segment, so a point beyond an
    /// end is measured to that end.
    /// </summary>
    public static float FindClosestDistance_LineSegments(CX_Line line, Vector3 point)
    {
        Vector3 closestPoint = FindClosestPoint_LineSegment(line, point);
        return (point - closestPoint).magnitude;
    }
    /// <summary>
    /// Projects the point onto the segment and clamps to [0,1], so points beyond either end snap to
    /// that endpoint. The projection is divided by the squared length to give the normalized parameter.
    /// </summary>
    public static Vector3 FindClosestPoint_LineSegment(CX_Line line, Vector3 point)
    {
        Vector3 v = point - line.Start;
        // A zero-length segment yields parameter 0, which avoids dividing by zero and returns the
        // start point.
        float d = line.MagnitudeSqr > 0f ? Vector3.Dot(line.DirMag, v) / line.MagnitudeSqr : 0f;

        d = Mathf.Clamp01(d);

        return line.CalculatePoint_Normalized(d);
    }


    /// <summary>
    /// Distance between the clamped closest points of two segments; the line and capsule tests
    /// below use it.
    /// </summary>
    public static float FindClosestDistance_LineSegments(CX_Line L1, CX_Line L2)
    {
        Vector3 p1, p2;
        FindClosestPoints_LineSegments(L1, L2, out p1, out p2);
        return (p2 - p1).magnitude;
    }
    public static void FindClosestPoints_LineSegments(CX_Line L1, CX_Line L2, out Vector3 p1, out Vector3 p2)
    {
        bool isParallel;
        float d1, d2;
        FindClosestPoints_LineSegments(L1, L2, out d1, out d2, out isParallel);
        // The parameters are clamped again here, so both points lie on their segments.
        d1 = Mathf.Clamp01(d1);
        d2 = Mathf.Clamp01(d2);

        p1 = L1.CalculatePoint_Normalized(d1);
        p2 = L2.CalculatePoint_Normalized(d2);
    }
    /// <summary>
    /// Finds the parameters in [0,1] of the closest points on two segments. a and b are the squared
    /// lengths, c the dot of the two direction vectors, and D = a*b - c*c is mathematically the
    /// squared length of their cross product, never negative and zero for parallel or zero-length
    /// segments. For example, u=(2,0,0), v=(0,-2,0) and w=(-1,-1,0) give a=4, b=4, c=0, d=-2, e=2,
    /// D=16, sN=8 and tN=8, so both parameters are 0.5.
    /// </summary>
    public static void FindClosestPoints_LineSegments(CX_Line L1, CX_Line L2, out float distance1, out float distance2, out bool isParallel)
    {
        Vector3 u = L1.DirMag;
        Vector3 v = L2.DirMag;
        Vector3 w = L1.Start - L2.Start;
        float a = L1.MagnitudeSqr;
        float b = L2.MagnitudeSqr;
        float c = Vector3.Dot(u, v);
        float d = Vector3.Dot(u, w);
        float e = Vector3.Dot(v, w);
        float D = a * b - c * c;
        float sc, sN = D, sD = D;
        float tc, tN = D, tD = D;

        // Near-parallel when D / (a * b), the squared sine of the angle between the segments, is
        // at most 0.01 or the cosine between directions exceeds 0.99. For example, unit vectors 8
        // degrees apart give a cosine of about 0.990.
        if ((D <= 0.01f * a * b) || (c / (L1.Magnitude * L2.Magnitude) > 0.99f))
        {
            // Parallel case: s is fixed at L1's start and t becomes the projection of that point
            // onto L2, e/b.
            sN = 0.0f;
            sD = 1.0f;
            tN = e;
            tD = b;
        }
        else
        {
            // Unclamped numerators over the shared denominator D; if s falls outside [0,1] it is
            // pinned to the nearer end, and t is recomputed as the projection of that end onto L2.
            sN = (c * e - b * d);
            tN = (a * e - c * d);
            if (sN < 0.0f)
            {
                sN = 0.0f;
                tN = e;
                tD = b;
            }
            else if (sN > sD)
            {
                sN = sD;
                tN = e + c;
                tD = b;
            }
        }

        // If t then falls outside [0,1], it is pinned to the nearer end of L2, and s is recomputed
        // as the projection of that end onto L1, clamped to [0,1].
        if (tN < 0.0f)
        {
            tN = 0.0f;
            if (-d < 0.0f)
                sN = 0.0f;
            else if (-d > a)
                sN = sD;
            else
            {
                sN = -d;
                sD = a;
            }
        }
        else if (tN > tD)
        {
            tN = tD;
            if ((-d + c) < 0.0f)
                sN = 0.0f;
            else if ((-d + c) > a)
                sN = sD;
            else
            {
                sN = (-d + c);
                sD = a;
            }
        }

        // A point within 0.01 units of a segment's start snaps to parameter 0.
        sc = (Mathf.Abs(sN) * L1.Magnitude <= 0.01f * sD ? 0.0f : sN / sD);
        // For a zero-length L2, tN and tD are both zero, and this snap test returns 0 without
        // dividing.
        tc = (Mathf.Abs(tN) * L2.Magnitude <= 0.01f * tD ? 0.0f : tN / tD);
        distance1 = sc;
        distance2 = tc;
        // isParallel is true whenever the first parameter ends at 0, which also covers
        // non-parallel segments whose closest point is L1's start.
        isParallel = sc == 0.0f;
    }

    /// <summary>
    /// Distance between the infinite lines through the two segments; the parameters are not
    /// clamped, so the points can lie past either end.
    /// </summary>
    public static float FindClosestDistance_Line(CX_Line L1, CX_Line L2)
    {
        Vector3 p1, p2;
        FindClosestPoints_Lines(L1, L2, out p1, out p2);
        return (p2 - p1).magnitude;
    }
    public static void FindClosestPoints_Lines(CX_Line L1, CX_Line L2, out Vector3 p1, out Vector3 p2)
    {
        bool isParallel;
        float d1, d2;
        FindClosestPoints_Lines(L1, L2, out d1, out d2, out isParallel);
        p1 = L1.CalculatePoint_Normalized(d1);
        p2 = L2.CalculatePoint_Normalized(d2);
    }
    /// <summary>
    /// Intervals that meet at a single value count as overlapping; only a strict gap separates
    /// them.
    /// </summary>
    static bool IsOverlappingOnAxis(List<Vector3> verts1, List<Vector3> verts2, Vector3 axis)
    {
        float min1, max1;
        FindMaxMinDot(verts1, axis, out min1, out max1);
        float min2, max2;
        FindMaxMinDot(verts2, axis, out min2, out max2);

        if (max1 < min2 || min1 > max2) {
            return false;
        }
        return true;
    }
    /// <summary>
    /// axis is a copy, so normalizing it leaves the caller's vector unchanged. With an empty list,
    /// min stays float.MaxValue and max stays float.MinValue. A zero axis stays zero under Unity's
    /// Normalize, so every dot is 0.
    /// </summary>
    static void FindMaxMinDot(List<Vector3> points, Vector3 axis, out float min, out float max)
    {
        axis.Normalize();

        min = float.MaxValue;
        max = float.MinValue;

        float dot;

        foreach (Vector3 point in points) {
            dot = Vector3.Dot(point, axis);
            min = Mathf.Min(dot, min);
            max = Mathf.Max(dot, max);
        }
    }

    /// <summary>
    /// Uses the same quantities as the segment version, but leaves the parameters unclamped and
    /// unsnapped.
    /// </summary>
    public static void FindClosestPoints_Lines(CX_Line L1, CX_Line L2, out float distance1, out float distance2, out bool isParallel)
    {
        Vector3 u = L1.DirMag;
        Vector3 v = L2.DirMag;
        Vector3 w = L1.Start - L2.Start;
        float a = L1.MagnitudeSqr;
        float b = L2.MagnitudeSqr;
        float c = Vector3.Dot(u, v);
        float d = Vector3.Dot(u, w);
        float e = Vector3.Dot(v, w);
        float D = a * b - c * c;
        float sc, tc;

        // compute the line parameters of the two closest points
        if ((D <= 0.01f * a * b) || (c / (L1.Magnitude * L2.Magnitude) > 0.99f))
        {
            // the lines are almost parallel
            sc = 0.0f;
            tc = (c > b ? d / c : e / b);    // use the largest denominator
        }
        else
        {
            sc = (c * e - b * d) / D;
            tc = (a * e - c * d) / D;
        }
        distance1 = sc;
        distance2 = tc;
        isParallel = sc == 0.0f;
    }

    /// <summary>
    /// Example: segments 0.3 units apart with leeway 0.3 give 0.3 - 0.3 = 0, which is under 0.01,
    /// so they count as touching.
    /// </summary>
    public static bool Intersects(CX_Line line1, CX_Line line2, float leeway)
    {
        float distToLine = FindClosestDistance_LineSegments(line1, line2);
        return distToLine - leeway < 0.01f;
    }

    /// <summary>
    /// A hit when the gap between the axes, less leeway, is under the sum of the radii: radii 0.5
    /// and 0.25 with axes 0.7 apart and leeway 0 give 0.7 &lt; 0.75. After that, any ignore sphere
    /// of either capsule that touches the other capsule turns the result to false.
    /// </summary>
    public static bool Intersects(CX_Capsule capsule1, CX_Capsule capsule2, float leeway)
    {
        float distToLine = FindClosestDistance_LineSegments(capsule1.Line, capsule2.Line);
        bool intersects = distToLine - leeway < capsule1.Radius + capsule2.Radius;

        if (intersects) {
            foreach (CX_Sphere sphere in capsule1.IgnoreCollisionSpheres) {
                // This nested test also applies capsule2's own ignore spheres, so an ignore sphere
                // that touches one of them casts no veto.
                if (Intersects(sphere, capsule2, leeway)) {
                    return false;
                }
            }
            foreach (CX_Sphere sphere in capsule2.IgnoreCollisionSpheres) {
                if (Intersects(sphere, capsule1, leeway)) {
                    return false;
                }
            }
        }
        
        return intersects;
    }
    public static bool Intersects(CX_Capsule capsule, CX_Line line, float leeway)
    {
        float distToLine = FindClosestDistance_LineSegments(capsule.Line, line);
        bool intersects = distToLine - leeway < capsule.Radius;

        if (intersects) {
            foreach (CX_Sphere sphere in capsule.IgnoreCollisionSpheres) {
                if (Intersects(sphere, line, leeway)) {
                    return false;
                }
            }
        }
        return intersects;
    }

    /// <summary>
    /// Measures from the centre to the nearest point of the segment, so the segment's ends are
    /// respected.
    /// </summary>
    public static bool Intersects(CX_Sphere sphere, CX_Line line, float leeway)
    {
        float distToLine = FindClosestDistance_LineSegments(line, sphere.Center);
        return distToLine - leeway < sphere.Radius;
    }
    public static bool Intersects(CX_Sphere sphere, CX_Capsule capsule, float leeway)
    {
        float distToLine = FindClosestDistance_LineSegments(capsule.Line, sphere.Center);
        bool intersects = distToLine - leeway < sphere.Radius + capsule.Radius;

        if (intersects) {
            foreach (CX_Sphere s in capsule.IgnoreCollisionSpheres) {
                if (Intersects(s, sphere, leeway)) {
                    return false;
                }
            }
        }
        return intersects;
    }
    /// <summary>
    /// Example: centres 3 apart, radii 1 and 1.5, leeway 0.6 give 3 - 0.6 = 2.4 &lt; 2.5, a hit.
    /// </summary>
    public static bool Intersects(CX_Sphere sphere1, CX_Sphere sphere2, float leeway)
    {
        float distance = (sphere2.Center - sphere1.Center).magnitude;
        return distance - leeway < sphere2.Radius + sphere1.Radius;
    }

    /// <summary>
    /// Separating-axis test on the box's axes and on their cross products with the segment, with
    /// the segment's two endpoints projected onto each axis. Leeway is not applied here.
    /// </summary>
    public static bool Intersects(CX_Box box, CX_Line line, float leeway)
    {
        AxisProjection axis;
        List<Vector3> points = new List<Vector3> {
            line.Start,
            line.End
        };

        foreach (var kvp in box.ProjectionData) {
            axis = new AxisProjection(kvp.Key, points);
            if (kvp.Value.Max < axis.Min || kvp.Value.Min > axis.Max) {
                return false;
            }
            // When the segment is parallel to this axis the cross product is zero; FindMaxMinDot
            // keeps a zero axis at zero, both ranges collapse to 0, and this axis cannot separate.
            Vector3 crossAxis = Vector3.Cross(line.Direction, kvp.Key);
            axis = new AxisProjection(crossAxis, points);
            AxisProjection boxAxis = new AxisProjection(crossAxis, box.Corners);
            if (boxAxis.Max < axis.Min || boxAxis.Min > axis.Max) {
                return false;
            }
        }
        return true;
    }

    /// <summary>
    /// Coarse check: the capsule endpoints are moved into box space via TransformPoint, padded by
    /// the radius, and compared against the extents. The fine test then checks spheres at the two
    /// endpoints and the segment between them.
    /// </summary>
    public static bool Intersects(CX_Box box, CX_Capsule capsule, float leeway)
    {
        // The comparison below against plus and minus Extents treats the box centre as the origin
        // of box space. For example, local endpoints (0,0,0) and (2,0,0) with radius 0.5 give cMin
        // (-0.5,-0.5,-0.5) and cMax (2.5,0.5,0.5).
        Vector3 transformedPoint1 = box.TransformPoint(capsule.Line.Start);
        Vector3 transformedPoint2 = box.TransformPoint(capsule.Line.End);

        Vector3 cMin = Vector3.Min(transformedPoint1, transformedPoint2) - Vector3.one * capsule.Radius;
        Vector3 cMax = Vector3.Max(transformedPoint1, transformedPoint2) + Vector3.one * capsule.Radius;

        bool intersects  = false;

        if (-box.Extents.x < cMax.x && box.Extents.x > cMin.x &&
            -box.Extents.y < cMax.y && box.Extents.y > cMin.y &&
            -box.Extents.z < cMax.z && box.Extents.z > cMin.z) {
            // Short-circuits: the segment test runs only when neither end sphere touches the box.
            intersects = Intersects(box, new CX_Sphere(capsule.Line.Start, capsule.Radius), leeway) ||
                Intersects(box, new CX_Sphere(capsule.Line.End, capsule.Radius), leeway) ||
                Intersects(box, capsule.Line, leeway);
        }

        if (intersects) {
            // Any ignore sphere touching the box cancels the hit.
            foreach (CX_Sphere sphere in capsule.IgnoreCollisionSpheres) {
                if (Intersects(box, sphere, leeway)) {
                    return false;
                }
            }
        }

        return intersects;
    }

    /// <summary>
    /// Leeway does not enter this test. Each box axis is first compared with the interval centre ±
    /// radius. The extra axis from the centre toward the box's closest point then rejects spheres
    /// near corners and edges that the face axes alone would accept.
    /// </summary>
    public static bool Intersects(CX_Box box, CX_Sphere sphere, float leeway)
    {
        AxisProjection axis;

        List<Vector3> points;

        points = new List<Vector3> { sphere.Center };

        foreach (var kvp in box.ProjectionData) {
            axis = new AxisProjection(kvp.Key, points);
            // Widening by the radius turns the centre's single value into the sphere's full
            // interval, because FindMaxMinDot measures along the normalized axis.
            axis.Min -= sphere.Radius;
            axis.Max += sphere.Radius;

            if (kvp.Value.Max < axis.Min || kvp.Value.Min > axis.Max) {
                return false;
            }
        }

        Vector3 closestPoint = box.FindClosestPoint(sphere.Center);

        Vector3 axis2 = (closestPoint - sphere.Center).normalized;

        points = new List<Vector3> { sphere.Center };
        var sAxis = new AxisProjection(axis2, points);
        sAxis.Min -= sphere.Radius;
        sAxis.Max += sphere.Radius;

        axis = new AxisProjection(axis2, box.Corners);

        if (sAxis.Max < axis.Min || sAxis.Min > axis.Max) {
            return false;
        }

        return true;
    }

    /// <summary>
    /// Only the axes stored in the two ProjectionData collections are tested, and leeway is not
    /// used. The other box's stored projection is reused when it has the same axis key; otherwise
    /// that box's corners are projected.
    /// </summary>
    public static bool Intersects(CX_Box box1, CX_Box box2, float leeway)
    {
        AxisProjection b2axis;

        foreach (var kvp in box1.ProjectionData) {
            b2axis = null;
            if (!box2.ProjectionData.TryGetValue(kvp.Key, out b2axis)) {
                b2axis = new AxisProjection(kvp.Key, box2.Corners);
            }

            if (kvp.Value.Max < b2axis.Min || kvp.Value.Min > b2axis.Max) {
                return false;
            }
        }
        foreach (var kvp in box2.ProjectionData) {
            b2axis = null;
            if (!box1.ProjectionData.TryGetValue(kvp.Key, out b2axis)) {
                b2axis = new AxisProjection(kvp.Key, box1.Corners);
            }

            if (kvp.Value.Max < b2axis.Min || kvp.Value.Min > b2axis.Max) {
                return false;
            }
        }
        return true;
    }

    public class AxisProjection
    {
        /// <summary>
        /// Private constructor used only by Clone, which then sets every field.
        /// </summary>
        private AxisProjection() { }

        /// <summary>
        /// Axis is kept as given, while Min and Max are measured along its normalized direction.
        /// </summary>
        public AxisProjection(Vector3 axis, List<Vector3> points)
        {
            Axis = axis;
            FindMaxMinDot(points, axis, out Min, out Max);
        }

        public Vector3 Axis = Vector3.forward;
        public float Min = float.MaxValue;
        public float Max = float.MinValue;

        public AxisProjection Clone()
        {
            AxisProjection copy = new AxisProjection();
            copy.Axis = Axis;
            copy.Min = Min;
            copy.Max = Max;
            return copy;
        }
    }
    /// <summary>
    /// The normal is normalized on construction, and Clone rebuilds from the stored point and
    /// normal.
    /// </summary>
    public class PlaneData
    {
        public PlaneData(Vector3 normal, Vector3 point)
        {
            Point = point;
            Normal = normal.normalized;
        }
        public Vector3 Point = Vector3.zero;
        public Vector3 Normal = Vector3.forward;

        public PlaneData Clone()
        {
            return new PlaneData(Normal, Point);
        }
    }
}
