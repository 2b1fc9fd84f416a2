/// <summary>
/// What a connection builder request builds for a connection pair.
/// </summary>
public enum FO_ConnectionPairDetailLevel
{
    Visual,
    Shield,
    Selection,
    CollisionShapes,
    IntersectObject
}
