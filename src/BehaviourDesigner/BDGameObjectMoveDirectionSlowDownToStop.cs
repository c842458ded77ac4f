/*
 * Slides a unit along its UnitController's current UnitMovementDirection, with speed falling
 * linearly from Speed to zero over Duration seconds. The target object or point only sets the
 * starting speed, which is scaled down when braking would carry the unit past it. Each frame's
 * step is clipped against Mask, so the unit halts at obstacles.
 */
using BehaviorDesigner.Runtime;
using BehaviorDesigner.Runtime.Tasks;
using BehaviorDesigner.Runtime.Tasks.Movement;
using UnityEngine;

namespace SeldaVan
{
	[TaskCategory("LORVIRA/Move")]
	[TaskDescription("move the unit ")]
	public class BDGameObjectMoveDirectionSlowDownToStop : Action
	{
		[BehaviorDesigner.Runtime.Tasks.Tooltip("移动的单位")]
		public SharedGameObject TriggeringGameObject;

		[BehaviorDesigner.Runtime.Tasks.Tooltip("移动到的目标物体或目标点，设置了哪个就使用哪个")]
		public SharedGameObject TargetGameObject;

		public SharedVector3 TargetPosition;

		public SharedFloat Speed;

		public LayerMask Mask = LayerMask.GetMask(new string[1] { "Default" });

		public SharedFloat Duration;

		private float _timer;

		private GameObject _target;

		private UnitController _uc;

		private float _speed;

		public override void OnStart()
		{
			_target = GetDefaultGameObject(TriggeringGameObject.Value) ?? gameObject;
			_uc = _target.GetComponent<UnitController>();
			_timer = 0f;
			_speed = Speed.Value;
			Vector3 toTarget = (TargetGameObject.Value ? TargetGameObject.Value.transform.position : TargetPosition.Value) - _target.transform.position;
			float magnitude = toTarget.magnitude;
			// Decaying linearly to zero covers half of speed times duration. For example, speed 10
			// and duration 1 cover 5; a target 2 away scales the speed by 2 / 5 * 0.3, down to
			// 1.2.
			float brakeDistance = 0.5f * _speed * Duration.Value;
			if (brakeDistance > magnitude && magnitude > 0f)
			{
				_speed *= magnitude / brakeDistance * 0.3f;
			}
		}

		public override TaskStatus OnUpdate()
		{
			if (Duration.Value <= 0f)
			{
				return TaskStatus.Success;
			}
			if (_timer >= Duration.Value)
			{
				return TaskStatus.Success;
			}
			_timer += Time.deltaTime;
			// The lerp factor reaches 1 at Duration, so the final frame's step is zero.
			float step = Mathf.Lerp(_speed, 0f, Mathf.Min(_timer, Duration.Value) / Duration.Value) * Time.deltaTime;
			step = MovementUtility.GetTargetDistance(Mask, _target.transform.position, _uc.UnitMovementDirection, step, 0f);
			_target.transform.position += _uc.UnitMovementDirection * step;
			return TaskStatus.Running;
		}

		public override void OnReset()
		{
		}
	}
}
