using UnityEngine;

/// <summary>
/// A component that shows a generated mesh through the MeshFilter and MeshRenderer on its own
/// GameObject. Base of every part, connection pair, ship component and generated visual.
/// </summary>
[RequireComponent(typeof(MeshFilter))]
[RequireComponent(typeof(MeshRenderer))]
public class FO_MeshComponent : MonoBehaviour
{
    // Structure

    #region Fields ------------------------------------------------------------
    #region SerializeField
    /// <summary>
    /// Set on the prefab, or looked up on first use.
    /// </summary>
    [SerializeField] private MeshFilter _filter;
    [SerializeField] private MeshRenderer _renderer;
    #endregion
    #endregion

    #region Properties
    public MeshFilter Filter
    {
        get
        {
            if (_filter == null)
            {
                _filter = GetComponent<MeshFilter>();
            }
            return _filter;
        }
    }

    public MeshRenderer Renderer
    {
        get
        {
            if (_renderer == null)
            {
                _renderer = GetComponent<MeshRenderer>();
            }
            return _renderer;
        }
    }

    /// <summary>
    /// The renderer's box in world space.
    /// </summary>
    public Bounds WorldBounds
    {
        get { return Renderer.bounds; }
    }
    #endregion

    // Construction

    #region Methods -----------------------------------------------------------
    #region Methods
    public void AssignMesh(Mesh mesh)
    {
        if (Application.isPlaying)
        {
            AssignMeshPlaying(mesh);
        }
        else
        {
            AssignMeshEditor(mesh);
        }
    }

    /// <summary>
    /// Drops the mesh without destroying it: the part library hands the same mesh to several
    /// parts.
    /// </summary>
    public void ClearMesh()
    {
        Filter.sharedMesh = null;
    }

    /// <summary>
    /// Reads the shared mesh, because reading MeshFilter.mesh would create an empty one.
    /// </summary>
    public bool IsMeshAssigned()
    {
        return Filter.sharedMesh != null;
    }
    #endregion

    #region Protected Methods
    protected virtual void AssignMeshPlaying(Mesh mesh)
    {
        Filter.mesh = mesh;
    }

    /// <summary>
    /// Outside play mode the mesh is set as the shared mesh, so no instance is made.
    /// </summary>
    protected virtual void AssignMeshEditor(Mesh mesh)
    {
        Filter.sharedMesh = mesh;
    }
    #endregion
    #endregion
}
