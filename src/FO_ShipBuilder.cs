/*
 * Runs the in-base ship editor for a docked ship. Each frame it casts the cursor ray and turns
 * mouse presses and releases into selecting, dragging, rotating and deleting ship parts,
 * connection pairs and components. It then restyles every piece to show hover, selection, ghost
 * and error states. Parts off the centre line are kept as mirrored pairs across x = 0; moving a
 * part fills a reusable pool of ghost connection pairs, which a later click can add to the ship.
 * Inventory stacks are updated as pieces are dragged onto or off the inventory panel. Dock must
 * run before Update does anything, and Depart stops it.
 */
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Needs FO_Inventory.Instance, FO_InstanceData.Instance, FO_Input and Camera.main to exist. Start
/// subscribes to the inventory drag event, so the inventory singleton must already be alive by
/// then.
/// </summary>
public class FO_ShipBuilder : MonoBehaviour
{
    /// <summary>
    /// Parent transform for ghost connection pairs: both those created by UpdateUsedGhostParts and
    /// ship pairs moved back into the pool by RemoveConnectionFromShip.
    /// </summary>
    [SerializeField] Transform _ghostParent;
    /// <summary>
    /// Pool of candidate pairs that are not part of the ship. UpdateUsedGhostParts hands out
    /// entries from index 0 upward and deactivates the rest. AddConnectionToShip takes a pair out
    /// of this list and RemoveConnectionFromShip puts one back.
    /// </summary>
    List<FO_PG_ConnectionPair> _ghostConnections = new List<FO_PG_ConnectionPair>();

    /// <summary>
    /// Parent for newly generated components while they have not yet been placed on a face.
    /// </summary>
    [SerializeField] Transform _floatingComponentParent;
    /// <summary>
    /// Components held by no component manager. FindMouseOverSelectionData tests them separately so
    /// they can still be picked. A release off the panel returns every one of them to the
    /// inventory.
    /// </summary>
    List<FO_ShipComponent> _floatingComponents = new List<FO_ShipComponent>();

    /// <summary>
    /// Null while no ship is docked; Update returns at once in that case.
    /// </summary>
    FO_Ship _dockedShip;

    /// <summary>
    /// Cursor-ray hit data for this frame, refreshed at the start of each Update before any other
    /// step reads it.
    /// </summary>
    FO_Selection _currentFrameMouseoverData;
    FO_Selection _lastFrameMouseoverData;

    /// <summary>
    /// Current selection: the clicked item plus the mirror added by IncludeSelectedPair, so it
    /// usually holds one or two entries. Every mouse release clears it.
    /// </summary>
    List<FO_BuilderSelectable> _currentSelected = new List<FO_BuilderSelectable>();
    /// <summary>
    /// Copy of the previous frame's selection, compared against the current one by IsEqual.
    /// </summary>
    List<FO_BuilderSelectable> _lastFrameSelected = new List<FO_BuilderSelectable>();

    /// <summary>
    /// Index in _currentSelected of the item being dragged. The mirror, if there is one, sits at
    /// the other of indices 0 and 1.
    /// </summary>
    int _dragSelectedIndex;
    /// <summary>
    /// Mirror parts taken off the ship when their partner snapped onto the centre line. They are
    /// kept inactive so that GeneratePart() can reuse them.
    /// </summary>
    List<FO_PG_ShipPart> _hiddenParts = new List<FO_PG_ShipPart>();
    /// <summary>
    /// Plane fixed at drag start through the dragged object; the cursor ray is projected onto it
    /// for moving and for measuring rotation angles.
    /// </summary>
    Plane _movementPlane = new Plane();

    bool _lastFrameSelectedIsEqual;

    /// <summary>
    /// Grid step for moving parts. It also sets the hasMoved threshold and the step length used by
    /// AttemptToFindValidPosition.
    /// </summary>
    [SerializeField] float _movementGridScale = 1f;

    /// <summary>
    /// Gap from the cursor's projected point to the object at drag start, so the object keeps its
    /// position relative to the cursor instead of jumping onto it.
    /// </summary>
    Vector3 _selectedOffset = Vector3.zero;

    /// <summary>
    /// Half the world-space x width of the dragged part; any target with |x| below it snaps onto x
    /// = 0. Zero means "not measured yet": GeneratePart sets it to zero, and the first
    /// UpdateDrag_ShipPart frame only measures it.
    /// </summary>
    float _xAxisSnapDistance;
    /// <summary>
    /// When true, the dragged part is always placed at x = 0 and never given a mirror. Each release
    /// resets it to false.
    /// </summary>
    bool _forceSnapX;

    /// <summary>
    /// Rotation taken at drag start and reapplied on every move, flattened when the part sits on
    /// the centre line.
    /// </summary>
    Quaternion _selectedRotation = Quaternion.identity;
    /// <summary>
    /// Rotation step in degrees for right-button dragging; cursor angle changes are rounded to a
    /// multiple of it.
    /// </summary>
    [SerializeField] float _angleSnapping = 5f;
    /// <summary>
    /// Cursor angle around the part on the movement plane. Rotation steps are measured from it, and
    /// it advances by each step that is applied.
    /// </summary>
    float _selectedAnglePrevious;

    SelectionOptions _lastFrameSelectedType = SelectionOptions.Parts;
    /// <summary>
    /// Kind of item selected. It is set through FindClosest's out parameter on each press, or
    /// directly by GenerateComponent and GeneratePart, and it chooses the drag and delete branches.
    /// </summary>
    SelectionOptions _selectedType = SelectionOptions.Parts;

    /// <summary>
    /// _isDragging: a piece follows the cursor. _isAltDragging: the right button is rotating it
    /// instead. _isCameraDragging: a mouse drag that moves nothing.
    /// </summary>
    bool _isDragging;
    bool _isAltDragging;
    bool _isCameraDragging;

    /// <summary>
    /// Whether the current press began over the inventory panel. If so, camera dragging is
    /// suppressed for the whole gesture.
    /// </summary>
    bool _mouseOverPanelOnStart;

    private void Start()
    {
        // OnButtonDragStart creates the piece picked from an inventory button and starts dragging
        // it straight away.
        FO_Inventory.Instance.OnPartButtonDrag += OnButtonDragStart;
    }

