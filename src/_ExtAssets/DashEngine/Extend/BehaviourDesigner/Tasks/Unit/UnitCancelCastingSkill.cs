/*
 * Cancels a unit's pending item use by calling ConsumeBtnCancel on the item handler of the first
 * UnitController found on the unit or its children, then succeeds.
 */
using BehaviorDesigner.Runtime;
using BehaviorDesigner.Runtime.Tasks;
using Tooltip = BehaviorDesigner.Runtime.Tasks.TooltipAttribute;
using UnityEngine;
using Mivador;

namespace SeldaVan
{
	[TaskCategory("SCB/Action")]
    [TaskDescription("取消道具释放动作")]
    [TaskIcon("{SkinColor}SendMsg2AI.png")]
    public class UnitCancelCastingSkill : Action
    {
		[Tooltip("执行动作的单位")]
		public SharedGameObject triggeringGameObject;
	
		public override void OnStart()
		{
			UnitController unitCtrl = GetDefaultGameObject(triggeringGameObject.Value).GetComponentInChildren<UnitController>();
            // A unit without a controller or an item handler is skipped silently.
            if (unitCtrl != null && unitCtrl.Items != null)
            {
                unitCtrl.Items.ConsumeBtnCancel();
            }
        }
	
        public override TaskStatus OnUpdate()
        {
            return TaskStatus.Success;
        }
	}
}
