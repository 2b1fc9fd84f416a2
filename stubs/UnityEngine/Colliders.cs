// Stand-in for the Unity engine: Collider, BoxCollider, SphereCollider, CapsuleCollider, MeshCollider (world bounds, ray and sphere casts), written from the game's calls.
using System;
using System.Collections.Generic;

namespace UnityEngine
{
    public class Collider : Component
    {
        bool _enabled = true;
        bool _isTrigger;

        protected internal override void OnComponentAdded() { Physics.Register(this); }
        protected internal override void OnComponentDestroyed() { Physics.Unregister(this); }

        public bool enabled { get { return _enabled; } set { _enabled = value; } }
        public bool isTrigger { get { return _isTrigger; } set { _isTrigger = value; } }
        public Rigidbody attachedRigidbody { get { return _gameObject != null ? _gameObject.GetComponentInParent<Rigidbody>(true) : null; } }

        // World axis-aligned box around the shape (also for a disabled collider).
        public Bounds bounds { get { return WorldBounds(); } }

        public bool Raycast(Ray ray, out RaycastHit hitInfo, float maxDistance)
        {
            hitInfo = default(RaycastHit);
            if (!_enabled || !Physics.IsLive(this) || ray.direction.sqrMagnitude == 0f) return false;
            return CastShape(ray.origin, ray.direction.normalized, 0f, maxDistance, out hitInfo) && hitInfo.distance <= maxDistance;
        }

        internal virtual Bounds WorldBounds() { return new Bounds(transform.position, Vector3.zero); }
        // Changes whenever the shape's own parameters change (for the physics broad phase).
        internal virtual long ShapeSignature() { return _instanceId; }

        // Cast of a ray (radius 0) or a sphere from o along unit d; false when it starts inside/overlapping.
        internal virtual bool CastShape(Vector3 o, Vector3 d, float radius, float maxDistance, out RaycastHit hit)
        {
            hit = default(RaycastHit);
            return false;
        }

        internal bool MakeHit(float t, Vector3 point, Vector3 normal, float maxDistance, out RaycastHit hit)
        {
            hit = new RaycastHit { _collider = this, point = point, normal = normal.normalized, distance = t };
            return t >= 0f && t <= maxDistance;
        }

        internal static bool ZeroScale(Vector3 s) { return s.x == 0f || s.y == 0f || s.z == 0f; }
    }

    public class BoxCollider : Collider
    {
        Vector3 _center = Vector3.zero;
        Vector3 _size = Vector3.one;

        public Vector3 center { get { return _center; } set { _center = value; } }
        public Vector3 size { get { return _size; } set { _size = value; } }

        internal override Bounds WorldBounds() { return PhysMath.TransformBounds(transform, new Bounds(_center, _size)); }
        internal override long ShapeSignature() { return Physics.Mix(Physics.Mix(_instanceId, _center), _size); }

        internal override bool CastShape(Vector3 o, Vector3 d, float r, float maxDistance, out RaycastHit hit)
        {
            hit = default(RaycastHit);
            Transform t = transform;
            Vector3 s = t.lossyScale;
            if (ZeroScale(s)) return false;
            // Work in the box's frame (rotation only), with the scaled half extents.
            Quaternion rot = t.rotation, inv = Quaternion.Inverse(rot);
            Vector3 e = PhysMath.Abs(Vector3.Scale(_size, s)) * 0.5f;
            Vector3 c = t.TransformPoint(_center);
            Vector3 lo = inv * (o - c), ld = inv * d;
            Vector3 q = Vector3.Min(Vector3.Max(lo, -e), e);
            if ((q - lo).sqrMagnitude <= r * r) return false;

            float best = float.PositiveInfinity;
            int bestAxis = -1;
            float enter, exit; int axis;
            for (int i = 0; i < 3; i++)
            {
                Vector3 ex = e; ex[i] += r;
                if (PhysMath.RayBox(lo, ld, -ex, ex, out enter, out axis, out exit) && enter >= 0f && enter < best) { best = enter; bestAxis = axis; }
                if (r == 0f) break;
            }
            if (r > 0f)
            {
                // Rounded edges and corners: a capsule along each of the 12 edges.
                for (int i = 0; i < 3; i++)
                {
                    int j = (i + 1) % 3, k = (i + 2) % 3;
                    for (int sj = -1; sj <= 1; sj += 2)
                        for (int sk = -1; sk <= 1; sk += 2)
                        {
                            Vector3 a = Vector3.zero; a[j] = sj * e[j]; a[k] = sk * e[k];
                            Vector3 b = a; a[i] = -e[i]; b[i] = e[i];
                            float tc; bool ins;
                            if (PhysMath.RayCapsule(lo, ld, a, b, r, out tc, out ins) && tc < best) { best = tc; bestAxis = -1; }
                        }
                }
            }
            if (float.IsPositiveInfinity(best) || best > maxDistance) return false;
            Vector3 p = lo + ld * best;
            Vector3 contact = Vector3.Min(Vector3.Max(p, -e), e);
            Vector3 n;
            if (r > 0f && (p - contact).sqrMagnitude > 1e-12f) n = (p - contact).normalized;
            else
            {
                if (bestAxis < 0) bestAxis = 0;
                n = Vector3.zero; n[bestAxis] = ld[bestAxis] > 0f ? -1f : 1f;
            }
            return MakeHit(best, c + rot * contact, rot * n, maxDistance, out hit);
        }
    }

