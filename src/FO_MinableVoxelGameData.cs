using UnityEngine;
using System;

/// <summary>
/// Per voxel type settings for minable objects.
/// </summary>
[Serializable]
public class FO_MinableVoxelGameData
{
	/// <summary>
	/// GetVoxelGameData returns the first entry of this type.
	/// </summary>
	public FO_MinableVoxelType VoxelType;
	public Material VoxelMaterial;
}
