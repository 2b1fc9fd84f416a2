/// <summary>
/// A group of a ship's weapons. FO_Ship keeps a list of them; nothing fills or reads it yet.
/// </summary>
public class FO_WeaponGroup
{
}
