/*
 * Corridor area between rooms, marked obsolete. Entering it disables the other tunnels and is
 * accepted only when it has no switches or has been unlocked through Lock(false). While the player
 * stays, LightTune compares the player's distance to the first two doors along whichever axis
 * separates them more.
 */
using System;
using System.Collections.Generic;
using ProceduralDungeon;
using UnityEngine;

namespace LordeTo
{
    [Obsolete("Tunnel is no longer in use")]
    public class RoomTunnel : Area
    {
        [HideInInspector]
        public List<ProceduralDungeon.Door> ListProceduralDungeonDoors = new List<ProceduralDungeon.Door>();

        [UnityEngine.HideInInspector]
        public Corridor InternalCorridor;                            
        public List<Collider2D> Doors = new List<Collider2D>();
        public List<DoorSwitch> Switches = new List<DoorSwitch>();

        private bool unlocked;
        /// <summary>
        /// Lock(false) unlocks every switch and sets the flag. Lock(true) only clears the flag and
        /// leaves the switches as they are.
        /// </summary>
        public void Lock(bool value)
        {
            foreach(var it in Switches)
            {
                if(!value) it.Unlock();
            }
            unlocked = !value;
        }

        /// <summary>
        /// Returns true when there are no switches or the tunnel was unlocked.
        /// </summary>
        protected override bool OnAreaEnter(GameObject player)
        {
            DungeonMgr.DisableOtherTunnels(this);
            return Switches.Count == 0 || unlocked;
        }

        protected override void OnAreaExit()
        {
            
        }

        public void LightTune(GameObject player)
        {
            // Needs two door positions to compare.
            if (ListProceduralDungeonDoors.Count < 2)
            {
                return;
            }
            var pos1 = ListProceduralDungeonDoors[0].Position;
            var pos2 = ListProceduralDungeonDoors[1].Position;
            var posDir = (pos1 - pos2)/2;

            if (Mathf.Approximately(posDir.x, 0)) { }

            if(Mathf.Approximately(posDir.y, 0)) { }

            var xDis = Mathf.Abs(pos1.x - pos2.x);

            var yDis = Mathf.Abs(pos1.y - pos2.y);

            // Picks the axis with the larger separation, e.g. doors at (0, 0) and (5, 1) compare x
            // distances.
            if (xDis >= yDis)
            {
                var disRemain0 = Mathf.Abs(player.transform.position.x - pos1.x);
                var disRemain1 = Mathf.Abs(player.transform.position.x - pos2.x);
            }
            else
            {             
                var disRemain0 = Mathf.Abs(player.transform.position.y - pos1.y);
                var disRemain1 = Mathf.Abs(player.transform.position.y - pos2.y);              
            }      
        }   

        protected override void OnAreaStayPlayer(GameObject player)
        {
            base.OnAreaStayPlayer(player);
            LightTune(player);
        }
    }
}
