/// <summary>
/// Display state of a part, pair or component: flying, or one of the builder's looks (selected,
/// transparent, highlighted under the mouse, hidden, ghost preview, invalid placement).
/// </summary>
public enum FO_PartConfiguration
{
    Travel,
    Build,
    Build_Selected,
    Build_Transparent,
    Build_MouseOverHighlight,
    Build_Invisible,
    Build_Ghost,
    Build_ErrorState,
    Build_ErrorState_Selected
}
