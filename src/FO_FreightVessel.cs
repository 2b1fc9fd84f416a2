/*
 * Non-player freight ship that registers with FO_InstanceData on enable and Start, unregisters on
 * disable or destruction, and never moves by itself. On each weapon update it aims tractor beams
 * at the blackboard's collection target and collects it when possible, fires all other weapons
 * when the blackboard asks, and ceases fire on every weapon not used that frame.
 */
using System.Collections.Generic;
using UnityEngine;

public class FO_FreightVessel : FO_Ship
{
    [Header("Freight Vessel")]
    [SerializeField]
    private FO_AI_Blackboard _blackboard;
    private bool _isRegistered;
    public override bool IsPlayerShip()
    {
        return false;
    }
    private void OnEnable()
    {
        AttemptRegistration();
    }
    private void OnDisable()
    {
        Unregister();
    }
    /// <summary>
    /// On first activation OnEnable runs before Start, and the registration flag keeps this second
    /// attempt from registering the ship twice.
    /// </summary>
    protected override void Start()
    {
        base.Start();
        AttemptRegistration();
        RegisterComponents();
    }
    protected override void UpdateWeapons()
    {
        // Holds every weapon fired this update so the final pass can stop the rest.
        HashSet<FO_Weapon> updated = new HashSet<FO_Weapon>();
        if (_blackboard.CollectionTarget != null)
        {
            foreach (FO_Weapon candidate in _weapons)
            {
                FO_Weapon_TractorBeam weapon = candidate as FO_Weapon_TractorBeam;
                // A weapon counts as a tractor beam only if it is of that type and also reports
                // the tractor component type.
                if (weapon == null || weapon.ComponentType != FO_ShipComponentType.Tractor_Beam)
                {
                    continue;
                }
                weapon.Fire(this, _blackboard.CollectionTarget.WorldCenter, _energyConfig.Weapons_Normalized);
                weapon.BringCloser = true;
                updated.Add(weapon);
                if (weapon.CanCollect(this))
                {
                    weapon.Collect();
                }
            }
        }
        if (_blackboard.ShouldFire)
        {
            foreach (FO_Weapon weapon in _weapons)
            {
                if (weapon.ComponentType != FO_ShipComponentType.Tractor_Beam)
                {
                    weapon.Fire(this, _blackboard.FireLocation, _energyConfig.Weapons_Normalized);
                    updated.Add(weapon);
                }
            }
        }
        // For example, with no collection target the tractor beams end up here and cease fire.
        foreach (FO_Weapon weapon in _weapons)
        {
            if (!updated.Contains(weapon))
            {
                weapon.CeaseFire();
            }
        }
    }

    protected override void UpdateMovement()
    {
    }
    public override void RebuildAll()
    {
        Quaternion startRotation = transform.rotation;
        // Rebuilds in an unrotated frame, then restores the rotation.
        transform.rotation = Quaternion.identity;
        PartManager.RebuildAll(-1);
        SetMaterialMode(_configuration);
        transform.rotation = startRotation;
    }
    private void AttemptRegistration()
    {
        if (FO_InstanceData.IsInitialized && !_isRegistered)
        {
            FO_InstanceData.Instance.Register(this);
            _isRegistered = true;
        }
    }
    public override void StartDestroy()
    {
        Unregister();
        base.StartDestroy();
    }

    private void Unregister()
    {
        // Acts only when registered, so calls after the first one do nothing.
        if (_isRegistered)
        {
            if (FO_InstanceData.IsInitialized)
            {
                FO_InstanceData.Instance.Unregister(this);
            }
            _isRegistered = false;
        }
    }
}
