/// <summary>
/// Asks for the energy shares to be sent again, for example after the builder changed the ship's
/// engines and so its MaxEnergy.
/// </summary>
public class FO_Event_RequestEnergyUpdate : CX_Event
{
    public FO_Event_RequestEnergyUpdate()
    { }
}

/// <summary>
/// The energy given to each system. The plain values are in the units of FO_Ship.Energy (the
/// share times the ship's MaxEnergy of that system); the *_UnitNorm values are the shares from 0
/// to 1.
/// </summary>
public class FO_Event_EnergySilderUpdate : CX_Event
{
    public float MovementEnergy;
    public float ShieldEnergy;
    public float WeaponEnergy;

    public float MovementEnergy_UnitNorm;
    public float ShieldEnergy_UnitNorm;
    public float WeaponEnergy_UnitNorm;

    public string ModeName = string.Empty;
    public TEMP_EnergyMode EnergyMode = TEMP_EnergyMode.Travel;

    public FO_Event_EnergySilderUpdate()
    { }
}
