/*
 * CX_MeshInfo collects vertex, normal, tangent, UV and triangle lists per submesh and turns them
 * into a Unity Mesh; CX_MeshPoint is a small location-plus-index pair. Callers fill submeshes
 * through AddVert, AddTriangle and the other Add methods, whose index-free overloads and
 * properties all use submesh 0, then call Generate or RebuildMesh. Rebuilding joins every
 * submesh's vertex data into one array and shifts each submesh's local triangle indices by the
 * vertex count of all submeshes before it. Triangulate can fill the triangle lists beforehand by
 * ear clipping each submesh's vertices, taken in order as a closed outline in the XZ plane.
 */
using UnityEngine;
using System.Collections.Generic;

public class CX_MeshPoint
{
    public int Index;
    public Vector3 Location = Vector3.zero;
    public CX_MeshPoint(Vector3 location, int index)
    {
        Location = location;
        Index = index;
    }
}

public class CX_MeshInfo
{

    List<CX_SubmeshInfo> _submeshes = new List<CX_SubmeshInfo>();

    /// <summary>
    /// Setting IsVisible to false keeps this submesh's vertices in the combined array but gives its
    /// triangles no slot in the built mesh.
    /// </summary>
    private class CX_SubmeshInfo
    {
        public bool IsVisible = true;
        public List<Vector3> Verts = new List<Vector3>();
        public List<Vector3> Normals = new List<Vector3>();
        public List<Vector4> Tangents = new List<Vector4>();
        public List<Vector2> UVs = new List<Vector2>();
        public List<int> Triangles = new List<int>();

        public CX_SubmeshInfo()
        {

        }

        /// <summary>
        /// Field initializers run before this body, so every list exists whatever the flags are;
        /// the flags and guesses only preset list capacities.
        /// </summary>
        public CX_SubmeshInfo(int triangleGuess, int vertGuess, bool includeUVs = true, bool includeNormals = false, bool includeTangents = false)
        {
            Verts = new List<Vector3>(vertGuess);
            Triangles = new List<int>(triangleGuess);

            if (includeUVs)       UVs       = new List<Vector2>(vertGuess);
            if (includeNormals)   Normals   = new List<Vector3>(vertGuess);
            if (includeTangents)  Tangents  = new List<Vector4>(vertGuess);
        }
    }

    /// <summary>
    /// Starts with one empty submesh so that the index-free overloads and properties, which all use
    /// submesh 0, work at once.
    /// </summary>
    public CX_MeshInfo()
    {
        AddSubmesh(0, 0);
    }

    public CX_MeshInfo(int triangleGuess, int vertGuess, bool includeUVs, bool includeNormals, bool includeTangents)
    {
        AddSubmesh(triangleGuess, vertGuess, includeUVs, includeNormals, includeTangents);
    }

    public void AddSubmesh(int triangleGuess = 0, int vertGuess = 0, bool includeUVs = false, bool includeNormals = false, bool includeTangents = false)
    {
        _submeshes.Add(new CX_SubmeshInfo(triangleGuess, vertGuess, includeUVs, includeNormals, includeTangents));
    }

    /// <summary>
    /// Joins the lists in submesh order, hidden submeshes included, and counts first so the result
    /// is allocated once; RebuildMesh's index offsets rely on this same order.
    /// </summary>
    public List<Vector3> GetAllVerts()
    {
        int count = 0;
        foreach (CX_SubmeshInfo submesh in _submeshes)
        {
            count += submesh.Verts.Count;
        }

        List<Vector3> verts = new List<Vector3>(count);
        foreach (CX_SubmeshInfo submesh in _submeshes)
        {
            verts.AddRange(submesh.Verts);
        }
        return verts;
    }

    public List<Vector2> GetAllUVs( )
    {
        int count = 0;
        foreach (CX_SubmeshInfo submesh in _submeshes)
        {
            count += submesh.UVs.Count;
        }

        List<Vector2> uvs = new List<Vector2>(count);
        foreach (CX_SubmeshInfo submesh in _submeshes)
        {
            uvs.AddRange(submesh.UVs);
        }
        return uvs;
    }

    public List<Vector3> GetAllNormals()
    {
        int count = 0;
        foreach (CX_SubmeshInfo submesh in _submeshes)
        {
            count += submesh.Normals.Count;
        }

        List<Vector3> normals = new List<Vector3>(count);
        foreach (CX_SubmeshInfo submesh in _submeshes)
        {
            normals.AddRange(submesh.Normals);
        }
        return normals;
    }

