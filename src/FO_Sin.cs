/*
 * Gives one sine term for FO_Function sums, with amplitude, frequency and phase fixed at
 * construction; the argument goes to Mathf.Sin in radians.
 */
using UnityEngine;

/// <summary>
/// amplitude * sin(frequency * x + phase).
/// </summary>
public class FO_Sin : FO_Function
{
    #region Fields ------------------------------------------------------------
    private float _amplitude;
    private float _frequency;
    private float _phase;
    #endregion

    public FO_Sin(float amplitude, float frequency, float phase)
    {
        _amplitude = amplitude;
        _frequency = frequency;
        _phase = phase;
    }

    public override float Evaluate(float x)
    {
        // Example: amplitude 2, frequency 1, phase 0 at x = 0 gives 0.
        return _amplitude * Mathf.Sin(_frequency * x + _phase);
    }
}
