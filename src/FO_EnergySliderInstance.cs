/*
 * Holds one serializable energy setting: a mode, a name and three 0-to-1 values.
 */
using System;
using UnityEngine;

[Serializable]
public class FO_EnergySliderInstance
{
    [SerializeField]
    public TEMP_EnergyMode Mode;

    /// <summary>
    /// Range limits only Inspector editing, so code can still assign values outside 0 to 1.
    /// </summary>
    [SerializeField, Range(0f, 1f)]
    public float NormalizedMobility;

    [SerializeField, Range(0f, 1f)]
    public float NormalizedWeapons;

    [SerializeField, Range(0f, 1f)]
    public float NormalizedShields;

    [SerializeField]
    public string Name = string.Empty;
}
