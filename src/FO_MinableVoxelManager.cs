using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// One minable asteroid. It builds a voxel per placement cell (an FO_MinableVoxel for health and
/// collision, an FO_MinableVoxelData for the shared geometry) and one mesh per voxel type, and keeps
/// them up to date as voxels are damaged and destroyed. Everything is built in this transform's
/// local space, one unit per cell.
/// </summary>
public class FO_MinableVoxelManager : MonoBehaviour
{
    #region Fields ------------------------------------------------------------
    #region SerializeField
    /// <summary> Where the cells come from; the placer on this object when left empty. </summary>
    [SerializeField] private FO_MinableVoxelPlacer _placer;
    /// <summary> The body's mass never drops below this as voxels are mined away. </summary>
    [SerializeField] private float _minimumMass = 1f;
    #endregion

    /// <summary> Half the diagonal of a unit cell, added to the radius. </summary>
    private const float CellHalfDiagonal = 0.8660254f;

    private Dictionary<CX_GridIndex, FO_MinableVoxelData> _grid = new Dictionary<CX_GridIndex, FO_MinableVoxelData>();
    private Dictionary<FO_MinableVoxelType, FO_MinableVoxelMesh> _meshes = new Dictionary<FO_MinableVoxelType, FO_MinableVoxelMesh>();
    private HashSet<CX_GridIndex> _dirtyCells = new HashSet<CX_GridIndex>();
    private HashSet<FO_MinableVoxelType> _dirtyTypes = new HashSet<FO_MinableVoxelType>();

    private Rigidbody _body;
    private float _mass;
    private Vector3 _localCenter = Vector3.zero;
    private float _localRadius;
    private bool _shapeChanged;
    private bool _initialized;
    #endregion

    #region Properties
    public bool IsInitialized
    {
        get { return _initialized; }
    }

    /// <summary> The centre of the remaining voxels in world space. </summary>
    public Vector3 WorldCenter
    {
        get { return transform.TransformPoint(_localCenter); }
    }

    /// <summary> The distance from WorldCenter that holds every remaining voxel, in world units. </summary>
    public float Radius
    {
        get
        {
            Vector3 scale = transform.lossyScale;
            return _localRadius * Mathf.Max(Mathf.Abs(scale.x), Mathf.Max(Mathf.Abs(scale.y), Mathf.Abs(scale.z)));
        }
    }
    #endregion

    #region Unity Callbacks
    private void LateUpdate()
    {
        if (!_initialized)
        {
            return;
        }

        if (_dirtyCells.Count > 0)
        {
            RefreshDirtyVoxels();
        }

        foreach (FO_MinableVoxelType type in _dirtyTypes)
        {
            RebuildMesh(type);
        }
        _dirtyTypes.Clear();

        if (_shapeChanged)
        {
            _shapeChanged = false;
            RecalculateShape();
            if (_grid.Count == 0)
            {
                // Mined out: the asteroid goes, so beams holding it let go next frame.
                Destroy(gameObject);
            }
        }
    }

    private void OnDestroy()
    {
        FO_AsteroidManager.MinableAsteroids.Remove(this);
    }
    #endregion

