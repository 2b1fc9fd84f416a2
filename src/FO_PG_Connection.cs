/*
 * Builds and queries the connection boxes where ship parts can join. FO_Details_Connection turns
 * an inner and an outer point loop in a part's local space into a center, a normal and a unit grid
 * of candidate connection points. FO_PG_Connection looks up its owning part and details on first
 * use. Initialize orients and scales its transform from those loops, then stores both loops in its
 * own local space so GetBorderPoints can return them in world space later. Instantiate clones the
 * prefab from FO_GameData and runs Initialize.
 */
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// A connection is a place where two ships can be connected to one another.
/// </summary>
public class FO_PG_Connection : FO_MeshComponent
{
    private FO_PG_ShipPart _owner;
    private FO_Details_Connection _details;
    private Collider _selectionCollider;

    /// <summary>
    /// Found once by searching up the hierarchy for an FO_PG_ShipPart, unless Initialize has
    /// already set it.
    /// </summary>
    public FO_PG_ShipPart Owner
    {
        get
        {
            if (_owner == null)
            {
                _owner = GetComponentInParent<FO_PG_ShipPart>();
            }
            return _owner;
        }
    }

    public Vector3 Normal
    {
        get { return Details.Normal; }
    }

    /// <summary>
    /// Rotates the local Normal by the owning part's transform, so it follows the part's rotation
    /// and not this connection's own orientation.
    /// </summary>
    public Vector3 WorldNormal
    {
        get { return Owner.transform.TransformDirection(Normal); }
    }

    private List<Vector3> _outerBorder = new List<Vector3>();
    /// <summary>
    /// Both border getters run Initialize with the current owner, parent and details while the
    /// inner list is still empty, so the first read fills the two lists together. Once filled, they
    /// hold points in this transform's local space.
    /// </summary>
    private List<Vector3> OuterBorder
    {
        get
        {
            if (_innerBorder.Count == 0)
            {
                Initialize(Owner, transform.parent, Details);
            }
            return _outerBorder;
        }

        set { _outerBorder = value; }
    }

    private List<Vector3> _innerBorder = new List<Vector3>();
    private List<Vector3> InnerBorder
    {
        get
        {
            if (_innerBorder.Count == 0)
            {
                Initialize(Owner, transform.parent, Details);
            }
            return _innerBorder;
        }

        set { _innerBorder = value; }
    }

    /// <summary>
    /// Fetched once from the owning part; Initialize sets it directly and bypasses this lookup.
    /// </summary>
    public FO_Details_Connection Details
    {
        get
        {
            if (_details == null)
            {
                _details = Owner.GetConnectionDetails(this);
            }
            return _details;
        }
    }

    public Collider SelectionCollider
    {
        get
        {
            if (_selectionCollider == null)
            {
                _selectionCollider = GetComponent<Collider>();
            }
            return _selectionCollider;
        }
    }

    public bool IsConnected
    {
        get { return Owner.IsConnected(this); }
    }

    /// <summary>
    /// Generates a list of world space points forming a square around the given node.
    /// </summary>
    /// <returns>List of points</returns>
    private List<Vector3> GetBorderWorldSpace(FO_PG_ConnectionNode node)
    {
        // Two axes are built from the world normal: the vector CX_Math.FindTangent returns for it,
        // and the cross product of the normal with that vector.
        var normal = WorldNormal;
        var width = CX_Math.FindTangent(normal);
        var height = Vector3.Cross(normal, width);

        List<Vector3> points = new List<Vector3>();

        // The node position is offset by 0.45 times width+height and width-height and by their
        // negatives, in that order, so the four points go around the node.
        points.Add(node.transform.position + (width + height) * 0.45f);
        points.Add(node.transform.position + (width - height) * 0.45f);
        points.Add(node.transform.position - (width + height) * 0.45f);
        points.Add(node.transform.position - (width - height) * 0.45f);

        return points;
    }

    public virtual List<Vector3> GetBorderPoints()
    {
        List<Vector3> points = new List<Vector3>();

        // OuterBorder holds local points, so TransformPoint applies this transform's position,
        // rotation and the scale Initialize set, giving world positions.
        foreach (var p in OuterBorder)
        {
            points.Add(transform.TransformPoint(p));
        }

        return points;
    }

    public virtual List<Vector3> GetBorderPointsRelativeTo(Vector3 relativePoint)
    {
        List<Vector3> points = new List<Vector3>();

        foreach (var p in OuterBorder)
        {
            // Gives the same world points, shifted so that relativePoint becomes the origin.
            points.Add(transform.TransformPoint(p) - relativePoint);
        }

        return points;
    }

