// Stand-in for the Unity engine: Ray (origin and unit direction), written from the game's calls.
using System;

namespace UnityEngine
{
    public struct Ray : IFormattable
    {
        Vector3 _origin, _direction;

        public Ray(Vector3 origin, Vector3 direction) { _origin = origin; _direction = direction.normalized; }

        public Vector3 origin { get => _origin; set => _origin = value; }
        public Vector3 direction { get => _direction; set => _direction = value.normalized; }
        public Vector3 GetPoint(float distance) => _origin + _direction * distance;

        public override string ToString() => ToString(null, null);
        public string ToString(string format, IFormatProvider provider)
            => "Origin: " + _origin.ToString(format, provider) + ", Dir: " + _direction.ToString(format, provider);
    }
}
