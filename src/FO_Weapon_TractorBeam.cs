/*
 * A tractor beam that locks onto a rigidbody hit by its ray and pulls it toward a collection point
 * ahead of the weapon along a curved beam. The lock holds until cease-fire or until the target is
 * beyond 1.2 times the range. CanCollect and Collect let a held voxel manager be mined once it is
 * near enough.
 */
using UnityEngine;

public class FO_Weapon_TractorBeam : FO_Weapon_Beam
{

    [SerializeField]
    private CX_VisualEffect_Beam_Bezier _bezierBeam;

    [SerializeField]
    private float _bezierCurveSize = 4;

	[SerializeField]
	private float _maxForce = 100;

	[SerializeField]
	private float _maxSpeed = 50;

    [SerializeField]
    private float _collectionDistance = 10;

    [SerializeField]
    private float _collectionRate = 2;

    /// <summary>
    /// Separate from the base _isStarting flag, because this class tracks its own firing session
    /// and never calls the base PerformFire.
    /// </summary>
    private bool _isFiring;

    [SerializeField]
    private Rigidbody _targetRigidBody;
    private FO_MinableVoxelManager _targetVoxelManager;
    private FO_PG_ShipPart _targetShipPart;
    private FO_ShipComponent _targetComponent;
    
    private float _hitOffset;
    private float _hitDistance;
    private Vector3 _targetNormal = Vector3.zero;

    private float _desiredDistance = 50;

    public bool BringCloser = true;

    public FO_MinableVoxelManager TargetVoxelManager
    {
        get { return _targetVoxelManager; }
    }

    public FO_PG_ShipPart TargetPart
    {
        get { return _targetShipPart; }
    }

    public FO_ShipComponent TargetComponent
    {
        get { return _targetComponent; }
    }

    public float CollectionRate
    {
        get { return _collectionRate; }
    }

    #region Implemented Methods
    protected override void Start()
    {
        // Replaces the base Start, so the profile comes from the tractor beam list instead of the
        // laser beam list.
        _audioProfile = FO_AudioManager_SFX.Instance.Audio_TractorBeam_Profiles[_audioProfileIndex];
    }
    #endregion

    #region Overrides
    public override FO_ShipComponentType ComponentType
    {
        get { return FO_ShipComponentType.Tractor_Beam; }
    }

    /// <summary>
    /// Clears all four target references, whereas PerformCeaseFire clears only the rigidbody and
    /// voxel manager and leaves TargetPart and TargetComponent set.
    /// </summary>
    public void ResetTarget()
    {
        _targetRigidBody = null;
        _targetComponent = null;
        _targetShipPart = null;
        _targetVoxelManager = null;
    }

    protected override void PerformFire(FO_Ship owner, Vector3 direction)
    {
        //Check if the fired direction is to far off from the forward direction. The beam weapon is dumb so doesn't rotate
        if (Vector3.Dot(transform.forward, direction) < 0.5)
        {
            return;
        }

        if (!_isFiring)
        {
            _isFiring = true;
            _bezierBeam.IsActive = true;
            FO_AudioManager_SFX.Instance.Play(_audioProfile, transform, FO_ClipTypeControl.Standard);
        }

        if (_targetRigidBody != null)
        {
            // This is a plain distance, compared directly against range.
            float targetDistance = (transform.position - _targetRigidBody.position).magnitude;
            // With range 500 the lock drops beyond 600 units; the other target references stay
            // set.
            if (targetDistance > _range * 1.2f)
            {
                _targetRigidBody = null;
            }
        }

        RaycastHit hitInfo;
        // A new target is only searched for while none is held, and the firing ship's own
        // rigidbody is never taken.
        if (_targetRigidBody == null && Physics.Raycast(transform.position, direction, out hitInfo, _range, _mask) && hitInfo.rigidbody != null && hitInfo.rigidbody != owner.ShipRigidBody)
        {
            _targetVoxelManager = hitInfo.rigidbody.GetComponent<FO_MinableVoxelManager>();
            _targetShipPart = hitInfo.rigidbody.GetComponent<FO_PG_ShipPart>();
            _targetComponent = hitInfo.rigidbody.GetComponent<FO_ShipComponent>();
            _targetRigidBody = hitInfo.rigidbody;
            _targetNormal = hitInfo.normal;
            _hitOffset = (hitInfo.point - GetTargetPosition()).magnitude;
            _hitDistance = hitInfo.distance;
        }

        if (_targetRigidBody != null && !_wasHittingObject)
        {
            FO_AudioManager_SFX.Instance.Play(_audioProfile, transform, FO_ClipTypeControl.Variation);
            FO_AudioManager_SFX.Instance.Stop(_audioProfile, transform, FO_ClipTypeControl.Standard);
        }
        else if (_targetRigidBody == null && _wasHittingObject)
        {
            FO_AudioManager_SFX.Instance.Play(_audioProfile, transform, FO_ClipTypeControl.Standard);
            FO_AudioManager_SFX.Instance.Stop(_audioProfile, transform, FO_ClipTypeControl.Variation);
        }

        if (_targetRigidBody != null)
        {
            MoveToDesiredLocation(GetCollectionLocation(owner));
        }
        else
        {
            _bezierBeam.UpdatePoints(transform.position, transform.position + direction * _range, direction * _bezierCurveSize, -direction * _bezierCurveSize);
        }

        _wasHittingObject = _targetRigidBody != null;

    }

