/*
 * Deals repeated hits to enemy units the boomerang overlaps. Entering freezes the unit and
 * switches BoomerangMovement to its slow damage mode, and staying deals a hit at most every 0.2 s
 * per collider.
 */
using System.Collections.Generic;
using SeldaVan;
using UnityEngine;

[RequireComponent(typeof(Collider2D))]
public class BoomerangDamage : MonoBehaviour {
    public PlayerFrameFreeze Freezer { get; set; }
    private int unitCounter;
    private UnitController uc;
    private Collider2D collider;
    private BoomerangMovement movement;
    private Dictionary<Collider2D, float> unitDamageMap;
    public static int ExtraDamageThreshold { get; set; }

    const float Interval = 0.2f;

    void Awake() {
        uc = GetComponent<UnitController>();
        collider = GetComponent<Collider2D>();
        movement = transform.parent.GetComponentInChildren<BoomerangMovement>();
        unitDamageMap = new Dictionary<Collider2D, float>();
    }

    void OnTriggerEnter2D(Collider2D other) {
        if (other.gameObject.layer != LayerMask.NameToLayer("EnemyUnit"))
            return;

        var hit = other.GetComponent<UnitHit>();
        if(hit) {
            Freezer.FreezeUnit(hit.UnitCtrl);
        }
        movement.SetDamageMode();
    }
	void OnTriggerStay2D(Collider2D other) {
	    if (other.gameObject.layer != LayerMask.NameToLayer("EnemyUnit"))
	        return;
	    float lastTime;

	    // The first stay for a collider only records a timestamp. The timestamp is refreshed only
	    // after a hit, so ticks on one collider are at least Interval apart.
	    if (unitDamageMap.TryGetValue(other, out lastTime)) {
	        if (Time.time - lastTime < Interval)
	            return;

	        var hit = other.GetComponent<UnitHit>();
	        if (hit) {
	            hit.UnderAttack(this.gameObject);
	            Freezer.FreezeUnit(hit.UnitCtrl);
	        }
	        // Counts ticks across all colliders. With an ExtraDamageThreshold of 3, the third and
	        // every later tick also deal half of DefaultDamage.
	        unitCounter++;
	        if (hit && ExtraDamageThreshold > 0 && unitCounter >= ExtraDamageThreshold) {
	            hit.DealDamage(uc.DefaultDamage/2, uc, null, true);
	        }
        }
	    unitDamageMap[other] = Time.time;
	}
}