    /// <summary>
    /// Generates a list of valid normals that do not point back into this part.
    /// </summary>
    /// <returns>List of normals</returns>
    public List<Vector3> GetPossibleWorldConnectionDirections()
    {
        List<Vector3> normals = new List<Vector3>();

        // cannot be parallel to normal or the ship
        Quaternion cross = Quaternion.FromToRotation(Owner.transform.forward, WorldNormal);

        // The rotation that carries the owner's forward axis onto the world normal is applied to
        // this transform's right and up axes and their negatives, giving four directions.
        normals.Add(cross * transform.right);
        normals.Add(cross * -transform.right);
        normals.Add(cross * transform.up);
        normals.Add(cross * -transform.up);

        return normals;
    }

    /// <summary>
    /// Initializes a connection
    /// </summary>
    /// <param name="owner">The part that owns this connectionbox</param>
    /// <param name="parent">The parent transform they should share</param>
    /// <param name="details">The details describing the connection</param>
    public void Initialize(FO_PG_ShipPart owner, Transform parent, FO_Details_Connection details)
    {
        _owner = owner;
        _details = details;

        // The lists are copied so that the conversions below rewrite these copies and never the
        // details' own loops.
        OuterBorder = new List<Vector3>(Details.OuterConnectionLoop);
        InnerBorder = new List<Vector3>(Details.InnerConnectionLoop);

        //point box z at the normal
        transform.position = Vector3.zero;
        // Combines the owner's rotation with a look rotation whose forward runs along the first
        // inner edge (point 0 to point 1) and whose up follows the local normal. This needs at
        // least two inner points.
        var newOrientation = owner.transform.rotation * Quaternion.LookRotation(Details.InnerConnectionLoop[1] - Details.InnerConnectionLoop[0], Normal);

        var forward = newOrientation * Vector3.forward;
        var right = newOrientation * Vector3.right;

        // calculate scale of connection loop
        Vector2 min = Vector2.one * float.MaxValue;
        Vector2 max = Vector2.one * float.MinValue;

        var pos = Owner.transform.TransformPoint(Details.LocalPosition);

        // Each outer point is moved into world space, and its offset from the world center is
        // projected onto the new right and forward axes. The min and max of those projections give
        // the loop's extent.
        for (int i = 0; i < OuterBorder.Count; i++)
        {
            OuterBorder[i] = Owner.transform.TransformPoint(OuterBorder[i]);
            var diff = pos - OuterBorder[i];

            var currentPos = new Vector2(Vector3.Dot(right, diff), Vector3.Dot(forward, diff));

            min = Vector2.Min(min, currentPos);
            max = Vector2.Max(max, currentPos);
        }

        var currentScale = max - min;
        // Example: an outer loop 4 units long along right and 2 along forward gives a local scale
        // of (4, 1, 2); y stays 1.
        transform.localScale = new Vector3(currentScale.x, 1, currentScale.y);

        for (int i = 0; i < InnerBorder.Count; i++)
        {
            InnerBorder[i] = Owner.transform.TransformPoint(InnerBorder[i]);
        }

        // Parent, local position and rotation are set before the loops are converted back, because
        // InverseTransformPoint uses the final position, rotation and scale.
        transform.SetParent(parent);
        transform.localPosition = Details.LocalPosition;
        transform.rotation = newOrientation;

        // Because scale is included, the stored points are relative to the box size. With the
        // scale (4, 1, 2) above and the center at the same world point, an outer point 2 units
        // right and 1 forward of it gets local x 0.5 and z 0.5.
        for (int i = 0; i < OuterBorder.Count; i++)
        {
            OuterBorder[i] = transform.InverseTransformPoint(OuterBorder[i]);
        }

        for (int i = 0; i < InnerBorder.Count; i++)
        {
            InnerBorder[i] = transform.InverseTransformPoint(InnerBorder[i]);
        }
    }

    public void Draw()
    {
        // Draws each segment between consecutive outer points for 30 seconds with depth testing
        // off. Green treats the stored local values as world positions; red shows them after
        // conversion through this transform. No segment joins the last point back to the first.
        for (int i = 0; i < OuterBorder.Count - 1; i++)
        {
            Debug.DrawLine(OuterBorder[i], OuterBorder[i + 1], Color.green, 30f, false);
            Debug.DrawLine(transform.TransformPoint(OuterBorder[i]), transform.TransformPoint(OuterBorder[i + 1]), Color.red, 30f, false);
        }
    }

    public static FO_PG_Connection Instantiate(FO_PG_ShipPart owner, Transform parent, FO_Details_Connection details)
    {
        // Initialize runs right after cloning, so the border lists are filled before any caller
        // reads them.
        FO_PG_Connection connection = Instantiate(FO_GameData.Instance.Prefab_Connection);
        connection.Initialize(owner, parent, details);

        return connection;
    }
}

