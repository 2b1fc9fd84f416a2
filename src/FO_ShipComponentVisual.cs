/// <summary>
/// Base class for ship components such as engine and weapon visuals.
/// </summary>
public abstract class FO_ShipComponentVisual : FO_BuilderSelectable
{
    // Structure

    #region Fields ------------------------------------------------------------
    #region Protected Fields
    #endregion
    #endregion
}
