/*
 * Abstract base for procedural part generators that stores the seed, part level, length and UV
 * shapes, while subclasses supply the visual, shield and selection meshes, the intersect object
 * and the collision shapes. The static ApplyShapeUVs rewrites one submesh's UVs by looking up each
 * vertex against a list of shapes, using an alpha that grows along a chosen direction.
 */
using System.Collections.Generic;
using UnityEngine;

public abstract class FO_Details_PartGeneration
{
    public int Seed;
    public int PartLevel;
    public float Length;
    public List<FO_Shape> UV_Shapes = new List<FO_Shape>();
    public abstract FO_PG_PartType PartType { get; }
    public abstract FO_PartBuildType BuildType { get; }
    public FO_Details_PartGeneration(int seed, int partLevel)
    {
        Seed = seed;
        PartLevel = partLevel;
    }
    public abstract CX_MeshInfo GenerateVisualMeshInfo(float sectionSize, out List<FO_Details_Connection> connectionDetails);
    public abstract CX_MeshInfo GenerateShieldMeshInfo(float sectionSize);
    public abstract CX_MeshInfo GenerateSelectionMeshInfo();
    public abstract CX_IntersectObject GenerateIntersectObject();
    public abstract List<FO_Shape> GenerateCollisionShapes();
    public static void ApplyShapeUVs(CX_MeshInfo meshInfo, List<FO_Shape> shapes, Vector3 alphaStart, Vector3 alphaDirAndMag, float baseAlpha, int meshIndex, Transform toWorld = null, Transform toNewbase = null)
    {
        int numColorsPerTexture = FO_GameData.Instance.NumColorsPerTexture;
        float alphaAccumulation = (1024f / numColorsPerTexture);
        float alpha = baseAlpha;
        List<Vector3> verts = new List<Vector3>();
        // Both transforms are needed to re-express the vertices: toWorld takes them from mesh
        // space to world space, then toNewbase takes them into its own local space, so the alpha
        // and shape lookups happen in that frame.
        if (toWorld != null && toNewbase != null)
        {
            foreach (Vector3 vert in meshInfo.GetVerts(meshIndex))
            {
                verts.Add(toNewbase.InverseTransformPoint(toWorld.TransformPoint(vert)));
            }
        }
        else
        {
            verts = meshInfo.GetVerts(meshIndex);
        }
        List<Vector2> newUVs = meshInfo.GetUVs(meshIndex);
        for (int i = 0; i < verts.Count; i++)
        {
            // Alpha is a quarter of one color band plus up to another quarter, scaled by projected
            // distance. With 4 colors per texture the band is 256, giving 64 to 128, which is
            // 0.0625 to 0.125 after dividing by 1024, before baseAlpha is added.
            alpha = alphaAccumulation * 0.25f + (Mathf.Clamp01(Vector3.Dot(alphaDirAndMag, (verts[i] - alphaStart))) * (alphaAccumulation * 0.25f));
            alpha /= 1024f;
            alpha += baseAlpha;
            Vector2 uv = FO_Shape.FindUV(verts[i], shapes, alpha);
            // Vertices beyond the existing UV count get appended UVs.
            if (i < newUVs.Count)
            {
                newUVs[i] = uv;
            }
            else
            {
                newUVs.Add(uv);
            }
        }
    }
}
