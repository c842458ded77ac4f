/*
 * Three traversal visitors that ignore edges and act on each vertex in visit order. LayoutVisitor
 * lets each room enqueue its scene names, LayoutSequencer queues the rooms themselves, and
 * OnceOnlyVisitor lets rooms record names into a list. Each starts with an empty collection, so
 * reusing one instance accumulates results across traversals.
 */
using System.Collections.Generic;

namespace ProceduralDungeon
{
  public class LayoutVisitor : IVisitor<Room, Door>
  {
    public Queue<string> SceneNames
    {
      get; set;
    }

    public LayoutVisitor()
    {
      SceneNames = new Queue<string>();
    }

    public void VisitEdge(Door d0, Door d1)
    {

    }

    public void VisitVertex(Room vertex)
    {
      vertex.EnqueueSceneName(SceneNames);
    }
  }

  public class LayoutSequencer : IVisitor<Room, Door>
  {
    public Queue<Room> Rooms;
    public LayoutSequencer()
    {
      Rooms = new Queue<Room>();
    }
    public void VisitEdge(Door d0, Door d1)
    {
    }

    public void VisitVertex(Room vertex)
    {
      Rooms.Enqueue(vertex);
    }
  }

  public class OnceOnlyVisitor : IVisitor<Room, Door>
  {
    public List<string> SceneNames
    {
      get; set;
    }
    public OnceOnlyVisitor()
    {
      SceneNames = new List<string>();
    }

    public void VisitEdge(Door d0, Door d1)
    {
    }

    public void VisitVertex(Room vertex)
    {
      vertex.RecordOnceOnlyRooms(SceneNames);
    }
  }
}
