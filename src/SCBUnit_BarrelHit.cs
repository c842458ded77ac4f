/*
 * Base hit handler for pushable barrel-like objects. Awake finds the parent Pushable and
 * Rigidbody2D, and subclasses then use HitUnit to decide whether a touched unit counts as struck.
 * ApplyBuff gives that unit one timed buff and an effect, and DisablePush fixes the object in
 * place. The free-fall layer mask is static, so it is built once and shared by every instance and
 * subclass. The set of created effect prefabs belongs to each instance, so the base CreateFx plays
 * each prefab's effect and sound at most once per object.
 */
using System.Collections.Generic;
using UnityEngine;
using LordeTo;

namespace SeldaVan {

	public class BarrelHit : UnitHit {

		[SerializeField] GameObject m_damageObject = null;
		[SerializeField] GameObject m_stunFx = null;

		public static GameObject StunFx { get; set; }

		protected Pushable barrel;
		protected Rigidbody2D body;
		HashSet<GameObject> fxCreated;
		/// <summary>
		/// Null until the first Awake of any instance fills it. After that it is reused by every
		/// barrel and read with .Value by subclasses.
		/// </summary>
		protected static int? freeFallMask;

		protected override void Awake() {
			base.Awake();

			barrel = GetComponentInParent<Pushable>();
			body = GetComponentInParent<Rigidbody2D>();

			if (freeFallMask == null)
				freeFallMask = LayerMask.GetMask("EnemyUnit", "EnemyUnitDefence");

			fxCreated = new HashSet<GameObject>();
		}

		/// <summary>
		/// 是否為會被打破的桶子
		/// </summary>
		/// <param name="other"></param>
		/// <returns></returns>
		protected bool HitUnit(GameObject other) {
			UnitController ouc = other.GetComponentInParent<UnitController>();
			
			if (ouc) {
				// Puddles and leaked oil carry a unit controller too, but touching them never
				// counts as a hit.
				if (ouc.GetComponentInChildren<PuddleHit>())
					return false;

				if (ouc.GetComponentInChildren<LeakedOilHit>())
					return false;

				// high speed pushing
				Vector2 bodyV = body.velocity;
				float bodySpeed = Mathf.Max(bodyV.magnitude, 0);
				// Above speed 2 the hit counts only if the target lies ahead of the motion. For
				// example, moving at (3,0) with the target to the left gives a negative dot
				// product, so there is no hit. The later checks are not reached either.
				if (bodySpeed > 2) {
					// pushing
					Vector2 pushing = (Vector2)other.transform.position - body.position;
					pushing = pushing.normalized;
					Vector2 direction = body.velocity.normalized;
					bool isHitting = Vector2.Dot(pushing, direction) > 0;
					return isHitting;
				}

				if (other.GetComponent<BulletObstacleDetection>()) {
					return true;
				}

				// While the barrel is falling, a unit counts only if its own layer bit is set in
				// the EnemyUnit/EnemyUnitDefence mask.
				if (barrel.FreeFall != null)
					return (1 << ouc.gameObject.layer & freeFallMask) != 0;
			}

			return false;
		}

		/// <summary>
		/// 不再是可撞物
		/// </summary>
		public void DisablePush() {
			var pushable = GetComponentInParent<Pushable>();
			if (pushable) {
				pushable.DisableColliders();
				Destroy(pushable);
			}
			var interaction = GetComponentInParent<Interaction>();
			if (interaction)
				Destroy(interaction);

			// Velocity is cleared before the body turns static, so the barrel stops where it is
			// and can no longer be pushed.
			body.velocity = Vector2.zero;
			body.bodyType = RigidbodyType2D.Static;
		}

		protected void ApplyBuff(GameObject otherGo, BuffMgr.BuffEnum buffType, float duration) {
			UnitController ouc = otherGo.GetComponentInParent<UnitController>();
			if (ouc) {
				if (m_damageObject)
					m_damageObject.SetActive(true);

				CommonBuffProperties bufOb = new CommonBuffProperties();
				bufOb.BuffType = buffType;
				bufOb.Duration = duration;
				bufOb.MaxBuffCount = 1;
				bufOb.Target = IBuffTargetEnum.TARGET;
				ouc.TheBuffMgr.AddBuff(bufOb);

				// The static StunFx, when set, overrides the serialized per-instance effect for
				// every barrel at once.
				GameObject fx = StunFx != null ? StunFx : m_stunFx;
				if (fx)
					CreateFx(fx, otherGo);
			}
		}

		protected virtual void CreateFx(GameObject prefab, GameObject other) {
			// The prefab itself is the key, so a second hit with the same effect spawns nothing
			// and plays no sound.
			if (fxCreated.Contains(prefab))
				return;

			GameObject go = CreateFx(prefab, transform.position, other);

			AkSoundEngine.PostEvent("Play_IN_crush_Wood", go);

			fxCreated.Add(prefab);
		}

		protected override void OnHitSpecialEffect(GameObject other) {
		}
	}
}
