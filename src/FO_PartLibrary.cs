/*
 * Builds and caches procedurally generated ship-part data on a background thread and hands the
 * results to the requesting FO_PG_ShipPart. A request first tries AttemptMeshAssignment against
 * the cache. On a miss it joins a priority-ordered queue, and Update starts a builder thread that
 * generates mesh info, an intersect object or collision shapes and stores them. Update later
 * assigns finished requests to their parts. The cache is keyed by seed, then by build type and
 * part level, and every access locks _meshLibrary because both threads use it. Outside play mode,
 * requests are built at once and nothing is cached.
 */
using System;
using UnityEngine;
using System.Collections.Generic;
using System.Threading;

public class FO_PartLibrary : MonoBehaviour
{

    /// <summary>
    /// True only for the five Visual_ levels; GenerateMesh uses it to decide whether submesh
    /// visibility is set before a mesh is built.
    /// </summary>
    public static bool IsVisualMesh( FO_PartDetailLevel detailLevel )
    {
        return detailLevel == FO_PartDetailLevel.Visual_VeryLow ||
            detailLevel == FO_PartDetailLevel.Visual_Low ||
            detailLevel == FO_PartDetailLevel.Visual_Med ||
            detailLevel == FO_PartDetailLevel.Visual_High ||
            detailLevel == FO_PartDetailLevel.Visual_VeryHigh;
    }

    public FO_PartLibrary()
    {
        // Section size per detail level, with finer levels getting smaller values, such as
        // Visual_VeryHigh 0.25 and Visual_VeryLow 1. Only visual and shield levels have entries,
        // so GetSectionSize throws KeyNotFoundException for Selection, IntersectObject or
        // CollisionShapes.
        _sectionSize = new Dictionary<FO_PartDetailLevel, float>() { { FO_PartDetailLevel.Visual_VeryHigh, 0.25f }, { FO_PartDetailLevel.Visual_High, 0.35f }, { FO_PartDetailLevel.Visual_Med, 0.5f }, { FO_PartDetailLevel.Visual_Low, 0.75f }, { FO_PartDetailLevel.Visual_VeryLow, 1f },
                                                                     { FO_PartDetailLevel.Shield_VeryHigh, 0.25f }, { FO_PartDetailLevel.Shield_High, 0.35f }, { FO_PartDetailLevel.Shield_Med, 0.5f }, { FO_PartDetailLevel.Shield_Low, 0.75f }, { FO_PartDetailLevel.Shield_VeryLow, 1f }};
        // Maps a seed to a dictionary from the GetLevelTypeHash key to PartData; it is shared with
        // the builder thread and guarded by locking this dictionary.
        _meshLibrary = new Dictionary<int, Dictionary<int, PartData>>();
        // IDs of parts with an IntersectObject request still pending; QueueRequest fills it and
        // Update empties it.
        _queued = new HashSet<long>();

        _requestQueue = new List<PartRequest>();
        _completedRequests = new List<PartRequest>();
    }

    #region STATIC
    private static FO_PartLibrary _instance = null;
    #endregion

    #region CLASSES

    /// <summary>
    /// Everything built for one seed, build type and part level: the shared generation details plus
    /// the intersect object, the collision shapes and one MeshData per detail level.
    /// </summary>
    private class PartData
    {
        public FO_Details_PartGeneration GenerationDetails;
        public CX_IntersectObject IntersectObject;
        public List<FO_Shape> CollisionShapes = new List<FO_Shape>();

        public Dictionary<FO_PartDetailLevel, MeshData> MeshData = new Dictionary<FO_PartDetailLevel, MeshData>();

        /// <summary>
        /// Creates the MeshData for this detail level on the first store, then replaces its mesh
        /// info and connection details.
        /// </summary>
        internal void Store( FO_PartDetails details, CX_MeshInfo meshInfo, List<FO_Details_Connection> connectionDetails )
        {
            MeshData meshData = null;
            if (!MeshData.TryGetValue( details.DetailLevel, out meshData ))
            {
                meshData = new MeshData();
                MeshData.Add( details.DetailLevel, meshData );
            }
            meshData.MeshInfo = meshInfo;
            meshData.ConnectionDetails = connectionDetails;
        }

