/*
 * Plays an action on a unit during a Timeline clip and can move it on each frame. With chasePlayer
 * set, the target is the transform of the active CameraFollower, captured at graph start;
 * otherwise the unit faces and moves along the asset's fixed orientation.
 */
using UnityEngine;
using UnityEngine.Playables;
using SCBUtility;  // for UnitUtility

namespace SeldaVan {
public class UnitBehaviour : PlayableBehaviour {
	public UnitAsset Asset;
	public UnitActionMgr ActionMgr;

	Transform player;

	public override void OnGraphStart(Playable playable) {
		if (Asset.chasePlayer && CameraFollower.active) {
			player = CameraFollower.active.transform;
		}
	}

	public override void OnBehaviourPlay(Playable playable, FrameData info) {
		if (!ActionMgr) {
			return;
		}
		if (Asset.chasePlayer && !player) {
			return;
		}
		var orientation = Asset.orientation;
		var dir = UnitUtility.Oritation2Direction(orientation);
		if (Asset.chasePlayer) {
			// Chasing replaces the configured orientation with the direction from the unit toward
			// the player.
			orientation = UnitUtility.Direction2UnitOrientation(player.position - ActionMgr.transform.position, ActionMgr.ActiveActionCategory.D2O);
		}
		ActionMgr.ActiveActionCategory.DoAction(Asset.anim, orientation, Asset.loop);
	}

	public override void PrepareFrame(Playable playable, FrameData info) {
		if (!ActionMgr) {
			return;
		}
		if (Asset.chasePlayer && !player) {
			return;
		}
		if (Mathf.Approximately(Asset.moveSpeed, 0)) {
			return;
		}
		var dir = UnitUtility.Oritation2Direction(Asset.orientation);
		if (Asset.chasePlayer) {
			dir = player.position - ActionMgr.transform.position;
		}
		// The direction is normalized, so the speed stays the same at any distance from the
		// player.
		ActionMgr.transform.Translate(dir.normalized * Asset.moveSpeed * info.deltaTime);
	}
}
}
