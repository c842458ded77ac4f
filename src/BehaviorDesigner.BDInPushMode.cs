/*
 * A behaviour-tree condition that succeeds while the player is pushing the given target. OnStart
 * finds the Pushable and the followed player's push controller once. OnUpdate then compares them
 * on every tick.
 */
using BehaviorDesigner.Runtime;
using BehaviorDesigner.Runtime.Tasks;
using SeldaVan;
using UnityEngine;
namespace LordeTo
{
	public class BDInPushMode : Conditional
	{
		public SharedGameObject Target;

		private Pushable target;

		private PlayerPushController player;

		public override void OnStart()
		{
			GameObject defaultGameObject = base.GetDefaultGameObject(this.Target.Value);
			this.target = defaultGameObject.GetComponentInChildren<Pushable>();
			// The player is reached through the active camera follower. If there is none, player
			// stays unset and OnUpdate returns Failure.
			if (CameraFollower.active)
			{
				this.player = CameraFollower.active.GetComponentInChildren<PlayerPushController>();
			}
		}

		public override TaskStatus OnUpdate()
		{
			if (this.player && this.player.IsPushing && this.target && this.player.Target == this.target)
			{
				return TaskStatus.Success;
			}
			return TaskStatus.Failure;
		}
	}
}
