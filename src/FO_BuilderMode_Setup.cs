/*
 * Helpers for placing ship components and joining ship parts in builder mode. FindPlacementData
 * raycasts the ship's part manager and, when a free component manager faces the camera, snaps to
 * the nearest free grid area, returning the result in FO_ComponentPlacementData.
 * FindMovementPlane, FindProjectedLocation and FindCurrentAngle turn screen positions into points
 * and angles on an axis-aligned plane for dragging and rotating. FindClosestConnectionPair picks
 * the nearest legal pair of connections, using ShouldIgnoreConnection as the filter, and
 * CanConnect rejects a pair that faces the wrong way or overlaps other intersectables. Several
 * helpers read Camera.main, so a main camera must exist.
 */
using System.Collections.Generic;
using UnityEngine;

public class FO_ComponentPlacementData
{
    public FO_ComponentPlacementOption SelectedOption;
    public Vector3 SelectedLocation = Vector3.zero;
    public Vector3 SelectedNormal = Vector3.zero;
    public Vector3 SelectedUp = Vector3.zero;

    public FO_ComponentPlacementData()
    { }

    /// <summary>
    /// Places the location on the camera ray at the stored hit distance, which puts it on the hit
    /// surface. SelectedUp and SelectedOption are left unchanged.
    /// </summary>
    public void Update(FO_SelectionData selectionData, Ray cameraRay)
    {
        SelectedLocation = cameraRay.GetPoint(selectionData.Distance);
        SelectedNormal = selectionData.SurfaceNormal;
    }
}

public static class FO_ShipBuilderTools
{
    /// <summary>
    /// Returns null when no ship part is hit. Otherwise the part hit is used first. If a component
    /// manager with a free connection is also hit, its hit replaces the part's. Snapping to a grid
    /// area happens only when that connection faces the camera. If no free area fits,
    /// SelectedOption stays null while SelectedNormal is still set to the connection normal.
    /// </summary>
    public static FO_ComponentPlacementData FindPlacementData(FO_ShipComponent component, FO_Ship ship, Ray cameraRay, float distance)
    {
        FO_ComponentPlacementData placementData = null;
        FO_Selection selection = ship.PartManager.FindSelectionData(cameraRay, distance);

        if (selection.ShipPart != null)
        {
            placementData = new FO_ComponentPlacementData();
            placementData.Update(selection.ShipPart_SD, cameraRay);

            FO_ComponentManager componentManager = selection.ShipComponentManager;
            if (componentManager != null && !componentManager.Connection.IsConnected)
            {
                placementData.Update(selection.ShipComponentManager_SD, cameraRay);
                // A negative dot means the normal points back toward the camera. For example,
                // normal (0,0,-1) and ray direction (0,0,1) give -1, so the face is used. A face
                // seen from behind gives a positive value and is skipped.
                if (Vector3.Dot(componentManager.Connection.WorldNormal, cameraRay.direction) < 0)
                {
                    List<FO_ComponentPlacementOption> freeAreas = componentManager.Grid.FindAvailableAreas(component);
                    placementData.SelectedOption = FindClosest(placementData.SelectedLocation, freeAreas, componentManager.transform);
                    placementData.SelectedNormal = componentManager.Connection.WorldNormal;
                    if (placementData.SelectedOption != null)
                    {
                        placementData.SelectedLocation = componentManager.transform.TransformPoint(placementData.SelectedOption.LocalLocation);
                        placementData.SelectedUp = FO_ComponentManager.FindUpVector(placementData.SelectedOption.Cells, componentManager.transform);
                        // FindPlacementOption does not set this field, so only options from this
                        // path carry their manager.
                        placementData.SelectedOption.ComponentManager = componentManager;
                    }
                }
            }
        }
        return placementData;
    }

    /// <summary>
    /// Same nearest-free-area search as FindPlacementData, but from a given world location with no
    /// raycast. Returns null when the grid has no area for the component.
    /// </summary>
    public static FO_ComponentPlacementOption FindPlacementOption(FO_ComponentManager componentManager, Vector3 location, FO_ShipComponent component)
    {
        List<FO_ComponentPlacementOption> freeAreas = componentManager.Grid.FindAvailableAreas(component);
        FO_ComponentPlacementOption selected = FindClosest(location, freeAreas, componentManager.transform);
        return selected;
    }

    /// <summary>
    /// Picks the world axis most aligned with the camera's view as the plane normal. For a forward
    /// of (0,-0.8,0.6), yDot 0.8 beats zDot 0.6 and xDot 0, giving a horizontal plane. Because the
    /// comparisons are strict, an equal x and z falls through to the forward-facing plane.
    /// </summary>
    public static Plane FindMovementPlane(Vector3 pointOnPlane)
    {
        Plane plane = new Plane();
        float xDot = Mathf.Abs(Vector3.Dot(Camera.main.transform.forward, Vector3.right));
        float yDot = Mathf.Abs(Vector3.Dot(Camera.main.transform.forward, Vector3.up));
        float zDot = Mathf.Abs(Vector3.Dot(Camera.main.transform.forward, Vector3.forward));

        if (yDot > zDot && yDot > xDot)
        {
            plane = new Plane(Vector3.up, pointOnPlane);
        }
        else if (xDot > zDot)
        {
            plane = new Plane(Vector3.right, pointOnPlane);
        }
        else
        {
            plane = new Plane(Vector3.forward, pointOnPlane);
        }
        return plane;
    }

