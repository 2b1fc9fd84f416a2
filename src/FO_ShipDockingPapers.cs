using UnityEngine;

/// <summary>
/// Data for ship docking.
/// </summary>
public class FO_ShipDockingPapers
{
    // Structure

    #region Fields ------------------------------------------------------------
    #region Public Fields
    public FO_PlayerBase Base;
    public FO_Ship Ship;
    public Vector3 Offset = Vector3.zero;
    Quaternion _storedRotation = Quaternion.identity;
    /// <summary>
    /// The stored pose is captured at construction and is not read back on departure in this class.
    /// </summary>
    Vector3 _storedPosition = Vector3.zero;// Z-Axis is probably the only thing that needs storing, but storing all.
    #endregion
    #endregion

    // Construction

    #region Methods -----------------------------------------------------------
    #region Constructor(s)
    public FO_ShipDockingPapers(FO_Ship ship, FO_PlayerBase playerBase)
    {
        Ship = ship;
        _storedRotation = Ship.transform.rotation;
        _storedPosition = ship.transform.position;
        Base = playerBase;
    }
    #endregion
    #region Methods
    public void PrepareForDock()
    {
        // Docking resets rotation to identity and disables the ship behaviour before the build
        // materials are applied.
        Ship.transform.position = CalculateDockPosition();
        Ship.transform.rotation = Quaternion.identity;
        Ship.enabled = false;
        Ship.SetMaterialMode(FO_PartConfiguration.Build);
    }

    public void PrepareForDeparture()
    {
        Ship.enabled = true;
        // Components are registered again on departure, since the build step may have changed the
        // parts.
        Ship.RegisterComponents();
        Ship.SetMaterialMode(FO_PartConfiguration.Travel);
    }

    Vector3 CalculateDockPosition()
    {
        Vector3 finalPos = Base.transform.position;
        // Offset to whole units
        if(Ship.PartManager.Parts.Count > 0)
        {
            // Snaps the first part to whole units. For example, if the part sits at (3.4, 0, -1.6)
            // relative to the ship, the base position shifts by (-0.4, 0, 0.4). With no parts, the
            // base position is used as is.
            Vector3 localpos = Ship.transform.InverseTransformPoint(Ship.PartManager.Parts[0].transform.position);
            Vector3 rounded = new Vector3(Mathf.Round(localpos.x), Mathf.Round(localpos.y), Mathf.Round(localpos.z));
            finalPos += (rounded - localpos);
        }
        return finalPos;
    }
    #endregion
    #endregion
}
