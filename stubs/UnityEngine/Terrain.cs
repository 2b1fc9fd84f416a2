// Stand-in for the Unity engine: Terrain and TerrainData (a square heightmap of normalised heights), written from the game's calls.
using System;

namespace UnityEngine
{
    public class Terrain : Behaviour
    {
        TerrainData _terrainData;
        public TerrainData terrainData { get { return _terrainData; } set { _terrainData = value; } }
    }

    public class TerrainData : Object
    {
        int _resolution = 33;
        Vector3 _size = new Vector3(1000f, 600f, 1000f);
        float[,] _heights = new float[33, 33];

        // Samples per side, 2^n + 1 between 33 and 4097; changing it clears the heights.
        public int heightmapResolution
        {
            get { return _resolution; }
            set
            {
                int n = 32;
                while (n < 4096 && n + 1 < value) n *= 2;
                _resolution = n + 1;
                _heights = new float[_resolution, _resolution];
            }
        }
        public Vector3 size { get { return _size; } set { _size = value; } }
        // World size of one heightmap cell (x, z) and the full height range (y).
        public Vector3 heightmapScale { get { return new Vector3(_size.x / (_resolution - 1), _size.y, _size.z / (_resolution - 1)); } }

        // Rows are z, columns x; values 0..1 of size.y.
        public float[,] GetHeights(int xBase, int yBase, int width, int height)
        {
            if (xBase < 0 || yBase < 0 || width < 0 || height < 0 || xBase + width > _resolution || yBase + height > _resolution)
                throw new ArgumentException("Trying to access out-of-bounds terrain height information.");
            var r = new float[height, width];
            for (int z = 0; z < height; z++)
                for (int x = 0; x < width; x++) r[z, x] = _heights[yBase + z, xBase + x];
            return r;
        }

        public void SetHeights(int xBase, int yBase, float[,] heights)
        {
            if (heights == null) throw new NullReferenceException();
            int h = heights.GetLength(0), w = heights.GetLength(1);
            if (xBase < 0 || yBase < 0 || xBase + w > _resolution || yBase + h > _resolution)
                throw new ArgumentException("X or Y base out of bounds. Setting up to " + (xBase + w) + "x" + (yBase + h) + " while map size is " + _resolution + "x" + _resolution);
            for (int z = 0; z < h; z++)
                for (int x = 0; x < w; x++) _heights[yBase + z, xBase + x] = Mathf.Clamp01(heights[z, x]);
        }

        public float GetHeight(int x, int y)
        {
            x = Mathf.Clamp(x, 0, _resolution - 1); y = Mathf.Clamp(y, 0, _resolution - 1);
            return _heights[y, x] * _size.y;
        }
    }
}
