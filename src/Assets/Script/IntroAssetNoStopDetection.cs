/*
 * Timeline clip that takes control away from the object carrying the active CameraFollower when
 * the graph starts and gives it back once less than 0.1 seconds of the clip remain. It has no
 * OnGraphStop handler, so if the graph stops before that point, this class does not restore
 * control.
 */
using UnityEngine;
using UnityEngine.Playables;

namespace SeldaVan { 
[System.Serializable]
public class IntroAssetNoStopDetection : PlayableAsset {
	public override Playable CreatePlayable(PlayableGraph graph, GameObject go) {
		return ScriptPlayable<IntroAssetNoStopDetectionBehaviour>.Create(graph);
	}
}

public class IntroAssetNoStopDetectionBehaviour : PlayableBehaviour {
	bool playerEnabled;

	public override void OnGraphStart(Playable playable) {
		TogglePlayerControl(false);
	}

	/// <summary>
	/// Switches the AI controller, body simulation, global input and camera following together;
	/// when switching off, the unit is also put into its idle action in its current orientation.
	/// </summary>
	void TogglePlayerControl(bool on) {
		if (!CameraFollower.active) {
			return;
		}
		var manager = CameraFollower.active.GetComponent<UnitBehaviorTreeMsgCenter>();
		if (manager) {
			manager.EnableAIController(on);
		}
		if (manager && !on) {
			var uc = manager.GetComponent<UnitController>();
			uc.ActionMgr.ActiveActionCategory.DoAction("idle", uc.Orientation);
		}
		var player_layer = LayerMask.NameToLayer("PlayerUnitDefence");
		var rigidbody = CameraFollower.active.GetComponent<Rigidbody2D>();
		if (rigidbody) {
			rigidbody.simulated = on;
		}

		SCBInput.InputMgr.shared.bEnable = on;
		CameraFollower.active.enabled = on;
	}

	const float aheadTime = 0.1f;

	public override void PrepareFrame(Playable playable, FrameData info) {
		// 考虑到LeadTime会改变GetRemainingDuration的结果（返回值中含LeadTime)，故而用绝对时间计算
		var time = playable.GetTime() - playable.GetLeadTime();
		if (!playerEnabled && playable.GetDuration() - time < aheadTime) {
			playerEnabled = true;
			TogglePlayerControl(true);
		}
	}
}
}
