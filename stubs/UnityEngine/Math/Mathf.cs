// Stand-in for UnityEngine.Mathf: real float maths as Unity defines it.
using System;

namespace UnityEngine
{
    public static class Mathf
    {
        public const float PI = MathF.PI;
        public const float Infinity = float.PositiveInfinity;
        public const float NegativeInfinity = float.NegativeInfinity;
        public const float Deg2Rad = PI * 2f / 360f;
        public const float Rad2Deg = 1f / Deg2Rad;
        public static readonly float Epsilon = float.Epsilon;

        public static float Sin(float f) { return MathF.Sin(f); }
        public static float Cos(float f) { return MathF.Cos(f); }
        public static float Tan(float f) { return MathF.Tan(f); }
        public static float Asin(float f) { return MathF.Asin(f); }
        public static float Acos(float f) { return MathF.Acos(f); }
        public static float Atan(float f) { return MathF.Atan(f); }
        public static float Atan2(float y, float x) { return MathF.Atan2(y, x); }
        public static float Sqrt(float f) { return MathF.Sqrt(f); }
        public static float Pow(float f, float p) { return MathF.Pow(f, p); }
        public static float Exp(float p) { return MathF.Exp(p); }
        public static float Log(float f) { return MathF.Log(f); }
        public static float Log(float f, float p) { return MathF.Log(f, p); }
        public static float Log10(float f) { return MathF.Log10(f); }

        public static float Abs(float f) { return Math.Abs(f); }
        public static int Abs(int value) { return Math.Abs(value); }
        public static float Min(float a, float b) { return a < b ? a : b; }
        public static int Min(int a, int b) { return a < b ? a : b; }
        public static float Min(params float[] values)
        {
            if (values.Length == 0) return 0f;
            float m = values[0];
            for (int i = 1; i < values.Length; i++) if (values[i] < m) m = values[i];
            return m;
        }
        public static int Min(params int[] values)
        {
            if (values.Length == 0) return 0;
            int m = values[0];
            for (int i = 1; i < values.Length; i++) if (values[i] < m) m = values[i];
            return m;
        }
        public static float Max(float a, float b) { return a > b ? a : b; }
        public static int Max(int a, int b) { return a > b ? a : b; }
        public static float Max(params float[] values)
        {
            if (values.Length == 0) return 0f;
            float m = values[0];
            for (int i = 1; i < values.Length; i++) if (values[i] > m) m = values[i];
            return m;
        }
        public static int Max(params int[] values)
        {
            if (values.Length == 0) return 0;
            int m = values[0];
            for (int i = 1; i < values.Length; i++) if (values[i] > m) m = values[i];
            return m;
        }

        // Unity rounds half to even (System.Math.Round's default).
        public static float Round(float f) { return MathF.Round(f); }
        public static float Floor(float f) { return MathF.Floor(f); }
        public static float Ceil(float f) { return MathF.Ceiling(f); }
        public static int RoundToInt(float f) { return (int)MathF.Round(f); }
        public static int FloorToInt(float f) { return (int)MathF.Floor(f); }
        public static int CeilToInt(float f) { return (int)MathF.Ceiling(f); }
        public static float Sign(float f) { return f >= 0f ? 1f : -1f; }

        public static float Clamp(float value, float min, float max)
        {
            if (value < min) value = min;
            else if (value > max) value = max;
            return value;
        }
        public static int Clamp(int value, int min, int max)
        {
            if (value < min) value = min;
            else if (value > max) value = max;
            return value;
        }
        public static float Clamp01(float value) { return value < 0f ? 0f : value > 1f ? 1f : value; }

