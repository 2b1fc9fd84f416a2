/*
 * Mesh component that also puts each mesh it assigns, in editor or play mode, into the
 * MeshCollider on the same object; Reset clears both the mesh and the collider.
 */
using UnityEngine;

public class FO_PG_SelectableMesh : FO_MeshComponent
{
	private MeshCollider _collider;

	/// <summary>
	/// The collider is looked up on first use and cached in _collider.
	/// </summary>
	public MeshCollider GetCollider()
	{
		if (_collider == null)
		{
			_collider = GetComponent<MeshCollider>();
		}
		return _collider;
	}

	protected override void AssignMeshEditor(Mesh mesh)
	{
		base.AssignMeshEditor(mesh);
		GetCollider().sharedMesh = mesh;
	}

	protected override void AssignMeshPlaying(Mesh mesh)
	{
		base.AssignMeshPlaying(mesh);
		GetCollider().sharedMesh = mesh;
	}

	public void Reset()
	{
		ClearMesh();
		GetCollider().sharedMesh = null;
	}
}
