using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// HUD text for the key the player can press right now (for example "F" near the base). An empty
/// message clears it.
/// </summary>
public class FO_UI_ActiveMessage : MonoBehaviour
{
    // Structure

    #region Fields ------------------------------------------------------------
    #region SerializeField
    [SerializeField] private Text _text = null;
    #endregion
    #region Private Fields
    private static FO_UI_ActiveMessage _instance = null;
    #endregion
    #region Properties
    public static FO_UI_ActiveMessage Instance
    {
        get
        {
            // Outside play mode Awake has not run, so the editor finds the instance on demand.
            if (Application.isEditor && !Application.isPlaying && _instance == null)
            {
                _instance = FindObjectOfType<FO_UI_ActiveMessage>();
            }
            return _instance;
        }
    }

    private Text Text
    {
        get
        {
            if (_text == null)
            {
                _text = GetComponentInChildren<Text>();
            }
            return _text;
        }
    }
    #endregion
    #endregion

    // Construction

    #region Methods -----------------------------------------------------------
    #region Unity Callback Implementation
    private void Awake()
    {
        // The first instance to awake is kept; a later copy removes itself.
        if (_instance != null && _instance != this)
        {
            Destroy(gameObject);
            return;
        }
        _instance = this;
    }

    private void OnDestroy()
    {
        if (_instance == this)
        {
            _instance = null;
        }
    }
    #endregion
    #region Public Methods
    public void SetMessage(string message)
    {
        if (message == null)
        {
            message = string.Empty;
        }
        // Called every frame by the base, so the text is only touched when it changes.
        if (Text != null && Text.text != message)
        {
            Text.text = message;
        }
    }
    #endregion
    #endregion
}
