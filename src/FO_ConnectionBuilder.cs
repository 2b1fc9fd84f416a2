/*
 * Builds the meshes and intersect objects for connection pairs, caching them per pair so that
 * repeated requests reuse earlier work. In play mode a request is first answered from the cache in
 * AttemptMeshAssignment; on a miss it is queued by priority, and a background thread takes
 * requests from the head of the queue, builds mesh info or intersect objects and stores them in
 * the shared library. Update starts that thread when needed and drains completed requests,
 * retrying assignment on the main thread, where Mesh objects are created from the stored mesh
 * info. Each cache entry remembers the owners' pose it was built for, and any change to that pose
 * discards it. In edit mode requests are built and assigned at once, without the thread or the
 * cache.
 */
using UnityEngine;
using System.Collections.Generic;

using System.Threading;

/// <summary>
/// Build visual meshes for  Connections, assigning meshdata to parts that request connection data, or creating 
/// some at need.
/// </summary>
public class FO_ConnectionBuilder : MonoBehaviour
{

    /// <summary>
    /// Set by the first Awake in play mode and found by search in edit mode; read through Instance.
    /// </summary>
    private static FO_ConnectionBuilder _instance = null;

    /// <summary>
    /// The request the builder thread is working on; written and cleared only on that thread,
    /// through CompleteCurrentRequest.
    /// </summary>
    private ConnectionPairRequest _currentRequest;
    private Thread _builderThread;
    /// <summary>
    /// Checked by the builder loop before each request so OnDestroy can stop it between requests.
    /// </summary>
    private bool _cancelled = false;
    /// <summary>
    /// Cache entries keyed by the pair's ConstructionID, shared between the main thread and the
    /// builder thread; every read and write locks this dictionary.
    /// </summary>
    private Dictionary<long, ConnectionPairData> _meshLibrary = new Dictionary<long, ConnectionPairData>();
    /// <summary>
    /// ConstructionIDs of pairs with an IntersectObject request queued but not yet drained by
    /// Update; read by IsQueued.
    /// </summary>
    private HashSet<long> _queued = new HashSet<long>();
    /// <summary>
    /// Kept in ascending Priority order by QueueRequest; the builder thread always takes index 0.
    /// </summary>
    private List<ConnectionPairRequest> _requestQueue = new List<ConnectionPairRequest>();
    /// <summary>
    /// Filled by the builder thread and emptied by Update under a lock on the list itself.
    /// </summary>
    private List<ConnectionPairRequest> _completedRequests = new List<ConnectionPairRequest>();

    #region Helper Class

    /// <summary>
    /// One cache entry per pair: the pose it was built for plus the intersect object, collision
    /// shapes and mesh data for each detail level.
    /// </summary>
    private class ConnectionPairData
    {
        #region Constructor

        public ConnectionPairData()
        {

        }

        #endregion
        #region Public Methods

        /// <summary>
        /// Discards every detail level's data, including meshes already generated from it, and
        /// records the new pose so later results are checked against it.
        /// </summary>
        public void Reset(Vector3 newPosition, Quaternion newRotation)
        {
            StoredPosition = newPosition;
            StoredRotation = newRotation;

            IntersectObject = null;
            CollisionShapes = new List<FO_Shape>();
            MeshData = new Dictionary<FO_ConnectionPairDetailLevel, MeshData>();

        }

        /// <summary>
        /// True while the entry holds the pose the request was made at.
        /// </summary>
        public bool HoldsPoseOf(ConnectionPairRequest request)
        {
            // Compares against the pose derived in ConnectionPairRequest, so it changes whenever
            // either owner's local position or rotation changes.
            return StoredPosition == request.CurrentPosition && StoredRotation == request.CurrentRotation;
        }



        #endregion
        #region Public vars

        public Dictionary<FO_ConnectionPairDetailLevel, MeshData> MeshData = new Dictionary<FO_ConnectionPairDetailLevel, MeshData>();
        public CX_IntersectObject IntersectObject;
        public Vector3 StoredPosition = Vector3.zero;
        public Quaternion StoredRotation = Quaternion.identity;
        public List<FO_Shape> CollisionShapes = new List<FO_Shape>();

        #endregion

