/*
 * Builds octagon vertex rings, and from six of them a block mesh. One octagon is inset on each
 * face of a unit cube centred on the origin. Two-triangle bands join the facing sides of
 * neighbouring octagons along each cube edge, and four triangles fill each cube corner.
 * CreateStretchedOctagonBlock collects the 48 vertices with tangents and UVs in a CX_MeshInfo,
 * adds 92 triangles, then converts the result to a Mesh.
 */
using System.Collections.Generic;
using UnityEngine;

public static class CX_Octagon
{
    /*
     *                      1           0
     *           2                              7
     *      
     * 
     * 
     *           3                              6
     *                      4           5
    */
    public static List<Vector3> CreateOctagon(float Width, Vector3 Center, Vector3 Up, Vector3 Right)
    {
        // The eight points lie in the plane through Center spanned by Up and Right. They run
        // clockwise as seen with Up pointing up and Right pointing right, starting at the left end
        // of the side on +Up.
        List<Vector3> OctPoints = new List<Vector3>();

        // The sides parallel to Up and Right are always _EdgeRatio long whatever Width is; Width
        // only sets how far they sit from Center. At the standard size HalfWidth is 0.3398 and the
        // half side is 0.1796, so each diagonal side spans 0.1602 on both axes.
        float ThirdWidth = _EdgeRatio;
        float HalfWidth = Width * 0.5f;

        
        OctPoints.Add(Center + Up * HalfWidth - Right * (ThirdWidth*0.5f));
        OctPoints.Add(Center + Up * HalfWidth + Right * (ThirdWidth * 0.5f));
        OctPoints.Add(Center + Right * HalfWidth + Up * (ThirdWidth * 0.5f));
        OctPoints.Add(Center + Right * HalfWidth - Up * (ThirdWidth * 0.5f));

        OctPoints.Add(Center - Up * HalfWidth + Right * (ThirdWidth * 0.5f));
        OctPoints.Add(Center - Up * HalfWidth - Right * (ThirdWidth * 0.5f));
        OctPoints.Add(Center - Right * HalfWidth - Up * (ThirdWidth * 0.5f));
        OctPoints.Add(Center - Right * HalfWidth + Up * (ThirdWidth * 0.5f));

        return OctPoints;
    }

    private static float _EdgeRatio = 0.3592455f;
    private static float _AngleEdgeRatio = 0.16018862f;

    public static float GetStandardOctSize()
    {
        // 1 - 2 * 0.16018862 = 0.67962276. Octagons of this width on faces at ±0.5 therefore stop
        // 0.1602 short of each cube edge, which leaves the gap the bands fill.
        return 1.0f - (_AngleEdgeRatio * 2.0f);
    }

