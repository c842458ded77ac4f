/*
 * Collects one door per visited edge into PrimaryDoors: the second door when present, otherwise
 * the first. It also keeps the RoomCategory of the last collected door whose room is Big. Vertex
 * visits do nothing, and ToString prints one scene name and direction line per collected door.
 */
using System.Collections.Generic;
using System.Text;

namespace ProceduralDungeon {
    /// <summary>
    /// Call other visitors and store collected data.
    /// </summary>
    public class BlockDoorCollector : IVisitor<RoomConfiguration, DoorConfiguration> {

        public List<DoorConfiguration> PrimaryDoors { get; private set; }

        public RoomCategory Category { get; private set; }

        public BlockDoorCollector() {
            this.PrimaryDoors = new List<DoorConfiguration>();
        }

        public void VisitEdge(DoorConfiguration d0, DoorConfiguration d1) {
            // When d1 is null, as on an outside edge, the first door is used, so at least one end
            // must be non-null.
            DoorConfiguration primaryDoor = d1 ?? d0;
            if(primaryDoor.Room.Big) {
                this.Category = primaryDoor.RoomCategory;
            }
            this.PrimaryDoors.Add(primaryDoor);
        }

        public void VisitVertex(RoomConfiguration vertex) { }

        public override string ToString() {
            StringBuilder builder = new StringBuilder();
            foreach(DoorConfiguration config in PrimaryDoors) {
                builder.AppendLine(string.Format("{0} - {1}", config.Room.SceneName, config.Dir));
            }
            return builder.ToString();
        }
    }
}
