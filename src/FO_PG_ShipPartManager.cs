/*
 * Holds a ship's generated parts and the connection pairs that join them, and rebuilds them in a
 * fixed order. Parts are rebuilt first. Connection pairs are rebuilt only once every part is
 * initialized, and then all active parts and pairs are recentered on their average local position.
 * In edit mode RebuildAll does this in one call; in play mode it sets a stage and Update advances
 * it each frame until Finished. Pairs refer to their ends by ship part ID and connection index,
 * which IsConnected compares and Copy uses to rebuild pairs on copied parts. FO_ShipPart_Details
 * carries the seed, level and build type a part is generated from.
 */
using CrossoverExtensions;
using System.Collections.Generic;
using UnityEngine;

public class FO_ShipPart_Details
{
    public int Seed;
    public int Level;
    public FO_PartBuildType PartType;

    public FO_ShipPart_Details(int seed, int level, FO_PartBuildType partType)
    {
        Seed = seed;
        Level = level;
        PartType = partType;
    }
}

public class FO_PG_ShipPartManager : MonoBehaviour
{
    [SerializeField] private Transform _partsParent;
    [SerializeField] private Transform _connectionsParent;
    [SerializeField] private List<FO_PG_ShipPart> _parts = new List<FO_PG_ShipPart>();
    [SerializeField] private List<FO_PG_ConnectionPair> _connectionPairs = new List<FO_PG_ConnectionPair>();

    private enum BuildOrder {Started, Parts, ConnectionPairs, Finished }
    /// <summary>
    /// A fresh manager starts at Parts, not Finished. Update therefore waits for the existing parts
    /// to initialize, then rebuilds the pairs and recenters without calling RebuildParts.
    /// </summary>
    private BuildOrder _buildStage = BuildOrder.Parts;

    #region Properties
    /// <summary>
    /// Filled from the hierarchy only while the list is empty. After that, the list alone decides
    /// which parts are used.
    /// </summary>
    public List<FO_PG_ShipPart> Parts { get { if (_parts.Count == 0) { _parts.AddRange(_partsParent.GetComponentsInChildren<FO_PG_ShipPart>()); } return _parts; } }
    /// <summary>
    /// Searches every child of this manager, not only _connectionsParent, and only while the list
    /// is empty.
    /// </summary>
    public List<FO_PG_ConnectionPair> ConnectionPairs { get { if (_connectionPairs.Count == 0) { _connectionPairs.AddRange(GetComponentsInChildren<FO_PG_ConnectionPair>()); } return _connectionPairs; } }
    public bool IsBuilding { get { return _buildStage != BuildOrder.Finished; } }
    #endregion

    #region Unity Functions

    private void Update()
    {
        if (IsBuilding)
        {
            UpdateBuild();
        }
    }

    #endregion

    #region Position Management

    /// <summary>Moves all parts & connection pieces so that they are centered around the orign. Works with disabled parts.</summary>
    /// <returns>The number used to force position to the origin.</returns>
    public Vector3 UpdateLocalPositions()
    {
        // Only active and enabled parts are averaged and moved. For example, parts at (0,0,0) and
        // (4,0,2) average to (2,0,1) and end at (-2,0,-1) and (2,0,1). Active pairs shift by the
        // same amount.
        List<Vector3> activePositions = new List<Vector3>();
        foreach (FO_PG_ShipPart part in Parts)
        {
            if (part.isActiveAndEnabled)
            {
                activePositions.Add(part.transform.localPosition);
            }
        }

        Vector3 average = activePositions.Average();
        foreach (FO_PG_ShipPart part in Parts)
        {
            if (part.isActiveAndEnabled)
            {
                part.transform.localPosition -= average;
            }
        }

        foreach (FO_PG_ConnectionPair connectionPair in ConnectionPairs)
        {
            if (connectionPair.isActiveAndEnabled)
            {
                connectionPair.transform.localPosition -= average;
            }
        }

        return average;
    }

    #endregion

    #region Reset
    public void DestroyAll()
    {
        // Detaching all children first takes them out of the hierarchy. Only objects still held in
        // the two lists are then destroyed.
        _connectionsParent.DetachChildren();
        _partsParent.DetachChildren();

        foreach(FO_PG_ConnectionPair connection in _connectionPairs)
        {
            if (connection != null)
            {
                connection.transform.Destroy();
            }
        }

        foreach (FO_PG_ShipPart shipPart in _parts)
        {
            if (shipPart != null)
            {
                shipPart.transform.Destroy();
            }
        }

        _parts.Clear();
        _connectionPairs.Clear();
    }