    public class SphereCollider : Collider
    {
        /// <summary>
        /// No center property exists here, so the sphere always sits at the transform origin;
        /// Unity's SphereCollider exposes a settable center.
        /// </summary>
        Vector3 _center = Vector3.zero;
        float _radius = 0.5f;

        public float radius { get { return _radius; } set { _radius = value; } }

        internal override long ShapeSignature() { return Physics.Mix(Physics.Mix(_instanceId, _center), new Vector3(_radius, 0f, 0f)); }

        internal float WorldRadius()
        {
            Vector3 s = PhysMath.Abs(transform.lossyScale);
            return Mathf.Abs(_radius) * Mathf.Max(s.x, Mathf.Max(s.y, s.z));
        }

        internal override Bounds WorldBounds()
        {
            float r = WorldRadius();
            return new Bounds(transform.TransformPoint(_center), Vector3.one * (2f * r));
        }

        internal override bool CastShape(Vector3 o, Vector3 d, float r, float maxDistance, out RaycastHit hit)
        {
            hit = default(RaycastHit);
            float R = WorldRadius();
            Vector3 c = transform.TransformPoint(_center);
            float t; bool inside;
            if (!PhysMath.RaySphere(o, d, c, R + r, out t, out inside)) return false;
            Vector3 n = (o + d * t - c).normalized;
            return MakeHit(t, c + n * R, n, maxDistance, out hit);
        }
    }

    public class CapsuleCollider : Collider
    {
        /// <summary>
        /// No center property exists here, so the capsule is always centred on the transform
        /// origin; Unity's CapsuleCollider exposes a settable center.
        /// </summary>
        Vector3 _center = Vector3.zero;
        float _radius = 0.5f, _height = 2f;
        int _direction = 1;

        public float radius { get { return _radius; } set { _radius = value; } }
        public float height { get { return _height; } set { _height = value; } }
        // 0 = X, 1 = Y, 2 = Z (local axis of the capsule).
        public int direction { get { return _direction; } set { _direction = value; } }

        internal override long ShapeSignature() { return Physics.Mix(Physics.Mix(_instanceId, _center), new Vector3(_radius, _height, _direction)); }

        // World segment and radius of the capsule.
        internal void WorldShape(out Vector3 a, out Vector3 b, out float R)
        {
            Transform t = transform;
            Vector3 s = PhysMath.Abs(t.lossyScale);
            int i = Mathf.Clamp(_direction, 0, 2);
            R = Mathf.Abs(_radius) * Mathf.Max(s[(i + 1) % 3], s[(i + 2) % 3]);
            float half = Mathf.Max(0f, Mathf.Abs(_height) * s[i] * 0.5f - R);
            Vector3 axis = Vector3.zero; axis[i] = 1f;
            axis = t.rotation * axis;
            Vector3 c = t.TransformPoint(_center);
            a = c - axis * half; b = c + axis * half;
        }

        internal override Bounds WorldBounds()
        {
            Vector3 a, b; float R;
            WorldShape(out a, out b, out R);
            Bounds bo = new Bounds();
            bo.SetMinMax(Vector3.Min(a, b) - Vector3.one * R, Vector3.Max(a, b) + Vector3.one * R);
            return bo;
        }

        internal override bool CastShape(Vector3 o, Vector3 d, float r, float maxDistance, out RaycastHit hit)
        {
            hit = default(RaycastHit);
            Vector3 a, b; float R, t; bool inside;
            WorldShape(out a, out b, out R);
            if (!PhysMath.RayCapsule(o, d, a, b, R + r, out t, out inside)) return false;
            Vector3 p = o + d * t, q = PhysMath.ClosestOnSegment(p, a, b), n = (p - q).normalized;
            return MakeHit(t, q + n * R, n, maxDistance, out hit);
        }
    }

