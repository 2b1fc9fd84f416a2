using UnityEngine;

/// <summary>
/// A blaster shot. It flies straight at its own speed plus the velocity inherited from the firing
/// ship, sweeping a ray over each frame's step so fast shots do not pass through thin hulls. The
/// first thing it meets takes the damage (a ship other than the one that fired it, a voxel, or a
/// damageable object) and the shot is gone. Unspent shots end once they have covered the weapon's
/// range.
/// </summary>
public class FO_Projectile : MonoBehaviour
{
    #region Fields ------------------------------------------------------------
    #region SerializeField
    [SerializeField] private float _speed = 400f;
    /// <summary> Damage of one shot at full weapon energy. </summary>
    [SerializeField] private float _damage = 1f;
    [SerializeField] private LayerMask _mask = -1;
    [SerializeField] private Collider _collider;
    #endregion

    private FO_Ship _firedFrom;
    private Vector3 _velocity = Vector3.zero;
    private float _shotDamage;
    private float _timeLeft;
    private bool _isFinished;
    #endregion

    #region Properties
    public float Speed
    {
        get { return _speed; }
    }

    public FO_Ship FiredFrom
    {
        get { return _firedFrom; }
        set { _firedFrom = value; }
    }

    public Collider Collider
    {
        get
        {
            if (_collider == null)
            {
                _collider = GetComponentInChildren<Collider>(true);
            }
            return _collider;
        }
    }
    #endregion

    #region Unity Callbacks
    private void Awake()
    {
        // The shot moves itself; a body on the prefab only takes part in collisions.
        Rigidbody body = GetComponent<Rigidbody>();
        if (body != null)
        {
            body.isKinematic = true;
            body.useGravity = false;
        }
    }

    private void Update()
    {
        if (_isFinished)
        {
            return;
        }

        Vector3 step = _velocity * Time.deltaTime;
        float distance = step.magnitude;
        RaycastHit hitInfo;
        if (distance > 0f && Sweep(step / distance, distance, out hitInfo))
        {
            transform.position = hitInfo.point;
            Hit(hitInfo.collider);
            // A collider of its own ship does not stop the shot: it flies on from there.
            if (_isFinished)
            {
                return;
            }
        }
        transform.position += step;

        _timeLeft -= Time.deltaTime;
        if (_timeLeft <= 0f)
        {
            Finish();
        }
    }

    private void OnCollisionEnter(Collision collision)
    {
        if (!_isFinished && collision.collider != null)
        {
            Hit(collision.collider);
        }
    }
    #endregion

    #region Methods
    public void Initialize(FO_Weapon weapon, Vector3 position, Vector3 direction, Vector3 inheritedVelocity, float normalizedEnergy)
    {
        direction = direction.normalized;
        if (direction.sqrMagnitude == 0f)
        {
            direction = weapon.transform.forward;
        }

        transform.position = position;
        transform.rotation = Quaternion.LookRotation(direction);
        _velocity = direction * _speed + inheritedVelocity;
        _shotDamage = _damage * normalizedEnergy;
        // The range is measured along the shot's own motion relative to the ship that fired it.
        _timeLeft = _speed > 0f ? weapon.Range / _speed : 0f;
        _isFinished = false;
    }

    private bool Sweep(Vector3 direction, float distance, out RaycastHit hitInfo)
    {
        // The firing ship and the shot itself are left out of the cast, as FO_Ship does for its
        // own aiming ray.
        Rigidbody ownerBody = _firedFrom != null ? _firedFrom.ShipRigidBody : null;
        bool ownerDetects = ownerBody != null && ownerBody.detectCollisions;
        bool colliderEnabled = Collider != null && Collider.enabled;
        if (ownerDetects)
        {
            ownerBody.detectCollisions = false;
        }
        if (colliderEnabled)
        {
            Collider.enabled = false;
        }

        bool hit = Physics.Raycast(transform.position, direction, out hitInfo, distance, _mask, QueryTriggerInteraction.Ignore);

        if (ownerDetects)
        {
            ownerBody.detectCollisions = true;
        }
        if (colliderEnabled)
        {
            Collider.enabled = true;
        }
        return hit;
    }

    private void Hit(Collider other)
    {
        FO_Ship ship = other.GetComponentInParent<FO_Ship>();
        if (ship != null)
        {
            if (ship == _firedFrom)
            {
                return;
            }
            ship.InflictDamage(_shotDamage);
        }
        else
        {
            FO_MinableVoxel voxel = other.GetComponentInParent<FO_MinableVoxel>();
            if (voxel != null)
            {
                if (!voxel.IsDestroyed)
                {
                    voxel.InflictDamage(_shotDamage, true);
                }
            }
            else
            {
                FO_Damageable damageable = other.GetComponentInParent<FO_Damageable>();
                if (damageable != null)
                {
                    damageable.InflictDamage(_shotDamage);
                }
            }
        }
        Finish();
    }

    private void Finish()
    {
        _isFinished = true;
        Destroy(gameObject);
    }
    #endregion
}
