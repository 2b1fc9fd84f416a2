/// <summary>
/// Look of an inventory entry button.
/// </summary>
public enum FO_PartButtonState
{
    Default,
    MouseOver,
    Selected
}
