/*
 * Robot that explodes like a barrel. A struck unit, an igniting unit or a fire source on contact,
 * or any attack, sets its HP to zero, turns its body simulation back on and starts the Explode
 * tree. After ExplodeDelay it becomes static and its collider turns off. The _isExplode flag makes
 * later contacts and attacks do nothing.
 */
using UnityEngine;
using BehaviorDesigner.Runtime;

namespace SeldaVan {

	public class RobotHit : BarrelHit {

		public BehaviorTree Explode;
		public float ExplodeDelay;

		bool _isExplode;

		public override void OnTriggerEnter2DGameObject(GameObject otherGo) {
			if (_isExplode)
				return;

			float wait = 1;
			bool explode = false;

			if (HitUnit(otherGo)) {
				wait = 0;
				explode = true;
			}

			UnitController ouc = otherGo.GetComponentInParent<UnitController>();
			if (ouc != null && ouc.SpecialProperties.Contains("Ignite"))
			{
				explode = true;
			}

			IFireRaiser fr = otherGo.GetComponent<IFireRaiser>();
			if (fr != null) {
				explode = true;
			}

			if (explode)
				DoExplode(wait);
			else
				base.OnTriggerEnter2DGameObject(otherGo);
		}
		
		public override void UnderAttack(GameObject otherGo) {
			if (_isExplode)
				return;

			DoExplode(0);
		}

		void DoExplode(float wait) {
			// Explode immediately

			_uc.CurrentHP = 0;
			_isExplode = true;
			_uc.Body.simulated = true;
			// Invoke calls by name, so renaming PostExplode stops the delayed call from running.
			Invoke("PostExplode", ExplodeDelay);

			Explode.enabled = true;
		}

		void PostExplode() {
			DisablePush();
			GetComponent<Collider2D>().enabled = false;
		}
	}
}