    private void Update()
    {
        // With no docked ship, or outside the base, the builder does nothing and every field keeps
        // its value.
        if(FO_InstanceData.Instance.IsInBase == false || _dockedShip == null)
        {
            return;
        }

        // The last-frame copies are taken before the new hit test, so both frames are available
        // for comparison.
        _lastFrameSelected.Clear();
        _lastFrameSelected.AddRange(_currentSelected);
        _lastFrameMouseoverData = _currentFrameMouseoverData;
        _lastFrameSelectedType = _selectedType;

        // Fresh hit data is needed before UpdateSelection, UpdateMeshVisibility and the drag code
        // read it.
        _currentFrameMouseoverData = FindMouseOverSelectionData();

        UpdateSelection();
        _lastFrameSelectedIsEqual = IsEqual(_lastFrameSelected, _currentSelected);

        // Collision results are written before visibility is recomputed, so an error state set
        // this frame is kept by FindDesiredConfiguration.
        VerifyMeshCollisions();
        UpdateMeshVisibility();

        UpdateDrag();

        // B and N switch the whole ship's materials between build and travel modes, independent of
        // the selection.
        if (Input.GetKeyUp(KeyCode.B))
        {
            _dockedShip.SetMaterialMode(FO_PartConfiguration.Build);
        }

        if (Input.GetKeyUp(KeyCode.N))
        {
            _dockedShip.SetMaterialMode(FO_PartConfiguration.Travel);
        }

        // Debug drawing of each intersect volume: blue for parts, green for connection pairs.
        foreach (FO_PG_ShipPart part in _dockedShip.PartManager.Parts)
        {
            if (part.IntersectObject != null)
            {
                part.IntersectObject.Draw(Color.blue, 0.1f, false);
            }
        }

        foreach (FO_PG_ConnectionPair connection in _dockedShip.PartManager.ConnectionPairs)
        {
            if (connection.IntersectObject != null)
            {
                connection.IntersectObject.Draw(Color.green, 0.1f, false);
            }
        }
    }

    /// <summary>
    /// Release is handled before press, so when both happen in one frame the old gesture is closed
    /// first.
    /// </summary>
    void UpdateSelection()
    {
        //Deselection
        if (FO_Input.LeftMouseButton.IsUpThisFrame || FO_Input.RightMouseButton.IsUpThisFrame)
        {
            // A release that ends a camera orbit changes nothing in the ship.
            if(_isCameraDragging == false)
            {
                if(_isDragging == false)
                {
                    // Only a plain click changes connection pairs. Non-pair items in the selection
                    // become null when cast and are ignored by the add and remove methods.
                    AddRemoveConnectionPairs();

                    //Gotta deselect ghosts
                    if(_currentSelected.Count == 0)
                    {
                        // A click on empty space hides the whole ghost pool.
                        UpdateUsedGhostParts(0);
                    }
                }
            }

            // Only a left-button drag ends in deletion or the return of floating components. A
            // right-button rotation only resets state.
            if (_isDragging && _isAltDragging == false)
            {
                    //Deleting part
                if(FO_Inventory.Instance.IsMouseOverPanel())
                {
                    // The inventory stacks were already credited while the drag hovered the panel,
                    // so deletion only removes objects. Connected pairs are moved into the ghost
                    // pool first, and UpdateUsedGhostParts(0) then resets and hides them along
                    // with every other ghost.
                    if (_selectedType == SelectionOptions.Parts)
                    {
                        List<FO_PG_ShipPart> myDeleteParts = new List<FO_PG_ShipPart>();
                        foreach (FO_BuilderSelectable selected in _currentSelected)
                        {
                            myDeleteParts.Add(selected as FO_PG_ShipPart);
                        }
                        List<FO_PG_ConnectionPair> connectedPairs = _dockedShip.PartManager.FindConnectedPairs(myDeleteParts);

                        foreach (FO_PG_ConnectionPair pair in connectedPairs)
                        {
                            RemoveConnectionFromShip(pair);
                        }

                        UpdateUsedGhostParts(0);

                        foreach (FO_PG_ShipPart part in myDeleteParts)
                        {
                            _dockedShip.PartManager.RemovePart(part);
                            Destroy(part.gameObject);
                        }
                    }
                    else if (_selectedType == SelectionOptions.Components)
                    {
                        // The component was already returned to the stack in UpdateDrag_Component,
                        // so here it is only detached and destroyed.
                        foreach (FO_BuilderSelectable component in _currentSelected)
                        {
                            // A component still placed on a face (the cursor ray hit the ship
                            // through the panel) leaves its manager before it is destroyed.
                            FO_ComponentManager pastManager = (component as FO_ShipComponent).ComponentManager;
                            if (pastManager != null)
                            {
                                pastManager.RemoveComponent(component as FO_ShipComponent);
                                pastManager.UpdateVisuals();
                            }
                            _floatingComponents.Remove(component as FO_ShipComponent);
                            Destroy(component.gameObject);
                        }
                    }
                }
                else
                {
                    // Dropped off the panel: every component not attached to a face goes back to
                    // the inventory and is destroyed. The loop runs backwards so that RemoveAt
                    // leaves the remaining indices valid.
                    for(int i= _floatingComponents.Count-1; i>=0; i--)
                    {
                        FO_Inventory.Instance.AddToStack(_floatingComponents[i], 1);
                        Destroy(_floatingComponents[i].gameObject);
                        _floatingComponents.RemoveAt(i);
                    }                    
                }
            }


            // Every release resets the drag state and clears the selection, gives control back to
            // the camera and sends a select event with no selection.
            _isDragging = false;
            _isAltDragging = false;
            _forceSnapX = false;

            _currentSelected.Clear();
            CX_EventSystem.ThrowEvent<FO_Event_Builder_UpdateCameraState>(new FO_Event_Builder_UpdateCameraState(true));
            CX_EventSystem.ThrowEvent<FO_Event_Builder_Select>(new FO_Event_Builder_Select(null, _dockedShip.transform.position));
        }

        if (FO_Input.LeftMouseButton.IsDownThisFrame || FO_Input.RightMouseButton.IsDownThisFrame)
        {
            // Components, pairs and parts can all be clicked. If nothing is hit, the selection
            // keeps its contents, but _selectedType is still overwritten through the out
            // parameter.
            FO_BuilderSelectable selectable = _currentFrameMouseoverData.FindClosest(out _selectedType, SelectionOptions.Components|SelectionOptions.ConnectionPairs|SelectionOptions.Parts);
            if(selectable != null)
            {
                _currentSelected.Clear();
                _currentSelected.Add(selectable);

                // Adds the mirror of the clicked part or pair, so both are moved or styled
                // together.
                IncludeSelectedPair();
                CX_EventSystem.ThrowEvent<FO_Event_Builder_Select>(new FO_Event_Builder_Select(_currentFrameMouseoverData, _dockedShip.transform.position));
            }

            //Dragging
            _mouseOverPanelOnStart = FO_Inventory.Instance.IsMouseOverPanel();

            // Dragging starts only off the panel. The hit test leaves out connection pairs, so
            // clicking a pair gives IndexOf -1 and no drag starts.
            if (_mouseOverPanelOnStart == false && _currentSelected.Count > 0)
            {
                SelectionOptions selectedType;
                FO_BuilderSelectable selectedObject = _currentFrameMouseoverData.FindClosest(out selectedType, SelectionOptions.Components|SelectionOptions.Parts);

                _dragSelectedIndex = _currentSelected.IndexOf(selectedObject);
                if (_dragSelectedIndex >= 0)
                {
                    // A lone part with an empty inventory stack is held on the centre line,
                    // because making a mirror takes one more from the stack.
                    _forceSnapX = EvaluateForceSnap(selectedType);
                    _selectedRotation = _currentSelected[_dragSelectedIndex].transform.rotation;
                    // A part whose half-width is 1.5 snaps to x = 0 whenever its target x lies
                    // between -1.5 and 1.5.
                    _xAxisSnapDistance = _currentSelected[_dragSelectedIndex].WorldBounds.extents.x;

                    // The right button rotates the piece instead of moving it.
                    _isAltDragging = FO_Input.RightMouseButton.IsDownThisFrame;
                    _isDragging = true;

                    // Example: if the object is at (2,0,5) and the cursor projects to (1.5,0,5),
                    // the offset is (0.5,0,0), and that gap is kept for the whole drag.
                    _movementPlane = FO_ShipBuilderTools.FindMovementPlane(selectedObject.transform.position);
                    Vector3 projectedHitPosition = FO_ShipBuilderTools.FindProjectedLocation(FO_Input.Instance.MousePosition, _movementPlane);
                    _selectedOffset = selectedObject.transform.position - projectedHitPosition;
                    // Starting angle from which right-button rotation steps are measured.
                    _selectedAnglePrevious = FO_ShipBuilderTools.FindCurrentAngle(FO_Input.Instance.MousePosition, _movementPlane, _currentSelected[_dragSelectedIndex].transform.position);
                }
            }

            // The camera is frozen while a piece is dragged or when the press began on the panel.
            if (_isDragging || _mouseOverPanelOnStart)
            {
                CX_EventSystem.ThrowEvent<FO_Event_Builder_UpdateCameraState>(new FO_Event_Builder_UpdateCameraState(false));
            }
        }

        // Any mouse drag that moves no piece counts as a camera drag, except in a gesture that
        // started on the panel.
        _isCameraDragging = (FO_Input.LeftMouseButton.IsDragging || FO_Input.RightMouseButton.IsDragging) && _isDragging == false;
        if (_mouseOverPanelOnStart)
        {
            _isCameraDragging = false;
        }
    }

