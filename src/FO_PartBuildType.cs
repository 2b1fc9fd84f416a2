/// <summary>
/// Generator used for a part. The part library casts it to int for its cache key
/// (type * 1000 + level), so the values must stay small and stable.
/// </summary>
public enum FO_PartBuildType
{
    SurfaceOfRevolution_Standard = 0,
    SurfaceOfRevolution_HardEdge_8 = 1
}
