/*
 * Configures a Timeline clip that plays a named Spine animation on a given track, with looping and
 * a time scale. The skeleton reference is resolved through the graph and handed to the behaviour
 * along with this asset.
 */
using System;
using Spine.Unity;
using UnityEngine;
using UnityEngine.Playables;
using UnityEngine.Timeline;
namespace LordeTo
{
	[Serializable]
	[TrackBindingType(typeof(SkeletonAnimation), TrackBindingFlags.None)]
	public class SpineAnimAsset : PlayableAsset
	{
		public ExposedReference<SkeletonAnimation> Spine;

		public string AnimName;

		public int Track;

		public bool Loop;

		/// <summary>
		/// Zero means the behaviour sets it to 1 and makes the clip as long as the animation.
		/// </summary>
		public float TimeScale;

		public override Playable CreatePlayable(PlayableGraph graph, GameObject owner)
		{
			ScriptPlayable<SpineAnimBehaviour> scriptPlayable = ScriptPlayable<SpineAnimBehaviour>.Create(graph, 0);
			SpineAnimBehaviour behaviour = scriptPlayable.GetBehaviour();
			behaviour.Asset = this;
			behaviour.Anim = this.Spine.Resolve(graph.GetResolver());
			return scriptPlayable;
		}
	}
}
