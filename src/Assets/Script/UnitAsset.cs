/*
 * Timeline clip settings for a UnitBehaviour acting on a bound UnitActionMgr: an action with
 * orientation and looping, optional chasing of the player, and a move speed per second.
 */
using UnityEngine;
using UnityEngine.Playables;
using UnityEngine.Timeline;

namespace SeldaVan {
[System.Serializable]
[TrackBindingType(typeof(UnitActionMgr))]
public class UnitAsset : PlayableAsset {
	public ExposedReference<UnitActionMgr> Unit;

	public string anim;
	public bool loop;
	public bool chasePlayer;
	public UnitOrientation orientation;

	[Header("Delta Change in Update")]
	public float moveSpeed;

	public override Playable CreatePlayable (PlayableGraph graph, GameObject owner) {
		var playable = ScriptPlayable<UnitBehaviour>.Create(graph);
		var behaviour = playable.GetBehaviour();
		behaviour.Asset = this;
		// The exposed reference is resolved once, when the graph is built.
		behaviour.ActionMgr = Unit.Resolve(graph.GetResolver());
		return playable;
	}
}
}
