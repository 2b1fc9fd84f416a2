/// <summary>
/// When a clip of an audio profile plays: once on start, looping while active, once when a
/// variation starts, looping while the variation is active, or once at the end.
/// </summary>
public enum FO_ClipType
{
    OnStart,
    WhileActive,
    OnVariationStart,
    WhileVariationActive,
    OnEnd
}
