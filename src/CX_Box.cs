/*
 * Represents an oriented box as eight world-space corners, six face planes and per-axis corner
 * projections, and answers intersection and closest-point queries against it. CalculatePoints
 * rebuilds Corners, Planes and ProjectionData together. It builds them either from the attached
 * transform applied to a local center and Extents, or once from explicit half-axis vectors, which
 * fixes the box in place. Each leeway overload of Intersects refreshes both shapes, then hands the
 * pair to static CX_IntersectObject routines or to the compound object. FindClosestPoint uses the
 * corner index tables to decide whether a point projects onto a face, an edge or a corner.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

public class CX_Box : CX_IntersectObject
{
  /// <summary>
  /// Pairs a corner with its index in Corners and its distance from a query point, so
  /// FindClosestPoint can sort corners and still look them up in the face and edge tables.
  /// </summary>
  public class PointDistance
  {
    public Vector3 Point = Vector3.zero;
    public int Index;
    public float Distance;
  }
  
  /// <summary>
  /// Corner index i encodes the signs used in CalculatePoints: bit 4 set means +right, bit 2 means
  /// +up and bit 1 means +forward, so index 6 is center + right + up - forward. Each set holds the
  /// four corners that share one bit value. For example, {0,1,3,2} all have the right bit clear and
  /// form the -right face.
  /// </summary>
  static readonly List<HashSet<int>> FaceIndices = new List<HashSet<int>>()
  {
      new HashSet<int>(){0, 1, 3, 2},
      new HashSet<int>(){4, 5, 7, 6},
      new HashSet<int>(){0, 1, 5, 4},
      new HashSet<int>(){3, 2, 6, 7},
      new HashSet<int>(){0, 2, 6, 4},
      new HashSet<int>(){5, 1, 3, 7}
  };
  /// <summary>
  /// Each pair differs in exactly one bit of the corner index, giving the twelve edges. For
  /// example, {1,5} differs only in the right bit and runs along the right axis.
  /// </summary>
  static List<HashSet<int>> EdgeIndices = new List<HashSet<int>>()
  {
      new HashSet<int>(){0, 1},
      new HashSet<int>(){1, 3},
      new HashSet<int>(){2, 3},
      new HashSet<int>(){0, 2},
      new HashSet<int>(){4, 5},
      new HashSet<int>(){5, 7},
      new HashSet<int>(){6, 7},
      new HashSet<int>(){4, 6},
      new HashSet<int>(){1, 5},
      new HashSet<int>(){0, 4},
      new HashSet<int>(){2, 6},
      new HashSet<int>(){3, 7},
  };

  /// <summary>
  /// Box center in the transform's local space; CalculatePoints() reads it only while
  /// _canUseTransform is true, and DrawLocal and TransformPoint also read it.
  /// </summary>
  private Vector3 _localCenter = Vector3.zero;

  /// <summary>
  /// Half sizes along right, up and forward; the corners lie at the center plus or minus each
  /// scaled axis.
  /// </summary>
  public Vector3 Extents = Vector3.zero;
  public List<Vector3> Corners = new List<Vector3>();
  /// <summary>
  /// Keyed by the normalized world forward, right and up axes, so a lookup needs the exact same
  /// vector.
  /// </summary>
  public Dictionary<Vector3, AxisProjection> ProjectionData = new Dictionary<Vector3, AxisProjection>();
  public List<PlaneData> Planes = new List<PlaneData>();

  /// <summary>
  /// False for boxes built from explicit axis vectors; CalculatePoints() then returns at once, and
  /// the corners stay where that constructor put them.
  /// </summary>
  private bool _canUseTransform = true;

  /// <summary>
  /// Used only by Clone, which fills the fields itself; the lists start empty.
  /// </summary>
  private CX_Box() { }
  public CX_Box(Vector3 position, Vector3 size)
  {
    _localCenter = position;
    // size is a full size, so (2,4,6) gives Extents (1,2,3).
    Extents = size * 0.5f;

    CalculatePoints();
  }

  /// <summary>
  /// right, up and forward are half-axis vectors reaching from the center to the face centers, not
  /// unit directions.
  /// </summary>
  public CX_Box(Vector3 center, Vector3 right, Vector3 up, Vector3 forward)
  {
    _canUseTransform = false;

    // Each extent is the largest absolute component on that world axis over the three vectors. For
    // example, right (2,1,0), up (0,3,0) and forward (0,0,1) give Extents (2,3,1); the corners of
    // this box come from the vectors, not from Extents.
    Extents.x = Mathf.Max(new float[] { Mathf.Abs(right.x), Mathf.Abs(up.x), Mathf.Abs(forward.x) });
    Extents.y = Mathf.Max(new float[] { Mathf.Abs(right.y), Mathf.Abs(up.y), Mathf.Abs(forward.y) });
    Extents.z = Mathf.Max(new float[] { Mathf.Abs(right.z), Mathf.Abs(up.z), Mathf.Abs(forward.z) });

    CalculatePoints(center, right, up, forward);
  }

  public override void UpdateCoordinates()
  {
    // Rebuilds the geometry only when the base reports it is stale, then lets the base finish its
    // own update.
    if (!NeedsUpdate())
      return;

    CalculatePoints();

    base.UpdateCoordinates();
  }

  private void CalculatePoints()
  {
    if (_canUseTransform == false)
      return;

    Vector3 center = _localCenter;
    Vector3 forward = Vector3.forward;
    Vector3 right = Vector3.right;
    Vector3 up = Vector3.up;

    // Without a transform, the local center and unit axes serve as world values. TransformVector
    // applies rotation and scale, so a scaled transform lengthens the axes before Extents
    // multiplies them.
    if (_activeTransform != null)
    {
      forward = _activeTransform.TransformVector(forward);
      right = _activeTransform.TransformVector(right);
      up = _activeTransform.TransformVector(up);
      center = _activeTransform.TransformPoint(center);
    }

    // Turns each axis into a half-axis vector; Extents.x of 1.5 with an unscaled transform makes
    // right 1.5 units long.
    right *= Extents.x;
    up *= Extents.y;
    forward *= Extents.z;

    CalculatePoints(center, right, up, forward);
  }

  /// <summary>
  /// Builds all derived data from the center and the three half-axis vectors. Each collection is
  /// replaced rather than cleared, so a list obtained earlier keeps its old content.
  /// </summary>
  private void CalculatePoints(Vector3 center, Vector3 right, Vector3 up, Vector3 forward)
  {
    Corners = new List<Vector3>();
    // The corner order follows the bit layout described at FaceIndices; Draw, DrawLocal and both
    // index tables depend on it.
    Corners.Add(center - right - up - forward);
    Corners.Add(center - right - up + forward);
    Corners.Add(center - right + up - forward);
    Corners.Add(center - right + up + forward);
    Corners.Add(center + right - up - forward);
    Corners.Add(center + right - up + forward);
    Corners.Add(center + right + up - forward);
    Corners.Add(center + right + up + forward);

    Planes = new List<PlaneData>();
    // Each plane gets the unnormalized half-axis as its normal and the face center as its point;
    // for example, center + forward lies on the +forward face.
    Planes.Add(new PlaneData(forward, center + forward));
    Planes.Add(new PlaneData(-forward, center - forward));
    Planes.Add(new PlaneData(right, center + right));
    Planes.Add(new PlaneData(-right, center - right));
    Planes.Add(new PlaneData(up, center + up));
    Planes.Add(new PlaneData(-up, center - up));

    // Normalizing happens after the planes are built, so the plane normals keep their length while
    // the projection keys are unit vectors.
    forward.Normalize();
    right.Normalize();
    up.Normalize();

    // Dictionary.Add throws on a duplicate key, so the three axes must normalize to distinct
    // vectors. Two zero extents would both collapse to Vector3.zero.
    ProjectionData = new Dictionary<Vector3, AxisProjection>();
    ProjectionData.Add(forward, new AxisProjection(forward, Corners));
    ProjectionData.Add(right, new AxisProjection(right, Corners));
    ProjectionData.Add(up, new AxisProjection(up, Corners));
  }

  public override bool Intersects(CX_Capsule capsule)
  {
    UpdateCoordinates();
    return Intersects(capsule, 0f);
  }

  public override bool Intersects(CX_CompoundIntersectObject compound)
  {
    UpdateCoordinates();
    return Intersects(compound, 0f);
  }

  public override bool Intersects(CX_Line line)
  {
    UpdateCoordinates();
    return Intersects(line, 0f);
  }

  public override bool Intersects(CX_Sphere sphere)
  {
    UpdateCoordinates();
    return Intersects(sphere, 0f);
  }
  
  /// <summary>
  /// This overload leaves the coordinate refresh to the leeway overload it calls.
  /// </summary>
  public override bool Intersects(CX_Box box)
  {
    return Intersects(box, 0f);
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

    // The argument box is passed first and this box second.
    return CX_IntersectObject.Intersects(box, this, leeway);
  }

  public override bool Intersects(CX_CompoundIntersectObject otherIntersectObject, float leeway)
  {
    UpdateCoordinates();
    otherIntersectObject.UpdateCoordinates();

    // Compound tests are delegated to the compound object, which receives this box.
    return otherIntersectObject.Intersects(this, leeway);
  }

  /// <summary>
  /// Returns a closest point chosen from the nearest corners. If the three nearest share a face,
  /// the point is clamped onto the triangle they span. Otherwise, if the two nearest share an edge,
  /// the point is projected onto the line through them. Failing both, the nearest corner is
  /// returned. Needs at least three corners, and a constructed box has eight.
  /// </summary>
  internal Vector3 FindClosestPoint(Vector3 point)
  {
    List<PointDistance> pointDistances = new List<PointDistance>();

    for (int i = 0; i < Corners.Count; i++)
    {
      pointDistances.Add(new PointDistance
      {
        Point = Corners[i],
        Distance = (point - Corners[i]).magnitude,
        Index = i
      });
    }

    // Sorts ascending by distance, so entries 0, 1 and 2 are the three nearest corners.
    pointDistances.Sort((PointDistance p1, PointDistance p2) =>
    {
      return p1.Distance.CompareTo(p2.Distance);
    });

    //try to find a point on the face 
    if (IsOnFace(pointDistances[0].Index, pointDistances[1].Index, pointDistances[2].Index))
    {
      // The debug lines last 0.1 seconds and ignore depth.
      Debug.DrawLine(Corners[pointDistances[0].Index], Corners[pointDistances[1].Index], Color.red, .1f, false);
      Debug.DrawLine(Corners[pointDistances[0].Index], Corners[pointDistances[2].Index], Color.red, .1f, false);
      Debug.DrawLine(Corners[pointDistances[1].Index], Corners[pointDistances[2].Index], Color.red, .1f, false);
      
      Vector3 pointOnFace = FindClosestPointOnFace(Corners[pointDistances[0].Index], Corners[pointDistances[1].Index], Corners[pointDistances[2].Index], point);
      Debug.DrawLine(pointOnFace, point, Color.yellow, .1f, false);
      return pointOnFace;
    }
    else if (IsOnEdge(pointDistances[0].Index, pointDistances[1].Index))
    {
      Vector3 edgeA = Corners[pointDistances[0].Index];
      Vector3 edgeB = Corners[pointDistances[1].Index];

      Vector3 lineDir = (edgeB - edgeA).normalized;
      Vector3 lineVec = point - edgeA;

      // Projection length of the point along the edge direction, measured from edgeA. It is not
      // limited to the edge length: a point 3 units along a 2-unit edge maps 3 units from edgeA.
      float closestPointDist = Vector3.Dot(lineDir, lineVec);
      return edgeA + lineDir * closestPointDist;
    }
    else
    {
      return pointDistances[0].Point;
    }
  }

  /// <summary>
  /// Finds the point of triangle p1,p2,p3 nearest to poi as p1 + s*v1 + t*v2 by minimizing the
  /// squared distance over s and t. The unconstrained minimum is computed first. The region checks
  /// then decide whether it lies inside (s &gt;= 0, t &gt;= 0, s + t &lt;= 1) or must be clamped to
  /// an edge or a vertex.
  /// </summary>
  private Vector3 FindClosestPointOnFace(Vector3 p1, Vector3 p2, Vector3 p3, Vector3 poi)
  {
    Vector3 v1 = p2 - p1;
    Vector3 v2 = p3 - p1;
    Vector3 v3 = p1 - poi;

    float a = Vector3.Dot(v1, v1);
    float b = Vector3.Dot(v1, v2);
    float c = Vector3.Dot(v2, v2);
    float d = Vector3.Dot(v1, v3);
    float e = Vector3.Dot(v2, v3);

    // det is zero only when v1 and v2 are parallel. s and t are still scaled by det here, so s + t
    // <= det tests s + t <= 1.
    float det = a * c - b * b;
    float s = b * e - c * d;
    float t = b * d - a * e;

    if (s + t <= det)
    {
      if (s < 0f)
      {
        // When both parameters are negative, the nearest point is p1 or lies on one of the two
        // edges leaving p1, chosen by the signs of d and e.
        if (t < 0f)
        {
          // region 4
          if (d < 0f)
          {
            t = 0f;
            if (-d >= a) s = 1f;
            else s = -d / a;
          }
          else
          {
            s = 0f;
            if (e >= 0f) t = 0f;
            else if (-e >= c) t = 1f;
            else t = -e / c;
          }
        }
        else
        {
          // region 3
          s = 0f;
          if (e >= 0f) t = 0f;
          else if (-e >= c) t = 1f;
          else t = -e / c;
        }
      }
      else if (t < 0f)
      {
        // region 5
        t = 0f;
        // Clamps to edge p1-p2 with s = -d/a limited to 0..1; for example, a = 4 and d = -2 give s
        // = 0.5.
        if (d >= 0f) s = 0f;
        else if (-d >= a) s = 1f;
        else s = -d / a;
      }
      else
      {
        // region 0
        float dd = 1f / det;
        // Inside the triangle, dividing out det gives the true parameters.
        s = s * dd;
        t = t * dd;
      }
    }
    else
    {
      // Region 2 lies beyond vertex p3. tmp0 and tmp1 compare the slopes along the two edges
      // meeting there: tmp1 > tmp0 picks edge p2-p3, otherwise edge p1-p3 is used.
      if (s < 0f)
      {
        // region 2
        float tmp0 = b + d;
        float tmp1 = c + e;
        if (tmp1 > tmp0)
        {
          float numer = tmp1 - tmp0;
          // denom equals the squared length of v1 - v2, the edge p2-p3.
          float denom = a - 2f * b + c;
          if (numer >= denom)
          {
            s = 1f;
            t = 0f;
          }
          else
          {
            s = numer / denom;
            t = 1f - s;
          }
        }
        else
        {
          s = 0f;
          if (tmp1 <= 0f) t = 1f;
          else if (e >= 0f) t = 0f;
          else t = -e / c;
        }
      }
      else if (t < 0f)
      {
        // region 6
        float tmp0 = b + e;
        // Mirrors region 2 with s and t swapped, beyond vertex p2.
        float tmp1 = a + d;
        if (tmp1 > tmp0)
        {
          float numer = tmp1 - tmp0;
          float denom = a - 2f * b + c;
          if (numer >= denom)
          {
            t = 1f;
            s = 0f;
          }
          else
          {
            t = numer / denom;
            s = 1f - t;
          }
        }
        else
        {
          t = 0f;
          if (tmp1 <= 0f) s = 1f;
          else if (d >= 0f) s = 0f;
          else s = -d / a;
        }
      }
      else
      {
        // region 1
        float numer = c + e - b - d;
        if (numer <= 0f)
        {
          s = 0f;
          t = 1f;
        }
        else
        {
          float denom = a - 2f * b + c;
          if (numer >= denom)
          {
            s = 1f;
            t = 0f;
          }
          else
          {
            s = numer / denom;
            t = 1 - s;
          }
        }
      }
    }

    // Builds the point from the clamped parameters; for example, s = 0.5 and t = 0 give the
    // midpoint of p1-p2.
    return p1 + s * v1 + t * v2;
  }

  /// <summary>
  /// True when all three indices belong to one face set.
  /// </summary>
  private bool IsOnFace(int index1, int index2, int index3)
  {
    foreach (HashSet<int> item in FaceIndices)
    {
      if (item.Contains(index1) && item.Contains(index2) && item.Contains(index3))
        return true;
    }

    return false;
  }
  
  private bool IsOnEdge(int index1, int index2)
  {
    foreach (HashSet<int> item in EdgeIndices)
    {
      if (item.Contains(index1) && item.Contains(index2))
        return true;
    }

    return false;
  }
  
  /// <summary>
  /// Draws the twelve edges from the current world corners: the first four vary the right bit, the
  /// next four the up bit and the last four the forward bit.
  /// </summary>
  public override void Draw(Color color, float time, bool depthTest)
  {
    Debug.DrawLine(Corners[0], Corners[4], color, time, depthTest);
    Debug.DrawLine(Corners[1], Corners[5], color, time, depthTest);
    Debug.DrawLine(Corners[2], Corners[6], color, time, depthTest);
    Debug.DrawLine(Corners[3], Corners[7], color, time, depthTest);

    Debug.DrawLine(Corners[0], Corners[2], color, time, depthTest);
    Debug.DrawLine(Corners[1], Corners[3], color, time, depthTest);
    Debug.DrawLine(Corners[4], Corners[6], color, time, depthTest);
    Debug.DrawLine(Corners[5], Corners[7], color, time, depthTest);

    Debug.DrawLine(Corners[0], Corners[1], color, time, depthTest);
    Debug.DrawLine(Corners[2], Corners[3], color, time, depthTest);
    Debug.DrawLine(Corners[4], Corners[5], color, time, depthTest);
    Debug.DrawLine(Corners[6], Corners[7], color, time, depthTest);
  }

  /// <summary>
  /// Draws the box from _localCenter and Extents with unit axes, ignoring any transform, so local
  /// coordinates appear as world positions.
  /// </summary>
  public void DrawLocal(Color color, float time, bool depthTest)
  {
   
    Vector3 localCenter = _localCenter;
    Vector3 forward = Vector3.forward * Extents.z;
    Vector3 right = Vector3.right * Extents.x;
    Vector3 up = Vector3.up * Extents.y;

    List<Vector3> corners = new List<Vector3>();
    corners.Add(localCenter - right - up - forward);
    corners.Add(localCenter - right - up + forward);
    corners.Add(localCenter - right + up - forward);
    corners.Add(localCenter - right + up + forward);
    corners.Add(localCenter + right - up - forward);
    corners.Add(localCenter + right - up + forward);
    corners.Add(localCenter + right + up - forward);
    corners.Add(localCenter + right + up + forward);

    Debug.DrawLine(corners[0], corners[4], color, time, depthTest);
    Debug.DrawLine(corners[1], corners[5], color, time, depthTest);
    Debug.DrawLine(corners[2], corners[6], color, time, depthTest);
    Debug.DrawLine(corners[3], corners[7], color, time, depthTest);

    Debug.DrawLine(corners[0], corners[2], color, time, depthTest);
    Debug.DrawLine(corners[1], corners[3], color, time, depthTest);
    Debug.DrawLine(corners[4], corners[6], color, time, depthTest);
    Debug.DrawLine(corners[5], corners[7], color, time, depthTest);

    Debug.DrawLine(corners[0], corners[1], color, time, depthTest);
    Debug.DrawLine(corners[2], corners[3], color, time, depthTest);
    Debug.DrawLine(corners[4], corners[5], color, time, depthTest);
    Debug.DrawLine(corners[6], corners[7], color, time, depthTest);

  }

  /// <summary>
  /// Maps a world point to coordinates relative to the box center in the transform's local space.
  /// With no transform, the point is only offset: (3,0,0) with center (1,0,0) gives (2,0,0).
  /// </summary>
  public Vector3 TransformPoint(Vector3 point)
  {
    if (_activeTransform != null)
    {
      return _activeTransform.InverseTransformPoint(point) - _localCenter;
    }

    return point - _localCenter;
  }

  /// <summary>
  /// Copies the corners by value and clones the projections and planes one by one. Copying
  /// _canUseTransform keeps a vector-built box fixed in the clone.
  /// </summary>
  public override CX_IntersectObject Clone()
  {
    CX_Box box = new CX_Box();

    box._localCenter = _localCenter;

    box.Extents = Extents;
    box.Corners.AddRange(Corners);

    foreach (KeyValuePair<Vector3, AxisProjection> item in ProjectionData)
    {
      box.ProjectionData.Add(item.Key, item.Value.Clone());
    }

    foreach (PlaneData item in Planes)
    {
      box.Planes.Add(item.Clone());
    }

    box._canUseTransform = _canUseTransform;

    return box;
  }
}