    /// <summary>
    /// Returns true only for a single selected part whose inventory stack is empty. Multi-item
    /// selections and components or pairs never force the snap.
    /// </summary>
    bool EvaluateForceSnap(SelectionOptions selectedType)
    {
        if(_currentSelected.Count > 1)
        {
            return false;
        }

        if(selectedType != SelectionOptions.Parts)
        {
            return false;
        }

        return FO_Inventory.Instance.GetStackNum(_currentSelected[0] as FO_PG_ShipPart) == 0;
    }

    /// <summary>
    /// Right release moves selected ship pairs into the ghost pool; left release adds selected
    /// ghost pairs to the ship.
    /// </summary>
    void AddRemoveConnectionPairs()
    {
        if(FO_Input.RightMouseButton.IsUpThisFrame)
        {
            foreach (FO_BuilderSelectable current in _currentSelected)
            {
                RemoveConnectionFromShip(current as FO_PG_ConnectionPair);
            }
        }
        else if(FO_Input.LeftMouseButton.IsUpThisFrame)
        {
            foreach (FO_BuilderSelectable current in _currentSelected)
            {
                AddConnectionToShip(current as FO_PG_ConnectionPair);
            }
        }
    }

    /// <summary>
    /// Parts look up their mirror through the part manager. Pairs look it up in the ghost pool or
    /// the ship, depending on whether they are ghosts. Components get no partner. If the lookup
    /// gives back the item itself, nothing is added.
    /// </summary>
    void IncludeSelectedPair()
    {
        if(_currentSelected.Count == 0)
        {
            return;
        }

        FO_BuilderSelectable pairSelected = null;
        switch(_selectedType)
        {
            case SelectionOptions.Parts:
                pairSelected = _dockedShip.PartManager.FindPair(_currentSelected[0] as FO_PG_ShipPart);
                break;
            case SelectionOptions.ConnectionPairs:
                if(_currentSelected[0].GetPartConfiguration() == FO_PartConfiguration.Build_Ghost)
                {
                    pairSelected = FO_PG_ShipPartManager.FindPair(_currentSelected[0] as FO_PG_ConnectionPair, _ghostConnections);
                }
                else
                {
                    pairSelected = _dockedShip.PartManager.FindPair(_currentSelected[0] as FO_PG_ConnectionPair);
                }
                break;
        }        

        if(pairSelected != null && pairSelected != _currentSelected[0])
        {
            _currentSelected.Add(pairSelected);
        }
    }

    void UpdateMeshVisibility()
    {
        SelectionOptions selectedType;
        // Computed once so that every pair is compared against the same hovered item.
        FO_BuilderSelectable mouseOverSelected = _currentFrameMouseoverData.FindClosest(out selectedType, SelectionOptions.Components | SelectionOptions.ConnectionPairs | SelectionOptions.Parts);

        FO_PartConfiguration desiredConfiguration = FO_PartConfiguration.Build;
        foreach (FO_PG_ShipPart part in _dockedShip.PartManager.Parts)
        {
            // Parts hidden over the panel stay Build_Invisible here until the drag code shows them
            // again.
            desiredConfiguration = FindDesiredConfiguration_Part(part);

            if (part.GetPartConfiguration() != desiredConfiguration)
            {
                part.SetPartConfiguration(desiredConfiguration);
            }

            // All component managers of a part share one state, derived from the part and the
            // hovered component or visual.
            desiredConfiguration = FindDesiredConfiguration_Component(part);
            foreach (FO_ComponentManager comp in part.ComponentManagers)
            {
                comp.SetPartConfiguration(desiredConfiguration);
            }
        }

        desiredConfiguration = FO_PartConfiguration.Build;
        foreach (FO_PG_ConnectionPair connection in _dockedShip.PartManager.ConnectionPairs)
        {
            desiredConfiguration = FindDesiredConfiguration(connection, mouseOverSelected);

            if (connection.GetPartConfiguration() != desiredConfiguration)
            {
                connection.SetPartConfiguration(desiredConfiguration);
            }
        }

        desiredConfiguration = FO_PartConfiguration.Build;
        foreach (FO_PG_ConnectionPair connection in _ghostConnections)
        {
            desiredConfiguration = FindDesiredConfiguration(connection, mouseOverSelected);

            if (connection.GetPartConfiguration() != desiredConfiguration)
            {
                connection.SetPartConfiguration(desiredConfiguration);
            }
        }
    }

    /// <summary>
    /// Priority: invisible, then hovered, then selected, then plain build. Hover uses the hit
    /// data's ShipPart directly, not the FindClosest result used for pairs.
    /// </summary>
    FO_PartConfiguration FindDesiredConfiguration_Part(FO_PG_ShipPart part)
    {
        if(part.GetPartConfiguration() == FO_PartConfiguration.Build_Invisible)
        {
            return FO_PartConfiguration.Build_Invisible;
        }

        if(_currentFrameMouseoverData.ShipPart == part)
        {
            return FO_PartConfiguration.Build_MouseOverHighlight;
        }

        if(_currentSelected.Contains(part))
        {
            return FO_PartConfiguration.Build_Selected;
        }

        return FO_PartConfiguration.Build;
    }

