/*
 * Reports backward steps of a bone-following foot. Each LateUpdate compares the local position
 * with the previous frame and, when the step points against Forward, invokes OnMoved with its
 * length. OnEnable resets the baseline so that re-enabling does not report a jump.
 */
using UnityEngine;
using System;
using UnityEngine.Events;

using Spine.Unity;

namespace SeldaVan
{
	[RequireComponent(typeof(BoneFollower))]
	public class SpineFoot : MonoBehaviour {
		public Vector2 Forward = Vector2.right;

		public FootMoveEvent OnMoved;

		Transform trans;
		Vector2 lastPos;

		void OnEnable ()
		{
			trans = transform;
			lastPos = trans.localPosition;
		}

		void LateUpdate()
		{
			var localPos = (Vector2)trans.localPosition;
			Vector2 dist = (localPos - lastPos);

			// With Forward right, a step of (-0.1, 0) has a negative dot and reports 0.1.
			if ( dist != Vector2.zero && Vector2.Dot (dist, Forward) < 0f && OnMoved != null ) {
				OnMoved.Invoke (dist.magnitude);
			}
			lastPos = localPos;
		}
	}

	[Serializable]
	public class FootMoveEvent : UnityEvent<float> {
		
	}
}