        /// <summary>
        /// Returns false with meshData null when this detail level has not been built; the
        /// configuration plays no part in the lookup.
        /// </summary>
        internal bool Retrieve( FO_PartDetails details, out MeshData meshData )
        {
            meshData = null;

            if (!MeshData.TryGetValue( details.DetailLevel, out meshData ))
                return false;

            return true;
        }
    }

    /// <summary>
    /// Mesh info for one detail level, with Unity meshes made from it lazily, one per
    /// configuration.
    /// </summary>
    private class MeshData
    {
        public CX_MeshInfo MeshInfo;
        public Dictionary<FO_PartConfiguration, Mesh> Meshes = new Dictionary<FO_PartConfiguration, Mesh>();
        public List<FO_Details_Connection> ConnectionDetails = new List<FO_Details_Connection>();

        /// <summary>
        /// Caches per configuration, so the Mesh for each configuration is generated at most once
        /// from this MeshInfo; it is reached from AttemptMeshAssignment, never from the builder
        /// thread.
        /// </summary>
        public Mesh GetMesh( FO_PartDetails details )
        {
            Mesh mesh;
            if (!Meshes.TryGetValue( details.Configuration, out mesh ))
            {
                mesh = GenerateMesh( details );
                Meshes.Add( details.Configuration, mesh );
            }
            return mesh;
        }

        private Mesh GenerateMesh( FO_PartDetails details )
        {
            if (FO_PartLibrary.IsVisualMesh( details.DetailLevel ))
            {
                // Visual meshes get submesh visibility from the game data setup for this
                // configuration before generation; this changes the shared MeshInfo, so each
                // configuration's call sets it again.
                var setup = FO_GameData.GetSubmeshsSetup( FO_PG_PartType.Standard, details.Configuration );
                for (int i = 0; i < setup.Length; i++)
                {
                    MeshInfo.SetVisible( setup[i], i );
                }
            }

            return CX_MeshInfo.GenerateMesh( MeshInfo );
        }
    }

    /// <summary>
    /// A queued request; a lower Priority value is built earlier.
    /// </summary>
    private class PartRequest
    {
        public int Priority;
        public FO_PartDetails Details;
        public FO_PG_ShipPart RequestingPart;

        public PartRequest( FO_PartDetails details, int priority, FO_PG_ShipPart requestingPart )
        {
            Priority = priority;
            Details = details;
            RequestingPart = requestingPart;
        }
    }
    #endregion

    #region HELPERS

    private int GetLevelTypeHash( FO_PartDetails details )
    {
        // Combines type and level into one key; for example, type 2 level 7 gives 2007. Keys stay
        // distinct only while PartLevel is 0 to 999.
        return ((int)details.Type * 1000) + details.PartLevel;
    }

    /// <summary>
    /// Returns null when nothing is stored for the seed or the type/level key; the lock is
    /// reentrant, so callers already holding it may call this.
    /// </summary>
    private PartData GetPartData( FO_PartDetails details )
    {
        lock (_meshLibrary)
        {
            Dictionary<int, PartData> typeDict;
            PartData partData;
            if (_meshLibrary.TryGetValue( details.Seed, out typeDict ))
            {
                if (typeDict.TryGetValue( GetLevelTypeHash( details ), out partData ))
                    return partData;
            }
        }
        return null;
    }

    private CX_IntersectObject GetIntersectObject( FO_PartDetails details )
    {
        lock (_meshLibrary)
        {
            Dictionary<int, PartData> typeDict;
            PartData partData;
            if (_meshLibrary.TryGetValue( details.Seed, out typeDict ))
            {
                if (typeDict.TryGetValue( GetLevelTypeHash( details ), out partData ))
                    return partData.IntersectObject;
            }
        }
        return null;
    }

    private List<FO_Shape> GetCollisionShapes( FO_PartDetails details )
    {
        lock (_meshLibrary)
        {
            Dictionary<int, PartData> typeDict;
            PartData partData;
            if (_meshLibrary.TryGetValue( details.Seed, out typeDict ))
            {
                if (typeDict.TryGetValue( GetLevelTypeHash( details ), out partData ))
                    return partData.CollisionShapes;
            }
        }
        return null;
    }

