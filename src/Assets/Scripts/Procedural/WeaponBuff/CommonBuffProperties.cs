/*
 * A buff that hands its start and end to optional callbacks, each given the parent buff manager's
 * unit, and shows a named visual effect on the parent while active. The pick-up, drop-off, grade
 * and interval hooks do nothing.
 */
using System;
using UnityEngine;

namespace SeldaVan {
    public class CommonBuffProperties : BuffProperties {
        public Action<UnitController> DelegateOnBuffStart;
        public Action<UnitController> DelegateOnBuffEnd;
        public string VisualEffectName;

        protected override void OnAwake() {
        }

        public override void OnPickUp() {
        }

        public override void OnDropOff() {
        }

        protected override void OnBuffStart() {
            if (DelegateOnBuffStart != null) {
                DelegateOnBuffStart (Parent.UC);
            }
            // The effect is added even when no start callback is set, and it is removed by the
            // same name when the buff ends.
            Parent.AddBuffVisualEffect (VisualEffectName);
        }

        protected override void OnBuffEnd() {
            if (DelegateOnBuffEnd != null) {
                DelegateOnBuffEnd(Parent.UC);
            }
            Parent.RemoveBuffVisualEffect (VisualEffectName);
        }

        protected override void OnInitGrade(NorviLor.WeaponGradeEnum grade) {
        }

        protected override void OnInterval() {
        }
    }
}
