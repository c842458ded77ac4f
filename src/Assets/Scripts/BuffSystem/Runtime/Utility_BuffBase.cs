/*
 * Adds a periodic-damage buff to units whose colliders touch this object's trigger. Each touch by
 * an object carrying UnitHit goes through Apply. Apply runs Effect at once, or one frame later on
 * a shared coroutine runner when DelayEffect is set. Effect builds a BuffPeriodicDamage_Handler
 * from the public fields and hands it to the parent UnitController's buff manager. Unless
 * ColliderAlwayActive is set, the collider is switched off after five frames.
 */
using System.Collections;
using Mivador;
using SeldaVan;
using LORVIRAUtility;
using UnityEngine;

public class Utility_BuffBase : MonoBehaviour, IBuffApplier {

	public BuffMgr.BuffEnum BuffType = BuffMgr.BuffEnum.FIRE;
	
	public string BuffID;
	
	public int MaxBuffCount = 1;
	
	public float DamagePerSecond = 8f;
	
	public float Duration = 3f;
	
	public bool ColliderAlwayActive;
	
	[Header("效果推迟一帧生效")]
	public bool DelayEffect;

	/// <summary>
	/// Waits five frames, so the trigger only catches overlaps in that window, then disables the
	/// Collider2D.
	/// </summary>
	private IEnumerator Start() {
		if (ColliderAlwayActive) {
			yield break;
		}

		for (int i = 0; i < 5; i++) {
			yield return null;
		}
		GetComponent<Collider2D>().enabled = false;
	}

	private void OnTriggerEnter2D(Collider2D other) {
		if (other.GetComponent<UnitHit>() != null) {
			Apply(other);
		}
	}

	public void SetId(string id) {
		// BuffID is filled only when it is null or empty, so a value set in the inspector is kept.
		if (string.IsNullOrEmpty(BuffID)) {
			BuffID = id;
		}
	}

	public void Apply(Collider2D other) {
		if (DelayEffect) {
			// Runs on CoroutineUtil.shared, not on this object, so the delayed effect still runs
			// if this object is disabled or destroyed in the meantime.
			CoroutineUtil.shared.StartCoroutine(CoEffect(other));
		} else {
			Effect(other);
		}
	}

	private IEnumerator CoEffect(Collider2D other) {
		yield return null;
		Effect(other);
	}
	
	private void Effect(Collider2D other) {
		// After the delay frame the target may already be destroyed; Unity's null check returns
		// early in that case.
		if (other == null || other.gameObject == null) {
			return;
		}
		var uc = other.GetComponentInParent<UnitController>();
		if (uc != null && uc.TheBuffMgr != null) {
			BuffPeriodicDamage_Handler dh = new BuffPeriodicDamage_Handler();
			dh.Damage = DamagePerSecond;
			dh.DamageInterval = 1;
			dh.Duration = Duration;
			dh.Target = IBuffTargetEnum.TARGET;
			dh.MaxBuffCount = MaxBuffCount;
			dh.BuffType = BuffType;
			dh.BuffID = BuffID;
			// Poison on a unit in the PlayerUnit layer also sets DamagePercent to 0.03; other buff
			// types and layers leave it at its default.
			if (BuffType == BuffMgr.BuffEnum.POISON && uc.gameObject.layer == LayerMask.NameToLayer("PlayerUnit")) {
				dh.DamagePercent = 0.03f;
			}
			uc.TheBuffMgr.AddBuff(dh);
		}
	}

	public void SetDuration(float duration) {
		Duration = duration;
	}
}