    /// <summary>
    /// Creates missing seed and type/level entries, then runs storeFunction inside the lock, so the
    /// builder thread's write cannot interleave with main-thread reads.
    /// </summary>
    private void StoreData( FO_PartDetails details, Action<PartData> storeFunction )
    {
        lock (_meshLibrary)
        {
            Dictionary<int, PartData> typeDict;
            if (!_meshLibrary.TryGetValue( details.Seed, out typeDict ))
            {
                typeDict = new Dictionary<int, PartData>();
                _meshLibrary.Add( details.Seed, typeDict );
            }
            PartData partData;
            int levelTypeHash = GetLevelTypeHash( details );
            if (!typeDict.TryGetValue( levelTypeHash, out partData ))
            {
                partData = new PartData();
                typeDict.Add( levelTypeHash, partData );
            }

            storeFunction( partData );
        }
    }
    #endregion

    #region GAME_OBJECT
    // PUBLIC
    // PRIVATE
    // PROTECTED

    private void Awake()
    {
        if (IsInitialized)
        {
            Destroy( gameObject );
            return;
        }
        _instance = this;
    }
    private void Update()
    {
        // The builder thread exits once the queue is empty; dropping its reference lets the next
        // non-empty queue start a new one.
        if (_builderThread != null && !_builderThread.IsAlive)
            _builderThread = null;

        // At most one builder thread runs, since a new one starts only when the reference is null.
        if (_requestQueue.Count > 0 && _builderThread == null)
        {
            _builderThread = new Thread( BuilderThreadUpdate );
            _builderThread.Start();
        }

        if (_completedRequests.Count > 0)
        {
            // Completed requests are assigned here on the main thread, going through the cache
            // again rather than receiving the result directly.
            lock (_completedRequests)
            {
                foreach (var item in _completedRequests)
                {
                    AttemptMeshAssignment( item.RequestingPart, item.Details );
                    // Only IntersectObject requests are tracked in _queued, so only they are
                    // released here.
                    if (item.Details.DetailLevel == FO_PartDetailLevel.IntersectObject)
                        _queued.Remove( item.RequestingPart.ID );
                }
                _completedRequests.Clear();
            }
        }
    }
    private void OnDestroy()
    {
        // The flag stops the loop between requests; Join then waits for the build in progress.
        if (_builderThread != null)
            _cancelled = true;

        if (_builderThread != null)
            _builderThread.Join();
    }
    #endregion

    #region FIELDS
    // PUBLIC

    // PRIVATE
    private Dictionary<FO_PartDetailLevel, float> _sectionSize;
    private Dictionary<int, Dictionary<int, PartData>> _meshLibrary;
    private HashSet<long> _queued;
    #endregion

    #region PROPERTIES

    // PUBLIC

    // PRIVATE
    #region STATIC
    public static FO_PartLibrary Instance
    {
        get
        {
            if (Application.isEditor && !Application.isPlaying && _instance == null)
            {
                _instance = FindObjectOfType<FO_PartLibrary>();
            }
            return _instance;
        }
    }
    public static bool IsInitialized
    {
        get
        {
            return _instance != null;
        }
    }
    #endregion
    #endregion

    #region METHODS

    /// <summary>
    /// True only while an IntersectObject request for this part waits in the queue or is being
    /// built; a cache hit in SendRequest assigns at once and never marks the part.
    /// </summary>
    public static bool IsQueued( FO_PG_ShipPart part )
    {
        return Instance._queued.Contains( part.ID );
    }

    public static void Request( FO_PG_ShipPart requestingPart, FO_PartDetails requestDetails, int priority = 0 )
    {
        Instance.SendRequest( requestingPart, requestDetails, priority );
    }

    // PUBLIC
    public void SendRequest( FO_PG_ShipPart requestingPart, FO_PartDetails requestDetails, int priority = 0 )
    {
        // In play mode a cached result is assigned immediately and only a miss is queued; outside
        // play mode the request is built synchronously on the caller's thread.
        if (Application.isPlaying)
        {
            if (!AttemptMeshAssignment( requestingPart, requestDetails ))
                QueueRequest( new PartRequest( requestDetails, priority, requestingPart ) );
        }
        else
        {
            EDITOR_ProcessRequest( new PartRequest( requestDetails, priority, requestingPart ) );
        }
    }