    /// <summary>
    /// Highlights a part's components when the part is hovered or selected, when the hovered
    /// component belongs to one of its managers, or when a manager contains the hovered visual. A
    /// single match lights all the part's managers.
    /// </summary>
    FO_PartConfiguration FindDesiredConfiguration_Component(FO_PG_ShipPart part)
    {
        bool isHighlighted = false;

        if(_currentFrameMouseoverData.ShipPart == part || _currentSelected.Contains(part))
        {
            isHighlighted = true;
        }

        if(isHighlighted == false && _currentFrameMouseoverData.ShipComponent != null)
        {
            foreach(FO_ComponentManager comp in part.ComponentManagers)
            {
                if(_currentFrameMouseoverData.ShipComponent.ComponentManager == comp)
                {
                    isHighlighted = true;
                    break;
                }
            }
        }

        if(isHighlighted == false && _currentFrameMouseoverData.ShipComponentVisual != null)
        {
            foreach(FO_ComponentManager comp in part.ComponentManagers)
            {
                if(comp.ContainsVisual(_currentFrameMouseoverData.ShipComponentVisual))
                {
                    isHighlighted = true;
                    break;
                }
            }
        }

        return isHighlighted ? FO_PartConfiguration.Build_MouseOverHighlight : FO_PartConfiguration.Build;
    }

    /// <summary>
    /// Priority: invisible, error, ghost, hover, selected, build. An error pair toggles only
    /// between its selected and unselected error forms; for ship pairs, only VerifyMeshCollisions
    /// clears it. Ghosts always stay ghosts. Hover is ignored while a piece or the camera is being
    /// dragged.
    /// </summary>
    FO_PartConfiguration FindDesiredConfiguration(FO_BuilderSelectable part, FO_BuilderSelectable mouseOverSelected)
    {
        FO_PartConfiguration initialConfiguration = part.GetPartConfiguration();

        if (initialConfiguration == FO_PartConfiguration.Build_Invisible)
        {
            return FO_PartConfiguration.Build_Invisible;
        }

        if (initialConfiguration == FO_PartConfiguration.Build_ErrorState || initialConfiguration == FO_PartConfiguration.Build_ErrorState_Selected)
        {
            return _currentSelected.Contains(part) ? FO_PartConfiguration.Build_ErrorState_Selected : FO_PartConfiguration.Build_ErrorState;
        }

        if (initialConfiguration == FO_PartConfiguration.Build_Ghost)
        {
            return FO_PartConfiguration.Build_Ghost;
        }

        if (_isDragging == false && _isCameraDragging == false)
        {
            if (part == mouseOverSelected)
            {
                return FO_PartConfiguration.Build_MouseOverHighlight;
            }

            if(part == _currentFrameMouseoverData.ShipPart)
            {
                return FO_PartConfiguration.Build_MouseOverHighlight;
            }
        }

        if (_currentSelected.Contains(part))
        {
            return FO_PartConfiguration.Build_Selected;
        }

        return FO_PartConfiguration.Build;
    }

    /// <summary>
    /// Checks at most one pair per frame and returns after it, checking ship pairs before ghosts. A
    /// flagged pair that is not yet initialised is skipped and keeps its flag for a later frame.
    /// </summary>
    void VerifyMeshCollisions()
    {
        foreach (FO_PG_ConnectionPair connection in _dockedShip.PartManager.ConnectionPairs)
        {
            if (connection.NeedsCollisionVerification)
            {
                if(connection.IsInitialized == false)
                {
                    continue;
                }

                // The flag is cleared first, so each request is checked only once.
                connection.NeedsCollisionVerification = false;
                if (VerifyCollision(connection))
                {
                    connection.SetPartConfiguration(FO_PartConfiguration.Build);
                }
                else
                {
                    // A ship pair that fails stays in Build_ErrorState until a later check passes.
                    connection.SetPartConfiguration(FO_PartConfiguration.Build_ErrorState);
                }

                return;
            }
        }

        foreach (FO_PG_ConnectionPair connection in _ghostConnections)
        {
            if(connection.IsInitialized == false)
            {
                continue;
            }

            if (connection.NeedsCollisionVerification)
            {
                connection.NeedsCollisionVerification = false;
                // A ghost that passes is shown as a ghost. One that fails stays hidden, as
                // OnPartMoved left it.
                if (VerifyCollision(connection))
                {
                    connection.SetHidded(false);
                    connection.SetPartConfiguration(FO_PartConfiguration.Build_Ghost);
                }
                return;
            }
        }
    }

    /// <summary>
    /// With only one item in stock, no mirror can be taken, so the snap to the centre line is
    /// forced. The Generate methods make the new piece _currentSelected[0], which is then taken
    /// from the stack.
    /// </summary>
    void OnButtonDragStart(FO_PartButton button, int numAvailable)
    {
        if(numAvailable == 1)
        {
            _forceSnapX = true;
        }

        if (button.PartDetails != null)
        {
            GeneratePart(button.PartDetails);

            FO_Inventory.Instance.RemoveFromStack(_currentSelected[0] as FO_PG_ShipPart, 1);
        }
        else
        {
            GenerateComponent(button.ComponentDetails);

            FO_Inventory.Instance.RemoveFromStack(_currentSelected[0] as FO_ShipComponent, 1);
        }
    }

    /// <summary>
    /// Connection pairs are never dragged; only components and parts have drag branches.
    /// </summary>
    void UpdateDrag()
    {
        if (_isDragging == false)
        {
            return;
        }

        if(_selectedType == SelectionOptions.Components)
        {
            UpdateDrag_Component();
        }
        else if(_selectedType == SelectionOptions.Parts)
        {
            if (_isAltDragging)
            {
                UpdateAltDrag_ShipPart();
            }
            else
            {
                UpdateDrag_ShipPart();
            }
        }
    }