        /// <summary>
        /// Creates the detail level's MeshData on first store and otherwise overwrites its mesh
        /// info and connection details in place.
        /// </summary>
        internal void Store(FO_ConnectionRequestDetails details, CX_MeshInfo meshInfo, List<FO_Details_Connection> connectionDetails)
        {
            MeshData meshData = null;
            if (!MeshData.TryGetValue(details.DetailLevel, out meshData))
            {
                meshData = new MeshData();
                MeshData.Add(details.DetailLevel, meshData);

            }

            meshData.MeshInfo = meshInfo;
            meshData.ConnectionDetails = connectionDetails;

        }

        /// <summary>
        /// Returns false with meshData null when nothing has been stored for the request's detail
        /// level.
        /// </summary>
        internal bool Retrieve(FO_ConnectionRequestDetails details, out MeshData meshData)
        {
            meshData = null;

            if(!MeshData.TryGetValue(details.DetailLevel, out meshData))
            {
                return false;
            }

            return true;
        }
    }

    /// <summary>
    /// Mesh info for one detail level, with the meshes generated from it cached per part
    /// configuration.
    /// </summary>
    private class MeshData
    {

        public CX_MeshInfo MeshInfo;
        public Dictionary<FO_PartConfiguration, Mesh> Meshes = new Dictionary<FO_PartConfiguration, Mesh>();
        public List<FO_Details_Connection> ConnectionDetails = new List<FO_Details_Connection>();


        /// <summary>
        /// Generates a mesh only on the first request for a configuration; later requests for it
        /// return the cached mesh.
        /// </summary>
        public Mesh GetMesh(FO_ConnectionRequestDetails details)
        {
            Mesh mesh;
            if(!Meshes.TryGetValue(details.Configuration, out mesh))
            {
                mesh = GenerateMesh(details);
                Meshes.Add(details.Configuration, mesh);
            }

            return mesh;
        }

        /// <summary>
        /// For the visual level the shared mesh info is first given the configuration's submesh
        /// visibility, one flag per submesh index; for example flags [true, false] make submesh 0
        /// visible and submesh 1 hidden. Because the flags are written into the shared MeshInfo,
        /// each configuration sets them again before generating.
        /// </summary>
        private Mesh GenerateMesh(FO_ConnectionRequestDetails details)
        {
            if (FO_ConnectionBuilder.IsVisualMesh(details.DetailLevel))
            {
                bool[] submeshes = FO_GameData.GetSubmeshsSetup(FO_PG_PartType.Connection, details.Configuration);
                for (int i = 0; i < submeshes.Length; i++)
                {
                    MeshInfo.SetVisible(submeshes[i], i);
                }
            }

            return CX_MeshInfo.GenerateMesh(MeshInfo);
        }
    }

    /// <summary>
    /// A snapshot of one request: what to build, at what priority, for which pair and at which
    /// owners' pose.
    /// </summary>
    private class ConnectionPairRequest
    {
        public int Priority;
        public FO_ConnectionRequestDetails RequestDetails;

        public FO_PG_ConnectionPair RequestingPair;
        public FO_PG_ConnectionPair_Details Details;
        public FO_Generation_ConnectionPair.LocalizedConnectionDetails LocalizedDetails;

        public Vector3 CurrentPosition = Vector3.zero;
        public Quaternion CurrentRotation = Quaternion.identity;

        /// <summary>
        /// The pose and localized details are captured at construction, so a request reflects the
        /// owners' transforms at the moment it was made, not when it is processed.
        /// </summary>
        public ConnectionPairRequest(FO_PG_ConnectionPair_Details details,
            FO_ConnectionRequestDetails requestDetails,
            int priority,
            FO_PG_ConnectionPair requestingPair)
        {
            Details = details;
            Priority = priority;
            RequestDetails = requestDetails;
            RequestingPair = requestingPair;
            CurrentPosition = CalculateCurrentPosition(Details);
            CurrentRotation = CalculateCurrentRotation(Details);
            LocalizedDetails = new FO_Generation_ConnectionPair.LocalizedConnectionDetails(details.ConnectionA, details.ConnectionB);

        }

        private Vector3 CalculateCurrentPosition(FO_PG_ConnectionPair_Details details)
        {
            // Combines both owners' local positions into one value used as the pose key; for
            // example A at (1,0,0) and B at (0,2,0) give (2,2,0).
            return details.ConnectionA.Owner.transform.localPosition*2 + details.ConnectionB.Owner.transform.localPosition;
        }

