/// <summary>
/// Describes one part request: the seed, level and build type pick the generated part, the detail
/// level picks which product is wanted, and the configuration picks a mesh variant. Both
/// constructors run Init, which overwrites the field defaults; the shorter one fixes the
/// configuration to Travel.
/// </summary>
public class FO_PartDetails
{
    #region FIELDS
    // PUBLIC
    public int Seed;
    public int PartLevel;
    public FO_PartBuildType Type;
    public FO_PartDetailLevel DetailLevel = FO_PartDetailLevel.Visual_High;
    public FO_PartConfiguration Configuration = FO_PartConfiguration.Travel;
    #endregion

    public FO_PartDetails( int seed, int partLevel, FO_PartDetailLevel detailLevel, FO_PartBuildType buildType )
    {
        Init( seed, partLevel, detailLevel, buildType, FO_PartConfiguration.Travel );
    }

    public FO_PartDetails( int seed, int partLevel, FO_PartDetailLevel detailLevel, FO_PartBuildType buildType, FO_PartConfiguration configuration )
    {
        Init( seed, partLevel, detailLevel, buildType, configuration );
    }

    #region METHODS
    // PRIVATE
    private void Init( int seed, int partLevel, FO_PartDetailLevel detailLevel, FO_PartBuildType buildType, FO_PartConfiguration configuration )
    {
        Seed = seed;
        PartLevel = partLevel;
        Configuration = configuration;
        DetailLevel = detailLevel;
        Type = buildType;
    }
    #endregion
}
