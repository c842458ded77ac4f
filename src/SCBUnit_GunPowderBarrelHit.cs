/*
 * Explosive barrel built on BarrelHit. An explosion starts when it is touched by a struck unit, an
 * exploder, an igniting unit or a fire source, when it is attacked, when its own unit dies, or
 * when it touches an enemy layer while free-falling. DoExplode passes the delay to the Explode
 * behavior tree as its Wait variable. A zero delay also turns off physics simulation; otherwise
 * the body only stops moving. Any free-fall tween is cancelled.
 */
using UnityEngine;
using BehaviorDesigner.Runtime;

namespace SeldaVan {
	public class GunPowderBarrelHit : BarrelHit {

		[SerializeField] float waitAfterAttack = 2;

		public BehaviorTree Explode;

		bool _isExplode;

        protected override void LateUpdate() {
            // Death is checked before base LateUpdate runs, and disabling the component makes this
            // explosion fire once.
            if (!_uc.Alive) {
                DoExplode(0);
                enabled = false;
                return;
            }

            base.LateUpdate();
        }


        void FixedUpdate() {
            
            // for build in trigger
            if (_isExplode || !body.simulated || barrel.FreeFall == null)
                return;

            // Checks a 0.2-radius circle around the barrel against the shared free-fall mask of
            // enemy layers.
            if (Physics2D.OverlapCircle(transform.position, 0.2f, freeFallMask.Value)) {
                DoExplode(0);
            }
        }

        public override void OnTriggerEnter2DGameObject(GameObject otherGo) {
			float wait = 1;
			bool explode = false;

			if (HitUnit(otherGo)) {
				wait = 0;
				explode = true;
			}
			else if (otherGo.GetComponent<IExplode>() != null) {
				wait = 0;
				explode = true;
			} else {
                UnitController ouc = otherGo.GetComponentInParent<UnitController>();
                if (ouc != null  && ouc.SpecialProperties.Contains("Ignite"))
                {
                    // An igniting unit keeps the default one-second wait, unlike the other explode
                    // cases, which use zero.
                    explode = true; 
                }
                else if (otherGo.GetComponent<IFireRaiser>() != null) {
					wait = 0;
					explode = true;
				}
			}

			if (explode)
				DoExplode(wait);
			else
				base.OnTriggerEnter2DGameObject(otherGo);
		}

		public override void UnderAttack(GameObject otherGo) {
			// An attack delays the explosion by waitAfterAttack, which is 2 by default.
			DoExplode(waitAfterAttack);
		}

		public void DoExplode(float wait) {

			if (Explode) {
				Explode.SetVariableValue("Wait", wait);
				Explode.enabled = true;
			}

			var rb = GetComponentInParent<Rigidbody2D>();
			if (rb) {
				if (Mathf.Approximately(wait, 0))
					rb.simulated = false;
				else
					rb.velocity = Vector2.zero;
			}

			if (barrel.FreeFall != null) {
				LeanTween.cancel(barrel.FreeFall.Value);
			}

			_isExplode = true;
		}
	}
}
