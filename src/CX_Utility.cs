using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// General helpers: spread-out destruction, transform resets, bounds of point lists, random
/// picks and debug lines.
/// </summary>
public static class CX_Utility
{
    #region Fields ------------------------------------------------------------
    /// <summary>
    /// Transforms waiting for FO_DestructionHandler, which destroys one a frame.
    /// </summary>
    public static List<Transform> QueuedForDestroy = new List<Transform>();

    private static bool _destructionHandlerActive;
    #endregion

    #region Properties --------------------------------------------------------
    /// <summary>
    /// Set by FO_DestructionHandler for its lifetime. While it is off, Destroy acts at once; when
    /// it goes off, whatever is still queued is destroyed at once so nothing stays behind.
    /// </summary>
    public static bool DestructionHandlerActive
    {
        get { return _destructionHandlerActive; }
        set
        {
            _destructionHandlerActive = value;
            if (!value)
            {
                List<Transform> queued = new List<Transform>(QueuedForDestroy);
                QueuedForDestroy.Clear();
                foreach (Transform t in queued)
                {
                    if (t != null)
                    {
                        Object.Destroy(t.gameObject);
                    }
                }
            }
        }
    }
    #endregion

    #region Destruction -------------------------------------------------------
    /// <summary>
    /// Takes the object out of play at once (deactivated) and queues it for the destruction
    /// handler while one is active; without a handler the GameObject is destroyed directly.
    /// </summary>
    public static void Destroy(Transform transform)
    {
        if (transform == null)
        {
            return;
        }

        if (_destructionHandlerActive && Application.isPlaying)
        {
            if (!QueuedForDestroy.Contains(transform))
            {
                transform.gameObject.SetActive(false);
                QueuedForDestroy.Add(transform);
            }
        }
        else if (Application.isPlaying)
        {
            Object.Destroy(transform.gameObject);
        }
        else
        {
            Object.DestroyImmediate(transform.gameObject);
        }
    }

    /// <summary>
    /// Detaches every child first, so the parent is empty at once, then destroys them.
    /// </summary>
    public static void DestroyChildren(Transform parent)
    {
        if (parent == null)
        {
            return;
        }

        List<Transform> children = new List<Transform>();
        for (int i = 0; i < parent.childCount; i++)
        {
            children.Add(parent.GetChild(i));
        }

        parent.DetachChildren();
        foreach (Transform child in children)
        {
            Destroy(child);
        }
    }

    /// <summary>
    /// Zero local position, identity local rotation and unit local scale.
    /// </summary>
    public static void ResetLocal(Transform transform)
    {
        transform.localPosition = Vector3.zero;
        transform.localRotation = Quaternion.identity;
        transform.localScale = Vector3.one;
    }
    #endregion

    #region Point lists -------------------------------------------------------
    /// <summary>
    /// Per-axis minimum and maximum of the points; both zero for an empty list.
    /// </summary>
    public static void MinMax(List<Vector3> points, out Vector3 min, out Vector3 max)
    {
        if (points == null || points.Count == 0)
        {
            min = Vector3.zero;
            max = Vector3.zero;
            return;
        }

        min = points[0];
        max = points[0];
        for (int i = 1; i < points.Count; i++)
        {
            Vector3 p = points[i];
            min = new Vector3(Mathf.Min(min.x, p.x), Mathf.Min(min.y, p.y), Mathf.Min(min.z, p.z));
            max = new Vector3(Mathf.Max(max.x, p.x), Mathf.Max(max.y, p.y), Mathf.Max(max.z, p.z));
        }
    }

    /// <summary>
    /// Centre of the points' axis-aligned bounding box.
    /// </summary>
    public static Vector3 MinMaxCenter(List<Vector3> points)
    {
        Vector3 min;
        Vector3 max;
        MinMax(points, out min, out max);
        return (min + max) * 0.5f;
    }

