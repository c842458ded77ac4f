// Stand-in for A* Pathfinding's GridGraph: a grid of square nodes laid out by center, rotation, node size
// and size. Scanning marks a node unwalkable where a 2D collider on the collision mask covers it (the
// node's centre for ColliderType.Ray, else its circle) and applies the texture data; the search moves
// between the 8 neighbours, a diagonal needing one of its two sides open, as A*'s cutCorners does.
using System;
using System.Collections.Generic;
using UnityEngine;

namespace Pathfinding
{
    public enum ColliderType { Sphere = 0, Capsule = 1, Ray = 2 }

    [Serializable]
    public class GraphCollision
    {
        public ColliderType type = ColliderType.Capsule;
        public float diameter = 1f;
        public LayerMask mask;
        public bool use2D;
        public bool collisionCheck = true;

        internal bool Check(Vector3 position, float nodeSize)
        {
            if (!collisionCheck) return true;
            // Always 2D physics here and use2D is ignored; A*'s GraphCollision uses 3D physics
            // unless use2D is set, and also casts rays to find each node's height.
            if (type == ColliderType.Ray) return Physics2D.OverlapPointAll(position, mask).Length == 0;
            return Physics2D.OverlapCircle(position, diameter * nodeSize * 0.5f, mask) == null;
        }
    }

    public class GridGraph : NavGraph
    {
        public class TextureData
        {
            public enum ChannelUse { None = 0, Penalty = 1, Position = 2, WalkablePenalty = 3 }

            public bool enabled;
            public Texture2D source;
            public ChannelUse[] channels = new ChannelUse[3];
            public float[] factors = { 1f, 1f, 1f };

            // Pixel (x, z) belongs to node (x, z); WalkablePenalty makes a zero channel unwalkable.
            internal Color32[] Read() { return enabled && source != null ? source.GetPixels32() : null; }
            /// <summary>
            /// Only Penalty and WalkablePenalty act here; in A*, a Position channel also sets the
            /// node's height, which this stub ignores.
            /// </summary>
            internal void Apply(GraphNode node, Color32[] data)
            {
                if (data == null || node.X >= source.width || node.Z >= source.height) return;
                Color32 c = data[node.Z * source.width + node.X];
                int[] values = { c.r, c.g, c.b };
                for (int i = 0; i < 3; i++)
                {
                    int v = values[i];
                    if (channels[i] == ChannelUse.Penalty) node.Penalty += (uint)Mathf.RoundToInt(v * factors[i]);
                    else if (channels[i] == ChannelUse.WalkablePenalty)
                    {
                        if (v == 0) node.Walkable = false;
                        else node.Penalty += (uint)Mathf.RoundToInt((v - 1) * factors[i]);
                    }
                }
            }
        }

        static uint s_NextArea;
        float m_NodeSize = 1f;
        Vector2 m_UnclampedSize = new Vector2(10f, 10f);
        GraphNode[] m_Nodes = new GraphNode[0];
        int m_NodesWidth, m_NodesDepth;

        public Vector3 center;
        public Vector3 rotation;
        /// <summary>
        /// Never read in this stub; A*'s GridGraph erodes that many rings of walkable nodes next to
        /// unwalkable ones after a scan.
        /// </summary>
        public int erodeIterations;
        public GraphCollision collision = new GraphCollision();
        public TextureData textureData = new TextureData();

        public GridGraph() { UpdateDimensions(); }

        public float nodeSize { get { return m_NodeSize; } set { m_NodeSize = value; UpdateDimensions(); } }
        public Vector2 unclampedSize { get { return m_UnclampedSize; } set { m_UnclampedSize = value; UpdateDimensions(); } }
        public int width { get; private set; }
        public int depth { get; private set; }
        public Vector2 size { get { return new Vector2(width * m_NodeSize, depth * m_NodeSize); } }

        void UpdateDimensions()
        {
            width = m_NodeSize > 0f ? Mathf.Max(0, Mathf.FloorToInt(m_UnclampedSize.x / m_NodeSize + 0.0001f)) : 0;
            depth = m_NodeSize > 0f ? Mathf.Max(0, Mathf.FloorToInt(m_UnclampedSize.y / m_NodeSize + 0.0001f)) : 0;
        }