    #endregion

    /// <summary>Clears all and rebuilds both parts and connections in case of change in seed.</summary>
    public virtual void RebuildAll(int seed = -1)
    {
        //If we're in play mode it must be staged to ensure that parts resolve first.
        if (Application.isPlaying)
        {
            // Update sees the Started stage on a later frame, and UpdateBuild then calls
            // RebuildParts.
            _buildStage = BuildOrder.Started;
        }
        else //Otherwise we can do a straight rebuild.
        {
            // In edit mode each part completes its rebuild inside Rebuild, so the pairs can be
            // rebuilt straight afterwards.
            RebuildParts();
            RebuildConnections();
            UpdateLocalPositions();
            _buildStage = BuildOrder.Finished;
        }
    }

    public void RebuildParts()
    {
        foreach (FO_PG_ShipPart shipPart in Parts)
        {
            shipPart.Rebuild();
        }
    }

    public void RebuildConnections()
    {
        foreach (FO_PG_ConnectionPair connection in ConnectionPairs)
        {
            connection.Rebuild();
        }
    }

    /// <summary>
    /// True only when every part and every connection pair reports initialized; it is also true
    /// when there are none.
    /// </summary>
    public bool ArePartsInitialized()
    {
        foreach(FO_PG_ShipPart part in Parts)
        {
            if (!part.IsInitialized)
            {
                return false;
            }
        }
        foreach(FO_PG_ConnectionPair pair in ConnectionPairs)
        {
            if (!pair.IsInitialized)
            {
                return false;
            }
        }
        return true;
    }

    private void UpdateBuild()
    {
        if (!IsBuilding)
            return;

        // The stages fall through within one call. A frame that starts parts also checks them, and
        // can move on to pairs in that same frame if every part finished synchronously.
        if (_buildStage == BuildOrder.Started)
        {
            RebuildParts();
            _buildStage = BuildOrder.Parts;
        }
        if (_buildStage == BuildOrder.Parts)
        {
            bool allFinished = true;
            foreach (FO_PG_ShipPart shipPart in Parts)
            {
                if (!shipPart.IsInitialized)
                {
                    allFinished = false;
                    break;
                }
            }

            // Connection pairs are rebuilt only after all parts have finished, because pairs refer
            // to connections the part rebuilds create.
            if (allFinished)
            {
                RebuildConnections();
                _buildStage = BuildOrder.ConnectionPairs;
            }
        }

        if (_buildStage == BuildOrder.ConnectionPairs)
        {
            bool allFinished = true;
            foreach (FO_PG_ConnectionPair connection in ConnectionPairs)
            {
                if (!connection.IsInitialized)
                {
                    allFinished = false;
                    break;
                }
            }

            if (allFinished)
            {
                // Recentering waits until every pair is initialized, so parts and pairs shift
                // together.
                UpdateLocalPositions();
                _buildStage = BuildOrder.Finished;
            }
        }
    }

    public void AddConnectionPair(FO_PG_ConnectionPair connection, bool updateMesh)
    {
        // The world midpoint is taken from the two connections before reparenting. For example,
        // connections at (0,0,0) and (2,0,4) place the pair at (1,0,2).
        Vector3 middlePoint = (connection.Details.ConnectionA.transform.position + connection.Details.ConnectionB.transform.position) * 0.5f;
        connection.transform.SetParent(_connectionsParent);
        _connectionPairs.Add(connection);
        
        connection.transform.position = middlePoint;
    }

    internal void RemoveConnection(FO_PG_ConnectionPair connection)
    {
        // Only unparents the pair and drops it from the list; the object is not destroyed.
        connection.transform.SetParent(null);
        _connectionPairs.Remove(connection);
    }

    public void AddPart(FO_PG_ShipPart part, Vector3 localPosition)
    {
        part.transform.SetParent(_partsParent);
        _parts.Add(part);
        // Set after parenting, so the position is relative to _partsParent.
        part.transform.localPosition = localPosition;
    }

    public void AddPart(FO_PG_ShipPart part)
    {
        part.transform.SetParent(_partsParent);
        _parts.Add(part);
    }

    internal void RemovePart(FO_PG_ShipPart part)
    {
        part.transform.SetParent(null);
        _parts.Remove(part);
    }

