/*
 * Triggers the skill's actions when this unit is about to land a hit soon after switching weapons.
 * A switch starts _ease, which is the WeaponSwitchElapsed window, and _easeInterval, which blocks
 * new windows for MonitorInterval. An attack inside the window triggers the actions, and a landed
 * hit or the end of the window stops them.
 */
using SCB;
using SeldaVan;
using Mivador;
using UnityEngine;

namespace NorviLor
{
    public class PassiveSkillMonitor_0020 : PassiveSkillMonitorBase
    {
        public float MonitorInterval = 5;
        public float WeaponSwitchElapsed = 2;

        private SCBEase _ease = new SCBEase();
        private SCBEase _easeInterval = new SCBEase();

        private void Awake()
        {
            // Ends the actions when the window runs out without a landed hit.
            _ease.OnFinish += ()=>
            {
                StopActions();
            };
        }

        protected override void OnActive(UnitController uc)
        {
            MessageCenter.shared.Register(this, true);
        }

        protected override void OnDeactive(UnitController uc)
        {
            MessageCenter.shared.UnRegister(this, false);
        }

        [OnMessage("SYSTEM_PLAYER_SET_WEAPON_INDEX")]
        void OnMsgWeaponSwitch(object w, object l)
        {
            // With the defaults, a switch at 0 s opens a window that lasts until 2 s, and later
            // switches are ignored until 5 s.
            if (!_easeInterval.IsFinished) {
                return;
            }

            // l is the switching unit's instance ID.
            if (_UC.UnitInstanceID != (int)l) {
                return;
            }

            _easeInterval.StartEasing(MonitorInterval, SCBEase.EaseType.linear);
            _ease.StartEasing(WeaponSwitchElapsed, SCBEase.EaseType.linear);
        }

        [OnMessage("UnitAWillBeatUnitB")]
        private void OnMsg1(object w, object l)
        {
            if (_ease.IsFinished) {
                return;
            }

            if (_UC != (w as UnitController)) {
                return;
            }

            TriggerActions();
        }

        [OnMessage("UnitABeatUnitB")]
        private void OnMsg2(object w, object l)
        {
            var param = w as UnitDamageParam;
            if (_UC != param.Source) {
                return;
            }

            StopActions();
            _ease.Cancel();
        }
    }
}
