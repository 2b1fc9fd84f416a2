/*
 * Sums terms: subclasses register them through the protected AddFunction, and Evaluate adds each
 * term's value at x.
 */
using System.Collections.Generic;

/// <summary>
/// The sum of its terms.
/// </summary>
public class FO_CompoundFunction : FO_Function
{
    #region Fields ------------------------------------------------------------
    protected List<FO_Function> _functions = new List<FO_Function>();
    #endregion

    protected void AddFunction(FO_Function function)
    {
        _functions.Add(function);
    }

    public override float Evaluate(float x)
    {
        // With no terms registered the result is 0, and a term added twice counts twice.
        float sum = 0;
        foreach (FO_Function function in _functions)
        {
            sum += function.Evaluate(x);
        }
        return sum;
    }
}
