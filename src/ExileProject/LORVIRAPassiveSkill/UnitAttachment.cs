/*
 * Chains other units' rigidbodies onto the player with distance joints and later releases them.
 * Attach slows the owning UnitController, stops the unit's colliders from touching the player's,
 * and joins it to this object or to the last attached body, forming a chain. Detach removes the
 * newest link and DetachAll removes every link. Each release knocks the body away through
 * CoDetach, which after one second restores collisions and the layers recorded in
 * unitColliderLayers. Start gathers the player colliders and must run before any Attach.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;

using System;
using Spine.Unity;
using System.Linq;
using SCBUtility;

namespace SeldaVan
{
	[RequireComponent(typeof(Rigidbody2D))]
	public class UnitAttachment : MonoBehaviour {

		/// 最多可以附著幾個單位
		public int MaxCount = 4;

		/// 角色每被附著一個附著單位時，移動速度的下降比例
		public float SlowPercent = 0.05f;

		#region PRIVATE FIELD
		Rigidbody2D body;
		UnitController uc;
		Collider2D[] playerColliders;
		List<AnchoredJoint2D> joints;
		/// <summary>
		/// Maps each collider moved to Ignore Raycast to its earlier layer. The entry is removed
		/// once that layer is restored.
		/// </summary>
		Dictionary<Collider2D, int> unitColliderLayers;
		#endregion

		#region RENDER LOOP
		void Awake()
		{
			this.body = GetComponent<Rigidbody2D> ();
			// Kinematic, so the head of the chain follows this transform instead of being moved by
			// forces.
			this.body.bodyType = RigidbodyType2D.Kinematic;
			this.uc = GetComponentInParent<UnitController> ();
			this.joints = new List<AnchoredJoint2D> (MaxCount);
			unitColliderLayers = new Dictionary<Collider2D, int> ();
		}

		/// 角色身上的碰撞框，Start()才有得抓
		void Start ()
		{
			this.playerColliders = this.uc.GetComponentsInChildren<Collider2D> (true);
		}
		#endregion

		#region JOINT
		T AddJoint<T> (GameObject obj, Vector2 anchor) where T : AnchoredJoint2D
		{
			// The joint may be added to another unit's object, so the joints list holds components
			// spread over several objects.
			var joint = obj.AddComponent<T> ();
			joint.anchor = anchor;
			joint.enableCollision = false;
			joints.Add (joint);
			return joint;
		}
		#endregion

		#region ATTACH ACTION
		/// <summary>
		/// 依附於目標物件之上。
		/// </summary>
		public void Attach (GameObject unit)
		{
			// The cap limits the slow to MaxCount times SlowPercent, for example 4 × 0.05 = 0.2.
			if (joints.Count >= MaxCount) {
				return;
			}

			var target = unit.GetComponent<Rigidbody2D> ();

			if (!target) {
				Debug.LogWarningFormat ("failed to get Rigidbody2D from {0}", unit.name);
				return;
			}

			this.uc.AddUnitProperty ("IncreaseMoveSpeed", -SlowPercent);

			unit.layer = LayerMask.NameToLayer ("Ignore Raycast");

			// The values stay 0 here because IgnoreCollision with true records each collider's
			// current layer itself.
			var cols = unit.GetComponentsInChildren<Collider2D> (true)
				.ToDictionary(m => m, m => 0);
			IgnoreCollision (unit, true, cols);

			// first joint: use attachment to connect player
			// else: use the last one joint to connect the rigidbody of joint
			var obj = joints.Count == 0 ? base.gameObject 
				: joints.Last ().connectedBody.gameObject;
			// The first joint goes on this object and later ones on the tail body, so a third unit
			// hangs from the second.
			var j1 = AddJoint<DistanceJoint2D> (obj, Vector2.zero);
			target.drag = 1f;
			target.gravityScale = 0f;
			target.freezeRotation = true;
			target.bodyType = RigidbodyType2D.Dynamic;
			j1.connectedBody = target;
			j1.autoConfigureDistance = false;
			// A fixed 0.1 distance with auto-configure off keeps each link tight.
			j1.distance = 0.1f;
		}
		#endregion

		#region DETACH ACTION
		/// <summary>
		/// 單體脫離附著依賴項.
		/// </summary>
		public void Detach()
		{
			if (joints.Count == 0) {
				return;
			}
			// Last in, first out: only the newest link at the tail is released.
			var joint = joints.Last ();
			joints.RemoveAt (joints.Count - 1);

			if (joint.connectedBody) {
				
				var body = joint.connectedBody;

				// The join keeps only the recorded layers that belong to this body's colliders, so
				// CoDetach can restore them.
				var cols = unitColliderLayers
					.Join (body.GetComponentsInChildren<Collider2D> (true), m=>m.Key, m=>m, (m,n)=>m)
					.ToDictionary (m=>m.Key, m=>m.Value);
				
				// The knock-back points opposite to where the player faces.
				var crossDir = -UnitUtility.Oritation2Direction (this.uc.Orientation);
				StartCoroutine (CoDetach (body, crossDir, cols));
			}
			GameObject.Destroy (joint);

			// One SlowPercent is returned even when the joint had no connected body.
			this.uc.AddUnitProperty ("IncreaseMoveSpeed", SlowPercent);
		}

		/// <summary>
		/// 分離所有物件
		/// </summary>
		public void DetachAll ()
		{
			var crossDir = -UnitUtility.Oritation2Direction (this.uc.Orientation);

			foreach (var j in this.joints) {
				if ( j == null ) {
					continue;
				}

				if ( j.connectedBody ) {
					
					var body = j.connectedBody;
					var cols = unitColliderLayers
						.Join (body.GetComponentsInChildren<Collider2D> (true), m=>m.Key, m=>m, (m,n)=>m)
						.ToDictionary (m=>m.Key, m=>m.Value);
					
					StartCoroutine (CoDetach (body, crossDir, cols));
				}
				GameObject.Destroy (j);
			}
			// The refund uses the count taken before Clear, including entries skipped in the loop
			// as null.
			uc.AddUnitProperty ("IncreaseMoveSpeed", joints.Count * SlowPercent);
			joints.Clear ();
			unitColliderLayers.Clear ();
		}

		IEnumerator CoDetach(Rigidbody2D body, Vector2 direction, IDictionary<Collider2D, int> colliders)
		{
			// The impulse strength is 0.5 to 1.8. The angle uses the integer overload, so it
			// ranges from -45° to 44° around the direction.
			float force = UnityEngine.Random.Range (0.5f, 1.8f);
			var f = Quaternion.AngleAxis (UnityEngine.Random.Range(-45, 45), Vector3.forward) * direction * force;
			body.AddForce (f, ForceMode2D.Impulse);
			body.drag = 5f;
			yield return new WaitForSeconds (1f);
			// After one second the body stops being simulated, takes the EnemyUnit layer and
			// collides with the player again.
			body.bodyType = RigidbodyType2D.Kinematic;

			var go = body.gameObject;
			go.layer = LayerMask.NameToLayer ("EnemyUnit");
			IgnoreCollision (go, false, colliders);
		}

		void IgnoreCollision (GameObject unit, bool ignore, IDictionary<Collider2D, int> colliders)
		{
			// behavior design 附著狀態切換
			var bt = unit.GetComponents<BehaviorDesigner.Runtime.BehaviorTree>();
			foreach (var m in bt) {
				// Sets each behaviour tree's "attached" variable to the ignore flag, so the AI can
				// tell it is attached.
				var tv = m.GetVariable ("attached");
				if (tv != null) {
					tv.SetValue (ignore);
				}
			}

			foreach (var c in colliders) {
				foreach (var p in this.playerColliders) {
					Physics2D.IgnoreCollision (c.Key, p, ignore);
				}

				if (ignore) {
					// The layer is recorded before it is overwritten; the false branch restores it
					// from the passed dictionary.
					this.unitColliderLayers [c.Key] = c.Key.gameObject.layer;
					c.Key.gameObject.layer = LayerMask.NameToLayer ("Ignore Raycast");
				} else {
					c.Key.gameObject.layer = c.Value;
					this.unitColliderLayers.Remove (c.Key);
				}
			}
		}
		#endregion
	}
}
