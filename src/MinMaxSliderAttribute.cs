using UnityEngine;

/// <summary>
/// Marks a Vector2 field as a min/max range whose two values lie between Min and Max (drawn as a
/// two-handled slider in the editor).
/// </summary>
public class MinMaxSliderAttribute : PropertyAttribute
{
    public readonly float Min;
    public readonly float Max;

    public MinMaxSliderAttribute(float min, float max)
    {
        Min = min;
        Max = max;
    }
}
