/*
 * Defines a link between two ship connections and the scene object that shows it.
 * FO_ConnectionReference stores a connection as a part ID and sibling index, so it can be found
 * again when object references are empty. FO_PG_ConnectionPair_Details holds both connections and,
 * when built from them, derives an expansion value and equal curve weights from their distance and
 * normals. FO_PG_ConnectionPair sits midway between the two connections, shows a temporary mesh,
 * queues visual, selection and intersect builds with FO_ConnectionBuilder, and becomes initialized
 * once none remain queued. After that, Update rebuilds it whenever its intersect object is
 * missing.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

[Serializable]
public class FO_ConnectionReference
{
    /// <summary>
    /// A value of -1 marks a reference that has not been set.
    /// </summary>
    public long ShipPartID = -1;
    public int ConnectionSiblingIndex = -1;

    public FO_ConnectionReference(long shipID, int siblingIndex)
    {
        ShipPartID = shipID;
        ConnectionSiblingIndex = siblingIndex;
    }
}

/// <summary>
/// Details of a connection pair
/// </summary>
[Serializable]
public class FO_PG_ConnectionPair_Details
{
    /// <summary>
    /// Stored as passed to the constructor; Initialize measures its own range and does not read
    /// this value.
    /// </summary>
    public float Distance;

    [SerializeField]
    private FO_ConnectionReference _conRefA;
    [SerializeField]
    private FO_ConnectionReference _conRefB;

    [SerializeField]
    private FO_PG_Connection _connectionA;
    [SerializeField]
    private FO_PG_Connection _connectionB;

    [SerializeField]
    private float _connectionWeightA;
    [SerializeField]
    private float _connectionWeightB;

    /// <summary>
    /// Stays 1 with the parameterless constructor; Initialize overwrites it when the pair is built
    /// from two connections.
    /// </summary>
    public float ExpansionValue = 1.0f;

    public FO_PG_ConnectionPair_Details() { }

    /// <summary>
    /// Assigning through the properties also records a reference for each connection, so both
    /// connections need an owner at this point. Initialize then reads them.
    /// </summary>
    public FO_PG_ConnectionPair_Details(FO_PG_Connection ConA, FO_PG_Connection ConB, float distance)
    {
        ConnectionA = ConA;
        ConnectionB = ConB;

        Distance = distance;

        Initialize(this);
    }

    public FO_PG_Connection ConnectionA
    {
        get
        {
            return _connectionA;
        }

        // Every assignment rebuilds the reference from the connection's owner ID and its index
        // among its siblings, so the reference always describes the last connection assigned.
        set
        {
            _connectionA = value;
            _conRefA = new FO_ConnectionReference(_connectionA.Owner.ID, _connectionA.transform.GetSiblingIndex());
        }
    }

    public FO_PG_Connection ConnectionB
    {
        get
        {
            return _connectionB;
        }

        set
        {
            _connectionB = value;
            _conRefB = new FO_ConnectionReference(_connectionB.Owner.ID, _connectionB.transform.GetSiblingIndex());
        }
    }

    public FO_ConnectionReference ConRefA
    {
        get { return _conRefA; }
    }

    public FO_ConnectionReference ConRefB
    {
        get { return _conRefB; }
    }

    public float ConnectionWeightA
    {
        get
        {
            return _connectionWeightA;
        }
    }

    public float ConnectionWeightB
    {
        get
        {
            return _connectionWeightB;
        }
    }

    private static void Initialize(FO_PG_ConnectionPair_Details connectionPair)
    {
        FO_PG_Connection ConnectionA = connectionPair.ConnectionA;
        FO_PG_Connection ConnectionB = connectionPair.ConnectionB;

        // Range is the world distance between the two connection transforms, and direction is the
        // unit vector from A to B.
        Vector3 direction = (connectionPair.ConnectionB.transform.position - connectionPair.ConnectionA.transform.position);
        var range = direction.magnitude;
        direction.Normalize();

        var maxSize = FO_GameData.Instance.ConnectionPair_minPartSpacing * 2;

        var worstAngle = Vector3.Dot(ConnectionA.WorldNormal, direction);

        var normalizedDistance = Mathf.Clamp01(range / maxSize);

        // The distance weight stays 0 until the range reaches the minimum part spacing, then rises
        // linearly to 1 at twice that spacing.
        var distanceClampled = Mathf.Clamp01((normalizedDistance - 0.5f) * 2);

        // The weight is then scaled by how sideways A's normal is to the direction: 1 when
        // perpendicular, 0 when it points straight at or away from B.
        var angleWeight = distanceClampled * (1 - Mathf.Abs(worstAngle));

        // Example: a spacing of 1 and a range of 1.5 give a normalized distance of 0.75 and a
        // distance weight of 0.5. A perpendicular normal keeps it at 0.5, so the expansion lands
        // halfway between the configured min and max.
        connectionPair.ExpansionValue = FO_GameData.Instance.ConnectionPair_expansionRangeMin + (angleWeight * (FO_GameData.Instance.ConnectionPair_expansionRangeMax - FO_GameData.Instance.ConnectionPair_expansionRangeMin));

        //dot both normals
        //remap between 0 and 1
        var dotValue = Vector3.Dot(ConnectionA.WorldNormal, ConnectionB.WorldNormal);

        // Maps the dot product from -1..1 to 0..1 before squaring: normals facing each other give
        // 0, perpendicular normals give 0.25, and normals in the same direction give 1.
        dotValue++;
        dotValue *= 0.5f;

        //higher values mean a more inverted strechy connection
        dotValue *= dotValue;

        var minDirectionScale = FO_GameData.Instance.ConnectionPair_baseBezierNormalLength;
        var maxDirectionScale = FO_GameData.Instance.ConnectionPair_maxBezierNormalLength;

        var rangeDirectionScale = maxDirectionScale - minDirectionScale;

        // The curve length grows with range and moves from the base length toward the max length
        // by that value. Example: perpendicular normals give range times (base + 0.25 × (max −
        // base)).
        var directionScale = range * (minDirectionScale + (rangeDirectionScale * dotValue));

        // Both ends get the same weight.
        connectionPair._connectionWeightA = directionScale;
        connectionPair._connectionWeightB = directionScale;
    }
}

public class FO_PG_ConnectionPair : FO_BuilderIntersectable
{
    private FO_PG_ShipPartManager _owner;
    [SerializeField]
    private FO_PG_ConnectionPair_Details _details;

    [SerializeField]
    private long _ID = -1;
    /// <summary>
    /// Not marked for serialization, unlike _ID.
    /// </summary>
    private long _constructionID = -1;

    /// <summary>
    /// Flag representing if the mesh triangles are currently reversed. Cleared whenever a new mesh
    /// is put on the filter, since a new mesh comes unflipped.
    /// </summary>
    private bool _inverted;

    public FO_PG_ConnectionPair()
    {
    }

    /// <summary>
    /// Gets the ID of this connection pair
    /// </summary>
    public long ID
    {
        get
        {
            // The first read while the ID is negative requests a unique ID from FO_SaveData, so a
            // fresh pair gets its ID here.
            ValidateID();
            return _ID;
        }
    }

    private void ValidateID()
    {
        if (_ID < 0)
        {
            _ID = FO_SaveData.Instance.RequestUniqueID();
        }
    }

    /// <summary>
    /// Gets the constructionID or resorts to standard ID
    /// </summary>
    public long ConstructionID
    {
        get
        {
            // Falls back to _ID as stored, without requesting one. It stays -1 until ID or Rebuild
            // has assigned an ID, unless a construction ID is set.
            if (_constructionID >= 0)
            {
                return _constructionID;
            }
            else
            {
                return _ID;
            }
        }

        set
        {
            _constructionID = value;
        }
    }

    private FO_PG_SelectableMesh _selectableMesh;

    /// <summary>
    /// Gets a reference to the part manager that owns this connection pair
    /// </summary>
    public FO_PG_ShipPartManager Owner
    {
        get
        {
            // Found once by searching up the hierarchy. When there is no manager, FindConnection
            // returns null.
            if (_owner == null)
            {
                _owner = GetComponentInParent<FO_PG_ShipPartManager>();
            }

            return _owner;
        }
    }

    public FO_PG_ConnectionPair_Details Details
    {
        get { return _details; }
    }

    private void VerifyConnectionInfo()
    {
        // Connections are looked up again from their references when the object references are
        // empty. Assigning the result through the property also rewrites the reference.
        if (Details.ConnectionA == null && Details.ConRefA != null)
        {
            Details.ConnectionA = FindConnection(Details.ConRefA);
        }

        if (Details.ConnectionB == null && Details.ConRefB != null)
        {
            Details.ConnectionB = FindConnection(Details.ConRefB);
        }

        UpdatePosition();
    }

    private FO_PG_SelectableMesh SelectableMesh
    {
        get
        {
            if (_selectableMesh == null)
            {
                _selectableMesh = GetComponentInChildren<FO_PG_SelectableMesh>();
            }
            return _selectableMesh;
        }
    }

    private FO_PartConfiguration _currentMaterialMode;

    private CX_IntersectObject _intersectObject;

    private bool _isInitialized = false;

    public bool IsInitialized
    {
        get { return _isInitialized; }
    }

    public void SetHidded(bool hide)
    {
        Renderer.enabled = !hide;
    }

    /// <summary>
    /// Flag when a connection needs to have its physics rebuilt
    /// </summary>
    private bool _needCollisionVerification = false;

    /// <summary>
    /// Determines if the connection should be verified.
    /// </summary>
    public bool NeedsCollisionVerification
    {
        get
        {
            return _needCollisionVerification;
        }

        set
        {
            _needCollisionVerification = value;
        }
    }

    private bool _isDirty;

    private void Update()
    {
        // Nothing happens here until a Rebuild has completed. After that, a missing intersect
        // object marks the pair dirty, and the next frame rebuilds it.
        if (_isDirty && _isInitialized)
        {
            Rebuild();
        }
        else if (_isInitialized)
        {
            _isDirty = _intersectObject == null;
        }
    }

    /// <summary>
    /// Called whenever we should rebuild our meshes because something new has occured.
    /// </summary>
    public virtual void Reset()
    {
        // Clearing the intersect object makes Update mark the pair dirty once it is initialized.
        _intersectObject = null;
        SelectableMesh.Reset();
        ClearMesh();
        _inverted = false;
    }

    /// <summary>
    /// Rebuilds our visual, our physics, and our corrisponding collision object.
    /// </summary>
    public virtual void Rebuild()
    {
        // While this pair still has work in the builder's queue, only a temporary mesh is shown
        // and _isDirty stays set; _isInitialized is not changed here.
        if (FO_ConnectionBuilder.IsQueued(this))
        {
            var localConnectionDetails = new FO_Generation_ConnectionPair.LocalizedConnectionDetails(Details.ConnectionA, Details.ConnectionB);
            var tempMeshInfo = FO_Generation_ConnectionPair.GenerateTemporaryVisualMeshInfo(Details, localConnectionDetails);

            Filter.mesh = tempMeshInfo.Generate();
            _inverted = false;

            // mesh is stale. try again next frame
            _isDirty = true;
        }
        else
        {
            // The flags are cleared first, so Update does not start another rebuild while the
            // builds requested below are pending.
            _isDirty = false;
            _isInitialized = false;

            _needCollisionVerification = true;

            ValidateID();

            // The connections are resolved before the temporary mesh is generated, because that
            // mesh is built from both connections.
            VerifyConnectionInfo();
            Reset();

            // we will use our most basic mesh gen to display the connection.
            var localConnectionDetails = new FO_Generation_ConnectionPair.LocalizedConnectionDetails(Details.ConnectionA, Details.ConnectionB);
            var tempMeshInfo = FO_Generation_ConnectionPair.GenerateTemporaryVisualMeshInfo(Details, localConnectionDetails);
            Filter.mesh = tempMeshInfo.Generate();

            // totally rebuild us.
            FO_ConnectionBuilder.Request(this, new FO_ConnectionRequestDetails(FO_ConnectionPairDetailLevel.Visual, _currentMaterialMode), 0);
            // Three builds are queued with the current material mode: visual, selection and
            // intersect object, each with 0 as the third argument.
            FO_ConnectionBuilder.Request(this, new FO_ConnectionRequestDetails(FO_ConnectionPairDetailLevel.Selection, _currentMaterialMode), 0);
            FO_ConnectionBuilder.Request(this, new FO_ConnectionRequestDetails(FO_ConnectionPairDetailLevel.IntersectObject, _currentMaterialMode), 0);

            // In play mode a coroutine waits for the queue to empty; outside play mode the pair is
            // marked initialized at once.
            if (Application.isPlaying)
            {
                StartCoroutine(CompleteAsyncRebuild());
            }
            else
            {
                CompleteRebuild();
            }
        }
    }

    private IEnumerator CompleteAsyncRebuild()
    {
        // Checks once per frame, at the end of the frame, until the builder no longer holds this
        // pair.
        while (FO_ConnectionBuilder.IsQueued(this))
        {
            yield return new WaitForEndOfFrame();
        }

        CompleteRebuild();
    }

    private void CompleteRebuild()
    {
        _isInitialized = true;
    }

    /// <summary>
    /// Assigns a new IntersectObject to this element
    /// </summary>
    internal void AssignIntersectObject(CX_IntersectObject intersectObject)
    {
        _intersectObject = intersectObject;
    }

    /// <summary>
    /// Assigns a selection mesh to this element
    /// </summary>
    /// <param name="mesh">the selection mesh to assign.</param>
    internal void AssignSelectionMesh(Mesh mesh)
    {
        SelectableMesh.AssignMesh(mesh);
    }

    internal void AssignShieldMesh(Mesh mesh)
    {
        return;
    }

    /// <summary>
    /// Assigns a visual mesh to this element
    /// </summary>
    /// <param name="mesh">the visual mesh to assign.</param>
    internal void AssignVisualMesh(Mesh mesh)
    {
        // A freshly assigned mesh is unflipped, so the flag is cleared to match.
        AssignMesh(mesh);
        _inverted = false;
    }

    internal void UpdateConnections(FO_PG_ConnectionPair_Details newDetails)
    {
        _details = newDetails;
        UpdatePosition();
    }

    private void UpdatePosition()
    {
        // Places the pair at the midpoint of the two connection transforms. If either connection
        // is missing, the position is left unchanged.
        if (Details.ConnectionA != null &&
            Details.ConnectionB != null)
        {
            transform.position = (Details.ConnectionA.transform.position + Details.ConnectionB.transform.position) * 0.5f;
        }
    }

    /// <summary>
    /// Casts a ray against the selection mesh and records the hit if it is the closest so far.
    /// </summary>
    public override void FindSelectionData(FO_Selection data, Ray ray, float maxDistance = 1000.0f)
    {
        RaycastHit solidInfo;
        bool solidHit = SelectableMesh.GetCollider().Raycast(ray, out solidInfo, maxDistance);

        // A hit replaces the stored one only when it is strictly nearer than the distance already
        // in data, so calling this on several pairs leaves the nearest one recorded.
        if (solidHit && solidInfo.distance < data.ConnectionPair_SD.Distance)
        {
            data.ConnectionPair_SD.Update(solidInfo);
            data.ConnectionPair = this;
        }
    }

    public override CX_IntersectObject IntersectObject
    {
        get
        {
            return _intersectObject;
        }
    }

    internal List<Collider> GetPhysicsColliders()
    {
        var shapeList = new List<FO_Shape>();
        // Renderer.bounds is a world-space axis-aligned box, so the single box shape uses the
        // renderer's world center and size.
        shapeList.Add(new FO_Box(Renderer.bounds.center, Renderer.bounds.size));

        return FO_PG_GenericGeneration.GenerateColliders(shapeList, transform);
    }

    public override FO_PartConfiguration GetPartConfiguration()
    {
        return _currentMaterialMode;
    }

    public override void SetPartConfiguration(FO_PartConfiguration configuration)
    {
        _currentMaterialMode = configuration;

        // Materials are swapped for every mode except Build_Invisible, which only disables the
        // renderer and keeps the previous materials.
        if (configuration != FO_PartConfiguration.Build_Invisible)
        {
            Renderer.sharedMaterials = FO_GameData.GetSubmeshMaterialsSetup(FO_PG_PartType.Connection, configuration);
        }

        switch (configuration)
        {
            case FO_PartConfiguration.Build_Invisible:
                Renderer.enabled = false;

                break;
            case FO_PartConfiguration.Build_MouseOverHighlight:
                Renderer.enabled = true;

                // flip mesh
                if (!_inverted)
                {
                    _inverted = true;

                    List<int> triangles = new List<int>();
                    // Reversing the whole index array reverses the vertex order inside each
                    // triangle, which flips the side each triangle faces. _inverted makes sure
                    // this happens only once, and the default branch reverses again to restore the
                    // original order.
                    triangles.AddRange(Filter.mesh.triangles);
                    triangles.Reverse();

                    Filter.mesh.triangles = triangles.ToArray();
                }
                break;
            default:
                Renderer.enabled = true;

                // flip mesh
                if (_inverted)
                {
                    _inverted = false;

                    List<int> triangles = new List<int>();
                    triangles.AddRange(Filter.mesh.triangles);
                    triangles.Reverse();

                    Filter.mesh.triangles = triangles.ToArray();
                }
                break;
        }
    }

    private FO_PG_Connection FindConnection(FO_ConnectionReference referenceData)
    {
        FO_PG_Connection returnConnection = null;

        // Returns null when there is no owning manager or no part with the stored ID; otherwise
        // the part looks up the connection by the stored sibling index.
        if (Owner != null)
        {
            var part = Owner.FindShipPart(referenceData.ShipPartID);

            if (part != null)
            {
                returnConnection = part.FindConnection(referenceData.ConnectionSiblingIndex);
            }
        }

        return returnConnection;
    }

    #region Static Functions

    public static FO_PG_ConnectionPair Instantiate(FO_PG_ConnectionPair_Details details)
    {
        // Clones the pair prefab from FO_GameData and places it between its connections; Rebuild
        // is not called here.
        FO_PG_ConnectionPair obj = Instantiate(FO_GameData.Instance.Prefab_ConnectionPair);

        obj._details = details;
        obj.UpdatePosition();

        return obj;
    }

    public static FO_PG_ConnectionPair Instantiate(Transform parent, FO_PG_ConnectionPair_Details details)
    {
        FO_PG_ConnectionPair obj = Instantiate(FO_GameData.Instance.Prefab_ConnectionPair);

        obj._details = details;
        // The parent is set first, but UpdatePosition then sets a world position, so the pair ends
        // up at the connections' midpoint.
        obj.transform.SetParent(parent);
        obj.UpdatePosition();

        return obj;
    }

    #endregion Static Functions
}
