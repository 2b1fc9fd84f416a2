/// <summary>
/// The linear term of a compound function: scale times value, the same for every x. The surface of
/// revolution uses FO_Linear(1, base) as the base radius its waves ride on; it must not grow with
/// x, or the radius would leave the amplitude budget its constructor keeps to.
/// </summary>
public class FO_Linear : FO_Function
{
    #region Fields ------------------------------------------------------------
    private float _scale;
    private float _value;
    #endregion

    public FO_Linear(float scale, float value)
    {
        _scale = scale;
        _value = value;
    }

    public override float Evaluate(float x)
    {
        return _scale * _value;
    }
}
