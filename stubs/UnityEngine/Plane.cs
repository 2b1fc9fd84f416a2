// Stand-in for the Unity engine: Plane (unit normal and distance from the origin), written from the game's calls.
using System;

namespace UnityEngine
{
    public struct Plane
    {
        Vector3 _normal;
        float _distance;

        public Plane(Vector3 inNormal, Vector3 inPoint) { _normal = inNormal.normalized; _distance = -Vector3.Dot(_normal, inPoint); }
        public Plane(Vector3 a, Vector3 b, Vector3 c) { _normal = Vector3.Cross(b - a, c - a).normalized; _distance = -Vector3.Dot(_normal, a); }

        public Vector3 normal { get => _normal; set => _normal = value; }

        // False when parallel (enter = 0) or when the plane is behind the ray (enter negative).
        public bool Raycast(Ray ray, out float enter)
        {
            float vdot = Vector3.Dot(ray.direction, _normal);
            float ndot = -Vector3.Dot(ray.origin, _normal) - _distance;
            if (Mathf.Approximately(vdot, 0f)) { enter = 0f; return false; }
            enter = ndot / vdot;
            return enter > 0f;
        }

        public override string ToString() => "(normal:" + _normal.ToString() + ", distance:" + _distance.ToString("F1", System.Globalization.CultureInfo.InvariantCulture) + ")";
    }
}
