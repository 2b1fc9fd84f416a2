/*
 * A generated ship part that rebuilds itself from a part library and then rebuilds its connections
 * and component managers. Rebuild takes the ship components off every manager and keeps them keyed
 * by the manager's sibling index. It then resets the part and queues four library requests. It
 * finishes at once in edit mode, or through a coroutine in play mode once the part is no longer
 * queued. AssignVisualMesh stores the connection details that CompleteRebuild turns into one
 * connection and one component manager each, before it places the stored components again.
 * _isInitialized stays false from the start of a rebuild until CompleteRebuild ends.
 */
using CrossoverExtensions;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class FO_PG_ShipPart : FO_BuilderIntersectable
{
    #region Fields
    [Header("Ship Part")]
    private FO_PG_ShipPartManager _owner;
    /// <summary>
    /// -1 marks an unassigned ID. ValidateID replaces any negative value with a unique ID from
    /// FO_SaveData. This happens in Awake, in Rebuild, or on the first read of ID.
    /// </summary>
    [SerializeField] private long _ID = -1;
    [SerializeField] private int _seed;
    [SerializeField] private int _partLevel;
    [SerializeField] private FO_PartBuildType _buildType;
    /// <summary>
    /// A connection's position in this list is its index for IsConnected, FindConnection,
    /// FindManager and GetConnectionDetails. GenerateConnections adds here and to
    /// _componentManagers in the same pass, so index i refers to the same connection in each.
    /// </summary>
    [SerializeField] private List<FO_PG_Connection> _connections = new List<FO_PG_Connection>();
    [SerializeField] private Transform _connectionParent;
    [SerializeField] private Transform _componentsParent;
    [SerializeField] private List<FO_ComponentManager> _componentManagers = new List<FO_ComponentManager>();
    [SerializeField] private FO_Details_ShipPart _shipPartStats;
    [SerializeField] private MeshFilter _shieldFilter;
    [SerializeField] private FO_PG_SelectableMesh _selectableMesh;
    private CX_IntersectObject _intersectObject;

    //Returned from a generation task.
    public float Length;
    public float SectionSize;
    /// <summary>
    /// Set by AssignVisualMesh and read by GenerateConnections, so it must be assigned before
    /// CompleteRebuild runs.
    /// </summary>
    private List<FO_Details_Connection> _connectionDetails;
    [SerializeField] private List<FO_Shape> _collisionShapes;
    [SerializeField] public List<FO_Shape> UV_Shapes;
    [SerializeField] private FO_PartConfiguration _configuration = FO_PartConfiguration.Travel;

    /// <summary>
    /// Set when Rebuild is called while the library is still working on this part, or when an
    /// initialized part has no intersect object. Update then calls Rebuild again.
    /// </summary>
    private bool _isDirty;
    private bool _isInitialized;
    /// <summary>
    /// Counterpart part used by FindPairedConnection. It may be null, which the manager's static
    /// FindPair checks before using it.
    /// </summary>
    [SerializeField] private FO_PG_ShipPart _pairedPart;
    #endregion

    #region Properties
    public long ID
    {
        get
        {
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
    /// Caches the nearest FO_PG_ShipPartManager up the hierarchy, and searches again on each read
    /// while none is found.
    /// </summary>
    public FO_PG_ShipPartManager Owner
    {
        get
        {
            if (_owner == null)
            {
                _owner = GetComponentInParent<FO_PG_ShipPartManager>();
            }
            return _owner;
        }
    }

    /// <summary>A reproducible random seed used to create variations on this ship part.</summary>
    public int Seed { get { return _seed; } set { _seed = value; } }
    public int PartLevel { get { return _partLevel; } set { _partLevel = value; } }
    public FO_PartBuildType BuildType { get { return _buildType; } set { _buildType = value; } }
    /// <summary>
    /// Returns a copy, so callers can't add or remove the part's own connections, though the
    /// indices still match.
    /// </summary>
    public List<FO_PG_Connection> Connections { get { return new List<FO_PG_Connection>(_connections); } }
    public List<FO_ComponentManager> ComponentManagers
    {
        get
        {
            // Refills from the children of _componentsParent when the list is empty or its first
            // entry has been destroyed. Unity's overloaded null check makes a destroyed manager
            // compare equal to null. The refilled order is hierarchy order.
            if (_componentManagers.Count == 0 || _componentManagers[0] == null)
            {
                _componentManagers.Clear();
                _componentManagers.AddRange(_componentsParent.GetComponentsInChildren<FO_ComponentManager>());
            }
            return _componentManagers;
        }
    }
    public FO_Details_ShipPart Stats { get { return _shipPartStats; } }
    public override CX_IntersectObject IntersectObject { get { return _intersectObject; } }
    public bool IsInitialized { get { return _isInitialized; } }
    public FO_PartConfiguration Configuration { get { return _configuration; } }
    public FO_PG_ShipPart PairedPart { get { return _pairedPart; } set { _pairedPart = value; } }
    /// <summary>
    /// Fixed text; it does not vary with seed, level or build type.
    /// </summary>
    public string PartName { get { return "Hull - Style A"; } }

    #endregion

    #region Public Functions

    public void AssignShieldMesh(Mesh mesh)
    {
    }

    public void AssignSelectionMesh(Mesh mesh)
    {
        _selectableMesh.AssignMesh(mesh);
    }

    public void AssignVisualMesh(Mesh mesh, List<FO_Shape> uvShapes, List<FO_Details_Connection> connectionDetails, float length,
        float sectionSize)
    {
        AssignMesh(mesh);
        _connectionDetails = connectionDetails;
        Length = length;
        UV_Shapes = uvShapes;
        SectionSize = sectionSize;
        // Because _configuration is passed back unchanged, SetPartConfiguration skips its
        // re-request branch. It applies the submesh materials and forwards the configuration to
        // the managers, unless the configuration is Build_Invisible.
        SetPartConfiguration(_configuration);
    }

    public void AssignIntersectObject(CX_IntersectObject intersectObject)
    {
        _intersectObject = intersectObject;
        // Binds the intersect object to this part's transform. Update treats a null intersect
        // object on an initialized part as a reason to rebuild.
        _intersectObject.AssignTransform(this.transform);
    }

    public void AssignCollisionShapes(List<FO_Shape> collisionShapes)
    {
        _collisionShapes = collisionShapes;
    }

    internal void Initialize(FO_PG_ShipPart shipPart)
    {
        // Copies only the generation inputs. The ID, connections, managers and configuration of
        // this part are left as they are.
        _seed = shipPart._seed;
        _partLevel = shipPart._partLevel;
        _buildType = shipPart._buildType;
    }

    #endregion

    #region Unity Protected/Private

    private void Awake()
    {
        ValidateID();
    }
    private void Start()
    {
        Rebuild();
    }

    /// <summary>
    /// Both branches need _isInitialized, so a part whose first Rebuild returned early is not
    /// retried here. An initialized part with no intersect object is marked dirty and rebuilt on
    /// the following frame.
    /// </summary>
    private void Update()
    {
        if (_isInitialized && _isDirty)
        {
            Rebuild();
        }
        else if (_isInitialized)
        {
            _isDirty = (_intersectObject == null);
        }
    }

    #endregion

    public virtual void UpdateSubmeshVisibility()
    {
        // Asks again for the medium visual detail in the current configuration, which carries the
        // configuration-dependent mesh.
        FO_PartLibrary.Request(this, new FO_PartDetails(Seed, PartLevel, FO_PartDetailLevel.Visual_Med,
            _buildType, _configuration));
    }

    /// <summary>
    /// Clears all generated state and destroys every child under the connection and component
    /// parents. Rebuild takes the ship components off their managers before calling this.
    /// </summary>
    public virtual void Reset()
    {
        _intersectObject = null;
        _selectableMesh.Reset();
        _collisionShapes = null;

        ClearMesh();

        //Destroy Connections
        CX_Utility.DestroyChildren(_connectionParent);
        _connections.Clear();

        //Destroy Components & ComponentManagers.
        CX_Utility.DestroyChildren(_componentsParent);
        _componentManagers.Clear();
    }

    public virtual void Rebuild()
    {
        // A rebuild can't start while this part still has library requests pending. The flag makes
        // Update try again later.
        if (FO_PartLibrary.IsQueued(this))
        {
            _isDirty = true; //If not finished, try again when ready;
            return;
        }
        _isDirty = false; //This action is being performed now.
        _isInitialized = false; // Don't allow this shipPart to be used until it's been rebuilt.
        ValidateID();

        //Store components
        Dictionary<int, List<FO_ShipComponent>> storedComponentData = new Dictionary<int, List<FO_ShipComponent>>();
        // Uses the ComponentManagers getter, so managers are gathered from the hierarchy if the
        // serialized list is empty.
        foreach (FO_ComponentManager manager in ComponentManagers)
        {
            // Iterates a copy, so removals from the manager's own component list can't disturb the
            // loop.
            List<FO_ShipComponent> components = new List<FO_ShipComponent>(manager.ShipComponents);
            foreach (FO_ShipComponent comp in components)
            {
                if (comp == null)
                {
                    continue;
                }
                manager.RemoveComponent(comp);
            }
            // Only live components are kept, and managers left with none are not stored at all.
            components.RemoveAll(comp => comp == null);

            if (components.Count > 0)
            {
                storedComponentData.Add(manager.transform.GetSiblingIndex(), components);
            }
        }

        Reset();

        // Request from the library
        FO_PartLibrary.Request(this, new FO_PartDetails(Seed, PartLevel, FO_PartDetailLevel.Visual_Med, 
            _buildType, _configuration));
        FO_PartLibrary.Request(this, new FO_PartDetails(Seed, PartLevel, FO_PartDetailLevel.Selection, 
            _buildType));
        FO_PartLibrary.Request(this, new FO_PartDetails(Seed, PartLevel, FO_PartDetailLevel.CollisionShapes, 
            _buildType));
        FO_PartLibrary.Request(this, new FO_PartDetails(Seed, PartLevel, FO_PartDetailLevel.IntersectObject, 
            _buildType));
        
        // Outside play mode, CompleteRebuild runs right away. The requests above must therefore
        // have delivered their data, including _connectionDetails, before this point.
        if (Application.isPlaying)
        {
            StartCoroutine(CompleteAsyncRebuild(storedComponentData));
        }
        else
        {
            CompleteRebuild(storedComponentData);
        }
    }

    private IEnumerator CompleteAsyncRebuild(Dictionary<int, List<FO_ShipComponent>> storedComponentData)
    {
        // Polls once per frame, at the end of the frame, until the library no longer lists this
        // part.
        while (FO_PartLibrary.IsQueued(this)) // Wait
        {
            yield return new WaitForEndOfFrame();
        }

        CompleteRebuild(storedComponentData);
    }

    private void CompleteRebuild(Dictionary<int, List<FO_ShipComponent>> storedComponentData)
    {
        //Apply mesh & submesh
        UpdateSubmeshVisibility();

        //Generate Connections
        GenerateConnections(_connectionDetails);

        //Re-create ship components.
        List<FO_ComponentManager> managersToUpdate = new List<FO_ComponentManager>();
        FO_ComponentManager manager;
        foreach (KeyValuePair<int, List<FO_ShipComponent>> shipMap in storedComponentData)
        {
            // The old sibling index selects the new manager. For example, components that sat on
            // the third manager child go to _componentManagers[2]. This relies on
            // GenerateConnections rebuilding the managers in the same order.
            manager = _componentManagers[shipMap.Key];
            managersToUpdate.Add(manager);
            foreach (FO_ShipComponent shipComponent in shipMap.Value)
            {
                // The placement is searched near the component's current world position. A
                // component with no matching placement is not added back to any manager.
                FO_ComponentPlacementOption placement = FO_ShipBuilderTools.FindPlacementOption(manager, shipComponent.transform.position, shipComponent);
                if (placement != null)
                {
                    manager.AddComponent(shipComponent, placement);
                }
            }
        }

        //Update Visuals
        foreach (FO_ComponentManager updatedManager in managersToUpdate)
        {
            updatedManager.UpdateVisuals();
        }

        // Set only after the connections, managers and components are all in place. The part
        // manager waits for this flag before it rebuilds connection pairs.
        _isInitialized = true; //Ok to use.
    }

    internal List<Collider> GetPhysicsColliders()
    {
        if (_collisionShapes == null || _collisionShapes.Count == 0)
        {
            // Only logs. The generator is still called with whatever _collisionShapes holds.
            Debug.LogError("BUG: Collision Shapes Have Not Completed Yet.");
        }
        return FO_PG_GenericGeneration.GenerateColliders(_collisionShapes, this.transform);
    }

    private void GenerateConnections(List<FO_Details_Connection> connectionDetails)
    {
        // Creates one connection and one component manager per detail entry, in list order. This
        // keeps index i aligned across _connectionDetails, _connections and _componentManagers.
        foreach (FO_Details_Connection connection in connectionDetails)
        {
            //Create the connection
            FO_PG_Connection createdCon = FO_PG_Connection.Instantiate(this, _connectionParent, connection);
            _connections.Add(createdCon);

            //Create a component manager for the connection.
            FO_ComponentManager manager = GameObject.Instantiate(FO_GameData.Instance.Prefab_ComponentManager);
            manager.transform.SetParent(_componentsParent);
            manager.transform.ResetLocal();
            manager.Initialize(createdCon, this);
            manager.SetPartConfiguration(_configuration);
            _componentManagers.Add(manager);
        }
    }

    /// <summary>
    /// Reads _componentManagers directly, so it does not refill from the hierarchy. It returns true
    /// on the first component of type Engine.
    /// </summary>
    internal bool ContainsThrusters()
    {
        foreach (FO_ComponentManager manager in _componentManagers)
        {
            foreach (FO_ShipComponent comp in manager.ShipComponents)
            {
                if (comp.ComponentType == FO_ShipComponentType.Engine)
                {
                    return true;
                }
            }
        }
        return false;
    }

    public override void FindSelectionData(FO_Selection data, Ray ray, float maxDistance = 1000)
    {
        // Only logs. The raycast below still uses the selectable mesh's collider.
        if (!_selectableMesh.IsMeshAssigned())
        {
            Debug.LogError("BUG: Selection Mesh Has Not Completed Yet.");
        }
        RaycastHit hit;

        if (_selectableMesh.GetCollider().Raycast(ray, out hit, maxDistance))
        {
            // data carries the nearest hit found so far across every selectable object tested with
            // it. This part replaces it only with a strictly closer hit.
            if (hit.distance < data.ShipPart_SD.Distance)
            {
                //Update the selection Data.
                data.ShipPart_SD.Update(hit);
                data.ShipPart = this;
            }
        }

        // The managers test against the same data afterwards, so a closer component hit can
        // override this part's hit.
        foreach (FO_ComponentManager manager in ComponentManagers)
        {
            manager.FindSelectionData(data, ray, maxDistance);
        }
    }

    public override FO_PartConfiguration GetPartConfiguration()
    {
        return _configuration;
    }

    /// <summary>
    /// Applies the given configuration and sets the materials used to display the part.
    /// </summary>
    /// <param name="configuration">The configuration to apply.</param>
    public override void SetPartConfiguration(FO_PartConfiguration configuration)
    {
        // Turned on first so that leaving Build_Invisible shows the part again. SetInvisible
        // switches it back off.
        Renderer.enabled = true;
        if (configuration == FO_PartConfiguration.Build_Invisible)
        {
            SetInvisible(configuration);
            return;
        }

        // A changed configuration is stored and re-requested, then returns without setting
        // materials or updating managers. When AssignVisualMesh later passes the stored value
        // back, the call takes the unchanged branch below and applies them.
        if (_configuration != configuration)
        {
            //If the configuration changed, the visual mesh is requested again.
            _configuration = configuration;
            FO_PartLibrary.Request(this, new FO_PartDetails(Seed, PartLevel, FO_PartDetailLevel.Visual_Med, _buildType, _configuration));
            return;
        }
        Renderer.sharedMaterials = FO_GameData.GetSubmeshMaterialsSetup(FO_PG_PartType.Standard, _configuration);

        foreach (FO_ComponentManager manager in _componentManagers)
        {
            manager.SetPartConfiguration(configuration);
        }
    }

    private void SetInvisible(FO_PartConfiguration configuration)
    {
        Renderer.enabled = false;
        _configuration = configuration;
        foreach (FO_ComponentManager manager in _componentManagers)
        {
            manager.SetPartConfiguration(configuration);
        }
    }

    #region Connection Math
    /// <summary>
    /// Reflects each connection's normal across x and compares it with every later connection. For
    /// example, normals (1,0,0) and (-1,0,0) give a reflected (-1,0,0) · (-1,0,0) = 1 &gt; 0.99, so
    /// the result is true.
    /// </summary>
    internal bool CheckForReflectedConnections()
    {
        FO_PG_Connection conA;
        FO_PG_Connection conB;
        Vector3 normal;
        for (int i = 0; i < _connections.Count; i++)
        {
            conA = _connections[i];
            normal = conA.Normal;
            normal.x *= -1;
            for(int j = i+1; j < _connections.Count; j++)
            {
                conB = _connections[j];
                if (Vector3.Dot(normal, conB.Normal) > 0.99f)
                {
                    return true; //We found a reflected connection.
                }
            }
        }
        return false; //We didn't find a validating connection.
    }

    internal FO_PG_Connection FindReflectedConnection(Vector3 normal)
    {
        FO_PG_Connection found = FindBestReflectedConnection(normal);
        Vector3 reflected = normal;
        reflected.x *= -1;
        // The best match is returned only if it lies within the same 0.99 dot threshold of the
        // exact reflection. Otherwise the result is null.
        if (Vector3.Dot(found.Normal, reflected) < 0.99)
        {
            found = null;
        }
        return found;
    }

    internal FO_PG_Connection FindBestReflectedConnection(Vector3 normal)
    {
        Vector3 reflected = normal;
        reflected.x *= -1;
        return FindBestConnection(reflected);
    }

    /// <summary>
    /// Only the desired direction is normalized. The result is null when there are no connections,
    /// and on a tie the first connection in list order wins.
    /// </summary>
    internal FO_PG_Connection FindBestConnection(Vector3 desiredNormal)
    {
        FO_PG_Connection best = null;

        desiredNormal.Normalize();
        float highestDot = float.MinValue;
        float result;
        foreach (FO_PG_Connection con in _connections)
        {
            result = Vector3.Dot(desiredNormal, con.Normal);
            if (result > highestDot)
            {
                highestDot = result;
                best = con;
            }
        }
        return best;
    }

    #endregion

    internal bool IsConnected(FO_PG_Connection connection)
    {
        // The connection's list index is what the owner compares against each pair's
        // ConnectionSiblingIndex. An unregistered connection logs an error and passes -1 on.
        int myIndex = _connections.IndexOf(connection);                         //Find my Index
        if (myIndex < 0)
        {
            Debug.LogError("Connection is not registered to ship part: " + this.ID);
        }
        return Owner.IsConnected(this, myIndex);
    }

    /// <summary>
    /// Mirrors the local position across x and picks the connection nearest to it by squared
    /// distance. For example, a connection at (2,0,5) matches whichever connection lies closest to
    /// (-2,0,5). A connection on x = 0 can match itself.
    /// </summary>
    public FO_PG_Connection FindOppositeConnection(FO_PG_Connection connection)
    {
        Vector3 mirroredPosition = connection.transform.localPosition;
        mirroredPosition.x *= -1;

        float dist = 0;
        float closestDist = float.MaxValue;
        FO_PG_Connection closestCon = null;
        foreach (FO_PG_Connection con in _connections)
        {
            dist = (con.transform.localPosition - mirroredPosition).sqrMagnitude;
            if (dist < closestDist)
            {
                closestDist = dist;
                closestCon = con;
            }
        }
        return closestCon;
    }

    public FO_PG_Connection FindPairedConnection(FO_PG_Connection connection)
    {
        //Find the connection on ourselves that points back to this connection.
        int mirroredIndex = _connections.IndexOf(FindOppositeConnection(connection));

        //Return the connection on the paired part that has the same sibling index as the mirrored one.
        return _pairedPart.FindConnection(mirroredIndex);
    }

    internal FO_PG_Connection FindConnection(int connectionSiblingIndex)
    {
        FO_PG_Connection con = null;
        // Any index outside the list, including -1, gives null.
        if (connectionSiblingIndex >= 0 && connectionSiblingIndex < _connections.Count)
        {
            con = _connections[connectionSiblingIndex];
        }
        return con;
    }

    #region Component Generation Methods
    internal FO_ComponentManager FindManager(FO_PG_Connection con)
    {
        FO_ComponentManager manager = null;
        int index = _connections.IndexOf(con);
        // A connection's index selects its manager. The result is null if the connection is
        // unknown or has no manager at that index.
        if (index >= 0 && index < _componentManagers.Count)
        {
            manager = _componentManagers[index];
        }
        return manager;
    }

    #endregion

    #region Saving
    internal FO_Details_Connection GetConnectionDetails(FO_PG_Connection con)
    {
        FO_Details_Connection returnConnection = null;
        int index = _connections.IndexOf(con);
        // A connection's index selects its generation details. The result is null if the
        // connection is unknown or has no details at that index.
        if (index >= 0 && index < _connectionDetails.Count)
        {
            returnConnection = _connectionDetails[index];
        }
        return returnConnection;
    }
    #endregion

    #region Generation
    public static FO_PG_ShipPart Generate(FO_ShipPart_Details details)
    {
        // Only sets the generation inputs on a new prefab instance. Unity's Start calls Rebuild
        // later.
        FO_PG_ShipPart shipPart = GameObject.Instantiate(FO_GameData.Instance.Prefab_Part);
        shipPart.Seed = details.Seed;
        shipPart._buildType = details.PartType;
        shipPart.PartLevel = details.Level;
        return shipPart;
    }
    
    /// <summary>
    /// Level is left at its default here.
    /// </summary>
    public static FO_PG_ShipPart Generate(int seed, FO_PartBuildType buildType)
    {
        FO_PG_ShipPart shipPart = GameObject.Instantiate(FO_GameData.Instance.Prefab_Part);
        shipPart.Seed = seed;
        shipPart._buildType = buildType;
        return shipPart;
    }

    internal static FO_PG_ShipPart Generate(FO_PG_ShipPart part)
    {
        // Creates a fresh part from this part's seed, level and build type. Nothing else is
        // carried over.
        return Generate(new FO_ShipPart_Details(part._seed, part._partLevel, part._buildType));
    }

    public static FO_PG_ShipPart Copy(FO_PG_ShipPart part)
    {
        if (!part.IsInitialized)
        {
            // Only logs; the copy still goes ahead.
            Debug.LogError("Attempting to copy a part that is not finalized.");
        }
        FO_PG_ShipPart newPart = Generate(part);
        // Rebuilds right away instead of waiting for Start, so that callers such as the manager's
        // Copy can reach the new part's managers and connections.
        newPart.Rebuild();
        return newPart;
    }
    #endregion

}
