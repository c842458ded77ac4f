/*
 * Works the other way from a bone handle. On each UpdateLocal callback, this object moves to the
 * named bone's world position plus Offset, and it can keep its own current x or y. The
 * subscription waits for Start, because OnEnable runs first, while bone is null.
 */
using UnityEngine;
using Spine;
using Spine.Unity;

public class BoneIKKeepPositionOffset : MonoBehaviour {
	public SkeletonAnimation TheSkeletonAnimation;
	public string boneName;

	public bool LockPosX;
	public bool LockPosY;
	public Vector3 Offset;
	public Vector3 OffsetOrg{ get; protected set;}
	Bone bone;
	bool _start;

	private void Awake() 
	{
		// Keeps the inspector Offset as it was at load, so code that changes Offset can read the
		// starting value back.
		this.OffsetOrg = this.Offset;
	}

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
		// Example: bone at (2,3,0), Offset (0,1,0) and LockPosX with this object at x = 5 give
		// (5,4,0).
		var hit = bone.GetWorldPosition (TheSkeletonAnimation.transform) + Offset;
		if (LockPosX) {
			hit.x = transform.position.x;
		}
		if (LockPosY) {
			hit.y = transform.position.y;
		}
		transform.position = hit;
	}
}
