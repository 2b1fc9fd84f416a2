/*
 * Gives one cosine term for FO_Function sums, with amplitude, frequency and phase fixed at
 * construction; the argument goes to Mathf.Cos in radians.
 */
using UnityEngine;

/// <summary>
/// amplitude * cos(frequency * x + phase).
/// </summary>
public class FO_Cos : FO_Function
{
    #region Fields ------------------------------------------------------------
    private float _amplitude;
    private float _frequency;
    private float _phase;
    #endregion

    public FO_Cos(float amplitude, float frequency, float phase)
    {
        _amplitude = amplitude;
        _frequency = frequency;
        _phase = phase;
    }

    public override float Evaluate(float x)
    {
        // Example: amplitude 2, frequency 1, phase 0 at x = 0 gives 2.
        return _amplitude * Mathf.Cos(_frequency * x + _phase);
    }
}
