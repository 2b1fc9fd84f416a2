/*
 * A sphere shape holding a local centre and the world Center derived from it. UpdateCoordinates
 * recomputes Center only when NeedsUpdate reports a change. It places the local centre through the
 * assigned Transform, or copies it when there is none. The leeway overloads refresh both shapes
 * and pass them to the shared static tests, putting the box first where that test requires it; the
 * overloads without leeway pass zero.
 */
using System.Collections.Generic;
using UnityEngine;

public class CX_Sphere : CX_IntersectObject
{
    public float Radius;
    public Vector3 Center = Vector3.zero;

    /// <summary>
    /// The centre as given at construction; Center is derived from it.
    /// </summary>
    private Vector3 _localCenter = Vector3.zero;

    public CX_Sphere(Vector3 center, float radius)
    {
        _localCenter = center;
        Radius = radius;
        // Both start equal, so a sphere with no transform has a usable Center before any update.
        Center = center;
    }

    public override void UpdateCoordinates()
    {
        if (!NeedsUpdate()) {
            return;
        }
        if (_activeTransform == null) {
            Center = _localCenter;
        }
        else {
            // With a transform, the local centre is treated as a point in that transform's space.
            Center = _activeTransform.TransformPoint(_localCenter);
        }
        // The base clears the dirty flag only after Center is set.
        base.UpdateCoordinates();
    }

    public override bool Intersects(CX_Capsule capsule)
    {
        return Intersects(capsule, 0);
    }

    public override bool Intersects(CX_CompoundIntersectObject compound)
    {
        return Intersects(compound, 0);
    }

    public override bool Intersects(CX_Line line)
    {
        return Intersects(line, 0);
    }

    public override bool Intersects(CX_Sphere sphere)
    {
        return Intersects(sphere, 0);
    }

    public override bool Intersects(CX_Box box)
    {
        return Intersects(box, 0);
    }

    public override bool Intersects(CX_Capsule capsule, float leeway)
    {
        UpdateCoordinates();
        capsule.UpdateCoordinates();
        return CX_IntersectObject.Intersects(this, capsule, leeway);
    }

    public override bool Intersects(CX_Line line, float leeway)
    {
        UpdateCoordinates();
        line.UpdateCoordinates();
        return CX_IntersectObject.Intersects(this, line, leeway);
    }

    public override bool Intersects(CX_Sphere sphere, float leeway)
    {
        UpdateCoordinates();
        sphere.UpdateCoordinates();
        return CX_IntersectObject.Intersects(this, sphere, leeway);
    }

    public override bool Intersects(CX_Box box, float leeway)
    {
        UpdateCoordinates();
        box.UpdateCoordinates();
        return CX_IntersectObject.Intersects(box, this, leeway);
    }

    /// <summary>
    /// No refresh here, because the compound refreshes itself and this sphere before testing.
    /// </summary>
    public override bool Intersects(CX_CompoundIntersectObject otherIntersectObject, float leeway)
    {
        return otherIntersectObject.Intersects(this, leeway);
    }

    /// <summary>
    /// Builds 10 latitude rings and 10 meridians at 18-degree and 36-degree steps. Each ring is
    /// closed back to its first point and each meridian runs from pole to pole.
    /// </summary>
    public override void Draw(Color color, float time, bool depthTest)
    {
        int heights = 10;
        int longitudes = 10;

        List<List<Vector3>> allPoints = new List<List<Vector3>>();

        List<float> heightData = new List<float>();
        List<float> longitudeData = new List<float>();

        for (int i = 0; i < heights; i++) {
            heightData.Add((i / (float)heights) * (180f * Mathf.Deg2Rad));
        }
        for (int i = 0; i < longitudes; i++) {
            longitudeData.Add((i / (float)longitudes) * (360f * Mathf.Deg2Rad));
        }

        for (int i = 0; i < heightData.Count; i++) {
            List<Vector3> vectors = new List<Vector3>();
            allPoints.Add(vectors);
            for (int j = 0; j < longitudeData.Count; j++) {
                vectors.Add(CX_Math.GetPointOnSphere(Center, Radius, heightData[i], longitudeData[j]));
            }
            // Repeating the first point closes the ring, giving 11 points and 10 segments.
            vectors.Add(vectors[0]);
        }
        for (int j = 0; j < longitudeData.Count; j++) {
            List<Vector3> vectors = new List<Vector3>();
            allPoints.Add(vectors);
            for (int i = 0; i < heightData.Count; i++) {
                vectors.Add(CX_Math.GetPointOnSphere(Center, Radius, heightData[i], longitudeData[j]));
            }
            // A final point at height PI completes each meridian, again 11 points and 10 segments;
            // the 20 lists make 200 DrawLine calls.
            vectors.Add(CX_Math.GetPointOnSphere(Center, Radius, Mathf.PI, longitudeData[j]));
        }

        for (int n = 0; n < allPoints.Count; n++) {
            List<Vector3> points = allPoints[n];
            for (int i = 0; i < points.Count - 1; i++) {
                Debug.DrawLine(points[i], points[i + 1], color, time, depthTest);
            }
        }
    }

    public override CX_IntersectObject Clone()
    {
        // The current world Center becomes the copy's local centre, and the copy has no transform.
        return new CX_Sphere(Center, Radius);
    }
}
