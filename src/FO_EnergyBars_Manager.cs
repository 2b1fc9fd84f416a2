using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// Manage the energy bars on the heads up display.
/// </summary>
public class FO_EnergyBars_Manager : MonoBehaviour
{
	/// <summary>
	/// Image of the health bar.
	/// </summary>
	[SerializeField]
	Image _healthBar;

	/// <summary>
	/// Image of the shield bar.
	/// </summary>
	[SerializeField]
	Image _shieldBar;

	/// <summary>
	/// Image of the weapons bar.
	/// </summary>
	[SerializeField]
	Image _weaponsBar;

	/// <summary>
	/// Image of the boost bar.
	/// </summary>
	[SerializeField]
	Image _boostBar;

	/// <summary>
	/// Image of the engines bar.
	/// </summary>
	[SerializeField]
	Image _enginesBar;

	/// <summary>
	/// Mode text display.
	/// </summary>
	[SerializeField]
	Text _energyMode_Text;

	/// <summary>
	/// Texts that showcase active mode.
	/// </summary>
	[SerializeField]
	Text[] _activeTexts;

	/// <summary>
	/// Images that showcase active mode. 0 for mining, 1 for combat, 2 for travel.
	/// </summary>
	[SerializeField]
	Image[] _activeImages;

	/// <summary>
	/// Base color of off mode.
	/// </summary>
	[SerializeField]
	Color _startColor = Color.white;

	/// <summary>
	/// Base color of the on mode.
	/// </summary>
	[SerializeField]
	Color _endColor = Color.white;

	/// <summary>
	/// Register the event.
	/// </summary>
	void OnEnable()
	{
		// Paired with the removal in OnDisable so a disabled HUD receives no updates.
		CX_EventSystem.Register<FO_Event_EnergySilderUpdate>( OnEnergyUpdated );
	}

	/// <summary>
	/// Unregister the event.
	/// </summary>
	void OnDisable()
	{
		CX_EventSystem.Remove<FO_Event_EnergySilderUpdate>( OnEnergyUpdated );
	}

	/// <summary>
	/// Constantly update the bar.
	/// </summary>
	void LateUpdate()
	{
		// The active ship takes priority; a ship docked at the active base is the fallback.
		FO_Ship ship = null;

		if ( FO_InstanceData.Instance.ActiveShip != null )
		{
			ship = FO_InstanceData.Instance.ActiveShip;
		}
		else if ( FO_InstanceData.Instance.ActiveBase != null && FO_InstanceData.Instance.ActiveBase.DockedShip != null )
		{
			ship = FO_InstanceData.Instance.ActiveBase.DockedShip.Ship;
		}

		// With no ship, the health bar keeps its last value.
		if ( ship == null )
			return;

		_healthBar.fillAmount = ship.NormalizedHealth;
	}

	/// <summary>
	/// Called when the energy is updated.
	/// </summary>
	void OnEnergyUpdated( FO_Event_EnergySilderUpdate updateInfo )
	{
		// The boost bar is never updated here.
		_weaponsBar.fillAmount		= updateInfo.WeaponEnergy_UnitNorm;
		_shieldBar.fillAmount		= updateInfo.ShieldEnergy_UnitNorm;
		_enginesBar.fillAmount		= updateInfo.MovementEnergy_UnitNorm;

		_energyMode_Text.text = updateInfo.ModeName;

		// All three indicators are reset first so only the current mode stays highlighted; an
		// unlisted mode leaves none lit.
		_activeTexts[0].color = _startColor;
		_activeImages[0].color = _startColor;

		_activeTexts[1].color = _startColor;
		_activeImages[1].color = _startColor;

		_activeTexts[2].color = _startColor;
		_activeImages[2].color = _startColor;

		switch ( updateInfo.EnergyMode )
		{
			// Index order must match the arrays: 0 mining, 1 combat, 2 travel. Each array needs at
			// least three entries.
			case TEMP_EnergyMode.Mining:
				_activeTexts[0].color = _endColor;
				_activeImages[0].color = _endColor;
				break;
			case TEMP_EnergyMode.Combat:
				_activeTexts[1].color = _endColor;
				_activeImages[1].color = _endColor;
				break;
			case TEMP_EnergyMode.Travel:
				_activeTexts[2].color = _endColor;
				_activeImages[2].color = _endColor;
				break;
		}
	}
}
