/*
 * Builds a walkable path between two doors and turns it into tile objects. Create picks one or two
 * bend points from the doors' facing directions. CreateQuad lays tiles leg by leg from the first
 * door through the bend points, then lays the final leg backwards from the second door and appends
 * it reversed, so the whole list runs door to door. Each leg passes its direction and half-cell
 * offset to the next, so tiles stay on one side of the line. At right-angle turns, the tile at the
 * joint is swapped for a two-direction category. The first and last doors, as the set enumerates
 * them, serve as start and end throughout.
 */
using System.Linq;
using System.Collections.Generic;
using UnityEngine;

namespace ProceduralDungeon
{
    public class Corridor
    {
        public HashSet<Door> Doors;
        public List<Vector2> Points;

        public Kruskal.Edge Edge;

        /// <summary>
        /// One pending tile: its world position and category, kept so that corner categories can be
        /// fixed before any object is created.
        /// </summary>
        class TileLayTask
        {
            public Vector2 Position;
            public CorridorAsset.Category Category;
        }

        public Corridor()
        {
            Doors = new HashSet<Door>();
            Points = new List<Vector2>();
        }

        /// <summary>
        /// Counts this corridor's doors and points that also occur in the other corridor. The
        /// result is true when those counts equal this corridor's own door and point counts.
        /// </summary>
        public override bool Equals(object obj)
        {
            if(obj is Corridor)
            {
                var c = obj as Corridor;
                return Doors.Intersect(c.Doors).Count() == Doors.Count && Points.Intersect(c.Points).Count() == Points.Count;
            }
            return false;
        }

        /// <summary>
        /// Sums the element hashes, so the result does not depend on the order of doors or points.
        /// </summary>
        public override int GetHashCode()
        {
            var hash = 0;
            foreach (var d in Doors)
                hash += d.GetHashCode();
            foreach (var p in Points)
                hash += p.GetHashCode();
            return hash;
        }

        /// <summary>
        /// The box spans only the two door positions; bend points are not included. First() throws
        /// when Doors is empty.
        /// </summary>
        public Bounds GetBounds()
        {
            Vector2 start = Doors.First().Position;
            Vector2 end = Doors.Last().Position;

            Vector2 min = Vector2.zero;
            Vector2 max = Vector2.zero;

            min.x = Mathf.Min(start.x, end.x);
            min.y = Mathf.Min(start.y, end.y);

            max.x = Mathf.Max(start.x, end.x);
            max.y = Mathf.Max(start.y, end.y);

            Bounds b = new Bounds();
            b.SetMinMax(min, max);
            return b;
        }

        /// <summary>
        /// Draws a gizmo polyline from the first door through every point to the last door. With
        /// one door, the final line returns to that same door.
        /// </summary>
        public void Draw()
        {
            if (Doors.Count > 0)
            {
                Vector2 p = Doors.First().Position;
                foreach (var q in Points)
                {
                    Gizmos.DrawLine(p, q);
                    p = q;
                }
                Gizmos.DrawLine(p, Doors.Last().Position);
            }
        }

        /// <summary>
        /// Returns the first door that differs from the argument, or null when no other door
        /// exists.
        /// </summary>
        public Door GetOther(Door door)
        {
            foreach(var d in Doors)
            {
                if (d != door)
                    return d;
            }
            return null;
        }

        /// <summary>
        /// Returns null when the corridor has no doors. Otherwise the root sits at the midpoint of
        /// the two doors, and tiles are positioned in world space under it.
        /// </summary>
        public GameObject CreateQuad(float gridSize, IDictionary<CorridorAsset.Category, GameObject> map)
        {
            if (Doors.Count == 0)
                return null;

            var go = new GameObject("Corridor");
            var root = go.transform;
            var lastOffset = Vector2.zero;
            var lastDir = Vector2.zero;
            var p0 = Doors.First().Position;
            var p1 = Doors.Last().Position;

            root.position = (p0 + p1) * 0.5f;

            var tasks = new List<TileLayTask>();
            // Each leg passes on its direction and offset so that the next leg can choose its side
            // and detect a turn.
            foreach (var p2 in Points)
            {
                lastOffset = CreateQuadAlongLine(root, gridSize, p0, p2, lastDir, lastOffset, tasks);
                lastDir = p2 - p0;
                p0 = p2;
            }

            // Shifts the last bend point by up to one grid cell so that the backward leg from the
            // far door lines up with the tiles already laid.
            p0 = ModifyLastSegment(p1, p0, lastDir, lastOffset, gridSize);

            var back = new List<TileLayTask>();
            var lastTask = (tasks.Count > 0) ? tasks[tasks.Count - 1] : null;
            // The backward leg starts with no prior direction, so none of its tiles are turned
            // into corners while it is laid.
            CreateQuadAlongLine(root, gridSize, p1, p0, Vector2.zero, Vector2.zero, back);

            // The backward leg's last tile sits at the joint with the forward tiles, so it is
            // checked against the forward list's final tile for a corner.
            if (lastTask != null && back.Count > 0)
            {
                
                var curTask = back[back.Count - 1];
                UpdateTile(curTask, (p1 - p0), lastTask, lastDir);
            }

            // Reverse back tasks
            back.Reverse();
            tasks.AddRange(back);

            // finally create quad
            int index = 0;
            foreach (var task in tasks)
            {
                GameObject prefab = null;
                // TryGetValue leaves prefab null when the map has no entry for the category.
                map.TryGetValue(task.Category, out prefab);

                var quad = CreateQuad(root, prefab);
                var renderer = quad.GetComponentInChildren<SpriteRenderer>();

                // Names use the sprite name plus the tile's index in door-to-door order.
                quad.name = string.Format("{0}_{1}", renderer.sprite.name, index++);

                quad.SetParent(root);
                quad.position = task.Position;

                // Sorting order is derived from each tile's position so that overlapping sprites
                // layer consistently.
                renderer.sortingOrder = SpaceArrangementUtil.Position2SortingOrder(task.Position);
            }

            return go;
        }

