/*
 * Timeline clip that switches the active camera follower on or off when the clip starts playing.
 */
using UnityEngine;
using UnityEngine.Playables;

namespace SeldaVan { 
public class CameraFollowAsset : PlayableAsset {
	public bool enableFollow;
    public override Playable CreatePlayable(PlayableGraph graph, GameObject owner) {
#pragma warning disable 618
		var playable = ScriptPlayable<Behaviour>.Create(graph);
		// The flag is copied by value when the playable is created, so OnBehaviourPlay uses the
		// value held at that moment.
		playable.GetBehaviour().enabled = enableFollow;
		return playable;
#pragma warning restore
	}

	class Behaviour : PlayableBehaviour { 
		public bool enabled;
		public override void OnBehaviourPlay(Playable playable, FrameData info)
		{
			if (CameraFollower.active) {
				CameraFollower.active.enabled = enabled;
			}
		}

	}
}
}
