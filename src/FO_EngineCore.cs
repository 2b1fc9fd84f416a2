/*
 * Drives one ship engine. It turns the engine's local placement and Thrust into a linear force, a
 * torque and a radial force, and it drives the thruster effect and its sounds. On Awake the visual
 * details object is found among the children or spawned from a random prefab, and the Controller
 * and Details getters repeat that search if their reference is missing. SetPartConfiguration
 * switches materials and shows or hides the renderers and details for each builder or travel mode.
 * Start must run before any sound plays, because it loads the audio profile.
 */
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Engine Component attached to ships, provides thrust.
/// </summary>
public class FO_EngineCore : FO_ShipComponent
{
    // Structure

    #region Fields ------------------------------------------------------------
    #region SerializeField
    [Header("Engine Core")]
    [SerializeField] public float Thrust;
    /// <summary>
    /// Tested in list order by FindSelectionData, and only the first collider the ray hits is
    /// considered.
    /// </summary>
    [SerializeField] List<Collider> _colliders;
    [SerializeField] List<MeshRenderer> _renderers;
    [SerializeField] Material[] _mouseOverMaterials;
    [SerializeField] Material[] _standardMaterials;
    [SerializeField] Material[] _selectedMaterials;
    [SerializeField] FO_ThrusterController _controller;
    [SerializeField] FO_EngineDetails _details;
    /// <summary>
    /// Index into the SFX manager's thruster profiles, read once in Start.
    /// </summary>
    [SerializeField] int _audioProfileIndex = 0;
    FO_AudioProfile _audioProfile;
    FO_PartConfiguration _currentPartConfiguration;

    #endregion
    #region Private Fields
    [SerializeField] public float EnergyRequired_Thrust = 50;
    /// <summary>
    /// Minimum play time passed to the SFX manager with each thruster sound.
    /// </summary>
    [SerializeField] float _playAudioForMinTime = 0.25f;
    #endregion
    #region Public Fields
    /// <summary>
    /// Results of CalculateForces, in the same local frame as the position and forward it was
    /// given. All three are zeroed at the start of each call.
    /// </summary>
    public Vector3 CalculatedTorque = Vector3.zero;
    public Vector3 CalculatedForce = Vector3.zero;
    public Vector3 CalculatedRadialForce = Vector3.zero;
    #endregion
    #region Properties
    /// <summary>
    /// Tries a child search first and only generates details if that search finds nothing.
    /// </summary>
    private FO_ThrusterController Controller
    {
        get
        {
            if (_controller == null)
            {
                _controller = GetComponentInChildren<FO_ThrusterController>();
                if (_controller == null)
                {
                    GenerateThrusterDetails();
                }
            }
            return _controller;
        }
    }

    private FO_EngineDetails Details
    {
        get
        {
            if (_details == null)
            {
                GenerateThrusterDetails();
            }
            return _details;
        }
    }
    #endregion
    #endregion

    // Construction

    #region Methods -----------------------------------------------------------
    #region Unity Callback Implementation
    protected override void Awake()
    {
        base.Awake();
        GenerateThrusterDetails();
    }

    void Start()
    {
        _audioProfile = FO_AudioManager_SFX.Instance.Audio_Thruster_Profiles[_audioProfileIndex];
    }
    #endregion
    #region Methods
    /// <summary> ShipComponentType of this SHip Component. </summary>
    public override FO_ShipComponentType ComponentType
    {
        get { return FO_ShipComponentType.Engine; }
    }

    public override FO_PartConfiguration GetPartConfiguration()
    {
        return _currentPartConfiguration;
    }

    public override void FindSelectionData(FO_Selection data, Ray ray, float maxDistance = 1000)
    {
        // Stops after the first collider the ray hits. That hit replaces the stored selection only
        // when it is nearer than the current best distance.
        foreach (var collider in _colliders)
        {
            RaycastHit hit;
            if (collider.Raycast(ray, out hit, maxDistance))
            {
                if (hit.distance < data.ShipComponent_SD.Distance)
                {
                    data.ShipComponent_SD.Update(hit);
                    data.ShipComponent = this;
                }
                break;
            }
        }
    }

    public override void SetPartConfiguration(FO_PartConfiguration configuration)
    {
        _currentPartConfiguration = configuration;
        // Re-enabled first so that leaving Build_Invisible shows the base renderer again. A
        // configuration with no case below only gets this and the stored value.
        Renderer.enabled = true;
        switch (configuration)
        {
            case FO_PartConfiguration.Build:
                SetMaterials(_standardMaterials);
                SetRenderersActive(true);
                SetDetailsActive(true);
                break;
            case FO_PartConfiguration.Build_Selected:
                SetMaterials(_selectedMaterials);
                SetRenderersActive(true);
                SetDetailsActive(true);
                break;
            // Transparent shares the mouse-over materials but hides the details object.
            case FO_PartConfiguration.Build_Transparent:
                SetMaterials(_mouseOverMaterials);
                SetRenderersActive(true);
                SetDetailsActive(false);
                break;
            case FO_PartConfiguration.Build_MouseOverHighlight:
                SetMaterials(_mouseOverMaterials);
                SetRenderersActive(true);
                SetDetailsActive(true);
                break;
            case FO_PartConfiguration.Travel:
                SetMaterials(_standardMaterials);
                SetRenderersActive(true);
                SetDetailsActive(true);
                break;
            case FO_PartConfiguration.Build_Invisible:
                Renderer.enabled = false;
                SetRenderersActive(false);
                SetDetailsActive(false);
                break;
        }
    }