        /// <summary>
        /// Example: from (0,0) to (3,0) with grid 1 and no prior direction, count is 3, the offset
        /// is (0.5,0.5), and tiles land at (0.5,0.5), (1.5,0.5) and (2.5,0.5). Returns the offset
        /// for the next leg.
        /// </summary>
        Vector2 CreateQuadAlongLine(Transform root, float gridSize, Vector2 p0, Vector2 p1, Vector2 lastDir, Vector2 lastOffset, List<TileLayTask> list)
        {
            var dir = p1 - p0;
            // The length is rounded to whole cells; a leg shorter than half a cell lays no tiles.
            var count = Mathf.RoundToInt(dir.magnitude / gridSize);
            dir.Normalize();

            var offset = CalcOffset(dir, lastDir, lastOffset);

            for (var i = 0; i < count; i++ )
            {
                var task = new TileLayTask()
                {
                    Category = CorridorAsset.ToCategory(dir),
                    Position = p0 + offset * gridSize + dir * gridSize * i,
                };

                // Only a leg's first tile can form a corner with the previous leg's last tile, and
                // only when a previous direction exists.
                if( i == 0 && list.Count > 0 && lastDir != Vector2.zero)
                {
                    var lastTask = list[list.Count - 1];
                    UpdateTile(task, dir, lastTask, lastDir);
                }

                list.Add(task);
            }

            return offset;
        }

        /// <summary>
        /// Acts only when the two directions are at 90 degrees. If the new tile lies within 10
        /// degrees of the new direction from the old one, the old tile becomes the corner;
        /// otherwise the new tile does.
        /// </summary>
        private void UpdateTile(TileLayTask task, Vector2 dir, TileLayTask lastTask, Vector2 lastDir)
        {
            
            if (Mathf.Approximately(Vector2.Angle(dir, lastDir), 90))
            {
                var p = task.Position - lastTask.Position;
                if (Vector2.Angle(dir, p) < 10)
                {
                    lastTask.Category = CorridorAsset.ToCategory(dir, lastDir);
                }
                else
                {
                    task.Category = CorridorAsset.ToCategory(dir, lastDir);
                }
            }
        }

        /// <summary>
        /// Snaps the leg direction to the nearest axis within 30 degrees and moves end one cell
        /// along that axis when the previous direction and offset side match one of the listed
        /// pairs. Example: leg pointing up, preDir.x &gt; 0 and preOffset.y &gt; 0 raise end.y by
        /// gridSize. Any other combination returns end unchanged.
        /// </summary>
        Vector2 ModifyLastSegment(Vector2 start, Vector2 end, Vector2 preDir, Vector2 preOffset, float gridSize)
        {
            var dir = end - start;
            dir.Normalize();

            // up
            if (Vector2.Angle(dir, Vector2.up) < 30)
            {
                if (preDir.x > 0 && preOffset.y > 0)
                    end.y += gridSize;
                else if (preDir.x < 0 && preOffset.y < 0)
                    end.y -= gridSize;
            }
            // down
            else if (Vector2.Angle(dir, Vector2.down) < 30)
            {
                if (preDir.x > 0 && preOffset.y < 0)
                    end.y -= gridSize;
                else if (preDir.x < 0 && preOffset.y > 0)
                    end.y += gridSize;
            }
            // left
            else if (Vector2.Angle(dir, Vector2.left) < 30)
            {
                if (preDir.y < 0 && preOffset.x > 0)
                    end.x += gridSize;
                else if (preDir.y > 0 && preOffset.x < 0)
                    end.x -= gridSize;
            }
            // right
            else if (Vector2.Angle(dir, Vector2.right) < 30)
            {
                if (preDir.y < 0 && preOffset.x < 0)
                    end.x -= gridSize;
                else if (preDir.y > 0 && preOffset.x > 0)
                    end.x += gridSize;
            }

            return end;
        }

