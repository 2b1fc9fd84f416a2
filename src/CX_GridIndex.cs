/*
 * Value type for a 3D integer cell that compares and hashes by all three coordinates, so equal
 * cells find the same dictionary entry.
 */
using System;

/// <summary>
/// Integer cell index of a 3D grid, usable as a dictionary key.
/// </summary>
[Serializable]
public struct CX_GridIndex : IEquatable<CX_GridIndex>
{
    public int x;
    public int y;
    public int z;

    public CX_GridIndex(int x, int y, int z)
    {
        this.x = x;
        this.y = y;
        this.z = z;
    }

    public bool Equals(CX_GridIndex other)
    {
        return x == other.x && y == other.y && z == other.z;
    }

    public override bool Equals(object obj)
    {
        // A null or a boxed value of any other type gives false.
        return obj is CX_GridIndex && Equals((CX_GridIndex)obj);
    }

    public override int GetHashCode()
    {
        // HashCode.Combine mixes all three coordinates, so (1, 2, 3) and (3, 2, 1) usually hash
        // differently.
        return HashCode.Combine(x, y, z);
    }

    public static bool operator ==(CX_GridIndex a, CX_GridIndex b)
    {
        return a.Equals(b);
    }

    public static bool operator !=(CX_GridIndex a, CX_GridIndex b)
    {
        return !a.Equals(b);
    }

    public override string ToString()
    {
        return "(" + x + ", " + y + ", " + z + ")";
    }
}
