/*
 * Spawns a throwable item at the throwing unit and launches it toward a target point. The item's
 * IThrowItem gets a unit-length direction and the thrower's controller. A ThrowStone is then given
 * speed, direction and auto-destroy and thrown at once. Any other item instead hands the thrower,
 * direction and target to its IPickupCommon component.
 */
using BehaviorDesigner.Runtime;
using BehaviorDesigner.Runtime.Tasks;
using Tooltip = BehaviorDesigner.Runtime.Tasks.TooltipAttribute;
using UnityEngine;

namespace SeldaVan
{
    [TaskCategory("SCB/Action")]
    [TaskDescription("投掷物品")]
    [TaskIcon("{SkinColor}SendMsg2AI.png")]
    public class UnitThrowItem : Action
    {
        public SharedFloat speed;

        [Tooltip("执行投掷动作的单位")]
        public SharedGameObject triggeringGameObject;

        [Tooltip("目标坐标")]
        public SharedVector3 targetpos;

        [Tooltip("投掷动作物品Prefab")]
        public SharedGameObject itemPrefabGameObject;

        [Tooltip("投掷物是否会延迟自销毁")]
        public SharedBool AutoDestroy = true;

        public override void OnStart()
        {
            GameObject go = GetDefaultGameObject(triggeringGameObject.Value);
            GameObject item = GameObject.Instantiate(itemPrefabGameObject.Value);
            item.transform.position = go.transform.position;
            var ti = item.GetComponentInChildren<NorviLor.IThrowItem>();
            // An item without IThrowItem stays where it was spawned, and nothing else is set up.
            if (ti == null)
            {
                return;
            }

            // The direction is normalized, so a target 3 right and 4 up gives (0.6, 0.8, 0).
            var dir = targetpos.Value - go.transform.position;
            ti.ThrowItemDirection = dir.normalized;
            ti.Thrower = go.GetComponentInParent<UnitController>();

            // The confirmation message is sent only when a UnitController is found on the thrower
            // or its parents.
            if (ti.Thrower != null)
                Mivador.Share<Mivador.MessageCenter>.shared.SendMessage("SYSTEM_PLAYER_THROW_ITEM_CONFIRM", ti.Thrower);
            ThrowStone cs;
            if ((cs=ti as ThrowStone) != null)
            {
                cs.Speed = speed.Value;
                cs.Direction = ti.ThrowItemDirection;
                cs.AutoDestroy = AutoDestroy.Value;
                cs.ThrowItem();
            }
                
            else
            {
                var pickupCommon = item.GetComponentInChildren<NorviLor.IPickupCommon>();
                if (pickupCommon != null)
                {
                    pickupCommon.UC = ti.Thrower;
                    pickupCommon.UnitDirection = ti.ThrowItemDirection;
                    pickupCommon.TargetPosition = targetpos.Value;
                }
            }
        }
    }
}
