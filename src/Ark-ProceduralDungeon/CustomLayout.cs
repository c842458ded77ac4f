/*
 * Asset holding a hand-made dungeon layout: room categories by index, edges joining two rooms
 * through a door with an edge type and hidden variant, and room layer names.
 */
using System;
using UnityEngine;

namespace ProceduralDungeon
{
    public class CustomLayout : ScriptableObject
	{
        public enum EdgeType
        {
            Normal,
            Hidden,
            Ancient,
        }

        public enum HiddenType
        {
            Normal,
            CreateSwitch,
        }
        
        [Serializable]
        public class Edge
        {
            public string Name;
            public int R0;
            public int R1;
            public Vector2 Door0;
            public EdgeType Type;
            public HiddenType HiddenType;

            /// <summary>
            /// Label format is "(R0:category0) - (R1:category1)"; a room linked to itself gets an
            /// empty name. Both indices are read from rooms first, so an out-of-range index throws
            /// even for a self-link.
            /// </summary>
            public void UpdateName(RoomCategory[] rooms)
            {
                var r0 = rooms[R0];
                var r1 = rooms[R1];

                if (R0 == R1)
                {
                    Name = string.Empty;
                }
                else
                {
                    Name = string.Format("({0}:{2}) - ({1}:{3})", R0, R1, r0, r1);
                }
            }
        }

		//
		// room attributes
		//
		public RoomCategory[] Rooms;

        public Edge[] Edges;

		public string[] RoomLayers;
	}
}
