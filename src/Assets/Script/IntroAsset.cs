/*
 * Timeline clip creating an IntroBehaviour, which suspends player control while the clip plays.
 */
using UnityEngine;
using UnityEngine.Playables;

namespace SeldaVan { 
[System.Serializable]
public class IntroAsset : PlayableAsset {
	public override Playable CreatePlayable(PlayableGraph graph, GameObject go) {
		return ScriptPlayable<IntroBehaviour>.Create(graph);
	}
}
}
