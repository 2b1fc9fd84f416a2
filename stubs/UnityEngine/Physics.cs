// Stand-in for the Unity engine: Physics (simulation step, ray and sphere casts, ignored pairs), RaycastHit, Collision, ContactPoint, written from the game's calls.
using System;
using System.Collections.Generic;

namespace UnityEngine
{
    public enum QueryTriggerInteraction { UseGlobal = 0, Ignore = 1, Collide = 2 }

    /// <summary>
    /// Unity's RaycastHit also has members such as triangleIndex, barycentricCoordinate and
    /// textureCoord. This stub has only point, normal, distance and the members derived from the
    /// collider.
    /// </summary>
    public struct RaycastHit
    {
        internal Collider _collider;
        public Vector3 point { get; set; }
        public Vector3 normal { get; set; }
        public float distance { get; set; }
        public Collider collider { get { return _collider; } }
        public Rigidbody rigidbody { get { return _collider != null ? _collider.attachedRigidbody : null; } }
        public Transform transform
        {
            get
            {
                Rigidbody rb = rigidbody;
                if (rb != null) return rb.transform;
                return _collider != null ? _collider.transform : null;
            }
        }
    }

    /// <summary>
    /// Unity's ContactPoint exposes point, normal, thisCollider, otherCollider and separation as
    /// public properties. This stub has no public members, so a contact's data is reachable only
    /// through internal fields.
    /// </summary>
    public struct ContactPoint
    {
        internal Vector3 _point, _normal;
        internal Collider _this, _other;
    }

    /// <summary>
    /// Unity's Collision also publicly offers contacts, contactCount, GetContact, relativeVelocity,
    /// impulse, rigidbody, gameObject and transform. Here only collider is public, and the rest is
    /// held in internal fields.
    /// </summary>
    public class Collision
    {
        internal ContactPoint[] _contacts = new ContactPoint[0];
        internal Collider _collider;
        internal Rigidbody _rigidbody;
        internal Vector3 _relativeVelocity, _impulse;

        public Collider collider { get { return _collider; } }
    }

    /// <summary>
    /// Unity's Physics also has queries such as RaycastAll, Linecast, OverlapSphere, CheckSphere,
    /// BoxCast and CapsuleCast. This stub offers only Raycast and SphereCast, plus Simulate and
    /// IgnoreCollision.
    /// </summary>
    public static class Physics
    {
        public const int IgnoreRaycastLayer = 1 << 2;
        public const int DefaultRaycastLayers = ~IgnoreRaycastLayer;

        public static Vector3 gravity { get; set; } = new Vector3(0f, -9.81f, 0f);
        public static bool autoSimulation { get; set; } = true;
        public static bool queriesHitTriggers { get; set; } = true;

        static readonly List<Collider> _colliders = new List<Collider>();
        static readonly List<Rigidbody> _bodies = new List<Rigidbody>();
        static readonly HashSet<long> _ignored = new HashSet<long>();
        static HashSet<long> _touching = new HashSet<long>();

        internal static void Register(Collider c) { _colliders.Add(c); _groupsDirty = true; }
        internal static void Unregister(Collider c)
        {
            _colliders.Remove(c);
            _groupsDirty = true;
            if (_ignored.Count > 0) _ignored.RemoveWhere(k => (int)(k >> 32) == c.GetInstanceID() || (int)k == c.GetInstanceID());
        }
        internal static void Register(Rigidbody rb) { _bodies.Add(rb); _groupsDirty = true; }
        internal static void Unregister(Rigidbody rb) { _bodies.Remove(rb); _groupsDirty = true; }

        static long PairKey(int a, int b) { if (a > b) { int t = a; a = b; b = t; } return ((long)a << 32) | (uint)b; }

        // A collider takes part in queries and contacts when its object is a live, active scene object and it is enabled.
        internal static bool IsLive(Component c)
        {
            return (object)c != null && !c._destroyed && c._gameObject != null && c._gameObject.IsLive && c._gameObject.activeInHierarchy;
        }

        public static void IgnoreCollision(Collider collider1, Collider collider2) { IgnoreCollision(collider1, collider2, true); }
        public static void IgnoreCollision(Collider collider1, Collider collider2, bool ignore)
        {
            if (collider1 == null || collider2 == null) return;
            long k = PairKey(collider1.GetInstanceID(), collider2.GetInstanceID());
            if (ignore) _ignored.Add(k); else _ignored.Remove(k);
        }

