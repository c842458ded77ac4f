/*
 * Spawns a ThrowStoneWithoutCollisionDetection item at the throwing unit, gives it a speed and a
 * target point, and mirrors it to match the facing of the unit's Spine animation. A helper also
 * scans the unit manager's slots for the unit closest to the task's own GameObject.
 */
using BehaviorDesigner.Runtime;
using BehaviorDesigner.Runtime.Tasks;
using Tooltip = BehaviorDesigner.Runtime.Tasks.TooltipAttribute;
using UnityEngine;
using Mivador;
using NorviLor;
using UnitSpawn;

namespace SeldaVan
{
    [TaskCategory("SCB/Action")]
    [TaskDescription("投掷物品")]
    [TaskIcon("{SkinColor}SendMsg2AI.png")]
    public class UnitThrowItemWithoutCollision : Action
    {
        public SharedFloat speed;

        [Tooltip("执行投掷动作的单位")]
        public SharedGameObject triggeringGameObject;

        [Tooltip("目标坐标")] public SharedVector3 targetpos;

        [Tooltip("投掷动作物品Prefab")] public SharedGameObject itemPrefabGameObject;

        public override void OnStart()
        {
            GameObject go = GetDefaultGameObject(triggeringGameObject.Value);
            GameObject item = GameObject.Instantiate(itemPrefabGameObject.Value);
            var stone = item.GetComponentInChildren<ThrowStoneWithoutCollisionDetection>();
            // An item lacking the component stays where the prefab placed it, with nothing set.
            if (stone == null)
            {
                return;
            }

            item.transform.position = go.transform.position;
            stone.Speed = speed.Value;
            stone.TargetPos = targetpos.Value;
            var unitController = go.GetComponentInChildren<UnitController>();
            // Each link is checked, so a unit without a controller, action manager or Spine
            // animation keeps the stone's original scale.
            if (unitController != null && unitController.ActionMgr != null && unitController.ActionMgr.SpineAnim != null)
            {
                var scale = stone.transform.localScale;
                // Only the sign of the animation's x scale is used, so a facing of -0.5 flips the
                // stone without resizing it.
                scale.x *= Mathf.Sign(unitController.ActionMgr.SpineAnim.transform.localScale.x);
                stone.transform.localScale = scale;
            }
        }

        /// <summary>
        /// Scans 16 fixed UnitMgr slots, skips empty ones and keeps the unit nearest to this task's
        /// GameObject. It returns null when every slot is empty, and on equal distances the lower
        /// slot wins because only a strictly smaller distance replaces it.
        /// </summary>
        private GameObject FindNearestPlayer()
        {
            GameObject nearest = null;
            UnitMgr unitMgr = Singleton<UnitMgr>.shared;
            float tempmini = 0;
            for (int i = 0; i < 16; i++)
            {
                GameObject tempUnit = unitMgr.GetUnit(i);
                if (tempUnit == null)
                {
                    continue;
                }

                if (nearest == null)
                {
                    nearest = tempUnit;
                    tempmini = Vector3.Distance(nearest.transform.position, gameObject.transform.position);
                }
                else
                {
                    float tempdis = Vector3.Distance(tempUnit.transform.position, gameObject.transform.position);
                    if (tempdis < tempmini)
                    {
                        tempmini = tempdis;
                        nearest = tempUnit;
                    }
                }
            }

            return nearest;
        }

        public override TaskStatus OnUpdate()
        {
            return TaskStatus.Success;
        }

        public override void OnReset()
        {
        }
    }
}
