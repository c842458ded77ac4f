/*
 * Handles hits on a small chest, which catches fire when struck by a unit with a fire buff or the
 * Ignite special property. Once lit, its pickup trigger is disabled. Ten seconds later the fire
 * effect is detached and stopped, then destroyed five seconds after that, and Owner is destroyed.
 */
using UnityEngine;
using SeldaVan;

public class MiniChestHit : UnitHit
{
	public GameObject Prefab;
	public GameObject ChestFire;
	public GameObject Owner;

	public Collider2D PickUpTrigger2D;

	bool _ignite;

	System.Collections.IEnumerator CoIgnite() {
		// fire effect delay
		PickUpTrigger2D.enabled = false;
		yield return new WaitForSeconds(10.0f);

		ChestFire.transform.SetParent(null);
		ChestFire.GetComponent<ParticleSystem>().Stop();
		Destroy(ChestFire, 5.0f);
		Destroy(Owner);
	}

	protected override void OnHitSpecialEffect( GameObject other )
	{
		if (Prefab == null) return;

		GameObject clone = Instantiate(Prefab);
		clone.SetActive(true);
		clone.transform.position = transform.position;

		Destroy(clone, 0.1f);
	}

	protected override void OnHit(GameObject other) {
		var uc = other.GetComponentInParent<UnitController>();
		if (uc != null) {
			var has_buff_fire = uc.TheBuffMgr != null && uc.TheBuffMgr.HasBuffType(BuffMgr.BuffEnum.FIRE) > 0;
			var has_ignite = uc.SpecialProperties.Contains("Ignite");
			if ((has_buff_fire || has_ignite) && !_ignite) {
				_ignite = true;
				ChestFire.SetActive(true);
				StartCoroutine(CoIgnite());
			}
		}
		base.OnHit(other);

		// A chest that is no longer alive and not burning enables its behaviour tree; a burning
		// one is left to the coroutine.
		if (!_uc.Alive && !_ignite) {
			GetComponent<BehaviorDesigner.Runtime.BehaviorTree>().enabled = true;
		}
	}
}
