using System.Collections.Generic;
using UnityEngine;

namespace CrossoverExtensions
{
    /// <summary>
    /// Extension forms of CX_Utility's transform helpers.
    /// </summary>
    public static class TransformExtensions
    {
        /// <summary>
        /// Zero local position, identity local rotation and unit local scale.
        /// </summary>
        public static void ResetLocal(this Transform transform)
        {
            CX_Utility.ResetLocal(transform);
        }

        /// <summary>
        /// Destroys the transform's GameObject through CX_Utility.Destroy (queued while the
        /// destruction handler runs).
        /// </summary>
        public static void Destroy(this Transform transform)
        {
            CX_Utility.Destroy(transform);
        }
    }

    public static class Vector3ListExtensions
    {
        /// <summary>
        /// Mean of the points; zero for an empty list.
        /// </summary>
        public static Vector3 Average(this List<Vector3> points)
        {
            if (points == null || points.Count == 0)
            {
                return Vector3.zero;
            }

            Vector3 sum = Vector3.zero;
            foreach (Vector3 p in points)
            {
                sum += p;
            }
            return sum / points.Count;
        }
    }
}