        private Quaternion CalculateCurrentRotation(FO_PG_ConnectionPair_Details details)
        {
            // Combines both owners' local rotations by quaternion product, which depends on their
            // order.
            return details.ConnectionA.Owner.transform.localRotation * details.ConnectionB.Owner.transform.localRotation;
        }

    }
    #endregion

    #region Public Static Functions

    /// <summary>
    /// In play mode this returns only what Awake set; the search happens only in edit mode while no
    /// instance is known.
    /// </summary>
    public static FO_ConnectionBuilder Instance
    {
        get
        {
            if (Application.isEditor && !Application.isPlaying && _instance == null)
            {
                _instance = FindObjectOfType<FO_ConnectionBuilder>();
            }

            return _instance;
        }
    }

    public static bool IsInitialized
    {
        get { return _instance != null; }
    }

    public static bool IsVisualMesh(FO_ConnectionPairDetailLevel detailLevel)
    {
        return (detailLevel == FO_ConnectionPairDetailLevel.Visual);
    }


    #region Helper Functions

    /// <summary>
    /// Returns null when no entry exists for the pair; the lock guards against the builder thread
    /// adding entries at the same time.
    /// </summary>
    private ConnectionPairData GetConnectionPairData(ConnectionPairRequest request)
    {

        lock (_meshLibrary)
        {
            ConnectionPairData conPair;
            if (_meshLibrary.TryGetValue(request.RequestingPair.ConstructionID, out conPair))
            {
                return conPair;
            }
        }
        return null;
    }

    private CX_IntersectObject GetIntersectObject(ConnectionPairRequest request)
    {

        lock (_meshLibrary)
        {
            ConnectionPairData conPair;
            if (_meshLibrary.TryGetValue(request.RequestingPair.ConstructionID, out conPair))
            {
                return conPair.IntersectObject;
            }
        }
        return null;
    }

    private List<FO_Shape> GetCollisionShapes(ConnectionPairRequest request)
    {

        lock (_meshLibrary)
        {
            ConnectionPairData conPair;
            if (_meshLibrary.TryGetValue(request.RequestingPair.ConstructionID, out conPair))
            {
                return conPair.CollisionShapes;
            }
        }
        return null;

    }

    /// <summary>
    /// Creates the entry when the pair has none and runs storeFunction on it while still holding
    /// the lock, so the check-and-write in the callbacks cannot interleave with the other thread.
    /// </summary>
    private void StoreData(ConnectionPairRequest request, System.Action<ConnectionPairData> storeFunction)
    {

        lock (_meshLibrary)
        {
            ConnectionPairData conPair;
            if (!_meshLibrary.TryGetValue(request.RequestingPair.ConstructionID, out conPair))
            {
                conPair = new ConnectionPairData();
                _meshLibrary.Add(request.RequestingPair.ConstructionID, conPair);
            }
            storeFunction(conPair);
        }

    }

    #endregion


    #endregion

    #region Lifecycle

    /// <summary>
    /// A second builder destroys its whole GameObject, leaving the first as the instance.
    /// </summary>
    private void Awake()
    {
        if (IsInitialized)
        {
            Destroy(gameObject);
        }
        else
        {
            _instance = this;
        }
    }

    private void Update()
    {

        #region Thread Update

        if (_builderThread != null)
        {

            // Clears the handle of a thread whose loop ended after emptying the queue, so a new
            // one can start below.
            if (!_builderThread.IsAlive)
            {
                _builderThread = null;
            }

        }

        if (_requestQueue.Count > 0)
        {
            // Only one builder thread runs at a time; new requests added while it runs are picked
            // up by its loop.
            if (_builderThread == null || !_builderThread.IsAlive)
            {

                _builderThread = new Thread(BuilderThreadUpdate);
                _builderThread.Start();

            }
        }

        #endregion

        if (_completedRequests.Count >0)
        {
            // Copies the completed requests and clears the shared list under the lock, then
            // handles them outside it so the builder thread is not held up while meshes are
            // assigned.
            List<ConnectionPairRequest> completedRequests = new List<ConnectionPairRequest>();
            lock (_completedRequests)
            {
                completedRequests.AddRange(_completedRequests);
                _completedRequests.Clear();
            }

            foreach (ConnectionPairRequest request in completedRequests)
            {
                // A request made at a pose the entry no longer holds was overtaken by a newer
                // request for the pair, which is still queued and assigns when it completes. It is
                // dropped, so that it does not reset the entry back to its old pose.
                ConnectionPairData data = GetConnectionPairData(request);
                if (data.HoldsPoseOf(request))
                {
                    AttemptMeshAssignment(request);
                }

                // The pair is no longer reported as queued once its IntersectObject request has
                // been drained, whether or not it was assigned.
                if (request.RequestDetails.DetailLevel == FO_ConnectionPairDetailLevel.IntersectObject)
                {
                    _queued.Remove(request.RequestingPair.ConstructionID);
                }
            }
        }

    }

