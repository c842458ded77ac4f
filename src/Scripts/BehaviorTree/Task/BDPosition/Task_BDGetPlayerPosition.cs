/*
 * Picks a player object relative to this unit and stores its transform, position and GameObject in
 * shared variables. NearestPlayer chooses between a scan for the closest player and the local
 * client's unit. A non-empty fake player list then overrides that choice with the nearest fake
 * player, and the list is rewritten sorted and without nulls. When nothing is found, the unit
 * stores itself and logs an error.
 */
using System.Linq;
using BehaviorDesigner.Runtime;
using BehaviorDesigner.Runtime.Tasks;
using UnityEngine;
using UnitSpawn;
using Tooltip = BehaviorDesigner.Runtime.Tasks.TooltipAttribute;

namespace SeldaVan
{
    [TaskCategory("SCB/Position"), TaskDescription("Get Player position ")]

    public class BDGetPlayerPosition : Action
    {
        [Tooltip("true:选择距离当前单位最近的玩家； false：本机玩家")]
        public bool NearestPlayer = true;     //默认为true
        public SharedTransform StoreValue;
        public SharedGameObject StoreGameObject;
        public SharedVector3 StorePos;        //存储获取到的位置

        public override void OnStart()
        {
            GameObject go = null;
            float distance = 0;

            UnitMgr unitMgr = UnitMgr.shared;
            if (NearestPlayer)
            {
                // Slots 0 to 15 are scanned; a later player replaces the current pick only when it
                // is strictly closer, so ties keep the lower slot.
                for (int i = 0; i < 16; i++)//16 plays is max
                {
                    GameObject player = unitMgr.GetUnit(i);
                    if (player != null)
                    {
                        if (go == null)
                        {
                            go = player;
                            distance = Vector3.Distance(go.transform.position, this.gameObject.transform.position);
                        }
                        else
                        {
                            float distance_1 = Vector3.Distance(player.transform.position, this.gameObject.transform.position);
                            if (distance_1 < distance)
                            {
                                distance = distance_1;
                                go = player;
                            }
                        }
                    }
                }
            }
            else
            {
                go = unitMgr.GetUnit(GameNetWorkMgr.shared.ClientIndex);
            }

            // Vector2.SqrMagnitude receives the Vector3 difference converted to Vector2, so only x
            // and y count; any null-free fake player wins over the player chosen above.
            var players =
                (from m in UnitMgr.shared.FakePlayers
                where m != null
                orderby Vector2.SqrMagnitude(transform.position - m.transform.position)
                select m).ToList();
            if (players.Any())
            {
                go = players.First();
            }

            // Rewriting the list drops null or destroyed entries and leaves it ordered
            // nearest-first for this unit.
            UnitMgr.shared.FakePlayers.Clear();
            UnitMgr.shared.FakePlayers.AddRange(players);

            if (go != null)
            {
                StoreValue.Value = go.transform;
                if (StorePos != null) StorePos.Value = go.transform.position;
                if (StoreGameObject != null) StoreGameObject.Value = go;
            }
            else
            {
                Debug.LogError("Can't find player, set to self instead!", this.gameObject);
                //update player might not spawn yet
                go = this.gameObject;
                StoreValue.Value = go.transform;
                if (StorePos != null) StorePos.Value = go.transform.position;
                if (StoreGameObject != null) StoreGameObject.Value = go;
            }
        }

        public override TaskStatus OnUpdate()
        {
            // Success depends only on whether slot 0 holds a unit, not on what OnStart stored.
            if (!UnitMgr.shared.GetUnit(0)) return TaskStatus.Failure;
            return TaskStatus.Success;
        }
    }
}
