/*
 * A weapon-targeted buff base with zero duration and a damage interval of -1. These defaults are
 * set before base Awake so that it runs with them, and the interval hook does nothing.
 */
using UnityEngine;

namespace SeldaVan {
    public abstract class WeaponBuffProperties<T> : BuffProperties<T> where T : BuffDataMonobehaviour {
        public override void Awake() {
            Target = IBuffTargetEnum.WEAPON;
            Duration = 0f;
            DamageInterval = -1f;

            base.Awake();
        }

        protected override void OnInterval() {
        }
    }
}
