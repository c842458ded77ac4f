// Stand-in for UnityEngine.BoundsInt: a real integer box (position and size) as Unity defines it.
using System;
using System.Collections.Generic;

namespace UnityEngine
{
    [Serializable]
    public struct BoundsInt : IEquatable<BoundsInt>
    {
        Vector3Int m_Position;
        Vector3Int m_Size;

        public BoundsInt(int xMin, int yMin, int zMin, int sizeX, int sizeY, int sizeZ)
        {
            m_Position = new Vector3Int(xMin, yMin, zMin);
            m_Size = new Vector3Int(sizeX, sizeY, sizeZ);
        }
        public BoundsInt(Vector3Int position, Vector3Int size) { m_Position = position; m_Size = size; }

        public int x { get { return m_Position.x; } set { m_Position.x = value; } }
        public int y { get { return m_Position.y; } set { m_Position.y = value; } }
        public int z { get { return m_Position.z; } set { m_Position.z = value; } }
        public Vector3Int position { get { return m_Position; } set { m_Position = value; } }
        public Vector3Int size { get { return m_Size; } set { m_Size = value; } }
        public Vector3 center { get { return new Vector3(x + m_Size.x / 2f, y + m_Size.y / 2f, z + m_Size.z / 2f); } }

        public int xMin { get { return Math.Min(m_Position.x, m_Position.x + m_Size.x); } set { int oldMax = xMax; m_Position.x = value; m_Size.x = oldMax - value; } }
        public int yMin { get { return Math.Min(m_Position.y, m_Position.y + m_Size.y); } set { int oldMax = yMax; m_Position.y = value; m_Size.y = oldMax - value; } }
        public int zMin { get { return Math.Min(m_Position.z, m_Position.z + m_Size.z); } set { int oldMax = zMax; m_Position.z = value; m_Size.z = oldMax - value; } }
        public int xMax { get { return Math.Max(m_Position.x, m_Position.x + m_Size.x); } set { m_Size.x = value - m_Position.x; } }
        public int yMax { get { return Math.Max(m_Position.y, m_Position.y + m_Size.y); } set { m_Size.y = value - m_Position.y; } }
        public int zMax { get { return Math.Max(m_Position.z, m_Position.z + m_Size.z); } set { m_Size.z = value - m_Position.z; } }
        public Vector3Int min { get { return new Vector3Int(xMin, yMin, zMin); } set { xMin = value.x; yMin = value.y; zMin = value.z; } }
        public Vector3Int max { get { return new Vector3Int(xMax, yMax, zMax); } set { xMax = value.x; yMax = value.y; zMax = value.z; } }

        public void SetMinMax(Vector3Int minPosition, Vector3Int maxPosition) { m_Position = minPosition; m_Size = maxPosition - minPosition; }
        public bool Contains(Vector3Int p)
        {
            return p.x >= xMin && p.y >= yMin && p.z >= zMin && p.x < xMax && p.y < yMax && p.z < zMax;
        }

        // Every cell inside, x fastest, then y, then z.
        public IEnumerable<Vector3Int> allPositionsWithin
        {
            get
            {
                Vector3Int lo = min, hi = max;
                for (int k = lo.z; k < hi.z; k++)
                    for (int j = lo.y; j < hi.y; j++)
                        for (int i = lo.x; i < hi.x; i++)
                            yield return new Vector3Int(i, j, k);
            }
        }

        public static bool operator ==(BoundsInt lhs, BoundsInt rhs) { return lhs.m_Position == rhs.m_Position && lhs.m_Size == rhs.m_Size; }
        public static bool operator !=(BoundsInt lhs, BoundsInt rhs) { return !(lhs == rhs); }

        public override bool Equals(object other) { return other is BoundsInt b && Equals(b); }
        public bool Equals(BoundsInt other) { return this == other; }
        public override int GetHashCode() { return HashCode.Combine(m_Position, m_Size); }
        public override string ToString() { return "Position: " + m_Position + ", Size: " + m_Size; }
    }
}