    #region Methods
    /// <summary>
    /// Builds the voxels, their shared geometry and the meshes. Called once by FO_AsteroidManager.
    /// </summary>
    public void Initialize()
    {
        // The manager's list is taken in its Awake, so it can name an asteroid destroyed since.
        if (_initialized || this == null)
        {
            return;
        }
        _initialized = true;

        _body = GetComponent<Rigidbody>();
        if (_placer == null)
        {
            _placer = GetComponent<FO_MinableVoxelPlacer>();
        }

        Dictionary<CX_GridIndex, FO_MinableVoxelPlacementData> placement = _placer.GetPlacementData();
        _mass = 0f;
        foreach (KeyValuePair<CX_GridIndex, FO_MinableVoxelPlacementData> cell in placement)
        {
            FO_MinableVoxelType type = cell.Value.VoxelType == FO_MinableVoxelType.Empty ? FO_MinableVoxelType.Earth : cell.Value.VoxelType;

            FO_MinableVoxel voxel = Instantiate(FO_GameData.Instance.Prefab_MinableVoxel_Default);
            voxel.name = "Voxel_" + cell.Key.x + "_" + cell.Key.y + "_" + cell.Key.z;
            voxel.transform.SetParent(transform, false);
            voxel.transform.localPosition = cell.Value.Location;
            voxel.transform.localRotation = Quaternion.identity;
            voxel.transform.localScale = Vector3.one;
            voxel.VoxelType = type;
            voxel.NormalizedHealth = cell.Value.StartingHealth;
            _mass += voxel.MaxMass;

            _grid.Add(cell.Key, new FO_MinableVoxelData(cell.Key, voxel, type));
        }

        // Listening starts before the build: the random health the build hands out is reported
        // once, as it is set, and counts against the mass. Health set through NormalizedHealth (the
        // starting health, a lone voxel's zero) is reported by each voxel's Start.
        foreach (FO_MinableVoxelData data in _grid.Values)
        {
            data.OnRequestUpdate += OnVoxelRequestUpdate;
            data.OnDestroyVoxel += OnVoxelDestroyed;
            data.OnMassLost += OnVoxelMassLost;
        }

        // Each step needs the previous one done for every voxel: links, then shared verts, then
        // the weighted centres the vert positions read from the neighbours.
        foreach (FO_MinableVoxelData data in _grid.Values)
        {
            FO_MinableVoxelData.InitializeNeighbours(data, data.GridIndex, _grid);
        }
        foreach (FO_MinableVoxelData data in _grid.Values)
        {
            FO_MinableVoxelData.InitializeVerts(data, _grid);
        }
        foreach (FO_MinableVoxelData data in _grid.Values)
        {
            FO_MinableVoxelData.UpdateWeightedPosition(data);
        }
        foreach (FO_MinableVoxelData data in _grid.Values)
        {
            FO_MinableVoxelData.Update(data);
        }

        UpdateBodyMass();
        RecalculateShape();

        foreach (FO_MinableVoxelData data in _grid.Values)
        {
            if (!_meshes.ContainsKey(data.VoxelType))
            {
                FO_MinableVoxelMesh mesh = Instantiate(FO_GameData.Instance.Prefab_MinableMesh);
                mesh.name = "Mesh_" + data.VoxelType;
                mesh.transform.SetParent(transform, false);
                CX_Utility.ResetLocal(mesh.transform);
                mesh.AssignVoxelType(data.VoxelType);
                _meshes.Add(data.VoxelType, mesh);
            }
        }
        foreach (FO_MinableVoxelType type in _meshes.Keys)
        {
            RebuildMesh(type);
        }
    }

    /// <summary>
    /// The live voxel whose centre is closest to the world point, or null once none is left.
    /// </summary>
    public FO_MinableVoxel FindClosestVoxel(Vector3 worldPosition)
    {
        Vector3 local = transform.InverseTransformPoint(worldPosition);
        FO_MinableVoxel closest = null;
        float closestSqrDistance = float.MaxValue;
        foreach (FO_MinableVoxelData data in _grid.Values)
        {
            FO_MinableVoxel voxel = data.WorldVoxel;
            if (voxel == null || voxel.IsDestroyed)
            {
                continue;
            }
            float sqrDistance = (voxel.transform.localPosition - local).sqrMagnitude;
            if (sqrDistance < closestSqrDistance)
            {
                closestSqrDistance = sqrDistance;
                closest = voxel;
            }
        }
        return closest;
    }

    private void OnVoxelRequestUpdate(FO_MinableVoxelData voxel)
    {
        // A health change moves this voxel's verts and the verts its face neighbours share with it.
        MarkDirty(voxel.GridIndex, 1);
    }

