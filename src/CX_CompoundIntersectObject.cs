/*
 * Groups spheres, capsules, lines and boxes into one shape that counts as hit when any member
 * hits. Each test first refreshes the whole group and the other shape. It then walks the members
 * in the order spheres, capsules, lines, boxes and returns true at the first contact, calling the
 * static pairwise tests with arguments arranged to fit their signatures. Testing two groups checks
 * every member of the other group against this whole group. Members are held by reference, while
 * Clone replaces each with its own copy.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

public class CX_CompoundIntersectObject : CX_IntersectObject
{
    /// <summary>
    /// Four lists, one per shape type; Intersects, Draw, UpdateCoordinates and Clone each walk all
    /// four in the same order.
    /// </summary>
    List<CX_Sphere> _spheres = new List<CX_Sphere>();
    List<CX_Capsule> _capsules = new List<CX_Capsule>();
    List<CX_Line> _lines = new List<CX_Line>();
    List<CX_Box> _boxes = new List<CX_Box>();

    /// <summary>
    /// Boxes are left out of these loops, so only spheres, capsules and lines receive the group's
    /// transform.
    /// </summary>
    public override void AssignTransform(Transform transform)
    {
        base.AssignTransform(transform);
        foreach (CX_Sphere sphere in _spheres) {
            sphere.AssignTransform(transform);
        }
        foreach (CX_Capsule capsule in _capsules) {
            capsule.AssignTransform(transform);
        }
        foreach (CX_Line line in _lines) {
            line.AssignTransform(transform);
        }
    }

    /// <summary>
    /// Members, boxes included, are refreshed before the group's own dirty flag is cleared.
    /// </summary>
    public override void UpdateCoordinates()
    {
        foreach (CX_Sphere sphere in _spheres) {
            sphere.UpdateCoordinates();
        }
        foreach (CX_Capsule capsule in _capsules) {
            capsule.UpdateCoordinates();
        }
        foreach (CX_Line line in _lines) {
            line.UpdateCoordinates();
        }
        foreach (CX_Box box in _boxes) {
            box.UpdateCoordinates();
        }
        base.UpdateCoordinates();
    }

    /// <summary>
    /// Each AddObject skips an object already in its list, so adding the same shape twice does not
    /// make it tested or drawn twice.
    /// </summary>
    public void AddObject(CX_Capsule capsule)
    {
        if (!_capsules.Contains(capsule)) {
            _capsules.Add(capsule);
        }
    }

    public void AddObject(CX_Sphere sphere)
    {
        if (!_spheres.Contains(sphere)) {
            _spheres.Add(sphere);
        }
    }

    public void AddObject(CX_Line line)
    {
        if (!_lines.Contains(line)) {
            _lines.Add(line);
        }
    }
    public void AddObject(CX_Box box)
    {
        if (!_boxes.Contains(box)) {
            _boxes.Add(box);
        }
    }

    /// <summary>
    /// The overloads without leeway pass zero, so shapes must touch within the bare thresholds of
    /// the static tests.
    /// </summary>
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

    /// <summary>
    /// Any one member touching the capsule is enough; with one sphere and one box, for example, the
    /// box is only tested if the sphere misses. An empty group returns false.
    /// </summary>
    public override bool Intersects(CX_Capsule otherCapsule, float leeway)
    {
        // Every member and the capsule are refreshed first, so each pairwise test below reads
        // current coordinates.
        UpdateCoordinates();
        otherCapsule.UpdateCoordinates();
        foreach (CX_Sphere sphere in _spheres) {
            if (CX_IntersectObject.Intersects(sphere, otherCapsule, leeway)) {
                return true;
            }
        }
        foreach (CX_Capsule capsule in _capsules) {
            if (CX_IntersectObject.Intersects(capsule, otherCapsule, leeway)) {
                return true;
            }
        }
        foreach (CX_Line line in _lines) {
            // The static test takes the capsule first, so the capsule's ignore spheres can still
            // veto a hit against a member line.
            if (CX_IntersectObject.Intersects(otherCapsule, line, leeway)) {
                return true;
            }
        }
        foreach (CX_Box box in _boxes) {
            if (CX_IntersectObject.Intersects(box, otherCapsule, leeway)) {
                return true;
            }
        }
        return false;
    }

    public override bool Intersects(CX_Line otherLine, float leeway)
    {
        UpdateCoordinates();
        otherLine.UpdateCoordinates();
        foreach (CX_Sphere sphere in _spheres) {
            if (CX_IntersectObject.Intersects(sphere, otherLine, leeway)) {
                return true;
            }
        }
        foreach (CX_Capsule capsule in _capsules) {
            if (CX_IntersectObject.Intersects(capsule, otherLine, leeway)) {
                return true;
            }
        }
        foreach (CX_Line line in _lines) {
            // Two lines count as touching when their segments come within 0.01 units of each other
            // plus leeway.
            if (CX_IntersectObject.Intersects(otherLine, line, leeway)) {
                return true;
            }
        }
        foreach (CX_Box box in _boxes) {
            if (CX_IntersectObject.Intersects(box, otherLine, leeway)) {
                return true;
            }
        }

        return false;
    }

    public override bool Intersects(CX_Sphere otherSphere, float leeway)
    {
        UpdateCoordinates();
        otherSphere.UpdateCoordinates();
        foreach (CX_Sphere sphere in _spheres) {
            if (CX_IntersectObject.Intersects(sphere, otherSphere, leeway)) {
                return true;
            }
        }
        foreach (CX_Capsule capsule in _capsules) {
            // The static test expects the sphere first; the incoming sphere leads here, and the
            // member capsule's ignore spheres apply.
            if (CX_IntersectObject.Intersects(otherSphere, capsule, leeway)) {
                return true;
            }
        }
        foreach (CX_Line line in _lines) {
            if (CX_IntersectObject.Intersects(otherSphere, line, leeway)) {
                return true;
            }
        }
        foreach (CX_Box box in _boxes) {
            if (CX_IntersectObject.Intersects(box, otherSphere, leeway)) {
                return true;
            }
        }

        return false;
    }

    /// <summary>
    /// Every member of the other group is tested against this whole group, so when nothing touches
    /// the number of pairwise tests is the product of the two member counts: 2 members against 3
    /// make 6. The other instance's private lists are reachable because it is the same class.
    /// </summary>
    public override bool Intersects(CX_CompoundIntersectObject otherIntersectObject, float leeway)
    {
        UpdateCoordinates();
        otherIntersectObject.UpdateCoordinates();
        foreach (CX_Sphere sphere in otherIntersectObject._spheres) {
            if (Intersects(sphere, leeway)) {
                return true;
            }
        }
        foreach (CX_Capsule capsule in otherIntersectObject._capsules) {
            if (Intersects(capsule, leeway)) {
                return true;
            }
        }
        foreach (CX_Line line in otherIntersectObject._lines) {
            if (Intersects(line, leeway)) {
                return true;
            }
        }
        foreach (CX_Box box in otherIntersectObject._boxes) {
            if (Intersects(box, leeway)) {
                return true;
            }
        }
        return false;
    }

    public override bool Intersects(CX_Box otherBox, float leeway)
    {
        UpdateCoordinates();
        otherBox.UpdateCoordinates();

        foreach (CX_Sphere sphere in _spheres) {
            // The static box tests take the box first, so the other box leads in each call here,
            // including the box–box case.
            if (CX_IntersectObject.Intersects(otherBox, sphere, leeway)) {
                return true;
            }
        }
        foreach (CX_Capsule capsule in _capsules) {
            if (CX_IntersectObject.Intersects(otherBox, capsule, leeway)) {
                return true;
            }
        }
        foreach (CX_Line line in _lines) {
            if (CX_IntersectObject.Intersects(otherBox, line, leeway)) {
                return true;
            }
        }
        foreach (CX_Box box in _boxes) {
            if (CX_IntersectObject.Intersects(otherBox, box, leeway)) {
                return true;
            }
        }
        return false;
    }

    /// <summary>
    /// Every member is drawn in the same color, though a capsule member still draws its second end
    /// sphere in blue.
    /// </summary>
    public override void Draw(Color color, float time, bool depthTest)
    {
        foreach (CX_Sphere sphere in _spheres) {
            sphere.Draw(color, time, depthTest);
        }
        foreach (CX_Capsule capsule in _capsules) {
            capsule.Draw(color, time, depthTest);
        }
        foreach (CX_Line line in _lines) {
            line.Draw(color, time, depthTest);
        }
        foreach (CX_Box box in _boxes) {
            box.Draw(color, time, depthTest);
        }
    }

    /// <summary>
    /// Each member is replaced by its own Clone, and the copy starts with no transform.
    /// </summary>
    public override CX_IntersectObject Clone()
    {
        CX_CompoundIntersectObject copy = new CX_CompoundIntersectObject();
        foreach (CX_Sphere sphere in _spheres) {
            copy._spheres.Add(sphere.Clone() as CX_Sphere);
        }
        foreach (CX_Capsule capsule in _capsules) {
            copy._capsules.Add(capsule.Clone() as CX_Capsule);
        }
        foreach (CX_Line line in _lines) {
            copy._lines.Add(line.Clone() as CX_Line);
        }
        foreach (CX_Box box in _boxes) {
            copy._boxes.Add(box.Clone() as CX_Box);
        }
        return copy;
    }
}
