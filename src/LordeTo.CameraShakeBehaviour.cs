/*
 * Shakes the main camera for a Timeline clip using a noise texture. On play it records the
 * camera's position and adds the asset's Amplitude as trauma, capped at 1. On each frame while
 * trauma is positive, it offsets the camera by noise scaled by trauma squared. Trauma decays only
 * late in the clip. On pause the recorded position is restored.
 */
using System;
using UnityEngine;
using UnityEngine.Playables;
namespace LordeTo
{
	public class CameraShakeBehaviour : PlayableBehaviour
	{
		public CameraShakeAsset Asset;

		private float trauma;

		private float x;

		private float y;

		private Vector3 position;

		private Transform camera;

		private float duration;

		private float timeElapsed;

		public override void OnBehaviourPlay(Playable playable, FrameData info)
		{
			y = 0f;
			// The random value fixes which column of the noise map gets sampled for this play. y
			// then walks down that column.
			x = UnityEngine.Random.value;
			camera = Camera.main.transform;
			position = camera.position;
			duration = (float)playable.GetDuration();
			AddTrauma(Asset.Amplitude);
		}

		public override void PrepareFrame(Playable playable, FrameData info)
		{
			if (!camera)
			{
				return;
			}
			if (trauma > 0f)
			{
				Shake();
			}
			// With a duration of 2 s and a DecayStart of 0.8, decay begins once 1.6 s have passed,
			// at Decay units per second, never below 0.
			if (timeElapsed / duration > Asset.DecayStart)
			{
				trauma = Mathf.Max(trauma - Asset.Decay * info.deltaTime, 0f);
			}
			timeElapsed += info.deltaTime;
		}

		public override void OnBehaviourPause(Playable playable, FrameData info)
		{
			if (camera)
			{
				camera.position = position;
			}
		}

		private void AddTrauma(float amount)
		{
			trauma = Mathf.Min(trauma + amount, 1f);
		}

		private void Shake()
		{
			// Squaring makes the shake fade faster: trauma 0.5 gives an intensity of 0.25.
			float intensity = Mathf.Pow(trauma, 2f);
			// y advances Step pixels each frame and wraps at the map height. It is then normalised
			// to 0–1 for the bilinear lookup.
			y = (y + Asset.Step) % (float)Asset.NoiseMap.height;
			Color pixelBilinear = Asset.NoiseMap.GetPixelBilinear(x, y / (float)Asset.NoiseMap.height);
			float strength = intensity * Mathf.Lerp(-1f, 1f, pixelBilinear.grayscale);
			// The same offset goes on x and y, and z stays at the recorded value.
			Vector3 offset = Vector2.one * strength;
			camera.position = position + offset;
		}
	}
}
