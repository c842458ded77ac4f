/*
 * Tweens the main camera's orthographic size to the asset's value while a Timeline clip plays.
 * While the graph runs, it raises CustomCameraControl on the owning Area and lowers it again when
 * the graph stops.
 */
using System;
using UnityEngine;
using UnityEngine.Playables;
namespace LordeTo
{
	public class CameraZoomBehaviour : PlayableBehaviour
	{
		public GameObject Owner;

		public CameraZoomAsset Asset;

		private Area area;

		private float duration;

		private void SetCameraSize(float size)
		{
			if (Camera.main)
			{
				Camera.main.orthographicSize = size;
			}
		}

		public override void OnBehaviourPlay(Playable playable, FrameData info)
		{
			// In edit-mode preview nothing is tweened.
			if (!Application.isPlaying)
			{
				return;
			}
			float cameraSize = this.Asset.CameraSize;
			this.duration = (float)playable.GetDuration();
			// A clip of zero or near-zero length sets the size at once instead of tweening.
			if (this.duration <= Mathf.Epsilon)
			{
				this.duration = 0f;
				this.SetCameraSize(cameraSize);
				return;
			}
			if (Camera.main)
			{
				LTDescr lTDescr = LeanTween.value(Camera.main.orthographicSize, cameraSize, this.duration);
				lTDescr.setEase(this.Asset.Tween);
				lTDescr.setOnUpdate(new Action<float>(this.SetCameraSize));
				// The final size is set again on completion, so the camera ends exactly on the
				// target value.
				lTDescr.setOnComplete(delegate()
				{
					this.SetCameraSize(cameraSize);
				});
			}
		}

		public override void OnGraphStart(Playable playable)
		{
			this.area = this.Owner.GetComponentInParent<Area>();
			if (this.area)
			{
				this.area.CustomCameraControl = true;
			}
		}

		public override void OnGraphStop(Playable playable)
		{
			if (this.area)
			{
				this.area.CustomCameraControl = false;
			}
		}
	}
}
