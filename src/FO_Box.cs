using UnityEngine;

/// <summary>
/// Axis aligned box given by its centre and full size.
/// </summary>
public class FO_Box : FO_Shape
{
    #region Fields ------------------------------------------------------------
    private Bounds _bounds;
    #endregion

    public FO_Box(Vector3 center, Vector3 size)
    {
        _bounds = new Bounds(center, size);
    }

    public Bounds Bounds { get { return _bounds; } }

    public override bool Contains(Vector3 point)
    {
        return _bounds.Contains(point);
    }
}
