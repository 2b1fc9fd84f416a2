/*
 * A single minable voxel tracks its health as a 0 to 1 fraction, turns damage into mass-based
 * reports for subscribers, and replaces itself with a destruction effect when health runs out.
 * Callers subscribe to OnDamaged and OnDestroy, may call SetRandomHealth and SetColliderShape, and
 * then feed hits through InflictDamage. Each report carries the mass lost since the last one,
 * which _storedNormalizedHealth tracks. Awake must run before the collider is used, and Start
 * fetches three rock damage sound profiles from the audio manager singleton by serialized index.
 * FO_MinableVoxelVert and FO_MinableVoxelIndex, whose equality rests on one rounded hash, are
 * declared here too.
 */
using System.Collections.Generic;
using System;
using UnityEngine;

public class FO_MinableVoxel : MonoBehaviour
{
    [SerializeField]
    private float _maxHealth = 5;
    [SerializeField]
    [Range(0f, 1f)]
    private float _normalizedHealth = 1f;
    [SerializeField]
    private float _maxMass = 1f;
    [SerializeField]
    public FO_VoxelDestruction _destructionPrefab;
    /// <summary>
    /// Last normalized health reported through OnDamaged; the gap between it and _normalizedHealth
    /// is what the next report carries.
    /// </summary>
    private float _storedNormalizedHealth = 1f;
    /// <summary>
    /// Indices into the audio manager's Audio_RockDamage_Profiles, read once in Start.
    /// </summary>
    [SerializeField]
    private int _destroyedAudioIndex = 2;
    [SerializeField]
    private int _damgedAudioIndex = 1;
    [SerializeField]
    private int _damageOverTimeAudioIndex = 0;
    /// <summary>
    /// Stop time passed with the destroyed and damage-over-time sounds, but not with the impulse
    /// damage sound.
    /// </summary>
    [SerializeField]
    private float _damageAudioStopTime = 0.25f;


    #region Accessors
    public float MaxHealth
    {
        get { return _maxHealth; }
    }

    public float NormalizedHealth
    {
        get { return _normalizedHealth; }
        set { _normalizedHealth = value; }
    }

    public float MaxMass
    {
        get { return _maxMass; }
    }

    /// <summary>
    /// Remaining mass scales linearly with health; for example, max mass 2 at health 0.4 gives 0.8.
    /// </summary>
    public float Mass
    {
        get { return _maxMass * _normalizedHealth; }
    }

    private BoxCollider _collider;
    private bool _isDestructable;
    private bool _isOuterVoxel;

    public BoxCollider Collider
    {
        get { return _collider; }
    }

    public bool IsDestructable
    {
        get
        {
            return _isDestructable;
        }
        set
        {
            // Turning destructibility off also disables the collider, and this reads the collider
            // cached in Awake, so it must not be set before Awake has run.
            _isDestructable = value;
            Collider.enabled = _isDestructable;
        }
    }

    public bool IsOuterVoxel
    {
        get { return _isOuterVoxel; }
        set { _isOuterVoxel = value; }
    }

    /// <summary>
    /// Caches the BoxCollider that IsDestructable, Destroy and SetColliderShape all read.
    /// </summary>
    private void Awake()
    {
        _collider = GetComponent<BoxCollider>();
    }

    #endregion

    /// <summary>
    /// Both callbacks take an amount in mass units, and OnDestroy must have a subscriber for the
    /// voxel to be destroyed at all.
    /// </summary>
    public Action<float> OnDestroy;
    public Action<float> OnDamaged;

    private bool _destroyed = false;
    public bool IsDestroyed { get { return _destroyed; } }

    private FO_AudioProfile _audioProfile_DOT;
    private FO_AudioProfile _audioProfile_Damaged;
    private FO_AudioProfile _audioProfile_Destroyed;
    private FO_AudioSource_SFX _activeAudio;

    private FO_MinableVoxelType _voxelType;

    public FO_MinableVoxelType VoxelType { get { return _voxelType; } set { _voxelType = value; } }


    /// <summary>
    /// Catches health set before Start, such as a serialized value or one set through
    /// NormalizedHealth. It reports the drop once, then destroys silently if health is already zero
    /// or below.
    /// </summary>
    private void Start()
    {
        // All three profiles come from the audio manager singleton, so its instance must exist
        // before this Start runs.
        _audioProfile_DOT = FO_AudioManager_SFX.Instance.Audio_RockDamage_Profiles[_damageOverTimeAudioIndex];
        _audioProfile_Damaged = FO_AudioManager_SFX.Instance.Audio_RockDamage_Profiles[_damgedAudioIndex];
        _audioProfile_Destroyed = FO_AudioManager_SFX.Instance.Audio_RockDamage_Profiles[_destroyedAudioIndex];

        if (_storedNormalizedHealth != _normalizedHealth)
        {
            float difference = _storedNormalizedHealth - _normalizedHealth;

            _storedNormalizedHealth = _normalizedHealth;
            if (OnDamaged != null)
                OnDamaged(difference * _maxMass);
        }

        if (_normalizedHealth <= 0f && OnDestroy != null)
        {
            // Stored health equals current health at this point, so the value passed is that
            // health times max mass, which is zero or below.
            OnDestroy(_storedNormalizedHealth * _maxMass);

            // No sound plays here, since this path handles health that was already zero or below
            // before the first frame.
            Destroy(false);
        }
    }

