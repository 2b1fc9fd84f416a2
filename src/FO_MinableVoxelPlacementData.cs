using UnityEngine;

/// <summary>
/// Placement data for a minable voxel.
/// </summary>
public class FO_MinableVoxelPlacementData
{
	public FO_MinableVoxelType VoxelType;
	public Vector3 Location = Vector3.zero;
	public CX_GridIndex GridIndex;
	public float StartingHealth = 1;

	public FO_MinableVoxelPlacementData( Vector3 location )
	{
		Location = location;
		// The grid index is derived once here; changing Location later does not update it.
		GridIndex = GetIndexFromPosition( location );
	}

	/// <summary>
	/// Gets the index from the specified position.
	/// </summary>
	static CX_GridIndex GetIndexFromPosition( Vector3 localPosition )
	{
		// Flooring maps each unit cube to one cell, including negatives: -0.5 gives -1, 2.9 gives
		// 2.
		return new CX_GridIndex(
			Mathf.FloorToInt( localPosition.x ),
			Mathf.FloorToInt( localPosition.y ),
			Mathf.FloorToInt( localPosition.z ) );

	}

}
