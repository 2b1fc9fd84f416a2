/*
 * Models a capsule as a segment (Line) swept by Radius, plus an optional set of spheres whose
 * contact cancels a hit. A transform given to the capsule is passed on to the segment and to those
 * spheres. Each leeway overload refreshes both shapes, then hands them to the shared static tests
 * in the argument order those tests take. Drawing and cloning read the segment's current end
 * points.
 */
using System.Collections.Generic;
using UnityEngine;

public class CX_Capsule : CX_IntersectObject
{
    public float Radius;
    public CX_Line Line;
    /// <summary>
    /// Spheres listed here veto a hit: in the static capsule tests, any of them that touches the
    /// other shape turns a detected intersection into false.
    /// </summary>
    public List<CX_Sphere> IgnoreCollisionSpheres = new List<CX_Sphere>();

    public CX_Capsule(Vector3 start, Vector3 end, float radius)
    {
        Line = new CX_Line(start, end);
        Radius = radius;
    }

    /// <summary>
    /// The same transform goes to the segment and to every ignore sphere, so they all move with the
    /// capsule.
    /// </summary>
    public override void AssignTransform(Transform transform)
    {
        base.AssignTransform(transform);
        Line.AssignTransform(transform);
        foreach (CX_Sphere sphere in IgnoreCollisionSpheres) {
            sphere.AssignTransform(transform);
        }
    }

    /// <summary>
    /// The capsule stores no coordinates of its own; its position comes from Line, so refreshing it
    /// means refreshing the segment and the ignore spheres before the base clears the dirty flag.
    /// </summary>
    public override void UpdateCoordinates()
    {
        Line.UpdateCoordinates();
        foreach (CX_Sphere sphere in IgnoreCollisionSpheres) {
            sphere.UpdateCoordinates();
        }
        base.UpdateCoordinates();
    }

    public override bool Intersects(CX_Capsule capsule)
    {
        UpdateCoordinates();
        return Intersects(capsule, 0);
    }

    public override bool Intersects(CX_CompoundIntersectObject compound)
    {
        UpdateCoordinates();
        return Intersects(compound, 0);
    }

    public override bool Intersects(CX_Line line)
    {
        UpdateCoordinates();
        return Intersects(line, 0);
    }

    public override bool Intersects(CX_Sphere sphere)
    {
        UpdateCoordinates();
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
        // The static sphere–capsule test takes the sphere first, so the arguments are swapped
        // here; the box test below does the same with the box.
        return CX_IntersectObject.Intersects(sphere, this, leeway);
    }

    public override bool Intersects(CX_Box box, float leeway)
    {
        UpdateCoordinates();
        box.UpdateCoordinates();
        return CX_IntersectObject.Intersects(box, this, leeway);
    }

    public override bool Intersects(CX_CompoundIntersectObject otherIntersectObject, float leeway)
    {
        UpdateCoordinates();
        otherIntersectObject.UpdateCoordinates();
        // A compound is tested by asking it to test this capsule, so each of its members is
        // checked against it.
        return otherIntersectObject.Intersects(this, leeway);
    }

    /// <summary>
    /// Draws the end spheres, with the second one always blue, plus generator lines between circles
    /// on the two end caps. Each two-point line is drawn on its own.
    /// </summary>
    public override void Draw(Color color, float time, bool depthTest)
    {
        CX_Sphere sphere1 = new CX_Sphere(Line.Start, Radius);
        sphere1.Draw(color, time, depthTest);
        CX_Sphere sphere2 = new CX_Sphere(Line.End, Radius);
        sphere2.Draw(Color.blue, time, depthTest);
        // Ten angles 0, 36, ..., 324 degrees, in radians; the same angle is used at both ends so
        // each generator joins matching points on the two circles.
        int points = 10;
        List<List<Vector3>> lines = new List<List<Vector3>>();
        List<float> angles = new List<float>();
        for (int i = 0; i < points; i++) {
            angles.Add((i / (float)points) * (360f * Mathf.Deg2Rad));
        }
        for (int i = 0; i < angles.Count; i++) {
            lines.Add(new List<Vector3> {
                CX_Math.GetPointOnCircle(Line.Start, Line.Direction, Radius, angles[i]),
                CX_Math.GetPointOnCircle(Line.End, Line.Direction, Radius, angles[i])
            });
        }

        for (int n = 0; n < lines.Count; n++) {
            List<Vector3> linePoints = lines[n];
            // Each list holds two points, so this inner loop draws one segment per list, ten in
            // all.
            for (int i = 0; i < linePoints.Count - 1; i++) {
                Debug.DrawLine(linePoints[i], linePoints[i + 1], color, time, depthTest);
            }
        }
    }

    /// <summary>
    /// The copy is built from the segment's current end points and the radius only; it has no
    /// transform and no ignore spheres.
    /// </summary>
    public override CX_IntersectObject Clone()
    {
        return new CX_Capsule(Line.Start, Line.End, Radius);
    }
}
