/*
 * Condition that stays true for Duration seconds after the unit kills another unit. Each
 * UnitAKillUnitB message from this unit restarts a linear ease, and CanTrigger reports whether
 * that ease is still running.
 */
using Mivador;
using SCB;
using SeldaVan;
using UnityEngine;

namespace NorviLor
{
    public abstract class Condition_KillEnemyTimeElapsed : PassiveConditionBase
    {
        public float Duration = 5f;

        private SCBEase _ease = new SCBEase();

        public override bool CanTrigger(UnitController uc)
        {
            return !_ease.IsFinished;
        }

        public override void Active(UnitController uc)
        {
            Share<MessageCenter>.shared.Register(this);
        }

        public override void Deactive(UnitController uc)
        {
            Share<MessageCenter>.shared.UnRegister(this);
            _ease.Cancel();
        }

        [OnMessage("UnitAKillUnitB")]
        void OnMsg(object w, object l)
        {
            var udp = w as UnitDamageParam;
            // Only kills whose damage source is the unit stored by Init restart the timer.
            if (_UC != udp.Source)
                return;

            _ease.StartEasing(Duration, SCBEase.EaseType.linear, null);
        }
    }
}
