using UnityEngine;

/// <summary>
/// Sphere given by its centre and radius; points on the surface count as inside.
/// </summary>
public class FO_Sphere : FO_Shape
{
    #region Fields ------------------------------------------------------------
    private Vector3 _center;
    private float _radius;
    #endregion

    public FO_Sphere(Vector3 center, float radius)
    {
        _center = center;
        _radius = radius;
    }

    public float Radius { get { return _radius; } }

    public override bool Contains(Vector3 point)
    {
        return (point - _center).sqrMagnitude <= _radius * _radius;
    }
}
