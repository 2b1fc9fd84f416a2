/// <summary>
/// Energy preset picked by the player; the HUD's mode entries are 0 mining, 1 combat, 2 travel.
/// </summary>
public enum TEMP_EnergyMode
{
    Mining,
    Combat,
    Travel
}
