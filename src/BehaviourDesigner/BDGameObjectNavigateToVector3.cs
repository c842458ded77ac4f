/*
 * Sends a unit to a fixed Vector3 point through the UnitMoveController on it or its children, and
 * runs until the controller stops moving. A unit already within Tolerance succeeds at once without
 * issuing a move.
 */
using BehaviorDesigner.Runtime;
using BehaviorDesigner.Runtime.Tasks;
using UnityEngine;

namespace SeldaVan
{
	[TaskCategory("LORVIRA/Move")]
	[TaskDescription("Unit navigate from current postion to PosTarget")]
	public class BDGameObjectNavigateToVector3 : Action
	{
		public SharedGameObject UnitMove;

		public SharedVector3 PosTarget;

		public SharedFloat Tolerance;

		private UnitMoveController _uc;

		private bool _noNeedMove;

		public override void OnStart()
		{
			_noNeedMove = false;
			GameObject defaultGameObject = GetDefaultGameObject(UnitMove.Value);
			_uc = defaultGameObject.GetComponentInChildren<UnitMoveController>();
			if (_uc == null)
			{
				return;
			}
			if (Vector3.Distance(defaultGameObject.transform.position, PosTarget.Value) <= Tolerance.Value)
			{
				_noNeedMove = true;
			}
			else
			{
				_uc.UnitMove(defaultGameObject.transform.position, PosTarget.Value);
			}
		}

		public override TaskStatus OnUpdate()
		{
			if (_noNeedMove)
			{
				return TaskStatus.Success;
			}
			// A unit without a controller counts as success here, so the tree moves on without any
			// movement.
			if (_uc == null)
			{
				return TaskStatus.Success;
			}
			if (!_uc.IsUnitMoving())
			{
				return TaskStatus.Success;
			}
			return TaskStatus.Running;
		}
	}
}