        // ---- queries ----
        public static bool Raycast(Ray ray, out RaycastHit hitInfo, float maxDistance = float.PositiveInfinity, int layerMask = DefaultRaycastLayers, QueryTriggerInteraction queryTriggerInteraction = QueryTriggerInteraction.UseGlobal)
        {
            return Cast(ray.origin, ray.direction, 0f, out hitInfo, maxDistance, layerMask, queryTriggerInteraction);
        }
        public static bool Raycast(Vector3 origin, Vector3 direction, out RaycastHit hitInfo, float maxDistance = float.PositiveInfinity, int layerMask = DefaultRaycastLayers, QueryTriggerInteraction queryTriggerInteraction = QueryTriggerInteraction.UseGlobal)
        {
            return Cast(origin, direction, 0f, out hitInfo, maxDistance, layerMask, queryTriggerInteraction);
        }
        public static bool SphereCast(Ray ray, float radius, out RaycastHit hitInfo, float maxDistance = float.PositiveInfinity, int layerMask = DefaultRaycastLayers, QueryTriggerInteraction queryTriggerInteraction = QueryTriggerInteraction.UseGlobal)
        {
            return Cast(ray.origin, ray.direction, Mathf.Max(0f, radius), out hitInfo, maxDistance, layerMask, queryTriggerInteraction);
        }

        // Nearest hit of a ray (radius 0) or swept sphere over every live collider the mask and trigger rule admit.
        // As in the physics engine, a collider that already contains the ray's origin (or overlaps the sphere) is not hit.
        static bool Cast(Vector3 origin, Vector3 direction, float radius, out RaycastHit best, float maxDistance, int layerMask, QueryTriggerInteraction q)
        {
            best = default(RaycastHit);
            Vector3 d = direction.normalized;
            if (d.sqrMagnitude == 0f || maxDistance < 0f || float.IsNaN(maxDistance)) return false;
            bool triggers = q == QueryTriggerInteraction.Collide || (q == QueryTriggerInteraction.UseGlobal && queriesHitTriggers);
            float bestDistance = maxDistance;
            bool found = false;
            EnsureGroups(false);
            foreach (ColliderGroup g in _groupList)
            {
                // Cull in the root's space: first the whole group's box, then each collider's box.
                Transform root = g.Root;
                if (root._destroyed) continue;
                Vector3 s = PhysMath.Abs(root._localScale);
                bool cull = s.x > 0f && s.y > 0f && s.z > 0f;
                Vector3 lo = Vector3.zero, ld = Vector3.zero, pad = Vector3.zero;
                if (cull)
                {
                    lo = root.InverseTransformPoint(origin); ld = root.InverseTransformVector(d);
                    float rl = radius / Mathf.Min(s.x, Mathf.Min(s.y, s.z)) + 1e-4f;
                    pad = new Vector3(rl, rl, rl);
                    if (!SlabHit(lo, ld, g.All, pad, bestDistance)) continue;
                }
                for (int i = 0; i < g.Colliders.Count; i++)
                {
                    Collider c = g.Colliders[i];
                    if (cull && !SlabHit(lo, ld, g.Local[i], pad, bestDistance)) continue;
                    if (!c.enabled || !IsLive(c)) continue;
                    if ((layerMask & (1 << c._gameObject.layer)) == 0) continue;
                    if (c.isTrigger && !triggers) continue;
                    RaycastHit h;
                    if (!c.CastShape(origin, d, radius, bestDistance, out h) || h.distance > bestDistance) continue;
                    Rigidbody rb = c.attachedRigidbody;
                    if (rb != null && !rb.detectCollisions) continue;
                    best = h; bestDistance = h.distance; found = true;
                }
            }
            return found;
        }

        static bool SlabHit(Vector3 o, Vector3 d, Bounds b, Vector3 pad, float maxDistance)
        {
            float enter, exit; int axis;
            return PhysMath.RayBox(o, d, b.min - pad, b.max + pad, out enter, out axis, out exit) && enter <= maxDistance;
        }

        // ---- broad phase: colliders grouped by their root transform, each with a box in the root's space ----
        // Poses relative to the root are synchronised once per frame, on Simulate, on SyncTransforms and whenever
        // colliders or bodies are added or removed; the roots' own movement is always current.
        sealed class ColliderGroup
        {
            public Transform Root;
            public readonly List<Collider> Colliders = new List<Collider>();
            public readonly List<Bounds> Local = new List<Bounds>();
            public readonly List<Rigidbody> Bodies = new List<Rigidbody>();
            public Bounds All;
            public long Signature;
        }

