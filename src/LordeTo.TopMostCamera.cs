/*
 * Every frame, makes topMost mirror this object's camera while keeping its own culling mask. It
 * draws one depth step later and clears only depth, so it renders on top of the source image.
 */
using UnityEngine;
namespace LordeTo
{
	[RequireComponent(typeof(Camera))]
	public class TopMostCamera : MonoBehaviour
	{
		private Camera source;

		[SerializeField]
		private Camera topMost;

		private void Awake()
		{
			this.source = base.GetComponent<Camera>();
		}

		private void Update()
		{
			int cullingMask = this.topMost.cullingMask;
			this.topMost.CopyFrom(this.source);
			this.topMost.cullingMask = cullingMask;
			this.topMost.depth = this.source.depth + 1f;
			this.topMost.clearFlags = CameraClearFlags.Depth;
		}
	}
}
