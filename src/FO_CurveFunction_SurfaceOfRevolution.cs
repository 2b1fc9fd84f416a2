/*
 * Builds a seeded compound curve: one linear term at a random base value between 0.65 and 0.75,
 * then random sine or cosine terms added until the remaining budget falls to 0.1 or below or ten
 * functions exist.
 */
using System;
using UnityEngine;

public class FO_CurveFunction_SurfaceOfRevolution : FO_CompoundFunction
{
    private System.Random _random;

    public FO_CurveFunction_SurfaceOfRevolution(int seed)
    {
        _random = new System.Random(seed);

        float baseValue = _random.Range(.65f, .75f);
        // Example: base 0.7 gives min(0.15, 0.3) = 0.15.
        float baseMax = Mathf.Min(baseValue - 0.55f, 1 - baseValue);
        AddFunction(new FO_Linear(1, baseValue));
        while (baseMax > .1f && _functions.Count < 10)
        {
            baseMax -= AddRandomFunction(baseMax);
        }
    }

    private float AddRandomFunction(float maxPlay)
    {
        float playAmount = _random.Range(0, maxPlay);
        float frequency = _random.Range(.5f, 2);
        float phase = _random.Range(0, Mathf.PI * 3);
        if (_random.Value() > .5f)
        {
            AddFunction(new FO_Cos(playAmount, frequency, phase));
        }
        else
        {
            AddFunction(new FO_Sin(playAmount, frequency, phase));
        }
        return playAmount;
    }
}
