/*
 * Adds two-handed hit and kill effects to the one-handed slash choice. CreateSpecialEffect takes
 * one path per hit. A set PLAYER_DUEL_PURSUE flag gives a pursue effect. A living target gets the
 * slash plus Blood1. A third-attack kill of a non-boss gets the death effect and slash in world
 * space, and the target is destroyed two frames later. Any other kill gets a Slash3 copy and
 * SpitBlood. All but the last path use _CreateSpecialEffect, which places, layers, rotates and
 * doubles the effect.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

namespace SeldaVan
{

	public class TwoHandSwordUnitHitSpecialEffect : SingleHandSwordUnitHitSpecialEffect
    {
        public GameObject DeathEffect1;
        public GameObject DeathEffect2;
        public GameObject DeathEffect3;

        public GameObject PursueEffect;

        private void Start()
        {
            // Replaces the inherited targetFilterMask with a mask that holds only bit 21.
            targetFilterMask = 1 << 21;
        }

        private void _CreateSpecialEffect(GameObject prefab, UnitController source, UnitController target, UnitHit hit, int orderOffset, bool RotateEffect = true)
        {
            if (!IsValid(prefab, hit))
                return;

            if (!targetFilter(target))
                return;

            var go = Instantiate(prefab);
            if (EffectAttachTarget)
            {
                go.transform.SetParent(target.SfxPivot);
                go.transform.localPosition = hit.Offset;
            }
            else
            {
                go.transform.position = target.SfxPos + hit.Offset;
            }

            if (target != null && target.ActionMgr != null && target.ActionMgr.SpineAnim != null)
            {
                var renderer = target.ActionMgr.SpineAnim.GetComponent<Renderer>();
                if (renderer != null)
                {
                    foreach (var r in go.GetComponentsInChildren<Renderer>())
                    {
                        // For example, target order 10, orderOffset 30 and child order 0 give 41.
                        // On a kill, offsets 1 and 2 keep the slash above the death effect.
                        r.sortingOrder += renderer.sortingOrder + 1 + orderOffset;
                    }
                }
            }

            // Rotate, which is inherited, gets the source's Orientation; blood passes false and is
            // left unrotated.
            if (RotateEffect)
                Rotate(go.transform, source.Orientation);

            // The scale is set to 2 after any parenting, replacing the prefab's own scale.
            go.transform.localScale = Vector3.one * 2f;
        }

        public override bool CreateSpecialEffect(UnitController source, UnitController target, UnitHit hit)
        {
            if (!targetFilter(target))
                return true;

            // The property acts as a flag: the default 0 is off, and anything above 0.5 is on.
            // This path returns before PlaySound, so pursue hits play no hit sound.
            if (source.GetUnitProperty("PLAYER_DUEL_PURSUE", 0f) > 0.5f)
            {
                _CreateSpecialEffect(PursueEffect, source, target, hit, 30);
                return true;
            }

            if (target.Alive)
            {
                // Calls the one-handed slash choice directly, bypassing this class's SpecialEffect
                // override.
                _CreateSpecialEffect(base.SpecialEffect(source, target, hit), source, target, hit, 30);
                _CreateSpecialEffect(Blood1, source, target, hit, 30, false);
            }
            else
            {
                // 最后一击的话，演出要特殊一些
                if (Mathf.Approximately(source.GetUnitProperty("PLAYER_ATTACK_INDEX", -1f), 3f) 
                    && !target.SpecialProperties.Contains("boss"))
                {
                    // The target is destroyed shortly after, and effects parented to its SfxPivot
                    // would go with it, so they are placed in world space. The flag stays false
                    // for later hits by this component.
                    EffectAttachTarget = false;
                    _CreateSpecialEffect(DeathSpecialEffect(source, target, hit), source, target, hit, 1);
                    _CreateSpecialEffect(base.SpecialEffect(source, target, hit), source, target, hit, 2);
                    // Runs on the shared coroutine host rather than on this component.
                    Mivador.CoroutineUtil.shared.StartCoroutine(CoDestroy(target.gameObject));
                }
                else
                {
                    var renderer = target.ActionMgr != null && target.ActionMgr.SpineAnim ? target.ActionMgr.SpineAnim.GetComponent<Renderer>() : null;
                    // Made directly, so it skips IsValid, the +1 sorting offset and the 2x scale.
                    // It is placed at the target's transform rather than at SfxPos.
                    var go = Instantiate(Slash3);
                    if (renderer != null)
                    {
                        foreach (var r in go.GetComponentsInChildren<Renderer>())
                        {
                            r.sortingOrder += renderer.sortingOrder;
                        }
                    }
                    go.transform.position = target.transform.position + hit.Offset;
                    Rotate(go.transform, source.Orientation);
                    SpitBlood(source, target, hit);
                }
            }
            PlaySound(hit);
            return true;
        }

        private System.Collections.IEnumerator CoDestroy(GameObject go)
        {
            // Waits two frames so the target is still present while the death effects start; the
            // null check covers a target destroyed in the meantime.
            yield return null;
            yield return null;
            if (go != null)
            {
                Destroy(go);
            }
        }

        public override GameObject SpecialEffect(UnitController source, UnitController target, UnitHit hit)
        {
            if (target.Alive)
            {
                return base.SpecialEffect(source, target, hit);
            }
            else
            {
                GameObject ret = DeathSpecialEffect(source, target, hit);
                // Asking for a dead target's effect also destroys the target at once;
                // CreateSpecialEffect never calls this override.
                Destroy(target.gameObject);
                return ret;
            }
        }

        protected GameObject DeathSpecialEffect(UnitController source,
        UnitController target, UnitHit hit)
        {
            if (!targetFilter(target))
                return null;

            GameObject prefab = null;
            // "big" targets get DeathEffect3. Otherwise, the weapon holder's rounded attack index
            // picks 1 to 3, and any other index gives null.
            if (target.SpecialProperties.Contains("big"))
            {
                return DeathEffect3;
            }
            var wp = GetComponent<NorviLor.IWeapon>();
            if (wp != null && wp.Mgr != null && wp.Mgr.UC != null)
            {
                int idx = Mathf.RoundToInt(wp.Mgr.UC.GetUnitProperty("PLAYER_ATTACK_INDEX", -1f));
                switch (idx)
                {
                    case 1:
                        prefab = DeathEffect1;
                        break;
                    case 2:
                        prefab = DeathEffect2;
                        break;
                    case 3:
                        prefab = DeathEffect3;
                        break;
                }
            }
            return prefab;
        }
	}
}    
