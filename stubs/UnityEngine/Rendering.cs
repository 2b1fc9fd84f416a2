// Stand-in for the Unity engine: MeshFilter, Renderer, MeshRenderer, Material, Shader, Texture, Texture2D, RenderTexture, Sprite, Light, ParticleSystem, GL (nothing is drawn), written from the game's calls.
using System;
using System.Collections.Generic;

namespace UnityEngine
{
    /// <summary>
    /// Keeps material, mesh, shader and texture data only as plain fields and dictionaries:
    /// MeshFilter and Renderer copy a shared mesh or material into their own instance on first use
    /// of mesh or material, textures hold colours in memory, and particle systems only track play
    /// time against Time.time.
    /// </summary>
    public class MeshFilter : Component
    {
        Mesh _sharedMesh;

        public Mesh sharedMesh { get { return _sharedMesh; } set { _sharedMesh = value; } }

        // This filter's own mesh: a new empty one when there is none, a copy of the shared mesh when that is not its own.
        public Mesh mesh
        {
            get
            {
                if (_sharedMesh == null) _sharedMesh = new Mesh { _owner = this };
                else if (!ReferenceEquals(_sharedMesh._owner, this))
                {
                    Mesh copy = _sharedMesh.Copy();
                    copy.name = _sharedMesh.name + " Instance";
                    copy._owner = this;
                    _sharedMesh = copy;
                }
                return _sharedMesh;
            }
            set
            {
                _sharedMesh = value;
                if (value != null) value._owner = this;
            }
        }
    }

    public class Renderer : Component
    {
        bool _enabled = true;
        Material[] _materials = new Material[0];

        public bool enabled { get { return _enabled; } set { _enabled = value; } }

        public Material sharedMaterial
        {
            get { return _materials.Length > 0 ? _materials[0] : null; }
            set
            {
                if (_materials.Length == 0) _materials = new Material[1];
                else _materials = (Material[])_materials.Clone();
                _materials[0] = value;
            }
        }
        public Material[] sharedMaterials
        {
            get { return (Material[])_materials.Clone(); }
            set { _materials = value == null ? new Material[0] : (Material[])value.Clone(); }
        }

        // The renderer's own copy of its first material (made on first use, as the engine does).
        public Material material
        {
            get
            {
                if (_materials.Length == 0) _materials = new Material[1];
                return Instance(0);
            }
            set { sharedMaterial = value; }
        }
        public Material[] materials
        {
            get
            {
                for (int i = 0; i < _materials.Length; i++) Instance(i);
                return (Material[])_materials.Clone();
            }
            set { sharedMaterials = value; }
        }

        Material Instance(int i)
        {
            Material m = _materials[i];
            if (m == null)
            {
                m = new Material((Shader)null) { name = "Default-Material (Instance)", _owner = this };
                _materials[i] = m;
            }
            else if (!ReferenceEquals(m._owner, this))
            {
                Material copy = new Material(m) { name = m.name + " (Instance)", _owner = this };
                _materials[i] = copy;
                m = copy;
            }
            return m;
        }

        // World box of the mesh bounds of this object's MeshFilter, through the transform.
        public Bounds bounds
        {
            get
            {
                MeshFilter mf = GetComponent<MeshFilter>();
                if (mf == null || mf.sharedMesh == null) return new Bounds(transform.position, Vector3.zero);
                return PhysMath.TransformBounds(transform, mf.sharedMesh.bounds);
            }
        }
    }

    public class MeshRenderer : Renderer { }

    public class Shader : Object
    {
        static readonly Dictionary<string, Shader> _shaders = new Dictionary<string, Shader>();

        public static Shader Find(string name)
        {
            if (string.IsNullOrEmpty(name)) return null;
            Shader s;
            // Any non-empty name yields a shader, made and cached on first request, whereas Unity
            // returns null for a shader name it cannot find.
            if (!_shaders.TryGetValue(name, out s) || s == null) _shaders[name] = s = new Shader { name = name };
            return s;
        }
    }

    public class Material : Object
    {
        Shader _shader;
        Dictionary<string, Color> _colors = new Dictionary<string, Color>();
        Dictionary<string, float> _floats = new Dictionary<string, float>();
        Dictionary<string, Texture> _textures = new Dictionary<string, Texture>();
        internal Renderer _owner;

        public Material(Shader shader) { _shader = shader; }
        public Material(Material source)
        {
            if (source == null) return;
            name = source.name;
            _shader = source._shader;
            _colors = new Dictionary<string, Color>(source._colors);
            _floats = new Dictionary<string, float>(source._floats);
            _textures = new Dictionary<string, Texture>(source._textures);
        }

        public void SetColor(string name, Color value) { _colors[name] = value; }
        // A colour never set reads as white, the default of the colour properties the game uses.
        public Color GetColor(string name) { Color c; return _colors.TryGetValue(name, out c) ? c : Color.white; }
        public void SetFloat(string name, float value) { _floats[name] = value; }
        public float GetFloat(string name) { float f; return _floats.TryGetValue(name, out f) ? f : 0f; }
        public bool SetPass(int pass) { return pass >= 0; }
    }