    /// <summary>
    /// A found placement moves the component onto the ship's surface and attaches it to the chosen
    /// manager. With none, the component floats along the cursor ray with its last remembered
    /// distance and facing. The panel check below then hides the selection and returns it to the
    /// stack, or does the reverse.
    /// </summary>
    void UpdateDrag_Component()
    {
        FO_ShipComponent component = _currentSelected[_dragSelectedIndex] as FO_ShipComponent;

        Ray cameraRay = Camera.main.ScreenPointToRay(Input.mousePosition);

        FO_ComponentPlacementData placementData = FO_ShipBuilderTools.FindPlacementData(component, _dockedShip, cameraRay, 500f);
        if(placementData != null)
        {
            // Unity's Vector3 inequality treats nearly equal positions as equal, so a tiny change
            // does not trigger a rebuild.
            bool needsUpdate = placementData.SelectedLocation != component.transform.position;

            if (needsUpdate)
            {
                List<FO_ComponentManager> changedManagers = new List<FO_ComponentManager>();
                if (component.ComponentManager != null)
                {
                    FO_ComponentManager pastManager = component.ComponentManager;
                    pastManager.RemoveComponent(component);
                    changedManagers.Add(pastManager);
                    // The component counts as floating between leaving its old manager and joining
                    // a new one.
                    _floatingComponents.Add(component);
                }

                component.transform.position = placementData.SelectedLocation;
                // LookAt points the component's forward along the surface normal, with the given
                // up vector.
                component.transform.LookAt(placementData.SelectedLocation + placementData.SelectedNormal, placementData.SelectedUp);

                // Stored for frames when no placement is found. Until the first placement, the
                // distance is 0, so GetPoint returns the ray origin.
                TEMP_storedDistance = (Camera.main.transform.position - component.transform.position).magnitude;
                TEMP_storedSurfaceNormal = placementData.SelectedNormal;
                TEMP_storedUp = placementData.SelectedUp;

                if (placementData.SelectedOption != null)
                {
                    placementData.SelectedOption.ComponentManager.AddComponent(component, placementData.SelectedOption);

                    if (changedManagers.Contains(placementData.SelectedOption.ComponentManager) == false)
                    {
                        changedManagers.Add(placementData.SelectedOption.ComponentManager);
                    }

                    _floatingComponents.Remove(component);
                }

                // Each changed manager is refreshed once, even when the old and new managers are
                // the same.
                foreach (FO_ComponentManager comp in changedManagers)
                {
                    comp.UpdateVisuals();
                }

                _dockedShip.BuildSystem_UpdateShip();

                CX_EventSystem.ThrowEvent<FO_Event_RequestEnergyUpdate>(new FO_Event_RequestEnergyUpdate());
            }
        }
        else
        {
            if(component.ComponentManager != null)
            {
                FO_ComponentManager pastManager = component.ComponentManager;
                pastManager.RemoveComponent(component);
                pastManager.UpdateVisuals();
                _floatingComponents.Add(component);
            }

            component.transform.position = cameraRay.GetPoint(TEMP_storedDistance);
            component.transform.LookAt(component.transform.position + TEMP_storedSurfaceNormal, TEMP_storedUp);
        }

        // Checking the first item's configuration makes the stack change happen once per crossing
        // of the panel edge, not once per frame.
        if(FO_Inventory.Instance.IsMouseOverPanel())
        {
            if (_currentSelected[0].GetPartConfiguration() != FO_PartConfiguration.Build_Invisible)
            {
                foreach (FO_BuilderSelectable selected in _currentSelected)
                {
                    selected.SetPartConfiguration(FO_PartConfiguration.Build_Invisible);
                }

                FO_Inventory.Instance.AddToStack(_currentSelected[0] as FO_ShipComponent, _currentSelected.Count);

                _dockedShip.BuildSystem_UpdateShip();

                CX_EventSystem.ThrowEvent<FO_Event_RequestEnergyUpdate>(new FO_Event_RequestEnergyUpdate());
            }
        }
        else
        {
            if(_currentSelected[0].GetPartConfiguration() == FO_PartConfiguration.Build_Invisible)
            {
                foreach (FO_BuilderSelectable selected in _currentSelected)
                {
                    selected.SetPartConfiguration(FO_PartConfiguration.Build);
                }

                FO_Inventory.Instance.RemoveFromStack(_currentSelected[0] as FO_ShipComponent, _currentSelected.Count);
            }
        }
    }

    /// <summary>
    /// A new component becomes the only selection and starts out floating and dragged. The movement
    /// plane is not set because component dragging uses the camera ray directly.
    /// </summary>
    internal void GenerateComponent(FO_ShipComponent_Details details)
    {
        FO_ShipComponent newComponent = FO_ShipComponent.Generate(details);

        _currentSelected.Clear();
        _currentSelected.Add(newComponent);

        _isDragging = true;
        _dragSelectedIndex = 0;

        _floatingComponents.Add(newComponent);
        newComponent.transform.SetParent(_floatingComponentParent);

        _selectedType = SelectionOptions.Components;
    }

