/*
 * When its clip starts, plays the asset's Spine animation on the bound skeleton. It skips a
 * missing skeleton, a missing animation state, a blank name, or an animation not found in the
 * skeleton data.
 */
using Spine;
using Spine.Unity;
using UnityEngine;
using UnityEngine.Playables;
namespace LordeTo
{
	public class SpineAnimBehaviour : PlayableBehaviour
	{
		public SkeletonAnimation Anim;

		public SpineAnimAsset Asset;

		public override void OnBehaviourPlay(Playable playable, FrameData info)
		{
			if (!this.Anim || this.Anim.AnimationState == null || string.IsNullOrWhiteSpace(this.Asset.AnimName))
			{
				return;
			}
			SkeletonData skeletonData = this.Anim.SkeletonDataAsset.GetSkeletonData(true);
			if (skeletonData != null)
			{
				Spine.Animation animation = skeletonData.FindAnimation(this.Asset.AnimName);
				if (animation == null)
				{
					return;
				}
				// This writes 1 into the shared asset, so later plays keep scale 1 and no longer
				// resize the clip.
				if (Mathf.Approximately(this.Asset.TimeScale, 0f))
				{
					this.Asset.TimeScale = 1f;
					playable.SetDuration((double)animation.Duration);
				}
			}
			TrackEntry trackEntry = this.Anim.AnimationState.SetAnimation(this.Asset.Track, this.Asset.AnimName, this.Asset.Loop);
			trackEntry.TimeScale = this.Asset.TimeScale;
		}
	}
}