    public List<Vector4> GetAllTangents()
    {
        int count = 0;
        foreach (CX_SubmeshInfo submesh in _submeshes)
        {
            count += submesh.Tangents.Count;
        }

        List<Vector4> tangents = new List<Vector4>(count);
        foreach (CX_SubmeshInfo submesh in _submeshes)
        {
            tangents.AddRange(submesh.Tangents);
        }
        return tangents;
    }

    /// <summary>
    /// These properties return the live lists of submesh 0, so adding to them changes this object
    /// directly.
    /// </summary>
    public List<Vector3> Verts
    {
        get { return GetVerts(0); }
    }
    public List<Vector3> Normals
    {
        get { return GetNormals(0); }
    }
    public List<Vector4> Tangents
    {
        get { return GetTangents(0); }
    }
    public List<Vector2> UVs
    {
        get { return GetUVs(0); }
    }
    public List<int> Triangles
    {
        get { return GetTriangles(0); }
    }

    /// <summary>
    /// An index at or past the submesh count logs an error and returns null instead of throwing;
    /// the other getters below behave the same way.
    /// </summary>
    public List<Vector3> GetVerts(int meshIndex)
    {
        if(meshIndex >= _submeshes.Count)
        {
            Debug.LogError("Submesh at index: " + meshIndex + " does not exist.  Try adding a new submesh.");
            return null;
        }
        return _submeshes[meshIndex].Verts;
    }
    public List<Vector3> GetNormals(int meshIndex)
    {
        if (meshIndex >= _submeshes.Count)
        {
            Debug.LogError("Submesh at index: " + meshIndex + " does not exist.  Try adding a new submesh.");
            return null;
        }
        return _submeshes[meshIndex].Normals;
    }
    public List<Vector4> GetTangents(int meshIndex)
    {
        if (meshIndex >= _submeshes.Count)
        {
            Debug.LogError("Submesh at index: " + meshIndex + " does not exist.  Try adding a new submesh.");
            return null;
        }
        return _submeshes[meshIndex].Tangents;
    }
    public List<Vector2> GetUVs(int meshIndex)
    {
        if (meshIndex >= _submeshes.Count)
        {
            Debug.LogError("Submesh at index: " + meshIndex + " does not exist.  Try adding a new submesh.");
            return null;
        }
        return _submeshes[meshIndex].UVs;
    }
    public List<int> GetTriangles(int meshIndex)
    {
        if (meshIndex >= _submeshes.Count)
        {
            Debug.LogError("Submesh at index: " + meshIndex + " does not exist.  Try adding a new submesh.");
            return null;
        }
        return _submeshes[meshIndex].Triangles;
    }

    public int GetMeshCount()
    {
        return _submeshes.Count;
    }

    /// <summary>
    /// Counts the submeshes that RebuildMesh gives a slot, those visible and holding at least one
    /// triangle index; they fill consecutive slots from 0.
    /// </summary>
    public int GetUsedMeshCount()
    {
        int count = 0;
        foreach (CX_SubmeshInfo submesh in _submeshes)
        {
            if (submesh.Triangles.Count > 0 && submesh.IsVisible)
                count++;
        }
        return count;
    }

    public void SetVisible(bool visible, int meshIndex)
    {
        if (meshIndex >= _submeshes.Count)
        {
            Debug.LogError("Submesh at index: " + meshIndex + " does not exist.  Try adding a new submesh.");
        }
        _submeshes[meshIndex].IsVisible = visible;
    }
        

    public void AddVert(Vector3 vert, bool useSphereUV = false)
    {
        AddVert(vert, 0, useSphereUV);
    }
    /// <summary>
    /// With useSphereUV a UV from GetWorldSphericalUV is appended as well, so the UV list stays in
    /// step with the vertices only if every vertex of the submesh gets its UV this way or through
    /// AddUV.
    /// </summary>
    public void AddVert(Vector3 vert, int meshIndex, bool useSphereUV = false)
    {
        List<Vector3> verts = GetVerts(meshIndex);
        verts.Add(vert);

        if(useSphereUV)
        {
            List<Vector2> uvs = GetUVs(meshIndex);
            uvs.Add(GetWorldSphericalUV(vert));
        }
    }

    public void AddTriangle(int index1, int index2, int index3, bool flipTriangle = false)
    {
        AddTriangle(index1, index2, index3, 0, flipTriangle);
    }
    /// <summary>
    /// Flipping swaps the last two indices, which reverses the winding: (0,1,2) is stored as
    /// (0,2,1).
    /// </summary>
    public void AddTriangle(int index1, int index2, int index3, int meshIndex, bool flipTriangle = false)
    {
        List<int> tris = GetTriangles(meshIndex);
        tris.Add(index1);
        if(flipTriangle)
        {
            tris.Add(index3);
            tris.Add(index2);
        }
        else
        {
            tris.Add(index2);
            tris.Add(index3);
        }
    }

