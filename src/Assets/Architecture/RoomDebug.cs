/*
 * Debug helper that shows a `Room` as a scaled transform and writes the transform's position back
 * through `MoveTo` each frame, so dragging it moves the room.
 */
using UnityEngine;

namespace ProceduralDungeon
{
    public class RoomDebug : MonoBehaviour
    {
        private Room room;

        public void SetRoom(Room room) {
            this.room = room;
            transform.position = room.Position;
            transform.localScale = room.Size;
        }

        private void Update()
        {
            var p = (Vector2)transform.position;
            if(room      != null
            && room.Position != p) {
                room.MoveTo(p);
            }
        }
    }
}
