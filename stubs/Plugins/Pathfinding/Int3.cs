// Stand-in for A* Pathfinding's Int3: node positions in integer millimetres (1000 units a world unit).
using UnityEngine;

namespace Pathfinding
{
    public struct Int3
    {
        public const int Precision = 1000;
        public int x, y, z;

        public Int3(int x, int y, int z) { this.x = x; this.y = y; this.z = z; }

        public static explicit operator Vector3(Int3 p) { return new Vector3(p.x / (float)Precision, p.y / (float)Precision, p.z / (float)Precision); }
        public static explicit operator Int3(Vector3 v) { return new Int3(Mathf.RoundToInt(v.x * Precision), Mathf.RoundToInt(v.y * Precision), Mathf.RoundToInt(v.z * Precision)); }
    }
}
