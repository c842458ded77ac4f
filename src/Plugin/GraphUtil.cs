/*
 * Shifts a whole room layout so that its lowest corner sits at the origin.
 */
using System.Collections.Generic;
using UnityEngine;

namespace ProceduralDungeon
{
    public static class GraphUtil
    {
        /// <summary>
        /// 平移所有房间, 使整个布局的左下角位于原点 (平移量是网格的整数倍, 不破坏对齐)
        /// </summary>
        public static void Normalize(IList<Room> rooms)
        {
            if (rooms == null || rooms.Count == 0)
                return;

            // Seeding from the first room instead of zero lets the minimum be positive: room
            // corners at (3,5) and (-2,7) give (-2,5), and every room then moves by (2,-5).
            var min = (Vector2)rooms[0].Bounds.min;
            foreach (var room in rooms)
            {
                min = Vector2.Min(min, room.Bounds.min);
            }

            foreach (var room in rooms)
            {
                room.Position -= min;
            }
        }
    }
}
