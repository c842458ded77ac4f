/*
 * Picks a random walkable point near a transform on an A* grid graph and stores it in a shared
 * Vector3 for later behavior tree tasks. Each grid graph's bounds are built once, on first use.
 * Each update takes the first graph whose bounds contain the position, offsets that position by a
 * random point inside an ellipse sized by Range, and snaps the result to the nearest node. An
 * unwalkable node makes the task keep running, so it draws a new sample on the next tick.
 */
using Pathfinding;
using System.Collections.Generic;
using System.Linq;
using BehaviorDesigner.Runtime;
using BehaviorDesigner.Runtime.Tasks;
using UnityEngine;
using SharedTransform = BehaviorDesigner.Runtime.SharedTransform;

namespace SeldaVan
{
    [TaskCategory("A* Pathfinding")]
    public class AstarGetRandomPosition : global::BehaviorDesigner.Runtime.Tasks.Action
    {
        public SharedTransform Target = null;
        public BehaviorDesigner.Runtime.SharedVector2 Range;
        public BehaviorDesigner.Runtime.SharedVector3 Position;

        /// <summary>
        /// Built lazily by InitBounds and kept for the life of the task. It stays null while no
        /// AstarPath is active.
        /// </summary>
        private Dictionary<GridGraph, Bounds> gridBoundsMap;
     
        private void InitBounds()
        {
            if (AstarPath.active == null)
                return;
            // Each graph's bounds use its center and size, with a depth of 100. Positions within
            // 50 units of the graph center along z therefore still count as inside.
            gridBoundsMap = AstarPath.active.graphs.OfType<GridGraph>().ToDictionary(m => m, m => new Bounds(m.center,
                new Vector3(m.size.x, m.size.y, 100)));
        }

        public override TaskStatus OnUpdate()
        {
            if (gridBoundsMap == null)
                InitBounds();
            if (gridBoundsMap == null)
                return TaskStatus.Failure;
            // Falls back to the task's own transform when Target holds no value.
            var SelfTransform = this.Target.Value ?? this.transform;
            var aliveGraphs = from kv in gridBoundsMap where kv.Value.Contains(SelfTransform.position) select kv;
            if (aliveGraphs.Any())
            {
                var second = (Vector2)Random.insideUnitCircle;
                // Scaling the unit-circle point by Range stretches it into an ellipse. For
                // example, (0.5, -0.2) with Range (4, 2) gives an offset of (2, -0.4, 0).
                var a = Vector3.Scale(second, Range.Value);
                var info = aliveGraphs.First().Key.GetNearest(SelfTransform.position + a);
                // Returning Running instead of Failure lets the next tick try another random
                // sample.
                if (!info.node.Walkable)
                {
                    return TaskStatus.Running;
                }
                this.Position.Value = info.clampedPosition;
                return TaskStatus.Success;
            }

            return TaskStatus.Failure;
        }
    }
}
