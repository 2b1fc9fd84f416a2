/// <summary>
/// What a connection pair asks the connection builder for: which mesh (detail level) and in which
/// material configuration.
/// </summary>
public class FO_ConnectionRequestDetails
{
    // Structure

    #region Fields ------------------------------------------------------------
    #region Public Fields
    public FO_ConnectionPairDetailLevel DetailLevel = FO_ConnectionPairDetailLevel.Visual;
    public FO_PartConfiguration Configuration = FO_PartConfiguration.Travel;
    #endregion
    #endregion

    // Construction

    #region Methods -----------------------------------------------------------
    #region Constructor(s)
    public FO_ConnectionRequestDetails(FO_ConnectionPairDetailLevel detailLevel, FO_PartConfiguration configuration)
    {
        DetailLevel = detailLevel;
        Configuration = configuration;
    }
    #endregion
    #endregion
}
