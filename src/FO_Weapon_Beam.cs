/*
 * A continuous beam weapon: each PerformFire call while firing casts a ray, applies per-second
 * damage to minable voxels and other ships, and sizes the beam, dust, flashes and audio to the
 * hit. The first accepted call after a cease-fire switches the beam and audio on, and
 * PerformCeaseFire switches everything off.
 */
using UnityEngine;

public class FO_Weapon_Beam : FO_Weapon
{
    [HeaderAttribute("FO_Weapon_Beam")]
    [SerializeField]
    protected CX_VisualEffect_Beam _beam;

    [SerializeField] 
    private ParticleSystem _dustParticles;

    [SerializeField]
    private GameObject _flashFire;

    [SerializeField]
    private GameObject _flashContact;

    [SerializeField]
    private Color _beamWaveColor = Color.white;

    [SerializeField]
    private FO_LaserWave _beamWavePrefab;

    [SerializeField]
    protected int _audioProfileIndex;

    protected FO_AudioProfile _audioProfile;

    /// <summary>
    /// Holds the hit state from the previous call, which is compared with the current one so audio
    /// clips switch only on transitions.
    /// </summary>
    protected bool _wasHittingObject = false;

    /// <summary>
    /// True until the first accepted fire call after a cease-fire; PerformCeaseFire sets it again.
    /// </summary>
    private bool _isStarting = true;

    public override FO_ShipComponentType ComponentType
    {
        get
        {
            return FO_ShipComponentType.Laser_Beam;
        }
    }

    public override float TravelSpeed
    {
        get { return 0; }
    }

    protected virtual void Start()
    {
        // Index into the audio manager's laser beam profile list; subclasses that override Start
        // replace this lookup.
        _audioProfile = FO_AudioManager_SFX.Instance.Audio_LaserBeam_Profiles[_audioProfileIndex];
    }

    public override float CalculateDPS()
    {
        return Damage;
    }

    protected override void PerformFire(FO_Ship owner, Vector3 direction)
    {
        //Check if the fired direction is to far off from the forward direction. The beam weapon is dumb so doesn't rotate
        if (Vector3.Dot(transform.forward, direction) < 0.5f)
        {
            // Both vectors are unit length, so this rejects aims more than 60 degrees off the
            // weapon's forward axis.
            return;
        }

        if(_isStarting)
        {
            _wasHittingObject = false;
            _isStarting = false;
            _beam.IsActive = true;
            FO_AudioManager_SFX.Instance.Play(_audioProfile, transform);
        }

        // The fire flash and its wave spawn once per firing session, because the flash stays
        // active until cease-fire.
        if(_flashFire != null && !_flashFire.activeSelf)
        {
            _flashFire.SetActive(true);
            if(_beamWavePrefab != null)
            {
                GenerateWave(transform.position + transform.forward);
            }
        }

        bool isMining = false;
        bool hitsObject = false;

        float beamLength = _range;
        RaycastHit hitInfo;
        if(Physics.Raycast(transform.position, direction,out hitInfo, _range, _mask))
        {
            hitsObject = true;
            beamLength = hitInfo.distance;
            FO_MinableVoxel voxel = hitInfo.collider.GetComponent<FO_MinableVoxel>();
            if(voxel != null)
            {
                // Damage is a per-second rate, so multiplying by frame time keeps total damage
                // independent of frame rate.
                voxel.InflictDamage(Damage * Time.deltaTime, false);
                beamLength = hitInfo.distance;
                isMining = true;
            }

            FO_Ship ship = hitInfo.transform.GetComponentInParent<FO_Ship>();
            // The owner check keeps the beam from hurting the ship that fires it.
            if(ship != null && ship != owner)
            {
                beamLength = hitInfo.distance;
                ship.InflictDamage(Damage * Time.deltaTime);
            }

            FO_PG_ShipPart part = hitInfo.transform.GetComponentInParent<FO_PG_ShipPart>();
            // Ship parts count as a hit for visuals and audio but take no damage here.
            if(part != null)
            {
                beamLength = hitInfo.distance;
                hitsObject = true;
            }
        }

        if(hitsObject && !_wasHittingObject)
        {
            FO_AudioManager_SFX.Instance.Play(_audioProfile, transform, FO_ClipTypeControl.Variation);
            FO_AudioManager_SFX.Instance.Stop(_audioProfile, transform, FO_ClipTypeControl.Standard);
        }
        else if(!hitsObject && _wasHittingObject)
        {
            FO_AudioManager_SFX.Instance.Play(_audioProfile, transform, FO_ClipTypeControl.Standard);
            FO_AudioManager_SFX.Instance.Stop(_audioProfile, transform, FO_ClipTypeControl.Variation);
        }

        _beam.transform.LookAt(transform.position + direction);
        _beam.Length = beamLength;

        if(_dustParticles != null)
        {
            if(isMining)
            {
                if(!_dustParticles.isPlaying)
                {
                    _dustParticles.Play();
                }
                // Dust and the contact flash sit 5 units short of the hit point, so a 120-unit
                // beam puts them 115 units out; the dust also faces the main camera.
                _dustParticles.transform.position = transform.position + direction.normalized * (beamLength - 5);
                _dustParticles.transform.LookAt(Camera.main.transform.position);
            }
            else
            {
                if(_dustParticles.isPlaying)
                {
                    _dustParticles.Stop();
                }
            }
        }

        if(_flashContact != null)
        {
            _flashContact.SetActive(hitsObject);
            if(hitsObject)
            {
                _flashContact.transform.position = transform.position + direction.normalized * (beamLength - 5);
            }
        }

        _wasHittingObject = hitsObject;
    }

    protected override void PerformCeaseFire()
    {
        if(_beam.IsActive)
        {
            // The cooldown only starts when a beam was actually shown, so repeated cease-fire
            // calls while idle do not restart it.
            TriggerCoolDown();
        }
        FO_AudioManager_SFX.Instance.Stop(_audioProfile, transform, FO_ClipTypeControl.All);
        _beam.IsActive = false;
        _isStarting = true;
        _beam.Length = 0;

        if(_flashContact != null)
        {
            _flashContact.SetActive(false);
        }

        if(_dustParticles != null && _dustParticles.isPlaying)
        {
            _dustParticles.Stop();
        }

        if (_flashFire != null && _flashFire.activeSelf)
        {
            _flashFire.SetActive(false);
        }
    }

    protected void GenerateWave(Vector3 lookAt)
    {
        FO_LaserWave wave = GameObject.Instantiate(_beamWavePrefab, transform.position, transform.rotation);
        // The wave is parented to the weapon's parent rather than the weapon, then aimed at the
        // given point.
        wave.transform.parent = transform.parent;
        wave.transform.LookAt(lookAt);
        wave.SetColor(_beamWaveColor);
    }

    public override void SetupAsViewable(bool viewable)
    {
        // Switching view mode always shuts the beam down, whatever the viewable flag says.
        PerformCeaseFire();
    }
}
