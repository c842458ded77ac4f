/*
 * Defines the saved form of a dungeon layout as protobuf contracts and rebuilds rooms from it.
 * LayoutData holds a graph whose keys are node records, each mapped to its list of edges. Edges
 * refer to other rooms by their position in the dictionary's key order, so writing and reading
 * must walk the keys in the same order. The NodeData subclasses turn a record back into a Room by
 * looking up a RoomConfiguration by name among all LayoutConfig assets loaded from the "Dungeon"
 * resources folder. BlockNodeData also rebuilds its own nested graph of configurations.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using ProtoBuf;
using UnityEngine;
using System.Text;

namespace ProceduralDungeon
{
  [ProtoContract]
  public class LayoutData
  {
    [ProtoMember(1)]
    public string ConfigName;

    /// <summary>
    /// Edges point at other nodes by index into this dictionary's key order, not by reference;
    /// readers use ElementAt(i) to pair edge lists with vertices.
    /// </summary>
    [ProtoMember(2)]
    public Dictionary<NodeData, List<EdgeData>> Graph;

    [ProtoMember(3)]
    public string LevelConfig;

    [ProtoMember(4)]
    public int LevelIndex;

    [ProtoMember(5)]
    public int CurRoomIndex;

    [ProtoMember(6)]
    public int EnterDoorIndex;

    /// <summary>
    /// Has no ProtoMember attribute, so protobuf-net leaves it out of the serialized data.
    /// </summary>
    public Vector2 PlayerPostion;

    /// <summary>
    /// Writes one line per node and one tab-indented line per edge; a node with a null edge list
    /// gets only its own line.
    /// </summary>
    public static string Log(Dictionary<NodeData, List<EdgeData>> graph)
    {
      StringBuilder builder = new StringBuilder();
      foreach (var item in graph)
      {
        NodeData v = item.Key;
        builder.AppendLine(string.Format("V: {0} - {1} - {2}", v.ConfigName, v.Id, v.Visited));
        if (item.Value != null)
        {
          foreach (var edge in item.Value)
          {
            builder.AppendLine(string.Format("\tE: {0} - {1} of {2}", edge.Door, edge.OtherDoor, edge.OtherRoomIndex));
          }
        }
      }
      return builder.ToString();
    }
  }

  /// <summary>
  /// The ProtoInclude tags let protobuf-net store the concrete subclass, so deserialized keys come
  /// back as RoomNodeData or BlockNodeData and their overrides run.
  /// </summary>
  [ProtoContract]
  [ProtoInclude(10, typeof(RoomNodeData))]
  [ProtoInclude(20, typeof(BlockNodeData))]
  public class NodeData
  {
    [ProtoMember(1)]
    public int Id;

    [ProtoMember(2)]
    public bool Visited;

    [ProtoMember(3)]
    public string ConfigName;

    /// <summary>
    /// Shared by every NodeData and set on the first Find call.
    /// </summary>
    protected static IEnumerable<RoomConfiguration> allConfigs;

    protected RoomConfiguration Find(string name)
    {
      if (allConfigs == null)
      {
        // LoadAll runs once here, but the SelectMany and Distinct query stays deferred and is
        // re-evaluated on each lookup; Distinct drops configurations listed in more than one
        // LayoutConfig.
        allConfigs = Resources.LoadAll<LayoutConfig>("Dungeon").SelectMany(m => m.AllConfigs).Distinct();

      }

      RoomConfiguration config = null;

      // Any exception thrown while enumerating the configs is logged and turns into a null result
      // instead of propagating.
      try
      {
        // Takes the first config whose name matches exactly and case-sensitively; no match gives
        // null.
        config = allConfigs.FirstOrDefault(m => m.name.Equals(name));
      }
      catch (Exception e)
      {
        Debug.LogError("failed to find config of " + name + "\n" + e.Message);
      }

      return config;
    }

    public virtual void Log(StringBuilder builder)
    {

    }

    /// <summary>
    /// The base versions return null; only the subclasses build rooms.
    /// </summary>
    public virtual Room Create()
    {
      return null;
    }

    public virtual RoomConfiguration FindConfig()
    {
      return null;
    }
  }

  [ProtoContract]
  public class RoomNodeData : NodeData
  {
    /// <summary>
    /// Returns null when the name no longer resolves. An EmptyConfiguration produces an EmptyRoom,
    /// and any other config produces a plain Room. The saved Visited flag sets both Visited and
    /// DontSaveOnEntrance.
    /// </summary>
    public override Room Create()
    {
      Room room = null;
      RoomConfiguration config = FindConfig();
      if (config)
      {
        config.InitDoors();
        if (config is EmptyConfiguration)
        {
          room = new EmptyRoom(Id, config);
        }
        else
        {
          room = new Room(Id, config);
        }
        room.Visited = Visited;
        room.DontSaveOnEntrance = Visited;
        room.AddCustomDoors(room.AvailableDoors, 1.28f);
      }
      return room;
    }

    public override RoomConfiguration FindConfig()
    {
      return Find(ConfigName);
    }

    public override void Log(StringBuilder builder)
    {
      builder.AppendLine(string.Format("V: {0} - {1} - {2}", ConfigName, Id, Visited));
    }
  }

  [ProtoContract]
  public class BlockNodeData : NodeData
  {
    /// <summary>
    /// Nested graph of the block's inner rooms, using the same index-based edge scheme as
    /// LayoutData.Graph.
    /// </summary>
    [ProtoMember(1)]
    public Dictionary<NodeData, List<EdgeData>> Graph;

    /// <summary>
    /// Builds the block from its own config, then rebuilds the inner graph. First it adds one
    /// vertex per nested key in key order, then it resolves each edge's door indices against those
    /// vertices. An edge whose OtherRoomIndex is negative keeps a null other door.
    /// </summary>
    public override Room Create()
    {
      Block room = null;
      RoomConfiguration config = FindConfig();
      if (config)
      {
        config.InitDoors();
        // The as-cast gives null when the config is not a HybridConfiguration.
        room = new Block(Id, config as HybridConfiguration);
        Graph<RoomConfiguration, DoorConfiguration> parsed = new Graph<RoomConfiguration, DoorConfiguration>(Graph.Count);
        foreach (var data in Graph.Keys)
        {
          config = Find(data.ConfigName);
          parsed.Vertices.Add(config);
        }

        // Index i lines up with parsed.Vertices[i] because both loops walk Graph's keys in the
        // same order; for example, the third key's edges are attached to Vertices[2].
        for (var i = 0; i < Graph.Count; i++)
        {
          var edges = Graph.ElementAt(i).Value;

          if (edges != null)
          {
            config = parsed.Vertices[i];
            foreach (var e in edges)
            {
              DoorConfiguration otherDoor = null;
              DoorConfiguration doorU = config.Doors[e.Door];

              if (e.OtherRoomIndex >= 0)
              {
                otherDoor = parsed.Vertices[e.OtherRoomIndex].Doors[e.OtherDoor];
              }
              parsed.AddEdgeOfVertex(config, Tuple.Create(doorU, otherDoor));
            }
          }
        }

        room.Visited = Visited;
        room.DontSaveOnEntrance = Visited;
        // This is a deferred Select over Graph's keys, so it yields their Visited flags at the
        // time it is enumerated.
        room.VisitedState = Graph.Keys.Select(m => m.Visited);
        room.SetGraph(parsed);

        room.AddCustomDoors(room.AvailableDoors, 1.28f);
      }
      return room;
    }

    public override RoomConfiguration FindConfig()
    {
      return Find(ConfigName);
    }

    public override void Log(StringBuilder builder)
    {
      builder.AppendLine(string.Format("B: {0} - {1}", ConfigName, Id));
      builder.AppendLine(LayoutData.Log(Graph));
    }
  }

  /// <summary>
  /// Door and OtherDoor are indices into each room's door list; OtherRoomIndex is the other node's
  /// position in the graph's key order.
  /// </summary>
  [ProtoContract]
  public class EdgeData
  {
    [ProtoMember(1)]
    public int Door;

    [ProtoMember(2)]
    public int OtherRoomIndex;

    [ProtoMember(3)]
    public int OtherDoor;

  }
}
