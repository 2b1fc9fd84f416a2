/*
 * Defines a line segment shape that keeps local endpoints and derives its world endpoints,
 * direction and length from an optional transform. Extension methods route an object of unknown
 * shape to the matching typed Intersects overload and sample points along a line. Intersection
 * calls refresh both shapes, then hand the pair to static CX_IntersectObject routines or to the
 * compound object. A small serializable record pairs an intersect line with a location.
 */
using System;
using UnityEngine;

public class CX_Line : CX_IntersectObject
{
  /// <summary>
  /// World-space endpoints; they equal the local ones until UpdateCoordinates applies a transform.
  /// </summary>
  public Vector3 Start = Vector3.zero;
  public Vector3 End = Vector3.zero;
  /// <summary>
  /// DirMag is End - Start, Direction is its unit vector and Magnitude its length; UpdateDirMag
  /// refreshes all of them together.
  /// </summary>
  public Vector3 DirMag = Vector3.zero;
  public Vector3 Direction = Vector3.zero;
  public float Magnitude;
  public float MagnitudeSqr;

  private Vector3 _localStart = Vector3.zero;
  private Vector3 _localEnd = Vector3.zero;

  public CX_Line(Vector3 start, Vector3 end)
  {
    _localStart = start;
    _localEnd = end;

    Start = start;
    End = end;

    UpdateDirMag();
  }

  /// <summary>
  /// Must run after every change to Start or End. For example, Start (0,0,0) and End (3,4,0) give
  /// Magnitude 5 and MagnitudeSqr 25; a zero-length line gives a zero Direction.
  /// </summary>
  private void UpdateDirMag()
  {
    DirMag = End - Start;
    Direction = DirMag.normalized;
    Magnitude = DirMag.magnitude;
    MagnitudeSqr = Magnitude * Magnitude;
  }

  public override void UpdateCoordinates()
  {
    if (!NeedsUpdate())
      return;

    // Without a transform, the world endpoints reset to the local ones.
    if (_activeTransform != null)
    {
      Start = _activeTransform.TransformPoint(_localStart);
      End = _activeTransform.TransformPoint(_localEnd);
    }
    else
    {
      Start = _localStart;
      End = _localEnd;
    }

    UpdateDirMag();

    base.UpdateCoordinates();
  }

  public override bool Intersects(CX_Capsule capsule)
  {
    return Intersects(capsule, 0f);
  }

  public override bool Intersects(CX_CompoundIntersectObject compound)
  {
    return Intersects(compound, 0f);
  }

  public override bool Intersects(CX_Line line)
  {
    return Intersects(line, 0f);
  }

  public override bool Intersects(CX_Sphere sphere)
  {
    return Intersects(sphere, 0f);
  }
  
  public override bool Intersects(CX_Box box)
  {
    return Intersects(box, 0f);
  }

  public override bool Intersects(CX_Capsule capsule, float leeway)
  {
    UpdateCoordinates();
    capsule.UpdateCoordinates();
    return CX_IntersectObject.Intersects(capsule, this, leeway);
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

    return otherIntersectObject.Intersects(this, leeway);
  }

  public override void Draw(Color color, float time, bool depthTest)
  {
    Debug.DrawLine(Start, End, color, time, depthTest);
  }

  public override CX_IntersectObject Clone()
  {
    // The clone's local endpoints are this line's current world endpoints.
    return new CX_Line(Start, End);
  }

}

public static class CX_IntersectionExtensions
{
  public static bool IntersectsGeneral(this CX_IntersectObject thisObject, CX_IntersectObject otherObject)
  {
    return thisObject.IntersectsGeneral(otherObject, 0f);
  }

  /// <summary>
  /// Dispatches on the runtime type of otherObject, testing sphere, capsule, line, box and compound
  /// in that order. Any other type, or null, returns false.
  /// </summary>
  public static bool IntersectsGeneral(this CX_IntersectObject thisObject, CX_IntersectObject otherObject, float leeway)
  {
    CX_Sphere otherSphere = otherObject as CX_Sphere;
    if (otherSphere != null)
    {
      return thisObject.Intersects(otherSphere, leeway);
    }

    CX_Capsule otherCapsule = otherObject as CX_Capsule;
    if (otherCapsule != null)
    {
      return thisObject.Intersects(otherCapsule, leeway);
    }

    CX_Line otherLine = otherObject as CX_Line;
    if (otherLine != null)
    {
      return thisObject.Intersects(otherLine, leeway);
    }

    CX_Box otherBox = otherObject as CX_Box;
    if (otherBox != null)
    {
      return thisObject.Intersects(otherBox, leeway);
    }

    CX_CompoundIntersectObject otherCompound = otherObject as CX_CompoundIntersectObject;
    if (otherCompound != null)
    {
      return thisObject.Intersects(otherCompound, leeway);
    }

    return false;
  }

  /// <summary>
  /// 0 returns Start, 1 returns End and 0.5 the midpoint; values outside 0..1 extend past the ends.
  /// It reads the stored DirMag, so the line's coordinates should already be current.
  /// </summary>
  public static Vector3 CalculatePoint_Normalized(this CX_Line line, float normalizedDistance)
  {
    return line.Start + (line.DirMag * normalizedDistance);
  }
}

/// <summary>
/// Holds an intersect line together with a location; nothing here fills them in.
/// </summary>
[Serializable]
public class CX_PolyIntersectInfo
{
  public CX_Intersect_Line PolyLine;
  public Vector3 Location = Vector3.zero;
}
