/*
 * Drives one bone of the SkeletonAnimation on this same object toward targetPosition. On every
 * UpdateLocal callback, that world-space point is converted into this object's local space; Start
 * makes the subscription once.
 */
using UnityEngine;
using Spine;
using Spine.Unity;

public class BoneIKControllerForEditor : MonoBehaviour {
	[SpineBone]
	public string boneName;
	Spine.Bone bone;
	public Vector3 targetPosition;
	void Start () {
		SkeletonAnimation ta = GetComponent<SkeletonAnimation>();
		bone = ta.Skeleton.FindBone(boneName);
		ta.UpdateLocal += SkeletonAnimation_UpdateLocal;
	}
	private void SkeletonAnimation_UpdateLocal (Spine.Unity.ISkeletonAnimation animated){
		Vector3 pos = targetPosition;
		pos = transform.InverseTransformPoint (pos);
		bone.SetPosition (pos);
	}
}
