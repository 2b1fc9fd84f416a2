/// <summary>
/// What a part library request builds: one of five visual or shield meshes, the selection mesh,
/// the intersect object or the collision shapes.
/// </summary>
public enum FO_PartDetailLevel
{
    Visual_VeryLow,
    Visual_Low,
    Visual_Med,
    Visual_High,
    Visual_VeryHigh,
    Shield_VeryLow,
    Shield_Low,
    Shield_Med,
    Shield_High,
    Shield_VeryHigh,
    Selection,
    IntersectObject,
    CollisionShapes
}
