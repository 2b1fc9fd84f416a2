/*
 * Shows the weapons bound to the left and right mouse buttons as icons and labels, updated from
 * weapon-change events. It hides all of its child objects while the inventory is open and shows
 * them again when it closes. Both subscriptions are made in OnEnable and removed in OnDisable.
 */
using UnityEngine;
using UnityEngine.UI;

public class FO_MouseButton_Manager : MonoBehaviour
{
    [SerializeField] Sprite _laserBeam = null;
    [SerializeField] Sprite _laserBlaster = null;
    [SerializeField] Sprite _tractorBeam = null;
    [SerializeField] Sprite _none = null;

    [SerializeField] Image _LMB = null;
    [SerializeField] Text _LMB_Text = null;
    [SerializeField] Image _RMB = null;
    [SerializeField] Text _RMB_Text = null;

    private void OnEnable()
    {
        CX_EventSystem.Register<FO_Event_ActiveWeaponChanged>(OnShipWeaponChanged);
        CX_EventSystem.Register<FO_Event_InventoryActivation>(OnInventoryAcitvation);
    }

    private void OnDisable()
    {
        CX_EventSystem.Remove<FO_Event_ActiveWeaponChanged>(OnShipWeaponChanged);
        CX_EventSystem.Remove<FO_Event_InventoryActivation>(OnInventoryAcitvation);
    }

    private void OnShipWeaponChanged(FO_Event_ActiveWeaponChanged eventData)
    {
        _LMB.sprite = GetImageForWeapon(eventData.ActiveWeaponA);
        _RMB.sprite = GetImageForWeapon(eventData.ActiveWeaponB);

        // Enum names become labels by turning underscores into spaces, so Laser_Beam is shown as
        // "Laser Beam".
        _LMB_Text.text = eventData.ActiveWeaponA.ToString().Replace('_', ' ');
        _RMB_Text.text = eventData.ActiveWeaponB.ToString().Replace('_', ' ');
    }

    private void OnInventoryAcitvation(FO_Event_InventoryActivation eventData)
    {
        // Each direct child is shown or hidden; nested children follow their parent.
        for(int i = 0; i < transform.childCount; ++i)
        {
            transform.GetChild(i).gameObject.SetActive(!eventData.IsOpen);
        }
    }

    private Sprite GetImageForWeapon(FO_ShipComponentType componentType)
    {
        switch(componentType)
        {
            case FO_ShipComponentType.Laser_Beam:
                return _laserBeam;
            case FO_ShipComponentType.Laser_Blaster:
                return _laserBlaster;
            case FO_ShipComponentType.Tractor_Beam:
                return _tractorBeam;
            // None and any type without its own case share the _none sprite.
            case FO_ShipComponentType.None:
            default:
                return _none;
        }
    }
}
