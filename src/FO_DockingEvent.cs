/// <summary>
/// Event carrying the ship that has just docked, or null when a ship departs. FO_PlayerBase throws
/// it, and FO_LevelObjectManager handles it to recentre on the base.
/// </summary>
public class FO_DockingEvent : CX_Event
{
    // Structure

    #region Fields ------------------------------------------------------------
    #region Public Fields
    public FO_Ship DockingShip;
    #endregion
    #endregion

    // Construction

    #region Methods -----------------------------------------------------------
    #region Constructor(s)
    public FO_DockingEvent(FO_Ship ship)
    {
        DockingShip = ship;
    }
    #endregion
    #endregion
}
