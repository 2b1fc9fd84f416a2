using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Shares the player ship's energy between movement, weapons and shields. It holds one preset
/// (FO_EnergySliderInstance) per TEMP_EnergyMode, lets the player pick the mode through the HUD's
/// mode buttons and change the current preset's shares with three sliders in the builder, and
/// throws FO_Event_EnergySilderUpdate whenever the shares or the ship's MaxEnergy change, and on
/// every FO_Event_RequestEnergyUpdate.
/// </summary>
public class FO_EnergySlider_Manager : MonoBehaviour
{
    // Structure

    #region Fields ------------------------------------------------------------
    #region SerializeField
    [SerializeField] private List<FO_EnergySliderInstance> _presets = new List<FO_EnergySliderInstance>()
    {
        new FO_EnergySliderInstance() { Mode = TEMP_EnergyMode.Mining, Name = "Mining", NormalizedMobility = 0.5f, NormalizedWeapons = 1f, NormalizedShields = 0.5f },
        new FO_EnergySliderInstance() { Mode = TEMP_EnergyMode.Combat, Name = "Combat", NormalizedMobility = 0.75f, NormalizedWeapons = 1f, NormalizedShields = 1f },
        new FO_EnergySliderInstance() { Mode = TEMP_EnergyMode.Travel, Name = "Travel", NormalizedMobility = 1f, NormalizedWeapons = 0.25f, NormalizedShields = 0.5f },
    };
    [SerializeField] private TEMP_EnergyMode _startMode = TEMP_EnergyMode.Travel;

    [Header("Builder Sliders")]
    [SerializeField] private FO_Tool_Slider _mobilitySlider = null;
    [SerializeField] private FO_Tool_Slider _weaponsSlider = null;
    [SerializeField] private FO_Tool_Slider _shieldsSlider = null;
    /// <summary>
    /// Start of the first slider's track; the tracks run along its up axis and are laid side by
    /// side along its right axis. This transform when not set.
    /// </summary>
    [SerializeField] private Transform _sliderOrigin = null;
    [SerializeField] private float _sliderSpacing = 2f;
    #endregion
    #region Private Fields
    private TEMP_EnergyMode _currentMode = TEMP_EnergyMode.Travel;
    private bool _isDocked;
    private bool _slidersAssigned;
    private bool _cameraDisabledBySlider;

    // What the last update was worked out from, so a change of ship or MaxEnergy sends it again.
    private FO_Ship _lastShip;
    private float _lastMaxEngine;
    private float _lastMaxWeapons;
    private float _lastMaxShields;
    #endregion
    #region Properties
    private FO_EnergySliderInstance CurrentPreset
    {
        get { return FindPreset(_currentMode); }
    }
    #endregion
    #endregion

    // Construction

    #region Methods -----------------------------------------------------------
    #region Unity Callback Implementation
    private void OnEnable()
    {
        CX_EventSystem.Register<FO_Event_RequestEnergyUpdate>(OnEnergyUpdateRequested);
        CX_EventSystem.Register<FO_DockingEvent>(OnShipDocked);
    }

    private void OnDisable()
    {
        CX_EventSystem.Remove<FO_Event_RequestEnergyUpdate>(OnEnergyUpdateRequested);
        CX_EventSystem.Remove<FO_DockingEvent>(OnShipDocked);
    }

    private void Start()
    {
        _currentMode = _startMode;
        SetSlidersActive(false);
        ThrowUpdate();
    }

