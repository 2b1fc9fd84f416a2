/// <summary>
/// Role of a generated part.
/// </summary>
public enum FO_PG_PartType
{
    Standard,
    Connection,
    Engine
}