        // Graph space: x and z count nodes from the graph's corner; y is height above the plane.
        Quaternion Rotation { get { return Quaternion.Euler(rotation); } }
        Vector3 ToWorld(float gx, float gz) { return center + Rotation * new Vector3((gx - m_NodesWidth * 0.5f) * m_NodeSize, 0f, (gz - m_NodesDepth * 0.5f) * m_NodeSize); }
        Vector3 ToGraph(Vector3 world)
        {
            var v = Quaternion.Inverse(Rotation) * (world - center);
            return new Vector3(v.x / m_NodeSize + m_NodesWidth * 0.5f, v.y / m_NodeSize, v.z / m_NodeSize + m_NodesDepth * 0.5f);
        }

        GraphNode Node(int x, int z) { return x >= 0 && z >= 0 && x < m_NodesWidth && z < m_NodesDepth ? m_Nodes[z * m_NodesWidth + x] : null; }
        internal override IEnumerable<GraphNode> Nodes { get { return m_Nodes; } }

        internal override void ScanInternal()
        {
            m_NodesWidth = width; m_NodesDepth = depth;
            m_Nodes = new GraphNode[m_NodesWidth * m_NodesDepth];
            var texture = textureData.Read();
            for (int z = 0; z < m_NodesDepth; z++)
                for (int x = 0; x < m_NodesWidth; x++)
                {
                    var n = m_Nodes[z * m_NodesWidth + x] = new GraphNode(this, x, z);
                    n.position = (Int3)ToWorld(x + 0.5f, z + 0.5f);
                    Recalculate(n, texture);
                }
            FloodFillAreas();
        }

        void Recalculate(GraphNode n, Color32[] texture)
        {
            n.Penalty = 0;
            n.Walkable = collision.Check((Vector3)n.position, m_NodeSize);
            textureData.Apply(n, texture);
        }

        internal override void UpdateArea(Bounds bounds)
        {
            float margin = (collision.diameter * 0.5f + 1f) * m_NodeSize;
            bounds.Expand(new Vector3(margin, margin, margin) * 2f);
            var texture = textureData.Read();
            foreach (var n in NodesIn(bounds)) Recalculate(n, texture);
            FloodFillAreas();
        }

        IEnumerable<GraphNode> NodesIn(Bounds b)
        {
            float minX = float.MaxValue, maxX = float.MinValue, minZ = float.MaxValue, maxZ = float.MinValue;
            for (int i = 0; i < 8; i++)
            {
                var corner = new Vector3((i & 1) == 0 ? b.min.x : b.max.x, (i & 2) == 0 ? b.min.y : b.max.y, (i & 4) == 0 ? b.min.z : b.max.z);
                var g = ToGraph(corner);
                minX = Mathf.Min(minX, g.x); maxX = Mathf.Max(maxX, g.x); minZ = Mathf.Min(minZ, g.z); maxZ = Mathf.Max(maxZ, g.z);
            }
            int x0 = Mathf.Max(0, Mathf.FloorToInt(minX - 0.5f)), x1 = Mathf.Min(m_NodesWidth - 1, Mathf.CeilToInt(maxX - 0.5f));
            int z0 = Mathf.Max(0, Mathf.FloorToInt(minZ - 0.5f)), z1 = Mathf.Min(m_NodesDepth - 1, Mathf.CeilToInt(maxZ - 0.5f));
            for (int z = z0; z <= z1; z++)
                for (int x = x0; x <= x1; x++)
                    if (x + 0.5f >= minX && x + 0.5f <= maxX && z + 0.5f >= minZ && z + 0.5f <= maxZ) yield return m_Nodes[z * m_NodesWidth + x];
        }

        public List<GraphNode> GetNodesInRegion(Bounds bounds) { return new List<GraphNode>(NodesIn(bounds)); }

