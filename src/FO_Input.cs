/*
 * Polls Unity's legacy Input API once per frame into cached objects for the left and right mouse
 * buttons, the scroll wheel and six movement keys. UpdateMouseButton adds press and release edges
 * and drag detection, and UpdateKey adds edges and double taps. The static accessors hand out
 * those objects through the single instance kept by Awake, so they throw a NullReferenceException
 * when no instance exists.
 */
using UnityEngine;

public class FO_Input : MonoBehaviour
{
    #region GAME_OBJECT
    // PUBLIC
    // PRIVATE
    // PROTECTED
    #endregion

    #region FIELDS
    // PUBLIC
    // PRIVATE
    // PROTECTED
    #region STATIC
    private static FO_Input _instance = null;
    #endregion
    #region ATTRIBUTES
    private float _scrollValueThisFrame;
    [SerializeField]
    private float _doubleTapTime = 0.25f;

    private FO_MouseData _leftMouseButton = new FO_MouseData();
    private FO_MouseData _rightMouseButton = new FO_MouseData();

    private FO_KeyData _forward = new FO_KeyData();
    private FO_KeyData _back = new FO_KeyData();
    private FO_KeyData _left = new FO_KeyData();
    private FO_KeyData _right = new FO_KeyData();
    private FO_KeyData _up = new FO_KeyData();
    private FO_KeyData _down = new FO_KeyData();
    #endregion
    #endregion

    #region PROPERTIES

    // PUBLIC
    // PRIVATE
    // PROTECTED
    #region STATIC
    public static FO_Input Instance
    {
        // Outside play mode in the editor the getter searches the scene when nothing is cached; in
        // play mode it returns only what Awake stored.
        get
        {
            if (Application.isEditor && !Application.isPlaying && _instance == null)
            {
                _instance = FindObjectOfType<FO_Input>();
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

    public static FO_MouseData LeftMouseButton { get { return Instance._leftMouseButton; } }
    public static FO_MouseData RightMouseButton { get { return Instance._rightMouseButton; } }
    public static FO_KeyData Forward { get { return Instance._forward; } }
    public static FO_KeyData Back { get { return Instance._back; } }
    public static FO_KeyData Left { get { return Instance._left; } }
    public static FO_KeyData Right { get { return Instance._right; } }
    public static FO_KeyData Up { get { return Instance._up; } }
    public static FO_KeyData Down { get { return Instance._down; } }
    public Vector3 MousePosition { get { return Input.mousePosition; } }
    public float ScrollValueThisFrame { get { return _scrollValueThisFrame; } }
    #endregion

    #region METHODS
    // PUBLIC
    private void Update()
    {
        UpdateMouseButton(_leftMouseButton, 0);
        UpdateMouseButton(_rightMouseButton, 1);

        UpdateScroll();

        UpdateKey(_forward, KeyCode.W);
        UpdateKey(_back, KeyCode.S);
        UpdateKey(_left, KeyCode.A);
        UpdateKey(_right, KeyCode.D);
        UpdateKey(_down, KeyCode.C);
        UpdateKey(_up, KeyCode.Space);
    }
    // PRIVATE
    private void UpdateScroll()
    {
        _scrollValueThisFrame = Input.GetAxis("Mouse ScrollWheel");
    }
    private void UpdateMouseButton(FO_MouseData mouseData, int buttonIndex)
    {

        bool wasDown = mouseData.IsDown;

        // Dragging is cleared one poll after release. On the frame where IsUpThisFrame is true,
        // IsDragging is still set, so it tells a drag ending from a click.
        if (!mouseData.IsDown && mouseData.IsDragging)
        {
            mouseData.IsDragging = false;
        }

        mouseData.IsDown = Input.GetMouseButton(buttonIndex);
        // Comparing with the previous poll also reports an edge that Unity's down or up flag did
        // not report for this frame.
        mouseData.IsDownThisFrame = Input.GetMouseButtonDown(buttonIndex) || (mouseData.IsDown && !wasDown);
        mouseData.IsUpThisFrame = Input.GetMouseButtonUp(buttonIndex) || (!mouseData.IsDown && wasDown);

        if (mouseData.IsDownThisFrame)
        {
            mouseData.MouseDownScreenLocation = Input.mousePosition;
        }

        if (mouseData.IsDown && !mouseData.IsDragging)
        {
            // Dragging starts once the pointer is more than DragRegisterDistance pixels from the
            // press point; for example, (100,100) to (103,104) is a distance of 5.
            if ((mouseData.MouseDownScreenLocation - Input.mousePosition).magnitude > FO_GameData.Instance.DragRegisterDistance)
            {
                mouseData.IsDragging = true;
            }
        }
    }
    private void UpdateKey(FO_KeyData keyData, KeyCode code)
    {
        keyData.IsDownThisFrame = Input.GetKeyDown(code);
        keyData.IsUpThisFrame = Input.GetKeyUp(code);
        keyData.IsDown = Input.GetKey(code);

        if (keyData.IsDownThisFrame)
        {
            // Presses at 10.0 s and 10.2 s give 0.2 < 0.25, so the second counts as a double tap;
            // the flag stays set while the key is held.
            keyData.IsDoubleTapped = Time.timeSinceLevelLoad - keyData.LastPressed < _doubleTapTime;
            keyData.LastPressed = Time.timeSinceLevelLoad;
        }

        if (keyData.IsUpThisFrame)
        {
            // If press and release fall in one frame, this clear wins.
            keyData.IsDoubleTapped = false;
        }
    }
    private void Awake()
    {
        if (IsInitialized)
        {
            Destroy(gameObject);
            return;
        }
        _instance = this;
    }
    #endregion
}
