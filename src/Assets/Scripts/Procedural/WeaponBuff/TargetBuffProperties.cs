/*
 * A buff base that marks its target as the hit target after base Awake runs.
 */
using UnityEngine;

namespace SeldaVan {
    public abstract class TargetBuffProperties<T> : BuffProperties<T> where T : BuffDataMonobehaviour {
        public override void Awake() {
            base.Awake();
            Target = IBuffTargetEnum.TARGET;
        }
    }
}
