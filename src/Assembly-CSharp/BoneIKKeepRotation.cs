/*
 * Counters the rotation one bone inherits from its ancestors. On each UpdateLocal callback, it
 * adds up every ancestor's AppliedRotation and sets the bone's own rotation to the negative of
 * that sum plus DegreeOffset.
 */
using UnityEngine;
using Spine;
using Spine.Unity;

public class BoneIKKeepRotation : MonoBehaviour {
	public SkeletonAnimation TheSkeletonAnimation;
	public string boneName;
	public float DegreeOffset;
	Bone bone;
	bool _start;
	void Start () {
		bone = TheSkeletonAnimation.Skeleton.FindBone(boneName);
		_start = true;
		OnEnable ();
	}

	void OnEnable(){
		if (!_start)
			return;

		TheSkeletonAnimation.UpdateLocal += SkeletonAnimation_UpdateLocal;
	}
	void OnDisable(){
		TheSkeletonAnimation.UpdateLocal -= SkeletonAnimation_UpdateLocal;
	}

	private void SkeletonAnimation_UpdateLocal (Spine.Unity.ISkeletonAnimation animated){
		float parentFinalRot = 0F;
		Bone parent = bone.Parent;
		while (parent != null) {
			parentFinalRot += parent.AppliedRotation;
			parent = parent.Parent;
		}
		// Example: ancestors at 30 and 15 degrees with DegreeOffset 10 give -55, so the ancestor
		// and bone rotations add up to -10.
		bone.Rotation = -(parentFinalRot + DegreeOffset);
	}
}
