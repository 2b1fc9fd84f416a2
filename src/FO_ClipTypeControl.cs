/// <summary>
/// Which group of clips an audio call addresses: the standard clips, the variation clips or all.
/// </summary>
public enum FO_ClipTypeControl
{
    Standard,
    Variation,
    All
}
