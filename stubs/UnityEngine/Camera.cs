// Stand-in for the Unity engine: Camera (main, projection maths between world, viewport and screen) and Screen (fixed 1920x1080), written from the game's calls.
using System;
using System.Collections.Generic;

namespace UnityEngine
{
    public static class Screen
    {
        /// <summary>
        /// Fixed at 1920 by 1080 in this stub, while Unity reports the current window or display
        /// size.
        /// </summary>
        public static int width { get { return 1920; } }
        public static int height { get { return 1080; } }
    }

    public class Camera : Behaviour
    {
        static readonly List<Camera> _cameras = new List<Camera>();

        float _fieldOfView = 60f, _near = 0.3f, _far = 1000f, _orthographicSize = 5f, _depth;
        /// <summary>
        /// No setter exists here, so _orthographic stays false and every camera projects in
        /// perspective; Unity exposes orthographic and orthographicSize as settable properties.
        /// </summary>
        bool _orthographic;
        Rect _rect = new Rect(0f, 0f, 1f, 1f);
        RenderTexture _targetTexture;
        Color _backgroundColor = new Color(0.19f, 0.3f, 0.47f, 0f);

        protected internal override void OnComponentAdded() { _cameras.Add(this); }
        protected internal override void OnComponentDestroyed() { _cameras.Remove(this); }

        // First enabled live camera tagged "MainCamera", else the first enabled live camera.
        public static Camera main
        {
            get
            {
                Camera any = null;
                for (int i = 0; i < _cameras.Count; i++)
                {
                    Camera c = _cameras[i];
                    if (!c.isActiveAndEnabled) continue;
                    if (c._gameObject.CompareTag("MainCamera")) return c;
                    if (any == null) any = c;
                }
                // When no enabled camera is tagged MainCamera this stub falls back to the first
                // enabled one, while Unity returns null.
                return any;
            }
        }

        public float fieldOfView { get { return _fieldOfView; } set { _fieldOfView = Mathf.Clamp(value, 1e-5f, 179f); } }
        public float nearClipPlane { get { return _near; } set { _near = value; } }
        public float farClipPlane { get { return _far; } set { _far = value; } }
        public float depth { get { return _depth; } set { _depth = value; } }
        public RenderTexture targetTexture { get { return _targetTexture; } set { _targetTexture = value; } }

        // Normalised viewport rectangle on the target, clamped to 0..1.
        public Rect rect
        {
            get { return _rect; }
            set
            {
                float x0 = Mathf.Clamp01(value.xMin), y0 = Mathf.Clamp01(value.yMin), x1 = Mathf.Clamp01(value.xMax), y1 = Mathf.Clamp01(value.yMax);
                _rect = new Rect(x0, y0, x1 - x0, y1 - y0);
            }
        }
        public Rect pixelRect
        {
            get
            {
                float w = _targetTexture != null ? _targetTexture.width : Screen.width, h = _targetTexture != null ? _targetTexture.height : Screen.height;
                return new Rect(_rect.x * w, _rect.y * h, _rect.width * w, _rect.height * h);
            }
        }
        public int pixelWidth { get { return (int)pixelRect.width; } }
        public int pixelHeight { get { return (int)pixelRect.height; } }
        public float aspect { get { Rect p = pixelRect; return p.height > 0f ? p.width / p.height : 1f; } }

        // Draws nothing; the target keeps its blank contents.
        public void Render() { if (_targetTexture != null) _targetTexture._clear = _backgroundColor; }

        // Half extents of the view at distance 1 (perspective) or absolute (orthographic).
        Vector2 HalfView()
        {
            float h = _orthographic ? _orthographicSize : Mathf.Tan(_fieldOfView * 0.5f * Mathf.Deg2Rad);
            return new Vector2(h * aspect, h);
        }

        public Vector3 WorldToViewportPoint(Vector3 position)
        {
            Transform t = transform;
            Vector3 l = Quaternion.Inverse(t.rotation) * (position - t.position);
            Vector2 hv = HalfView();
            float sx, sy;
            if (_orthographic) { sx = l.x / hv.x; sy = l.y / hv.y; }
            else
            {
                float z = Mathf.Abs(l.z) < 1e-7f ? 1e-7f : l.z;
                sx = l.x / (z * hv.x); sy = l.y / (z * hv.y);
            }
            return new Vector3(sx * 0.5f + 0.5f, sy * 0.5f + 0.5f, l.z);
        }

        public Vector3 ViewportToScreenPoint(Vector3 position)
        {
            Rect p = pixelRect;
            return new Vector3(p.x + position.x * p.width, p.y + position.y * p.height, position.z);
        }
        public Vector3 ScreenToViewportPoint(Vector3 position)
        {
            Rect p = pixelRect;
            return new Vector3(p.width != 0f ? (position.x - p.x) / p.width : 0f, p.height != 0f ? (position.y - p.y) / p.height : 0f, position.z);
        }
        public Vector3 WorldToScreenPoint(Vector3 position) { return ViewportToScreenPoint(WorldToViewportPoint(position)); }

        // Ray from the near plane through the viewport point.
        public Ray ViewportPointToRay(Vector3 position)
        {
            Transform t = transform;
            Vector2 hv = HalfView();
            float nx = position.x * 2f - 1f, ny = position.y * 2f - 1f;
            if (_orthographic)
                return new Ray(t.position + t.rotation * new Vector3(nx * hv.x, ny * hv.y, _near), t.rotation * Vector3.forward);
            Vector3 dir = new Vector3(nx * hv.x, ny * hv.y, 1f);
            return new Ray(t.position + t.rotation * (dir * _near), t.rotation * dir);
        }
        public Ray ScreenPointToRay(Vector3 position) { return ViewportPointToRay(ScreenToViewportPoint(position)); }
    }
}