/// <summary>
/// A class that is used to store details about a connection
/// </summary>
public class FO_Details_Connection
{
    /// <summary>
    /// Local position - center = position
    /// </summary>
    public Vector3 LocalPosition = Vector3.zero;

    /// <summary>
    /// Local Normal - normalized
    /// </summary>
    public Vector3 Normal = Vector3.zero;

    /// <summary>
    /// Local points where connections can occur
    /// </summary>
    public List<Vector3> LocalConnectionPoints = new List<Vector3>();

    /// <summary>
    /// Local outside pieces
    /// </summary>
    public List<Vector3> OuterConnectionLoop = new List<Vector3>();

    /// <summary>
    /// Local innner bits
    /// </summary>
    public List<Vector3> InnerConnectionLoop = new List<Vector3>();

    /// <summary>
    /// The loops are kept by reference, not copied. At least four inner points are needed, because
    /// GenerateConnectionPoints_Rectangle reads indices 0 to 3.
    /// </summary>
    public FO_Details_Connection(List<Vector3> innerConnectionLoop, List<Vector3> outerConnectionLoop)
    {
        InnerConnectionLoop = innerConnectionLoop;
        OuterConnectionLoop = outerConnectionLoop;
        LocalPosition = CX_Utility.MinMaxCenter(InnerConnectionLoop);
        LocalConnectionPoints = GenerateConnectionPoints_Rectangle(this);

        // The cross product of the unit edges from point 1 to point 2 and from point 1 to point 0.
        // It has unit length only when those edges are perpendicular, and the loop's winding
        // decides which way it points.
        Normal = Vector3.Cross((InnerConnectionLoop[2] - InnerConnectionLoop[1]).normalized, (InnerConnectionLoop[0] - InnerConnectionLoop[1]).normalized);
    }

    public static List<Vector3> GenerateConnectionPoints_Rectangle(FO_Details_Connection connectionDetails)
    {
        List<Vector3> connectionPoints = new List<Vector3>();

        //calculate the x and z length of the rectangle description.
        Vector3 origin = connectionDetails.LocalPosition;
        Vector3 leftMidPoint = (connectionDetails.InnerConnectionLoop[0] + connectionDetails.InnerConnectionLoop[1]) * 0.5f;
        Vector3 topMidPoint = (connectionDetails.InnerConnectionLoop[1] + connectionDetails.InnerConnectionLoop[2]) * 0.5f;

        Vector3 leftSide = (origin - leftMidPoint).normalized;
        Vector3 topSide = (origin - topMidPoint).normalized;

        var minTrimLength = 0.75f;

        // Opposite edges are compared and the shorter one is kept: edges 1-2 and 3-0 give the x
        // extent, and edges 0-1 and 2-3 give the z extent.
        var halfX = Mathf.Min((connectionDetails.InnerConnectionLoop[1] - connectionDetails.InnerConnectionLoop[2]).magnitude,
                              (connectionDetails.InnerConnectionLoop[3] - connectionDetails.InnerConnectionLoop[0]).magnitude);

        var halfZ = Mathf.Min((connectionDetails.InnerConnectionLoop[0] - connectionDetails.InnerConnectionLoop[1]).magnitude,
                              (connectionDetails.InnerConnectionLoop[2] - connectionDetails.InnerConnectionLoop[3]).magnitude);

        halfX -= minTrimLength;
        halfZ -= minTrimLength;

        // Each length is trimmed by 0.75, and one point is placed per whole unit left plus one.
        // Example: edges of 4 and 2 become 3.25 and 1.25, giving 4 by 2 points. An edge shorter
        // than 0.75 gives a count of 0 and no points at all.
        int iterationX = Mathf.FloorToInt(halfX + 1);
        int iterationZ = Mathf.FloorToInt(halfZ + 1);

        Vector3 pointCenter = Vector3.zero;
        // Starting at minus half the count keeps the grid centered on the zero vector. Example: a
        // count of 3 starts at -1 and gives -1, 0, 1. A count of 4 starts at -2, is shifted to
        // -1.5 below, and gives -1.5, -0.5, 0.5, 1.5.
        pointCenter -= (Vector3.right * Mathf.Floor(iterationX * 0.5f));
        pointCenter -= (Vector3.forward * Mathf.Floor(iterationZ * 0.5f));

        // an even count is shifted by half a step to stay centered
        if (iterationX % 2 == 0)
        {
            pointCenter.x += 0.5f;
        }

        if (iterationZ % 2 == 0)
        {
            pointCenter.z += 0.5f;
        }

        // Points are one unit apart along x and z, x-major, iterationX times iterationZ in total.
        for (int x = 0; x < iterationX; x++)
        {
            for (int z = 0; z < iterationZ; z++)
            {
                connectionPoints.Add(pointCenter + (Vector3.right * x) + (Vector3.forward * z));
            }
        }

        return connectionPoints;
    }
}