    private void OnDestroy()
    {
        if (_builderThread != null)
        {
            // Lets the builder loop stop between requests; Join then waits for it to finish.
            _cancelled = true;
        }

        if (_builderThread != null)
        {
            // Blocks until the builder loop returns, which happens after the request it is
            // processing.
            _builderThread.Join();
        }
    }

    #endregion

    /// <summary>
    /// Only IntersectObject requests are tracked, so this is false for a pair with only mesh
    /// requests pending.
    /// </summary>
    public static bool IsQueued(FO_PG_ConnectionPair conPair)
    {
        return Instance._queued.Contains(conPair.ConstructionID);
    }

    public static void Request(FO_PG_ConnectionPair requestingPair,
        FO_ConnectionRequestDetails requestDetails,
        int priority = 0 )
    {
        Instance.SendRequest(requestingPair, requestDetails, priority);
    }

    /// <summary>
    /// In play mode a cache hit assigns immediately and nothing is queued; in edit mode the request
    /// is built synchronously on this call.
    /// </summary>
    public void SendRequest(FO_PG_ConnectionPair requestingPair, 
        FO_ConnectionRequestDetails requestDetails,
        int priority = 0 )
    {
        ConnectionPairRequest request = new ConnectionPairRequest(requestingPair.Details, 
            requestDetails, 
            priority,
            requestingPair);

        if (Application.isPlaying)
        {

            bool success = AttemptMeshAssignment(request);
            if (!success)
            {
                QueueRequest(request);
            }

        }
        else
        {
            EDITOR_ProcessRequest(request);
        }

    }

    /// <summary>
    /// Inserts after every request of lower or equal priority, so lower numbers run first and equal
    /// priorities run in arrival order; for example inserting priority 1 into [0, 0, 2] gives [0,
    /// 0, 1, 2].
    /// </summary>
    private void QueueRequest(ConnectionPairRequest request)
    {


        lock (_requestQueue)
        {
            int insertIndex = 0;
            for (int i = 0; i < _requestQueue.Count; i++)
            {
                if (request.Priority < _requestQueue[i].Priority)
                {
                    break;
                }
                else
                {
                    insertIndex = i + 1;
                }
            }

            _requestQueue.Insert(insertIndex, request);
        }

        if (request.RequestDetails.DetailLevel == FO_ConnectionPairDetailLevel.IntersectObject)
        {
            _queued.Add(request.RequestingPair.ConstructionID);
        }
    }

