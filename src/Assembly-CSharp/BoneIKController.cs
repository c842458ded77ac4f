/*
 * Makes this GameObject a handle for one Spine bone. When enabled, the GameObject snaps to the
 * bone. On each UpdateLocal callback, the bone is moved to this object's position, converted into
 * the skeleton object's local space.
 */
using UnityEngine;
using Spine;
using Spine.Unity;

public class BoneIKController : MonoBehaviour {
	public SkeletonAnimation TheSkeletonAnimation;
	public string boneName;
	Spine.Bone bone;
	bool _start;
	void Start () {
		bone = TheSkeletonAnimation.Skeleton.FindBone(boneName);
		_start = true;
		OnEnable ();
	}

	/// <summary>
	/// Unity runs OnEnable before Start, while bone is still null, so the flag holds off the
	/// subscription until Start finds the bone and calls this method itself.
	/// </summary>
	void OnEnable(){
		if (!_start)
			return;
		transform.position = bone.GetWorldPosition (TheSkeletonAnimation.transform);
		TheSkeletonAnimation.UpdateLocal += SkeletonAnimation_UpdateLocal;
	}
	void OnDisable(){
		TheSkeletonAnimation.UpdateLocal -= SkeletonAnimation_UpdateLocal;
	}

	private void SkeletonAnimation_UpdateLocal (Spine.Unity.ISkeletonAnimation animated){

		var hit = TheSkeletonAnimation.transform.InverseTransformPoint (transform.position);
		bone.SetPosition (hit);
	}
}
