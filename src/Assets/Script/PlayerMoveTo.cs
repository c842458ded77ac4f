/*
 * Timeline clip that resolves an exposed Destination transform when the graph is built and hands
 * its position to a PlayerMoveToBehaviour.
 */
using UnityEngine;
using UnityEngine.Playables;
using UnityEngine.Timeline;

namespace SeldaVan { 
[System.Serializable]
[TrackBindingType(typeof(Transform))]
public class PlayerMoveTo : PlayableAsset {
	public ExposedReference<Transform> Destination;
#pragma warning disable 618
	public override Playable CreatePlayable (PlayableGraph graph, GameObject owner) {
		var playable = ScriptPlayable<PlayerMoveToBehaviour>.Create(graph);
		var behaviour = playable.GetBehaviour ();
		if (behaviour != null) {
			behaviour.Asset = this;
			// The position is read only once here, so moving the destination after the graph is
			// created has no effect.
			behaviour.Position = Destination.Resolve (graph.GetResolver ()).position;
		}
		return playable;
	}
#pragma warning restore
}
}
