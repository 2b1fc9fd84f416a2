/*
 * Holds the camera at a fixed direction from its target, with the scroll wheel changing its
 * distance.
 */
using UnityEngine;

public class FO_GameCamera : MonoBehaviour
{

    [SerializeField]
    private GameObject _target;

    [SerializeField]
    private float _distance;

    [SerializeField]
    [MinMaxSlider(5, 500)]
    private Vector2 _zoomDistance = Vector2.one * 20;

    [SerializeField]
    private float _zoomSpeed = 10f;

    private Vector3 _baseDirection = Vector3.zero;

    public GameObject Target { get { return _target; } set { _target = value; } }

    private void Awake()
    {
        // The direction is fixed once here, so assigning a new Target later keeps this original
        // direction.
        _baseDirection = (transform.position - _target.transform.position).normalized;
    }

    private void Update()
    {
        if(Mathf.Abs(FO_Input.Instance.ScrollValueThisFrame) > 0)
        {
            // Example: distance 20, scroll 0.1 and speed 10 give 19, which is then clamped to the
            // zoom range.
            _distance = Mathf.Clamp(_distance - FO_Input.Instance.ScrollValueThisFrame * _zoomSpeed, _zoomDistance.x, _zoomDistance.y);
        }
        transform.position = _target.transform.position + _baseDirection * _distance;
    }
}
