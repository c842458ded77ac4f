/*
 * Pushes rooms apart in repeated passes. Each pass computes, per room, a push away from neighbours
 * that overlap its expanded bounds, moves it, and checks whether it still overlaps or felt any
 * force. Passes stop once one finishes with neither, or after `MaxIteration`. Every room is then
 * snapped via its own `Move(Vector2.zero, gridSize)`.
 */
using System.Collections.Generic;
using UnityEngine;

namespace ProceduralDungeon {
    public class RoomSeparator<T> where T : class, ISeparatible {
        /// <summary>
        /// Each step moves a room by force·dt²/2, which is 0.00125 × force.
        /// </summary>
        protected const float deltaTime = 0.05f;

        protected readonly float gridSize;
        protected readonly float corridorSize;

        public RoomSeparator(int corridorWidth = 3, float gridSize = 1.28f) {
            this.gridSize     = gridSize;
            // With defaults the corridor is 3 × 1.28 = 3.84 units. `Bounds.Expand` grows the total
            // size, so `ExpandSize` 7.68 adds 3.84 on each side.
            this.corridorSize = gridSize * corridorWidth;
        }

        protected virtual int MaxIteration => 99;

        protected virtual float ExpandSize => corridorSize * 2;

        /// <summary>
        /// Rooms move one after another, so later rooms see earlier moves in the same pass. Once
        /// `ret` is true, the remaining rooms still move but are no longer checked.
        /// </summary>
        private bool DoSeparate(List<T> list) {
            bool ret = false;

            for (int i = 0; i < list.Count; i++) {
                var room  = list[i];
                var force = GetSeparationStrength(list, i);
                Move(room, force * deltaTime * deltaTime * 0.5f);

                if (!ret) {
                    if (OverlapOthers(list[i], list)) {
                        ret = true;
                    }
                    else if (!Mathf.Approximately(force.x, 0) || !Mathf.Approximately(force.y, 0)) {
                        ret = true;
                    }
                }
            }

            return ret;
        }

        protected virtual void Move(T room, Vector2 delta) {
            room.Position += delta;
        }

        /// <summary>
        /// `overlapped` becomes true when a pass reports nothing left to do, so the return value
        /// means the layout settled before the iteration limit.
        /// </summary>
        public bool Separate(List<T> list) {
            int  iter       = 0;
            bool overlapped = false;
            while (!overlapped && iter < MaxIteration) {
                overlapped = !DoSeparate(list);
                iter++;
            }

            foreach (var r in list) {
                r.Move(Vector2.zero, gridSize);
            }

            return overlapped;
        }

        /// <summary>
        /// A fixed room gets no force but still pushes its neighbours. Each intersecting neighbour
        /// adds the normalized direction from it to this room, weighted by the overlap's squared
        /// diagonal. Coincident centers normalize to zero and add nothing.
        /// </summary>
        private Vector2 GetSeparationStrength(List<T> list, int index) {
            var strength = Vector2.zero;
            var room     = list[index];
            if (room.Fixed) {
                return strength;
            }

            var bounds = room.Bounds;
            bounds.Expand(ExpandSize);

            for (int i = 0; i < list.Count; i++) {
                if (i != index) {
                    var target = list[i].Bounds;
                    if (bounds.Intersects(target)) {
                        var dir = room.Position - list[i].Position;
                        var min = Vector2.zero;
                        min.x = Mathf.Max(bounds.min.x, target.min.x);
                        min.y = Mathf.Max(bounds.min.y, target.min.y);
                        
                        var max = Vector2.zero;
                        max.x = Mathf.Min(bounds.max.x, target.max.x);
                        max.y = Mathf.Min(bounds.max.y, target.max.y);
                        
                        // 重合部分
                        var intersection = new Bounds();
                        intersection.SetMinMax(min, max);
                        // This is the squared diagonal, not the area: a 2×1 overlap gives 5.
                        var intersectionSqrArea = intersection.size.sqrMagnitude;

                        strength += dir.normalized * intersectionSqrArea;
                    }
                }
            }

            // Subtracts the door-direction sum scaled by twice the push magnitude. With push (3,0)
            // and `Direction` (0,1) the result is (3,-6); with no overlap the push is zero, so
            // this term is zero as well.
            var aiStrength = room.Direction;
            if (aiStrength != Vector2.zero) {
                aiStrength *= strength.magnitude * 2;
            }


            return strength - aiStrength;
        }

        /// <summary>
        /// Uses unexpanded bounds. `Bounds.Intersects` is inclusive, so rooms sharing an edge still
        /// count as overlapping.
        /// </summary>
        protected static bool OverlapOthers(T room, List<T> others) {
            foreach (var item in others) {
                if (item != room) {
                    if (item.Bounds.Intersects(room.Bounds)) {
                        return true;
                    }
                }
            }

            return false;
        }
    }
}
