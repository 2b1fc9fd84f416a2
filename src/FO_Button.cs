using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// A base button class to use so that it is easy to interact with buttons.
/// </summary>
[RequireComponent( typeof( Button ) )]
public class FO_Button : MonoBehaviour
{
	/// <summary>
	/// The button component on this object.
	/// </summary>
	private Button _button;
	/// <summary>
	/// Looked up lazily so the property works even when called before Awake.
	/// </summary>
	public Button Button
	{
		get
		{
			if ( _button == null )
				_button = GetComponent<Button>();

			return _button;
		}
	}


	/// <summary>
	/// The default color of the normal button.
	/// </summary>
	private Color _normalColor = Color.white;

	/// <summary>
	/// The default color of a highlit button.
	/// </summary>
	private Color _highlightColor = Color.white;

	/// <summary>
	/// The default color of a pressed button.
	/// </summary>
	private Color _pressedColor = Color.white;

	/// <summary>
	/// The default disabled button color.
	/// </summary>
	private Color _disabledColor = Color.white;

	/// <summary>
	/// Set once the default colours are cached, so they are cached only once.
	/// </summary>
	private bool _coloursCached;

	/// <summary>
	/// Set to true for the button to be interactable.
	/// </summary>
	private bool _interactable;
	/// <summary>
	/// Get or set whether the button is interactable.
	/// </summary>
	public bool Interactable
	{
		// Starts false regardless of the Button's own state until the setter is used.
		get
		{
			return _interactable;
		}
		set
		{
			_interactable = value;
			SetInteractable( value );
		}
	}

	/// <summary>
	/// The event called when the button is pressed.
	/// </summary>
	public System.Action<FO_Button> OnButtonPressed;

	void Awake()
	{
		// The inspector colours are cached so they can be restored after the button is shown
		// disabled. A SetInteractable before Awake (on an inactive object) has cached them already.
		if ( _coloursCached )
			return;
		_coloursCached = true;
		_normalColor = Button.colors.normalColor;
		_highlightColor = Button.colors.highlightedColor;
		_pressedColor = Button.colors.pressedColor;
		_disabledColor = Button.colors.disabledColor;
	}

	/// <summary>
	/// Sets whether or not the button is interactable.
	/// </summary>
	void SetInteractable( bool interactable )
	{
		// Before Awake the inspector colours are cached first, so the ones written here are not
		// cached as the defaults.
		Awake();
		// ColorBlock is a struct, so it is copied, edited, then assigned back.
		ColorBlock colors = Button.colors;
		if ( interactable )
		{
			colors.normalColor = _normalColor;
			colors.highlightedColor = _highlightColor;
			colors.pressedColor = _pressedColor;
		}
		else
		{
			// Only the colours change; the Button stays clickable and ButtonPressed still fires.
			colors.normalColor = _disabledColor;
			colors.highlightedColor = _disabledColor;
			colors.pressedColor = _disabledColor;
		}
		Button.colors = colors;
	}

	/// <summary>
	/// Called when this button has been pressed.
	/// </summary>
	public void ButtonPressed()
	{
		if ( OnButtonPressed != null )
			OnButtonPressed( this );
	}
}