    internal FO_PG_ShipPart FindShipPart(long shipPartID)
    {
        // Searches _parts directly, without the hierarchy refill. Reading ID assigns an ID to any
        // part that lacks one.
        foreach (FO_PG_ShipPart part in _parts)
        {
            if (part.ID == shipPartID)
            {
                return part;
            }
        }
        return null;
    }

    internal FO_Selection FindSelectionData(Ray ray, float distance = 1000)
    {
        // Starts from a new FO_Selection, so hits are compared only among this manager's parts and
        // pairs.
        FO_Selection selectionData = new FO_Selection();
        FindSelectionData(selectionData, ray, distance);
        return selectionData;
    }

    internal void FindSelectionData(FO_Selection selectionData, Ray ray, float distance = 1000)
    {
        foreach (FO_PG_ShipPart part in _parts)
        {
            // Parts still rebuilding are skipped, but every connection pair is tested. A later hit
            // replaces an earlier one only where the tested object's own method allows it.
            if (part.IsInitialized)
            {
                part.FindSelectionData(selectionData, ray, distance);
            }
        }
        foreach (FO_PG_ConnectionPair connection in _connectionPairs)
        {
            connection.FindSelectionData(selectionData, ray, distance);
        }
    }

    internal List<FO_BuilderSelectable> FindAllIntersectable()
    {
        List<FO_BuilderSelectable> data = new List<FO_BuilderSelectable>();
        foreach (FO_PG_ShipPart part in _parts)
        {
            data.Add(part);
        }
        foreach (FO_PG_ConnectionPair connection in _connectionPairs)
        {
            data.Add(connection);
        }
        return data;
    }

    internal List<Collider> GetPhysicsColliders()
    {
        List<Collider> colliders = new List<Collider>();
        foreach (FO_PG_ShipPart part in _parts)
        {
            // Each part logs an error if its collision shapes are missing, but its result is still
            // added.
            colliders.AddRange(part.GetPhysicsColliders());
        }
        foreach (FO_PG_ConnectionPair connection in _connectionPairs)
        {
            colliders.AddRange(connection.GetPhysicsColliders());
        }
        return colliders;
    }

    public List<FO_EngineCore> FindEngineCores()
    {
        List<FO_EngineCore> thrusters = new List<FO_EngineCore>();
        foreach (FO_PG_ShipPart shipPart in Parts)
        {
            // Goes through each part's ComponentManagers getter, which may refill the managers
            // from that part's hierarchy.
            foreach (FO_ComponentManager manager in shipPart.ComponentManagers)
            {
                thrusters.AddRange(manager.Thrusters);
            }
        }
        return thrusters;
    }

    #region Paired Parts
    public FO_PG_ShipPart FindPair(FO_PG_ShipPart part)
    {
        return part.PairedPart;
    }
    #endregion

    #region Connection Math
    internal bool IsConnected(FO_PG_ShipPart part, int connectionIndex)
    {
        // A pair counts if either end matches both this part's ID and the connection index.
        foreach (FO_PG_ConnectionPair paired in _connectionPairs)
        {
            if (paired.Details.ConRefA.ShipPartID == part.ID &&
                paired.Details.ConRefA.ConnectionSiblingIndex == connectionIndex)
            {
                return true;
            }
            if (paired.Details.ConRefB.ShipPartID == part.ID &&
                paired.Details.ConRefB.ConnectionSiblingIndex == connectionIndex)
            {
                return true;
            }
        }
        return false;
    }

    public bool Contains(FO_PG_ConnectionPair connection)
    {
        return _connectionPairs.Contains(connection);
    }

    public FO_PG_ConnectionPair FindPair(FO_PG_ConnectionPair connection)
    {
        return FindPair(connection, _connectionPairs);
        
    }

    public List<FO_PG_ConnectionPair> FindConnectedPairs(List<FO_PG_ShipPart> parts)
    {
        return FindConnectedPairs(parts, _connectionPairs);
    }