        public override NNInfo GetNearest(Vector3 position, NNConstraint constraint)
        {
            if (m_Nodes.Length == 0) return new NNInfo(null, position);
            var g = ToGraph(position);
            GraphNode best = Node(Mathf.Clamp(Mathf.FloorToInt(g.x), 0, m_NodesWidth - 1), Mathf.Clamp(Mathf.FloorToInt(g.z), 0, m_NodesDepth - 1));
            if (constraint != null && !constraint.Suitable(best))
            {
                best = null;
                float bestDist = float.MaxValue;
                // Every node is scanned with no distance limit; A* searches outward from the point
                // and returns no node beyond its max nearest-node distance.
                foreach (var n in m_Nodes)
                {
                    if (!constraint.Suitable(n)) continue;
                    float dx = Mathf.Clamp(g.x, n.X, n.X + 1) - g.x, dz = Mathf.Clamp(g.z, n.Z, n.Z + 1) - g.z;
                    float d = dx * dx + dz * dz;
                    if (d < bestDist) { bestDist = d; best = n; }
                }
                if (best == null) return new NNInfo(null, position);
            }
            return new NNInfo(best, ToWorld(Mathf.Clamp(g.x, best.X, best.X + 1), Mathf.Clamp(g.z, best.Z, best.Z + 1)));
        }

        // ---- connectivity and search ----
        static readonly int[] s_Dx = { 1, 0, -1, 0, 1, -1, -1, 1 };
        static readonly int[] s_Dz = { 0, 1, 0, -1, 1, 1, -1, -1 };

        IEnumerable<GraphNode> Neighbours(GraphNode n)
        {
            for (int i = 0; i < 8; i++)
            {
                var m = Node(n.X + s_Dx[i], n.Z + s_Dz[i]);
                if (m == null || !m.Walkable) continue;
                if (i >= 4)
                {
                    var a = Node(n.X + s_Dx[i], n.Z);
                    var b = Node(n.X, n.Z + s_Dz[i]);
                    if (!(a != null && a.Walkable) && !(b != null && b.Walkable)) continue;
                }
                yield return m;
            }
        }

        void FloodFillAreas()
        {
            foreach (var n in m_Nodes) n.Area = 0;
            var stack = new Stack<GraphNode>();
            foreach (var n in m_Nodes)
            {
                if (!n.Walkable || n.Area != 0) continue;
                uint area = ++s_NextArea;
                n.Area = area;
                stack.Push(n);
                while (stack.Count > 0)
                    foreach (var m in Neighbours(stack.Pop()))
                        if (m.Area == 0) { m.Area = area; stack.Push(m); }
            }
        }

        static long Distance(GraphNode a, GraphNode b)
        {
            double dx = a.position.x - b.position.x, dy = a.position.y - b.position.y, dz = a.position.z - b.position.z;
            return (long)Math.Round(Math.Sqrt(dx * dx + dy * dy + dz * dz));
        }

        // A* from start to end over walkable nodes; the cost of a step is its length plus the entered node's penalty.
        internal List<GraphNode> Search(GraphNode start, GraphNode end)
        {
            var cost = new Dictionary<GraphNode, long> { [start] = 0 };
            var parent = new Dictionary<GraphNode, GraphNode>();
            var closed = new HashSet<GraphNode>();
            var open = new PriorityQueue<GraphNode, long>();
            open.Enqueue(start, Distance(start, end));
            while (open.Count > 0)
            {
                var n = open.Dequeue();
                if (!closed.Add(n)) continue;
                if (n == end)
                {
                    var result = new List<GraphNode>();
                    for (var p = end; p != null; p = parent.TryGetValue(p, out var q) ? q : null) result.Add(p);
                    result.Reverse();
                    return result;
                }
                foreach (var m in Neighbours(n))
                {
                    if (closed.Contains(m)) continue;
                    long c = cost[n] + Distance(n, m) + m.Penalty;
                    if (cost.TryGetValue(m, out var old) && old <= c) continue;
                    cost[m] = c;
                    parent[m] = n;
                    open.Enqueue(m, c + Distance(m, end));
                }
            }
            return null;
        }
    }
}
