/*
 * Lets the active ship dock at this base and leave it again. Each frame outside a base, it checks
 * whether the ship is inside the access collider's bounds and sets the F prompt and glow colour.
 * Pressing F there builds docking papers that move the ship into the ship builder. While docked,
 * F, or Escape with the inventory closed, reverses this. Both transitions update the shared
 * instance data before throwing a docking event.
 */
using UnityEngine;

public class FO_PlayerBase : MonoBehaviour
{
    // Structure

    #region Fields ------------------------------------------------------------
    #region SerializeField
    [SerializeField] Collider _accessArea;
    [SerializeField] MeshRenderer _glowRenderer;
    [SerializeField] Color tempColor1 = Color.white;
    [SerializeField] Color tempColor2 = Color.white;
    #endregion
    #region Private Fields
    FO_ShipBuilder _shipBuilder;
    FO_ShipDockingPapers _dockingPapers;
    bool _enableAccess;
    #endregion
    #region Properties
    public FO_ShipDockingPapers DockedShip
    {
        get { return _dockingPapers; }
    }
    #endregion
    #endregion

    #region Methods -----------------------------------------------------------
    #region Unity Callback Implementation
    private void Awake()
    {
        _shipBuilder = GetComponentInChildren<FO_ShipBuilder>();
    }

    private void Start()
    {
        // Every base sets itself here, so the last base to run Start is the one stored.
        FO_InstanceData.Instance.ClosestBase = this;
    }


    private void Update()
    {
        if (FO_InstanceData.Instance.IsInBase)
        {
            UpdateInBase();
        }
        else
        {
            UpdateOutBase();
        }
    }
    #endregion
    #region Methods
    void UpdateOutBase()
    {
        bool hadAccess = _enableAccess;
        // Uses the collider's world-aligned bounds box, not its exact shape.
        _enableAccess = _accessArea.bounds.Contains(FO_InstanceData.Instance.ActiveShip.transform.position);
        if (_enableAccess && !FO_ExitMenu.Instance.ExitPanelActive)
        {
            FO_UI_ActiveMessage.Instance.SetMessage("F");
            if (Input.GetKeyDown(KeyCode.F))
            {
                EnterBase();
            }
        }
        else if (hadAccess)
        {
            // Only a base the ship was in range of clears the shared message, so a base out of
            // range does not clear the prompt another base has set.
            FO_UI_ActiveMessage.Instance.SetMessage(string.Empty);
        }
        // tempColor2 marks the ship as in range, tempColor1 as out of range.
        _glowRenderer.material.SetColor("_OutlineColor", _enableAccess ? tempColor2 : tempColor1);
    }

    void EnterBase()
    {
        // The papers are made before PrepareForDock moves the ship, so they capture its travel
        // position and rotation.
        _dockingPapers = new FO_ShipDockingPapers(FO_InstanceData.Instance.ActiveShip, this);
        _dockingPapers.PrepareForDock();
        _shipBuilder.Dock(_dockingPapers);
        FO_InstanceData.Instance.ActiveShip = null;
        // ActiveBase must be set before the event, because FO_LevelObjectManager reads it to
        // recentre the origin on this base.
        FO_InstanceData.Instance.ActiveBase = this;
        CX_EventSystem.ThrowEvent<FO_DockingEvent>(new FO_DockingEvent(_dockingPapers.Ship));
    }

    void ExitBase()
    {
        FO_InstanceData.Instance.ActiveShip = _dockingPapers.Ship;
        FO_InstanceData.Instance.ActiveBase = null;
        _shipBuilder.Depart();
        _dockingPapers.PrepareForDeparture();
        _dockingPapers = null;
        CX_EventSystem.ThrowEvent<FO_DockingEvent>(new FO_DockingEvent(null));
    }

    void UpdateInBase()
    {
        // Every base clears the prompt while the ship is in a base, including bases that are not
        // docked.
        FO_UI_ActiveMessage.Instance.SetMessage(string.Empty);
        // Only the base the ship is docked at holds papers and handles the keys for leaving.
        if (_dockingPapers == null)
        {
            return;
        }
        if (Input.GetKeyDown(KeyCode.F))
        {
            ExitBase();
        }
        else
        {
            // Escape is ignored while the inventory is open, so it can close the inventory without
            // undocking.
            if(!FO_Inventory.Instance.IsOpen && Input.GetKeyDown(KeyCode.Escape))
            {
                ExitBase();
            }
        }
    }
    #endregion
    #endregion
}