    /// <summary>
    /// Casts the main camera's ray through the screen point and returns where it meets the plane,
    /// at the distance Plane.Raycast reports.
    /// </summary>
    public static Vector3 FindProjectedLocation(Vector3 screenLocation, Plane plane)
    {
        Ray ray = Camera.main.ScreenPointToRay(screenLocation);
        float distance;
        plane.Raycast(ray, out distance);
        return ray.GetPoint(distance);
    }
    /// <summary>
    /// Measures the cursor's angle around planeCenter with CX_Math.Angle360, about the plane
    /// normal. The reference axis is chosen to lie in the plane: right for a forward-normal plane,
    /// down for a right-normal plane, and forward otherwise. A cursor within 0.1 units of the
    /// center (squared length 0.01) gives a zero direction.
    /// </summary>
    public static float FindCurrentAngle(Vector3 screenLocation, Plane plane, Vector3 planeCenter)
    {
        Vector3 projectedLocation = FindProjectedLocation(screenLocation, plane);
        Vector3 directionToProjected = projectedLocation - planeCenter;
        directionToProjected = directionToProjected.sqrMagnitude > 0.01f ? directionToProjected.normalized : Vector3.zero;

        Vector3 start = Vector3.forward;
        if (Vector3.Dot(plane.normal, Vector3.forward) != 0)
        {
            start = Vector3.right;
        }
        else if (Vector3.Dot(plane.normal, Vector3.right) != 0)
        {
            start = Vector3.down;
        }
        float result = CX_Math.Angle360(start, directionToProjected, plane.normal);
        return result;
    }
    /// <summary>
    /// When includeNonVisible is false, only connections whose normal points against the camera
    /// forward (toward the camera) are kept. Duplicate connections in the list would throw on Add.
    /// </summary>
    public static Dictionary<FO_PG_Connection, Vector3> GetScreenSpaceConnectionPoints(List<FO_PG_Connection> worldSpaceConnections, bool includeNonVisible)
    {
        Dictionary<FO_PG_Connection, Vector3> output = new Dictionary<FO_PG_Connection, Vector3>();
        foreach (FO_PG_Connection con in worldSpaceConnections)
        {
            if (includeNonVisible || Vector3.Dot(con.WorldNormal, Camera.main.transform.forward) < 0)
            {
                // WorldToScreenPoint returns pixel x and y, with z as the depth in front of the
                // camera.
                output.Add(con, Camera.main.WorldToScreenPoint(con.transform.position));
            }
        }
        return output;
    }
    /// <summary>
    /// Builds every pairing of the selected part's connections with the connections of all other
    /// parts, drops those ShouldIgnoreConnection rejects, and returns the pair whose connection
    /// positions are closest. Returns null when nothing is left.
    /// </summary>
    public static FO_PG_ConnectionPair_Details FindClosestConnectionPair(FO_PG_ShipPart selected, List<FO_PG_ShipPart> allParts, List<FO_PG_ConnectionPair> connections)
    {
        List<FO_PG_Connection> otherCons = new List<FO_PG_Connection>();
        foreach (FO_PG_ShipPart part in allParts)
        {
            if (part != selected)
            {
                otherCons.AddRange(part.Connections);
            }
        }

        List<FO_PG_ConnectionPair_Details> details = new List<FO_PG_ConnectionPair_Details>();
        foreach (FO_PG_Connection thisCon in selected.Connections)
        {
            foreach (FO_PG_Connection otherCon in otherCons)
            {
                if (ShouldIgnoreConnection(thisCon, otherCon))
                {
                    continue;
                }
                details.Add(new FO_PG_ConnectionPair_Details(thisCon, otherCon, (thisCon.transform.position - otherCon.transform.position).magnitude));
            }
        }

        // Ascending distance puts the nearest pair at index 0. List.Sort is not stable, so the
        // choice among equal distances is unspecified.
        details.Sort(new System.Comparison<FO_PG_ConnectionPair_Details>((details1, details2) => { return details1.Distance.CompareTo(details2.Distance); }));
        if (details.Count > 0)
        {
            return details[0];
        }
        return null;
    }
    static bool ShouldIgnoreConnection(FO_PG_Connection con1, FO_PG_Connection con2)
    {
        // You shouldn't connect to yourself
        if (con1 == con2)
            return true;

        // You shouldn't connect to the same ship part
        if (con1.Owner == con2.Owner)
            return true;

        // You shouldn't connect to an occupied slot
        if (con1.IsConnected || con2.IsConnected)
            return true;

        // Rejects connections whose normals point the same way. Two normals of (0,0,1) give 1 and
        // are rejected, while opposing normals give -1 and pass. Perpendicular normals give 0 and
        // also pass.
        if (Vector3.Dot(con1.WorldNormal, con2.WorldNormal) > 0.01f)
            return true;

        // General connection rules for all ship parts
        bool p1IsCenter = Mathf.Abs(con1.Owner.transform.localPosition.x) < 0.01f;
        bool p2IsCenter = Mathf.Abs(con2.Owner.transform.localPosition.x) < 0.01f;
        // A part counts as center when its local x position is within 0.01 of zero.
        if (p1IsCenter && !p2IsCenter || p2IsCenter && !p1IsCenter) // One of them are center, but not the other one.
        {
            FO_PG_Connection nonCenter = p2IsCenter ? con1 : con2; // They are generally connection facing towards the center, and unable to pair with their own center pieces anyway.
            if (nonCenter.Owner.PairedPart != null)
            {
                FO_PG_Connection center = p2IsCenter ? con2 : con1;
                // Checks whether this connection sits within 0.01 of its center part's own local
                // x=0.
                if (Mathf.Abs(center.Owner.transform.InverseTransformPoint(center.transform.position).x) < 0.01f)
                {
                    // If non-center has a paired part that is a center, and the connection we are off of is a center,
                    // we should not connect to this center.
                    return true;
                }
            }
        }
        else if (p1IsCenter && p2IsCenter)
        {
            if (Mathf.Abs(con1.Owner.transform.InverseTransformPoint(con1.transform.position).x) > 0.01f)
                return true; // Opposite side has been used by another center section
            if (Mathf.Abs(con2.Owner.transform.InverseTransformPoint(con2.transform.position).x) > 0.01f)
                return true; // Opposite side has been used by another center section
        }
        else if (Mathf.Sign(con1.Owner.transform.localPosition.x) != Mathf.Sign(con2.Owner.transform.localPosition.x) && con1.Owner.PairedPart != null && con2.Owner.PairedPart != null)
        {
            // Verify that the pairing is legit
            if (con1.Owner.PairedPart != con2.Owner || con2.Owner.PairedPart != con1.Owner)
            {
                // Do not connect. Not the right pairing
                return true;
            }
            // Even when both parts are each other's PairedPart, only the exact connection that
            // FindPairedConnection returns on each side may join. Non-center parts on the same
            // side skip these checks and are allowed.
            if (con1.Owner.FindPairedConnection(con1) != con2)
            {
                return true;
            }
            if (con2.Owner.FindPairedConnection(con2) != con1)
            {
                return true;
            }
        }
        return false;
    }
    /// <summary>
    /// Compares squared world distances, which avoids square roots. Returns null for an empty list.
    /// The strict comparison keeps the first option on ties.
    /// </summary>
    static FO_ComponentPlacementOption FindClosest(Vector3 position, List<FO_ComponentPlacementOption> options, Transform parent)
    {
        FO_ComponentPlacementOption closest = null;
        float shortestSqrDistance = float.MaxValue;
        float sqrDistance = 0;
        Vector3 location;
        foreach (FO_ComponentPlacementOption option in options)
        {
            location = parent.TransformPoint(option.LocalLocation);
            sqrDistance = (location - position).sqrMagnitude;
            if (sqrDistance < shortestSqrDistance)
            {
                shortestSqrDistance = sqrDistance;
                closest = option;
            }
        }
        return closest;
    }
    /// <summary>
    /// Checks every intersectable except the pair itself and those without an IntersectObject. The
    /// two parts being joined are exempt from the overlap test but must face each other. With A at
    /// the origin with normal +z and B at (0,0,1) with normal -z, the direction B to A is (0,0,-1).
    /// This gives -1 against A's normal and +1 against B's normal, so the pair passes.
    /// </summary>
    public static bool CanConnect(FO_PG_ConnectionPair conPair, List<FO_BuilderIntersectable> parts)
    {
        Vector3 directionBetweenConnections;
        foreach (FO_BuilderIntersectable obj in parts)
        {
            if (obj == conPair)
            {
                continue; // Do not check for intersects with self
            }
            if (obj.IntersectObject == null)
            {
                continue;
            }
            if (conPair.Details.ConnectionA.Owner == obj || conPair.Details.ConnectionB.Owner == obj)
            {
                // This is the other object that we are now connected to
                directionBetweenConnections = (conPair.Details.ConnectionA.transform.position - conPair.Details.ConnectionB.transform.position).normalized;
                if (Vector3.Dot(directionBetweenConnections, conPair.Details.ConnectionA.WorldNormal) > 0.01f)
                {
                    return false;
                }
                if (Vector3.Dot(directionBetweenConnections, conPair.Details.ConnectionB.WorldNormal) < -0.01f)
                {
                    return false;
                }
                continue;
            }
            // Any other object overlapping the pair's intersect volume blocks the connection.
            if (CX_IntersectionExtensions.IntersectsGeneral(obj.IntersectObject, conPair.IntersectObject))
            {
                return false;
            }
        }
        return true;
    }
}
