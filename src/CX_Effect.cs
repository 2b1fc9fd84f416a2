using UnityEngine;

/// <summary>
/// One effect an effect manager plays. RawEffectTime is how long the effect itself runs; EffectTime
/// adds the time it lingers afterwards, and is what the manager waits for.
/// </summary>
public abstract class CX_Effect : MonoBehaviour
{
    #region Fields ------------------------------------------------------------
    [SerializeField] protected float _duration = 1f;
    [SerializeField] protected float _lingerTime = 0f;
    #endregion

    #region Properties
    public virtual float RawEffectTime
    {
        get { return _duration; }
    }

    public virtual float EffectTime
    {
        get { return RawEffectTime + _lingerTime; }
    }
    #endregion

    public abstract void StartEffect();
}