    /// <summary>
    /// Moves the dragged part on the grid, pushes it clear of other parts, snaps it to the centre
    /// line or keeps a mirror, rebuilds connections, and handles the panel.
    /// </summary>
    void UpdateDrag_ShipPart()
    {
        // The first frame after GeneratePart only measures the part's width; the part does not
        // move that frame.
        if(_xAxisSnapDistance == 0)
        {
            _xAxisSnapDistance = _currentSelected[_dragSelectedIndex].WorldBounds.extents.x;
            return;
        }

        // Index of the mirror; it is used only when two items are selected.
        int otherIndex = _dragSelectedIndex == 0 ? 1 : 0;

        FO_PG_ShipPart ourPart = _currentSelected[_dragSelectedIndex] as FO_PG_ShipPart;
   
        //Find new position based on the intersection of movement plane and our cursor ray
        Vector3 projectedHitPosition = FO_ShipBuilderTools.FindProjectedLocation(FO_Input.Instance.MousePosition, _movementPlane);
        Vector3 desiredPosition = projectedHitPosition + _selectedOffset;

        //Rounded to multiple of movement scale
        desiredPosition.x = Mathf.Round(desiredPosition.x / _movementGridScale) * _movementGridScale;
        // Example with grid 1: a y of -0.6 rounds to -1, and x = 2.4 rounds to 2. Mathf.Round
        // sends exact halves to the even number.
        desiredPosition.y = Mathf.Round(desiredPosition.y / _movementGridScale) * _movementGridScale;
        desiredPosition.z = Mathf.Round(desiredPosition.z / _movementGridScale) * _movementGridScale;

        // Moves only when the snapped target is more than about 0.71 grid steps away; for example,
        // with grid 1 a target one unit away gives 1 > 0.5.
        bool hasMoved = (ourPart.transform.position - desiredPosition).sqrMagnitude > _movementGridScale * _movementGridScale * 0.5f;

        Vector3 goodDesiredPosition;
        // If no clear spot is found, the part stays where it is this frame.
        if (AttemptToFindValidPosition(ourPart, desiredPosition, out goodDesiredPosition) == false)
        {
            hasMoved = false;
        }
        desiredPosition = goodDesiredPosition;

        if (hasMoved)
        {
            FO_PG_ShipPart otherPart = null;

            // Example: half-width 1.5 and target x 1.0 puts the part on x = 0, alone; target x 2.0
            // keeps it off-centre, with a mirror at -2.0.
            bool forcedZero = Mathf.Abs(desiredPosition.x) < _xAxisSnapDistance || _forceSnapX;

            if(forcedZero)
            {
                desiredPosition.x = 0f;
            }
            
            ourPart.transform.position = desiredPosition;

            //Establish rotation. Snap to make perfectly flat if near zero
            if (forcedZero)
            {
                // Keeps only a rotation about the x axis, as large as the angle between world
                // forward and the part's forward. Yaw and roll are dropped, so the centred part
                // stays symmetric.
                float angle = Vector3.SignedAngle(Vector3.forward, _selectedRotation * Vector3.forward, Vector3.right);
                ourPart.transform.rotation = Quaternion.AngleAxis(angle, Vector3.right);
            }
            else
            {
                ourPart.transform.rotation = _selectedRotation;
            }

            List<FO_PG_ShipPart> changedParts = new List<FO_PG_ShipPart>() { ourPart };
            
            //No longer a symetric part, until we get another or it hits the menu
            if (_currentSelected.Count > 1 && forcedZero)
            {
                // Merging onto the centre: the mirror's pairs go to the ghost pool, and the mirror
                // leaves the ship and the selection. It is parked inactive for reuse, and one part
                // goes back to the stack.
                FO_PG_ShipPart otherSelected = _currentSelected[otherIndex] as FO_PG_ShipPart;
                foreach (FO_PG_ConnectionPair pair in _dockedShip.PartManager.FindConnectedPairs(new List<FO_PG_ShipPart>() { otherSelected }))
                {
                    RemoveConnectionFromShip(pair);
                }
                _dockedShip.PartManager.RemovePart(otherSelected);
                _currentSelected.Remove(otherSelected);
                _hiddenParts.Add(otherSelected);
                otherSelected.gameObject.SetActive(false);

                ourPart.PairedPart = ourPart;
                // After the removal only the dragged part is left, at index 0.
                _dragSelectedIndex = 0;

                FO_Inventory.Instance.AddToStack(ourPart, 1);
            }
            //Becomes symetric part again
            else if (_forceSnapX == false && _currentSelected.Count == 1 && forcedZero == false)
            {
                // Leaving the centre with no forced snap: a mirror is reused or created and linked
                // both ways, and one part is taken from the stack.
                FO_PG_ShipPart generatedPart = GeneratePart();
                generatedPart.Initialize(ourPart);

                _dockedShip.PartManager.AddPart(generatedPart);
                _currentSelected.Add(generatedPart);

                //Flip its rotation
                generatedPart.transform.localRotation = Quaternion.Euler(ourPart.transform.localRotation.eulerAngles.x, -ourPart.transform.localRotation.eulerAngles.y, -ourPart.transform.localRotation.eulerAngles.z);

                ourPart.PairedPart = generatedPart;
                generatedPart.PairedPart = ourPart;

                FO_Inventory.Instance.RemoveFromStack(ourPart, 1);
            }
         
            //Mirror the movement of our paired part (if it exists)
            if(_currentSelected.Count > 1)
            {
                // Mirrors in the parent's local space; for example, local (3,1,2) gives (-3,1,2).
                otherPart = _currentSelected[otherIndex] as FO_PG_ShipPart;
                if (otherPart != null)
                {
                    Vector3 mirroredPosition = ourPart.transform.localPosition;
                    mirroredPosition.x *= -1f;

                    changedParts.Add(otherPart);
                    otherPart.transform.localPosition = mirroredPosition;
                }
            }

            // Runs only after the part and its mirror have their final transforms.
            OnPartMoved(ourPart, otherPart);
            _dockedShip.BuildSystem_UpdateShip();

            CX_EventSystem.ThrowEvent<FO_Event_RequestEnergyUpdate>(new FO_Event_RequestEnergyUpdate());
        }

        //Delete part if over menu
        if (FO_Inventory.Instance.IsMouseOverPanel())
        {
            // While over the panel, the parts, their pairs and all ghosts are hidden. The first
            // frame of each crossing also returns the parts and every component on them to the
            // stacks.
            List<FO_PG_ShipPart> currentParts = new List<FO_PG_ShipPart>();
            foreach (FO_BuilderSelectable selected in _currentSelected)
            {
                currentParts.Add(selected as FO_PG_ShipPart);
            }

            if (_currentSelected[0].GetPartConfiguration() != FO_PartConfiguration.Build_Invisible)
            {
                FO_Inventory.Instance.AddToStack(_currentSelected[0] as FO_PG_ShipPart, _currentSelected.Count);

                foreach (FO_PG_ShipPart part in currentParts)
                {
                    part.SetPartConfiguration(FO_PartConfiguration.Build_Invisible);

                    foreach(FO_ComponentManager manager in part.ComponentManagers)
                    {
                        foreach(FO_ShipComponent component in manager.ShipComponents)
                        {
                            FO_Inventory.Instance.AddToStack(component, 1);
                        }
                    }
                }
            }

            List<FO_PG_ConnectionPair> connectedPairs = _dockedShip.PartManager.FindConnectedPairs(currentParts);
            foreach (FO_PG_ConnectionPair pair in connectedPairs)
            {
                pair.SetPartConfiguration(FO_PartConfiguration.Build_Invisible);
            }

            UpdateUsedGhostParts(0);

            _dockedShip.BuildSystem_UpdateShip();

            CX_EventSystem.ThrowEvent<FO_Event_RequestEnergyUpdate>(new FO_Event_RequestEnergyUpdate());
        }
        else
        {            
            // Leaving the panel reverses this once: stock is taken back, the parts show as
            // selected and their pairs reappear.
            List<FO_PG_ShipPart> currentParts = new List<FO_PG_ShipPart>();
            foreach (FO_BuilderSelectable selected in _currentSelected)
            {
                currentParts.Add(selected as FO_PG_ShipPart);
            }

            if (_currentSelected[0].GetPartConfiguration() == FO_PartConfiguration.Build_Invisible)
            {
                FO_Inventory.Instance.RemoveFromStack(_currentSelected[0] as FO_PG_ShipPart, _currentSelected.Count);

                foreach (FO_PG_ShipPart part in currentParts)
                {
                    part.SetPartConfiguration(FO_PartConfiguration.Build_Selected);

                    foreach (FO_ComponentManager manager in part.ComponentManagers)
                    {
                        foreach (FO_ShipComponent component in manager.ShipComponents)
                        {
                            FO_Inventory.Instance.RemoveFromStack(component, 1);
                        }
                    }
                }

                List<FO_PG_ConnectionPair> connectedPairs = _dockedShip.PartManager.FindConnectedPairs(currentParts);
                foreach (FO_PG_ConnectionPair pair in connectedPairs)
                {
                    pair.SetPartConfiguration(FO_PartConfiguration.Build);
                }
            }
        }
    }
    
    /// <summary>
    /// Rebuilds every pair attached to the moved parts and places ghost pairs for the closest
    /// candidate connection. Ghosts start hidden and are shown only after VerifyMeshCollisions
    /// passes them.
    /// </summary>
    void OnPartMoved(FO_PG_ShipPart shipPart, FO_PG_ShipPart pairedPart)
    {
        List<FO_PG_ShipPart> parts = new List<FO_PG_ShipPart>() { shipPart };
        if(pairedPart != null)
        {
            parts.Add(pairedPart);
        }

        List<FO_PG_ConnectionPair> usedPairs = _dockedShip.PartManager.FindConnectedPairs(parts);
        FO_PG_ConnectionPair_Details newDetails = FO_ShipBuilderTools.FindClosestConnectionPair(shipPart, _dockedShip.PartManager.Parts, _dockedShip.PartManager.ConnectionPairs);
        // Ghosts are used only when the dragged part, and its mirror if present, have connections.
        // Otherwise the pool is emptied.
        if (newDetails != null && shipPart.Connections.Count > 0)
        {
            if((pairedPart == null || pairedPart.Connections.Count > 0) )
            {
                int numGhosts = 2;
                // If both ends belong to the selection, for example a part joined to its own
                // mirror across the centre, the mirrored candidate is the same pair, so one ghost
                // is enough.
                if(_currentSelected.Contains(newDetails.ConnectionA.Owner) && _currentSelected.Contains(newDetails.ConnectionB.Owner))
                {
                    numGhosts = 1;
                }

                List<FO_PG_ConnectionPair> usedGhosts = UpdateUsedGhostParts(numGhosts);
                usedGhosts[0].UpdateConnections(newDetails);
                if(usedGhosts.Count > 1)
                {
                    // The second ghost gets the mirror image of the first candidate.
                    usedGhosts[1].UpdateConnections(FindPair(newDetails));                    
                }

                usedPairs.AddRange(usedGhosts);
                foreach(FO_PG_ConnectionPair ghost in usedGhosts)
                {
                    ghost.SetHidded(true);
                }
            }
            else
            {
                UpdateUsedGhostParts(0);
            }
        }
        else
        {
            UpdateUsedGhostParts(0);
        }

        foreach (FO_PG_ConnectionPair connection in usedPairs)
        {
            connection.Rebuild();
        }
    }