    /// <summary>
    /// Sound is optional; the effect is spawned and the transform destroyed either way.
    /// </summary>
    private void Destroy(bool playAudio = true)
    {
        if (playAudio)
            FO_AudioManager_SFX.Instance.Play(_audioProfile_Destroyed, _damageAudioStopTime, transform);


        FO_VoxelDestruction destruction = Instantiate(_destructionPrefab);
        // The effect spawns at the transform position offset by the collider centre, so a reshaped
        // collider moves the effect with it.
        destruction.transform.position = transform.position + _collider.center;
        // The effect faces the voxel's own position, or the main camera when the spawn point is
        // exactly the world origin.
        destruction.transform.LookAt((transform.position + _collider.center).sqrMagnitude > 0f ? transform.position : Camera.main.transform.position);
        // Effect size follows the length of the collider's diagonal, so larger boxes give larger
        // effects.
        destruction.SetScale(_collider.size.magnitude * 0.71f);

        // Set before the transform is handed to CX_Utility.Destroy, so IsDestroyed reads true from
        // this point on.
        _destroyed = true;

        CX_Utility.Destroy(transform);
    }

    internal void InflictDamage(float damage, bool impulse)
    {
        // Impulse hits play the one-off damaged sound; continuous damage plays the
        // damage-over-time sound with the stop time.
        if (impulse)
            FO_AudioManager_SFX.Instance.Play(_audioProfile_Damaged, transform);
        else
        {
            FO_AudioManager_SFX.Instance.Play(_audioProfile_DOT, _damageAudioStopTime, transform);
        }


        // For example, max health 5 and damage 2 give 0.4; from full health that leaves 0.6 and,
        // with a max mass of 1, reports 0.4 mass.
        float normalizedDamage = damage / _maxHealth;


        // There is no clamp, so health can drop below zero, past the 0 to 1 range shown in the
        // inspector.
        _normalizedHealth -= normalizedDamage;


        // The stored value holds the last reported health, so each report carries only the change
        // since the previous one, in mass units.
        if (_storedNormalizedHealth != _normalizedHealth)
        {
            float difference = _storedNormalizedHealth - _normalizedHealth;

            _storedNormalizedHealth = _normalizedHealth;
            if (OnDamaged != null)
                OnDamaged(difference * _maxMass);
        }

        // Destruction needs both health at or below zero and an OnDestroy subscriber.
        if (_normalizedHealth <= 0f && OnDestroy != null)
        {
            OnDestroy(_storedNormalizedHealth * _maxMass);

            // Unlike the Start path, a hit during play sounds the destruction.
            Destroy(true);
        }
    }

    /// <summary>
    /// The value passed is in mass units, not health. For example, health 0.6 with a max mass of 1
    /// reports 0.4. The drop is stored as reported, so Start does not report it again.
    /// </summary>
    internal void SetRandomHealth()
    {
        // Random.Range with floats can return either end, so health lands from 0.3 to 0.9
        // inclusive.
        NormalizedHealth = UnityEngine.Random.Range(0.3f, 0.9f);
        _storedNormalizedHealth = NormalizedHealth;

        if (OnDamaged != null)
            OnDamaged(_maxMass * (1f - NormalizedHealth));
    }

