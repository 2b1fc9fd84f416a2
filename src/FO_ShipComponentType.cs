/// <summary>
/// Kind of ship component. Shown to the player as ToString().Replace('_', ' ').
/// </summary>
public enum FO_ShipComponentType
{
    None,
    Engine,
    Laser_Beam,
    Laser_Blaster,
    Tractor_Beam
}
