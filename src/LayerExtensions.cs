using UnityEngine;

/// <summary>
/// Layer helpers for GameObjects and layer masks.
/// </summary>
public static class LayerExtensions
{
    /// <summary>
    /// Puts the object on layer, and every descendant too when children is set.
    /// </summary>
    public static void SetLayer(this GameObject gameObject, int layer, bool children)
    {
        gameObject.layer = layer;
        if (children)
        {
            Transform transform = gameObject.transform;
            for (int i = 0; i < transform.childCount; i++)
            {
                transform.GetChild(i).gameObject.SetLayer(layer, true);
            }
        }
    }

    /// <summary>
    /// Index of the layer in a mask that holds one layer (the lowest one if it holds several,
    /// 0 when it holds none).
    /// </summary>
    public static int GetSingleLayer(this LayerMask mask)
    {
        int value = mask.value;
        for (int layer = 0; layer < 32; layer++)
        {
            if ((value & (1 << layer)) != 0)
            {
                return layer;
            }
        }
        return 0;
    }
}