    public void SetColliderShape(Dictionary<FO_MinableVoxelIndex, FO_MinableVoxelVert> points, Vector3 mainAxis)
    {
        // A zero axis selects an axis-aligned box; any other axis selects a box aligned to that
        // axis.
        if (mainAxis.sqrMagnitude == 0f)//interior voxel
        {
            // Sixteen or more points are fitted; fewer fall back to a unit box centred on the
            // voxel.
            if (points.Count >= 16)
            {
                //fit AABB
                Vector3 boundsMin = Vector3.one * float.MaxValue;
                Vector3 boundsMax = Vector3.one * float.MinValue;

                foreach (KeyValuePair<FO_MinableVoxelIndex, FO_MinableVoxelVert> pair in points)
                {
                    boundsMin = Vector3.Min(boundsMin, pair.Value.Vert);
                    boundsMax = Vector3.Max(boundsMax, pair.Value.Vert);
                }

                // Bounds are shifted by localPosition so the centre is relative to the voxel; for
                // example, points spanning x 2 to 4 with localPosition x 3 give centre 0 and size
                // 2.
                boundsMin -= transform.localPosition;
                boundsMax -= transform.localPosition;

                _collider.center = (boundsMin + boundsMax) * .5f;
                _collider.size = boundsMax - boundsMin;
            }
            else
            {
                //too few data, set default
                _collider.center = Vector3.zero;
                _collider.size = Vector3.one;
            }
        }
        else//outer voxel
        {
            mainAxis.Normalize();
            // The helper axis is right when the main axis points mostly up or down, and up
            // otherwise, which keeps the cross product far from zero; a main axis of (0, 0, 1)
            // crossed with up gives (-1, 0, 0).
            Vector3 secondary = (Mathf.Abs(Vector3.Dot(mainAxis, Vector3.up)) > .5f ? Vector3.Cross(mainAxis, Vector3.right) : Vector3.Cross(mainAxis, Vector3.up)).normalized;
            // Both factors are unit length and perpendicular, so tertiary is also unit length and
            // the three vectors form an orthonormal basis.
            Vector3 tertiary = Vector3.Cross(secondary, mainAxis);

            // Bounds start at opposite extremes so the first point sets both minimum and maximum.
            Vector3 boundsMin = Vector3.one * float.MaxValue;
            Vector3 boundsMax = Vector3.one * float.MinValue;

            float n;

            Vector3 delta;

            foreach (KeyValuePair<FO_MinableVoxelIndex, FO_MinableVoxelVert> pair in points)
            {
                delta = pair.Value.Vert - this.transform.localPosition;
                // Each offset is projected onto the three axes: the main axis into z, secondary
                // into y and tertiary into x.
                n = Vector3.Dot(mainAxis, delta);
                boundsMin.z = Mathf.Min(boundsMin.z, n);
                boundsMax.z = Mathf.Max(boundsMax.z, n);

                n = Vector3.Dot(secondary, delta);
                boundsMin.y = Mathf.Min(boundsMin.y, n);
                boundsMax.y = Mathf.Max(boundsMax.y, n);

                n = Vector3.Dot(tertiary, delta);
                boundsMin.x = Mathf.Min(boundsMin.x, n);
                boundsMax.x = Mathf.Max(boundsMax.x, n);
            }

            _collider.center = (boundsMin + boundsMax) * 0.5f;
            _collider.size = boundsMax - boundsMin;
            // Turns the voxel so its local forward, the z in which the main-axis extents were
            // stored, points along mainAxis.
            this.transform.localRotation = Quaternion.FromToRotation(Vector3.forward, mainAxis);
        }
    }
}

/// <summary>
/// Pairs a vertex position with its index key; MeshIndex starts at -1, outside any valid index
/// range.
/// </summary>
public class FO_MinableVoxelVert
{
    public FO_MinableVoxelIndex currentIndex;
    public Vector3 Vert = Vector3.zero;
    public int MeshIndex = -1;
}


/// <summary>
/// Equality and hashing use only a rounded weighted sum of the three vectors; the direction and
/// neighbour fields take no part.
/// </summary>
public class FO_MinableVoxelIndex
{
    public FO_VoxelNeighbourDirection PrimaryDirection = FO_VoxelNeighbourDirection.Forward;
    public FO_VoxelNeighbourDirection SecondaryDirection = FO_VoxelNeighbourDirection.Forward;
    public FO_VoxelNeighbourDirection TertiaryDirection = FO_VoxelNeighbourDirection.Forward;

    public Vector3 Primary = Vector3.zero;
    public Vector3 Secondary = Vector3.zero;
    public Vector3 Tertiary = Vector3.zero;

    public FO_MinableVoxelData PrimaryNeighbour;
    public FO_MinableVoxelData SecondaryNeighbour;
    public FO_MinableVoxelData TertiaryNeighbour;

    public FO_MinableVoxelData SecondaryPrimaryNeighbour;
    public FO_MinableVoxelData TertiaryPrimaryNeighbour;
    public FO_MinableVoxelData TertiarySecondaryNeighbour;
    public FO_MinableVoxelData OppositeNeighbour;

    private int _hash;


    public FO_MinableVoxelIndex(Vector3 primary, Vector3 secondary, Vector3 tertiary, FO_VoxelNeighbourDirection primaryDirection, FO_VoxelNeighbourDirection secondaryDirection, FO_VoxelNeighbourDirection tertiaryDirection)
    {
        Primary = primary;
        Secondary = secondary;
        Tertiary = tertiary;

        PrimaryDirection = primaryDirection;
        SecondaryDirection = secondaryDirection;
        TertiaryDirection = tertiaryDirection;

        // Weights double per component; for example, Primary (1, 0, 0) and Secondary (0, 1, 0)
        // with a zero Tertiary give 1 + 16 = 17. The hash is fixed here, so changing the vectors
        // afterwards does not change equality.
        _hash = Mathf.RoundToInt(Primary.x * 1.00f +
                                  Primary.y * 2.00f +
                                  Primary.z * 4.00f +
                                  Secondary.x * 8.00f +
                                  Secondary.y * 16.00f +
                                  Secondary.z * 32.00f +
                                  Tertiary.x * 64.00f +
                                  Tertiary.y * 128.00f +
                                  Tertiary.z * 256.00f);
    }

    public override int GetHashCode()
    {
        return _hash;
    }

    public override string ToString()
    {
        // Returns the default type name, not the vectors.
        return base.ToString();
    }

    public override bool Equals(object obj)
    {
        FO_MinableVoxelIndex vert = obj as FO_MinableVoxelIndex;

        if (vert == null)
        {
            return false;
        }

        // Two indices count as equal whenever their sums round to the same integer, even if their
        // vectors differ.
        return _hash == vert._hash;
    }
}