    private void OnVoxelDestroyed(FO_MinableVoxelData voxel)
    {
        if (!_grid.Remove(voxel.GridIndex))
        {
            return;
        }

        // The world voxel lingers until the destruction handler removes it: it must neither
        // report again nor stop beams and shots.
        voxel.WorldVoxel.OnDestroy -= voxel.OnDestroy;
        voxel.WorldVoxel.OnDamaged -= voxel.OnDamaged;
        voxel.WorldVoxel.IsDestructable = false;

        // Diagonal links, outer flags and corner verts change up to two cells away.
        MarkDirty(voxel.GridIndex, 2);
        _dirtyTypes.Add(voxel.VoxelType);
        _shapeChanged = true;
    }

    private void OnVoxelMassLost(float lostMass)
    {
        // A voxel destroyed below zero health reports a negative remainder, which is no gain.
        _mass -= Mathf.Max(0f, lostMass);
        UpdateBodyMass();
    }

    private void MarkDirty(CX_GridIndex index, int radius)
    {
        for (int x = -radius; x <= radius; x++)
        {
            for (int y = -radius; y <= radius; y++)
            {
                for (int z = -radius; z <= radius; z++)
                {
                    _dirtyCells.Add(new CX_GridIndex(index.x + x, index.y + y, index.z + z));
                }
            }
        }
    }

    private void RefreshDirtyVoxels()
    {
        List<FO_MinableVoxelData> voxels = new List<FO_MinableVoxelData>();
        foreach (CX_GridIndex index in _dirtyCells)
        {
            FO_MinableVoxelData data;
            if (_grid.TryGetValue(index, out data))
            {
                voxels.Add(data);
            }
        }
        _dirtyCells.Clear();

        foreach (FO_MinableVoxelData data in voxels)
        {
            FO_MinableVoxelData.UpdateWeightedPosition(data);
        }
        foreach (FO_MinableVoxelData data in voxels)
        {
            FO_MinableVoxelData.Update(data);
            _dirtyTypes.Add(data.VoxelType);
        }
    }

    private void RebuildMesh(FO_MinableVoxelType type)
    {
        FO_MinableVoxelMesh mesh;
        if (!_meshes.TryGetValue(type, out mesh) || mesh == null)
        {
            return;
        }

        // Ore draws its border band into a second submesh; earth has none.
        CX_MeshInfo meshInfo = new CX_MeshInfo();
        if (type != FO_MinableVoxelType.Earth)
        {
            meshInfo.AddSubmesh();
        }

        // Verts are shared between neighbours, so every index of this mesh is cleared before any
        // voxel writes its triangles.
        foreach (FO_MinableVoxelData data in _grid.Values)
        {
            if (data.VoxelType == type)
            {
                FO_MinableVoxelData.ResetMeshIndices(data);
            }
        }
        foreach (FO_MinableVoxelData data in _grid.Values)
        {
            if (data.VoxelType == type)
            {
                FO_MinableVoxelData.GetTriangles(data, meshInfo);
            }
        }
        mesh.SetMeshData(meshInfo);
    }

    private void RecalculateShape()
    {
        if (_grid.Count == 0)
        {
            _localRadius = 0f;
            return;
        }

        Vector3 sum = Vector3.zero;
        foreach (FO_MinableVoxelData data in _grid.Values)
        {
            sum += data.WorldVoxel.transform.localPosition;
        }
        _localCenter = sum / _grid.Count;

        float maxSqrDistance = 0f;
        foreach (FO_MinableVoxelData data in _grid.Values)
        {
            maxSqrDistance = Mathf.Max(maxSqrDistance, (data.WorldVoxel.transform.localPosition - _localCenter).sqrMagnitude);
        }
        _localRadius = Mathf.Sqrt(maxSqrDistance) + CellHalfDiagonal;
    }

    private void UpdateBodyMass()
    {
        if (_body != null)
        {
            _body.mass = Mathf.Max(_minimumMass, _mass);
        }
    }
    #endregion
}
