/// <summary>
/// A function of one variable; the terms of an FO_CompoundFunction.
/// </summary>
public abstract class FO_Function
{
    public abstract float Evaluate(float x);
}
