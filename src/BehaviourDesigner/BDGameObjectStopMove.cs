/*
 * Tells the UnitMoveController on the unit or its children to stop, and succeeds on the first
 * update whether or not a controller was found.
 */
using BehaviorDesigner.Runtime;
using BehaviorDesigner.Runtime.Tasks;
using UnityEngine;

namespace SeldaVan
{
	[TaskCategory("LORVIRA/Move")]
	[TaskDescription("Unit stop moving")]
	public class BDGameObjectStopMove : Action
	{
		public SharedGameObject UnitMove;

		private UnitMoveController _uc;

		public override void OnStart()
		{
			GameObject defaultGameObject = GetDefaultGameObject(UnitMove.Value);
			_uc = defaultGameObject.GetComponentInChildren<UnitMoveController>();
			if (!(_uc == null))
			{
				_uc.UnitStop();
			}
		}

		public override TaskStatus OnUpdate()
		{
			return TaskStatus.Success;
		}
	}
}