    /// <summary>
    /// Returns true only when something was assigned to the pair. A pair with no entry gets one
    /// holding the request's pose, and a pose change resets the entry; both return false so the
    /// caller queues the request for building. Called from SendRequest and Update, both on the main
    /// thread, so meshes are generated here rather than on the builder thread.
    /// </summary>
    private bool AttemptMeshAssignment(ConnectionPairRequest request)
    {


        ConnectionPairData data = GetConnectionPairData(request);
        if (data == null)
        {
            StoreData(request, conpair => {
                conpair.StoredPosition = request.CurrentPosition;
                conpair.StoredRotation = request.CurrentRotation;
            } );

            return false;
        }
        else
        {
            // Any change to the owners' pose throws away the cached data for every detail level,
            // under the lock, as the builder thread may be storing into the entry.
            if (!data.HoldsPoseOf(request))
            {
                StoreData(request, conpair => conpair.Reset(request.CurrentPosition, request.CurrentRotation));
                return false;
            }
        }

        Mesh meshAsset;
        MeshData meshData;
        bool foundSomething = false;

        // Held while reading the entry and generating meshes, as the builder thread may be storing
        // into the same MeshData.
        lock (_meshLibrary)
        {
            switch (request.RequestDetails.DetailLevel)
            {

                case FO_ConnectionPairDetailLevel.Visual:

                    if (data != null)
                    {
                        if(data.Retrieve(request.RequestDetails, out meshData))
                        {
                            meshAsset = meshData.GetMesh(request.RequestDetails);
                            
                            if(meshAsset != null)
                            {
                                foundSomething = true;
                                request.RequestingPair.AssignVisualMesh(meshAsset);
                            }
                        }
                    }

                    break;
                case FO_ConnectionPairDetailLevel.Shield:
                    if (data != null)
                    {
                        if (data.Retrieve(request.RequestDetails, out meshData))
                        {
                            meshAsset = meshData.GetMesh(request.RequestDetails);

                            if (meshAsset != null)
                            {
                                foundSomething = true;
                                request.RequestingPair.AssignShieldMesh(meshAsset);
                            }
                        }
                    }
                    break;
                case FO_ConnectionPairDetailLevel.Selection:
                    if (data != null)
                    {
                        if (data.Retrieve(request.RequestDetails, out meshData))
                        {
                            meshAsset = meshData.GetMesh(request.RequestDetails);

                            if (meshAsset != null)
                            {
                                foundSomething = true;
                                request.RequestingPair.AssignSelectionMesh(meshAsset);
                            }
                        }
                    }
                    break;
                case FO_ConnectionPairDetailLevel.IntersectObject:
                    if (data.IntersectObject != null)
                    {
                        foundSomething = true;
                        // Hands out the result of Clone rather than the cached object itself.
                        request.RequestingPair.AssignIntersectObject(data.IntersectObject.Clone());
                    }
                    break;
            }
        }
        return foundSomething;
    }



    #region Threaded Update

    /// <summary>
    /// Runs until the queue is empty or cancellation is set; Update starts a new run when more
    /// requests arrive.
    /// </summary>
    private void BuilderThreadUpdate()
    {

        bool needsUpdate = false;

        lock (_requestQueue)
        {
            needsUpdate = (_requestQueue.Count > 0);
        }

        while (needsUpdate)
        {

            if (_cancelled)
            {
                break;
            }

            lock (_requestQueue)
            {
                // Takes the lowest priority value first, as the queue is kept sorted.
                _currentRequest = _requestQueue[0];
                _requestQueue.RemoveAt(0);
            }

            // make sure another thread hasn't completed this request before we get a chance
            if(IsRequestComplete(_currentRequest))
            {
                // A request already satisfied by the cache, for instance by an earlier request for
                // the same pair and level, is handed to Update without rebuilding; this also
                // clears _currentRequest so the next step is skipped.
                CompleteCurrentRequest();
            }

            // could have changted in previous step
            if(_currentRequest != null)
            {

                ProcessRequest(_currentRequest);
                CompleteCurrentRequest();

            }

            lock (_requestQueue)
            {
                needsUpdate = (_requestQueue.Count > 0);
            }
     
        }
    }

