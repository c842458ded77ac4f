/*
 * Builds one A* GridGraph that covers every child Room, with a texture that adds walk penalties on
 * the rooms' unit tiles, and manages that graph's scans and lifetime. Start creates the graph.
 * IssueScan either scans at once or sets a time that LateUpdate waits for, and LateUpdate scans
 * only while AstarPath is idle. Disabling the component zeroes the graph size, enabling it
 * restores the size saved at creation, and destroying it removes the graph from AstarPath.
 */
using System.Collections.Generic;
using Pathfinding;
using ProceduralDungeon;
using UnityEngine;

namespace LordeTo
{
    public class RoomGridGraph : MonoBehaviour
    {
        /// <summary>
        /// Set only in CreateGraph; OnEnable uses it to restore the size after OnDisable zeroed it.
        /// </summary>
        private Vector2? size;
        /// <summary>
        /// Null means no scan is pending.
        /// </summary>
        private float? nextScanTime;

        public GridGraph Graph { get; private set; }

        // Surrounding room holds multiple unit rooms.
        // What are involved in path finding?
        //   size        : the from obstacles
        //   mark/texture: for node penalty
        // Blocker arguments
        //   height for cast obstacle raycast, about which unity layer
        //   what shape should I use to block obstacles
        private void CreateGraph(AstarPath astar)
        {
            // The first room replaces the zero-size bounds instead of being encapsulated into it,
            // so the world origin is not pulled into the area.
            var bounds = new Bounds();
            var units = GetComponentsInChildren<Room>();
            foreach(var room in units)
            {
                // Rooms without marks fall back to their collider size.
                var size = room.UnitMarks.Empty ? room.Collider.size : room.UnitMarks.WorldSize;
                var roomBounds = new Bounds(room.transform.position, size);
                if(bounds.size == Vector3.zero) bounds = roomBounds;
                else bounds.Encapsulate(roomBounds);
            }

            var g = astar.data.AddGraph(typeof(GridGraph)) as GridGraph;
            Graph = g;
            g.name = name;
            {
                g.collision = new GraphCollision {
                    use2D = true,
                    type = ColliderType.Ray,
                    mask = LayerMask.GetMask("Default", "Destructible", "Obstacle", "TransparentFX", "ProgrammableObstacle", "EdgeFog") };
                g.erodeIterations = 0;
                // Matches RoomMark.worldSizePerBlock, so one texture pixel maps to one graph node.
                g.nodeSize = 0.16f;
                // Rotating 90° about x lays the grid in the XY plane used by 2D scenes.
                g.rotation = Vector3.right * 90;
                g.center = bounds.center;
                g.unclampedSize = bounds.size;
                g.textureData.enabled = true;
                g.textureData.source = CombineRoomMarks(bounds, units);
                // UpdateImage paints unit tiles red, so the red channel carries the walkable
                // penalty.
                g.textureData.channels[0] = GridGraph.TextureData.ChannelUse.WalkablePenalty;
                size = bounds.size;
            }
        }

        /// <summary>
        /// Resolution is the bounds size floored to whole 0.16 cells, e.g. 3.2 × 1.6 gives 20 × 10
        /// pixels. Every pixel is cleared first, then each room paints its unit tiles.
        /// </summary>
        private Texture2D CombineRoomMarks(Bounds bounds, IEnumerable<Room> list)
        {
            var nodeSize = 0.16f;
            var resolution = Vector2Int.FloorToInt(bounds.size/nodeSize);

            var tex = new Texture2D(resolution.x, resolution.y)
            {
                filterMode = FilterMode.Point,
                wrapMode = TextureWrapMode.Clamp
            };
            var c = Color.clear;
            for(int i = 0; i < resolution.y; i++)
                for(int j = 0; j < resolution.x; j++)
                    tex.SetPixel(j, i, c);
            tex.Apply();

            foreach(var room in list)
            {
                var size = room.UnitMarks.Empty ? room.Collider.size : room.UnitMarks.WorldSize;
                room.UnitMarks.UpdateImage(tex, room.transform.position, size * 0.5f, bounds);
            }

            return tex;
        }

        /// <summary>
        /// Needs AstarPath.active to exist when this Start runs.
        /// </summary>
        private void Start()
        {
            CreateGraph(AstarPath.active);
        }

        private void LateUpdate()
        {
            // the isScanning check is because these objects may persist between scene loads
            // and so since AstarPath is a singleton it may also persist and thus it may
            // still be scanning a graph from another scene
            if(Graph == null || AstarPath.active == null || AstarPath.active.isScanning || nextScanTime == null || nextScanTime.Value > Time.time) return;
            AstarPath.active.Scan(Graph);
            // Clearing the time makes each request scan only once.
            nextScanTime = null;
        }

        private void OnEnable()
        {
            // Skipped until CreateGraph has run, since both Graph and size are null before then.
            if(Graph != null && size.HasValue) Graph.unclampedSize = size.Value;
        }

        private void OnDisable()
        {
            if(Graph != null && size.HasValue) Graph.unclampedSize = Vector2.zero;
        }

        private void OnDestroy()
        {
            if(AstarPath.active != null && Graph != null)
            {
                AstarPath.active.data.RemoveGraph(Graph);
            }
        }

        /// <summary>
        /// A zero delay scans right away. Otherwise a later call replaces the pending time, e.g. 1
        /// s at t = 5 and again at t = 5.5 scans at 6.5. With zero delay but no graph yet, the time
        /// is set to now, and LateUpdate scans once the graph exists.
        /// </summary>
        public void IssueScan(float delay = 1f)
        {
            if(delay <= Mathf.Epsilon && Graph != null)
            {
                AstarPath.active.Scan(Graph);
            }
            else
            {
                nextScanTime = Time.time + delay;
            }
        }
    }
}
