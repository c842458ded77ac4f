/*
 * Contract for rectangles a separator pushes apart, exposing position, bounds, direction and
 * movement.
 */
using UnityEngine;

namespace ProceduralDungeon {
    // 可以被 RoomSeparator 推开的矩形
    public interface ISeparatible {
        bool Fixed { get; }

        Vector2 Position { get; set; }

        Bounds Bounds { get; }

        Vector2 Direction { get; }

        void Move(Vector2 delta, float gridSize);
    }
}
