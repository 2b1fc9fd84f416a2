using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// ConnectionNodes are used for generating ConnectionBoxes
/// </summary>
public class FO_PG_ConnectionNode : FO_MeshComponent
{
    public List<FO_PG_ConnectionNode> Neighbours = new List<FO_PG_ConnectionNode>();

    private bool _isAssigned;

    /// <summary>
    /// Gets and sets if a connectionNode is assigned
    /// </summary>
    public bool IsAssigned
    {
        get { return _isAssigned; }
        set { _isAssigned = value; }
    }

    /// <summary>
    /// Initializes a connectionNode given a localPosition relative to the part its on.
    /// </summary>
    /// <param name="parent">The ShipConnection this connection is on</param>
    /// <param name="localPosition">Local position on the ship connection</param>
    /// <param name="normal">The local normal of the ShipConnection</param>
    private void Initialize(Transform parent, Vector3 localPosition, Vector3 normal)
    {
        // The node takes its parent's rotation, so its position is in the connection box's frame;
        // the normal argument is not used.
        transform.SetParent(parent);
        transform.localPosition = localPosition;
        transform.localRotation = Quaternion.identity;
    }

    /// <summary>
    /// Creates a new instance of a connection node
    /// </summary>
    /// <param name="parent">The ShipConnection this connection is on</param>
    /// <param name="localPosition">Local position on the ship connection</param>
    /// <param name="normal">The local normal of the ShipConnection</param>
    public static FO_PG_ConnectionNode Instantiate(Transform parent, Vector3 localPosition, Vector3 normal)
    {
        FO_PG_ConnectionNode connectionNode = Instantiate(FO_GameData.Instance.Prefab_ConnectionNode);
        connectionNode.Initialize(parent, localPosition, normal);

        return connectionNode;
    }
}
