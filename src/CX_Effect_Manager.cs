using System.Collections;
using UnityEngine;

/// <summary>
/// Starts every CX_Effect below it at once and calls OnEffectsFinished when the longest has ended.
/// </summary>
public class CX_Effect_Manager : MonoBehaviour
{
    #region Fields ------------------------------------------------------------
    private bool _isPlaying;
    #endregion

    protected void PlayAllEffects()
    {
        if (_isPlaying)
        {
            return;
        }
        _isPlaying = true;

        float longest = 0f;
        // Inactive effects are included: starting an effect switches it on.
        foreach (CX_Effect effect in GetComponentsInChildren<CX_Effect>(true))
        {
            effect.StartEffect();
            longest = Mathf.Max(longest, effect.EffectTime);
        }
        StartCoroutine(WaitForEffects(longest));
    }

    private IEnumerator WaitForEffects(float time)
    {
        // At least one frame passes, so an instant effect still finishes after the caller returns.
        yield return new WaitForSeconds(time);
        _isPlaying = false;
        OnEffectsFinished();
    }

    protected virtual void OnEffectsFinished()
    {
    }
}