    public class Texture : Object
    {
        internal int _width, _height;
        public virtual int width { get { return _width; } set { _width = value; } }
        public virtual int height { get { return _height; } set { _height = value; } }
    }

    public class Texture2D : Texture
    {
        Color[] _pixels;

        public Texture2D(int width, int height)
        {
            _width = Math.Max(1, width); _height = Math.Max(1, height);
            _pixels = new Color[_width * _height];
            for (int i = 0; i < _pixels.Length; i++) _pixels[i] = Color.white;
        }

        public void SetPixel(int x, int y, Color color)
        {
            if (x < 0 || y < 0 || x >= _width || y >= _height) return;
            _pixels[y * _width + x] = color;
        }
        /// <summary>
        /// Does nothing here, whereas Unity uploads the pixel changes to the graphics card.
        /// </summary>
        public void Apply() { }

        // Copies the active render target's pixels (blank: nothing is drawn) from source into this texture at (destX, destY).
        public void ReadPixels(Rect source, int destX, int destY)
        {
            RenderTexture rt = RenderTexture.active;
            int w = (int)source.width, h = (int)source.height;
            for (int y = 0; y < h; y++)
                for (int x = 0; x < w; x++)
                {
                    Color c = rt != null ? rt.GetPixel((int)source.x + x, (int)source.y + y) : Color.black;
                    SetPixel(destX + x, destY + y, c);
                }
        }
    }

    public class RenderTexture : Texture
    {
        public static RenderTexture active { get; set; }
        internal Color _clear = Color.clear;

        /// <summary>
        /// The depth argument is ignored in this stub, unlike Unity, where it sets the bits of the
        /// depth buffer.
        /// </summary>
        public RenderTexture(int width, int height, int depth) { _width = width; _height = height; }
        internal Color GetPixel(int x, int y) { return _clear; }
    }

    public class Sprite : Object
    {
        Texture2D _texture;
        Rect _rect;
        Vector2 _pivot;

        public static Sprite Create(Texture2D texture, Rect rect, Vector2 pivot)
        {
            if (texture == null) return null;
            return new Sprite { _texture = texture, _rect = rect, _pivot = new Vector2(pivot.x * rect.width, pivot.y * rect.height) };
        }
    }

    public class Light : Behaviour
    {
        float _intensity = 1f;

        public float intensity { get { return _intensity; } set { _intensity = value; } }
    }

    // Plays for its duration (plus the particles' lifetime), or until stopped when looping; draws nothing.
    public class ParticleSystem : Component
    {
        float _duration = 5f, _startSizeMultiplier = 1f;
        MinMaxCurve _startLifetime = new MinMaxCurve(5f);
        bool _loop = true;
        bool _playing;
        float _playStart;

        public struct MinMaxCurve
        {
            float _min, _max;
            public MinMaxCurve(float constant) { _min = _max = constant; }
            public float constantMax { get { return _max; } set { _max = value; } }
            public static implicit operator MinMaxCurve(float constant) { return new MinMaxCurve(constant); }
        }

        public struct MainModule
        {
            readonly ParticleSystem _ps;
            internal MainModule(ParticleSystem ps) { _ps = ps; }
            public float duration { get { return _ps._duration; } set { _ps._duration = Mathf.Max(0.05f, value); } }
            public bool loop { get { return _ps._loop; } set { _ps._loop = value; } }
            public MinMaxCurve startLifetime { get { return _ps._startLifetime; } set { _ps._startLifetime = value; } }
            public float startSizeMultiplier { get { return _ps._startSizeMultiplier; } set { _ps._startSizeMultiplier = value; } }
        }

        public MainModule main { get { return new MainModule(this); } }

        public bool isPlaying
        {
            get
            {
                if (_playing && !_loop && Time.time - _playStart >= _duration + _startLifetime.constantMax) _playing = false;
                return _playing;
            }
        }

        public void Play() { Play(true); }
        public void Play(bool withChildren)
        {
            if (!isPlaying) { _playing = true; _playStart = Time.time; }
            if (withChildren) foreach (ParticleSystem ps in GetComponentsInChildren<ParticleSystem>()) if (ps != this) ps.Play(false);
        }
        public void Stop() { Stop(true); }
        public void Stop(bool withChildren)
        {
            _playing = false;
            if (withChildren) foreach (ParticleSystem ps in GetComponentsInChildren<ParticleSystem>()) if (ps != this) ps.Stop(false);
        }
    }

    // Immediate-mode lines: accepted and discarded.
    public static class GL
    {
        public const int LINES = 1;
        static int _mode = -1;

        public static void Begin(int mode) { _mode = mode; }
        public static void End() { _mode = -1; }
        /// <summary>
        /// Vertex and Color discard their input, so nothing between Begin and End is drawn, unlike
        /// Unity, which renders the lines.
        /// </summary>
        public static void Vertex(Vector3 v) { }
        public static void Color(Color c) { }
    }
}