        static readonly Dictionary<Transform, ColliderGroup> _groups = new Dictionary<Transform, ColliderGroup>();
        static readonly List<ColliderGroup> _groupList = new List<ColliderGroup>();
        static bool _groupsDirty = true;
        static int _syncedFrame = -1;

        static void EnsureGroups(bool force)
        {
            if (_groupsDirty) { RebuildGroups(); return; }
            if (!force && _syncedFrame == Time.frameCount) return;
            _syncedFrame = Time.frameCount;
            foreach (ColliderGroup g in _groupList)
            {
                bool sameRoot;
                long sig = Signature(g, out sameRoot);
                if (!sameRoot || g.Root._destroyed) { RebuildGroups(); return; }
                if (sig != g.Signature) RefreshGroup(g, sig);
            }
        }

        static void RebuildGroups()
        {
            _groupsDirty = false;
            _syncedFrame = Time.frameCount;
            _groups.Clear(); _groupList.Clear();
            foreach (Collider c in _colliders)
            {
                if (c._destroyed || c._gameObject == null || !c._gameObject.IsLive) continue;
                Transform root = c.transform.root;
                ColliderGroup g;
                if (!_groups.TryGetValue(root, out g)) { g = new ColliderGroup { Root = root }; _groups[root] = g; _groupList.Add(g); }
                g.Colliders.Add(c);
            }
            foreach (ColliderGroup g in _groupList) { bool same; RefreshGroup(g, Signature(g, out same)); }
        }

        static void RefreshGroup(ColliderGroup g, long signature)
        {
            g.Signature = signature;
            g.Local.Clear();
            g.Bodies.Clear();
            foreach (Collider c in g.Colliders)
            {
                Rigidbody rb = c.attachedRigidbody;
                if (rb != null && !g.Bodies.Contains(rb)) g.Bodies.Add(rb);
            }
            Transform root = g.Root;
            for (int i = 0; i < g.Colliders.Count; i++)
            {
                Bounds w = g.Colliders[i].WorldBounds();
                Bounds l = PhysMath.InverseTransformBounds(root, w);
                g.Local.Add(l);
                if (i == 0) g.All = l; else g.All.Encapsulate(l);
            }
        }

        // Hash of every collider's shape and of the local poses and parents between it and the group's root.
        static long Signature(ColliderGroup g, out bool sameRoot)
        {
            sameRoot = true;
            long h = 17;
            foreach (Collider c in g.Colliders)
            {
                if (c._destroyed) { sameRoot = false; return 0; }
                h = h * 31 + c.ShapeSignature();
                for (Transform t = c.transform; ; t = t._parent)
                {
                    if (t._parent == null) { if (t != g.Root) sameRoot = false; break; }
                    h = Mix(h, t._localPosition); h = Mix(h, t._localScale);
                    Quaternion r = t._localRotation;
                    h = Mix(h, new Vector3(r.x, r.y, r.z)); h = h * 31 + BitConverter.SingleToInt32Bits(r.w);
                    h = h * 31 + t._parent._instanceId;
                }
            }
            return h;
        }

        internal static long Mix(long h, Vector3 v)
        {
            h = h * 31 + BitConverter.SingleToInt32Bits(v.x);
            h = h * 31 + BitConverter.SingleToInt32Bits(v.y);
            return h * 31 + BitConverter.SingleToInt32Bits(v.z);
        }

        // ---- simulation ----
        // One step: every live, non-kinematic body is integrated and moved, then colliders of different bodies whose
        // bounds (swept over the step for moving bodies) start to overlap get OnCollisionEnter on both sides.
        public static void Simulate(float step)
        {
            if (step <= 0f) return;
            foreach (Rigidbody rb in _bodies.ToArray())
                if (IsLive(rb)) rb.Integrate(step); else rb._lastDisplacement = Vector3.zero;
            // In Unity a simulation step also raises OnCollisionStay, OnCollisionExit and the
            // OnTrigger messages. This stub raises only OnCollisionEnter, and trigger colliders
            // never produce a message at all.
            DetectContacts();
        }

        sealed class Body
        {
            public Component Key;
            public Rigidbody Rb;
            public bool Dynamic;
            public Bounds Bounds;
            public readonly List<Collider> Colliders = new List<Collider>();
            public readonly List<Bounds> ColliderBounds = new List<Bounds>();
        }

