/*
 * Moves a game object in a straight line toward TargetPosition over exactly Duration seconds, in
 * world or local space. OnStart measures the distance in the chosen space, trims DistanceOffset
 * from it and clips it against MovementUtility.Mask with a 1.5 clearance. It then records the
 * start and end points, and OnUpdate interpolates between them by elapsed time. When no object is
 * set, the task's own game object moves.
 */
using BehaviorDesigner.Runtime;
using BehaviorDesigner.Runtime.Tasks;
using BehaviorDesigner.Runtime.Tasks.Movement;
using UnityEngine;

namespace SeldaVan
{
	[TaskCategory("LORVIRA/Move")]
	[TaskDescription("move the unit within duration")]
	public class BDGameObjectMoveDuration : Action
	{
		public SharedGameObject TargetGameObject;

		public SharedVector3 TargetPosition;

		public SharedFloat DistanceOffset;

		public SharedFloat Duration;

		public SharedBool Local;

		private float _timer;

		private float _duration;

		private GameObject _target;

		private Vector3 _TargetPos;

		private Vector3 _CurrentPos;

		public override void OnStart()
		{
			_target = GetDefaultGameObject(TargetGameObject.Value);
			if (_target == null)
			{
				_target = gameObject;
			}
			Vector3 toTarget = TargetPosition.Value - _target.transform.position;
			float distance = toTarget.magnitude;
			if (Local.Value)
			{
				toTarget = TargetPosition.Value - _target.transform.localPosition;
				distance = toTarget.magnitude;
			}
			_duration = Duration.Value;
			_timer = 0f;
			float movementOffset = 1.5f;
			if (Local.Value)
			{
				toTarget = TargetPosition.Value - _target.transform.localPosition;
				// Casting to Vector2 drops z, so the direction lies in the plane.
				Vector2 normalized = ((Vector2)toTarget).normalized;
				// The offset applies only if it leaves a positive distance: a distance of 5 with
				// an offset of 2 gives 3, while an offset of 6 leaves 5 unchanged.
				if (distance - DistanceOffset.Value > 0f)
				{
					distance -= DistanceOffset.Value;
				}
				distance = MovementUtility.GetTargetDistance(MovementUtility.Mask, _target.transform.position, normalized, distance, movementOffset);
				_TargetPos = _target.transform.localPosition + (Vector3)normalized * distance;
				_CurrentPos = _target.transform.localPosition;
			}
			else
			{
				toTarget = TargetPosition.Value - _target.transform.position;
				Vector2 normalized2 = toTarget.normalized;
				if (distance - DistanceOffset.Value > 0f)
				{
					distance -= DistanceOffset.Value;
				}
				distance = MovementUtility.GetTargetDistance(MovementUtility.Mask, _target.transform.position, normalized2, distance, movementOffset);
				_TargetPos = _target.transform.position + (Vector3)normalized2 * distance;
				_CurrentPos = _target.transform.position;
			}
		}

		public override TaskStatus OnUpdate()
		{
			// A non-positive Duration fails the task instead of jumping to the end.
			if (_duration <= 0f)
			{
				return TaskStatus.Failure;
			}
			if (_timer >= _duration)
			{
				return TaskStatus.Success;
			}
			_timer += Time.deltaTime;
			// The clipped path always takes the full Duration, so a shorter path means a slower
			// move.
			Vector3 position = Vector3.Lerp(_CurrentPos, _TargetPos, _timer / _duration);
			if (Local.Value)
			{
				_target.transform.localPosition = position;
			}
			else
			{
				_target.transform.position = position;
			}
			return TaskStatus.Running;
		}

		public override void OnReset()
		{
		}
	}
}
