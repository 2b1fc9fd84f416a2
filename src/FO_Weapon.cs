/*
 * Base class for ship weapons: it gates firing behind a cooldown, scales damage by the energy
 * share passed to Fire, and switches part materials for build and travel modes. Fire computes a
 * normalized aim direction and hands it to the subclass's PerformFire. Subclasses call
 * TriggerCoolDown when a shot or a beam session should start the cooldown, and Update counts it
 * down each frame. Selection raycasts in the builder test the weapon's selection colliders.
 */
using UnityEngine;
using System.Collections.Generic;

public abstract class FO_Weapon : FO_ShipComponent
{
    [HeaderAttribute("FO_Weapon")]
    [SerializeField]
    protected float _damage = 0.15f;

    [SerializeField]
    protected float _maxEnergyConsumption = 0.15f;

    [SerializeField]
    protected float _energyAvailable = 0f;

    [SerializeField]
    protected float _range = 500;

    [SerializeField]
    protected float _cooldown = 0.25f;
    /// <summary>
    /// Seconds left before Fire is accepted again; zero or below means ready.
    /// </summary>
    private float _currentCooldown;

    /// <summary>
    /// Set by each accepted Fire call; Damage multiplies by it, so energy 0.5 with base damage 0.15
    /// gives 0.075.
    /// </summary>
    protected float _normalizedEnergy = 1f;

    [SerializeField]
    protected LayerMask _mask = new LayerMask();

    [SerializeField]
    private List<Collider> _weaponSelectionColliders;

    [SerializeField]
    private List<MeshRenderer> _renderers;

    [SerializeField]
    private Material[] _mouseOverMaterials;

    [SerializeField]
    private Material[] _standardMaterials;

    [SerializeField]
    private Material[] _selectedMaterials; 

    private FO_PartConfiguration _currentConfiguration = FO_PartConfiguration.Travel;

    public abstract float TravelSpeed { get; }

    protected float Damage
    {
        get
        {
            return _damage * _normalizedEnergy;
        }
    }

    public float MaxEnergyConsumption { get { return _maxEnergyConsumption; } }
    public float EnergyAvailable { get { return _energyAvailable; } set { _energyAvailable = value; } }
    public float Range { get { return _range; } }

    /// <summary>
    /// Restarts the full cooldown; subclasses decide when to call it, such as per burst or when a
    /// beam stops.
    /// </summary>
    protected void TriggerCoolDown()
    {
        _currentCooldown = _cooldown;
    }

    public List<Collider> WeaponSelectionColliders
    {
        get 
        {
            // Filled on first access with every collider found on this object and its children.
            if(_weaponSelectionColliders == null)
            {
                _weaponSelectionColliders = GetWeaponSelectionColliders(); 
            }
            return _weaponSelectionColliders; 
        }
    }

    private void Update()
    {
        if(_currentCooldown > 0)
        {
            _currentCooldown -= Time.deltaTime;
        }
    }

    public void Fire(FO_Ship owner, Vector3 clickedLocation, float normalizedEnergy)
    {
        // Calls arriving during the cooldown are dropped entirely, so PerformFire is not reached
        // and the stored energy is not updated.
        if(_currentCooldown > 0)
        {
            return;
        }

        _normalizedEnergy = normalizedEnergy;
        // Normalized here, so subclasses receive a unit direction from the weapon toward the
        // clicked point.
        Vector3 dir = (clickedLocation - transform.position).normalized;
        PerformFire(owner, dir);
    }

    public void CeaseFire()
    {
        PerformCeaseFire();
    }

    #region Implemented Methods
    protected abstract void PerformCeaseFire();

    protected abstract void PerformFire(FO_Ship owner, Vector3 direction);

    public abstract float CalculateDPS();
    #endregion

    #region Virtual Methods
    protected virtual List<Collider> GetWeaponSelectionColliders()
    {
        List<Collider> returnValue = new List<Collider>();
        returnValue.AddRange(gameObject.GetComponentsInChildren<Collider>());
        return returnValue;
    }
    #endregion

    #region Overrides
    public override void Recalculate(Vector3 localPos, Vector3 localForward)
    {
    }

    public override void SetPartConfiguration(FO_PartConfiguration configuration)
    {
        _currentConfiguration = configuration;
        // Enabled before the switch, so every mode except Build_Invisible leaves the main renderer
        // visible; configurations without a case keep their current materials.
        Renderer.enabled = true;       
        switch(configuration)
        {
            case FO_PartConfiguration.Build:
                SetMaterials(_standardMaterials);
                SetDetailsActive(true);
                break;

            case FO_PartConfiguration.Build_Selected:
                SetMaterials(_selectedMaterials);
                SetDetailsActive(true);
                break;

            // Transparent and mouse-over highlight share the same material set.
            case FO_PartConfiguration.Build_Transparent:
                SetMaterials(_mouseOverMaterials);
                SetDetailsActive(true);
                break;

            case FO_PartConfiguration.Build_MouseOverHighlight:
                SetMaterials(_mouseOverMaterials);
                SetDetailsActive(true);
                break;

            case FO_PartConfiguration.Travel:
                SetMaterials(_standardMaterials);
                SetDetailsActive(true);
                break;

            case FO_PartConfiguration.Build_Invisible:
                SetDetailsActive(false);
                Renderer.enabled = false;
                break;
        }
    }

    public void SetDetailsActive(bool active)
    {
        foreach (MeshRenderer rend in _renderers)
        {
            rend.enabled = active;
        }
    }

    public override FO_PartConfiguration GetPartConfiguration()
    {
        return _currentConfiguration;
    }

    public override void FindSelectionData(FO_Selection data, Ray ray, float maxDistance = 1000)
    {
        // Only the first collider in list order that the ray hits is considered; the loop stops
        // there even when that hit is not closer than the current selection.
        foreach (Collider col in _weaponSelectionColliders)
        {
            RaycastHit hitInfo;
            if (col.Raycast(ray, out hitInfo, maxDistance))
            {
                //Check if the current component is closer than any of the already found components
                if (hitInfo.distance < data.ShipComponent_SD.Distance)
                {
                    data.ShipComponent_SD.Update(hitInfo);
                    data.ShipComponent = this;
                }
                break;
            }
        }
    }
    #endregion

    #region Internal Methods
    private void SetMaterials(Material[] materials)
    {
        // Each detail renderer receives the same material array; with an empty renderer list
        // nothing changes.
        foreach(MeshRenderer render in _renderers)
        {
            render.materials = materials;
        }
    }
    #endregion
}