    public void AddUV(Vector2 uv, int meshIndex = 0)
    {
        List<Vector2> uvs = GetUVs(meshIndex);
        uvs.Add(uv);
    }

    public void AddTangent(Vector4 tangent, int meshIndex = 0)
    {
        List<Vector4> tangents = GetTangents(meshIndex);
        tangents.Add(tangent);
    }

    public void AddNormal(Vector3 normal, int meshIndex = 0)
    {
        List<Vector3> normals = GetNormals(meshIndex);
        normals.Add(normal);
    }

    public Mesh Generate()
    {
        return GenerateMesh(this);
    }

    
    public static Mesh GenerateMesh(CX_MeshInfo meshInfo)
    {
        Mesh retMesh = new Mesh();

        RebuildMesh(retMesh, meshInfo);

        return retMesh;
    }

    public static void RebuildMesh(Mesh mesh, CX_MeshInfo meshInfo)
    {
        // Clears the triangles of every slot the mesh already has before its vertices are
        // replaced, so old indices never point past a new, possibly shorter, vertex array.
        for (int i = 0; i < mesh.subMeshCount; i++)
        {
            mesh.SetTriangles(new int[0], i);
        }

        // The slot count is the total submesh count, although hidden or triangle-less submeshes
        // take no slot, so trailing slots stay empty.
        mesh.subMeshCount = meshInfo._submeshes.Count;
        mesh.SetVertices(meshInfo.GetAllVerts());
        mesh.SetUVs(0, meshInfo.GetAllUVs());
        int greatestIndex = 0;
        int lastVertsCount = 0;
        int currentSubmeshIndex = 0;

        for (int i = 0; i < meshInfo._submeshes.Count; i++)
        {
            
            if(meshInfo._submeshes[i].IsVisible)
            {
                if (meshInfo._submeshes[i].Triangles.Count == 0)
                {
                    // Its verts still stand in the combined array.
                    lastVertsCount += meshInfo.GetVerts(i).Count;
                    continue;
                }
                
                List<int> tris = meshInfo.GetTriangles(i);
                // A submesh with triangles but no vertices of its own keeps its indices unshifted,
                // so they address the combined vertex array directly.
                if (meshInfo._submeshes[i].Verts.Count == 0)
                {
                    mesh.SetTriangles(tris, currentSubmeshIndex);
                    currentSubmeshIndex++;
                    continue;
                }

                // Example: submesh 0 holds 4 vertices and submesh 1 has triangle (0,1,2); it is
                // stored as (4,5,6) in slot 1.
                List<int> adjustedTris = new List<int>();
                for (int j = 0; j < tris.Count; j++)
                {
                    greatestIndex = Mathf.Max(greatestIndex, (tris[j] + lastVertsCount));
                    adjustedTris.Add(tris[j] + lastVertsCount);
                }

                mesh.SetTriangles(adjustedTris, currentSubmeshIndex);
                currentSubmeshIndex++;
            }

            // This also runs for hidden submeshes, because their vertices remain in the combined
            // array.
            lastVertsCount += meshInfo.GetVerts(i).Count;
        }

        List<Vector4> tangents = meshInfo.GetAllTangents();
        // Tangents and normals are applied only when some submesh supplied them, and Unity accepts
        // them only if the combined list has one entry per vertex; without normals they are
        // recalculated from the triangles.
        if (tangents.Count > 0)
        {
            mesh.SetTangents(tangents);
        }

        List<Vector3> normals = meshInfo.GetAllNormals();

        if (normals.Count > 0)
        {
            mesh.SetNormals(normals);
        }
        else
        {
            mesh.RecalculateNormals();
        }

        mesh.RecalculateBounds();
    }



    /// <summary>
    /// Static method that gets the world UV coordinates based on the vertexes world location.
    /// </summary>
    public static Vector2 GetWorldSphericalUV(Vector3 location)
    {
        // Maps the direction to longitude and latitude, so the location should have unit length,
        // since Asin is only defined on [-1,1]. Example: (1,0,0) gives Atan2(0,1)=0, so u=0.5, and
        // Asin(0)=0, so v=0.5; (0,1,0) gives v=0.
        Vector2 uv = new Vector2();
        uv.x = 0.5f + Mathf.Atan2(location.z, location.x) / (2 * Mathf.PI);
        uv.y = 0.5f - Mathf.Asin(location.y) / Mathf.PI;
        return uv;
    }

