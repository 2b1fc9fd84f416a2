using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// A curved beam along a cubic Bezier from start to end. The tangents are offsets from the ends:
/// the control points are start + startTangent and end + endTangent. The curve is sampled into
/// points, and each segment transform (if any) is stretched from one point to the next along its
/// local z.
/// </summary>
public class CX_VisualEffect_Beam_Bezier : MonoBehaviour
{
    #region Fields ------------------------------------------------------------
    #region SerializeField
    [SerializeField] private int _numPoints = 16;
    [SerializeField] private List<Transform> _segments = new List<Transform>();
    [SerializeField] private bool _isActive;
    #endregion

    private List<Vector3> _points = new List<Vector3>();
    #endregion

    #region Properties
    public bool IsActive
    {
        get { return _isActive; }
        set
        {
            _isActive = value;
            foreach (Renderer rend in GetComponentsInChildren<Renderer>(true))
            {
                rend.enabled = _isActive;
            }
        }
    }

    /// <summary> The sampled curve in world space, from start to end. </summary>
    public List<Vector3> Points
    {
        get { return _points; }
    }
    #endregion

    #region Unity Callbacks
    private void Awake()
    {
        IsActive = _isActive;
    }
    #endregion

    #region Methods
    public void UpdatePoints(Vector3 start, Vector3 end, Vector3 startTangent, Vector3 endTangent)
    {
        Vector3 p1 = start + startTangent;
        Vector3 p2 = end + endTangent;
        int count = Mathf.Max(2, _numPoints);

        _points.Clear();
        for (int i = 0; i < count; i++)
        {
            _points.Add(Bezier.GetPoint(start, p1, p2, end, i / (float)(count - 1)));
        }

        // The segments share the curve evenly; a segment past the curve's end is collapsed.
        for (int i = 0; i < _segments.Count; i++)
        {
            Transform segment = _segments[i];
            if (segment == null)
            {
                continue;
            }
            float a = i / (float)_segments.Count;
            float b = (i + 1) / (float)_segments.Count;
            Vector3 from = Bezier.GetPoint(start, p1, p2, end, a);
            Vector3 to = Bezier.GetPoint(start, p1, p2, end, b);
            segment.position = from;
            if ((to - from).sqrMagnitude > 0f)
            {
                segment.rotation = Quaternion.LookRotation(to - from);
            }
            Vector3 scale = segment.localScale;
            scale.z = Mathf.Max((to - from).magnitude, 0.0001f);
            segment.localScale = scale;
        }
    }
    #endregion
}
