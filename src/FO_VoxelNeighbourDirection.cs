/// <summary>
/// The six face neighbours of a voxel: Up/Down along y, Left/Right along x, Forward/Back along z.
/// </summary>
public enum FO_VoxelNeighbourDirection
{
    Up,
    Down,
    Left,
    Right,
    Forward,
    Back
}
