/*
 * Draggable slider handle for the builder. FO_SliderInfo describes the track (start, unit
 * direction, value range) and a callback. AssignSliderInfo places the tool along that track and
 * sets the handle from the starting value. After HandleMouseDown hits one of the tool's colliders,
 * Update projects the mouse onto a camera-facing plane through the track start. It maps that point
 * to a 0 to 1 fraction, moves the handle and passes the fraction to the callback. NeedsUpdate
 * becomes true once the handle is more than 0.05 units from where it was when the flag was last
 * cleared.
 */
using System.Collections.Generic;
using UnityEngine;
using System;

public class FO_SliderInfo
{
    public Vector3 Position = Vector3.zero;
    public Vector3 Direction = Vector3.zero;
    public float Min;
    public float Max;
    public float Value;
    /// <summary>
    /// Receives the 0 to 1 fraction along the track, not a value in the Min to Max range.
    /// </summary>
    public Action<float> Update;
}
public class FO_Tool_Slider : MonoBehaviour
{
    [SerializeField]
    private CapsuleCollider _collider;

    [SerializeField]
    private GameObject _handle;

    private FO_SliderInfo _sliderInfo;
    private bool _isMoving;
    private Plane _movementPlane;
    private float _length;

    private bool _needsUpdate;
    public bool IsMoving
    {
        get
        {
            return _isMoving;
        }
    }
    public bool NeedsUpdate
    {
        get
        {
            return _needsUpdate;
        }
        set
        {
            _needsUpdate = value;
            // Clearing the flag records the handle's current position as the baseline for the next
            // change.
            if(!_needsUpdate)
            {
                _lastUpdatedLocation = _handle.transform.position;
            }
        }
    }

    private List<Collider> _allColliders = new List<Collider>();
    private Vector3 _lastUpdatedLocation = Vector3.zero;

    private void Awake()
    {
        // Colliders are gathered once at Awake; children added later cannot start a drag.
        _allColliders.AddRange(GetComponentsInChildren<Collider>());
    }

    //Mouse Input
    #region TEMP
    public void HandleMouseDown()
    {
        Ray ray = Camera.main.ScreenPointToRay(Input.mousePosition);

        RaycastHit closestHit;
        closestHit = new RaycastHit();
        closestHit.distance = float.MaxValue;

        Collider closestCollider = null;

        // Hitting any child collider within 1000 units starts the move.
        foreach(Collider col in _allColliders)
        {
            RaycastHit rayHit;
            if (col.Raycast(ray, out rayHit, 1000f))
            {
                if(rayHit.distance < closestHit.distance)
                {
                    closestHit = rayHit;
                    closestCollider = col;
                }
            }
        }
        if(closestCollider != null)
        {
            _isMoving = true;
        }
    }
    public void HandleMouseUp()
    {
        _isMoving = false;
    }


    private void Update()
    {
        if(_isMoving)
        {
            Ray ray = Camera.main.ScreenPointToRay(Input.mousePosition);

            _movementPlane = new Plane(-Camera.main.transform.forward, _sliderInfo.Position);

            float rayDistance;
            if (_movementPlane.Raycast(ray, out rayDistance))
            {
                Vector3 positionOnPlane = ray.GetPoint(rayDistance);
                // Projects the offset from the track start onto the direction and divides by track
                // length. Example: length 4 and projection 3 give 0.75, and points behind the
                // start clamp to 0.
                float alpha = Mathf.Clamp01(Vector3.Dot(_sliderInfo.Direction, (positionOnPlane - _sliderInfo.Position)) / _length);
                
                UpdateHandlePosition(alpha);                
            }
        }
    }
    #endregion

    private void UpdateHandlePosition(float handleAlpha)
    {
        _handle.transform.position = _sliderInfo.Position + (_sliderInfo.Direction * handleAlpha * _length);
        _sliderInfo.Update(handleAlpha);
        if((_lastUpdatedLocation - _handle.transform.position).magnitude > 0.05f)
        {
            _needsUpdate = true;
        }
    }


    internal void AssignSliderInfo(FO_SliderInfo sliderInfo)
    {
        _sliderInfo = sliderInfo;
        // The tool is shifted along the track by the collider's bounds extent on z and turned to
        // face along the direction.
        transform.position = sliderInfo.Position + sliderInfo.Direction * _collider.bounds.extents.z;
        transform.LookAt(transform.position + sliderInfo.Direction);
        // Track length is the capsule's height in world units, using its world y scale.
        _length = _collider.height * _collider.transform.lossyScale.y;
        // Converts the value to a fraction, e.g. value 2.5 in the range 0 to 10 gives 0.25; Max
        // must differ from Min. This also fires the callback once.
        UpdateHandlePosition((sliderInfo.Value - _sliderInfo.Min) / (sliderInfo.Max - sliderInfo.Min));
        // Resetting the baseline and clearing the flag keeps this initial placement from counting
        // as a change.
        _lastUpdatedLocation = _handle.transform.position;
        _needsUpdate = false;

    }
}
