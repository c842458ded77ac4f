/*
 * Decides what the boomerang does when this trigger touches an offence-layer collider. Bombs are
 * exploded. Puddles and thrown items that carry a buff, and ignited grass, pass fire or poison to
 * the boomerang without stopping it. Anything else breaks the boomerang into fragments, once.
 */
using SeldaVan;
using UnityEngine;
using NorviLor;

public class BoomerangDestructable : MonoBehaviour {

    [SerializeField] private GameObject poisonParticles;
    [SerializeField] private GameObject fireParticles;
    [SerializeField] private GameObject fireBallPrefab;
    private bool dealed;

    private void OnTriggerEnter2D(Collider2D other) {
        if (dealed) return;
        if (other.gameObject.layer == LayerMask.NameToLayer("PlayerUnitOffence")
            || other.gameObject.layer == LayerMask.NameToLayer("EnemyUnitOffence")) {
            var bm = this.GetComponentInParent<Boomerang>();
            if (bm == null) return;
            var bomb = other.GetComponentInParent<NormalBomb>();
            if (bomb) {
                bomb.Explode(0);
            }
            if (other.GetComponentInParent<PuddleHit>() || other.GetComponentInParent<IThrowItem>() != null) {
                var ub = other.GetComponent< Utility_BuffBase>();
                if (ub) {
                    CatchBuff(bm, ub.BuffType);
                }
                return;
            }
            var grass = other.GetComponentInParent<GrassBehaviourOptimized>();
            if (grass && grass.IsIgnited) {
                CatchBuff(bm, BuffMgr.BuffEnum.FIRE);
                return;
            }
            // Set first, so trigger events that arrive before the deferred Destroy takes effect do
            // nothing.
            dealed = true;
            bm.RemoveGameobject(true);
        }
    }

    void CatchBuff(Boomerang root, BuffMgr.BuffEnum buff) {
        switch (buff)
        {
            case BuffMgr.BuffEnum.FIRE:
            case BuffMgr.BuffEnum.POISON:
                var uc = root.GetComponentInChildren<UnitController>();
                if (uc == null) return;
                // A boomerang unit that already has a Utility_BuffBase component is left alone,
                // which keeps the earlier buff.
                if (!uc.GetComponent<Utility_BuffBase>()) {
                    if (buff == BuffMgr.BuffEnum.POISON) {
                        AddBuff(uc, buff, poisonParticles);
                    } else if (buff == BuffMgr.BuffEnum.FIRE) {
                        var anim = uc.GetComponent<UnitHitSpecialEffect>();
                        if (anim) {
                            // Fire also swaps the unit's hit special effect prefab for
                            // fireBallPrefab.
                            anim.PrefabSpecialEffect = fireBallPrefab;
                        }
                        AddBuff(uc, buff, fireParticles);                        
                    }
                }
                break;
        }
    }

    /// <summary>
    /// Adds the buff component with the given type and turns on the matching serialized particle
    /// object, if one is set.
    /// </summary>
    void AddBuff(UnitController uc, BuffMgr.BuffEnum buff, GameObject sfx) {
        uc.gameObject.AddComponent<Utility_BuffHammerHorror>().BuffType = buff;
        if (sfx) {
            sfx.SetActive(true);
        }
    }
}
