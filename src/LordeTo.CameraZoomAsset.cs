/*
 * Holds a target orthographic size and an ease type for a Timeline zoom clip. The owner GameObject
 * is passed along so the behaviour can find its Area.
 */
using System;
using UnityEngine;
using UnityEngine.Playables;
namespace LordeTo
{
	[Serializable]
	public class CameraZoomAsset : PlayableAsset
	{
		public float CameraSize;

		public LeanTweenType Tween;

		public override Playable CreatePlayable(PlayableGraph graph, GameObject owner)
		{
			ScriptPlayable<CameraZoomBehaviour> scriptPlayable = ScriptPlayable<CameraZoomBehaviour>.Create(graph, 0);
			CameraZoomBehaviour behaviour = scriptPlayable.GetBehaviour();
			behaviour.Asset = this;
			behaviour.Owner = owner;
			return scriptPlayable;
		}
	}
}