    /// <summary>
    /// Largest Dot(point, direction) over the points; float.MinValue for an empty list.
    /// </summary>
    public static float FindHighestDotProduct(List<Vector3> points, Vector3 direction)
    {
        float highest = float.MinValue;
        foreach (Vector3 p in points)
        {
            highest = Mathf.Max(highest, Vector3.Dot(p, direction));
        }
        return highest;
    }

    /// <summary>
    /// Indices of the closest pair of points, one from each list (the first such pair on ties);
    /// -1 when a list is empty.
    /// </summary>
    public static void FindClosestPoints(List<Vector3> pointsA, List<Vector3> pointsB, out int indexA, out int indexB)
    {
        indexA = -1;
        indexB = -1;
        float best = float.MaxValue;
        for (int i = 0; i < pointsA.Count; i++)
        {
            for (int j = 0; j < pointsB.Count; j++)
            {
                float distance = (pointsA[i] - pointsB[j]).sqrMagnitude;
                if (distance < best)
                {
                    best = distance;
                    indexA = i;
                    indexB = j;
                }
            }
        }
    }
    #endregion

    #region Ranges and random picks -------------------------------------------
    /// <summary>
    /// Lerp from range.x to range.y by alpha (clamped to 0-1).
    /// </summary>
    public static float EvaluateAlpha(Vector2 range, float alpha)
    {
        return Mathf.Lerp(range.x, range.y, alpha);
    }

    /// <summary>
    /// Uniform value between range.x and range.y from UnityEngine.Random.
    /// </summary>
    public static float SelectRandom(Vector2 range)
    {
        return Random.Range(range.x, range.y);
    }

    /// <summary>
    /// Uniform value between range.x and range.y from the given generator.
    /// </summary>
    public static float SelectRandom(Vector2 range, System.Random random)
    {
        return random.Range(range.x, range.y);
    }

    /// <summary>
    /// A random entry (UnityEngine.Random); default for an empty list.
    /// </summary>
    public static T SelectRandom<T>(List<T> list)
    {
        if (list == null || list.Count == 0)
        {
            return default(T);
        }
        return list[Random.Range(0, list.Count)];
    }

    /// <summary>
    /// A random entry (UnityEngine.Random); default for an empty array.
    /// </summary>
    public static T SelectRandom<T>(T[] array)
    {
        if (array == null || array.Length == 0)
        {
            return default(T);
        }
        return array[Random.Range(0, array.Length)];
    }

    /// <summary>
    /// A random entry in the dictionary's enumeration order (UnityEngine.Random); default for an
    /// empty dictionary.
    /// </summary>
    public static KeyValuePair<TKey, TValue> SelectRandom<TKey, TValue>(Dictionary<TKey, TValue> dictionary)
    {
        if (dictionary == null || dictionary.Count == 0)
        {
            return default(KeyValuePair<TKey, TValue>);
        }

        int target = Random.Range(0, dictionary.Count);
        int index = 0;
        foreach (KeyValuePair<TKey, TValue> pair in dictionary)
        {
            if (index == target)
            {
                return pair;
            }
            index++;
        }
        return default(KeyValuePair<TKey, TValue>);
    }
    #endregion

    #region Debug -------------------------------------------------------------
    /// <summary>
    /// Draws the polyline with Debug.DrawLine, closing it back to the first point when
    /// connectToEnd. CullObjects is Debug.DrawLine's depthTest: nearer objects hide the line.
    /// </summary>
    public static void DrawLine(List<Vector3> points, bool connectToEnd, Color color, float duration, bool CullObjects)
    {
        if (points == null || points.Count < 2)
        {
            return;
        }

        for (int i = 0; i < points.Count - 1; i++)
        {
            Debug.DrawLine(points[i], points[i + 1], color, duration, CullObjects);
        }

        if (connectToEnd)
        {
            Debug.DrawLine(points[points.Count - 1], points[0], color, duration, CullObjects);
        }
    }
    #endregion
}
