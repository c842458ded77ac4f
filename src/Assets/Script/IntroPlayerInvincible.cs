/*
 * Protects the player unit from hits during a Timeline clip by stopping simulation of the
 * Rigidbody2D on its child UnitHit. Simulation resumes once under 0.1 seconds of the clip remain,
 * or when the graph stops.
 */
using UnityEngine;
using UnityEngine.Playables;

namespace SeldaVan { 
public class IntroPlayerInvincible : PlayableAsset {
	public override Playable CreatePlayable(PlayableGraph graph, GameObject go) {
		return ScriptPlayable<IntroPlayerInvincibleBehaviour>.Create(graph);
	}
}

public class IntroPlayerInvincibleBehaviour : PlayableBehaviour {
	UnitController uc;

	public override void OnGraphStart(Playable playable) {
		TogglePlayerInvincible(true);
	}

	/// <summary>
	/// The UnitController is looked up once and cached; without an active follower or controller
	/// nothing happens.
	/// </summary>
	void TogglePlayerInvincible(bool is_invincible) {
		if (!uc) {
			if (!CameraFollower.active) {
				return;
			}
			uc = CameraFollower.active.GetComponent<UnitController>();
			if (uc == null) {
				return;
			}
		}
		var hit_e = uc.GetComponentInChildren<UnitHit>();
		if (hit_e) {
			hit_e.GetComponent<Rigidbody2D>().simulated = !is_invincible;
		}
	}

	const float aheadTime = 0.1f;

	public override void PrepareFrame(Playable playable, FrameData info) {
		// 考虑到LeadTime会改变GetRemainingDuration的结果（返回值中含LeadTime)，故而用绝对时间计算
		var time = playable.GetTime() - playable.GetLeadTime();
		// There is no flag here, so this runs again on each frame within the last 0.1 seconds.
		if (playable.GetDuration() - time < aheadTime) {
			TogglePlayerInvincible(false);
		}
	}

	public override void OnGraphStop(Playable playable) {
		TogglePlayerInvincible(false);
		base.OnGraphStop(playable);
	}
}
}
