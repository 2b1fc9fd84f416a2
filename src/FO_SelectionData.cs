/*
 * Records the distance and surface normal of a raycast hit; Distance starts at float.MaxValue.
 */
using UnityEngine;

public class FO_SelectionData
{
    public float Distance = float.MaxValue;
    public Vector3 SurfaceNormal = Vector3.zero;

    internal void Update( RaycastHit hitInfo )
    {
        Distance = hitInfo.distance;
        SurfaceNormal = hitInfo.normal;
    }
}
