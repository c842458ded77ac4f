/*
 * Drives the unit under the active CameraFollower from a PlayerAsset. When the clip starts it
 * plays the action and jumps by moveDistance; then, on each frame, it moves at moveSpeed along the
 * asset's orientation.
 */
using UnityEngine;
using UnityEngine.Playables;
using SCBUtility;  // for UnitUtility

namespace SeldaVan { 
public class PlayerBehaviour : PlayableBehaviour {
	public PlayerAsset asset;
	UnitController uc;

	public override void OnGraphStart(Playable playable) {
		if (!CameraFollower.active) {
			return;
		}
		uc = CameraFollower.active.GetComponent<UnitController>();
	}

	public override void OnBehaviourPlay(Playable playable, FrameData info) {
		if (!uc) {
			return;
		}
		uc.ActionMgr.ActiveActionCategory.DoAction(asset.anim, asset.orientation, asset.loop);

		if (!Mathf.Approximately(asset.moveDistance, 0)) {
			var dir = UnitUtility.Oritation2Direction(asset.orientation);
			uc.transform.Translate(dir * asset.moveDistance);
		}
	}

	public override void PrepareFrame(Playable playable, FrameData info) {
		// Zero speed skips movement; otherwise the offset is direction × moveSpeed × deltaTime,
		// e.g. 2 × 0.02 = 0.04 along the direction.
		if (!uc || Mathf.Approximately (asset.moveSpeed, 0)) {
			return;
		}

		var dir = UnitUtility.Oritation2Direction(asset.orientation);
		uc.transform.Translate(dir * asset.moveSpeed * info.deltaTime);
	}
}
}
