/*
 * Holds the settings of a Timeline camera-shake clip. Each playable it creates gets a reference to
 * this asset, so the behaviour reads the live values.
 */
using System;
using UnityEngine;
using UnityEngine.Playables;
namespace LordeTo
{
	[Serializable]
	public class CameraShakeAsset : PlayableAsset
	{
		public Texture2D NoiseMap;

		public float Decay = 0.8f;

		/// <summary>
		/// The fraction of the clip's length after which trauma starts to decay.
		/// </summary>
		[Range(0.3f, 1f)]
		public float DecayStart = 0.8f;

		public float Amplitude = 1f;

		public float Step = 1f;

		public override Playable CreatePlayable(PlayableGraph graph, GameObject owner)
		{
			ScriptPlayable<CameraShakeBehaviour> scriptPlayable = ScriptPlayable<CameraShakeBehaviour>.Create(graph, 0);
			scriptPlayable.GetBehaviour().Asset = this;
			return scriptPlayable;
		}
	}
}