        static void DetectContacts()
        {
            EnsureGroups(true);
            // Groups holding a moving (non-kinematic) body, and the world boxes of all groups.
            var boxes = new Bounds[_groupList.Count];
            var moving = new List<int>();
            for (int gi = 0; gi < _groupList.Count; gi++)
            {
                ColliderGroup g = _groupList[gi];
                if (g.Root._destroyed) continue;
                Bounds b = PhysMath.TransformBounds(g.Root, g.All);
                bool dyn = false;
                foreach (Rigidbody a in g.Bodies)
                {
                    if (!a.isKinematic && a.detectCollisions && IsLive(a))
                    {
                        dyn = true;
                        if (a._lastDisplacement.sqrMagnitude > 0f) b.Encapsulate(new Bounds(b.center - a._lastDisplacement, b.size));
                        break;
                    }
                }
                boxes[gi] = b;
                if (dyn) moving.Add(gi);
            }
            var involved = new HashSet<int>();
            foreach (int gi in moving)
                for (int gj = 0; gj < _groupList.Count; gj++)
                    if (gj != gi && !_groupList[gj].Root._destroyed && boxes[gi].Intersects(boxes[gj])) { involved.Add(gi); involved.Add(gj); }

            var bodies = new Dictionary<Component, Body>();
            var list = new List<Body>();
            foreach (int gi in involved)
            foreach (Collider c in _groupList[gi].Colliders)
            {
                if (!c.enabled || c.isTrigger || !IsLive(c)) continue;
                Rigidbody rb = c.attachedRigidbody;
                if (rb != null && !rb.detectCollisions) continue;
                Component key = rb != null ? (Component)rb : c;
                Bounds b = c.bounds;
                if (rb != null && !rb.isKinematic && rb._lastDisplacement.sqrMagnitude > 0f)
                    b.Encapsulate(new Bounds(b.center - rb._lastDisplacement, b.size));
                Body body;
                if (!bodies.TryGetValue(key, out body))
                {
                    body = new Body { Key = key, Rb = rb, Dynamic = rb != null && !rb.isKinematic, Bounds = b };
                    bodies[key] = body;
                    list.Add(body);
                }
                else body.Bounds.Encapsulate(b);
                body.Colliders.Add(c);
                body.ColliderBounds.Add(b);
            }
            var touching = new HashSet<long>();
            var events = new List<KeyValuePair<Body, Body>>();
            var firstPair = new List<KeyValuePair<int, int>>();
            var dynamics = list.FindAll(b => b.Dynamic);
            foreach (Body a in dynamics)
            {
                foreach (Body b in list)
                {
                    if (a == b || (b.Dynamic && a.Key.GetInstanceID() > b.Key.GetInstanceID())) continue;
                    if (!a.Bounds.Intersects(b.Bounds)) continue;
                    int ia, ib;
                    if (!FindOverlap(a, b, out ia, out ib)) continue;
                    long key = PairKey(a.Key.GetInstanceID(), b.Key.GetInstanceID());
                    touching.Add(key);
                    if (!_touching.Contains(key))
                    {
                        events.Add(new KeyValuePair<Body, Body>(a, b));
                        firstPair.Add(new KeyValuePair<int, int>(ia, ib));
                    }
                }
            }
            _touching = touching;

            for (int i = 0; i < events.Count; i++)
            {
                Body a = events[i].Key, b = events[i].Value;
                Collider ca = a.Colliders[firstPair[i].Key], cb = b.Colliders[firstPair[i].Value];
                Bounds ba = a.ColliderBounds[firstPair[i].Key], bb = b.ColliderBounds[firstPair[i].Value];
                Vector3 min = Vector3.Max(ba.min, bb.min), max = Vector3.Min(ba.max, bb.max);
                Vector3 point = (min + max) * 0.5f;
                Vector3 va = a.Rb != null ? a.Rb.velocity : Vector3.zero, vb = b.Rb != null ? b.Rb.velocity : Vector3.zero;
                float ma = a.Dynamic ? a.Rb.mass : 0f, mb = b.Dynamic ? b.Rb.mass : 0f;
                float reduced = ma > 0f && mb > 0f ? ma * mb / (ma + mb) : Mathf.Max(ma, mb);
                Vector3 normal = (ba.center - bb.center).normalized;
                Send(ca, cb, a, b, point, normal, va - vb, reduced);
                Send(cb, ca, b, a, point, -normal, vb - va, reduced);
            }
        }

