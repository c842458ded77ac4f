/*
 * CoLeave disables the player's AI control and faces the player down. After 0.3 seconds it moves
 * this effect onto the player, hides the player, plays animLeave once, and calls callback when
 * that animation completes. It stops early without calling callback when no player unit is found.
 */
using Spine;
using Spine.Unity;
using System.Collections;
using UnityEngine;
using SeldaVan;

public class RabbitHoleEffect : MonoBehaviour
{
	[SerializeField] string animArrive;
	[SerializeField] string animLeave;

	SkeletonAnimation spine;

	void Awake()
	{
		spine = GetComponent<SkeletonAnimation>();
	}

	public void Arrive(Vector3 position)
	{
	}

	public IEnumerator CoLeave(System.Action callback)
	{
		var player = CameraFollower.active.GetComponent<UnitController>();
		if (!player)
		{
			yield break;
		}

		player.GetComponent<UnitBehaviorTreeMsgCenter>().EnableAIController(false);
		player.Orientation = UnitOrientation.DOWN;
		yield return new WaitForSeconds(0.3f);

		transform.position = player.transform.position;
		player.gameObject.SetActive(false);

		spine.AnimationState.SetAnimation(0, animLeave, false).Complete += delegate (TrackEntry entry) {
			callback();
		};
	}
}
