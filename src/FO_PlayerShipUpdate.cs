/*
 * Event carrying the player ship plus an acceleration vector and an acceleration percentage, both
 * zero until set.
 */
using UnityEngine;

public class FO_PlayerShipUpdate : CX_Event
{
    public FO_Ship PlayerShip;
    public Vector3 Acceleration = Vector3.zero;
    public float AccelerationPercentage;

    public FO_PlayerShipUpdate(FO_Ship playerShip)
    {
        PlayerShip = playerShip;
    }
}