    public static FO_PG_ConnectionPair FindPair(FO_PG_ConnectionPair connection, List<FO_PG_ConnectionPair> connectionPairs)
    {
        // Both end parts need a paired part. Each end is mapped to its counterpart connection, and
        // then a pair joining those two counterparts is searched in either order.
        FO_PG_ShipPart partA = connection.Details.ConnectionA.Owner;
        FO_PG_ShipPart partB = connection.Details.ConnectionB.Owner;

        if (partA.PairedPart == null || partB.PairedPart == null)
            return null;

        FO_PG_Connection connectionA = partA.FindPairedConnection(connection.Details.ConnectionA);
        FO_PG_Connection connectionB = partB.FindPairedConnection(connection.Details.ConnectionB);

        foreach (FO_PG_ConnectionPair pair in connectionPairs)
        {
            if ((pair.Details.ConnectionA == connectionA && pair.Details.ConnectionB == connectionB) ||
                (pair.Details.ConnectionA == connectionB && pair.Details.ConnectionB == connectionA))
            {
                return pair;
            }
        }
        return null; //Found no pair.
    }

    public static List<FO_PG_ConnectionPair> FindConnectedPairs(List<FO_PG_ShipPart> parts, List<FO_PG_ConnectionPair> pairs)
    {
        List<FO_PG_ConnectionPair> results = new List<FO_PG_ConnectionPair>();
        foreach (FO_PG_ConnectionPair pair in pairs)
        {
            // A pair is included if either of its ends belongs to a listed part.
            if (parts.Contains(pair.Details.ConnectionA.Owner) || parts.Contains(pair.Details.ConnectionB.Owner))
            {
                results.Add(pair);
            }
        }
        return results;
    }

    #endregion
    #region Saving
    #endregion

    internal static void Copy(FO_PG_ShipPartManager source, FO_PG_ShipPartManager partManager)
    {
        FO_PG_ShipPart newPart;
        // Parts are copied and added in source order. Index i in source.Parts and in
        // partManager.Parts then refers to a part and its copy, which the pair loop below relies
        // on.
        foreach(FO_PG_ShipPart part in source.Parts)
        {
            newPart = FO_PG_ShipPart.Copy(part);
            partManager.AddPart(newPart);
            // Copies into the new managers right after Rebuild. The library already holds the
            // source's seed, level and type, so in play mode too the rebuild completes at once.
            for (int i = 0; i < part.ComponentManagers.Count; i ++)
            {
                newPart.ComponentManagers[i].CopyComponents(part.ComponentManagers[i]);
            }
            
            // Position and rotation are copied after the rebuild and component copy.
            newPart.transform.localPosition = part.transform.localPosition;
            newPart.transform.localRotation = part.transform.localRotation;
        }

        int partIndex_OwnerA;
        int partIndex_OwnerB;
        FO_PG_ShipPart ownerA;
        FO_PG_ShipPart ownerB;
        FO_PG_ShipPart newPartA;
        FO_PG_ShipPart newPartB;
        int connIndexA;
        int connIndexB;
        FO_PG_Connection connectionA;
        FO_PG_Connection connectionB;
        FO_PG_ConnectionPair copiedPair;
        foreach (FO_PG_ConnectionPair connection in source.ConnectionPairs)
        {
            // The owner's index in the source list finds the matching copied part.
            partIndex_OwnerA = source.Parts.IndexOf(connection.Details.ConnectionA.Owner);
            partIndex_OwnerB = source.Parts.IndexOf(connection.Details.ConnectionB.Owner);

            ownerA = source.Parts[partIndex_OwnerA];
            ownerB = source.Parts[partIndex_OwnerB];

            newPartA = partManager.Parts[partIndex_OwnerA];
            newPartB = partManager.Parts[partIndex_OwnerB];

            // The references hold the sibling indices, which survive a rebuild of the source parts.
            connIndexA = connection.Details.ConRefA.ConnectionSiblingIndex;
            connIndexB = connection.Details.ConRefB.ConnectionSiblingIndex;

            // Connections returns a copy of the new part's list, and the stored sibling index
            // selects from it.
            connectionA = newPartA.Connections[connIndexA];
            connectionB = newPartB.Connections[connIndexB];

            copiedPair = FO_PG_ConnectionPair.Instantiate(new FO_PG_ConnectionPair_Details(connectionA, connectionB, connection.Details.Distance));
            // The copy records the source pair's ID as its ConstructionID.
            copiedPair.ConstructionID = connection.ID;
            partManager.AddConnectionPair(copiedPair, false);
            // AddConnectionPair has already placed the pair at the midpoint. The source's local
            // position and rotation then overwrite that placement before the rebuild.
            copiedPair.transform.localPosition = connection.transform.localPosition;
            copiedPair.transform.localRotation = connection.transform.localRotation;
            copiedPair.Rebuild();
        }
    }
}