    private void Update()
    {
        if (_isDocked && _slidersAssigned)
        {
            UpdateSliders();
        }

        // The ship's MaxEnergy is known only once its parts are built, and the active ship changes
        // on docking and on a new scene, so the update follows both.
        FO_Ship ship = FindShip();
        if (ship != _lastShip || (ship != null && HasMaxEnergyChanged(ship.MaxEnergy)))
        {
            ThrowUpdate();
        }
    }
    #endregion
    #region Public Methods
    /// <summary> Mode button: 0 mining, 1 combat, 2 travel. </summary>
    public void SetEnergyMode(int modeIndex)
    {
        SetEnergyMode((TEMP_EnergyMode)Mathf.Clamp(modeIndex, 0, 2));
    }
    #endregion
    #region Private Methods
    private void SetEnergyMode(TEMP_EnergyMode mode)
    {
        _currentMode = mode;
        // The sliders show the new mode's shares.
        if (_isDocked)
        {
            AssignSliders();
        }
        ThrowUpdate();
    }

    /// <summary>
    /// A mode without a preset gets one with full shares, so every mode can be picked.
    /// </summary>
    private FO_EnergySliderInstance FindPreset(TEMP_EnergyMode mode)
    {
        foreach (FO_EnergySliderInstance preset in _presets)
        {
            if (preset != null && preset.Mode == mode)
            {
                return preset;
            }
        }

        FO_EnergySliderInstance added = new FO_EnergySliderInstance()
        {
            Mode = mode,
            Name = mode.ToString(),
            NormalizedMobility = 1f,
            NormalizedWeapons = 1f,
            NormalizedShields = 1f
        };
        _presets.Add(added);
        return added;
    }

    /// <summary> The active ship, or the ship docked at the active base. </summary>
    private FO_Ship FindShip()
    {
        FO_InstanceData data = FO_InstanceData.Instance;
        if (data == null)
        {
            return null;
        }
        if (data.ActiveShip != null)
        {
            return data.ActiveShip;
        }
        if (data.ActiveBase != null && data.ActiveBase.DockedShip != null)
        {
            return data.ActiveBase.DockedShip.Ship;
        }
        return null;
    }

    private bool HasMaxEnergyChanged(FO_EnergyConfiguration max)
    {
        return max.Engine != _lastMaxEngine || max.Weapons != _lastMaxWeapons || max.Shields != _lastMaxShields;
    }

    /// <summary>
    /// Sends the current preset: the shares as they are, and as energy in the ship's MaxEnergy
    /// units (share times the maximum of that system).
    /// </summary>
    private void ThrowUpdate()
    {
        FO_EnergySliderInstance preset = CurrentPreset;
        FO_Ship ship = FindShip();

        float mobility = Mathf.Clamp01(preset.NormalizedMobility);
        float weapons = Mathf.Clamp01(preset.NormalizedWeapons);
        float shields = Mathf.Clamp01(preset.NormalizedShields);

        float maxEngine = 0f, maxWeapons = 0f, maxShields = 0f;
        if (ship != null)
        {
            maxEngine = ship.MaxEnergy.Engine;
            maxWeapons = ship.MaxEnergy.Weapons;
            maxShields = ship.MaxEnergy.Shields;
        }

        _lastShip = ship;
        _lastMaxEngine = maxEngine;
        _lastMaxWeapons = maxWeapons;
        _lastMaxShields = maxShields;

        FO_Event_EnergySilderUpdate update = new FO_Event_EnergySilderUpdate()
        {
            MovementEnergy = mobility * maxEngine,
            WeaponEnergy = weapons * maxWeapons,
            ShieldEnergy = shields * maxShields,
            MovementEnergy_UnitNorm = mobility,
            WeaponEnergy_UnitNorm = weapons,
            ShieldEnergy_UnitNorm = shields,
            ModeName = string.IsNullOrEmpty(preset.Name) ? _currentMode.ToString() : preset.Name,
            EnergyMode = _currentMode
        };
        CX_EventSystem.ThrowEvent<FO_Event_EnergySilderUpdate>(update);
    }

