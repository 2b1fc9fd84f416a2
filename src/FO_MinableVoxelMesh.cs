using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// A mesh that displays a minable voxel.
/// </summary>
public class FO_MinableVoxelMesh : FO_MeshComponent
{
	private FO_MinableVoxelType _spawnType;

	/// <summary>
	/// Sets the mesh data to match the voxel information.
	/// </summary>
	public void SetMeshData( CX_MeshInfo meshInfo )
	{
		Mesh mesh = Filter.mesh;
		if ( mesh == null )
		{
			AssignMesh( CX_MeshInfo.GenerateMesh( meshInfo ) );
		}
		else
		{
			bool submeshChanged = false;
			// Clearing submesh triangles before replacing vertices keeps old indices from pointing
			// past a shorter vertex list.
			mesh.SetTriangles( new List<int>(), 0 );

			// Two submeshes means a transition layer exists; the second takes the transition
			// material.
			if ( meshInfo.GetMeshCount() > 1 )
			{
				if ( mesh.subMeshCount < 2 )
				{
					mesh.subMeshCount = 2;
					submeshChanged = true;
				}
				mesh.SetTriangles( new List<int>(), 1 );
			}
			else if ( mesh.subMeshCount > 1 )
			{
				mesh.subMeshCount = 1;
				submeshChanged = true;
			}

			mesh.SetVertices( meshInfo.Verts );
			mesh.SetUVs( 0, meshInfo.UVs );
			mesh.SetTriangles( meshInfo.GetTriangles( 0 ), 0 );

			if ( mesh.subMeshCount > 1 )
			{
				// Assigning materials allocates new instances, so it is skipped unless the submesh
				// count changed.
				if ( submeshChanged )//only update materials if we changed submesh counts
					Renderer.materials = new Material[] { FO_GameData.GetVoxelGameData( _spawnType ).VoxelMaterial, FO_GameData.Instance.MinableVoxelTransitionMaterial };

				mesh.SetTriangles( meshInfo.GetTriangles( 1 ), 1 );
			}
			else if ( submeshChanged )
				Renderer.materials = new Material[] { FO_GameData.GetVoxelGameData( _spawnType ).VoxelMaterial };

			// Bounds and normals must follow the new vertices or culling and lighting use stale
			// data.
			mesh.RecalculateBounds();
			mesh.RecalculateNormals();
		}
	}

	/// <summary>
	/// Assigns all settings pertaining to the spawned voxel type.
	/// </summary>
	internal void AssignVoxelType( FO_MinableVoxelType voxelSpawnType )
	{
		// Stored so later mesh updates can rebuild the material array for this type.
		_spawnType = voxelSpawnType;
		FO_MinableVoxelGameData typeData = FO_GameData.GetVoxelGameData( _spawnType );
		Renderer.material = typeData.VoxelMaterial;
	}
}
