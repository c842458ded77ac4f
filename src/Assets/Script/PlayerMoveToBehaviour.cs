/*
 * Tweens the unit under the active CameraFollower to the stored Position with LeanTween when the
 * clip begins.
 */
using UnityEngine;
using UnityEngine.Playables;

namespace SeldaVan { 
public class PlayerMoveToBehaviour : PlayableBehaviour
{
	public PlayerMoveTo Asset;
	public Vector3 Position;

	UnitController uc;

	public override void OnGraphStart(Playable playable)
	{
		if (!CameraFollower.active) {
			return;
		}
		uc = CameraFollower.active.GetComponent<UnitController>();
	}

	public override void OnBehaviourPlay(Playable playable, FrameData info)
	{
		if (!uc) {
			return;
		}

		// The tween lasts as long as the clip, so the unit reaches Position as the clip ends.
		var duration = (float)playable.GetDuration();
		LeanTween.move(uc.gameObject, Position, duration);
	}
}
}
