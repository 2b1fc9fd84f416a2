/*
 * Serializable record of energy levels for engines, weapons and shields, each with a normalized
 * counterpart; ships pass Weapons_Normalized to weapon Fire calls. The copy constructor duplicates
 * all six values.
 */
using UnityEngine;

[System.Serializable]
public class FO_EnergyConfiguration
{
    public float Engine;
    public float Weapons;
    public float Shields;

    public float Engine_Normalized;
    public float Weapons_Normalized;
    public float Shields_Normalized;

    public FO_EnergyConfiguration()
    { }
    public FO_EnergyConfiguration(FO_EnergyConfiguration source)
    {
        Engine = source.Engine;
        Weapons = source.Weapons;
        Shields = source.Shields;

        Engine_Normalized = source.Engine_Normalized;
        Weapons_Normalized = source.Weapons_Normalized;
        Shields_Normalized = source.Shields_Normalized;
    }
}