    private void QueueRequest( PartRequest request )
    {
        lock (_requestQueue)
        {
            // Insertion goes after every entry with equal or lower priority, so equal priorities
            // stay first-come first-served; for example, inserting 1 into [0, 0, 2] gives index 2
            // and [0, 0, 1, 2].
            int index = 0;
            for (int i = 0; i < _requestQueue.Count; i++)
            {
                if (request.Priority < _requestQueue[i].Priority)
                {
                    break;
                }
                index = i + 1;
            }
            _requestQueue.Insert( index, request );
        }

        if (request.Details.DetailLevel == FO_PartDetailLevel.IntersectObject)
            _queued.Add( request.RequestingPart.ID);
    }

    private bool AttemptMeshAssignment(  FO_PG_ShipPart requestingPart, FO_PartDetails requestDetails )
    {
        bool success = false;

        // The outer lock keeps the whole lookup and assignment together against builder-thread
        // writes; GetPartData and the other helpers re-enter the same lock.
        lock (_meshLibrary)
        {
            switch (requestDetails.DetailLevel)
            {
                case FO_PartDetailLevel.Visual_VeryHigh:
                case FO_PartDetailLevel.Visual_High:
                case FO_PartDetailLevel.Visual_Med:
                case FO_PartDetailLevel.Visual_Low:
                case FO_PartDetailLevel.Visual_VeryLow:

                    Mesh mesh;
                    PartData data = GetPartData( requestDetails );
                    MeshData visualData;
                    if (data != null && data.Retrieve( requestDetails, out visualData ))
                    {
                        mesh = visualData.GetMesh( requestDetails );
                        if (mesh != null)
                        {
                            success = true;
                            // Visual meshes also pass the part's UV shapes, length and connection
                            // details, plus the section size for this level.
                            requestingPart.AssignVisualMesh( mesh, data.GenerationDetails.UV_Shapes, visualData.ConnectionDetails, data.GenerationDetails.Length, GetSectionSize( requestDetails ) );
                        }
                    }
                   break;
                case FO_PartDetailLevel.Shield_VeryHigh:
                case FO_PartDetailLevel.Shield_High:
                case FO_PartDetailLevel.Shield_Med:
                case FO_PartDetailLevel.Shield_Low:
                case FO_PartDetailLevel.Shield_VeryLow:

                    data = GetPartData( requestDetails );
                    if (data != null && data.Retrieve( requestDetails, out visualData ))
                    {
                        mesh = visualData.GetMesh( requestDetails );
                        if (mesh != null)
                        {
                            success = true;
                            requestingPart.AssignShieldMesh(mesh);
                        }
                    }
                    break;
                case FO_PartDetailLevel.Selection:

                    data = GetPartData( requestDetails );
                    if (data != null && data.Retrieve( requestDetails, out visualData ))
                    {
                        mesh = visualData.GetMesh( requestDetails );
                        if (mesh != null)
                        {
                            success = true;
                            requestingPart.AssignSelectionMesh( mesh );
                        }
                    }
                    break;
                case FO_PartDetailLevel.IntersectObject:
                    var intersectObjectTemplate = GetIntersectObject( requestDetails );

                    if (intersectObjectTemplate != null)
                    {
                        success = true;
                        // Each part gets its own clone; the stored template stays in the library
                        // for later requests.
                        requestingPart.AssignIntersectObject( intersectObjectTemplate.Clone() );
                    }
                    break;
                case FO_PartDetailLevel.CollisionShapes:
                    var collisionShapes = GetCollisionShapes(requestDetails);
                    // An entry made for another detail level holds an empty list until the shapes
                    // are built, which counts as not built, as in IsRequestComplete.
                    if (collisionShapes != null && collisionShapes.Count > 0)
                    {
                        success = true;
                        // The stored list object itself is passed, so parts with the same seed,
                        // type and level receive the same list.
                        requestingPart.AssignCollisionShapes(collisionShapes);
                    }
                    break;
            }
        }

        return success;
    }

    /// <summary>
    /// Set by OnDestroy; the builder loop checks it before taking each request.
    /// </summary>
    bool _cancelled;

    // BUILDER THREAD
    Thread _builderThread;
    private List<PartRequest> _requestQueue;
    private List<PartRequest> _completedRequests;
    /// <summary>
    /// The request the builder thread is working on; CompleteCurrentRequest moves it to
    /// _completedRequests and sets this to null.
    /// </summary>
    private PartRequest _currentRequest;