        Transform CreateQuad(Transform root, GameObject prefab)
        {
            var go = GameObject.Instantiate(prefab);
            go.transform.SetParent(root);

            return go.transform;
        }

        /// <summary>
        /// Returns a half-cell offset, with the forward component along curDir and the side
        /// component chosen from preDir and flipped by the sign of preOffset. Example: curDir up,
        /// preDir right and preOffset (0.5,0.5) give (0.5,0.5). The exact comparisons mean a
        /// diagonal direction gets a zero offset.
        /// </summary>
        Vector2 CalcOffset(Vector2 curDir, Vector2 preDir, Vector2 preOffset)
        {
            Vector2 offset = Vector2.zero;

            if (curDir == Vector2.up)
            {
                if (preDir.x < 0)
                    offset.x = -0.5f;
                else
                    offset.x = 0.5f;

                if (preDir.x != 0)
                    offset.x *= Mathf.Sign(preOffset.y);

                offset.y = 0.5f;
            }
            else if (curDir == Vector2.down)
            {
                if (preDir.x > 0)
                    offset.x = -0.5f;
                else
                    offset.x = 0.5f;

                if (preDir.x != 0)
                    offset.x *= Mathf.Sign(preOffset.y);

                offset.y = -0.5f;
            }
            else if (curDir == Vector2.left)
            {
                if (preDir.y > 0)
                    offset.y = -0.5f;
                else
                    offset.y = 0.5f;

                offset.x = -0.5f;

                if (preDir.y != 0)
                    offset.y *= Mathf.Sign(preOffset.x);
            }
            else if (curDir == Vector2.right)
            {
                if (preDir.y < 0)
                    offset.y = -0.5f;
                else
                    offset.y = 0.5f;

                offset.x = 0.5f;

                if (preDir.y != 0)
                    offset.y *= Mathf.Sign(preOffset.x);
            }

            return offset;
        }

        /// <summary>
        /// Returns null before any door is added when a bend point would coincide with a door or
        /// its row. Doors are added only to a corridor that is returned.
        /// </summary>
        public static Corridor Create(Door d0, Door d1, float gridSize)
        {
            var c = new Corridor();

            // if 2 doors are opposite
            // add 2 offset points
            var v0 = Door.ToVector(d0.Direction);
            var v1 = Door.ToVector(d1.Direction);

            // Doors facing opposite ways meet on a grid-rounded midline. Example: d0 at (0,0)
            // facing up, d1 at (4,6) facing down, grid 1: v is 3, giving points (0,3) and (4,3).
            if (Mathf.Approximately(Vector3.Angle(v0, v1), 180))
            {
                if (Mathf.Approximately(v0.x, 0))
                {
                    var v = (d0.Position.y + d1.Position.y) * 0.5f;
                    v = Mathf.Round(v / gridSize) * gridSize;

                    if (Mathf.Approximately(v, d0.Position.y) || Mathf.Approximately(v, d1.Position.y))
                        return null;

                    // When the doors are within half a cell of each other across the line, a
                    // single point on the midline is enough.
                    if (Mathf.Abs(d0.Position.x - d1.Position.x) < (gridSize * 0.5f))
                    {
                        c.Points.Add(new Vector2(d0.Position.x, v));
                    }
                    else
                    {
                        c.Points.Add(new Vector2(d0.Position.x, v));
                        c.Points.Add(new Vector2(d1.Position.x, v));
                    }
                }
                else
                {
                    var v = (d0.Position.x + d1.Position.x) * 0.5f;
                    v = Mathf.Round(v / gridSize) * gridSize;

                    if (Mathf.Approximately(v, d0.Position.x) || Mathf.Approximately(v, d1.Position.x))
                        return null;

                    if (Mathf.Abs(d0.Position.y - d1.Position.y) < (gridSize * 0.5f))
                    {
                        c.Points.Add(new Vector2(v, d0.Position.y));
                    }
                    else
                    {
                        c.Points.Add(new Vector2(v, d0.Position.y));
                        c.Points.Add(new Vector2(v, d1.Position.y));
                    }
                }
            }
            else
            {
                // if 2 doors are different add 1 offset point
                var v = Vector2.zero;

                if (Mathf.Approximately(v0.x, 0))
                {
                    v.x = d0.Position.x;
                    v.y = d1.Position.y;
                }
                else
                {
                    v.x = d1.Position.x;
                    v.y = d0.Position.y;
                }

                if (v == d0.Position || v == d1.Position)
                    return null;

                c.Points.Add(v);
            }
            c.Doors.Add(d0);
            c.Doors.Add(d1);
            return c;
        }
    }
}