    public static Mesh CreateStretchedOctagonBlock(bool UseSphereMappedUVs = false)
    {
        float OctWidth = GetStandardOctSize();

        // Vertex indices follow the AddRange order: bottom 0-7, top 8-15, right 16-23, left 24-31,
        // front 32-39, back 40-47. Every AddTriangle below relies on this layout.
        CX_MeshInfo Octi_MI = new CX_MeshInfo();

        // Opposite faces get opposite Right vectors, so the same index order winds clockwise seen
        // from outside the block, which Unity treats as front-facing.
        List<Vector3> BottomOct = CreateOctagon(OctWidth, Vector3.down * 0.5f, Vector3.forward, Vector3.left); //Bottom
        List<Vector3> TopOct = CreateOctagon(OctWidth, Vector3.up * 0.5f, Vector3.forward, Vector3.right);  //Top

        Octi_MI.Verts.AddRange(BottomOct);
        Octi_MI.Verts.AddRange(TopOct);

        // Tangents are added here in every mode, but planar UVs only when sphere mapping is off;
        // either way each vertex gets one UV. Adding 0.5 maps the ±0.5 extent to 0..1, e.g. x =
        // 0.3398 gives u = 0.8398.
        for (int i = 0; i < 16; ++i)
        {
            Octi_MI.Tangents.Add(new Vector4(0.0f, 0.0f, 1.0f, 1.0f));
            if (!UseSphereMappedUVs)
            {
                Vector3 World = Octi_MI.Verts[i];

                Octi_MI.UVs.Add(new Vector2(0.5f + World.x, 0.5f + World.z));
            }
        }

        List<Vector3> RightOct = CreateOctagon(OctWidth, Vector3.right * 0.5f, Vector3.forward, Vector3.down);
        List<Vector3> LeftOct = CreateOctagon(OctWidth, Vector3.left * 0.5f, Vector3.forward, Vector3.up);

        Octi_MI.Verts.AddRange(RightOct);
        Octi_MI.Verts.AddRange(LeftOct);

        // Side faces project onto y and z; front and back faces below use x and y, with tangents
        // along +X.
        for (int i = 0; i < 16; ++i)
        {
            Octi_MI.Tangents.Add(new Vector4(0.0f, 0.0f, 1.0f, 1.0f));
            if (!UseSphereMappedUVs)
            {
                Vector3 World = Octi_MI.Verts[i + 16];

                Octi_MI.UVs.Add(new Vector2(0.5f + World.y, 0.5f + World.z));
            }
        }

        List<Vector3> FrontOct = CreateOctagon(OctWidth, Vector3.forward * 0.5f, Vector3.up, Vector3.left);  //Front
        List<Vector3> BackOct = CreateOctagon(OctWidth, Vector3.back * 0.5f, Vector3.up, Vector3.right); //Back

        Octi_MI.Verts.AddRange(FrontOct);
        Octi_MI.Verts.AddRange(BackOct);

        for (int i = 0; i < 16; ++i)
        {
            Octi_MI.Tangents.Add(new Vector4(1.0f, 0.0f, 0.0f, 1.0f));
            if (!UseSphereMappedUVs)
            {
                Vector3 World = Octi_MI.Verts[i + 32];

                Octi_MI.UVs.Add(new Vector2(0.5f + World.x, 0.5f + World.y));
            }
        }

        //Bottom to Top
        Octi_MI.AddTriangle(5, 4, 45);
        // Each pair forms one edge band, e.g. bottom vertices 4 and 5 joined to back vertices 44
        // and 45 along the bottom-back cube edge.
        Octi_MI.AddTriangle(5, 45, 44);

        Octi_MI.AddTriangle(13, 12, 41);
        Octi_MI.AddTriangle(13, 41, 40);

        Octi_MI.AddTriangle(0, 36, 1);
        Octi_MI.AddTriangle(0, 37, 36);

        Octi_MI.AddTriangle(9, 8, 33);
        Octi_MI.AddTriangle(9, 33, 32);

        //Right to Left
        Octi_MI.AddTriangle(2, 30, 3);
        Octi_MI.AddTriangle(2, 31, 30);

        Octi_MI.AddTriangle(11, 10, 23);
        Octi_MI.AddTriangle(11, 23, 22);

        Octi_MI.AddTriangle(6, 18, 7);
        Octi_MI.AddTriangle(6, 19, 18);

        Octi_MI.AddTriangle(15, 14, 27);
        Octi_MI.AddTriangle(15, 27, 26);

        //Front to Back
        Octi_MI.AddTriangle(35, 34, 25);
        Octi_MI.AddTriangle(35, 25, 24);

        Octi_MI.AddTriangle(39, 38, 17);
        Octi_MI.AddTriangle(39, 17, 16);

        Octi_MI.AddTriangle(43, 42, 21);
        Octi_MI.AddTriangle(43, 21, 20);

        Octi_MI.AddTriangle(47, 46, 29);
        Octi_MI.AddTriangle(47, 29, 28);


        //Corners that don't quite work with pattern
        Octi_MI.AddTriangle(8, 15, 26);
        // Each group of four triangles closes a corner hexagon made from the diagonal sides of the
        // three octagons meeting there; here top 8-15, left 25-26, front 33-34.
        Octi_MI.AddTriangle(8, 26, 33);

        Octi_MI.AddTriangle(25, 34, 33);
        Octi_MI.AddTriangle(25, 33, 26);

        Octi_MI.AddTriangle(1, 31, 2);
        Octi_MI.AddTriangle(1, 36, 31);

        Octi_MI.AddTriangle(31, 36, 24);
        Octi_MI.AddTriangle(36, 35, 24);

        Octi_MI.AddTriangle(3, 45, 4);
        Octi_MI.AddTriangle(45, 3, 30);

        Octi_MI.AddTriangle(45, 30, 46);
        Octi_MI.AddTriangle(30, 29, 46);

        Octi_MI.AddTriangle(13, 40, 14);
        Octi_MI.AddTriangle(40, 27, 14);

        Octi_MI.AddTriangle(40, 47, 27);
        Octi_MI.AddTriangle(47, 28, 27);

        Octi_MI.AddTriangle(9, 32, 10);
        Octi_MI.AddTriangle(10, 32, 23);

        Octi_MI.AddTriangle(23, 32, 39);
        Octi_MI.AddTriangle(39, 16, 23);

        Octi_MI.AddTriangle(7, 37, 0);
        Octi_MI.AddTriangle(7, 18, 37);

        Octi_MI.AddTriangle(18, 38, 37);
        Octi_MI.AddTriangle(18, 17, 38);

        Octi_MI.AddTriangle(11, 41, 12);
        Octi_MI.AddTriangle(11, 22, 41);

        Octi_MI.AddTriangle(41, 22, 42);
        Octi_MI.AddTriangle(42, 22, 21);

        Octi_MI.AddTriangle(5, 44, 6);
        Octi_MI.AddTriangle(6, 44, 19);

        Octi_MI.AddTriangle(19, 44, 43);
        Octi_MI.AddTriangle(19, 43, 20);

        //Center section
        int Start = 0;
        // Each ring gets four ears cutting off alternate corners, then two triangles covering the
        // inner quad 0-2-4-6.
        for (int i = 0; i < 6; ++i)
        {
            Start = i * 8;

            Octi_MI.AddTriangle(Start + 0, Start + 1, Start + 2);
            Octi_MI.AddTriangle(Start + 2, Start + 3, Start + 4);
            Octi_MI.AddTriangle(Start + 4, Start + 5, Start + 6);
            Octi_MI.AddTriangle(Start + 6, Start + 7, Start + 0);

            Octi_MI.AddTriangle(Start + 0, Start + 2, Start + 4);
            Octi_MI.AddTriangle(Start + 4, Start + 6, Start + 0);
        }

        if (UseSphereMappedUVs)
        {
            // Each vertex direction is negated and mapped by angle: u from atan2(y, x) around Z,
            // and v from asin(z), so a direction along +Z gives v = 1.
            for (int i = 0; i < Octi_MI.Verts.Count; ++i)
            {
                Vector3 ModV = -Octi_MI.Verts[i].normalized;
                Octi_MI.UVs.Add(new Vector2(0.5f + Mathf.Atan2(ModV.y, ModV.x)/(2.0f*Mathf.PI), 0.5f - Mathf.Asin(ModV.z) / (Mathf.PI)));
            }
        }

        Mesh M = CX_MeshInfo.GenerateMesh(Octi_MI);
        // Vertices are shared between each face and its bands and corners, so the normals are
        // averaged across them.
        M.RecalculateNormals();
        return M;
    }
}
