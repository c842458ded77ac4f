/*
 * Maintains UnitMgr's fake player list: one action appends an object to it, and the other picks
 * the entry nearest this unit in the x-y plane and writes it to FakePlayer.
 */
using System.Linq;
using UnityEngine;
using BehaviorDesigner.Runtime;
using BehaviorDesigner.Runtime.Tasks;
using UnitSpawn;

namespace SeldaVan
{
    [TaskCategory("SCB/Unit"), TaskDescription("Set an object as fake player")]
    public class BDSetFakePlayer : Action
    {
        public SharedGameObject Object;

        public override void OnStart()
        {
            // The value is appended as given; null entries are dropped only when a nearest lookup
            // rebuilds the list.
            UnitMgr.shared.FakePlayers.Add(Object.Value);
        }
    }

    [TaskCategory("SCB/Unit"), TaskDescription("Find nearest fake player")]
    public class BDGetNearestFakePlayer : Action
    {
        public SharedGameObject FakePlayer;
        private bool found;

        public override void OnStart()
        {
            var players =
                (from m in UnitMgr.shared.FakePlayers     //src
                where m != null                          //linq expression
                orderby Vector2.SqrMagnitude(
                    transform.position - m.transform.position)
                select m).ToList();                      //dst

            found = false;
            if (players.Any())
            {
                found = true;
                FakePlayer.Value = players.First();
            }

            // The list is rewritten nearest-first for this unit with null or destroyed entries
            // removed; an empty result makes OnUpdate return Failure.
            UnitMgr.shared.FakePlayers.Clear();
            UnitMgr.shared.FakePlayers.AddRange(players);
        }

        public override TaskStatus OnUpdate()
        {
            if (!found) return TaskStatus.Failure;
            return TaskStatus.Success;
        }
    }

}
