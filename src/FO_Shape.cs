using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// A solid volume in a part's local space. Shapes mark the regions of a part that take a second
/// colour band of the palette texture (UV shapes), give the collision volumes of a part and carve
/// the cells of an asteroid.
/// </summary>
public abstract class FO_Shape
{
    public abstract bool Contains(Vector3 point);

    /// <summary>
    /// UV into the part palette texture. U is the colour column picked by alpha; V is the centre of
    /// a colour band, one of NumColorsPerTexture steps: band 0 for points outside every shape,
    /// band 1 for points inside any shape, so mirrored shape pairs share one colour.
    /// </summary>
    public static Vector2 FindUV(Vector3 point, List<FO_Shape> shapes, float alpha)
    {
        // Without game data (tools outside the game scene) the default palette of 32 colours is used.
        FO_GameData gameData = FO_GameData.Instance;
        int numColors = gameData != null ? Mathf.Max(1, gameData.NumColorsPerTexture) : 32;
        int band = 0;
        if (shapes != null)
        {
            foreach (FO_Shape shape in shapes)
            {
                if (shape != null && shape.Contains(point))
                {
                    band = 1;
                    break;
                }
            }
        }
        band = Mathf.Min(band, numColors - 1);
        return new Vector2(alpha, (band + 0.5f) / numColors);
    }
}
