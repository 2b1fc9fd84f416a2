/// <summary>
/// Material of a minable voxel. Empty is the default (0): placement data never sets it, ore
/// patches only grow into Empty cells, and the voxel manager builds Empty cells as Earth.
/// </summary>
public enum FO_MinableVoxelType
{
    Empty = 0,
    Earth,
    Iron
}
