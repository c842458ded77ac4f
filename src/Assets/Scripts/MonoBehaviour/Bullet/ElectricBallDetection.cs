/*
 * When a living unit on an enemy or destructible layer enters the trigger, enables the parent
 * BehaviorTree. From then on, each frame draws this ball's animation just above that unit's Spine
 * animation.
 */
using BehaviorDesigner.Runtime;
using SeldaVan;
using Spine.Unity;
using UnityEngine;

// 召唤电球的检测
public class ElectricBallDetection : MonoBehaviour {
    public SkeletonAnimation Anim;
    private Renderer _r1;
    private Renderer _r2;
    private int layerMask;
	// Use this for initialization
	void Awake () {
        layerMask = LayerMask.GetMask("EnemyUnitDefence", "EnemyUnit", "Destructible");
	}

    private void OnTriggerEnter2D(Collider2D other) {
        if ((1 << other.gameObject.layer & layerMask) == 0)
            return;

        UnitController uc = other.gameObject.GetComponentInParent<UnitController>();
        if (uc == null || !uc.Alive) return;

        if (Anim != null && uc.ActionMgr != null && uc.ActionMgr.SpineAnim != null) {
            // Each new target replaces the cached pair, so the last unit to enter decides the
            // sorting.
            _r1 = Anim.GetComponent<Renderer>();
            _r2 = uc.ActionMgr.SpineAnim.GetComponent<Renderer>();
        }
        GetComponentInParent<BehaviorTree>().enabled = true;
    }

    void Update() {
        if (_r1 != null && _r2 != null) {
            var sa = _r1.GetComponent<SpaceArrangement>();
            if (sa != null) {
                sa.enabled = false;
            }
            _r1.sortingLayerID = _r2.sortingLayerID;
            // Keeps the target's sorting layer and sits one order higher; a target order of 10
            // gives 11.
            _r1.sortingOrder = _r2.sortingOrder + 1;
        }
    }
}