    internal void Collect()
    {
        if(_targetVoxelManager != null)
        {
            // The per-second collection rate is scaled by frame time, so a rate of 2 applies about
            // two units of damage per second to the voxel nearest the weapon.
            FO_MinableVoxel voxel = _targetVoxelManager.FindClosestVoxel(transform.position);
            voxel.InflictDamage(_collectionRate * Time.deltaTime, false);
        }
    }

    internal bool CanCollect(FO_Ship owner)
    {
        // Squared comparison: with collection distance 10, the target must be under 10 units from
        // the collection point (100 squared).
        return BringCloser && (GetCollectionLocation(owner) - GetTargetPosition()).sqrMagnitude < _collectionDistance * _collectionDistance;
    }

    private Vector3 GetCollectionLocation(FO_Ship owner)
    {
        // Without a voxel manager, held objects are pulled to a point 50 units in front of the
        // weapon.
        if(_targetVoxelManager == null)
        {
            return transform.position + transform.forward * 50;
        }

        // When the voxel manager's center lies ahead, the point sits its radius plus the owner's
        // bounds extent ahead; otherwise it sits its radius plus the collection distance ahead.
        if(Vector3.Dot(transform.forward, _targetVoxelManager.WorldCenter - transform.position) > 0)
        {
            return transform.position + transform.forward * (_targetVoxelManager.Radius + owner.Bounds.extents.magnitude);
        }
        else
        {
            return transform.position + transform.forward * (_targetVoxelManager.Radius + _collectionDistance);
        }
    }

    private void MoveToDesiredLocation(Vector3 desiredLocation)
    {
        Vector3 dir = desiredLocation - GetTargetPosition();
        float dist = dir.magnitude;
        dir.Normalize();

        Vector3 startPos = transform.position;
        // The start tangent grows with distance: with curve size 4, a target 5 units away gets
        // length 5 × 0.3 = 1.5, and from about 13.3 units on it is the full 4.
        Vector3 startTangent = transform.forward * _bezierCurveSize * Mathf.Clamp01((dist * 0.3F) / _bezierCurveSize);
        Vector3 endTangent = Vector3.Reflect(startTangent, dir);
        _bezierBeam.UpdatePoints(startPos, GetTargetPosition(), startTangent, endTangent);

        // A max force of 100 on a mass of 10 allows a velocity change of 10 per second.
        float maxAcceleration = _maxForce / _targetRigidBody.mass;
        // This is a stopping time (speed / acceleration).
        float timeToStop = _targetRigidBody.velocity.magnitude / maxAcceleration;
        Vector3 stopLocation = GetTargetPosition() + _targetRigidBody.velocity * 0.5f * timeToStop;

        float desiredSpeed = _maxSpeed;
        // If braking now would stop the target within the collection distance of the goal, the
        // wanted speed drops to zero.
        if((stopLocation-desiredLocation).sqrMagnitude < _collectionDistance * _collectionDistance)
        {
            desiredSpeed = 0;
        }

        Vector3 vCorrection = dir * desiredSpeed - _targetRigidBody.velocity;

        // Velocity is changed directly toward the wanted velocity, capped at maxAcceleration ×
        // frame time, such as 10 × 0.02 = 0.2 per frame.
        _targetRigidBody.velocity += vCorrection.normalized * Mathf.Min(vCorrection.magnitude, maxAcceleration * Time.deltaTime);
    }

    private Vector3 GetTargetPosition()
    {
        // A voxel manager's center takes priority over the rigidbody position; with nothing held,
        // the weapon's own position is returned.
        if(_targetVoxelManager != null)
        {
            return _targetVoxelManager.WorldCenter;
        }
        else if(_targetRigidBody == null)
        {
            return transform.position;
        }
        else
        {
            return _targetRigidBody.transform.position;
        }
    }

    protected override void PerformCeaseFire()
    {

        FO_AudioManager_SFX.Instance.Stop(_audioProfile, transform, FO_ClipTypeControl.All);
        if (_bezierBeam.IsActive)
        {
            TriggerCoolDown();
        }
        _bezierBeam.IsActive = false;
        _isFiring = false;
        _targetRigidBody = null;
        _targetVoxelManager = null;
    }
    #endregion
}