        /// <summary>
        /// A contact here means that two axis-aligned world boxes overlap, swept over the step for
        /// moving bodies. Unity tests the actual collider shapes instead, so a sphere near a box's
        /// corner can get OnCollisionEnter here while the real shapes are still apart.
        /// </summary>
        static bool FindOverlap(Body a, Body b, out int ia, out int ib)
        {
            for (ia = 0; ia < a.Colliders.Count; ia++)
            {
                if (!a.ColliderBounds[ia].Intersects(b.Bounds)) continue;
                for (ib = 0; ib < b.Colliders.Count; ib++)
                {
                    if (!a.ColliderBounds[ia].Intersects(b.ColliderBounds[ib])) continue;
                    if (_ignored.Count > 0 && _ignored.Contains(PairKey(a.Colliders[ia].GetInstanceID(), b.Colliders[ib].GetInstanceID()))) continue;
                    return true;
                }
            }
            ib = -1;
            return false;
        }

        static void Send(Collider self, Collider other, Body selfBody, Body otherBody, Vector3 point, Vector3 normal, Vector3 relVel, float reducedMass)
        {
            GameObject receiver = selfBody.Rb != null ? selfBody.Rb.gameObject : self.gameObject;
            if (receiver == null || !receiver.IsLive || !receiver.activeInHierarchy || other == null) return;
            var col = new Collision
            {
                _collider = other,
                _rigidbody = otherBody.Rb,
                _relativeVelocity = relVel,
                _impulse = relVel * reducedMass,
                _contacts = new[] { new ContactPoint { _point = point, _normal = normal, _this = self, _other = other } }
            };
            receiver.SendMessage("OnCollisionEnter", col, SendMessageOptions.DontRequireReceiver);
        }
    }

    // Shape maths shared by the colliders, renderers and physics.
    internal static class PhysMath
    {
        // World box around a local box: centre through the transform, extents through |rotation| and scale.
        public static Bounds TransformBounds(Transform t, Bounds local)
        {
            Quaternion r = t.rotation;
            Vector3 e = Vector3.Scale(local.extents, Abs(t.lossyScale));
            Vector3 ax = Abs(r * new Vector3(e.x, 0f, 0f)), ay = Abs(r * new Vector3(0f, e.y, 0f)), az = Abs(r * new Vector3(0f, 0f, e.z));
            return new Bounds(t.TransformPoint(local.center), (ax + ay + az) * 2f);
        }

        // Box in t's local space around a world box.
        public static Bounds InverseTransformBounds(Transform t, Bounds world)
        {
            Vector3 c = world.center, e = world.extents;
            Vector3 min = new Vector3(float.MaxValue, float.MaxValue, float.MaxValue), max = -min;
            for (int i = 0; i < 8; i++)
            {
                Vector3 p = t.InverseTransformPoint(new Vector3(c.x + ((i & 1) == 0 ? -e.x : e.x), c.y + ((i & 2) == 0 ? -e.y : e.y), c.z + ((i & 4) == 0 ? -e.z : e.z)));
                min = Vector3.Min(min, p); max = Vector3.Max(max, p);
            }
            Bounds b = new Bounds();
            b.SetMinMax(min, max);
            return b;
        }

        // Slab test against [min, max]; enter is where the ray goes in (negative when it starts inside).
        public static bool RayBox(Vector3 o, Vector3 d, Vector3 min, Vector3 max, out float enter, out int axis, out float exit)
        {
            enter = float.NegativeInfinity; exit = float.PositiveInfinity; axis = -1;
            for (int i = 0; i < 3; i++)
            {
                if (Mathf.Abs(d[i]) < 1e-12f)
                {
                    if (o[i] < min[i] || o[i] > max[i]) return false;
                    continue;
                }
                float t1 = (min[i] - o[i]) / d[i], t2 = (max[i] - o[i]) / d[i];
                if (t1 > t2) { float t = t1; t1 = t2; t2 = t; }
                if (t1 > enter) { enter = t1; axis = i; }
                if (t2 < exit) exit = t2;
                if (enter > exit) return false;
            }
            return exit >= 0f;
        }

        // Entering distance of a ray into a sphere; false when missed or when the origin is inside.
        public static bool RaySphere(Vector3 o, Vector3 d, Vector3 c, float r, out float t, out bool inside)
        {
            t = 0f;
            Vector3 w = o - c;
            float cc = w.sqrMagnitude - r * r;
            inside = cc < 0f;
            if (inside) return false;
            float b = Vector3.Dot(w, d);
            if (b > 0f) return false;
            float disc = b * b - cc;
            if (disc < 0f) return false;
            t = -b - Mathf.Sqrt(disc);
            return true;
        }