    /// <summary>
    /// Sets the material of all renderers
    /// </summary>
    /// <param name="materials"></param>
    void SetMaterials(Material[] materials)
    {
        foreach (var renderer in _renderers)
        {
            renderer.materials = materials;
        }
    }

    public override void Recalculate(Vector3 localPos, Vector3 localForward)
    {
        CalculateForces(localPos, localForward);
    }

    public void CalculateForces(Vector3 localPosition, Vector3 localForward)
    {
        // All outputs are cleared first, so a zero Thrust or an aligned thruster leaves no stale
        // values from an earlier call.
        CalculatedForce = Vector3.zero;
        CalculatedTorque = Vector3.zero;
        CalculatedRadialForce = Vector3.zero;
        if (Thrust == 0)
        {
            return;
        }

        // Place calculations for generating forces before transforms.
        CalculatedForce = localForward * Thrust;
        // Shifted direction
        Vector3 shiftedDirecion = localPosition.normalized;
        // Catch infinity
        if (Mathf.Abs(Vector3.Dot(localForward, shiftedDirecion)) > 0.99f)
        {
            // When forward nearly parallels the position direction (|dot| > 0.99), the cross
            // products below approach zero, so only the linear force is kept. For example,
            // position (0,0,3) with forward (0,0,1) gives dot 1. A zero position normalizes to
            // zero, which gives dot 0 and then zero torque and radial force.
            return;
        }
        float pushRadius = localPosition.magnitude;
        Vector3 biTangent = Vector3.Cross(shiftedDirecion, localForward);
        Vector3 projectedBiTangent = Vector3.Cross(biTangent, shiftedDirecion);
        // Dot of forward with the tangent perpendicular to the radius: 1 for a purely sideways
        // push around the centre, falling toward 0 as the push points along the radius.
        float radialForceMagnitude = Vector3.Dot(projectedBiTangent, localForward);
        float torqueMagnitude = radialForceMagnitude * Thrust;
        // Example: position (2,0,0), forward (0,0,1), Thrust 10. biTangent is (0,-1,0),
        // projectedBiTangent is (0,0,1) and the radial magnitude is 1. Torque is then (0,-1,0) *
        // (10 * 2) = (0,-20,0), the radial force is zero, and the force stays (0,0,10).
        CalculatedTorque = biTangent * (torqueMagnitude * pushRadius);
        // Whatever part of Thrust does not go into torque pushes along the radius direction.
        CalculatedRadialForce = shiftedDirecion * (Thrust - torqueMagnitude);
    }

    internal void ResetFrameVisual()
    {
        // Goes through Controller, so this call can spawn the details object if none exists yet.
        Controller.Throttle = 0.0f;
    }

    /// <summary>
    /// Updates the thruster visual, value 0.0-1.0f.
    /// </summary>
    /// <param name="throttle"></param>
    /// <param name="boostActive">If the boost input is being pressed or not in proportion with the throttle</param>
    public void UpdateThrusterVisual(float throttle, bool boostActive, bool muteAudio = false)
    {
        Controller.Throttle = throttle;
        // Sound needs both muteAudio off and the profile loaded in Start. The throttle sound and
        // the boost variation can both play in one call.
        if (!muteAudio && _audioProfile != null)
        {
            if (throttle > 0.01f)
            {
                FO_AudioManager_SFX.Instance.Play(_audioProfile, transform, throttle, _playAudioForMinTime);
            }
            if (boostActive)
            {
                FO_AudioManager_SFX.Instance.Play(_audioProfile, transform, throttle, _playAudioForMinTime, FO_ClipTypeControl.Variation);
            }
        }
    }

    private void SetDetailsActive(bool active)
    {
        // The Details getter may generate the details object first.
        Details.gameObject.SetActive(active);
    }

    void SetRenderersActive(bool active)
    {
        foreach (var item in _renderers)
        {
            item.enabled = active;
        }
    }
    #endregion
    #region Private Methods
    /// <summary>
    /// Fills out details as required for generation, such as the Craftable details - engine type, thrust %, thrust values etc.
    /// </summary>
    private void GenerateThrusterDetails()
    {
        // Existing child details are reused. In that case _controller is left for the Controller
        // getter to find.
        _details = GetComponentInChildren<FO_EngineDetails>();
        if (_details != null)
        {
            return;
        }

        var detailsPrefab = CX_Utility.SelectRandom<FO_EngineDetails>(FO_GameData.Instance.Prefabs_Details_Engine);
        _details = Object.Instantiate(detailsPrefab);
        _details.transform.SetParent(transform);
        CX_Utility.ResetLocal(_details.transform);
        // Placed along the engine's local forward at the configured minimum height.
        _details.transform.localPosition = Vector3.forward * FO_GameData.Instance.Engine_PG_MinHeight;
        // Turned to face the engine's back. Engines rolled beyond 90 degrees about z use right
        // instead of up as the LookAt up vector.
        if (transform.localRotation.eulerAngles.z > 90)
        {
            _details.transform.LookAt(_details.transform.position + transform.TransformDirection(Vector3.back), transform.right);
        }
        else
        {
            _details.transform.LookAt(_details.transform.position + transform.TransformDirection(Vector3.back), transform.up);
        }
        _controller = _details.GetComponentInChildren<FO_ThrusterController>();
    }

    public override void SetupAsViewable(bool viewable)
    {
        if (viewable)
        {
            // A preview shows full throttle with audio muted, and hiding drops the throttle to
            // zero.
            UpdateThrusterVisual(1, false, true);
        }
        else
        {
            UpdateThrusterVisual(0, false, true);
        }
    }
    #endregion
    #endregion
}
