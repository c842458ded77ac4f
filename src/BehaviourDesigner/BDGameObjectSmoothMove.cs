/*
 * Eases a unit toward a target object or point with Vector3.SmoothDamp, capped at maxSpeed. It
 * succeeds once Duration seconds have elapsed, when the unit sits exactly on the target, or after
 * a collision with a Default-layer object is reported to the task.
 */
using BehaviorDesigner.Runtime;
using BehaviorDesigner.Runtime.Tasks;
using UnityEngine;

namespace SeldaVan
{
	[TaskCategory("LORVIRA/Move")]
	[TaskDescription("move the unit ")]
	public class BDGameObjectSmoothMove : Action
	{
		[BehaviorDesigner.Runtime.Tasks.Tooltip("移动的单位")]
		public SharedGameObject TriggeringGameObject;

		[BehaviorDesigner.Runtime.Tasks.Tooltip("移动到的目标物体或目标点，设置了哪个就使用哪个")]
		public SharedGameObject TargetGameObject;

		public SharedVector3 TargetPosition;

		public SharedFloat maxSpeed;

		public SharedFloat Duration;

		private float _timer;

		private GameObject _self;

		private UnitController _uc;

		private Vector3 velocity = Vector3.zero;

		private float maxVelocity;

		private Vector3 targetPos;

		private bool hitCollider;

		public override void OnStart()
		{
			_self = GetDefaultGameObject(TriggeringGameObject.Value) ?? gameObject;
			_uc = GetComponent<UnitController>();
			_timer = 0f;
			maxVelocity = maxSpeed.Value;
			targetPos = (TargetGameObject.Value ? TargetGameObject.Value.transform.position : TargetPosition.Value);
			// Copying the unit's z keeps the motion planar and lets the exact-equality check below
			// be met.
			targetPos.z = _self.transform.position.z;
			hitCollider = false;
		}

		public override TaskStatus OnUpdate()
		{
			if (Duration.Value <= 0f || _timer >= Duration.Value)
			{
				return TaskStatus.Success;
			}
			// Duration also serves as SmoothDamp's smooth time, and velocity carries the current
			// speed from frame to frame through the ref field.
			_self.transform.position = Vector3.SmoothDamp(_self.transform.position, targetPos, ref velocity, Duration.Value, maxVelocity);
			_timer += Time.deltaTime;
			if (_self.transform.position == targetPos || hitCollider)
			{
				return TaskStatus.Success;
			}
			return TaskStatus.Running;
		}

		/// <summary>
		/// Only sets a flag, which the next OnUpdate turns into success.
		/// </summary>
		public override void OnCollisionEnter2D(Collision2D collision)
		{
			if (collision.gameObject.layer == LayerMask.NameToLayer("Default"))
			{
				hitCollider = true;
			}
		}

		public override void OnReset()
		{
		}
	}
}
