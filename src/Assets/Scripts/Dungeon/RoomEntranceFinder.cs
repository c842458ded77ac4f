/*
 * During a traversal, records the far door of any edge that leads into the target room, along with
 * its index in that room; later matches overwrite earlier ones, and Entrance stays -1 if none is
 * seen.
 */
namespace ProceduralDungeon
{
  public class RoomEntranceFinder : IVisitor<Room, Door>
  {
    private Room target;
    public Door Door { get; private set; }
    public int Entrance { get; private set; }

    public RoomEntranceFinder(Room room)
    {
      target = room;
      Entrance = -1;
    }

    public void VisitEdge(Door d0, Door d1)
    {
      if (d1.Room == target)
      {
        this.Door = d1;
        this.Entrance = target.GetDoorIndex(d1);
      }
    }

    public void VisitVertex(Room vertex)
    {

    }
  }
}
