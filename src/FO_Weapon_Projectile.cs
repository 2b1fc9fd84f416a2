/*
 * Fires bursts of projectiles: each accepted Fire starts the cooldown and a coroutine that spawns
 * the set number of shots at fixed intervals.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;

public class FO_Weapon_Projectile : FO_Weapon
{

    [HeaderAttribute("FO_Weapon_Projectile")]
    [SerializeField]
    private int _fireCount = 3;

    [SerializeField]
    private float _fireInterval = 0.05f;

    [SerializeField]
    private FO_Projectile _projectilePrefab;

    [SerializeField]
    private int _audioProfileIndex;
    private FO_AudioProfile _audioProfile;

    public override FO_ShipComponentType ComponentType
    {
        get
        {
            return FO_ShipComponentType.Laser_Blaster;
        }
    }

    public override float TravelSpeed
    {
        get { return _projectilePrefab.Speed; }
    }

    private void Start()
    {
        _audioProfile = FO_AudioManager_SFX.Instance.Audio_LaserBlast_Profiles[_audioProfileIndex];
    }

    public override float CalculateDPS()
    {
        // Example with defaults: 0.25 + 2 × 0.05 = 0.35 s per cycle, so base damage 0.15 at full
        // energy gives 0.45 / 0.35 ≈ 1.29 per second.
        float totalTime = _cooldown + ((_fireCount - 1) * _fireInterval);
        return (Damage * _fireCount) / totalTime;
    }

    protected override void PerformFire(FO_Ship owner, Vector3 direction)
    {
        TriggerCoolDown();
        StartCoroutine(FireIntervals(owner, direction, _fireCount, _fireInterval));
    }

    private IEnumerator FireIntervals(FO_Ship owner, Vector3 direction, int number, float interval)
    {
        // The first projectile leaves at once and each later one follows after interval seconds;
        // releasing fire does not stop a burst.
        while(number > 0)
        {
            FireProjectile(owner, direction);
            number--;
            yield return new WaitForSeconds(interval);
        }
    }

    private void FireProjectile(FO_Ship owner, Vector3 direction)
    {
        FO_Projectile projectile = GameObject.Instantiate(_projectilePrefab);
        // The projectile inherits the owner's current velocity and the energy share from the last
        // Fire, then is moved one unit ahead along the aim direction.
        projectile.Initialize(this, transform.position, direction, owner.ShipRigidBody.velocity, _normalizedEnergy);
        projectile.transform.position = transform.position + direction;
        projectile.FiredFrom = owner;
        // Collisions with the firing ship's own colliders are disabled, so the shot cannot hit its
        // owner.
        foreach(Collider collider in owner.PhysicsColliders)
        {
            Physics.IgnoreCollision(collider, projectile.Collider);
        }
        FO_AudioManager_SFX.Instance.Play(_audioProfile, transform);
    }

    protected override void PerformCeaseFire()
    {
    }

    public override void SetupAsViewable(bool viewable)
    {
    }
}