    /// <summary>
    /// Steps from the target back toward the part's current position, one grid step at a time along
    /// the largest remaining axis, until the bounds are clear. It gives up after 50 steps or once
    /// within 0.6 of a step of the part, returning false. A target already that close fails at
    /// once. On failure, validPosition is the original target.
    /// </summary>
    bool AttemptToFindValidPosition(FO_PG_ShipPart shipPart, Vector3 newPosition, out Vector3 validPosition)
    {
        Vector3 desiredDiff = shipPart.transform.position - newPosition;
        validPosition = newPosition;

        int numIterations = 50;
        Vector3 diffAbsolute = Vector3.zero;

        Bounds desiredBounds = new Bounds(newPosition, shipPart.WorldBounds.size);
        while (desiredDiff.magnitude > _movementGridScale*0.6f)
        {
            if(numIterations <= 0)
            {
                break;
            }

            if (IsValidPosition(desiredBounds))
            {
                validPosition = newPosition;
                return true;
            }

            //We've intersected a part, try a closer position
            diffAbsolute = new Vector3(Mathf.Abs(desiredDiff.x), Mathf.Abs(desiredDiff.y), Mathf.Abs(desiredDiff.z));
            // Example with grid 1: part at (0,0,0) and target (3,0,1) tries (2,0,1), then (1,0,1),
            // then (1,0,0) when the x and z differences tie, then (0,0,0), and returns false.
            if (diffAbsolute.x > diffAbsolute.y && diffAbsolute.x > diffAbsolute.z)
            {
                newPosition += Vector3.right * Mathf.Sign(desiredDiff.x) * _movementGridScale;
            }
            else if (diffAbsolute.y > diffAbsolute.z)
            {
                newPosition += Vector3.up * Mathf.Sign(desiredDiff.y) * _movementGridScale;
            }
            else
            {
                newPosition += Vector3.forward * Mathf.Sign(desiredDiff.z) * _movementGridScale;
            }

            desiredBounds.center = newPosition;
            desiredDiff = shipPart.transform.position - newPosition;
            numIterations--;
        }

        return false;
    }

    /// <summary>
    /// Axis-aligned box test against every unselected part, so a part's own mirror never blocks it.
    /// With no parts on the ship, it returns true.
    /// </summary>
    bool IsValidPosition(Bounds desiredBounds)
    {
        foreach (FO_PG_ShipPart part in _dockedShip.PartManager.Parts)
        {
            if(_currentSelected.Contains(part))
            {
                continue;
            }

            if (desiredBounds.Intersects(part.WorldBounds))
            {
                return false;
            }
        }

        return true;
    }

    /// <summary>
    /// Rotates the dragged part about the movement-plane normal in snapped steps and gives the
    /// mirror a reflected rotation.
    /// </summary>
    void UpdateAltDrag_ShipPart()
    {
        int otherIndex = _dragSelectedIndex == 0 ? 1 : 0;

        FO_PG_ShipPart ourPart = _currentSelected[_dragSelectedIndex] as FO_PG_ShipPart;

        // A part on the centre line may rotate only when the plane normal is almost parallel to x,
        // so that it stays symmetric.
        if (Mathf.Abs(ourPart.transform.localPosition.x) < 0.01f && Mathf.Abs(Vector3.Dot(_movementPlane.normal, Vector3.right)) < 0.99f)
        {
            return;
        }

        float currentAngle = FO_ShipBuilderTools.FindCurrentAngle(FO_Input.Instance.MousePosition, _movementPlane, ourPart.transform.position);
        float angleDiff = currentAngle - _selectedAnglePrevious;

        // Example with a 5° step: a change of 7.4° rounds to 5° and moves the part; a change of 2°
        // rounds to 0° and does not.
        angleDiff = Mathf.Round(angleDiff / _angleSnapping) * _angleSnapping;
        bool hasMoved = Mathf.Abs(angleDiff) > _angleSnapping * 0.5f;

        // A part that already overlaps an unselected part cannot be rotated.
        if (IsValidPosition(new Bounds(ourPart.transform.position, ourPart.WorldBounds.size)) == false)
        {
            hasMoved = false;
        }

        if (hasMoved)
        {
            List<FO_PG_ShipPart> changedParts = new List<FO_PG_ShipPart>() { ourPart };

            ourPart.transform.Rotate(_movementPlane.normal, angleDiff);

            FO_PG_ShipPart otherPart = null;
            if (_currentSelected.Count > 1)
            {
                otherPart = _currentSelected[otherIndex] as FO_PG_ShipPart;
                if (otherPart != null)
                {
                    changedParts.Add(otherPart);
                    // The y and z Euler angles are negated, the same reflection across x = 0 used
                    // when the mirror was created.
                    otherPart.transform.localRotation = Quaternion.Euler(ourPart.transform.localRotation.eulerAngles.x, -ourPart.transform.localRotation.eulerAngles.y, -ourPart.transform.localRotation.eulerAngles.z);
                }
            }

            OnPartMoved(ourPart, otherPart); 
            // The reference angle moves by the applied step, so the rounding remainder is kept
            // for the next step and does not build up.
            _selectedAnglePrevious += angleDiff;
        }
    }


    /// <summary>
    /// Builds the mirrored candidate by replacing each connection with its owner's paired
    /// connection; the distance is kept.
    /// </summary>
    FO_PG_ConnectionPair_Details FindPair(FO_PG_ConnectionPair_Details conDetails)
    {
        FO_PG_Connection conA = conDetails.ConnectionA.Owner.FindPairedConnection(conDetails.ConnectionA);
        FO_PG_Connection conB = conDetails.ConnectionB.Owner.FindPairedConnection(conDetails.ConnectionB);

        if(conA == null || conB == null)
        {
            Debug.Log("Allo?");
        }

        return new FO_PG_ConnectionPair_Details(conA, conB, conDetails.Distance);
    }

