/*
 * Flies a ship built from parts, reading keyboard and mouse input to drive it. Update waits until
 * the part manager reports that building has finished. RegisterComponents then gathers colliders,
 * thrusters, weapons, mass and a movement manager. After that, every frame turns input into
 * rigidbody velocity and angular velocity and fires weapons toward the cursor. Movement is solved
 * one local axis at a time, with a minimum speed scaled by engine energy, and each thruster's
 * share of the work is written into _storedUsages to drive its visuals. Energy slider events set
 * the energy split and pick the two active weapon types. Hull damage leads to a one-time
 * destruction after which updates stop.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// The base class reports itself as the player's ship. Most lifecycle, input, movement, weapon and
/// damage methods are virtual so a subclass can replace them.
/// </summary>
public class FO_Ship : MonoBehaviour {

    /// <summary>
    /// Holds the physics colliders taken from the parts. Its old children are destroyed on each
    /// registration, and CalculateBounds and SetCollidersActive read colliders only from under this
    /// transform.
    /// </summary>
    [SerializeField] private Transform _colliderParent;

    #region Movement Variables
    /// <summary> Time taken after key-up before the ship stops rotating. </summary>
    public float TimeToStopRotating;
    /// <summary>
    /// Filled lazily by ShipRigidBody, so use that property rather than this field.
    /// </summary>
    private Rigidbody _rigidBody;
    #endregion

    #region Part Management
    /// <summary>
    /// False until RegisterComponents runs. While false, Update only polls the part manager for the
    /// end of building and skips movement and weapons.
    /// </summary>
    private bool _componentsRegistered;
    /// <summary>
    /// Set by RegisterComponents; the Bounds getter then recomputes once and clears it, so bounds
    /// are cached between registrations.
    /// </summary>
    private bool _recalculateBounds;
    /// <summary>
    /// Starts at _totalHullHealth in Awake, is lowered by InflictDamage and is restored by Repair;
    /// it is not clamped and can go below zero.
    /// </summary>
    protected float _currentHullHealth;
    /// <summary>
    /// Set only by StartDestroy and never cleared. Once set, Update and InflictDamage return early,
    /// PartManager returns null and Position returns Vector3.zero.
    /// </summary>
    private bool _isDestroyed;
    protected FO_PG_ShipPartManager _partManager;
    /// <summary>
    /// Initialized in Awake and handed to the movement manager in RegisterComponents.
    /// </summary>
    [SerializeField] private FO_GravityDeviceData TEMP_GravDevice;
    #endregion

    #region Self Logic Members
    /// <summary>
    /// Created at the end of RegisterComponents. Movement, torque and max-speed queries all call
    /// into it, so they are only valid after registration, which the Update guard ensures.
    /// </summary>
    private FO_ShipMovementManager _movementMangager;

    /// <summary>
    /// Mass and MomentOfIntertia and their reciprocals are set together in InitializeRigidbody from
    /// part stats. UpdateMovement returns early while Mass or MomentOfIntertia is zero.
    /// </summary>
    public float Mass;
    public float MassInv;
    public float MomentOfIntertia;
    public float MomentOfIntertiaInv;

    /// <summary>
    /// Reset to _tempCalculatedEnergy by RegisterComponents and BuildSystem_UpdateShip, and exposed
    /// as ShipEnergy.
    /// </summary>
    [SerializeField] protected float _tempEnergy = 1000;
    [SerializeField] protected float _tempCalculatedEnergy = 2000;
    /// <summary>
    /// Index into the collision audio profiles, resolved in Start; a value out of range makes Start
    /// throw.
    /// </summary>
    [SerializeField] private int _audioProfileIndex;
    private FO_AudioProfile _audioProfile;

    /// <summary>
    /// Written by OnEnergyChanged. Engine divided by _maxEnergyRequirements.Engine gives the engine
    /// energy factor used in movement, and Weapons_Normalized is passed to every Fire call.
    /// </summary>
    [SerializeField] protected FO_EnergyConfiguration _energyConfig = new FO_EnergyConfiguration();
    /// <summary>
    /// Only the Engine entry is set here, by InitializeEngines, as the total thrust energy of all
    /// cores with a floor of 1, so the energy factor never divides by zero.
    /// </summary>
    [SerializeField] protected FO_EnergyConfiguration _maxEnergyRequirements = new FO_EnergyConfiguration();

    protected List<FO_EngineCore> _engineCores = new List<FO_EngineCore>();
    protected List<FO_Weapon> _weapons = new List<FO_Weapon>();
    protected List<FO_Weapon_TractorBeam> _tractorBeams = new List<FO_Weapon_TractorBeam>();
    protected List<FO_WeaponGroup> _weaponGroups = new List<FO_WeaponGroup>();

    public float ShipEnergy { get { return _tempEnergy; } }

    public FO_EnergyConfiguration Energy { get { return _energyConfig; } }
    public FO_EnergyConfiguration MaxEnergy { get { return _maxEnergyRequirements; } }

    public List<FO_Weapon> Weapons { get { return _weapons; } }

    /// <summary>
    /// Layers the cursor raycast in FindRaycastTarget can hit.
    /// </summary>
    [SerializeField] protected LayerMask _clickableLayer;
    #endregion

    #region Config and Dependent Variables

    [SerializeField] protected FO_PartConfiguration _configuration = FO_PartConfiguration.Travel;
    /// <summary>
    /// Depth of the ellipse in UpdateLookDirection_Mouse. Against pixel offsets this small depth
    /// makes most cursor offsets map to angles near 90 degrees.
    /// </summary>
    [SerializeField] private float _ovularCameraDepth = 0.1f;
    /// <summary>
    /// One entry per engine core, in _engineCores order, rebuilt by InitializeEngines. Each frame
    /// UpdateMovement zeroes every Usage. UpdateForce, UpdateTorque and UpdateRollTorque then raise
    /// it with Max, indexing evaluation.ThrusterUsage in parallel by position. The result drives
    /// the thruster visuals.
    /// </summary>
    [SerializeField] private List<FO_ThrusterUsage> _storedUsages = new List<FO_ThrusterUsage>();

    private Vector3 _maxAxisSpeed = Vector3.zero;

    /// <summary>
    /// Recomputed at the end of each UpdateTorque as a forecast of where the nose will point.
    /// </summary>
    protected Vector3 _directionAfterRotation = Vector3.forward;
    public Vector3 DirectionAfterRotation { get { return _directionAfterRotation; } }

    public FO_PartConfiguration Configuration { get { return _configuration; } }

    private Bounds _bounds;

    /// <summary>
    /// Full hull health; Awake and Repair copy it into _currentHullHealth, and NormalizedHealth
    /// divides by it, so 5 left of 20 reads 0.25.
    /// </summary>
    [SerializeField] protected float _totalHullHealth = 20;
    /// <summary>
    /// The three factors shape the braking force in FindForceThisFrame: base =
    /// Mass*Ship_Speed_Max/A, then base += C*base*(B*speedFactor). With A=5, B=3, C=3 at half of
    /// max speed the force is 5.5 times the base.
    /// </summary>
    [SerializeField] private float _decelerationFactorA = 5;
    [SerializeField] private float _decelerationFactorB = 3f;
    [SerializeField] private float _decelerationFactorC = 3f;

    /// <summary>
    /// The ship's angular velocity in local space, in degrees per second. UpdateTorque carries it
    /// from frame to frame and converts it to radians when writing the rigidbody.
    /// </summary>
    private Vector3 _localRotationalVelocity = Vector3.zero;
    #endregion

    #region Collider Members
    private List<Collider> _triggerColliders = new List<Collider>();
    private List<Collider> _physicsColliders = new List<Collider>();
    #endregion

    #region Weapon members
    /// <summary>
    /// Weapon types fired by the left (A) and right (B) mouse buttons; UpdateActiveWeapons replaces
    /// these defaults on each energy event.
    /// </summary>
    private FO_ShipComponentType _activeWeaponA = FO_ShipComponentType.Laser_Beam;
    private FO_ShipComponentType _activeWeaponB = FO_ShipComponentType.Tractor_Beam;
    #endregion

    #region Properties
    public Rigidbody ShipRigidBody {
        get {
            if (_rigidBody == null) {
                _rigidBody = GetComponent<Rigidbody>();
            }
            return _rigidBody;
        }
    }

    /// <summary>
    /// Returns the cached _bounds and only recomputes after RegisterComponents has flagged a
    /// change.
    /// </summary>
    public Bounds Bounds {
        get {
            if (_recalculateBounds) {
                _recalculateBounds = false;
                _bounds = CalculateBounds();
            }
            return _bounds;
        }
    }

    /// <summary>
    /// Returns null once the ship is destroyed. Otherwise it finds and caches the first
    /// FO_PG_ShipPartManager among the children, so callers after destruction get null.
    /// </summary>
    public FO_PG_ShipPartManager PartManager {
        get {
            if (_isDestroyed) { return null; }
            if (_partManager == null) { _partManager = GetComponentInChildren<FO_PG_ShipPartManager>(); }
            return _partManager;
        }
    }

    /// <summary> Returns the physics-colliders. </summary>
    public List<Collider> PhysicsColliders { get { return _physicsColliders; } }

    /// <summary>
    /// Not clamped, so overkill damage gives a negative value, e.g. -5 of 20 reads -0.25.
    /// </summary>
    public float NormalizedHealth { get { return _currentHullHealth / _totalHullHealth; } }

    #endregion

    #region Builder Interface
    /// <summary>
    /// Builder-facing passthroughs that return whatever the part manager's Parts and
    /// ConnectionPairs properties give.
    /// </summary>
    internal List<FO_PG_ShipPart> GetAllParts() {
        return PartManager.Parts;
    }

    internal List<FO_PG_ConnectionPair> GetAllConnections() {
        return PartManager.ConnectionPairs;
    }
    #endregion

    #region Base Methods
    /// <summary>
    /// Gates energy event registration, ActiveShip assignment and event throwing; subclasses return
    /// false to opt out of all three.
    /// </summary>
    public virtual bool IsPlayerShip() {
        return true;
    }

    /// <summary>
    /// With the ship at rest, velocity.normalized is the zero vector, and the result still has
    /// Ship_Speed_MinMax as its floor.
    /// </summary>
    public float FindMaxSpeedInCurrentDirection() {
        return FindMaxSpeedInDirection(ShipRigidBody.velocity.normalized, FO_GameData.Instance.Ship_Speed_MinMax);
    }

    /// <summary>
    /// Health must be filled before any damage arrives. Only the player ship listens for energy
    /// slider events, and OnDestroy removes the same handler under the same check.
    /// </summary>
    protected virtual void Awake() {
        _currentHullHealth = _totalHullHealth;
        TEMP_GravDevice.Initialize();

        if (IsPlayerShip()) {
            CX_EventSystem.Register<FO_Event_EnergySilderUpdate>(OnEnergyChanged);
        }
    }

    protected void OnDestroy() {
        if (IsPlayerShip()) {
            CX_EventSystem.Remove<FO_Event_EnergySilderUpdate>(OnEnergyChanged);
        }
    }
    /// <summary>
    /// Makes the player ship the global ActiveShip and resolves the collision sound profile used by
    /// OnCollisionEnter.
    /// </summary>
    protected virtual void Start() {
        if (IsPlayerShip()) {
            FO_InstanceData.Instance.ActiveShip = this;
        }
        _audioProfile = FO_AudioManager_SFX.Instance.Audio_ShipCollision_Profiles[_audioProfileIndex];
    }

    /// <summary>
    /// Update is called once per frame
    /// </summary>
    protected virtual void Update() {
        // Nothing runs after destruction. Before registration, each frame only checks whether
        // building has ended; the first frame it has, OnBuildCompleted registers everything and
        // movement starts on the next frame.
        if (_isDestroyed) { return; }
        if (!_componentsRegistered) {
            if (!PartManager.IsBuilding) { OnBuildCompleted(); }
            return;
        }
        UpdateMovement();
        UpdateWeapons();
    }

    /// <summary>
    /// Copies the raw and unit-normalized energy split from the slider event, then picks button
    /// weapons from mode-specific priority lists.
    /// </summary>
    private void OnEnergyChanged(FO_Event_EnergySilderUpdate updateInfo) {

        _energyConfig.Engine = updateInfo.MovementEnergy;
        _energyConfig.Shields = updateInfo.ShieldEnergy;
        _energyConfig.Weapons = updateInfo.WeaponEnergy;

        _energyConfig.Engine_Normalized = updateInfo.MovementEnergy_UnitNorm;
        _energyConfig.Shields_Normalized = updateInfo.ShieldEnergy_UnitNorm;
        _energyConfig.Weapons_Normalized = updateInfo.WeaponEnergy_UnitNorm;


        List<FO_ShipComponentType> priorityA;
        List<FO_ShipComponentType> priorityB;
        // Travel and any unrecognized mode share the default lists, which match Combat's.
        switch (updateInfo.EnergyMode) {
            case TEMP_EnergyMode.Combat:
                priorityA = new List<FO_ShipComponentType>() { FO_ShipComponentType.Laser_Blaster,FO_ShipComponentType.Laser_Beam, FO_ShipComponentType.None };
                priorityB = new List<FO_ShipComponentType>() { FO_ShipComponentType.Laser_Blaster,FO_ShipComponentType.Laser_Beam, FO_ShipComponentType.Tractor_Beam, FO_ShipComponentType.None };
                break;

            case TEMP_EnergyMode.Mining:
                priorityA = new List<FO_ShipComponentType>() { FO_ShipComponentType.Laser_Beam, FO_ShipComponentType.Laser_Blaster, FO_ShipComponentType.None };
                priorityB = new List<FO_ShipComponentType>() { FO_ShipComponentType.Tractor_Beam, FO_ShipComponentType.None };
                break;

            case TEMP_EnergyMode.Travel:
            default:
                priorityA = new List<FO_ShipComponentType>() { FO_ShipComponentType.Laser_Blaster, FO_ShipComponentType.Laser_Beam, FO_ShipComponentType.None };
                priorityB = new List<FO_ShipComponentType>() { FO_ShipComponentType.Laser_Blaster, FO_ShipComponentType.Laser_Beam, FO_ShipComponentType.Tractor_Beam, FO_ShipComponentType.None };
                break;
        }

        UpdateActiveWeapons(priorityA, priorityB);
    }

    /// <summary>
    /// Takes the first type in each list that some weapon has. For example, in Mining with a
    /// blaster and a tractor beam, A skips the absent Laser_Beam and takes Laser_Blaster, and B
    /// takes Tractor_Beam. Before InitializeWeapons fills _weapons, every type reports absent and
    /// both end as None.
    /// </summary>
    private void UpdateActiveWeapons(List<FO_ShipComponentType> priorityA, List<FO_ShipComponentType> priorityB) {
        _activeWeaponA = FO_ShipComponentType.None;
        foreach (var priority in priorityA) {
            if (ShipHasComponentType(priority)) {
                _activeWeaponA = priority;
                break;
            }
        }
        _activeWeaponB = FO_ShipComponentType.None;
        foreach (var priority in priorityB) {
            // Skipping A's type keeps the two buttons from firing the same weapon type, unless
            // both end as None.
            if (_activeWeaponA == priority) { continue; }
            if (ShipHasComponentType(priority)) {
                _activeWeaponB = priority;
                break;
            }
        }

        if (IsPlayerShip()) {
            CX_EventSystem.ThrowEvent(new FO_Event_ActiveWeaponChanged(_activeWeaponA, _activeWeaponB));
        }
    }

    /// <summary>
    /// Linear scan of _weapons, so the result reflects the last InitializeWeapons call.
    /// </summary>
    private bool ShipHasComponentType(FO_ShipComponentType componentType) {
        foreach (var weapon in _weapons) {
            if (weapon.ComponentType == componentType) {
                return true;
            }
        }
        return false;
    }

    /// <summary>
    /// Ignored after destruction; the first hit that takes health to zero or below starts
    /// destruction exactly once.
    /// </summary>
    public virtual void InflictDamage(float damage) {
        if (_isDestroyed) { return; }
        _currentHullHealth -= damage;
        if (_currentHullHealth <= 0) {
            StartDestroy();
        }
    }

    /// <summary>
    /// Restores full health but leaves _isDestroyed untouched.
    /// </summary>
    internal void Repair() {
        _currentHullHealth = _totalHullHealth;
    }

    /// <summary>
    /// Fires the button weapons toward the cursor, then calls CeaseFire on every weapon not fired
    /// this frame, so releasing a button stops its weapons on the next frame.
    /// </summary>
    protected virtual void UpdateWeapons() {
        var clickLocation = FindClickLocation();
        var updatedWeapons = new HashSet<FO_Weapon>();

        // ACTIVE WEAPONS
        if (Input.GetMouseButton(0)) {
            // Left button: every weapon whose type matches _activeWeaponA fires at the click
            // location with the normalized weapon energy.
            foreach (FO_Weapon activeWeapon in _weapons) {
                if (activeWeapon.ComponentType != _activeWeaponA) { continue; }
                activeWeapon.Fire(this, clickLocation, _energyConfig.Weapons_Normalized);
                updatedWeapons.Add(activeWeapon);
                // A firing tractor beam also tries to collect its current target.
                if (activeWeapon.ComponentType == FO_ShipComponentType.Tractor_Beam) {
                    FireTractorBeam(activeWeapon as FO_Weapon_TractorBeam);
                }
            }
        }

        if (Input.GetMouseButton(1)) {
          foreach (FO_Weapon activeWeapon in _weapons) {
                // The right-button loop additionally skips weapons that are not active and
                // enabled.
                if (!activeWeapon.isActiveAndEnabled) { continue; }
                if (activeWeapon.ComponentType != _activeWeaponB) { continue; }
                activeWeapon.Fire(this, clickLocation, _energyConfig.Weapons_Normalized);
                updatedWeapons.Add(activeWeapon);
                if (activeWeapon.ComponentType == FO_ShipComponentType.Tractor_Beam) {
                    FireTractorBeam(activeWeapon as FO_Weapon_TractorBeam);
                }
            }
        }

        // INACTIVE WEAPONS
        foreach (FO_Weapon weapon in _weapons) {
            // The set records weapons fired this frame so they are spared from CeaseFire.
            if (updatedWeapons.Contains(weapon)) { continue; }
            weapon.CeaseFire();
        }
    }

    /// <summary>
    /// Checks targets in order: free part, then component, then voxel. Parts and components start
    /// the Collect animation, which destroys them at its end. Voxels are mined a little each frame
    /// instead.
    /// </summary>
    private void FireTractorBeam(FO_Weapon_TractorBeam tractorBeam) {
        if (tractorBeam.CanCollect(this)) {
            if (tractorBeam.TargetPart != null) {
                // The part leaves the free-parts list at once, while its GameObject is destroyed
                // only after the 1.5 second animation.
                FO_InstanceData.Instance.FreeParts.Remove(tractorBeam.TargetPart);
                CX_EventSystem.ThrowEvent(new FO_CollectionEvent(tractorBeam.TargetPart));
                StartCoroutine(Collect(tractorBeam, tractorBeam.TargetPart, 1.5f));
            } else if (tractorBeam.TargetComponent != null) {
                CX_EventSystem.ThrowEvent(new FO_CollectionEvent(tractorBeam.TargetComponent));
                StartCoroutine(Collect(tractorBeam, tractorBeam.TargetComponent, 1.5f));
            } else if (tractorBeam.TargetVoxelManager != null) {
                var voxel = tractorBeam.TargetVoxelManager.FindClosestVoxel(tractorBeam.transform.position);
                var healthBefore = voxel.NormalizedHealth * voxel.MaxHealth;
                voxel.InflictDamage(tractorBeam.CollectionRate * Time.deltaTime, false);
                var healthAfter = voxel.NormalizedHealth * voxel.MaxHealth;

                // Resource is counted per two health points crossed. Health 10 to 7 gives
                // ceil(5)-ceil(3.5) = 1, and 10 to 9.6 gives 5-5 = 0, so small per-frame damage
                // yields units only when a boundary is passed. Iron multiplies the count by 5.
                var minCollection = Mathf.CeilToInt(healthBefore * 0.5f) - Mathf.CeilToInt(healthAfter * 0.5f);
                if (voxel.VoxelType == FO_MinableVoxelType.Iron) {
                    minCollection *= 5;
                }
                CX_EventSystem.ThrowEvent(new FO_CollectionEvent(minCollection));
            }
        }
    }

    /// <summary>
    /// Pushes the configuration to every part, refreshes each part's submesh visibility, then
    /// applies it to every connection.
    /// </summary>
    public void SetMaterialMode(FO_PartConfiguration configuration) {
        foreach (FO_PG_ShipPart part in PartManager.Parts) {
            part.SetPartConfiguration(configuration);
            part.UpdateSubmeshVisibility();
        }
        foreach (var connection in PartManager.ConnectionPairs) {
            connection.SetPartConfiguration(configuration);
        }
    }

    /// <summary>
    /// Picks the aim point. With an on-screen enemy, it uses the point on the cursor ray at the
    /// camera-to-enemy distance. The cursor raycast point replaces it when that point's distance
    /// from the ship is smaller. With no enemy the target distance stays float.MaxValue, so the
    /// raycast point, or its 5000-unit fallback, is always used.
    /// </summary>
    private Vector3 FindClickLocation() {
        // calculate the intersection with the nearest enemy
        var target = FindTargetShip();
        var distanceToTarget = float.MaxValue;
        Vector3 closestPoint = Vector3.zero;
        if (target != null) {
            distanceToTarget = Mathf.Min(distanceToTarget, (target.transform.position - Camera.main.transform.position).magnitude);
            var ray = Camera.main.ScreenPointToRay(Input.mousePosition);
            closestPoint = ray.GetPoint(distanceToTarget);
        }

        // raycast to find distance to next object
        Vector3 raycastHitPosition = FindRaycastTarget();
        float distanceToRaycastHit = (raycastHitPosition - transform.position).magnitude;

        if (distanceToRaycastHit < distanceToTarget) {
            closestPoint = raycastHitPosition;
            distanceToTarget = distanceToRaycastHit;
        }
        return closestPoint;
    }

    /// <summary>
    /// Chooses the enemy closest to the cursor in 2D viewport space. Enemies whose viewport x or y
    /// leaves 0..1 are skipped, and depth is zeroed so distance from the camera does not count.
    /// Returns null when none qualify.
    /// </summary>
    private FO_EnemyShip FindTargetShip() {
        float distanceMetric = 0;
        float minDistanceMetric = float.MaxValue;
        FO_EnemyShip selectedTarget = null;

        Vector3 mousePositionMetric = Camera.main.ScreenToViewportPoint(Input.mousePosition);

        foreach (var ship in FO_InstanceData.Instance.Enemies) {
            Vector3 shipPos = Camera.main.WorldToViewportPoint(ship.transform.position);

            // ignore points outside the screen
            if (shipPos.x > 1 || shipPos.x < 0 || shipPos.y > 1 || shipPos.y < 0) {
                continue;
            }
            shipPos.z = 0;
            distanceMetric = (shipPos - mousePositionMetric).magnitude;
            if (distanceMetric < minDistanceMetric) {
                minDistanceMetric = distanceMetric;
                selectedTarget = ship;
            }
        }

        return selectedTarget;
    }

    /// <summary>
    /// Collision detection on the ship's rigidbody is turned off for the raycast and restored on
    /// both return paths. A miss returns the point 5000 units along the cursor ray.
    /// </summary>
    private Vector3 FindRaycastTarget() {
        ShipRigidBody.detectCollisions = false;
        Ray ray = Camera.main.ScreenPointToRay(Input.mousePosition);
        RaycastHit hit = new RaycastHit();
        if (Physics.Raycast(ray, out hit, Mathf.Infinity, _clickableLayer)) {
            ShipRigidBody.detectCollisions = true;
            return hit.point;
        }

        ShipRigidBody.detectCollisions = true;
        return ray.GetPoint(5000.0f);
    }

    /// <summary>
    /// Updates the parts' velocities and rotations based on inputs
    /// </summary>
    protected virtual void UpdateMovement() {

        // Q rolls toward local left and E toward local right; E wins when both are held. With
        // neither, the current up is kept, which UpdateRollTorque reads as local up and ignores.
        Vector3 desiredUpDirection = Vector3.zero;
        if (Input.GetKey(KeyCode.Q)) {
            desiredUpDirection = -transform.right;
        }
        if (Input.GetKey(KeyCode.E)) {
            desiredUpDirection = transform.right;
        }
        if (desiredUpDirection.sqrMagnitude == 0) {
            desiredUpDirection = transform.up;
        }

        bool boostRequested = false;
        var desiredLookDirection = UpdateLookDirection_Mouse();
        var desiredMoveDirection = UpdateMovementDirection_Keys(out boostRequested);

        // Holding Shift multiplies speeds, forces and thruster visuals by 1.5.
        UpdateMovement(desiredMoveDirection, desiredLookDirection, desiredUpDirection, boostRequested ? 1.5f : 1.0f);
    }

    /// <summary>
    /// Updates the velocity in a desired direction and turns the ship to face a given direction.
    /// </summary>
    /// <param name="desiredDirection">The direction between (-1,0,0) and (1,1,1)</param>
    protected void UpdateMovement(Vector3 desiredDirection, Vector3 desiredLookDirection, Vector3 desiredUpDirection, float boost = 1) {
        // Both values are zero until InitializeRigidbody runs, so nothing moves before
        // registration or with massless parts.
        if (MomentOfIntertia == 0 || Mass == 0) { return; }

        // Usages are rebuilt from zero every frame; the three solvers below only ever raise them
        // with Max.
        foreach (var usage in _storedUsages) {
            usage.Usage = 0;
        }
        // Order matters. UpdateTorque assigns the rigidbody angular velocity and UpdateRollTorque
        // adds to it, so roll must come after torque or it would be overwritten.
        UpdateForce(transform.InverseTransformDirection(desiredDirection), _storedUsages, boost);
        UpdateTorque(transform.InverseTransformDirection(desiredLookDirection), _storedUsages);
        UpdateRollTorque(transform.InverseTransformDirection(desiredUpDirection), _storedUsages);

        Quaternion rotation = Quaternion.LookRotation(transform.InverseTransformDirection(desiredLookDirection));
        float slerpAmountDeg;
        Vector3 rotationAxis;
        rotation.ToAngleAxis(out slerpAmountDeg, out rotationAxis);
        rotationAxis.Normalize();

        float thrust = 0.0f;
        foreach (var usage in _storedUsages) {
            // Per thruster: half of how well its exhaust opposes the move direction, plus half of
            // how well its torque matches the turn axis, times boost, plus half its solver usage,
            // clamped to 0..1. For example, full alignment, no torque and boost 1.5 give 0.75;
            // with usage 0.4 that becomes 0.95.
            thrust = Mathf.Max(0, Vector3.Dot(desiredDirection, -usage.Core.transform.forward));
            thrust += Mathf.Clamp01(Vector3.Dot(rotationAxis, usage.Core.CalculatedTorque.normalized));
            thrust *= 0.5f;
            thrust *= boost;
            thrust += (usage.Usage * 0.5f);
            thrust = Mathf.Clamp01(thrust);
            usage.Core.UpdateThrusterVisual(thrust, boost > 1.0f, false);
        }
    }

    /// <summary>
    /// Updates the movement force which should be applied in the current frame due to WASD keys.
    /// </summary>
    /// <param name="desiredLocalMoveDirection">Desired movement direction in local space.</param>
    private void UpdateForce(Vector3 desiredLocalMoveDirection, List<FO_ThrusterUsage> thrusterUsage, float boost) {

        // Solves each local axis separately and writes the new velocity straight onto the
        // rigidbody rather than adding a force.
        Vector3 currentLocalVelocity = transform.InverseTransformVector(ShipRigidBody.velocity);

        var energyFactor = Energy.Engine / MaxEnergy.Engine;
        var currentMinSpeed = (FO_GameData.Instance.Ship_Speed_MinMax * energyFactor);
        var minAcceleration = Mass * (currentMinSpeed / FO_GameData.Instance.Ship_MaxDecelerationTime);

        Vector3 localVelocity = transform.InverseTransformVector(ShipRigidBody.velocity);
        // Each axis input is snapped to -1, 0 or 1 with a 0.01 dead zone, so W+D, normalized to
        // (0.707, 0, 0.707), asks for full speed on both x and z.
        Vector3 localForceThisFrame = new Vector3() {
            x = FindForceThisFrame(
                Vector3.right,
                Mathf.Abs(desiredLocalMoveDirection.x) < 0.01f ? 0 : Mathf.Sign(desiredLocalMoveDirection.x),
                currentLocalVelocity,
                thrusterUsage, boost),
            y = FindForceThisFrame(
                Vector3.up, Mathf.Abs(desiredLocalMoveDirection.y) < 0.01f ? 0 : Mathf.Sign(desiredLocalMoveDirection.y),
                currentLocalVelocity,
                thrusterUsage, boost),
            z = FindForceThisFrame(
                Vector3.forward,
                Mathf.Abs(desiredLocalMoveDirection.z) < 0.01f ? 0 : Mathf.Sign(desiredLocalMoveDirection.z),
                currentLocalVelocity,
                thrusterUsage, boost)
        };

        // Converts each axis force to a velocity change over this frame: deltaV = F * dt / Mass.
        Vector3 deltaV = localForceThisFrame * (Time.deltaTime * MassInv);
        Vector3 desiredVelocity = currentLocalVelocity + deltaV;
        ShipRigidBody.velocity = transform.TransformVector(desiredVelocity);
        // The player's ship reports its acceleration (world, per second) for the G-force effect, as
        // a share of the guaranteed one (minimum top speed reached within the deceleration time).
        if (IsPlayerShip()) {
            CX_EventSystem.ThrowEvent(new FO_PlayerShipUpdate(this) {
                Acceleration = transform.TransformDirection(localForceThisFrame * MassInv),
                AccelerationPercentage = Mathf.Clamp01(localForceThisFrame.magnitude * MassInv * FO_GameData.Instance.Ship_MaxDecelerationTime / FO_GameData.Instance.Ship_Speed_MinMax),
            });
        }
    }

    /// <summary>
    /// The movement manager's top speed in the direction, raised to at least minMaximumSpeed.
    /// </summary>
    private float FindMaxSpeedInDirection(Vector3 direction, float minMaximumSpeed) {
        var maxSpeed = _movementMangager.FindMaxSpeed(direction);
        maxSpeed = Mathf.Max(maxSpeed, minMaximumSpeed);
        return maxSpeed;
    }

    /// <summary>
    /// Returns the signed force along one local axis for this frame. Target speed is zero without
    /// input; otherwise it is the larger of the energy-scaled minimum speed and the manager's top
    /// speed, both times boost. Braking covers no input, a direction reversal or overspeed.
    /// Mathf.Sign(0) is 1, so pressing a key from rest takes the engine branch.
    /// </summary>
    private float FindForceThisFrame(Vector3 axis, float desiredAxisDirection, Vector3 existingVelocity, List<FO_ThrusterUsage> thrusterUsage, float boost) {
        var energyFactor = (Energy.Engine / MaxEnergy.Engine);
        var currentMinSpeed = (FO_GameData.Instance.Ship_Speed_MinMax * energyFactor) * boost;

        // NATURAL DECELERATION
        float desiredSpeed = 0;
        if (desiredAxisDirection == 0) {
            desiredSpeed = 0; // try to make speed as close to 0 as possible
        } else {
            var maxSpeed = _movementMangager.FindMaxSpeed(axis * desiredAxisDirection) * boost;
            desiredSpeed = desiredAxisDirection * Mathf.Max(currentMinSpeed,maxSpeed);
        }

        var existingSpeed = Vector3.Dot(existingVelocity, axis);
        var needsAcceleration = desiredAxisDirection == 0 || Mathf.Sign(desiredAxisDirection) != Mathf.Sign(existingSpeed) || Mathf.Abs(desiredSpeed) < Mathf.Abs(existingSpeed);

        var deltaV = desiredSpeed - existingSpeed;
        // The force that would reach desiredSpeed in exactly one frame; capping with Min below
        // keeps the result from asking for more than that.
        var requiredAcceleration = Mathf.Abs(Mass * (Mathf.Abs(deltaV) / Time.deltaTime));


        var possibleAcceleration = 0f;
        var acceleration = 0f;
        if (needsAcceleration) {

            // Braking force grows with current speed. For example, Mass 10, Ship_Speed_Max 50 and
            // A=5 give a base of 100; at speed 25 the factor is 0.5 and the force becomes 100 +
            // 3*100*1.5 = 550.
            var speedFactor = Mathf.Abs(existingSpeed) / FO_GameData.Instance.Ship_Speed_Max;
            possibleAcceleration = (Mass * (FO_GameData.Instance.Ship_Speed_Max / _decelerationFactorA)) ;
            possibleAcceleration += _decelerationFactorC * possibleAcceleration *( _decelerationFactorB * speedFactor);

            var minDeltaV = (Mass * (currentMinSpeed / FO_GameData.Instance.Ship_MaxDecelerationTime));
            // The force never drops below what reaches the minimum speed within
            // Ship_MaxDecelerationTime, even when engine energy scales the other term toward zero.
            var minAcceleration = Mathf.Max(minDeltaV, possibleAcceleration * energyFactor);

            acceleration = Mathf.Min(requiredAcceleration, minAcceleration) * Mathf.Sign(deltaV) * boost;
        }

        // REQUIRES ACCELERATION BY ENGINES
        else {
            var axisDirection = axis * Mathf.Sign(deltaV);
            // Asks the manager how much engine force points along this axis, in the sign needed to
            // close deltaV.
            FO_ShipMovementEvaluation evaluation = _movementMangager.FindForceInDirection(axisDirection, false);

            possibleAcceleration = evaluation.Force;

            var minDeltaV = (Mass * (currentMinSpeed / FO_GameData.Instance.Ship_MaxDecelerationTime));
            var minAcceleration = Mathf.Max(minDeltaV, possibleAcceleration * energyFactor);

            acceleration = Mathf.Min(requiredAcceleration, minAcceleration) * Mathf.Sign(deltaV) * boost;

            // The share of the evaluated maximum force actually used scales that evaluation's
            // per-thruster usage. For example, a 300 force out of 600 available halves each
            // thruster's usage.
            var usagePerc = (evaluation.Force > 0) ? Mathf.Clamp01(Mathf.Abs(acceleration) / evaluation.Force) : 0;
            for (int i = 0; i < thrusterUsage.Count; ++i) {
                thrusterUsage[i].Usage = Mathf.Max(thrusterUsage[i].Usage, Mathf.Clamp01(evaluation.ThrusterUsage[i].Usage * usagePerc));
            }
        }

        return acceleration;
    }

    /// <summary>
    /// Turns the nose toward the local look direction. The turn angle and axis come from
    /// LookRotation. Desired angular speed ramps linearly up to the capped maximum at 90 degrees,
    /// so 45 degrees off with a 180 deg/s cap asks for 90 deg/s. The current spin along the axis is
    /// subtracted, and the sign of the rest picks acceleration toward or against the axis.
    /// </summary>
    private void UpdateTorque(Vector3 desiredLocalLookDirection, List<FO_ThrusterUsage> thrusterUsage) {

        // find direction and create thrusters
        float desiredUsage = 0.0f;
        FO_ShipMovementEvaluation evaluation = null;
        float brakeUsage = 0.0f;
        FO_ShipMovementEvaluation brakeEvaluation = null;

        // calculate slerp for lookRotation
        Quaternion rotation = Quaternion.LookRotation(desiredLocalLookDirection);
        float slerpAmountDeg;
        Vector3 rotationAxis;
        rotation.ToAngleAxis(out slerpAmountDeg, out rotationAxis);
        rotationAxis.Normalize();

        Vector3 currentRotationalVelocity = _localRotationalVelocity;
        float minAngularSpeed = FO_GameData.Instance.Ship_RotationSpeed_MinMax;

        // try to match as closely as possible to desiredAngularSpeed
        var maxAngularSpeedInCurrentDirection = _movementMangager.FindMaxAngularSpeed(rotationAxis);
        // The manager's angular speed about this axis is kept between Ship_RotationSpeed_MinMax
        // and Ship_RotationSpeed_Max.
        maxAngularSpeedInCurrentDirection = Mathf.Max(maxAngularSpeedInCurrentDirection, minAngularSpeed);
        maxAngularSpeedInCurrentDirection = Mathf.Min(maxAngularSpeedInCurrentDirection, FO_GameData.Instance.Ship_RotationSpeed_Max);

        var currentDesiredAngularSpeed = Mathf.Clamp01(slerpAmountDeg / 90.0f) * maxAngularSpeedInCurrentDirection;

        var desiredAngularVelocity = rotationAxis * Mathf.Min(maxAngularSpeedInCurrentDirection, currentDesiredAngularSpeed);
        var existingAngularVelocity = Vector3.Dot(_localRotationalVelocity, rotationAxis);
        var existingAngularVelocityAxis = rotationAxis * existingAngularVelocity;

        desiredAngularVelocity -= existingAngularVelocityAxis;

        if (Vector3.Dot(desiredAngularVelocity, rotationAxis) > 0) {
            // evaluate current use
            evaluation = _movementMangager.FindTorqueInDirection(rotationAxis);
            // A floor that guarantees reaching the minimum angular speed within one frame, even
            // with weak thrusters.
            float minAngularAcceleration = MomentOfIntertia * (minAngularSpeed / Time.deltaTime);
            float maxAngularAcceleration = Mathf.Max(evaluation.Force, minAngularAcceleration);
            float angularAcceleration = MomentOfIntertia * (desiredAngularVelocity.magnitude / Time.deltaTime);
            float assignedAngularAcceleration = Mathf.Min(maxAngularAcceleration, angularAcceleration);

            Vector3 desiredAngularAcceleration = rotationAxis * (assignedAngularAcceleration * MomentOfIntertiaInv * Time.deltaTime);
            currentRotationalVelocity += desiredAngularAcceleration;

            desiredUsage = evaluation.Force > 0 ? (assignedAngularAcceleration / evaluation.Force) : 0;
        } else {
            // evaluate current use
            evaluation = _movementMangager.FindTorqueInDirection(-rotationAxis);

            float minAngularAcceleration = MomentOfIntertia * (FO_GameData.Instance.Ship_RotationSpeed_MinMax / Time.deltaTime);
            float maxAngularAcceleration = Mathf.Max(evaluation.Force, minAngularAcceleration);
            float angularAcceleration = MomentOfIntertia * (desiredAngularVelocity.magnitude / Time.deltaTime);
            float assignedAngularAcceleration = Mathf.Min(maxAngularAcceleration, angularAcceleration);

            Vector3 desiredAngularAcceleration = -rotationAxis * (assignedAngularAcceleration * MomentOfIntertiaInv * Time.deltaTime);
            currentRotationalVelocity += desiredAngularAcceleration;

            desiredUsage = evaluation.Force > 0 ? (assignedAngularAcceleration / evaluation.Force) : 0;
        }

        // update desired rotation angle
        // determine whether the ship needs to turn or just needs to turn off rotation
        var newEulerAngles = currentRotationalVelocity.normalized * (currentRotationalVelocity.magnitude - Vector3.Dot(currentRotationalVelocity, rotationAxis));
        var deccelerationMaxSpeed = _movementMangager.FindMaxSpeed(newEulerAngles.normalized);
        // Damping time scales with the remaining spin. For example, a remainder of 20 against a
        // max of 40 and a 0.5 s limit gives 0.25 s, so 80 deg/s² is required and 1.6 degrees/s are
        // removed at dt 0.02, never more than 20.
        var desiredDeccelerationTime = Mathf.Clamp01(newEulerAngles.magnitude / deccelerationMaxSpeed) * FO_GameData.Instance.Ship_MaxAngularDecelerationTime;

        if (desiredDeccelerationTime > 0) {
            var requiredAngularAcceleration = newEulerAngles.magnitude / desiredDeccelerationTime;
            var assignedDeccelerationAcceleration = Math.Min(requiredAngularAcceleration * Time.deltaTime, newEulerAngles.magnitude);
            currentRotationalVelocity -= newEulerAngles.normalized * assignedDeccelerationAcceleration;

            brakeEvaluation = _movementMangager.FindTorqueInDirection(-newEulerAngles.normalized);
            brakeUsage = brakeEvaluation.Force > 0 ? Mathf.Clamp01(requiredAngularAcceleration * MomentOfIntertia / brakeEvaluation.Force) : 0;
        }

        // The steering evaluation is always set by this point; brake usage is added to it when
        // damping ran.
        if (brakeEvaluation != null) {
            for (int i = 0; i < thrusterUsage.Count; ++i) {
                thrusterUsage[i].Usage = Mathf.Max(thrusterUsage[i].Usage, Mathf.Clamp01(evaluation.ThrusterUsage[i].Usage * desiredUsage + brakeEvaluation.ThrusterUsage[i].Usage * brakeUsage));
            }
        } else {
            for (int i = 0; i < thrusterUsage.Count; ++i) {
                thrusterUsage[i].Usage = Mathf.Max(thrusterUsage[i].Usage, Mathf.Clamp01(evaluation.ThrusterUsage[i].Usage * desiredUsage));
            }
        }

        _localRotationalVelocity = currentRotationalVelocity;
        // The local velocity is kept in degrees; the rigidbody takes world-space radians, hence
        // the TransformVector and PI/180.
        ShipRigidBody.angularVelocity = transform.TransformVector(_localRotationalVelocity) * Mathf.PI / 180.0f;

        // Predicts the facing after half of the current spin applied for TimeToStopRotating
        // seconds.
        var deltaRotation = Quaternion.Euler(_localRotationalVelocity * 0.5f * TimeToStopRotating);
        _directionAfterRotation = deltaRotation * transform.forward;
    }

    /// <summary>
    /// Rolls toward the Q/E up direction. Local up means no roll, and the method returns at once.
    /// Q/E give local left or right, so the cross product with up is unit length along the forward
    /// axis and the angle is 90 degrees. That requests the full capped roll speed.
    /// </summary>
    private void UpdateRollTorque(Vector3 desiredLocalUpDirection, List<FO_ThrusterUsage> thrusterUsage) {
        if (desiredLocalUpDirection == Vector3.up) { return; }

        // find direction and create thrusters
        float desiredUsage = 0.0f;
        FO_ShipMovementEvaluation evaluation = null;
        float brakeUsage = 0.0f;
        FO_ShipMovementEvaluation brakeEvaluation = null;

        // calculate slerp for lookRotation
        var rotationAxis = Vector3.Cross(Vector3.up, desiredLocalUpDirection);
        var slerpAmountDeg = Vector3.Angle(Vector3.up, desiredLocalUpDirection);

        var existingAngularVelocity = Vector3.Dot(_localRotationalVelocity, rotationAxis);
        var existingAngularVelocityAxis = rotationAxis * existingAngularVelocity;
        // Works only with the spin about the roll axis and adds just its change to the rigidbody
        // at the end. Because of this, the pitch and yaw set by UpdateTorque are kept, and
        // _localRotationalVelocity is not updated here.
        Vector3 currentRotationalVelocity = existingAngularVelocityAxis;
        float minAngularSpeed = FO_GameData.Instance.Ship_RotationSpeed_MinMax;

        // try to match as closely as possible to desiredAngularSpeed
        var maxAngularSpeedInCurrentDirection = _movementMangager.FindMaxAngularSpeed(rotationAxis);
        maxAngularSpeedInCurrentDirection = Mathf.Max(maxAngularSpeedInCurrentDirection, minAngularSpeed);
        maxAngularSpeedInCurrentDirection = Mathf.Min(maxAngularSpeedInCurrentDirection, FO_GameData.Instance.Ship_RotationSpeed_Max);

        var currentDesiredAngularSpeed = Mathf.Clamp01(slerpAmountDeg / 90.0f) * maxAngularSpeedInCurrentDirection;
        var desiredAngularVelocity = rotationAxis * Mathf.Min(maxAngularSpeedInCurrentDirection, currentDesiredAngularSpeed);

        desiredAngularVelocity -= existingAngularVelocityAxis;

        // Any non-zero gap accelerates toward the desired roll spin; unlike UpdateTorque there is
        // no separate branch for slowing down.
        if (desiredAngularVelocity.sqrMagnitude > 0) {
            // evaluate current use
            evaluation = _movementMangager.FindTorqueInDirection(desiredAngularVelocity.normalized);
            float minAngularAcceleration = MomentOfIntertia * (minAngularSpeed / Time.deltaTime);
            float maxAngularAcceleration = Mathf.Max(evaluation.Force, minAngularAcceleration);
            float angularAcceleration = MomentOfIntertia * (desiredAngularVelocity.magnitude / Time.deltaTime);
            float assignedAngularAcceleration = Mathf.Min(maxAngularAcceleration, angularAcceleration);

            Vector3 desiredAngularAcceleration = desiredAngularVelocity.normalized * (assignedAngularAcceleration * MomentOfIntertiaInv * Time.deltaTime);
            currentRotationalVelocity += desiredAngularAcceleration;

            desiredUsage = evaluation.Force > 0 ? (assignedAngularAcceleration / evaluation.Force) : 0;
        }

        // update desired rotation angle
        // determine whether the ship needs to turn or just needs to turn off rotation
        var newEulerAngles = currentRotationalVelocity.normalized * (currentRotationalVelocity.magnitude - Vector3.Dot(currentRotationalVelocity, rotationAxis));
        var deccelerationMaxSpeed = _movementMangager.FindMaxSpeed(newEulerAngles.normalized);
        var desiredDeccelerationTime = Mathf.Clamp01(newEulerAngles.magnitude / deccelerationMaxSpeed) * FO_GameData.Instance.Ship_MaxAngularDecelerationTime;

        if (desiredDeccelerationTime > 0) {
            var requiredAngularAcceleration = newEulerAngles.magnitude / desiredDeccelerationTime;
            var assignedDeccelerationAcceleration = Math.Min(requiredAngularAcceleration * Time.deltaTime, newEulerAngles.magnitude);
            currentRotationalVelocity -= newEulerAngles.normalized * assignedDeccelerationAcceleration;

            brakeEvaluation = _movementMangager.FindTorqueInDirection(-newEulerAngles.normalized);
            brakeUsage = brakeEvaluation.Force > 0 ? Mathf.Clamp01(requiredAngularAcceleration * MomentOfIntertia / brakeEvaluation.Force) : 0;
        }

        if (brakeEvaluation != null) {
            for (int i = 0; i < thrusterUsage.Count; ++i) {
                // Evaluation may still be null when no roll acceleration was needed, so it counts
                // as zero usage.
                thrusterUsage[i].Usage = Mathf.Max(thrusterUsage[i].Usage, Mathf.Clamp01((evaluation == null ? 0 : evaluation.ThrusterUsage[i].Usage * desiredUsage) + brakeEvaluation.ThrusterUsage[i].Usage * brakeUsage));
            }
        } else if (evaluation != null) {
            for (int i = 0; i < thrusterUsage.Count; ++i) {
                thrusterUsage[i].Usage = Mathf.Max(thrusterUsage[i].Usage, Mathf.Clamp01(evaluation.ThrusterUsage[i].Usage * desiredUsage));
            }
        }

        ShipRigidBody.angularVelocity += transform.TransformVector(currentRotationalVelocity - existingAngularVelocityAxis) * Mathf.PI / 180.0f;
    }

    /// <summary>
    /// Determines the desired movement direction.
    /// </summary>
    /// <param name="boostRequested">Is True, when player wants to boost.</param>
    /// <returns>The participating axes</returns>
    protected virtual Vector3 UpdateMovementDirection_Keys(out bool boostRequested) {
        // While the exit panel is open, movement input and boost are ignored and the ship brakes
        // toward rest.
        if (FO_ExitMenu.Instance.ExitPanelActive) {
            boostRequested = false;
            return Vector3.zero;
        }

        boostRequested = Input.GetKey(KeyCode.LeftShift) || Input.GetKey(KeyCode.RightShift);
        Vector3 direction = Vector3.zero;

        // Opposite keys cancel (A/D, C/Space, S/W). Normalizing makes diagonals unit length and
        // leaves no input as the zero vector.
        if (Input.GetKey(KeyCode.A)) {
            direction -= transform.right;
        }
        if (Input.GetKey(KeyCode.D)) {
            direction += transform.right;
        }
        if (Input.GetKey(KeyCode.C)) {
            direction -= transform.up;
        }
        if (Input.GetKey(KeyCode.Space)) {
            direction += transform.up;
        }
        if (Input.GetKey(KeyCode.S)) {
            direction -= transform.forward;
        }
        if (Input.GetKey(KeyCode.W)) {
            direction += transform.forward;
        }

        return direction.normalized;
    }

    /// <summary>
    /// Determines the desired look direction.
    /// </summary>
    protected virtual Vector3 UpdateLookDirection_Mouse() {
        // With the cursor over an inventory panel or the exit menu, the look direction is the
        // current forward, so the ship stops turning.
        if (FO_Inventory.Instance.IsMouseOverPanel() || FO_ExitMenu.Instance.ExitPanelActive) {
            return transform.TransformDirection(Vector3.forward);
        }

        var halfScreenWidth = Camera.main.pixelWidth * 0.5f;
        var halfScreenHeight = Camera.main.pixelHeight * 0.5f;

        // Cursor offset from screen center in pixels, clamped to half the screen so the ellipse
        // root below stays real.
        var ovalX = Mathf.Clamp(Input.mousePosition.x - Camera.main.pixelWidth * 0.5f, -halfScreenWidth, halfScreenWidth);
        var ovalY = Mathf.Clamp(Input.mousePosition.y - Camera.main.pixelHeight * 0.5f, -halfScreenHeight, halfScreenHeight);

        // Yaw is the angle between up and the vector (pixel offset, ellipse depth). For example,
        // on a 1920-wide screen a 100 px offset gives a depth of about 0.0995 and an angle of
        // about 89.9 degrees, while a zero offset gives 0.
        var pointOnOvalZ = Mathf.Sqrt((1 - (ovalX * ovalX) / (halfScreenWidth * halfScreenWidth)) * (_ovularCameraDepth * _ovularCameraDepth));
        var angleYaw = Mathf.Sign(ovalX) * Vector2.Angle(Vector2.up, new Vector2(ovalX, pointOnOvalZ));

        pointOnOvalZ = Mathf.Sqrt((1 - (ovalY * ovalY) / (halfScreenHeight * halfScreenHeight)) * (_ovularCameraDepth * _ovularCameraDepth));
        // Pitch uses the negated vertical sign, so a cursor above center gives negative Euler X,
        // which tilts forward upward.
        var anglePitch = Mathf.Sign(-ovalY) * Vector2.Angle(Vector2.up, new Vector2(ovalY, pointOnOvalZ));

        var offsetRotation = Quaternion.Euler(anglePitch, angleYaw, 0);
        return transform.TransformDirection(offsetRotation * Vector3.forward);
    }
    #endregion


    /// <summary>
    /// Runs once, from the first Update after building ends; it registers components before
    /// switching parts to the Travel look.
    /// </summary>
    private void OnBuildCompleted() {
        RegisterComponents();
        SetMaterialMode(FO_PartConfiguration.Travel);
    }

    /// <summary>
    /// Recalculates the energy for the current ship
    /// </summary>
    public void BuildSystem_UpdateShip() {
        _tempEnergy = _tempCalculatedEnergy;
        InitializeEngines();
        InitializeWeapons();
        InitializeRigidbody();
    }

    /// <summary>
    /// Recalculates the current properties of this ship
    /// </summary>
    public void RegisterComponents() {
        _recalculateBounds = true;
        _componentsRegistered = true;
        _tempEnergy = _tempCalculatedEnergy;
        InitializeTriggerColliders();
        InitializePhysicsColliders();
        InitializeEngines();
        InitializeWeapons();
        InitializeRigidbody();
        _movementMangager = new FO_ShipMovementManager(this, TEMP_GravDevice);
    }

    /// <summary>
    /// Each component manager recalculates its stats before its thrusters are read. The max engine
    /// energy is the total thrust energy, floored at 1, so a ship without thrusters still gets a
    /// divisor of 1.
    /// </summary>
    private void InitializeEngines() {
        _engineCores.Clear();
        foreach (var part in PartManager.Parts) {
            foreach (var componentManager in part.ComponentManagers) {
                componentManager.RecalculateComponentStats();
                _engineCores.AddRange(componentManager.Thrusters);
            }
        }

        Vector3 totalForce = Vector3.zero;
        Vector3 totalTorque = Vector3.zero;
        float totalRequiredEnergy = 0;

        _storedUsages.Clear();
        foreach (var core in _engineCores) {
            totalForce += core.CalculatedForce;
            totalTorque += core.CalculatedTorque;
            totalRequiredEnergy += core.EnergyRequired_Thrust;
            _storedUsages.Add(new FO_ThrusterUsage() { Core = core, Usage = 0 });
        }

        this._maxEnergyRequirements.Engine = Mathf.Max(1, totalRequiredEnergy);
    }

    private void InitializeWeapons() {
        _weapons.Clear();
        foreach (var part in PartManager.Parts) {
            foreach (var componentManager in part.ComponentManagers) {
                foreach (var weapon in componentManager.Weapons) {
                    _weapons.Add(weapon);
                }
            }
        }
    }

    /// <summary>
    /// Each part is treated as a solid sphere whose radius is the average of its mesh extents,
    /// adding 0.4*m*r². A part of mass 2 with extents (1,1,1) adds 0.8. With no parts, mass stays 0
    /// and UpdateMovement does nothing.
    /// </summary>
    private void InitializeRigidbody() {

        float totalMomentOfIntertia = 0;
        float totalMass = 0;
        float maxDistance = 0;
        float size = 0;

        Vector3 meshBounds = Vector3.zero;
        foreach (var part in PartManager.Parts) {

            meshBounds = part.Filter.mesh.bounds.extents;
            size = (meshBounds.z + meshBounds.y + meshBounds.x) / 3;
            maxDistance = Mathf.Max(maxDistance, part.transform.localPosition.magnitude + size);

            totalMass += part.Stats.Mass;
            totalMomentOfIntertia += (0.4f * part.Stats.Mass * size * size);
        }

        ShipRigidBody.mass = totalMass;
        Mass = totalMass;
        MassInv = 1.0f / totalMass;
        MomentOfIntertia = totalMomentOfIntertia;
        MomentOfIntertiaInv = 1.0f / totalMomentOfIntertia;
    }

    /// <summary>
    /// Collects every trigger collider found under the ship.
    /// </summary>
    private void InitializeTriggerColliders() {
        _triggerColliders.Clear();
        Collider[] colliders = GetComponentsInChildren<Collider>();
        foreach (var c in colliders) {
            if (c.isTrigger) {
                _triggerColliders.Add(c);
            }
        }
    }

    private void InitializePhysicsColliders() {
        // Old colliders under the parent are destroyed first. The part manager's physics colliders
        // are then moved under it and given the ship's layer.
        CX_Utility.DestroyChildren(_colliderParent);
        _physicsColliders = PartManager.GetPhysicsColliders();
        foreach (var c in _physicsColliders) {
            c.transform.SetParent(_colliderParent);
            c.gameObject.layer = gameObject.layer;
        }
    }

    /// <summary>
    /// Idempotent: the first call marks the ship destroyed and starts the child destruction
    /// manager; later calls do nothing.
    /// </summary>
    public virtual void StartDestroy() {
        if (!_isDestroyed) {
            _isDestroyed = true;
            GetComponentInChildren<FO_DestructionManager>().StartDestruction();
        }
    }

    internal void SetCollidersActive(bool active) {
        // Disabling makes the body kinematic and turns off collision detection, as well as every
        // collider under _colliderParent.
        ShipRigidBody.isKinematic = !active;
        ShipRigidBody.detectCollisions = active;
        var colliders = _colliderParent.GetComponentsInChildren<Collider>();
        foreach (var c in colliders) {
            c.enabled = active;
        }
    }

    private void EnableTriggerColliders(bool enable) {
        foreach (var c in _triggerColliders) {
            c.enabled = enable;
        }
    }

    public Vector3 Position() {
        if (_isDestroyed) { return Vector3.zero; }
        return transform.position;
    }

    /// <summary>
    /// Union of the world-space bounds of the colliders under _colliderParent; with none, a
    /// zero-size box at the ship's position.
    /// </summary>
    public Bounds CalculateBounds() {
        var colliders = _colliderParent.GetComponentsInChildren<Collider>();
        if (colliders.Length == 0) { return new Bounds(transform.position, Vector3.zero); }

        var bounds = colliders[0].bounds;
        for (int i = 1; i < colliders.Length; i++) {
            bounds.Encapsulate(colliders[i].bounds);
        }
        return bounds;
    }

    public virtual void RebuildAll() {
        // Forwards -1 as the part manager's rebuild argument.
        PartManager.RebuildAll(-1);
    }

    /// <summary>
    /// Shrinks the item and pulls it toward the beam, then destroys it. The beam is disabled for
    /// the duration. alpha runs from 1 toward 0. At half time, SmoothStep of 0.5 is 0.5, so the
    /// item is at half scale and midway between its start and the beam.
    /// </summary>
    public static IEnumerator Collect(FO_Weapon_TractorBeam beam, FO_BuilderSelectable item, float time = 1.5f) {
        float timeLeft = time;
        float alpha = 1;
        var startScale = item.transform.localScale;
        var startPos = item.transform.position;
        float startDistance = (beam.transform.position - item.transform.position).magnitude;

        beam.enabled = false;
        while (timeLeft > 0) {
            yield return new WaitForEndOfFrame();
            alpha = timeLeft / time;
            timeLeft -= Time.deltaTime;

            item.transform.localScale = startScale * Mathf.SmoothStep(0, 1, alpha);
            item.transform.position = Vector3.Lerp(beam.transform.position, startPos, Mathf.SmoothStep(0, 1, alpha));
        }
        beam.enabled = true;
        GameObject.Destroy(item.gameObject);
    }

    private void OnCollisionEnter(Collision collision) {
        // Plays the profile resolved in Start on every collision, whatever was hit.
        FO_AudioManager_SFX.Instance.Play(_audioProfile,transform);
    }
}
