using System;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

/// <summary>
/// One entry of the inventory: holds either a part's or a component's details, shows the stack
/// count and the picture, colours its background by State, and passes the EventSystem's pointer
/// enter, exit, click and begin-drag on to whoever listens.
/// </summary>
public class FO_PartButton : MonoBehaviour, IPointerEnterHandler, IPointerExitHandler, IPointerClickHandler, IBeginDragHandler
{
    // Structure

    #region Fields ------------------------------------------------------------
    #region SerializeField
    /// <summary> Background image; its colour shows the state. </summary>
    [SerializeField] private Image _image = null;
    [SerializeField] private Image _partImage = null;
    [SerializeField] private Text _numberText = null;
    [SerializeField] private Color _defaultColor = new Color(1f, 1f, 1f, 0.4f);
    [SerializeField] private Color _mouseOverColor = new Color(0.6f, 0.85f, 1f, 0.8f);
    [SerializeField] private Color _selectedColor = new Color(1f, 0.8f, 0.2f, 1f);
    #endregion
    #region Private Fields
    // Kept out of serialization, so a copied button never carries details it was not given.
    private FO_ShipPart_Details _partDetails = null;
    private FO_ShipComponent_Details _componentDetails = null;
    private int _numberOfParts;
    private Sprite _partSprite = null;
    private FO_PartButtonState _state = FO_PartButtonState.Default;
    #endregion
    #region Events
    public event Action<FO_PartButton> OnPointerEnter;
    public event Action<FO_PartButton> OnPointerExit;
    public event Action<FO_PartButton> OnButtonPressed;
    public event Action<FO_PartButton> OnButtonDrag;
    #endregion
    #region Properties
    /// <summary> Set for a part entry; null for a component entry. </summary>
    public FO_ShipPart_Details PartDetails
    {
        get { return _partDetails; }
        set { _partDetails = value; }
    }

    /// <summary> Set for a component entry; null for a part entry. </summary>
    public FO_ShipComponent_Details ComponentDetails
    {
        get { return _componentDetails; }
        set { _componentDetails = value; }
    }

    /// <summary> Stack count, shown on the button. </summary>
    public int NumberOfParts
    {
        get { return _numberOfParts; }
        set
        {
            _numberOfParts = value;
            if (_numberText != null)
            {
                _numberText.text = value.ToString();
            }
        }
    }

    /// <summary> Picture of the entry, shown on the button. </summary>
    public Sprite PartImage
    {
        get { return _partSprite; }
        set
        {
            _partSprite = value;
            if (_partImage != null)
            {
                _partImage.sprite = value;
            }
        }
    }

    public FO_PartButtonState State
    {
        get { return _state; }
        set
        {
            _state = value;
            UpdateStateVisual();
        }
    }
    #endregion
    #endregion

    // Construction

    #region Methods -----------------------------------------------------------
    #region Unity Callback Implementation
    private void Awake()
    {
        if (_image == null)
        {
            _image = GetComponent<Image>();
        }
        UpdateStateVisual();
    }
    #endregion
    #region EventSystem Handlers
    void IPointerEnterHandler.OnPointerEnter(PointerEventData eventData)
    {
        if (OnPointerEnter != null)
            OnPointerEnter(this);
    }

    void IPointerExitHandler.OnPointerExit(PointerEventData eventData)
    {
        if (OnPointerExit != null)
            OnPointerExit(this);
    }

    void IPointerClickHandler.OnPointerClick(PointerEventData eventData)
    {
        if (OnButtonPressed != null)
            OnButtonPressed(this);
    }

    void IBeginDragHandler.OnBeginDrag(PointerEventData eventData)
    {
        if (OnButtonDrag != null)
            OnButtonDrag(this);
    }
    #endregion
    #region Private Methods
    private void UpdateStateVisual()
    {
        if (_image == null)
        {
            return;
        }

        switch (_state)
        {
            case FO_PartButtonState.MouseOver:
                _image.color = _mouseOverColor;
                break;
            case FO_PartButtonState.Selected:
                _image.color = _selectedColor;
                break;
            case FO_PartButtonState.Default:
            default:
                _image.color = _defaultColor;
                break;
        }
    }
    #endregion
    #endregion
}
