/*
 * When its clip starts playing, eases the main camera toward the bound target over the clip's
 * duration.
 */
using UnityEngine;
using UnityEngine.Playables;
namespace LordeTo
{
	public class CameraFocusBehaviour : PlayableBehaviour
	{
		public Transform target;

		public LeanTweenType tween;

		public override void OnBehaviourPlay(Playable playable, FrameData info)
		{
			Camera main = Camera.main;
			if (!main)
			{
				return;
			}
			float duration = (float)playable.GetDuration();
			Vector3 position = this.target.position;
			// The target is moved to the camera's depth so the tween changes only x and y. This is
			// a lasting change to the target's own position.
			position.z = Camera.main.transform.position.z;
			this.target.position = position;
			LeanTween.move(Camera.main.gameObject, this.target, duration).setEase(this.tween);
		}
	}
}
