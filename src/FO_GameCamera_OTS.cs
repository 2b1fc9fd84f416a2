using UnityEngine;

/// <summary>
/// Over the Shoulder third-person camera.
/// </summary>
public class FO_GameCamera_OTS : FO_LevelObject
{
    // Structure

    #region Fields ------------------------------------------------------------
    #region Private Fields
    [SerializeField] FO_Ship _target;
    /// <summary>
    /// Set once in Start from the camera's starting distance to its parent; every frame the new
    /// offset is renormalised to this length so the lerp only swings direction, never distance.
    /// </summary>
    float _baseRadius;
    [SerializeField] LayerMask _collisionLayers;
    [SerializeField] Vector3 _baseFocalPoint = Vector3.zero;
    [SerializeField] Vector3 _baseTargetOffset = Vector3.zero;
    [SerializeField] float _dampening = 0.15f;
    Quaternion _previousRotation = Quaternion.identity;
    Vector3 _previousLocalPosition = Vector3.zero;
    #endregion
    #region Properties
    public FO_Ship Target
    {
        get { return _target; }
        set { _target = value; }
    }
    #endregion
    #endregion

    #region Methods -----------------------------------------------------------
    #region Unity Callback Implementation
    private void Start()
    {
        _baseRadius = transform.localPosition.magnitude;
        // Offset is measured from the part manager, not the ship root, but is applied later
        // through the ship transform as a local offset.
        _baseTargetOffset = transform.position - _target.PartManager.transform.position;
        _previousLocalPosition = _baseTargetOffset;
        // Seeding with the ship's current rotation makes the first frame's delta rotation
        // identity, so the camera doesn't jump on start.
        _previousRotation = Target.transform.rotation;
    }

    private void LateUpdate()
    {
        // Without a target there is nothing to follow, so we'll just return.
        if(Target == null)
        {
            return;
        }

        UpdateOrientation();
    }
    #endregion
    #region Methods
    private void UpdateOrientation()
    {
        // We copy the ship's rotation to our transform, then lerp towards our target position.
        // First, we've to account for the ship's rotation, so that only the rotation that's not already been used is copied.
        Quaternion targetRotation = Target.transform.rotation;
        // Rotation the ship made since last frame, in ship space. Applying it to the stored offset
        // cancels that turn, so the camera lags behind and then catches up through the lerp.
        Quaternion deltaRotationTemp = Quaternion.Inverse(targetRotation) * _previousRotation;
        _previousLocalPosition = deltaRotationTemp * _previousLocalPosition;
        _previousRotation = targetRotation;
        // Lerp towards target
        float lerpValue = Mathf.Clamp01(_dampening * Time.deltaTime);
        Vector3 lerpTarget = _baseTargetOffset;
        Vector3 shipAngularVelocity = _target.transform.InverseTransformVector(_target.ShipRigidBody.angularVelocity);
        // Only negative pitch rate in ship space tilts the target offset; positive pitch leaves
        // the base offset in place.
        if(shipAngularVelocity.x < 0)
        {
            // The multiplier may need adjusting if the max angular velocities in the flight script change.
            lerpTarget = Quaternion.AngleAxis(shipAngularVelocity.x * 15f, Vector3.right) * _baseTargetOffset;
        }
        Vector3 newLocalPosition = Vector3.Lerp(_previousLocalPosition, lerpTarget, lerpValue);
        // Lerping between two vectors of equal length shortens the result, so it is scaled back
        // out to the base radius.
        newLocalPosition = newLocalPosition.normalized * _baseRadius;
        _previousLocalPosition = newLocalPosition;
        // Finally, we set our transform's local position to what we calculated it should be, then point the camera at the ship.
        transform.position = _target.transform.TransformPoint(newLocalPosition);
        // Passing the ship's up keeps the camera rolled with the ship instead of levelling to
        // world up.
        transform.LookAt(_target.transform.TransformPoint(_baseFocalPoint), _target.transform.up);
    }

    /// <summary>
    /// Same follow logic as UpdateOrientation, but it stores state in transform.localPosition, so
    /// it relies on the camera being parented to the ship.
    /// </summary>
    private void UpdateOrientation_Local()
    {
        // We copy the ship's rotation to our transform, then lerp towards our target position.
        // First, we've to account for the ship's rotation, so that only the rotation that's not already been used is copied.
        Quaternion targetRotation = Target.transform.rotation;
        Quaternion deltaRotationTemp = Quaternion.Inverse(targetRotation) * _previousRotation;
        transform.localPosition = deltaRotationTemp * transform.localPosition;
        _previousRotation = targetRotation;
        // Lerp towards target
        transform.localPosition = Vector3.Lerp(transform.localPosition, _baseTargetOffset, Mathf.Clamp01(_dampening * Time.deltaTime));
        transform.localPosition = transform.localPosition.normalized * _baseRadius;
        // Finally, we set our transform's local position to what we calculated it should be, then point the camera at the ship.
        transform.LookAt(_target.transform.TransformPoint(_baseFocalPoint), _target.transform.up);
    }

    Vector3 FindBaseFocalPoint()
    {
        // The plane is horizontal in world space through the part manager; the added term is zero
        // and has no effect.
        Plane plane = new Plane(Vector3.up, _target.PartManager.transform.position 
                                            + _target.transform.up * 0.0f);
        Ray ray = new Ray(transform.position, transform.forward);
        float distance;
        // If the ray misses or runs parallel, Raycast returns false and the distance is ignored
        // here, so the point may not lie on the plane.
        plane.Raycast(ray, out distance);
        return ray.GetPoint(distance);
    }

    /// <summary>
    /// Allows for the update of things like world positions after floating the origin.
    /// </summary>
    /// <param name="floatOriginData"> Data pertaining to where/how to float the origin. </param>
    protected override void OnFloatOrigin(FO_Event_FloatOrigin floatOriginData)
    {
        // Only the base shift runs. UpdateOrientation rebuilds the world position from the ship
        // each frame, so the stored offsets need no change.
        base.OnFloatOrigin(floatOriginData);
    }
    #endregion
    #endregion
}
