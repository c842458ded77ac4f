/*
 * Bow weapon whose hit damage can come from the arrow that struck instead of the bow's own range.
 * OnHitTarget stores the hitting arrow before calling the base handler, then lets it pierce, or
 * disables its collider so it stops hitting.
 */
using System;
using SeldaVan;
using UnityEngine;

namespace NorviLor
{
    public class WeaponBow : WeaponBase
    {
        public float AttackFrequency = 0.5f;

        private RangeWeaponBase _lastArrow;

        /// <summary>
        /// An int range from Random.Range excludes the upper bound, hence the +1. DamageMin 3 and
        /// DamageMax 5 give 3, 4 or 5. A critical hit always gives the maximum.
        /// </summary>
        override protected int GetWeaponOrgDamage(bool critical)
        {
            if (_lastArrow)
            {
                if (_lastArrow.PierceDamage > 0) { return _lastArrow.PierceDamage; }
                return _lastArrow.Damage;
            }
            if (critical) {
                return DamageMax;
            }
            return UnityEngine.Random.Range(DamageMin, DamageMax + 1);
        }

        public override void OnHitTarget(UnitController targetUC, GameObject source)
        {
            _lastArrow = source.GetComponent<RangeWeaponBase>();

            base.OnHitTarget(targetUC, source);
            if (_lastArrow != null)
            {
                if (_lastArrow.PiercePercent > 0f)
                {
                    _lastArrow.Pierce();
                }
                // An arrow that still has pierce damage returns here with its collider enabled,
                // and _lastArrow stays set.
                if (_lastArrow.PierceDamage > 0) { return; } //continue piercing

                var collider = _lastArrow.GetComponent<Collider2D>();
                if (collider != null)
                {
                    collider.enabled = false;
                }
            }
            _lastArrow = null;
        }
    }


}
