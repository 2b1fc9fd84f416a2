using UnityEngine;

/// <summary>
/// Capsule around the segment Start-End: every point within Radius of the segment.
/// </summary>
public class FO_Capsule : FO_Shape
{
    #region Fields ------------------------------------------------------------
    private Vector3 _start;
    private Vector3 _end;
    private float _radius;
    #endregion

    public FO_Capsule(Vector3 start, Vector3 end, float radius)
    {
        _start = start;
        _end = end;
        _radius = radius;
    }

    public Vector3 Start { get { return _start; } }
    public Vector3 End { get { return _end; } }
    public float Radius { get { return _radius; } }

    public override bool Contains(Vector3 point)
    {
        Vector3 segment = _end - _start;
        float lengthSqr = segment.sqrMagnitude;
        // A zero length capsule is a sphere around Start.
        float t = lengthSqr > 0 ? Mathf.Clamp01(Vector3.Dot(point - _start, segment) / lengthSqr) : 0;
        Vector3 closest = _start + segment * t;
        return (point - closest).sqrMagnitude <= _radius * _radius;
    }
}
