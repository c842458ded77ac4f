/*
 * Breakable pillar built on BarrelHit. A hit counts only when StoneBreaker allows it. If that hit
 * kills the pillar, it stops being pushable, spawns a death effect pointed away from the attacker
 * and stores the killer's name and last action. Otherwise the stone not-break effect is shown.
 * Enemy units struck by the moving pillar get a configurable buff, a one-frame damage object and a
 * hit effect, and the pillar then handles the contact as an attack on itself. Its CreateFx spawns
 * at the target and destroys the effect after three seconds, with no once-only check.
 */
using System.Collections;
using UnityEngine;

namespace SeldaVan {

	public class PillarHit : BarrelHit {

		public GameObject hitFx;
		public GameObject stunFx;
		public GameObject damageObj;
		public BuffMgr.BuffEnum m_buff = BuffMgr.BuffEnum.STUN;
		public float m_duration = 3;


		protected override void OnHit(GameObject other) {
			UnitController attackUC;
			if (StoneBreaker.CanBreak(this, other, out attackUC)) {
				base.OnHit(other);

				// make sure unit controller is removed immediatly to prevent unit being hit continuously
				if (_uc.Alive == false) {
					DisablePush();

					CreateDeathEffect(other);

					// 把胡桃木之類的可破壞地圖的DeadSpecialEffect 破壞者和傷者名稱記錄起來
					if (attackUC != null)
					{
						_uc.MurdererName = attackUC.gameObject.name;
						if (attackUC.ActionMgr != null && attackUC.ActionMgr.ActiveActionCategory != null)
						{
							_uc.MurdererAction = attackUC.ActionMgr.ActiveActionCategory.LastAction;
						}
						StoneHit.PostSwordBreakSound(attackUC);
					}
				}
			}
			else
			{
				//part of from StoneHit.HitEvent(other);
				try
				{
					attackUC = other.GetComponentInParent<UnitController>();
					StoneHit.ShowStoneNotBreakEffect(attackUC, transform.position);
				}
				catch { }
				//endpart StoneHit.HitEvent
			}
		}


		private void CreateDeathEffect(GameObject other) {
			if (stunFx == null)
				return;
			
			// The hit counts as the player's when the attacker, or failing that its reference
			// unit, has the Player tag. Any other attacker gets the alternate effect loaded from
			// Resources.
			bool isMC = true;
			UnitController attackUC = other.GetComponentInParent<UnitController>();

			if (attackUC == null)
				return;

			// attacker is not MC
			if (attackUC.gameObject.CompareTag("Player") == false) {
				UnitController refUC = attackUC.ReferenceUnitController;
				if (refUC == null || refUC.gameObject.CompareTag("Player") == false)
					isMC = false;
			}

			GameObject fxPrefab = stunFx;
			if (!isMC)
				fxPrefab = Resources.Load<GameObject>("VisualEffect/stone_sui_qi_02");

			GameObject go = Instantiate(fxPrefab);
			go.transform.position = transform.position;
			Vector2 attackPosition = other.gameObject.transform.position;
			UnitController totemuc = other.gameObject.GetComponentInParent<UnitController>();
			if (totemuc != null)
				attackPosition = totemuc.transform.position;
			// Angle from the right axis to the direction from attacker to pillar, in the 0–360
			// range. For example, an attacker directly left of the pillar gives direction (1,0)
			// and 0 degrees, so the effect faces away from the attacker.
			float deltaAngle =
				SCBUtility.MathUtility.AngleBetween(
					Vector2.right,
					((Vector2)transform.position - attackPosition).normalized,
					SCBUtility.MathUtility.AngleSignFlag.Angle360
				);
			go.transform.localEulerAngles = new Vector3(0, 0, deltaAngle);

			AkSoundEngine.PostEvent("Play_IN_Hit_Stone", go);
		}

		public override void OnTriggerEnter2DGameObject(GameObject otherGo) {
			// Only contacts that HitUnit accepts and that sit on the EnemyUnit layer get the buff.
			// Every other contact falls through to base handling.
			if (HitUnit(otherGo) && otherGo.layer == LayerMask.NameToLayer("EnemyUnit")) {
				UnitController ouc = otherGo.GetComponentInParent<UnitController>();
				if (ouc) {
					if (damageObj)
						damageObj.SetActive(true);

					CommonBuffProperties bufOb = new CommonBuffProperties();
					bufOb.BuffType = m_buff;
					bufOb.Duration = m_duration;
					bufOb.MaxBuffCount = 1;
					bufOb.Target = IBuffTargetEnum.TARGET;
					ouc.TheBuffMgr.AddBuff(bufOb);

					CreateFx(hitFx, otherGo);
					// The coroutine turns damageObj off again one frame later, so it is active
					// only briefly.
					StartCoroutine(CoDisableDamage());
				}
				// The pillar then treats the struck enemy as its own attacker.
				UnderAttack(otherGo);
			}
			else {
				base.OnTriggerEnter2DGameObject(otherGo);
			}
		}

		protected override void OnTriggerStay2D(Collider2D collision) {
		}

		IEnumerator CoDisableDamage() {
			yield return null;
			if(damageObj)
				damageObj.SetActive(false);
		}

		protected override void OnHitSpecialEffect(GameObject other) {
			// The hit effect appears only once the pillar is dead.
			if (_uc.Alive)
				return;

            CreateFx(hitFx, other);
		}

		protected override void CreateFx(GameObject prefab, GameObject other) {
			GameObject go = Instantiate(prefab);
			go.transform.position = other.transform.position;
			Destroy(go, 3f);
		}

    }
}
