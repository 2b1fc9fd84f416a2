/*
 * Keeps a static registry of objects that answer ray queries themselves, and returns the nearest
 * hit among them.
 */
using UnityEngine;
using System.Collections.Generic;

public static class FO_ComplexRaycastManager
{
    private static List<IFO_ComplexRaycastTarget> _targets = new List<IFO_ComplexRaycastTarget>();
    /// <summary>
    /// Duplicates are ignored, so each target is queried once per ray.
    /// </summary>
    public static void Register(IFO_ComplexRaycastTarget target)
    {
        if(!_targets.Contains(target))
        {
            _targets.Add(target);
        }
    }

    public static void Unregister(IFO_ComplexRaycastTarget target)
    {
        _targets.Remove(target);
    }

    public static FO_ComplexRaycastCollisionInfo CheckRay(FO_ComplexRaycastInfo rayInfo)
    {
        FO_ComplexRaycastCollisionInfo hitInfo = null;
        FO_ComplexRaycastCollisionInfo temp = null;
        foreach(IFO_ComplexRaycastTarget target in _targets)
        {
            temp = target.CheckRay(rayInfo);
            // A null result only replaces a null best, so the loop yields the closest non-null
            // hit, or null if nothing was hit.
            if(hitInfo == null || (temp != null && temp.HitInfo.distance < hitInfo.HitInfo.distance))
            {
                hitInfo = temp;
            }
        }
        return hitInfo;
    }
}

public class FO_ComplexRaycastInfo
{
    public Ray Ray = new Ray();
    public float MaxDistance;
}

public class FO_ComplexRaycastCollisionInfo
{
    public RaycastHit HitInfo;
    public IFO_ComplexRaycastTarget Target;
}

public class FO_ComplexRaycastCollisionResolution
{
    public float Damage;
}
