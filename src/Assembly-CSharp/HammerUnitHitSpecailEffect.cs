/*
 * Chooses and spawns hammer hit effects. CreateSpecialEffect checks the target filter, spawns a
 * normal effect on every hit and, if the target is dead, a death effect as well, then plays the
 * hit sound. SpecialEffect returns a single prefab, normal or death, by the target's Alive flag.
 * Both prefab choices read the attacking unit's PLAYER_ATTACK_INDEX through the IWeapon component
 * on this object. _CreateSpecialEffect places the chosen prefab at the target and raises its
 * sorting order above the target's.
 */
using System;
using UnityEngine;

namespace SeldaVan
{

	public class HammerUnitHitSpecailEffect : UnitHitSpecialEffect
	{
        public GameObject Effect1;
        public GameObject Effect2;
        public GameObject Effect3;

        public GameObject DeathEffect1;
        public GameObject DeathEffect2;
        public GameObject DeathEffect3;

        private void Start()
        {
            // Replaces the inherited targetFilterMask with a mask that holds only bit 21.
            targetFilterMask = 1 << 21;
        }

        public override GameObject SpecialEffect(UnitController source, UnitController target, UnitHit hit)
        {
            if (target.Alive)
            {
                return NormalSpecialEffect(source, target, hit);
            }
            else
            {
                return DeathSpecialEffect(source, target, hit);
            }
        }

        private void _CreateSpecialEffect(GameObject prefab, UnitController target, UnitHit hit)
        {
            // Skips prefabs that the inherited IsValid rejects for this hit, and targets that the
            // filter rejects.
            if (!IsValid(prefab, hit))
                return;
            
            if (!targetFilter(target))
                return;

            var go = Instantiate(prefab);
            // Attached effects follow the target's SfxPivot, with hit.Offset as local position.
            // Other effects stay where they were spawned, at SfxPos plus hit.Offset in world
            // space.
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
                        // Adds the target renderer's order plus 30 to each child, which keeps the
                        // prefab's own layering. For example, target order 10 and a child at 2
                        // give 42.
                        r.sortingOrder += renderer.sortingOrder + 30;
                    }
                }
            }
        }

        public override bool CreateSpecialEffect(UnitController source, UnitController target, UnitHit hit)
        {
            // A filtered target still returns true, the same result as a handled hit, but gets no
            // effect or sound.
            if (!targetFilter(target))
                return true;

            if (target.Alive)
            {
                _CreateSpecialEffect(NormalSpecialEffect(source, target, hit), target, hit);
            }
            else
            {
                // A killing hit spawns both the normal effect and the death effect.
                _CreateSpecialEffect(NormalSpecialEffect(source, target, hit), target, hit);
                _CreateSpecialEffect(DeathSpecialEffect(source, target, hit), target, hit);
            }
            PlaySound(hit);
            return true;
        }


        protected GameObject NormalSpecialEffect(UnitController source, UnitController target, UnitHit hit)
        {
            if (!targetFilter(target))
                return null;

            GameObject prefab = null;
            var wp = GetComponent<NorviLor.IWeapon>();
            if (wp != null && wp.Mgr != null && wp.Mgr.UC != null)
            {
                // The index comes from the unit holding this weapon, not from source. A missing
                // property gives -1, and values are rounded, so 2.4 picks Effect2.
                int idx = Mathf.RoundToInt(wp.Mgr.UC.GetUnitProperty("PLAYER_ATTACK_INDEX", -1f));
                // Any index other than 1, 2 or 3 leaves prefab null.
                switch (idx)
                {
                    case 1:
                        prefab = Effect1;
                        break;
                    case 2:
                        prefab = Effect2;
                        break;
                    case 3:
                        prefab = Effect3;
                        break;
                }
            }
            return prefab;
        }

        protected GameObject DeathSpecialEffect(UnitController source,
                    UnitController target, UnitHit hit)
        {
            if (!targetFilter(target))
                return null;

            GameObject prefab = null;
            // Targets tagged "big" get DeathEffect3 whatever the attack index.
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