    private void BuilderThreadUpdate()
    {
        bool requestsLeft;
        lock (_requestQueue)
        {
            // Queue state is read under the lock because the main thread can insert while this
            // thread removes.
            requestsLeft = _requestQueue.Count > 0;
        }

        while (requestsLeft)
        {
            if (_cancelled)
                break;

            lock (_requestQueue)
            {
                // Takes the front entry, which holds the lowest priority value.
                _currentRequest = _requestQueue[0];
                _requestQueue.RemoveAt( 0 );
            }

            // A request whose product was already stored by an earlier duplicate is completed
            // without rebuilding; CompleteCurrentRequest then nulls _currentRequest, so the block
            // below is skipped.
            if (IsRequestComplete( _currentRequest ))
            {
                CompleteCurrentRequest();
            }

            if (_currentRequest != null)
            {
                ProcessRequest( _currentRequest );
                CompleteCurrentRequest();
            }

            lock (_requestQueue)
            {
                requestsLeft = _requestQueue.Count > 0;
            }
        }
    }

    private void ProcessRequest( PartRequest currentRequest )
    {
        // Generation details are created once per seed, type and level and reused for every later
        // detail level of that part.
        var details = GetPartGenerationDetails( currentRequest.Details );
        if (currentRequest.Details.DetailLevel == FO_PartDetailLevel.IntersectObject)
        {
            var intersectObject = details.GenerateIntersectObject();

            StoreData( currentRequest.Details, ( partData ) => partData.IntersectObject = intersectObject );
        }
        else if (currentRequest.Details.DetailLevel == FO_PartDetailLevel.CollisionShapes)
        {
            var collisionShapes = details.GenerateCollisionShapes();
            StoreData( currentRequest.Details, ( partData ) => partData.CollisionShapes = collisionShapes );
        }
        else
        {
            // Shield and Selection leave conDetails null; only visual levels produce connection
            // details.
            CX_MeshInfo meshInfo = new CX_MeshInfo();
            List<FO_Details_Connection> conDetails = null;
            switch (currentRequest.Details.DetailLevel)
            {
                case FO_PartDetailLevel.Visual_VeryHigh:
                case FO_PartDetailLevel.Visual_High:
                case FO_PartDetailLevel.Visual_Med:
                case FO_PartDetailLevel.Visual_Low:
                case FO_PartDetailLevel.Visual_VeryLow:
                    meshInfo = details.GenerateVisualMeshInfo( GetSectionSize( currentRequest.Details ), out conDetails );
                    break;
                case FO_PartDetailLevel.Shield_VeryHigh:
                case FO_PartDetailLevel.Shield_High:
                case FO_PartDetailLevel.Shield_Med:
                case FO_PartDetailLevel.Shield_Low:
                case FO_PartDetailLevel.Shield_VeryLow:
                    meshInfo = details.GenerateShieldMeshInfo( GetSectionSize( currentRequest.Details ) );
                    break;
                case FO_PartDetailLevel.Selection:
                    meshInfo = details.GenerateSelectionMeshInfo();
                    break;
            }

            StoreData( currentRequest.Details, ( partData ) => partData.Store( currentRequest.Details, meshInfo, conDetails ) );
        }
    }

    bool IsRequestComplete( PartRequest currentRequest )
    {
        // Uses the same non-empty check as AttemptMeshAssignment.
        if (currentRequest.Details.DetailLevel == FO_PartDetailLevel.CollisionShapes)
        {
            var collisionShapes = GetCollisionShapes( currentRequest.Details );
            return collisionShapes != null && collisionShapes.Count > 0;
        }
        if (currentRequest.Details.DetailLevel == FO_PartDetailLevel.IntersectObject)
        {
            return GetIntersectObject( currentRequest.Details ) != null;
        }
        else
        {
            var data = GetPartData( currentRequest.Details );
            // Mesh levels count as built once a MeshData exists for the exact detail level,
            // whatever configuration is later asked for.
            return data != null && data.MeshData.ContainsKey( currentRequest.Details.DetailLevel );
        }
    }

    private void CompleteCurrentRequest()
    {
        // Update iterates this list under the same lock, so adding must lock too.
        lock(_completedRequests)
            _completedRequests.Add( _currentRequest );
        _currentRequest = null;
    }


