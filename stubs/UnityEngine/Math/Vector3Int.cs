// Stand-in for UnityEngine.Vector3Int: real integer 3D vector maths as Unity defines it.
using System;
using System.Globalization;

namespace UnityEngine
{
    /// <summary>
    /// Lacks Unity's FloorToInt, CeilToInt, RoundToInt, Clamp and Scale, so calls to them will not
    /// compile against this stub.
    /// </summary>
    [Serializable]
    public struct Vector3Int : IEquatable<Vector3Int>, IFormattable
    {
        /// <summary>
        /// These are public fields here, while in Unity x, y and z are properties over private
        /// fields, so passing one by ref compiles only against this stub.
        /// </summary>
        public int x;
        public int y;
        public int z;

        public Vector3Int(int x, int y) { this.x = x; this.y = y; z = 0; }
        public Vector3Int(int x, int y, int z) { this.x = x; this.y = y; this.z = z; }

        public int this[int index]
        {
            get
            {
                switch (index)
                {
                    case 0: return x;
                    case 1: return y;
                    case 2: return z;
                    default: throw new IndexOutOfRangeException("Invalid Vector3Int index addressed: " + index + "!");
                }
            }
            set
            {
                switch (index)
                {
                    case 0: x = value; break;
                    case 1: y = value; break;
                    case 2: z = value; break;
                    default: throw new IndexOutOfRangeException("Invalid Vector3Int index addressed: " + index + "!");
                }
            }
        }

        public static Vector3Int zero { get { return new Vector3Int(0, 0, 0); } }
        public static Vector3Int one { get { return new Vector3Int(1, 1, 1); } }
        public static Vector3Int up { get { return new Vector3Int(0, 1, 0); } }
        public static Vector3Int down { get { return new Vector3Int(0, -1, 0); } }
        public static Vector3Int left { get { return new Vector3Int(-1, 0, 0); } }
        public static Vector3Int right { get { return new Vector3Int(1, 0, 0); } }
        public static Vector3Int forward { get { return new Vector3Int(0, 0, 1); } }
        public static Vector3Int back { get { return new Vector3Int(0, 0, -1); } }

        public float magnitude { get { return MathF.Sqrt(x * x + y * y + z * z); } }
        public int sqrMagnitude { get { return x * x + y * y + z * z; } }

        public void Set(int x, int y, int z) { this.x = x; this.y = y; this.z = z; }

        public static float Distance(Vector3Int a, Vector3Int b) { return (a - b).magnitude; }
        public static Vector3Int Min(Vector3Int a, Vector3Int b) { return new Vector3Int(Math.Min(a.x, b.x), Math.Min(a.y, b.y), Math.Min(a.z, b.z)); }
        public static Vector3Int Max(Vector3Int a, Vector3Int b) { return new Vector3Int(Math.Max(a.x, b.x), Math.Max(a.y, b.y), Math.Max(a.z, b.z)); }

        public static Vector3Int operator -(Vector3Int v) { return new Vector3Int(-v.x, -v.y, -v.z); }
        public static Vector3Int operator +(Vector3Int a, Vector3Int b) { return new Vector3Int(a.x + b.x, a.y + b.y, a.z + b.z); }
        public static Vector3Int operator -(Vector3Int a, Vector3Int b) { return new Vector3Int(a.x - b.x, a.y - b.y, a.z - b.z); }
        public static Vector3Int operator *(Vector3Int a, Vector3Int b) { return new Vector3Int(a.x * b.x, a.y * b.y, a.z * b.z); }
        public static Vector3Int operator *(int a, Vector3Int b) { return new Vector3Int(a * b.x, a * b.y, a * b.z); }
        public static Vector3Int operator *(Vector3Int a, int b) { return new Vector3Int(a.x * b, a.y * b, a.z * b); }
        public static Vector3Int operator /(Vector3Int a, int b) { return new Vector3Int(a.x / b, a.y / b, a.z / b); }
        public static bool operator ==(Vector3Int lhs, Vector3Int rhs) { return lhs.x == rhs.x && lhs.y == rhs.y && lhs.z == rhs.z; }
        public static bool operator !=(Vector3Int lhs, Vector3Int rhs) { return !(lhs == rhs); }
        public static implicit operator Vector3(Vector3Int v) { return new Vector3(v.x, v.y, v.z); }
        public static explicit operator Vector2Int(Vector3Int v) { return new Vector2Int(v.x, v.y); }

        public override bool Equals(object other) { return other is Vector3Int v && Equals(v); }
        public bool Equals(Vector3Int other) { return this == other; }
        /// <summary>
        /// System.HashCode is seeded once per process, so this hash changes from run to run, unlike
        /// Unity's fixed formula over the three ints.
        /// </summary>
        public override int GetHashCode() { return HashCode.Combine(x, y, z); }
        public override string ToString() { return ToString(null, null); }
        public string ToString(string format) { return ToString(format, null); }
        public string ToString(string format, IFormatProvider formatProvider)
        {
            if (formatProvider == null) formatProvider = CultureInfo.InvariantCulture.NumberFormat;
            return "(" + x.ToString(format, formatProvider) + ", " + y.ToString(format, formatProvider) + ", " + z.ToString(format, formatProvider) + ")";
        }
    }
}
