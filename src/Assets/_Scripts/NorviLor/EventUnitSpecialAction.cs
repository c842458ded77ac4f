/*
 * Triggers this passive skill's actions once the unit has stayed in a matching action for
 * ActionDuration seconds, and stops them when it leaves that action. OnActive and OnDeactive
 * switch the per-frame check in Update on and off.
 */
using UnityEngine;
using SeldaVan;

namespace NorviLor
{
    public class EventUnitSpecialAction : PassiveSkillMonitorBase
    {
        public string ActionName;
        public float ActionDuration;

        private bool _bStart;
        private float _timer;

        protected override void OnActive(UnitController uc)
        {
            _bStart = true;

            _timer = 0;
        }

        protected override void OnDeactive(UnitController uc)
        {
            _bStart = false;
        }

        private void Update()
        {
            if (!_bStart) {
                return;
            }

            if (_UC != null && _UC.ActionMgr != null && _UC.ActionMgr.ActiveActionCategory != null) {
                // Matches when ActionName contains the current action, so one ActionName can cover
                // several actions.
                if (ActionName.Contains(_UC.ActionMgr.ActiveActionCategory.CurAction)) {
                    if (_timer < ActionDuration) {
                        _timer += Time.deltaTime;
                        if (_timer >= ActionDuration) {
                            // Only trigger once
                            _timer = ActionDuration + 1;
                            TriggerActions();
                        }
                    }
                } else {
                    // _timer only reaches ActionDuration through a trigger, which leaves it at
                    // ActionDuration + 1, so StopActions only follows a trigger.
                    if (_timer >= ActionDuration) {
                        StopActions();
                    }

                    _timer = 0;
                }
            }
        }
    }
}
