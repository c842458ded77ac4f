/*
 * Lets the player unit latch onto a collider on the "Pushable" layer and drive it along the unit's
 * facing from input. OnCollisionEnter2D and OnCollisionStay2D call TryPush, which starts a push
 * only when the input and the contact side both line up with the facing. FixedUpdate refreshes the
 * input vector that TryPush reads. While pushing, FixedUpdate moves the target, keeps the unit at
 * a fixed offset from it, and calls StopPush when input, facing or target stops matching.
 */
using UnityEngine;
using UnityEngine.UI;
using Spine.Unity;
using Mivador;
using Rewired;
using LORVIRAUtility;
using SCBInput;
using LordeTo;
using SCBUtility;

namespace SeldaVan {
	public class PlayerPushController : MonoBehaviour {

		/// 移動障害物需額外加倍這個推力。
		public float KickForce = 1000f;

		/// 影響推力的技能參數調整。
		public float abilityModifier = 1f;

		// 施力向量
		Vector2 force;
		// 角色與目標物的座標差
		Vector2 offset;
		
		Collider2D box;
		UnitController unit;
		UnitOrientation facing;
		Pushable pushable;

		public bool IsPushing {
			get;
			set;
		}

		public Vector2 Direction {
			get {
				return UnitUtility.Oritation2Direction (unit.Orientation);
			}
		}

		public Pushable Target {
			get {
				return pushable;
			}
		}

		private void TryPush(Collision2D other)
		{

			if ( IsPushing || other.gameObject.layer != LayerMask.NameToLayer("Pushable")) {
				return;
			}

			if ( force != Vector2.zero ) {

				// 角色前方向
				Vector2 dir = Direction;

				// Measured while the push is not yet active, then reused by FixedUpdate so the gap
				// between the unit and the pushed body stays the same during the push.
				offset = other.collider.bounds.center - (Vector3)unit.Body.position;

				// 角色與物體之施力方向
				var pushDir = GetPushDir(unit.Body.position, other.collider);

				// 角色的輸入,與角色面向的相似程度
				if ( Vector2.Dot( force.normalized, dir ) > 0.7f && Vector2.Dot( pushDir, dir ) > 0.8f ) {

					// Both tests compare against the facing vector: input above 0.7 allows about
					// 45° of drift, and the contact side above 0.8 about 37°.
					IsPushing = true;
					facing = unit.Orientation;
					pushable = other.rigidbody.GetComponent<Pushable> ();

					pushable.ShowFx (true);
					// StopPush reverses this call by passing false, so every started push must end
					// through StopPush.
					pushable.IgnoreColliders (box);
				}
			}
		}

		// 單體物件，取得施力方向。(相對於物件)

		static Vector2 GetPushDir(Vector3 pos, Collider2D other)
		{

			// Finds which face of the bounds is nearest and returns the direction into the box. A
			// unit right of the box gets a point with x equal to max.x and so returns left. The x
			// faces are checked first, so a corner contact counts as a side push.
			var target = other.bounds;

			var point = target.ClosestPoint(pos);

			if (Mathf.Approximately(point.x, target.max.x)) {
				return Vector2.left;
			}

			if (Mathf.Approximately(point.x, target.min.x)) {
				return Vector2.right;
			}

			if (Mathf.Approximately(point.y, target.max.y)) {
				return Vector2.down;
			}

			if (Mathf.Approximately(point.y, target.min.y)) {
				return Vector2.up;
			}

			// 目標物內部
			return (target.center - pos).normalized;

		}

		public void StopPush()
		{
			// Works with no target, so it can be called at any time to reset the state.
			if ( pushable ) {
				pushable.HideFx ();
				pushable.IgnoreColliders (box, false);
				pushable = null;
			}
			this.IsPushing = false;
		}

		void Awake()
		{
			this.box = GetComponent<Collider2D>();
			this.unit = GetComponent<UnitController> ();
		}

		void FixedUpdate()
		{
			var dir = this.Direction;
			force = new Vector2 (InputMgr.shared.Horizontal, InputMgr.shared.Vertical);

			// Keeping a push only needs a dot of 0.6, below the 0.7 that starting needs, so small
			// wobble in the stick does not drop the target.
			if (IsPushing) {
				// 面向不同調，或失去搬運目標，或角色輸入方向與角色面向不同調
				if ( pushable == null || (force == Vector2.zero || Vector2.Dot( force.normalized, dir) < 0.6f)) {
					this.StopPush ();
				}
			}

			if ( IsPushing && pushable ) {

				// 角色面向變化
				if ( unit.Orientation != this.facing ) {
					this.StopPush ();
					return;
				}

				var pushObjBody = pushable.Body;

				// With full input (magnitude 1) and a 0.02 s fixed step, the target moves 0.01
				// units per step along the facing.
				pushable.Move (dir * force.magnitude * Time.fixedDeltaTime * 0.5f);

				// The unit is placed from the target's body, not from its own input, so it follows
				// the pushed object.
				unit.Body.position = pushObjBody.position - offset;
			}
		}

		void OnDrawGizmos()
		{
			if ( IsPushing ) {
				Gizmos.DrawRay (unit.Body.position, Direction);
			}
		}

		private void OnCollisionEnter2D (Collision2D other)
		{
			TryPush (other);
		}

		private void OnCollisionStay2D (Collision2D other)
		{
			TryPush (other);
		}
	}
}