        public static Vector3 ClosestOnSegment(Vector3 p, Vector3 a, Vector3 b)
        {
            Vector3 ab = b - a;
            float l2 = ab.sqrMagnitude;
            if (l2 < 1e-12f) return a;
            return a + ab * Mathf.Clamp01(Vector3.Dot(p - a, ab) / l2);
        }

        // Entering distance of a ray into the capsule around segment a-b; false when missed or when the origin is inside.
        public static bool RayCapsule(Vector3 o, Vector3 d, Vector3 a, Vector3 b, float r, out float t, out bool inside)
        {
            t = float.PositiveInfinity;
            inside = (ClosestOnSegment(o, a, b) - o).sqrMagnitude < r * r;
            if (inside) return false;
            bool hit = false;
            Vector3 axis = b - a;
            float len = axis.magnitude;
            if (len > 1e-6f)
            {
                Vector3 u = axis / len, w = o - a;
                Vector3 dp = d - u * Vector3.Dot(d, u), wp = w - u * Vector3.Dot(w, u);
                float A = dp.sqrMagnitude, B = 2f * Vector3.Dot(dp, wp), C = wp.sqrMagnitude - r * r;
                if (A > 1e-12f)
                {
                    float disc = B * B - 4f * A * C;
                    if (disc >= 0f)
                    {
                        float tc = (-B - Mathf.Sqrt(disc)) / (2f * A);
                        float s = Vector3.Dot(w + d * tc, u);
                        if (tc >= 0f && s >= 0f && s <= len) { t = tc; hit = true; }
                    }
                }
            }
            float ts; bool ins;
            if (RaySphere(o, d, a, r, out ts, out ins) && ts < t) { t = ts; hit = true; }
            if (RaySphere(o, d, b, r, out ts, out ins) && ts < t) { t = ts; hit = true; }
            return hit;
        }

        // Ray against triangle (Moller-Trumbore); t along d.
        public static bool RayTriangle(Vector3 o, Vector3 d, Vector3 a, Vector3 b, Vector3 c, out float t, out float u, out float v)
        {
            t = u = v = 0f;
            Vector3 e1 = b - a, e2 = c - a, p = Vector3.Cross(d, e2);
            float det = Vector3.Dot(e1, p);
            if (Mathf.Abs(det) < 1e-12f) return false;
            float inv = 1f / det;
            Vector3 s = o - a;
            u = Vector3.Dot(s, p) * inv;
            if (u < 0f || u > 1f) return false;
            Vector3 q = Vector3.Cross(s, e1);
            v = Vector3.Dot(d, q) * inv;
            if (v < 0f || u + v > 1f) return false;
            t = Vector3.Dot(e2, q) * inv;
            return t >= 0f;
        }

        public static Vector3 ClosestOnTriangle(Vector3 p, Vector3 a, Vector3 b, Vector3 c)
        {
            Vector3 ab = b - a, ac = c - a, ap = p - a;
            float d1 = Vector3.Dot(ab, ap), d2 = Vector3.Dot(ac, ap);
            if (d1 <= 0f && d2 <= 0f) return a;
            Vector3 bp = p - b;
            float d3 = Vector3.Dot(ab, bp), d4 = Vector3.Dot(ac, bp);
            if (d3 >= 0f && d4 <= d3) return b;
            float vc = d1 * d4 - d3 * d2;
            if (vc <= 0f && d1 >= 0f && d3 <= 0f) return a + ab * (d1 / (d1 - d3));
            Vector3 cp = p - c;
            float d5 = Vector3.Dot(ab, cp), d6 = Vector3.Dot(ac, cp);
            if (d6 >= 0f && d5 <= d6) return c;
            float vb = d5 * d2 - d1 * d6;
            if (vb <= 0f && d2 >= 0f && d6 <= 0f) return a + ac * (d2 / (d2 - d6));
            float va = d3 * d6 - d5 * d4;
            if (va <= 0f && (d4 - d3) >= 0f && (d5 - d6) >= 0f) return b + (c - b) * ((d4 - d3) / ((d4 - d3) + (d5 - d6)));
            float denom = 1f / (va + vb + vc);
            return a + ab * (vb * denom) + ac * (vc * denom);
        }

        public static Vector3 Abs(Vector3 v) { return new Vector3(Mathf.Abs(v.x), Mathf.Abs(v.y), Mathf.Abs(v.z)); }
    }
}