        public static float Lerp(float a, float b, float t) { return a + (b - a) * Clamp01(t); }
        public static float LerpUnclamped(float a, float b, float t) { return a + (b - a) * t; }
        public static float LerpAngle(float a, float b, float t)
        {
            float delta = Repeat(b - a, 360f);
            if (delta > 180f) delta -= 360f;
            return a + delta * Clamp01(t);
        }
        public static float InverseLerp(float a, float b, float value) { return a != b ? Clamp01((value - a) / (b - a)) : 0f; }
        public static float MoveTowards(float current, float target, float maxDelta)
        {
            if (Abs(target - current) <= maxDelta) return target;
            return current + Sign(target - current) * maxDelta;
        }
        public static float SmoothStep(float from, float to, float t)
        {
            t = Clamp01(t);
            t = -2f * t * t * t + 3f * t * t;
            return to * t + from * (1f - t);
        }
        public static float SmoothDamp(float current, float target, ref float currentVelocity, float smoothTime)
        {
            return SmoothDamp(current, target, ref currentVelocity, smoothTime, Infinity, Time.deltaTime);
        }
        public static float SmoothDamp(float current, float target, ref float currentVelocity, float smoothTime, float maxSpeed)
        {
            return SmoothDamp(current, target, ref currentVelocity, smoothTime, maxSpeed, Time.deltaTime);
        }
        // Critically damped spring, integrated with the usual exp approximation.
        public static float SmoothDamp(float current, float target, ref float currentVelocity, float smoothTime, float maxSpeed, float deltaTime)
        {
            smoothTime = Max(0.0001f, smoothTime);
            float omega = 2f / smoothTime;
            float x = omega * deltaTime;
            float decay = 1f / (1f + x + 0.48f * x * x + 0.235f * x * x * x);
            float goal = target;
            float maxChange = maxSpeed * smoothTime;
            float change = Clamp(current - target, -maxChange, maxChange);
            target = current - change;
            float temp = (currentVelocity + omega * change) * deltaTime;
            currentVelocity = (currentVelocity - omega * temp) * decay;
            float result = target + (change + temp) * decay;
            if (goal - current > 0f == result > goal)
            {
                result = goal;
                // With zero deltaTime this stub sets the velocity to zero, whereas Unity divides
                // by deltaTime unchecked and so gets 0/0, which is NaN, once the result has been
                // snapped to the goal.
                currentVelocity = deltaTime > 0f ? (result - goal) / deltaTime : 0f;
            }
            return result;
        }
        public static float Repeat(float t, float length) { return Clamp(t - Floor(t / length) * length, 0f, length); }
        public static float PingPong(float t, float length)
        {
            t = Repeat(t, length * 2f);
            return length - Abs(t - length);
        }
        public static float DeltaAngle(float current, float target)
        {
            float delta = Repeat(target - current, 360f);
            if (delta > 180f) delta -= 360f;
            return delta;
        }
        public static bool Approximately(float a, float b)
        {
            return Abs(b - a) < Max(0.000001f * Max(Abs(a), Abs(b)), Epsilon * 8f);
        }

        // 2D gradient noise (Perlin style) mapped to [0,1]; 0.5 at integer lattice points.
        static readonly byte[] perm = BuildPermutation();
        static byte[] BuildPermutation()
        {
            var p = new byte[512];
            var rng = new System.Random(1990);
            var order = new byte[256];
            for (int i = 0; i < 256; i++) order[i] = (byte)i;
            for (int i = 255; i > 0; i--)
            {
                int j = rng.Next(i + 1);
                byte t = order[i]; order[i] = order[j]; order[j] = t;
            }
            for (int i = 0; i < 512; i++) p[i] = order[i & 255];
            return p;
        }
        static float Fade(float t) { return t * t * t * (t * (t * 6f - 15f) + 10f); }
        static float Grad(int hash, float x, float y)
        {
            switch (hash & 7)
            {
                case 0: return x + y;
                case 1: return -x + y;
                case 2: return x - y;
                case 3: return -x - y;
                case 4: return x;
                case 5: return -x;
                case 6: return y;
                default: return -y;
            }
        }
        public static float PerlinNoise(float x, float y)
        {
            float fx = MathF.Floor(x), fy = MathF.Floor(y);
            int xi = (int)((long)fx & 255), yi = (int)((long)fy & 255);
            x -= fx; y -= fy;
            float u = Fade(x), v = Fade(y);
            int aa = perm[perm[xi] + yi], ab = perm[perm[xi] + yi + 1];
            int ba = perm[perm[xi + 1] + yi], bb = perm[perm[xi + 1] + yi + 1];
            float n0 = LerpUnclamped(Grad(aa, x, y), Grad(ba, x - 1f, y), u);
            float n1 = LerpUnclamped(Grad(ab, x, y - 1f), Grad(bb, x - 1f, y - 1f), u);
            // Clamped to [0,1] here, whereas Unity documents that its PerlinNoise may return
            // values slightly below 0 or above 1.
            return Clamp01((LerpUnclamped(n0, n1, v) + 1f) * 0.5f);
        }
    }
}
