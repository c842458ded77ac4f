// Stand-in for UnityEngine.Random: a real seeded xorshift128 generator with Unity's ranges (float max inclusive, int max exclusive).
using System;

namespace UnityEngine
{
    public static class Random
    {
        struct State
        {
            public uint s0, s1, s2, s3;
        }

        static State s_State = Seeded(Environment.TickCount ^ Guid.NewGuid().GetHashCode());

        static State Seeded(int seed)
        {
            var st = new State();
            st.s0 = (uint)seed;
            st.s1 = st.s0 * 1812433253u + 1u;
            st.s2 = st.s1 * 1812433253u + 1u;
            st.s3 = st.s2 * 1812433253u + 1u;
            return st;
        }

        static uint Next()
        {
            uint t = s_State.s0 ^ (s_State.s0 << 11);
            s_State.s0 = s_State.s1;
            s_State.s1 = s_State.s2;
            s_State.s2 = s_State.s3;
            s_State.s3 = s_State.s3 ^ (s_State.s3 >> 19) ^ t ^ (t >> 8);
            return s_State.s3;
        }

        public static void InitState(int seed) { s_State = Seeded(seed); }

        // In [0, 1], both ends included.
        public static float value { get { return (Next() & 0x7FFFFFu) / 8388607f; } }

        public static float Range(float minInclusive, float maxInclusive) { return minInclusive + (maxInclusive - minInclusive) * value; }
        public static int Range(int minInclusive, int maxExclusive)
        {
            if (minInclusive < maxExclusive) return (int)(minInclusive + (long)(Next() % (uint)((long)maxExclusive - minInclusive)));
            if (minInclusive > maxExclusive) return (int)(minInclusive - (long)(Next() % (uint)((long)minInclusive - maxExclusive)));
            return minInclusive;
        }

        public static Vector2 insideUnitCircle
        {
            get
            {
                float angle = value * Mathf.PI * 2f, r = MathF.Sqrt(value);
                return new Vector2(MathF.Cos(angle) * r, MathF.Sin(angle) * r);
            }
        }
        public static Vector3 onUnitSphere
        {
            get
            {
                float z = Range(-1f, 1f), angle = value * Mathf.PI * 2f, r = MathF.Sqrt(MathF.Max(0f, 1f - z * z));
                return new Vector3(MathF.Cos(angle) * r, MathF.Sin(angle) * r, z);
            }
        }
        public static Vector3 insideUnitSphere { get { return onUnitSphere * MathF.Cbrt(value); } }
    }
}
