using UnityEngine;

/// <summary>
/// A straight beam along this transform's forward axis. Length stretches the beam visual along its
/// local z (the visual's mesh runs from z 0 to 1); IsActive shows or hides it.
/// </summary>
public class CX_VisualEffect_Beam : MonoBehaviour
{
    #region Fields ------------------------------------------------------------
    #region SerializeField
    /// <summary> The stretched visual; this transform itself when left empty. </summary>
    [SerializeField] private Transform _beamVisual;
    [SerializeField] private bool _isActive;
    [SerializeField] private float _length;
    #endregion

    private Vector3 _baseScale = Vector3.one;
    #endregion

    #region Properties
    public bool IsActive
    {
        get { return _isActive; }
        set
        {
            _isActive = value;
            ApplyVisibility();
        }
    }

    public float Length
    {
        get { return _length; }
        set
        {
            _length = Mathf.Max(0f, value);
            ApplyLength();
        }
    }

    private Transform Visual
    {
        get { return _beamVisual != null ? _beamVisual : transform; }
    }
    #endregion

    #region Unity Callbacks
    private void Awake()
    {
        _baseScale = Visual.localScale;
        ApplyVisibility();
        ApplyLength();
    }
    #endregion

    #region Methods
    private void ApplyVisibility()
    {
        foreach (Renderer rend in GetComponentsInChildren<Renderer>(true))
        {
            rend.enabled = _isActive;
        }
    }

    private void ApplyLength()
    {
        // A zero scale would make the transform singular, so a hidden beam keeps a tiny length.
        Vector3 scale = _baseScale;
        scale.z = Mathf.Max(_length, 0.0001f);
        Visual.localScale = scale;
    }
    #endregion
}
