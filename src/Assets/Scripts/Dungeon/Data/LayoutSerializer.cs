/*
 * Turns the live room graph into a Base64 protobuf string and back again. Serialize writes each
 * room's node record with its edges stored as door and room indices. It also stores the active
 * room, the door it was entered through, the level settings and the player position relative to
 * the current area. Deserialize creates the rooms, reconnects edges by those indices, loads the
 * named LayoutConfig and hands the level settings to NextSceneTrigger.SetupLevel. Both directions
 * rely on dictionary key order matching vertex order.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using ProtoBuf;
using LordeTo;
using SeldaVan;
using UnityEngine;

namespace ProceduralDungeon
{
  public static class LayoutSerializer
  {
    public class LayoutRecovery
    {
      public LayoutConfig Config;
      public Graph<Room, Door> Graph;
      public int RoomIndex;
      public int DoorIndex;
    }

    public static string Serialize(string configName, Graph<Room, Door> graph)
    {
      // Keys are inserted in vertex order, so data.ElementAt(i) below pairs with
      // graph.Vertices[i].
      var data = graph.Vertices.ToDictionary(m => m.Serialize(), m => new List<EdgeData>());
      for (var i = 0; i < graph.Vertices.Count; i++)
      {
        var v = graph.Vertices[i];
        IList<Tuple<Door, Door>> edges;
        if (graph.GetEdgesOfVertex(v, out edges))
        {
          var list = data.ElementAt(i).Value;
          foreach (var edge in edges)
          {
            // IndexOf returns -1 when the far room is not a vertex of this graph, and that -1 is
            // what gets stored.
            var otherRoomIndex = graph.Vertices.IndexOf(edge.Item2.Room);
            list.Add(new EdgeData()
            {
              Door = v.GetDoorIndex(edge.Item1),
              OtherRoomIndex = otherRoomIndex,
              OtherDoor = edge.Item2.Room.GetDoorIndex(edge.Item2)
            });
          }
        }
      }

      string str = string.Empty;
      using (var stream = new MemoryStream())
      {
        var activeRoom = LayoutMgr.ActiveRoom;
        // LayoutMgr.ActiveRoom must be a vertex of the graph; otherwise the index is -1 and
        // ElementAt throws.
        var roomIndex = graph.Vertices.IndexOf(activeRoom);
        var activeRoomNode = data.ElementAt(roomIndex).Key;
        // Clearing this flag means that after reload, Create gives the current room Visited and
        // DontSaveOnEntrance both false.
        activeRoomNode.Visited = false;

        var layoutData = new LayoutData()
        {
          Graph = data,
          ConfigName = configName,
          CurRoomIndex = roomIndex,
          LevelIndex = NextSceneTrigger.LayoutIndex,
          LevelConfig = NextSceneTrigger.LoadWholeLevel().name
        };

        // The traversal keeps the last edge whose far door belongs to the active room;
        // EnterDoorIndex stays -1 if there is none.
        var finder = new RoomEntranceFinder(activeRoom);
        graph.Traverse(finder);
        layoutData.EnterDoorIndex = finder.Entrance;

        if (Area.Current)
        {
          var p = CameraFollower.active.transform.position;
          // Stored in the current area's local coordinates rather than world space.
          layoutData.PlayerPostion = Area.Current.transform.InverseTransformPoint(p);
        }

        Serializer.Serialize(stream, layoutData);
        str = System.Convert.ToBase64String(stream.ToArray());
      }
      return str;
    }

    public static LayoutRecovery Deserialize(string str)
    {
      LayoutRecovery recovery;
      // The input must be Base64 text; FromBase64String throws on anything else.
      using (var stream = new MemoryStream(System.Convert.FromBase64String(str)))
      {
        LayoutData data = Serializer.Deserialize<LayoutData>(stream);
        Graph<Room, Door> graph = new Graph<Room, Door>(data.Graph.Count);
        foreach (NodeData item in data.Graph.Keys)
        {
          // Create may return null for an unresolved config; the null is still added so vertex
          // indices stay aligned with key order.
          graph.Vertices.Add(item.Create());
        }

        // create edge
        for (var i = 0; i < data.Graph.Count; i++)
        {
          var edges = data.Graph.ElementAt(i).Value;

          if (edges != null)
          {
            var vertex = graph.Vertices[i];
            foreach (EdgeData e in edges)
            {
              Door doorU = null;
              Door doorV = null;
              // A bad index is logged, and the edge is still added with whichever doors failed
              // left null; doorU is kept if only doorV fails.
              try
              {
                doorU = vertex.Doors.ElementAt(e.Door);
                // A stored OtherRoomIndex of -1 from Serialize throws here and ends up in the
                // catch block.
                doorV = graph.Vertices[e.OtherRoomIndex].Doors.ElementAt(e.OtherDoor);
              }
              catch (System.Exception)
              {
                Debug.LogError(string.Format("Exception: failed to create edge of other room - {0}", e.OtherRoomIndex));
              }

              graph.AddEdgeOfVertex(vertex, Tuple.Create(doorU, doorV));
            }
          }
        }

        // Loaded from the "Dungeon/" resources path and initialized before it is returned.
        var config = Resources.Load<LayoutConfig>("Dungeon/" + data.ConfigName);
        config.Initialize();

        recovery = new LayoutRecovery()
        {
          Config = config,
          Graph = graph,
          RoomIndex = data.CurRoomIndex,
          DoorIndex = data.EnterDoorIndex,
        };

        NextSceneTrigger.SetupLevel(data.LevelConfig, data.LevelIndex);
      }
      return recovery;
    }
  }
}