    private FO_Details_PartGeneration GetPartGenerationDetails( FO_PartDetails details )
    {
        FO_Details_PartGeneration generationDetails = null;
        var data = GetPartData( details );

        if (data != null)
        {
            // An existing PartData without generation details logs an error and returns null
            // rather than generating new details.
            if (data.GenerationDetails == null)
                Debug.LogError( "Generation Details Dont Exist." );
            return data.GenerationDetails;
        }
        else
        {
            switch (details.Type)
            {
                case FO_PartBuildType.SurfaceOfRevolution_Standard:
                // Any build type other than SurfaceOfRevolution_HardEdge_8 falls to the standard
                // surface of revolution.
                default:
                    generationDetails = new FO_Details_SurfaceOfRevolution( details.Seed, details.PartLevel );
                    break;
                case FO_PartBuildType.SurfaceOfRevolution_HardEdge_8:
                    generationDetails = new FO_Details_SurfaceOfRevolution_HardEdge( details.Seed, details.PartLevel, 8 );
                    break;
            }

            // Stored so that later requests for other detail levels of the same part reuse these
            // details.
            StoreData( details, ( partData ) => partData.GenerationDetails = generationDetails );
        }
        return generationDetails;
    }

    float GetSectionSize( FO_PartDetails details )
    {
        // Valid only for visual and shield levels; other levels have no entry and throw.
        return _sectionSize[details.DetailLevel];
    }

    // In Editor
    private FO_Details_PartGeneration EDITOR_GetPartGenerationDetails( FO_PartDetails details )
    {
        // Unlike GetPartGenerationDetails, this neither reads nor writes the cache, so each editor
        // request builds fresh details.
        FO_Details_PartGeneration generationDetails = null;
        switch (details.Type)
        {
            case FO_PartBuildType.SurfaceOfRevolution_Standard:
            default:
                generationDetails = new FO_Details_SurfaceOfRevolution( details.Seed, details.PartLevel );
                break;
            case FO_PartBuildType.SurfaceOfRevolution_HardEdge_8:
                generationDetails = new FO_Details_SurfaceOfRevolution_HardEdge( details.Seed, details.PartLevel, 8 );
                break;
        }
        return generationDetails;
    }

    private void EDITOR_ProcessRequest( PartRequest currentRequest )
    {
        // Builds and assigns in one step on the caller's thread; meshes are generated here
        // directly, with no submesh visibility setup applied.
        var details = EDITOR_GetPartGenerationDetails( currentRequest.Details );
        if (currentRequest.Details.DetailLevel == FO_PartDetailLevel.IntersectObject)
        {
            currentRequest.RequestingPart.AssignIntersectObject( details.GenerateIntersectObject() );
        }
        else if (currentRequest.Details.DetailLevel == FO_PartDetailLevel.CollisionShapes)
        {
            currentRequest.RequestingPart.AssignCollisionShapes( details.GenerateCollisionShapes() );
        }
        else
        {
            CX_MeshInfo meshInfo = new CX_MeshInfo();
            List<FO_Details_Connection> conDetails = null;
            switch (currentRequest.Details.DetailLevel)
            {
                case FO_PartDetailLevel.Visual_VeryHigh:
                case FO_PartDetailLevel.Visual_High:
                case FO_PartDetailLevel.Visual_Med:
                case FO_PartDetailLevel.Visual_Low:
                case FO_PartDetailLevel.Visual_VeryLow:
                    meshInfo = details.GenerateVisualMeshInfo( GetSectionSize( currentRequest.Details ), out conDetails );
                    currentRequest.RequestingPart.AssignVisualMesh( CX_MeshInfo.GenerateMesh( meshInfo ), details.UV_Shapes, conDetails, details.Length, GetSectionSize( currentRequest.Details ) );
                    break;
                case FO_PartDetailLevel.Shield_VeryHigh:
                case FO_PartDetailLevel.Shield_High:
                case FO_PartDetailLevel.Shield_Med:
                case FO_PartDetailLevel.Shield_Low:
                case FO_PartDetailLevel.Shield_VeryLow:
                    meshInfo = details.GenerateShieldMeshInfo( GetSectionSize( currentRequest.Details ) );
                    currentRequest.RequestingPart.AssignShieldMesh( CX_MeshInfo.GenerateMesh( meshInfo ) );
                    break;
                case FO_PartDetailLevel.Selection:
                    meshInfo = details.GenerateSelectionMeshInfo();
                    currentRequest.RequestingPart.AssignSelectionMesh( CX_MeshInfo.GenerateMesh( meshInfo ) );
                    break;
            }
        }
    }
    #endregion
}
