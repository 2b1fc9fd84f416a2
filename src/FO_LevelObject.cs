using UnityEngine;

/// <summary>
/// A level object that, at minimum, can listen for/
/// react to floating origin changes.
/// </summary>
public class FO_LevelObject : MonoBehaviour
{
    // Structure

    #region Methods -----------------------------------------------------------
    #region Unity Callback Implementation
    protected virtual void OnEnable()
    {
        // Registration is tied to the enabled state, so disabled objects are not shifted and keep
        // their old positions once re-enabled.
        CX_EventSystem.Register<FO_Event_FloatOrigin>(OnFloatOrigin);
    }

    protected virtual void OnDisable()
    {
        CX_EventSystem.Remove<FO_Event_FloatOrigin>(OnFloatOrigin);
    }
    #endregion
    #region Methods
    /// <summary>
    /// Allows for the update of things like world positions after floating the origin.
    /// </summary>
    /// <param name="floatOriginData"> Data pertaining to where/how to float the origin. </param>
    protected virtual void OnFloatOrigin(FO_Event_FloatOrigin floatOriginData)
    {
        // The offset is the negated position of the new origin. Adding it moves this object by the
        // same amount as everything else, so relative positions are preserved.
        transform.position += floatOriginData.Offset;
    }
    #endregion
    #endregion
}