    /// <summary>
    /// Forwards the left mouse button to the sliders, keeps the builder camera still while a
    /// handle is dragged, and sends the shares when a handle has moved.
    /// </summary>
    private void UpdateSliders()
    {
        if (Input.GetMouseButtonDown(0))
        {
            bool anyMoving = false;
            foreach (FO_Tool_Slider slider in Sliders())
            {
                slider.HandleMouseDown();
                anyMoving |= slider.IsMoving;
            }
            if (anyMoving)
            {
                _cameraDisabledBySlider = true;
                CX_EventSystem.ThrowEvent<FO_Event_Builder_UpdateCameraState>(new FO_Event_Builder_UpdateCameraState(false));
            }
        }

        if (Input.GetMouseButtonUp(0))
        {
            foreach (FO_Tool_Slider slider in Sliders())
            {
                slider.HandleMouseUp();
            }
            if (_cameraDisabledBySlider)
            {
                _cameraDisabledBySlider = false;
                CX_EventSystem.ThrowEvent<FO_Event_Builder_UpdateCameraState>(new FO_Event_Builder_UpdateCameraState(true));
            }
        }

        bool needsUpdate = false;
        foreach (FO_Tool_Slider slider in Sliders())
        {
            if (slider.NeedsUpdate)
            {
                needsUpdate = true;
                slider.NeedsUpdate = false;
            }
        }
        if (needsUpdate)
        {
            ThrowUpdate();
        }
    }

    private List<FO_Tool_Slider> Sliders()
    {
        List<FO_Tool_Slider> sliders = new List<FO_Tool_Slider>();
        if (_mobilitySlider != null) sliders.Add(_mobilitySlider);
        if (_weaponsSlider != null) sliders.Add(_weaponsSlider);
        if (_shieldsSlider != null) sliders.Add(_shieldsSlider);
        return sliders;
    }

    private void SetSlidersActive(bool active)
    {
        foreach (FO_Tool_Slider slider in Sliders())
        {
            slider.gameObject.SetActive(active);
        }
    }

    /// <summary>
    /// Lays the three tracks side by side from the origin and sets each handle to the current
    /// preset's share; moving a handle writes the share back into that preset.
    /// </summary>
    private void AssignSliders()
    {
        Transform origin = _sliderOrigin != null ? _sliderOrigin : transform;

        if (_mobilitySlider != null)
        {
            _mobilitySlider.AssignSliderInfo(CreateSliderInfo(origin, 0, CurrentPreset.NormalizedMobility, value => CurrentPreset.NormalizedMobility = value));
        }
        if (_weaponsSlider != null)
        {
            _weaponsSlider.AssignSliderInfo(CreateSliderInfo(origin, 1, CurrentPreset.NormalizedWeapons, value => CurrentPreset.NormalizedWeapons = value));
        }
        if (_shieldsSlider != null)
        {
            _shieldsSlider.AssignSliderInfo(CreateSliderInfo(origin, 2, CurrentPreset.NormalizedShields, value => CurrentPreset.NormalizedShields = value));
        }
        _slidersAssigned = true;
    }

    private FO_SliderInfo CreateSliderInfo(Transform origin, int index, float value, System.Action<float> onChanged)
    {
        return new FO_SliderInfo()
        {
            Position = origin.position + origin.right * (_sliderSpacing * index),
            Direction = origin.up,
            Min = 0f,
            Max = 1f,
            Value = Mathf.Clamp01(value),
            Update = onChanged
        };
    }
    #endregion
    #region Event Responses
    private void OnEnergyUpdateRequested(FO_Event_RequestEnergyUpdate request)
    {
        ThrowUpdate();
    }

    /// <summary> The sliders are shown only while a ship is docked in the builder. </summary>
    private void OnShipDocked(FO_DockingEvent data)
    {
        _isDocked = data.DockingShip != null;
        if (_isDocked)
        {
            SetSlidersActive(true);
            AssignSliders();
        }
        else
        {
            foreach (FO_Tool_Slider slider in Sliders())
            {
                slider.HandleMouseUp();
            }
            SetSlidersActive(false);
            _slidersAssigned = false;
        }
        ThrowUpdate();
    }
    #endregion
    #endregion
}