    public class MeshCollider : Collider
    {
        Mesh _sharedMesh;

        public Mesh sharedMesh { get { return _sharedMesh; } set { _sharedMesh = value; } }

        internal override long ShapeSignature()
        {
            if (_sharedMesh == null) return _instanceId;
            Bounds b = _sharedMesh.bounds;
            return Physics.Mix(Physics.Mix(_instanceId * 31L + _sharedMesh._instanceId, b.center), b.extents) * 31 + _sharedMesh.vertexCount;
        }

        internal override Bounds WorldBounds()
        {
            if (_sharedMesh == null) return new Bounds(transform.position, Vector3.zero);
            return PhysMath.TransformBounds(transform, _sharedMesh.bounds);
        }

        internal override bool CastShape(Vector3 o, Vector3 d, float r, float maxDistance, out RaycastHit hit)
        {
            hit = default(RaycastHit);
            if (_sharedMesh == null || _sharedMesh.vertexCount == 0) return false;
            Transform t = transform;
            Vector3 s = t.lossyScale;
            if (ZeroScale(s)) return false;
            Bounds wb = WorldBounds();
            wb.Expand(2f * r + 1e-4f);
            float enter, exit; int ax;
            if (!PhysMath.RayBox(o, d, wb.min, wb.max, out enter, out ax, out exit) || enter > maxDistance) return false;

            List<Vector3> verts = _sharedMesh._vertices;
            int[] tris = _sharedMesh.AllTriangles();
            float best = maxDistance;
            bool found = false;
            Vector3 bestPoint = Vector3.zero, bestNormal = Vector3.zero;
            if (r == 0f)
            {
                // In the mesh's local space: the ray parameter stays the world distance. Front faces only.
                Vector3 lo = t.InverseTransformPoint(o), ld = t.InverseTransformVector(d);
                for (int i = 0; i + 2 < tris.Length; i += 3)
                {
                    Vector3 a = verts[tris[i]], b = verts[tris[i + 1]], c = verts[tris[i + 2]];
                    Vector3 n = Vector3.Cross(b - a, c - a);
                    if (Vector3.Dot(n, ld) >= 0f) continue;
                    float th, u, v;
                    if (PhysMath.RayTriangle(lo, ld, a, b, c, out th, out u, out v) && th <= best)
                    {
                        best = th; found = true;
                        bestPoint = o + d * th;
                        bestNormal = t.rotation * new Vector3(n.x / s.x, n.y / s.y, n.z / s.z);
                    }
                }
            }
            else
            {
                // Sphere sweep in world space against each triangle (both sides): its two offset faces and its three edges.
                Vector3[] w = new Vector3[verts.Count];
                for (int i = 0; i < w.Length; i++) w[i] = t.TransformPoint(verts[i]);
                for (int i = 0; i + 2 < tris.Length; i += 3)
                {
                    Vector3 a = w[tris[i]], b = w[tris[i + 1]], c = w[tris[i + 2]];
                    Vector3 cp0 = PhysMath.ClosestOnTriangle(o, a, b, c);
                    if ((cp0 - o).sqrMagnitude < r * r) continue;
                    Vector3 n = Vector3.Cross(b - a, c - a).normalized;
                    float tt = float.PositiveInfinity;
                    if (n.sqrMagnitude > 0f)
                    {
                        float side = Vector3.Dot(o - a, n) >= 0f ? 1f : -1f;
                        Vector3 off = n * (side * r);
                        float th, u, v;
                        if (PhysMath.RayTriangle(o, d, a + off, b + off, c + off, out th, out u, out v)) tt = th;
                    }
                    float tc; bool ins;
                    if (PhysMath.RayCapsule(o, d, a, b, r, out tc, out ins) && tc < tt) tt = tc;
                    if (PhysMath.RayCapsule(o, d, b, c, r, out tc, out ins) && tc < tt) tt = tc;
                    if (PhysMath.RayCapsule(o, d, c, a, r, out tc, out ins) && tc < tt) tt = tc;
                    if (tt <= best)
                    {
                        best = tt; found = true;
                        Vector3 p = o + d * tt;
                        bestPoint = PhysMath.ClosestOnTriangle(p, a, b, c);
                        bestNormal = p - bestPoint;
                    }
                }
            }
            if (!found) return false;
            return MakeHit(best, bestPoint, bestNormal, maxDistance, out hit);
        }
    }
}
