/*
 * Pulls a game object toward TargetPosition by closing a Time.deltaTime / Duration fraction of the
 * remaining gap each frame, so it slows as it nears the point and snaps onto it within Tolerance.
 */
using BehaviorDesigner.Runtime;
using BehaviorDesigner.Runtime.Tasks;
using UnityEngine;

namespace SeldaVan
{
	[TaskCategory("LORVIRA/Move")]
	[TaskDescription("move the unit ")]
	public class GameObjectMoveTo : Action
	{
		public float Tolerance = 0.01f;

		public SharedGameObject TriggeringGameObject;

		public SharedVector3 TargetPosition;

		public SharedFloat Duration;

		private float _timer;

		private GameObject _tg;

		public override void OnStart()
		{
			_tg = GetDefaultGameObject(TriggeringGameObject.Value);
		}

		public override TaskStatus OnUpdate()
		{
			_timer += Time.deltaTime;
			if ((_tg.transform.position - TargetPosition.Value).magnitude <= Tolerance)
			{
				_tg.transform.position = TargetPosition.Value;
				return TaskStatus.Success;
			}
			// At 60 fps with Duration 1, each frame covers about 1/60 of the remaining gap, so the
			// approach is exponential and ends only through the Tolerance snap.
			_tg.transform.position = Vector3.Lerp(_tg.transform.position, TargetPosition.Value, Time.deltaTime / Duration.Value);
			return TaskStatus.Running;
		}

		public override void OnReset()
		{
			_timer = 0f;
		}
	}
}
