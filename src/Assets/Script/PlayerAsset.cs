/*
 * Timeline clip settings for a PlayerBehaviour: an action to play with orientation and looping, a
 * one-off shift by moveDistance, and a steady move at moveSpeed per second along that orientation.
 */
using UnityEngine;
using UnityEngine.Playables;

namespace SeldaVan { 
[System.Serializable]
public class PlayerAsset : PlayableAsset {
	public string anim;
	public bool loop;
	public UnitOrientation orientation;

	[Header("Initial Position Change")]
	public float moveDistance;

	[Header("Delta Change in Update")]
	public float moveSpeed;


    public override Playable CreatePlayable(PlayableGraph graph, GameObject go) {
#pragma warning disable 618
		var playable = ScriptPlayable<PlayerBehaviour>.Create(graph);
		playable.GetBehaviour().asset = this;
		return playable;
#pragma warning restore
	}
}
}
