/*
 * Moves a game object in a straight line toward a shared target position at a fixed speed, as a
 * behaviour-tree action. In world mode OnStart first snaps the target to the nearest A* graph
 * node. It then shortens the path by OffsetDistance, clips it against obstacles in Mask and stores
 * the start and end points. OnUpdate interpolates between those points over distance / Speed
 * seconds and writes each result through SetPosition.
 */
using BehaviorDesigner.Runtime;
using BehaviorDesigner.Runtime.Tasks;
using BehaviorDesigner.Runtime.Tasks.Movement;
using Pathfinding;
using UnityEngine;

namespace SeldaVan
{
	[TaskCategory("LORVIRA/Move")]
	[TaskDescription("move the unit ")]
	public class BDGameObjectMove : Action
	{
		public SharedBool CheckBorder;

		public SharedGameObject TargetGameObject;

		public SharedVector3 TargetPosition;

		public SharedFloat OffsetDistance;

		public SharedFloat Speed;

		public SharedFloat MovementOffset = 0.3f;

		public LayerMask Mask = LayerMask.GetMask(new string[1] { "Default" });

		public SharedBool Local;

		private float _timer;

		private float _duration;

		private GameObject _target;

		private Vector3 _TargetPos;

		private Vector3 _CurrentPos;

		public override void OnStart()
		{
			Vector2 value = TargetPosition.Value;
			if ((bool)AstarPath.active && !Local.Value)
			{
				value = AstarPath.active.GetNearest(TargetPosition.Value).position;
			}
			_target = GetDefaultGameObject(TargetGameObject.Value);
			Vector2 startPos = (Local.Value ? _target.transform.localPosition : _target.transform.position);
			Vector2 normalized = (value - startPos).normalized;
			float distance = Vector3.Distance(startPos, value);
			// At least a tenth of the distance is kept: a distance of 10 with an offset of 12
			// gives 10 - 12 = -2, so 1 is used; an offset of 3 gives 7.
			distance = Mathf.Max(0.1f * distance, distance - OffsetDistance.Value);
			UnitController component = base.GetComponent<UnitController>();
			if (component != null)
			{
				component.UnitMovementDirection = normalized;
			}
			distance = MovementUtility.GetTargetDistance(Mask, _target.transform.position, normalized, distance, MovementOffset.Value);
			_timer = 0f;
			_duration = 0f;
			// A zero or negative speed leaves _duration at 0, so the first OnUpdate jumps straight
			// to _TargetPos.
			if (Speed.Value > 0f)
			{
				_duration = distance / Speed.Value;
			}
			_CurrentPos = startPos;
			_TargetPos = startPos + normalized * distance;
		}

		public override TaskStatus OnUpdate()
		{
			// Writing _TargetPos on the last tick places the object exactly on the end point.
			if (_duration <= 0f || _timer >= _duration)
			{
				SetPosition(_TargetPos);
				return TaskStatus.Success;
			}
			_timer += Time.deltaTime;
			Vector3 pos = Vector3.Lerp(_CurrentPos, _TargetPos, _timer / _duration);
			SetPosition(pos);
			return TaskStatus.Running;
		}

		private void SetPosition(Vector3 pos)
		{
			if (Local.Value)
			{
				_target.transform.localPosition = pos;
			}
			else
			{
				_target.transform.position = pos;
			}
		}

		public override void OnReset()
		{
		}
	}
}
