/*
 * Pushes a unit along a fixed planar direction toward a target point at Speed for up to Duration
 * seconds. The path stops short of anything in the Default, Obstacle, ProgrammableObstacle or
 * Destructible layers. OnStart turns the clipped distance back into a travel time. OnUpdate steps
 * the position each frame until that time runs out, then fails if the unit's UnitController
 * reports water or a cliff.
 */
using BehaviorDesigner.Runtime;
using BehaviorDesigner.Runtime.Tasks;
using BehaviorDesigner.Runtime.Tasks.Movement;
using UnityEngine;

namespace SeldaVan
{
	[TaskCategory("LORVIRA/Move")]
	[TaskDescription("move the unit within duration")]
	public class BDGameObjectMoveDirection : Action
	{
		public SharedGameObject TriggeringGameObject;

		public SharedVector3 TargetPosition;

		public SharedFloat Speed;

		public SharedFloat Duration;

		private float _duration;

		private GameObject _triggeringUnit;

		private Vector3 _dir;

		public override void OnStart()
		{
			GameObject defaultGameObject = GetDefaultGameObject(TriggeringGameObject.Value);
			_triggeringUnit = defaultGameObject;
			Vector3 from = defaultGameObject.transform.position;
			Vector3 direction = (TargetPosition.Value - from).normalized;
			// Zeroing z keeps the move in the 2D plane.
			direction.z = 0f;
			_dir = direction;
			float distance = Speed.Value * Duration.Value;
			distance = MovementUtility.GetTargetDistance(LayerMask.GetMask("Default", "Obstacle", "ProgrammableObstacle", "Destructible"), defaultGameObject.transform.position, direction, distance, 0.3f);
			// A value of -1 means there is no room to move, and OnUpdate then finishes at once.
			// For example, Speed 4 and Duration 0.5 give 2 units; if that is clipped to 1, the
			// move lasts 0.25 s.
			_duration = -1f;
			if (distance > 0f)
			{
				_duration = distance / Speed.Value;
			}
		}

		public override TaskStatus OnUpdate()
		{
			if (_duration <= 0f)
			{
				UnitController component = _triggeringUnit.GetComponent<UnitController>();
				if ((bool)component && component.CheckWaterOrCliff())
				{
					return TaskStatus.Failure;
				}
				return TaskStatus.Success;
			}
			_triggeringUnit.transform.position += _dir * Speed.Value * Time.deltaTime;
			_duration -= Time.deltaTime;
			return TaskStatus.Running;
		}
	}
}
