/*
 * Configures a Timeline clip that glides the main camera onto a Transform. When the graph builds
 * the clip, the exposed target is resolved against the graph's resolver and copied, along with the
 * ease type, into a new CameraFocusBehaviour.
 */
using System;
using UnityEngine;
using UnityEngine.Playables;
using UnityEngine.Timeline;
namespace LordeTo
{
	[Serializable]
	[TrackBindingType(typeof(Transform), TrackBindingFlags.None)]
	public class CameraFocusAsset : PlayableAsset
	{
		public ExposedReference<Transform> target;

		public LeanTweenType tween = LeanTweenType.easeOutQuad;

		public override Playable CreatePlayable(PlayableGraph graph, GameObject go)
		{
			ScriptPlayable<CameraFocusBehaviour> scriptPlayable = ScriptPlayable<CameraFocusBehaviour>.Create(graph, 0);
			CameraFocusBehaviour behaviour = scriptPlayable.GetBehaviour();
			// The exposed reference only names a scene object, so it has to be resolved through
			// the graph here to reach the actual Transform.
			behaviour.target = this.target.Resolve(graph.GetResolver());
			behaviour.tween = this.tween;
			return scriptPlayable;
		}
	}
}
