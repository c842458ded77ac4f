/*
 * Finds a path on a width-by-height grid with A*, using four-way moves and a caller-supplied
 * heuristic. Cells with a positive map value are costly but passable, so a path routes around them
 * when that is cheaper. Find keeps g and f scores per cell, repeatedly expands the open cell with
 * the lowest f, and rebuilds the route through cameFrom once the goal is taken.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

namespace SCBUI
{
    public class DummyAStar
    {
        public delegate float Heuristic(Vector2Int n);
		
        Vector2Int size;
        Dictionary<Vector2Int, int> map;

        public DummyAStar(Dictionary<Vector2Int, int> map, int width, int height)
        {
            this.map = map;
            this.size = new Vector2Int(width, height);
        }

        /// <summary>
        /// Follows cameFrom back from the goal and then reverses the list, so the path runs from
        /// start to goal and includes both ends.
        /// </summary>
        IEnumerable<Vector2Int> ReconstructPath(Dictionary<Vector2Int, Vector2Int> cameFrom, Vector2Int current)
        {
            Vector2Int head = current;
            var path = new List<Vector2Int> { head };
            while (cameFrom.TryGetValue(head, out var next))
            {
                path.Add(next);
                head = next;
            }
            return path.AsEnumerable().Reverse();
        }

        /// <summary>
        /// Only neighbours inside 0..width-1 and 0..height-1 are produced, so a corner cell has
        /// two.
        /// </summary>
        IEnumerable<Vector2Int> Neighbors(Vector2Int current)
        {
            var result = new List<Vector2Int>(4);
            if (current.x > 0)
                result.Add(current + Vector2Int.left);
            if (current.y > 0)
                result.Add(current + Vector2Int.down);
            if (current.x < size.x - 1)
                result.Add(current + Vector2Int.right);
            if (current.y < size.y - 1)
            {
                result.Add(current + Vector2Int.up);
            }

            return result;
        }

        /// <summary>
        /// Entering a cell with a positive map value costs 255 and any other cell costs 1. For
        /// example, crossing two such cells costs 510, more than a ten-step detour over free cells.
        /// </summary>
        float Weight(Vector2Int current, Vector2Int neighbor)
        {
            if (map.TryGetValue(neighbor, out var value) && value > 0)
            {
                return 255.0f;
            }
            return 1.0f;
        }
		
        /// <summary>
        /// Nodes without an f score, or with one of 32767 or more, are never picked. If nothing
        /// qualifies, (0,0) is returned.
        /// </summary>
        Vector2Int GetNodeOfLowestFScore(HashSet<Vector2Int> openSet, Dictionary<Vector2Int, float> fScore)
        {
            Vector2Int lowestNode = Vector2Int.zero;
            float lowestFScore = 32767f;
            foreach (var node in openSet)
            {
                if (fScore.TryGetValue(node, out var nodeF) && nodeF < lowestFScore)
                {
                    lowestNode = node;
                    lowestFScore = nodeF;
                }
            }

            return lowestNode;
        }

        /// <summary>
        /// There is no closed set: a cell whose g score improves is reopened. An empty sequence is
        /// returned only if the open set runs dry before the goal is taken.
        /// </summary>
        public IEnumerable<Vector2Int> Find(Vector2Int start, Vector2Int goal, Heuristic h)
        {
            var openSet = new HashSet<Vector2Int>();
            var cameFrom = new Dictionary<Vector2Int, Vector2Int>();
            var gScore = new Dictionary<Vector2Int, float>();
            var fScore = new Dictionary<Vector2Int, float>();

            openSet.Add(start);
            gScore[start] = 0;
            fScore[start] = h(start);
            while (openSet.Count > 0)
            {
                Vector2Int current = GetNodeOfLowestFScore(openSet, fScore);
                if (current == goal)
                    return ReconstructPath(cameFrom, current);

                openSet.Remove(current);
                foreach (var neighbor in Neighbors(current))
                {
                    float tenativeScore = gScore[current] + Weight(current, neighbor);
                    // A cell is updated the first time it is reached, or when the new route is
                    // strictly cheaper.
                    if (gScore.TryGetValue(neighbor, out var neightborScore) == false || tenativeScore < neightborScore)
                    {
                        cameFrom[neighbor] = current;
                        gScore[neighbor] = tenativeScore;
                        fScore[neighbor] = tenativeScore + h(neighbor);
                        if (!openSet.Contains(neighbor))
                            openSet.Add(neighbor);
                    }
                }
            }
            return Enumerable.Empty<Vector2Int>();
        }
    }
}
