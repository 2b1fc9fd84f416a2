// Stand-in for the Unity engine: Random (seeded xorshift128 generator with a storable State), written from the game's calls.
using System;

namespace UnityEngine
{
    /// <summary>
    /// Keeps one shared xorshift128 state that InitState and the state property replace; value,
    /// both Range overloads and onUnitSphere all draw from it, so any call order shifts every later
    /// result.
    /// </summary>
    public static class Random
    {
        [Serializable]
        public struct State
        {
            internal int s0, s1, s2, s3;
        }

        static State _state = Seeded(0);

        public static State state { get => _state; set => _state = value; }

        public static void InitState(int seed) { _state = Seeded(seed); }

        static State Seeded(int seed)
        {
            State s;
            s.s0 = seed;
            s.s1 = (int)(1812433253u * (uint)s.s0 + 1u);
            s.s2 = (int)(1812433253u * (uint)s.s1 + 1u);
            s.s3 = (int)(1812433253u * (uint)s.s2 + 1u);
            return s;
        }

        static uint NextUInt()
        {
            // An all-zero state would only ever yield zeros; seed it instead.
            if ((_state.s0 | _state.s1 | _state.s2 | _state.s3) == 0) _state = Seeded(0);
            uint t = (uint)_state.s0;
            t ^= t << 11;
            t ^= t >> 8;
            uint w = (uint)_state.s3;
            _state.s0 = _state.s1;
            _state.s1 = _state.s2;
            _state.s2 = _state.s3;
            w = w ^ (w >> 19) ^ t;
            _state.s3 = (int)w;
            return w;
        }

        // 0..1 inclusive.
        public static float value => (NextUInt() & 0x7FFFFFu) / 8388607f;

        // Both ends inclusive.
        public static float Range(float minInclusive, float maxInclusive)
        {
            float t = value;
            return minInclusive + (maxInclusive - minInclusive) * t;
        }

        // Max exclusive (when min > max the range is (max, min]).
        public static int Range(int minInclusive, int maxExclusive)
        {
            if (minInclusive == maxExclusive) return minInclusive;
            if (minInclusive < maxExclusive)
                return (int)(minInclusive + (long)(NextUInt() % (ulong)((long)maxExclusive - minInclusive)));
            return (int)(minInclusive - (long)(NextUInt() % (ulong)((long)minInclusive - maxExclusive)));
        }

        public static Vector3 onUnitSphere
        {
            get
            {
                float z = Range(-1f, 1f);
                float phi = Range(0f, 2f * Mathf.PI);
                float r = Mathf.Sqrt(Math.Max(0f, 1f - z * z));
                return new Vector3(r * Mathf.Cos(phi), r * Mathf.Sin(phi), z);
            }
        }
    }
}
