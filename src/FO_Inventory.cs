/*
 * Runs the ship-building inventory. It keeps one button per distinct part (matched by seed, level
 * and build type) and per distinct component (matched by seed, level, base size and type), each
 * with a stack count. Nothing runs until Update finds the active ship's part manager done
 * building; the ship's own parts are then registered with a stack of zero. Collection events add
 * resources or raise stacks, and forging spends resources to add one to the selected stack while a
 * ship is docked. Thumbnails are rendered through the inventory camera: at once for components,
 * and later in Update for parts once each generated part reports it is initialized.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

public class FO_Inventory : MonoBehaviour
{
    [Header("States")]
    [SerializeField] RectTransform _inventoryPanel = null;
    [SerializeField] RectTransform _previewPanel = null;
    /// <summary>
    /// Viewport rectangle for the main camera while the inventory panel is closed; ToggleInventory
    /// applies it on close.
    /// </summary>
    [SerializeField] FO_CameraSetup _default = null;
    /// <summary>
    /// Viewport rectangle for the main camera while the inventory panel is open.
    /// </summary>
    [SerializeField] FO_CameraSetup _inventoryOpen = null;
    [SerializeField] Camera _previewCamera = null;
    [SerializeField] Camera _inventoryCamera = null;
    /// <summary>
    /// Made the active render texture during TakePicture, so ReadPixels copies from it.
    /// </summary>
    [SerializeField] RenderTexture _renderTexture_inventory = null;
    /// <summary>
    /// The single layer every previewed part or component is moved onto before its thumbnail is
    /// rendered.
    /// </summary>
    [SerializeField, Header("Cameras")] LayerMask _viewableLayer = new LayerMask();
    /// <summary>
    /// Rotation given to each model's CX_RotatePerSecond; the rotater stays disabled except while
    /// its button is hovered.
    /// </summary>
    [SerializeField] Vector3 _previewRotation = Vector3.zero;

    [Header("Creation")]
    [SerializeField] FO_PartButton _buttonPrefab = null;
    [SerializeField] Transform _buttonParent = null;
    [SerializeField] Transform _partsParent = null;
    [SerializeField] Transform _componentsParent = null;

    [Header("UI Elements")]
    [SerializeField] GameObject _forgeOptions = null;
    [SerializeField] FO_Button _forgeButton = null;
    [SerializeField] Text _resouceOwnedText = null;
    [SerializeField] Text _resouceCostText = null;
    [SerializeField] Text _previewName = null;
    [SerializeField] Text _previewDetails = null;
    [SerializeField] FO_Button _inventoryButton = null;

    /// <summary>
    /// Raised by OnButtonDrag with the dragged button and its current stack count, and only when
    /// that count is above zero.
    /// </summary>
    public Action<FO_PartButton, int> OnPartButtonDrag = null;

    /// <summary>
    /// Set from docking events; the forge options are shown only while this is non-null.
    /// </summary>
    FO_Ship _dockedShip = null;

    /// <summary>
    /// Keyed by detail objects, but lookups by seed, level and type scan every entry; direct
    /// indexing happens only in OnButtonDrag, using the details object the button itself holds.
    /// </summary>
    Dictionary<FO_ShipPart_Details, PartDetails_UI> _partDetails = new Dictionary<FO_ShipPart_Details, PartDetails_UI>();
    Dictionary<FO_ShipComponent_Details, PartDetails_UI> _componentDetails = new Dictionary<FO_ShipComponent_Details, PartDetails_UI>();
    /// <summary>
    /// Parts whose thumbnails are still pending; UpdateImages photographs each one once its
    /// generated part is initialized.
    /// </summary>
    List<FO_ShipPart_Details> _waitingOnImage = new List<FO_ShipPart_Details>();
    /// <summary>
    /// Entry whose forge cost is shown; cleared by a mouse release that selected nothing, or when
    /// the docked ship becomes null.
    /// </summary>
    PartDetails_UI _selected = null;

    /// <summary>
    /// Per-entry UI state; each constructor fills either Part or Component, never both, and the
    /// code tests Part for null to tell them apart.
    /// </summary>
    class PartDetails_UI
    {
        public int StackNum = 0;
        public FO_PG_ShipPart Part = null;
        public FO_ShipComponent Component = null;
        public FO_PartButton Button = null;
        public CX_RotatePerSecond Rotater = null;

        public PartDetails_UI(FO_PG_ShipPart part, FO_PartButton button, CX_RotatePerSecond rotater)
        {
            Part = part;
            Button = button;
            Rotater = rotater;
        }

        public PartDetails_UI(FO_ShipComponent component, FO_PartButton button, CX_RotatePerSecond rotater)
        {
            Component = component;
            Button = button;
            Rotater = rotater;
        }

        /// <summary>
        /// Returns the part's stats cost, else the component's cost, else 0 when neither is set.
        /// </summary>
        public int ConstructionCost
        {
            get
            {
                if (Part != null)
                    return Part.Stats.ConstructionCost;
                else if (Component != null)
                    return Component.ConstructionCost;

                return 0;
            }
        }
    }

    /// <summary>
    /// Separate from the static IsInitialized: this turns true only after AttemptToInitialize has
    /// loaded the ship's parts.
    /// </summary>
    bool _isInitialized = false;
    /// <summary>
    /// Set by SelectButton and OnForge so that Update's mouse-release check does not clear a
    /// selection just made; Update resets it at the end of every frame.
    /// </summary>
    bool _selectedThisFrame = false;

    // singleton implementation
    static FO_Inventory _instance = null;
    /// <summary>
    /// In the editor outside play mode the instance is found lazily in the scene; otherwise it is
    /// whatever Awake assigned, and null before any Awake.
    /// </summary>
    public static FO_Inventory Instance
    {
        get
        {
            if(Application.isEditor && !Application.isPlaying)
            {
                if(_instance == null)
                {
                    _instance = FindObjectOfType<FO_Inventory>();
                }
            }

            return _instance;
        }
    }
    /// <summary>
    /// True as soon as any instance has run Awake, which is earlier than _isInitialized.
    /// </summary>
    public static bool IsInitialized { get { return _instance != null; } }

    public bool IsOpen { get { return _inventoryPanel.gameObject.activeSelf; } }


    #region Initialization
    /// <summary>
    /// The subscriptions here are undone one for one in OnDisable.
    /// </summary>
    private void OnEnable()
    {
        _inventoryButton.OnButtonPressed += ToggleInventory;

        CX_EventSystem.Register<FO_DockingEvent>(OnShipDocked);
        CX_EventSystem.Register<FO_CollectionEvent>(OnObjectCollected);
    }

    private void OnDisable()
    {
        _inventoryButton.OnButtonPressed -= ToggleInventory;

        CX_EventSystem.Remove<FO_DockingEvent>(OnShipDocked);
        CX_EventSystem.Remove<FO_CollectionEvent>(OnObjectCollected);
    }

    /// <summary>
    /// A second inventory destroys its own GameObject, so only the first holds the singleton and
    /// the forge subscription.
    /// </summary>
    private void Awake()
    {
        if (IsInitialized)
        {
            Destroy(gameObject);
            return;
        }

        _instance = this;
        _forgeButton.OnButtonPressed += OnForge;
    }
    #endregion

    private void Update()
    {
        // Until initialization succeeds, key handling, thumbnails and deselection are all skipped.
        if (!_isInitialized)
        {
            AttemptToInitialize();
            return;
        }

        if (Input.GetKeyUp(KeyCode.I) && !FO_ExitMenu.Instance.ExitPanelActive)
            ToggleInventory(null);
        if (Input.GetKeyDown(KeyCode.Escape) && _inventoryPanel.gameObject.activeSelf)
            ToggleInventory(null);

        UpdateImages();

        // A left-button release that did not select anything this frame clears the selection and
        // refreshes the forge options.
        if (!_selectedThisFrame && Input.GetMouseButtonUp(0))
        {
            ResetSelected();
            UpdateForgeVisibility();
        }
        _selectedThisFrame = false;
    }

    /// <summary>
    /// Retried every frame until the active ship exists and has a part manager that has finished
    /// building. Parts are added with isPartOfShip true, so new entries start at a stack of zero
    /// and existing entries are not incremented.
    /// </summary>
    private void AttemptToInitialize()
    {
        if (FO_InstanceData.Instance.ActiveShip == null)
            return;
        if (FO_InstanceData.Instance.ActiveShip.PartManager == null)
            return;
        if (FO_InstanceData.Instance.ActiveShip.PartManager.IsBuilding)
            return;

        foreach(FO_PG_ShipPart part in FO_InstanceData.Instance.ActiveShip.PartManager.Parts)
        {
            AddPart(part, true);
        }

        _isInitialized = true;
    }

    /// <summary>
    /// Shows the model in the Build configuration on the viewable layer, renders the inventory
    /// camera, and copies the result into a new texture used as the button sprite. It then hides
    /// the model again and restores the previously active render texture.
    /// </summary>
    private void TakePicture(PartDetails_UI partDetails)
    {
        RenderTexture previousActive = RenderTexture.active;

        if (partDetails.Part == null)
        {
            // Components are shot from 3 units above the origin and parts from 16, since both are
            // placed at the origin.
            _inventoryCamera.transform.position = Vector3.up * 3f;
            partDetails.Component.SetPartConfiguration(FO_PartConfiguration.Build);
            partDetails.Component.gameObject.SetLayer(_viewableLayer.GetSingleLayer(), true);
        }
        else
        {
            _inventoryCamera.transform.position = Vector3.up * 16f;
            partDetails.Part.SetPartConfiguration(FO_PartConfiguration.Build);
            partDetails.Part.gameObject.SetLayer(_viewableLayer.GetSingleLayer(), true);
        }

        RenderTexture.active = _renderTexture_inventory;

        _inventoryCamera.Render();

        // The texture and read rectangle span the whole target texture; for a 256x256 target the
        // rectangle is (0, 0, 256, 256).
        Texture2D photo = new Texture2D(_inventoryCamera.targetTexture.width, _inventoryCamera.targetTexture.height);
        Rect readRect = new Rect(0f, 0f, _inventoryCamera.targetTexture.width, _inventoryCamera.targetTexture.height);
        photo.ReadPixels(readRect, 0, 0);
        photo.Apply();

        // A pivot of Vector2.zero puts the sprite's pivot at its bottom-left corner.
        partDetails.Button.PartImage = Sprite.Create(photo, readRect, Vector2.zero);
        
        if (partDetails.Part == null)
        {
            partDetails.Component.SetPartConfiguration(FO_PartConfiguration.Build_Invisible);
        }
        else
        {
            partDetails.Part.SetPartConfiguration(FO_PartConfiguration.Build_Invisible);
        }

        RenderTexture.active = previousActive;
    }

    #region Creation
    /// <summary>
    /// Generates the part from its seed and type at the origin, hidden, with a disabled rotater. It
    /// then creates its button and records both under details; Dictionary.Add throws on a repeated
    /// key, so callers check TryToFindPart first. The thumbnail is deferred to UpdateImages because
    /// the generated part may not be initialized yet.
    /// </summary>
    private void AddButton(FO_ShipPart_Details details, int stackNum)
    {
        FO_PG_ShipPart part = FO_PG_ShipPart.Generate(details.Seed, details.PartType);

        CX_RotatePerSecond rotater = part.gameObject.AddComponent<CX_RotatePerSecond>();
        rotater.SetRotation(_previewRotation);
        rotater.enabled = false;
        part.transform.position = Vector3.zero;
        part.transform.SetParent(_partsParent);
        part.SetPartConfiguration(FO_PartConfiguration.Build_Invisible);

        part.Seed = details.Seed;
        part.PartLevel = details.Level;
        part.BuildType = details.PartType;

        FO_PartButton button = Instantiate(_buttonPrefab);
        button.transform.SetParent(_buttonParent);
        button.PartDetails = details;
        button.transform.localScale = Vector3.one;
        button.NumberOfParts = stackNum;

        button.OnPointerEnter += OnMouseEnter;
        button.OnPointerExit += OnMouseExit;
        button.OnButtonPressed += OnButtonPressed;
        button.OnButtonDrag += OnButtonDrag;

        _partDetails.Add(details, new PartDetails_UI(part, button, rotater) { StackNum = stackNum });

        _waitingOnImage.Add(details);
    }

    /// <summary>
    /// Same setup as the part overload, except that the thumbnail is taken immediately instead of
    /// being queued.
    /// </summary>
    private void AddButton(FO_ShipComponent_Details details, int stackNum)
    {
        FO_ShipComponent shipComponent = FO_ShipComponent.Generate(details);

        CX_RotatePerSecond rotater = shipComponent.gameObject.AddComponent<CX_RotatePerSecond>();
        rotater.SetRotation(_previewRotation);
        rotater.enabled = false;
        shipComponent.transform.position = Vector3.zero;
        shipComponent.transform.SetParent(_componentsParent);
        shipComponent.SetPartConfiguration(FO_PartConfiguration.Build_Invisible);

        shipComponent.Seed = details.Seed;
        shipComponent.Level = details.Level;

        FO_PartButton button = Instantiate(_buttonPrefab);
        button.transform.SetParent(_buttonParent);
        button.ComponentDetails = details;
        button.transform.localScale = Vector3.one;
        button.NumberOfParts = stackNum;

        button.OnPointerEnter += OnMouseEnter;
        button.OnPointerExit += OnMouseExit;
        button.OnButtonPressed += OnButtonPressed;
        button.OnButtonDrag += OnButtonDrag;

        PartDetails_UI detailsUI = new PartDetails_UI(shipComponent, button, rotater) { StackNum = stackNum };

        _componentDetails.Add(details, detailsUI);

        // The component sits at the origin, so this turns its forward axis straight up, toward
        // where TakePicture places the camera.
        shipComponent.transform.LookAt(Vector3.up);

        TakePicture(detailsUI);

        shipComponent.SetPartConfiguration(FO_PartConfiguration.Travel);
        shipComponent.gameObject.SetLayer(_viewableLayer.GetSingleLayer(), true);
        shipComponent.SetPartConfiguration(FO_PartConfiguration.Build_Invisible);
    }
    #endregion

    #region Updates
    private void UpdateImages()
    {
        PartDetails_UI partDetails;

        // Iterates backward so RemoveAt does not shift entries that have not been visited yet.
        for (int i = _waitingOnImage.Count - 1; i >= 0; --i)
        {
            // A pending entry with no dictionary entry is simply dropped from the queue.
            if (!_partDetails.TryGetValue(_waitingOnImage[i], out partDetails))
            {
                _waitingOnImage.RemoveAt(i);
                continue;
            }

            if (partDetails.Part.IsInitialized)
            {
                TakePicture(partDetails);
                _waitingOnImage.RemoveAt(i);
            }
        }
    }

    #region AddToStack and RemoveFromStack
    /// <summary>
    /// Returns the stack of the first entry matching seed, level, base size and type, or 0 when
    /// none matches.
    /// </summary>
    public int GetStackNum(FO_ShipComponent shipComponent)
    {
        foreach(KeyValuePair<FO_ShipComponent_Details, PartDetails_UI> kvp in _componentDetails)
        {
            if( kvp.Key.Seed == shipComponent.Seed && 
                kvp.Key.Level == shipComponent.Level &&
                kvp.Key.SizeX == shipComponent.BaseSizeX &&
                kvp.Key.SizeZ == shipComponent.BaseSizeZ &&
                kvp.Key.ComponentType == shipComponent.ComponentType)
            {
                return kvp.Value.StackNum;
            }
        }

        return 0;
    }

    /// <summary>
    /// Returns false when no entry matches or the matching stack is already 0; otherwise subtracts
    /// num and shows the new count on the button.
    /// </summary>
    public bool RemoveFromStack(FO_ShipComponent shipComponent, int num)
    {
        foreach (KeyValuePair<FO_ShipComponent_Details, PartDetails_UI> kvp in _componentDetails)
        {
            if (kvp.Key.Seed == shipComponent.Seed &&
                kvp.Key.Level == shipComponent.Level &&
                kvp.Key.SizeX == shipComponent.BaseSizeX &&
                kvp.Key.SizeZ == shipComponent.BaseSizeZ &&
                kvp.Key.ComponentType == shipComponent.ComponentType)
            {
                if( kvp.Value.StackNum > 0)
                {
                    kvp.Value.StackNum -= num;
                    kvp.Value.Button.NumberOfParts = kvp.Value.StackNum;
                    return true;
                }
            }
        }

        return false;
    }

    /// <summary>
    /// Only raises an existing entry and returns false for an unknown component; it never creates a
    /// button.
    /// </summary>
    public bool AddToStack(FO_ShipComponent shipComponent, int num)
    {
        foreach (KeyValuePair<FO_ShipComponent_Details, PartDetails_UI> kvp in _componentDetails)
        {
            if (kvp.Key.Seed == shipComponent.Seed &&
                kvp.Key.Level == shipComponent.Level &&
                kvp.Key.SizeX == shipComponent.BaseSizeX &&
                kvp.Key.SizeZ == shipComponent.BaseSizeZ &&
                kvp.Key.ComponentType == shipComponent.ComponentType)
            {
                kvp.Value.StackNum += num;
                kvp.Value.Button.NumberOfParts = kvp.Value.StackNum;
                return true;
            }
        }
        return false;
    }

    /// <summary>
    /// Part overload: entries match on seed, level and build type only.
    /// </summary>
    public int GetStackNum(FO_PG_ShipPart part)
    {
        foreach (KeyValuePair<FO_ShipPart_Details, PartDetails_UI> kvp in _partDetails)
        {
            if (kvp.Key.Seed == part.Seed &&
                kvp.Key.Level == part.PartLevel &&
                kvp.Key.PartType == part.BuildType)
            {
                return kvp.Value.StackNum;
            }
        }

        return 0;
    }

    public bool RemoveFromStack(FO_PG_ShipPart part, int num)
    {
        foreach (KeyValuePair<FO_ShipPart_Details, PartDetails_UI> kvp in _partDetails)
        {
            if (kvp.Key.Seed == part.Seed &&
                kvp.Key.Level == part.PartLevel &&
                kvp.Key.PartType == part.BuildType)
            {
                if (kvp.Value.StackNum > 0)
                {
                    kvp.Value.StackNum -= num;
                    kvp.Value.Button.NumberOfParts = kvp.Value.StackNum;
                    return true;
                }
            }
        }

        return false;
    }

    public bool AddToStack(FO_PG_ShipPart part, int num)
    {
        foreach (KeyValuePair<FO_ShipPart_Details, PartDetails_UI> kvp in _partDetails)
        {
            if (kvp.Key.Seed == part.Seed &&
                kvp.Key.Level == part.PartLevel &&
                kvp.Key.PartType == part.BuildType)
            {
                kvp.Value.StackNum += num;
                kvp.Value.Button.NumberOfParts = kvp.Value.StackNum;
                return true;
            }
        }
        return false;
    }
    #endregion

    public bool IsMouseOverPanel()
    {
        // True when the pointer is over any UI object the current EventSystem raycasts against,
        // not only this panel.
        return UnityEngine.EventSystems.EventSystem.current.IsPointerOverGameObject();
    }
    #endregion

    #region Helpers
    /// <summary>
    /// A part not yet listed gets a button with a stack of 0 if it belongs to the ship, or 1 if it
    /// was collected. A listed part gains one only when collected. Its components are passed to
    /// AddComponent in every case.
    /// </summary>
    private void AddPart(FO_PG_ShipPart part, bool isPartOfShip)
    {
        PartDetails_UI detailsUI = TryToFindPart(part.Seed, part.PartLevel, part.BuildType);
        if (detailsUI == null)
        {
            // new part to add, add to both lists
            FO_ShipPart_Details newPart = new FO_ShipPart_Details(part.Seed, part.PartLevel, part.BuildType);
            AddButton(newPart, isPartOfShip ? 0 : 1);
        }
        else if (!isPartOfShip)
        {
            // increase part count
            ++detailsUI.StackNum;
            detailsUI.Button.NumberOfParts = detailsUI.StackNum;
        }

        // add parts components
        foreach (FO_ComponentManager manager in part.ComponentManagers)
        {
            foreach (FO_ShipComponent component in manager.ShipComponents)
            {
                AddComponent(component, isPartOfShip);
            }
        }
    }

    /// <summary>
    /// Same rule for components: a new one starts at 0 or 1, and an existing one is incremented
    /// only when it did not come from the ship.
    /// </summary>
    private void AddComponent(FO_ShipComponent component, bool isPartOfShip)
    {
        PartDetails_UI detailsUI = TryToFindComponent(component.Seed, component.Level, component.BaseSizeX, component.BaseSizeZ, component.ComponentType);
        if (detailsUI == null)
        {
            // new component, add it
            FO_ShipComponent_Details newComponent = component.GenerateDetails();

            AddButton(newComponent, isPartOfShip ? 0 : 1);
        }
        else
        {
            if (isPartOfShip)
                return;

            // increase component count
            ++detailsUI.StackNum;
            detailsUI.Button.NumberOfParts = detailsUI.StackNum;
        }
    }

    /// <summary>
    /// Linear scan over all component entries; returns null when none matches.
    /// </summary>
    private PartDetails_UI TryToFindComponent(int seed, int level, int sizeX, int sizeZ, FO_ShipComponentType componentType)
    {
        foreach (KeyValuePair<FO_ShipComponent_Details, PartDetails_UI> kvp in _componentDetails)
        {
            if (kvp.Key.Seed == seed && kvp.Key.Level == level && 
                kvp.Key.ComponentType == componentType && 
                kvp.Key.SizeX == sizeX && kvp.Key.SizeZ == sizeZ)
            {
                return kvp.Value;
            }
        }

        return null;
    }

    /// <summary>
    /// Linear scan over all part entries; returns null when none matches.
    /// </summary>
    private PartDetails_UI TryToFindPart(int seed, int level, FO_PartBuildType buildType)
    {
        foreach (KeyValuePair<FO_ShipPart_Details, PartDetails_UI> kvp in _partDetails)
        {
            if (kvp.Key.Seed == seed && kvp.Key.Level == level &&
                kvp.Key.PartType == buildType)
            {
                return kvp.Value;
            }
        }

        return null;
    }

    private void ResetSelected()
    {
        if(_selected != null)
        {
            _selected.Button.State = FO_PartButtonState.Default;
            _selected = null;
        }
    }

    /// <summary>
    /// The button argument is unused, which lets keyboard calls pass null. Opening the panel hides
    /// the inventory button and switches the main camera to the open viewport, and closing reverses
    /// both. Either way an activation event is raised.
    /// </summary>
    private void ToggleInventory(FO_Button button)
    {
        bool active = !_inventoryPanel.gameObject.activeSelf;
        _inventoryPanel.gameObject.SetActive(active);
        _inventoryButton.gameObject.SetActive(!active);

        if(active)
            Camera.main.rect = new Rect(_inventoryOpen.ViewportRectXY, _inventoryOpen.ViewportRectWH);
        else
            Camera.main.rect = new Rect(_default.ViewportRectXY, _default.ViewportRectWH);

        CX_EventSystem.ThrowEvent(new FO_Event_InventoryActivation(active));
    }
    #endregion

    #region Button Commands
    /// <summary>
    /// Every button in both collections is reset to Default first, so afterward only the pressed
    /// one shows Selected.
    /// </summary>
    private void OnButtonPressed(FO_PartButton button)
    {
        foreach (KeyValuePair<FO_ShipPart_Details, PartDetails_UI> kvp in _partDetails)
        {
            kvp.Value.Button.State = FO_PartButtonState.Default;
            if(kvp.Value.Button == button)
            {
                SelectButton(kvp.Value);
            }
        }

        foreach (KeyValuePair<FO_ShipComponent_Details, PartDetails_UI> kvp in _componentDetails)
        {
            kvp.Value.Button.State = FO_PartButtonState.Default;
            if (kvp.Value.Button == button)
            {
                SelectButton(kvp.Value);
            }
        }
    }

    /// <summary>
    /// Shows the entry's cost and marks it selected; the flag keeps this frame's mouse release from
    /// clearing it.
    /// </summary>
    private void SelectButton(PartDetails_UI details)
    {
        _selected = details;
        _resouceCostText.text = details.ConstructionCost.ToString();
        details.Button.State = FO_PartButtonState.Selected;

        _selectedThisFrame = true;

        UpdateForgeVisibility();
    }

    private void OnButtonDrag(FO_PartButton button)
    {
        // The entry is chosen by which details the button holds: the component table when
        // PartDetails is null, otherwise the part table.
        PartDetails_UI partDetails = button.PartDetails == null ? _componentDetails[button.ComponentDetails] : _partDetails[button.PartDetails];

        int stackNum = partDetails.StackNum;
        if (stackNum <= 0)
            return;

        if (OnPartButtonDrag != null)
            OnPartButtonDrag(button, stackNum);
    }

    /// <summary>
    /// Leaving any button closes the preview, returns every unselected button to Default, hides
    /// every model, and stops every rotater.
    /// </summary>
    private void OnMouseExit(FO_PartButton button)
    {
        _previewPanel.gameObject.SetActive(false);

        foreach (KeyValuePair<FO_ShipPart_Details, PartDetails_UI> kvp in _partDetails)
        {
            if(kvp.Value.Button.State != FO_PartButtonState.Selected)
                kvp.Value.Button.State = FO_PartButtonState.Default;

            kvp.Value.Part.SetPartConfiguration(FO_PartConfiguration.Build_Invisible);
            kvp.Value.Rotater.enabled = false;
        }

        foreach (KeyValuePair<FO_ShipComponent_Details, PartDetails_UI> kvp in _componentDetails)
        {
            if (kvp.Value.Button.State != FO_PartButtonState.Selected)
                kvp.Value.Button.State = FO_PartButtonState.Default;

            kvp.Value.Component.SetPartConfiguration(FO_PartConfiguration.Build_Invisible);
            kvp.Value.Component.SetupAsViewable(false);

            kvp.Value.Rotater.enabled = false;
        }
    }

    /// <summary>
    /// Only the hovered entry is shown. A part is highlighted with its rotation reset, while a
    /// component switches to Travel, faces Vector3.back and becomes viewable. Either way it starts
    /// rotating and its name goes on the preview panel.
    /// </summary>
    private void OnMouseEnter(FO_PartButton button)
    {
        button.State = FO_PartButtonState.MouseOver;
        foreach (KeyValuePair<FO_ShipPart_Details, PartDetails_UI> kvp in _partDetails)
        {
            if (kvp.Value.Button == button)
            {
                kvp.Value.Part.SetPartConfiguration(FO_PartConfiguration.Build_MouseOverHighlight);
                kvp.Value.Part.transform.rotation = Quaternion.identity;
                kvp.Value.Rotater.enabled = true;

                _previewPanel.gameObject.SetActive(true);
                _previewName.text = kvp.Value.Part.PartName;
                break;
            }
        }

        foreach (KeyValuePair<FO_ShipComponent_Details, PartDetails_UI> kvp in _componentDetails)
        {
            if (kvp.Value.Button == button)
            {
                kvp.Value.Component.SetPartConfiguration(FO_PartConfiguration.Travel);
                kvp.Value.Component.transform.LookAt(Vector3.back);
                kvp.Value.Component.SetupAsViewable(true);

                kvp.Value.Rotater.enabled = true;

                _previewPanel.gameObject.SetActive(true);
                _previewName.text = kvp.Value.Component.ComponentName;
                break;
            }
        }
    }

    #endregion

    #region Event Responses
    private void OnForge(FO_Button button)
    {
        // Set before the checks so that pressing the forge button never clears the selection, even
        // when nothing is forged.
        _selectedThisFrame = true;

        if (_selected == null)
            return;

        if (_selected.ConstructionCost > FO_InstanceData.Instance.TEMP_NumResources)
            return;

        // Adds one to the stack before showing it, then pays the cost. For example, with 50
        // resources and a cost of 20 the stack grows by one and 30 resources remain.
        _selected.Button.NumberOfParts = ++_selected.StackNum;
        FO_InstanceData.Instance.TEMP_NumResources -= _selected.ConstructionCost;

        UpdateForgeVisibility();
    }

    private void OnObjectCollected(FO_CollectionEvent data)
    {
        // Checked in order: a positive resource amount, then a part, then a component. Each event
        // constructor sets just one of these fields.
        if (data.Resources > 0)
        {
            FO_InstanceData.Instance.TEMP_NumResources += data.Resources;
            UpdateForgeVisibility();
        }
        else if (data.Part != null)
        {
            AddPart(data.Part, false);
        }
        else if (data.Component != null)
        {
            AddComponent(data.Component, false);
        }
    }

    private void OnShipDocked(FO_DockingEvent data)
    {
        _dockedShip = data.DockingShip;

        // A null docking ship means none is docked, so the selection is dropped along with the
        // forge options.
        if (_dockedShip == null)
            ResetSelected();

        UpdateForgeVisibility();
    }

    private void UpdateForgeVisibility()
    {
        // Forge options appear only while docked with something selected. The forge button is
        // usable when resources are at least the cost, and the owned amount is always refreshed.
        _forgeOptions.SetActive(_dockedShip != null && _selected != null);
        if(_selected != null)
        {
            _forgeButton.Interactable = FO_InstanceData.Instance.TEMP_NumResources >= _selected.ConstructionCost;
        }
        _resouceOwnedText.text = FO_InstanceData.Instance.TEMP_NumResources.ToString();
    }

    #endregion
}

/// <summary>
/// Viewport rectangle as origin and size in normalized coordinates; the defaults (0,0) and (1,1)
/// cover the full screen.
/// </summary>
[Serializable]
public class FO_CameraSetup
{
    public Vector2 ViewportRectXY = Vector2.zero;
    public Vector2 ViewportRectWH = Vector2.one;
}
