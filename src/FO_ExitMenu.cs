using UnityEngine;

public class FO_ExitMenu : MonoBehaviour
{
	#region INSTANCE 

	static FO_ExitMenu _instance = null;
	public static FO_ExitMenu Instance
	{
		get
		{
			// Outside edit mode the instance is only set by Awake, so it is null before any
			// instance has awoken.
			if ( Application.isEditor && !Application.isPlaying )
			{
				//only use FindObjectOfType if we are in the editor
				if ( _instance == null )
					_instance = FindObjectOfType<FO_ExitMenu>();
			}

			return _instance;
		}
	}
	/// <summary>
	/// Determines whether this instance is the first one to awake.  Prevents multiple instances from existing.
	/// </summary>
	/// <returns><c>true</c> if this instance is the first to awake; otherwise, <c>false</c>.</returns>
	private bool RegisterInstance()
	{
		// A later duplicate destroys its whole GameObject so only the first instance remains.
		if ( IsInitialized )
		{
			Destroy( gameObject );
			return false;
		}

		_instance = this;
		return true;
	}


	/// <summary>
	/// Returns true if this instance has been initialized.
	/// </summary>
	public static bool IsInitialized
	{
		get { return _instance != null; }
	}
	#endregion


	[SerializeField]
	GameObject _exitMenuPanel;

	public bool ExitPanelActive
	{
		get
		{
			return _exitMenuPanel.gameObject.activeSelf;
		}
	}


	/// <summary>
	/// On awake.
	/// </summary>
	void Awake()
	{
		if ( !RegisterInstance() ) return;
	}


	/// <summary>
	/// Check for the key to be pressed to quit.
	/// </summary>
	void Update()
	{
		// Escape is ignored while the inventory is open or a base is active, so those screens
		// handle it themselves.
		if ( Input.GetKeyDown( KeyCode.Escape ) && !FO_Inventory.Instance.IsOpen && FO_InstanceData.Instance.ActiveBase == null )
		{
			bool setActive = !_exitMenuPanel.activeSelf;
			_exitMenuPanel.SetActive( setActive );
		}
	}

	/// <summary>
	/// Called when the exit button has been pressed.
	/// </summary>
	public void OnExitPressed()
	{
		// Application.Quit has no effect in the editor, so the call is skipped there.
		if ( Application.isEditor )
			return;

		Application.Quit();
	}

	/// <summary>
	/// Called when the resume button has been pressed.
	/// </summary>
	public void OnResumePressed()
	{
		_exitMenuPanel.SetActive( false );
	}
}
