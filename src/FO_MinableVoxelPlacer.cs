/*
 * Abstract component whose subclasses return minable voxel placement data, keyed by grid index.
 */
using System.Collections.Generic;
using UnityEngine;

public abstract class FO_MinableVoxelPlacer : MonoBehaviour
{
	internal abstract Dictionary<CX_GridIndex, FO_MinableVoxelPlacementData> GetPlacementData();
}
