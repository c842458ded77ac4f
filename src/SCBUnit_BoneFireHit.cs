/*
 * Handles hits on a bone object. Continuous trigger contact is ignored. A hit reaches the base
 * handling only when StoneBreaker lets the attacker break it. The hit effect spawns a
 * FireBlobSpawn that records Root as its creator.
 */
using SCBUtility;
using UnityEngine;

namespace SeldaVan {

	public class BoneFireHit : UnitHit {

		public GameObject Root;
		public FireBlobSpawn PrefabEffect;

		private void Start()
		{
			_uc = GetComponentInParent<UnitController>();
		}
		
		protected override void OnTriggerStay2D(Collider2D collision) {
			// do nothing
		}

		protected override void OnHitSpecialEffect(GameObject other) {
			if (PrefabEffect != null) {
				var fx = Instantiate(PrefabEffect);
				fx.Creator = Root;
				fx.transform.position = transform.position + Offset;
			}
		}

        /// <summary>
        /// 怪物骨頭被玩家武器打到時會消失
        /// </summary>
        /// <param name="otherGo"></param>
        protected override void OnHit(GameObject otherGo) {
            // 若是 StoneBreaker 就會破壞骨頭
            UnitController attacker;
            // For any other attacker the hit is dropped entirely, with no damage and no special
            // effect.
            if (StoneBreaker.CanBreak(this, otherGo, out attacker))
                base.OnHit(otherGo);
        }
    }
}
