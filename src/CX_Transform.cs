using UnityEngine;

/// <summary>
/// Snapshot of a transform's world position, rotation and scale, used to tell whether a shape
/// that follows the transform has to be recomputed.
/// </summary>
public class CX_Transform
{
    #region Fields ------------------------------------------------------------
    private bool _hasSnapshot;
    private Vector3 _position = Vector3.zero;
    private Quaternion _rotation = Quaternion.identity;
    private Vector3 _scale = Vector3.one;
    #endregion

    #region Methods -----------------------------------------------------------
    public CX_Transform()
    {
    }

    /// <summary>
    /// True on the first call and whenever position, rotation or scale changed since the last
    /// call; the new values are kept as the snapshot.
    /// </summary>
    public bool IsDifferent(Transform transform)
    {
        Vector3 position = transform.position;
        Quaternion rotation = transform.rotation;
        Vector3 scale = transform.lossyScale;

        bool different = !_hasSnapshot
            || !position.Equals(_position)
            || !rotation.Equals(_rotation)
            || !scale.Equals(_scale);

        _hasSnapshot = true;
        _position = position;
        _rotation = rotation;
        _scale = scale;
        return different;
    }
    #endregion
}
