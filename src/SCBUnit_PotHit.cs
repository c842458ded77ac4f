/*
 * Breakable pot. Each hit spawns and activates PrefabEffect at the pot's position plus Offset. On
 * death, the pot_break sound plays after the base death effect.
 */
using SCBUtility;
using UnityEngine;

namespace SeldaVan {

	public class PotHit : UnitHit {

		public GameObject PrefabEffect;

		protected override void OnHitSpecialEffect(GameObject other) {
			if (PrefabEffect == null)
				return;

			GameObject go = Instantiate(PrefabEffect);
			go.transform.position = transform.position + Offset;
			go.SetActive(true);
		}

        protected override void OnDeadSpecialEffect(UnitController damageUC)
        {
            base.OnDeadSpecialEffect(damageUC);

            SoundUtil.Play("pot_break", gameObject);
        }
    }
}
