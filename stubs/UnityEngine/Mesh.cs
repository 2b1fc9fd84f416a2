// Stand-in for the Unity engine: Mesh (vertices, submesh triangles, normals, tangents, UVs, bounds), written from the game's calls.
using System;
using System.Collections.Generic;

namespace UnityEngine
{
    public sealed class Mesh : Object
    {
        internal List<Vector3> _vertices = new List<Vector3>();
        List<Vector3> _normals = new List<Vector3>();
        List<Vector4> _tangents = new List<Vector4>();
        List<Vector2>[] _uvs = new List<Vector2>[8];
        List<Color> _colors = new List<Color>();
        List<int[]> _submeshes = new List<int[]> { new int[0] };
        Bounds _bounds;
        // The MeshFilter that made or was given this mesh as its own (MeshFilter.mesh copies meshes it does not own).
        internal MeshFilter _owner;

        public Mesh() { }

        internal Mesh Copy()
        {
            var m = new Mesh();
            m.name = name;
            m._vertices = new List<Vector3>(_vertices);
            m._normals = new List<Vector3>(_normals);
            m._tangents = new List<Vector4>(_tangents);
            for (int i = 0; i < _uvs.Length; i++) if (_uvs[i] != null) m._uvs[i] = new List<Vector2>(_uvs[i]);
            m._colors = new List<Color>(_colors);
            m._submeshes = new List<int[]>();
            foreach (int[] s in _submeshes) m._submeshes.Add((int[])s.Clone());
            m._bounds = _bounds;
            return m;
        }

        public int vertexCount { get { return _vertices.Count; } }
        public Bounds bounds { get { return _bounds; } set { _bounds = value; } }

        public Vector3[] vertices { get { return _vertices.ToArray(); } set { SetVertices(value == null ? new List<Vector3>() : new List<Vector3>(value)); } }

        // All submeshes' indices in order; setting makes a single submesh.
        public int[] triangles
        {
            get { return AllTriangles(); }
            set
            {
                int[] tris = value ?? new int[0];
                if (!CheckIndices(tris, _vertices.Count)) return;
                _submeshes = new List<int[]> { (int[])tris.Clone() };
                RecalculateBounds();
            }
        }

        public int subMeshCount
        {
            get { return _submeshes.Count; }
            set
            {
                if (value < 0) { Debug.LogError("Mesh.subMeshCount can't be negative."); return; }
                while (_submeshes.Count > value) _submeshes.RemoveAt(_submeshes.Count - 1);
                while (_submeshes.Count < value) _submeshes.Add(new int[0]);
            }
        }

        internal int[] AllTriangles()
        {
            if (_submeshes.Count == 1) return (int[])_submeshes[0].Clone();
            var all = new List<int>();
            foreach (int[] s in _submeshes) all.AddRange(s);
            return all.ToArray();
        }

        static bool CheckIndices(IList<int> tris, int vertexCount)
        {
            if (tris.Count % 3 != 0)
            {
                Debug.LogError("Failed setting triangles. The number of supplied triangle indices must be a multiple of 3.");
                return false;
            }
            for (int i = 0; i < tris.Count; i++)
                if (tris[i] < 0 || tris[i] >= vertexCount)
                {
                    Debug.LogError("Failed setting triangles. Some indices are referencing out of bounds vertices. IndexCount: " + tris.Count + ", VertexCount: " + vertexCount);
                    return false;
                }
            return true;
        }

        public void SetTriangles(int[] triangles, int submesh, bool calculateBounds = true) { SetTriangles((IList<int>)(triangles ?? new int[0]), submesh, calculateBounds); }
        public void SetTriangles(List<int> triangles, int submesh, bool calculateBounds = true) { SetTriangles((IList<int>)(triangles ?? new List<int>()), submesh, calculateBounds); }
        void SetTriangles(IList<int> tris, int submesh, bool calculateBounds)
        {
            if (submesh < 0 || submesh >= _submeshes.Count)
            {
                Debug.LogError("Failed setting triangles. Submesh index is out of bounds.");
                return;
            }
            if (!CheckIndices(tris, _vertices.Count)) return;
            int[] copy = new int[tris.Count];
            tris.CopyTo(copy, 0);
            _submeshes[submesh] = copy;
            if (calculateBounds) RecalculateBounds();
        }

        public int[] GetTriangles(int submesh)
        {
            if (submesh < 0 || submesh >= _submeshes.Count)
            {
                Debug.LogError("Failed getting triangles. Submesh index is out of bounds.");
                return new int[0];
            }
            return (int[])_submeshes[submesh].Clone();
        }

        public void SetVertices(List<Vector3> inVertices)
        {
            var v = inVertices ?? new List<Vector3>();
            foreach (int[] s in _submeshes)
                foreach (int i in s)
                    if (i >= v.Count)
                    {
                        Debug.LogError("Mesh.vertices is too small. The supplied vertex array has less vertices than are referenced by the triangles array.");
                        return;
                    }
            _vertices = new List<Vector3>(v);
        }
        /// <summary>
        /// SetNormals, SetTangents and SetUVs here take lists of any length. Unity logs an error
        /// and rejects attribute data whose size differs from the vertex count.
        /// </summary>
        public void SetNormals(List<Vector3> inNormals) { _normals = new List<Vector3>(inNormals ?? new List<Vector3>()); }
        public void SetTangents(List<Vector4> inTangents) { _tangents = new List<Vector4>(inTangents ?? new List<Vector4>()); }
        public void SetUVs(int channel, List<Vector2> uvs)
        {
            if (channel < 0 || channel >= _uvs.Length) { Debug.LogError("The uv channel index is out of range."); return; }
            _uvs[channel] = uvs == null ? null : new List<Vector2>(uvs);
        }

        // Box around all vertices.
        public void RecalculateBounds()
        {
            if (_vertices.Count == 0) { _bounds = new Bounds(); return; }
            Vector3 min = _vertices[0], max = _vertices[0];
            foreach (Vector3 v in _vertices) { min = Vector3.Min(min, v); max = Vector3.Max(max, v); }
            Bounds b = new Bounds();
            b.SetMinMax(min, max);
            _bounds = b;
        }

        // Per-vertex sum of the area-weighted face normals (Cross(b - a, c - a)) of every triangle using it.
        public void RecalculateNormals()
        {
            var n = new Vector3[_vertices.Count];
            foreach (int[] s in _submeshes)
                for (int i = 0; i + 2 < s.Length; i += 3)
                {
                    Vector3 a = _vertices[s[i]], b = _vertices[s[i + 1]], c = _vertices[s[i + 2]];
                    Vector3 f = Vector3.Cross(b - a, c - a);
                    n[s[i]] += f; n[s[i + 1]] += f; n[s[i + 2]] += f;
                }
            for (int i = 0; i < n.Length; i++) n[i] = n[i].normalized;
            _normals = new List<Vector3>(n);
        }
    }
}
