/*
 * Keeps a serialized counter in a single scene object and hands out increasing IDs from it; Awake
 * keeps the first instance and destroys later ones.
 */
using UnityEngine;

public class FO_SaveData : MonoBehaviour
{
    #region METHODS
    public long RequestUniqueID()
    {
        // Returns the current value and then increments it; for example, a counter of 5 returns 5
        // and holds 6 afterwards.
        return UniqueIDCounter++;
    }
    #endregion

    #region GAME_OBJECT
    // PUBLIC
    // PRIVATE
    // PROTECTED

    private void Awake()
    {
        if (IsInitialized)
        {
            Destroy( gameObject );
            return;
        }
        _instance = this;
    }
    #endregion

    #region FIELDS
    // PUBLIC
    [SerializeField]
    private long UniqueIDCounter = 0;
    // PRIVATE

    // PROTECTED
    #region STATIC
    #endregion
    private static FO_SaveData _instance = null;
    #endregion

    #region PROPERTIES
    // PUBLIC

    // PRIVATE
    // PROTECTED
    #region STATIC
    public static FO_SaveData Instance
    {
        get
        {
            // Outside play mode, the editor path looks up a scene instance when none is cached.
            if (Application.isEditor && !Application.isPlaying && _instance == null)
            {
                _instance = FindObjectOfType<FO_SaveData>();
            }
            return _instance;
        }
    }
    public static bool IsInitialized
    {
        get
        {
            return _instance != null;
        }
    }
    #endregion
    #endregion
}
