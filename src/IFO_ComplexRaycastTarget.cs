/// <summary>
/// Something that answers rays itself, beyond the physics colliders (registered with
/// FO_ComplexRaycastManager). Returns null when the ray misses.
/// </summary>
public interface IFO_ComplexRaycastTarget
{
    FO_ComplexRaycastCollisionInfo CheckRay(FO_ComplexRaycastInfo rayInfo);
}
