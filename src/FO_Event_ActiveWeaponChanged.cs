/*
 * Event carrying the two weapon types now active; the only constructor assigns both fields, so
 * their defaults are always replaced.
 */
using UnityEngine;

public class FO_Event_ActiveWeaponChanged : CX_Event {
    public FO_Event_ActiveWeaponChanged(FO_ShipComponentType weaponA, FO_ShipComponentType weaponB) {
        ActiveWeaponA = weaponA;
        ActiveWeaponB = weaponB;
    }
    public FO_ShipComponentType ActiveWeaponA = FO_ShipComponentType.Laser_Beam;
    public FO_ShipComponentType ActiveWeaponB = FO_ShipComponentType.Tractor_Beam;
}