    /// <summary>
    /// Static method that takes a CX_MeshInfo by reference and fills out the 
    /// Triangles data member with the simplest triangulation possible based off
    /// the order of the Verts list.
    /// </summary>
    public static void Triangulate(CX_MeshInfo meshInfo)
    {
        for (int i = 0; i < meshInfo._submeshes.Count; i++)
        {
            // Submeshes without vertices are skipped.
            if (meshInfo._submeshes[i].Verts.Count > 0)
                Triangulate(meshInfo, i);
        }
    }

    public static void Triangulate(CX_MeshInfo meshInfo, int index)
    {
        // Edge i runs from vertex i to vertex i+1, the last wrapping to the first, and PolyIndex i
        // records its start vertex, so triangle entries are local indices of the submesh.
        List<CX_Intersect_Line> polygon = new List<CX_Intersect_Line>();
        List<Vector3> verts = meshInfo.GetVerts(index);

        for (int i = 0; i < verts.Count; i++)
        {
            CX_Intersect_Line line = new CX_Intersect_Line(verts[i], verts[(i+1) % verts.Count]);
            line.SetDirectionAndMagnitude(Vector3.zero );
            polygon.Add(line);
            line.PolyIndex = i;
        }

        // Triangles are appended to whatever the list already holds; it is not cleared.
        List<int> tris = meshInfo.GetTriangles(index);

        // Each successful TrimLeaf replaces two edges with one, so n vertices give n-2 triangles,
        // a square giving two. If no edge pair passes the tests it throws, with earlier triangles
        // already appended.
        while (polygon.Count > 2)
        {
            List<int> triangle = TrimLeaf(polygon);
            if (triangle.Count == 0)
                throw new System.Exception("Unable to Triangulate");

            tris.AddRange(triangle);


        }

    }

    /// <summary>
    /// Tries each pair of consecutive edges as an ear; on success it returns three vertex indices
    /// and shrinks poly by one edge, otherwise it returns an empty list.
    /// </summary>
    static List<int> TrimLeaf(List<CX_Intersect_Line> poly)
    {
        List<int> retList = new List<int>();
        //Go through each line and see if we can form a triangle
        for (int i = 0; i < poly.Count; i++)
        {
            //Get the next line
            CX_Intersect_Line a = poly[i];
            CX_Intersect_Line b = poly[(i + 1) % poly.Count];
            CX_Intersect_Line c = new CX_Intersect_Line(a.Start, b.End); //forms a triangle where a, b and c are sides.
            c.SetDirectionAndMagnitude(Vector3.zero);
            List<Vector3> triangle = new List<Vector3>();
            triangle.Add(a.Start);
            triangle.Add(a.End);
            triangle.Add(b.End);

            bool isOutsideTheRest = true;
            // j runs from i+3 to i+Count-1, visiting every edge except i, i+1 and i+2, whose
            // starts are the three corners, so only the other vertices are tested against the
            // triangle in the XZ plane.
            for (int j = i + 3; j < i + poly.Count; j++)
            {
                CX_Intersect_Line d = poly[j % poly.Count];
                if (CX_Math.IsPointInPolyXZ(d.Start2D, triangle))
                {
                    isOutsideTheRest = false;
                    break;
                }
            }

            // With only three edges left the last triangle is taken without the midpoint test.
            if (isOutsideTheRest && poly.Count > 3)
            {
                List<Vector3> otherCorners = new List<Vector3>();
                foreach (CX_Intersect_Line line in poly)
                {
                    otherCorners.Add(line.Start);
                }

                //Ensure roughly that the new line lies inside the polygon by checking its midpoint.
                isOutsideTheRest = CX_Math.IsPointInPolyXZ((c.Start + c.End) * 0.5f, otherCorners);
            }

            if (isOutsideTheRest)
            {
                retList.Add(a.PolyIndex);
                retList.Add(b.PolyIndex);
                // poly[i+2] starts at b.End, so its PolyIndex is the third corner.
                retList.Add(poly[(i + 2) % poly.Count].PolyIndex);


                //Cut the triangle and set up the next lines poly index - not neccesary for correct solution.
                c.PolyIndex = a.PolyIndex;
                // c takes a's position and carries a's index, so the next call sees a closed
                // outline one edge shorter.
                poly.Insert(i, c);
                poly.Remove(b);
                poly.Remove(a);

                return retList;
            }
        }

        return retList;
    }
}