    /// <summary>
    /// Generation runs outside the lock; only the store takes it, with the pose checked again
    /// because the main thread may have reset the entry meanwhile.
    /// </summary>
    private void ProcessRequest(ConnectionPairRequest currentRequest)
    {

        if (currentRequest.RequestDetails.DetailLevel == FO_ConnectionPairDetailLevel.IntersectObject)
        {
            // Built for the requesting pair from its details and localized connection details.
            CX_IntersectObject obj = FO_Generation_ConnectionPair.GenerateIntersectObject(currentRequest.Details, currentRequest.LocalizedDetails);
            // Results built for a pose the entry no longer holds are not stored, as they would be
            // handed out for the new pose.
            StoreData(currentRequest, conPair => {
                if (conPair.HoldsPoseOf(currentRequest))
                    conPair.IntersectObject = obj;
            });
        }
        else
        {

            CX_MeshInfo meshInfo = new CX_MeshInfo();
            List<FO_Details_Connection> connectionDetails = null;

            switch (currentRequest.RequestDetails.DetailLevel)
            {
                case FO_ConnectionPairDetailLevel.Visual:
                    meshInfo = FO_Generation_ConnectionPair.GenerateVisualMeshInfo(currentRequest.Details, currentRequest.LocalizedDetails);
                    break;
                case FO_ConnectionPairDetailLevel.Shield:
                    meshInfo = FO_Generation_ConnectionPair.GenerateShieldMeshInfo(currentRequest.Details, currentRequest.LocalizedDetails);
                    break;
                case FO_ConnectionPairDetailLevel.Selection:
                    meshInfo = FO_Generation_ConnectionPair.GenerateSelectionMeshInfo(currentRequest.Details, currentRequest.LocalizedDetails);
                    break;

            }

            // The lambda parameter conPair is the cache entry for this pair.
            StoreData(currentRequest, (conPair) =>
            {
                if (conPair.HoldsPoseOf(currentRequest))
                    conPair.Store(currentRequest.RequestDetails, meshInfo, connectionDetails);
            });

        }
    }

    /// <summary>
    /// Checks the cache for the request's detail level: a non-empty shape list, a stored intersect
    /// object, or stored mesh data for the level.
    /// </summary>
    private bool IsRequestComplete(ConnectionPairRequest currentRequest)
    {
        if (currentRequest.RequestDetails.DetailLevel == FO_ConnectionPairDetailLevel.CollisionShapes)
        {
            List<FO_Shape> collisionShapes = GetCollisionShapes(currentRequest);
            return (collisionShapes != null && collisionShapes.Count > 0);
        }
        else if(currentRequest.RequestDetails.DetailLevel == FO_ConnectionPairDetailLevel.IntersectObject)
        {
            return GetIntersectObject(currentRequest) != null;
        }
        else
        {
            ConnectionPairData data = GetConnectionPairData(currentRequest);
            return data != null && data.MeshData.ContainsKey(currentRequest.RequestDetails.DetailLevel);
        }
    }

    /// <summary>
    /// Queues the request for Update on the main thread and clears the thread's current request.
    /// </summary>
    private void CompleteCurrentRequest()
    {
        lock(_completedRequests)
        {
            _completedRequests.Add(_currentRequest);
        }

        _currentRequest = null;
    }

    #endregion

    // since mesh works can't use game engine function cals, can't run thread in editor
    private void EDITOR_ProcessRequest(ConnectionPairRequest currentRequest)
    {
 
        // Builds and assigns directly, with no cache entry, so repeated edit-mode requests rebuild
        // every time.
        if (currentRequest.RequestDetails.DetailLevel == FO_ConnectionPairDetailLevel.IntersectObject)
        {
            currentRequest.RequestingPair.AssignIntersectObject(FO_Generation_ConnectionPair.GenerateIntersectObject(
                currentRequest.Details, currentRequest.LocalizedDetails));
        }
        else
        {
            // Meshes are generated per request from fresh mesh info; submesh visibility for the
            // configuration is not applied on this path.
            CX_MeshInfo meshInfo = new CX_MeshInfo();
            switch (currentRequest.RequestDetails.DetailLevel)
            {
                case FO_ConnectionPairDetailLevel.Visual:
                    meshInfo = FO_Generation_ConnectionPair.GenerateVisualMeshInfo(currentRequest.Details, currentRequest.LocalizedDetails);
                    currentRequest.RequestingPair.AssignVisualMesh(CX_MeshInfo.GenerateMesh(meshInfo));
                    break;
                case FO_ConnectionPairDetailLevel.Shield:
                    meshInfo = FO_Generation_ConnectionPair.GenerateShieldMeshInfo(currentRequest.Details, currentRequest.LocalizedDetails);
                    currentRequest.RequestingPair.AssignShieldMesh(CX_MeshInfo.GenerateMesh(meshInfo));
                    break;
                case FO_ConnectionPairDetailLevel.Selection:
                    meshInfo = FO_Generation_ConnectionPair.GenerateSelectionMeshInfo(currentRequest.Details, currentRequest.LocalizedDetails);
                    currentRequest.RequestingPair.AssignSelectionMesh(CX_MeshInfo.GenerateMesh(meshInfo));
                    break;
            }
        }

    }
    


}
