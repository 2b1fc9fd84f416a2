/*
 * AI-driven enemy ship that stays inert after Awake, with its blackboard disabled and colliders
 * off, until FinalizeEnemyShip enables both, marks it finalized and registers it with
 * FO_InstanceData. Once finalized, weapon and movement updates read fire and steering targets from
 * the blackboard, and enabling or disabling the ship re-registers or unregisters it. StartDestroy
 * breaks the ship into loose physics parts before destroying it, and Generate clones the prefab,
 * optionally copying another ship's seed and part layout.
 */
using System.Collections.Generic;
using UnityEngine;

public class FO_EnemyShip : FO_Ship
{
    public int Seed
    {
        get { return _seed; }
        set { _seed = value; }
    }

    public FO_Ship TargetedShip
    {
        get { return _blackboard.Target; }
    }

    [Header("Enemy Ship")]
    [SerializeField]
    private int _seed;
    [SerializeField]
    private FO_AI_Blackboard _blackboard;
    /// <summary>
    /// Prevents double registration; it is set only once FO_InstanceData has accepted the ship.
    /// </summary>
    private bool _isRegistered;
    public bool _finalized;

    public override bool IsPlayerShip()
    {
        return false;
    }

    /// <summary>
    /// Before finalization, registration waits for FinalizeEnemyShip.
    /// </summary>
    private void OnEnable()
    {
        if (_finalized)
        {
            AttemptRegistration();
        }
    }
    private void OnDisable()
    {
        if (_finalized)
        {
            Unregister();
        }
    }

    protected override void Awake()
    {
        base.Awake();
        _blackboard.enabled = false;
        SetCollidersActive(false);
    }

    protected override void UpdateWeapons()
    {
        if (!_finalized)
        {
            return;
        }
        if (_blackboard.ShouldFire)
        {
            foreach (FO_Weapon weapon in _weapons)
            {
                weapon.Fire(this, _blackboard.FireLocation, _energyConfig.Weapons_Normalized);
            }
        }
    }

    protected override void UpdateMovement()
    {
        if (!_finalized)
        {
            return;
        }
        UpdateMovement(_blackboard.DesiredDirection, _blackboard.DesiredLookDirection, transform.up, 1f);
    }

    public override void RebuildAll()
    {
        // The part manager rebuilds under identity rotation so the parts are built in the
        // unrotated frame; the original rotation is restored afterward.
        Quaternion startRotation = transform.rotation;
        transform.rotation = Quaternion.identity;
        PartManager.RebuildAll(_seed);
        SetMaterialMode(_configuration);
        transform.rotation = startRotation;
    }

    internal void SetRegion(FO_Region region)
    {
        _blackboard.SetRegion(region);
    }
    public void FinalizeEnemyShip()
    {
        _blackboard.enabled = true;
        SetCollidersActive(true);
        _finalized = true;
        AttemptRegistration();
        RegisterComponents();
    }

    private void AttemptRegistration()
    {
        // If instance data is not ready yet, the flag stays false so a later OnEnable can try
        // again.
        if (FO_InstanceData.IsInitialized && !_isRegistered)
        {
            FO_InstanceData.Instance.Register(this);
            _isRegistered = true;
        }
    }
    public override void StartDestroy()
    {
        Unregister();
        foreach (FO_EngineCore core in _engineCores)
        {
            core.Thrust = 0;
        }
        // Each part is hidden with independent 50% probability using the unseeded Unity random, so
        // the wreck differs between runs; the remaining parts become debris.
        List<FO_PG_ShipPart> stayed = new List<FO_PG_ShipPart>();
        foreach (FO_PG_ShipPart part in PartManager.Parts)
        {
            if (UnityEngine.Random.value < .50f)
            {
                part.gameObject.SetActive(false);
            }
            else
            {
                stayed.Add(part);
            }
        }
        foreach (FO_PG_ConnectionPair pair in PartManager.ConnectionPairs)
        {
            pair.gameObject.SetActive(false);
        }
        foreach (FO_PG_ShipPart part in stayed)
        {
            part.gameObject.AddComponent<FO_LevelObject>();
            // Each surviving part gets its own gravity-free Rigidbody with the ship's drag and the
            // part's mass. It keeps its physics colliders as children, is detached from the ship
            // and is added to FreeParts, so it outlives the Destroy below.
            Rigidbody body = part.gameObject.AddComponent<Rigidbody>();
            body.drag = ShipRigidBody.drag;
            body.angularDrag = ShipRigidBody.drag;
            body.mass = part.Stats.Mass;
            body.useGravity = false;
            List<Collider> colliders = new List<Collider>();
            foreach (Collider c in part.GetPhysicsColliders())
            {
                c.transform.SetParent(part.transform);
            }
            part.transform.SetParent(null);
            FO_InstanceData.Instance.FreeParts.Add(part);
        }
        base.StartDestroy();
        Destroy(gameObject);
    }

    /// <summary>
    /// Clears the flag even when instance data is not initialized.
    /// </summary>
    private void Unregister()
    {
        if (FO_InstanceData.IsInitialized)
        {
            FO_InstanceData.Instance.Unregister(this);
        }
        _isRegistered = false;
    }

    public static FO_EnemyShip Generate()
    {
        return Instantiate(FO_GameData.Instance.Prefab_EnemyShip);
    }
    /// <summary>
    /// Copies the seed and the parts from source onto a fresh prefab instance.
    /// </summary>
    public static FO_EnemyShip Generate(FO_EnemyShip source)
    {
        FO_EnemyShip enemyShip = Generate();
        enemyShip._seed = source._seed;
        FO_PG_ShipPartManager.Copy(source.PartManager, enemyShip.PartManager);
        return enemyShip;
    }
}