    /// <summary>
    /// Returns the first numRequested pooled pairs, active, creating new ghosts from the prefab
    /// when the pool is too short. Each pair beyond the count is reset and deactivated, so 0 hides
    /// them all. Example: a pool of 1 asked for 2 creates one and returns both.
    /// </summary>
    List<FO_PG_ConnectionPair> UpdateUsedGhostParts(int numRequested)
    {
        List<FO_PG_ConnectionPair> requestedConnections = new List<FO_PG_ConnectionPair>();
        for(int i=0; i<numRequested; i++)
        {
            if(i >= _ghostConnections.Count)
            {
                FO_PG_ConnectionPair newConnection = Instantiate(FO_GameData.Instance.Prefab_ConnectionPair);
                newConnection.SetPartConfiguration(FO_PartConfiguration.Build_Ghost);
                newConnection.transform.SetParent(_ghostParent);
                _ghostConnections.Add(newConnection);
            }

            _ghostConnections[i].gameObject.SetActive(true);

            requestedConnections.Add(_ghostConnections[i]);
        }

        for(int i=numRequested;i<_ghostConnections.Count;i++)
        {
            _ghostConnections[i].Reset();
            // Clearing the flag stops VerifyMeshCollisions from showing an unused ghost.
            _ghostConnections[i].NeedsCollisionVerification = false;
            _ghostConnections[i].gameObject.SetActive(false);
        }

        return requestedConnections;
    }

    /// <summary>
    /// The new part joins the ship as the only selection and is its own pair. A zero width makes
    /// the first drag frame measure it. The plane goes through the builder's position, and a zero
    /// offset centres the part on the cursor.
    /// </summary>
    internal void GeneratePart(FO_ShipPart_Details details)
    {
        FO_PG_ShipPart generatedPart = FO_PG_ShipPart.Generate(details);

        _currentSelected.Clear();
        _currentSelected.Add(generatedPart);

        _dockedShip.PartManager.AddPart(generatedPart);
        generatedPart.PairedPart = generatedPart;

        _dragSelectedIndex = 0;

        _isDragging = true;
        _isAltDragging = false;
        _selectedRotation = Quaternion.identity;
        _xAxisSnapDistance = 0f;
        _movementPlane = FO_ShipBuilderTools.FindMovementPlane(transform.position);
        _selectedOffset = Vector3.zero;

        _selectedType = SelectionOptions.Parts;
    }

    /// <summary>
    /// Source for a mirror part: the oldest hidden part if there is one, otherwise a new part. The
    /// caller initialises it from the dragged part.
    /// </summary>
    FO_PG_ShipPart GeneratePart()
    {
        FO_PG_ShipPart generatedPart = null;

        if (_hiddenParts.Count > 0)
        {
            generatedPart = _hiddenParts[0];
            generatedPart.gameObject.SetActive(true);
            _hiddenParts.RemoveAt(0);
        }
        else
        {
            generatedPart = FO_PG_ShipPart.Generate(0, FO_PartBuildType.SurfaceOfRevolution_Standard);
        }

        return generatedPart;
    }

    /// <summary>
    /// Disables the ship's colliders, repairs it and switches it to build materials, then announces
    /// it as the target. Update stays idle until this has run.
    /// </summary>
    internal void Dock(FO_ShipDockingPapers papers)
    {
        _dockedShip = papers.Ship;
        _dockedShip.SetCollidersActive(false);
        _dockedShip.Repair();
        _dockedShip.SetMaterialMode(FO_PartConfiguration.Build);
        CX_EventSystem.ThrowEvent<FO_Event_Builder_TargetSelected>(new FO_Event_Builder_TargetSelected(_dockedShip.transform.position, false));
    }

    /// <summary>
    /// Restores travel materials and colliders; the null reference makes Update return early again.
    /// </summary>
    internal void Depart()
    {
        _dockedShip.SetMaterialMode(FO_PartConfiguration.Travel);
        _dockedShip.SetCollidersActive(true);
        _dockedShip = null;
    }

    /// <summary>
    /// Compares as sets: same count, and each item of list1 found in list2. With duplicates, [a,a]
    /// and [a,b] compare equal.
    /// </summary>
    bool IsEqual(List<FO_BuilderSelectable> list1, List<FO_BuilderSelectable> list2)
    {
        if(list1.Count != list2.Count)
        {
            return false;
        }

        foreach(FO_BuilderSelectable part1 in list1)
        {
            if(list2.Contains(part1) == false)
            {
                return false;
            }
        }

        return true;
    }

    /// <summary>
    /// Ignores null items (non-pairs) and pairs already on the ship. Taking the pair out of the
    /// pool stops UpdateUsedGhostParts from reusing or resetting it.
    /// </summary>
    void AddConnectionToShip(FO_PG_ConnectionPair connection)
    {
        if(connection == null)
        {
            return;
        }

        if(_dockedShip.PartManager.Contains(connection))
        {
            return;
        }

        _ghostConnections.Remove(connection);
        _dockedShip.PartManager.AddConnectionPair(connection, false);
        connection.SetPartConfiguration(FO_PartConfiguration.Build);
    }

    /// <summary>
    /// Ignores null and pairs already in the pool. The pair joins the end of the pool, so the next
    /// UpdateUsedGhostParts call can reset and hide it.
    /// </summary>
    void RemoveConnectionFromShip(FO_PG_ConnectionPair connection)
    {
        if (connection == null)
        {
            return;
        }

        if (_ghostConnections.Contains(connection))
        {
            return;
        }

        _ghostConnections.Add(connection);
        _dockedShip.PartManager.RemoveConnection(connection);
        connection.SetPartConfiguration(FO_PartConfiguration.Build_Ghost);
        connection.transform.SetParent(_ghostParent);
    }

    /// <summary>
    /// The part manager supplies hits on ship parts and pairs; ghosts and floating components then
    /// add their hits to the same selection object, within 1000 units.
    /// </summary>
    FO_Selection FindMouseOverSelectionData()
    {
        Ray cameraRay = Camera.main.ScreenPointToRay(Input.mousePosition);
        FO_Selection selection = _dockedShip.PartManager.FindSelectionData(cameraRay, 1000f);
        foreach(FO_PG_ConnectionPair pair in _ghostConnections)
        {
            pair.FindSelectionData(selection, cameraRay, 1000f);
        }
        foreach(FO_ShipComponent comp in _floatingComponents)
        {
            comp.FindSelectionData(selection, cameraRay, 1000f);
        }

        return selection;
    }

    /// <summary>
    /// Obstacles are every ship part and every ship pair; ghosts and floating components are not
    /// included.
    /// </summary>
    bool VerifyCollision(FO_PG_ConnectionPair conPair)
    {
        List<FO_BuilderIntersectable> otherParts = new List<FO_BuilderIntersectable>();

        foreach (FO_PG_ShipPart part in _dockedShip.PartManager.Parts)
        {
            otherParts.Add(part);
        }

        foreach (FO_PG_ConnectionPair otherConPair in _dockedShip.PartManager.ConnectionPairs)
        {
            otherParts.Add(otherConPair);
        }

        return FO_ShipBuilderTools.CanConnect(conPair, otherParts);
    }

    public static float TEMP_connectionCheck_NormalLenth = 3f;

    /// <summary>
    /// Distance, surface normal and up vector from the last component placement, reused while the
    /// cursor ray finds no placement.
    /// </summary>
    float TEMP_storedDistance;
    Vector3 TEMP_storedSurfaceNormal = Vector3.zero;
    Vector3 TEMP_storedUp = Vector3.zero;

    public static float TEMP_collisionLeeway;
}
