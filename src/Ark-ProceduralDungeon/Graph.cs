/*
 * Undirected room graph kept as a vertex list plus per-vertex door pairs. Item1 is the vertex's
 * own door, and Item2 is the linked door or null for an open door. Merge splices another graph in
 * place of one vertex, and Traverse walks the graph breadth-first, reporting vertices and edges to
 * a visitor.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace ProceduralDungeon
{
    public class Graph<V, D> where V : class where D : class, IDoor<V>
    {
        List<V> vertices;
        Dictionary<V, List<Tuple<D, D>>> edges;

        public List<V> Vertices
        {
            get
            {
                return vertices;
            }
        }

        public Graph(int capacity)
        {
            vertices = new List<V>(capacity);
            edges = new Dictionary<V, List<Tuple<D, D>>>(capacity);
        }

        /// <summary>
        /// Copies the vertex list and clones each adjacency list; vertices and tuples are shared
        /// with the source.
        /// </summary>
        public Graph(Graph<V, D> graph)
            : this(graph.vertices.Capacity)
        {
            vertices.AddRange(graph.vertices);
            foreach (var e in graph.edges)
                edges.Add(e.Key, new List<Tuple<D, D>>(e.Value)); // creat a clone list
        }

        /// <summary>
        /// Replaces dst with other's first vertex s and adopts the rest of other. s gives up its
        /// first open door, and each edge that points into dst is redirected to the door findMatch
        /// returns on s, with the reverse edge recorded on s. The other graph's adjacency lists are
        /// reused, not copied.
        /// </summary>
        public void Merge(Graph<V, D> other, V dst, Func<V, D, D> findMatch)
        {
            var index = vertices.IndexOf(dst);
            if (index < 0)
                throw new Exception("failed to find node in graph!");

            // work with vertices
            var s = other.vertices[0];

            // work with edges
            var otherEdges = other.edges[s];
            var first = otherEdges.FindIndex(m => m.Item2 == null);
            if (first >= 0)
                otherEdges.RemoveAt(first);

            foreach (var edge in edges.Values)
            {
                for (var i = 0; i < edge.Count; i++)
                {
                    var old = edge[i];
                    if (old.Item2 != null && old.Item2.Room == dst)
                    {
                        var matchedDoor = findMatch(s, old.Item1);

                        edge[i] = Tuple.Create(old.Item1, matchedDoor);

                        otherEdges.Add(Tuple.Create(matchedDoor, old.Item1));
                    }
                }
            }

            // work with vertices
            vertices[index] = s;
            // Drops dst's own edges; only edges pointing into it were carried over.
            edges.Remove(dst);
            vertices.AddRange(other.vertices.Skip(1));

            // Dictionary.Add throws if other shares a vertex that already has edges here.
            foreach (var edge in other.edges)
                edges.Add(edge.Key, edge.Value);
        }

        /// <summary>
        /// Starts at the owner of the first open door found; failing that, at start or the first
        /// vertex.
        /// </summary>
        public void Traverse(IVisitor<V, D> visitor, bool visitVertex = true, bool visitEdge = true, V start = null)
        {
            if (vertices.Count == 0)
                return;

            var visited = new HashSet<V>();
            var queue = new Queue<V>(vertices.Count);

            var door = edges.Values.SelectMany(m => m.Where(d => d.Item1 == null || d.Item2 == null)).FirstOrDefault();
            if (door != null)
                queue.Enqueue(door.Item1 != null ? door.Item1.Room : door.Item2.Room);
            else if (start != null)
                queue.Enqueue(start);
            else
                queue.Enqueue(vertices[0]);

            while (queue.Count > 0)
            {
                var pop = queue.Dequeue();
                if (!visited.Contains(pop))
                {
                    // visit root of subtree
                    if (visitVertex)
                        visitor.VisitVertex(pop);

                    // visited
                    visited.Add(pop);

                    List<Tuple<D, D>> edgelist;
                    if (edges.TryGetValue(pop, out edgelist))
                    {
                        foreach (var e in edgelist)
                        {
                            // visit all disjoint edges
                            if (e.Item2 == null)
                            {
                                if (visitEdge)
                                    visitor.VisitEdge(e.Item1, e.Item2);
                            }
                            else if (!visited.Contains(e.Item2.Room))	// link
                            {
                                // visit edge (from u to v)
                                if (visitEdge)
                                    visitor.VisitEdge(e.Item1, e.Item2);

                                // add v to queue
                                queue.Enqueue(e.Item2.Room);
                            }
                        }
                    }
                }
            }

            //
            // are there any isolated vertices?
            if (visitVertex)
            {
                foreach (var v in vertices.Except(visited))
                    visitor.VisitVertex(v);
            }
        }

        /// <summary>
        /// Hands out the live list, so callers' changes alter the graph.
        /// </summary>
        public bool GetEdgesOfVertex(V vertex, out IList<Tuple<D, D>> edgelist)
        {
            List<Tuple<D, D>> list;
            var ret = edges.TryGetValue(vertex, out list);
            if (ret)
            {
                edgelist = list;
            }
            else
            {
                edgelist = null;
            }
            return ret;
        }

        public void AddEdgeOfVertex(V vertex, Tuple<D, D> edge)
        {
            // A null vertex is ignored; a vertex's list is created on its first edge.
            if (vertex == null)
                return;

            List<Tuple<D, D>> list;

            if (!edges.TryGetValue(vertex, out list))
            {
                list = new List<Tuple<D, D>>();
                edges.Add(vertex, list);
            }

            list.Add(edge);
        }

        /// <summary>
        /// Matches the door against both ends of every pair.
        /// </summary>
        public bool Contains(D door)
        {
            return edges.Values.Any( m=> m.Any(n=> door.Equals(n.Item1) || door.Equals(n.Item2)));
        }

        /// <summary>
        /// detect if this graph has isolated vertices
        /// </summary>
        /// <returns>true if found; otherwise, false.</returns>
        public bool HasIsolatedVertex()
        {
            foreach (var v in vertices)
            {
                if (IsIsolated(v))
                    return true;
            }
            return false;
        }

        /// <summary>
        /// Open-door entries count as edges, so a vertex with only open doors is not isolated.
        /// </summary>
        public bool IsIsolated(V vertex)
        {
            List<Tuple<D, D>> e;
            return !edges.TryGetValue(vertex, out e) || e.Count == 0;
        }
    }
}
