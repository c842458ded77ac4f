/*
 * Models an opening on one side of a room. Its position is stored relative to the room's bounds
 * center, so it follows the room wherever the room is placed. The static helpers convert between
 * the four directions and unit vectors, and Create places a door on the side matching its
 * direction.
 */
using System;

using UnityEngine;
using LordeTo;

namespace ProceduralDungeon
{
    public class Door : IDoor<Room>
    {
        public enum Dir
        {
            Up = 0,
            Down,
            Left,
            Right,
        };

        public Room Room { get; set; }

        public string SceneName { get; set; }

        public Vector2 Position
        {
            get
            {
                // World position is recomputed on each read from the room's current bounds.
                return (Vector2)this.Room.Bounds.center + (Vector2)localPosition;
            }
        }

        public Vector2 LocalPosition
        {
            get
            {
                return (Vector2)localPosition;
            }
        }

        public Dir Direction;
        private Vector3 localPosition;

        public bool IsEntrance { get; set; }

        public Door Link { get; set; }

        public RoomExit Exit { get; set; }

        /// <summary>
        /// Private, so doors are made only through Create.
        /// </summary>
        private Door()
        {
        }

        public bool OppositeOf(Dir dir)
        {
            return Direction == ToOpposite(dir);
        }

        public override string ToString()
        {
            return string.Format("[Door: room={0} dir={1}", Room, Direction);
        }

        public static Vector2 ToVector(Dir dir)
        {
            switch (dir)
            {
                case Dir.Up:
                    return Vector2.up;
                case Dir.Down:
                    return Vector2.down;
                case Dir.Left:
                    return Vector2.left;
                case Dir.Right:
                    return Vector2.right;
                default:
                    // Values outside the four defined directions map to the zero vector.
                    return Vector2.zero;
            }
        }

        /// <summary>
        /// A near-zero x is treated as vertical; the zero vector yields Down.
        /// </summary>
        public static Dir ToDir(Vector2 v)
        {
            if(Mathf.Approximately(v.x, 0))
            {
                return (v.y > 0) ? Dir.Up : Dir.Down;
            }
            else
            {
                return (v.x > 0) ? Dir.Right : Dir.Left;
            }
        }

        public static Dir ToOpposite(Dir dir)
        {
            switch(dir)
            {
                case Dir.Up:
                    return Dir.Down;
                case Dir.Down:
                    return Dir.Up;
                case Dir.Left:
                    return Dir.Right;
                case Dir.Right:
                    return Dir.Left;
                default:
                    // Throws for values outside the four defined directions.
                    throw new Exception("Unknown dir: " + dir);
            }
        }

        /// <summary>
        /// val slides the door along its side from the center. Example: bounds extents (3,2), Up,
        /// val 1 give local position (1,2).
        /// </summary>
        public static Door Create(Dir dir, Room room, float val = 0)
        {
            var ret = new Door()
            {
                Room = room,
                Direction = dir,
            };

            var bounds = room.Bounds;
            switch (dir)
            {
                case Dir.Up:
                    ret.localPosition = new Vector2(val, bounds.extents.y);
                    break;
                case Dir.Down:
                    ret.localPosition = new Vector2(val, -bounds.extents.y);
                    break;
                case Dir.Left:
                    ret.localPosition = new Vector2(-bounds.extents.x, val);
                    break;
                case Dir.Right:
                    ret.localPosition = new Vector2(bounds.extents.x, val);
                    break;
            }
            return ret;
        }
    }
}
