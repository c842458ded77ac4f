/*
 * Base for passive skill monitors. Active stores the owning UnitController and calls OnActive;
 * Deactive calls OnDeactive only when given that same controller. By default, activation runs the
 * actions at once, while subclasses override OnActive and OnDeactive to subscribe to messages and
 * call TriggerActions when their event arrives. TriggerActions can show the skill's info at the
 * unit's position and then activates every IPassiveSkillAction component on this object;
 * StopActions deactivates them.
 */
using SeldaVan;
using UnityEngine;

namespace NorviLor
{
    public class PassiveSkillMonitorBase : MonoBehaviour, IPassiveSkillMonitor
    {
        public bool ShowPassiveSkillInfoWhenActive = true;
        protected UnitController _UC;

        public void Active(UnitController uc)
        {
            _UC = uc;
            OnActive(uc);
        }

        public void Deactive(UnitController uc)
        {
            //be careful, when player switch passive skill very fast,
            //old passive skill may remain active;
            if (_UC != uc)
                return;
            OnDeactive(uc);
        }


        protected virtual void OnActive(UnitController uc)
        {
            TriggerActions();
        }

        protected virtual void OnDeactive(UnitController uc)
        {
            StopActions();
        }

        protected virtual void TriggerActions()
        {
            // Actions are gathered only from components on this same object, not from children.
            var actors = base.GetComponents<IPassiveSkillAction>();
            if (actors == null || actors.Length == 0)
                return;

            if (_UC == null)
                return;
            // Unity's overloaded null comparison treats a destroyed object as null, so a unit
            // already destroyed gets no actions.
            if (_UC.gameObject == null)
                return;

            var pos = _UC.gameObject.transform.position;

            // The info popup appears once per trigger, before the actions run, at the position
            // captured above.
            if (ShowPassiveSkillInfoWhenActive)
            {
                var skill = this.GetComponent<IPassiveSkill>();
                if (skill!=null)
                {
                    skill.Show(pos);
                }

            }
            foreach (var action in actors)
            {
                action.Active(_UC);
            }
        }

        protected void StopActions()
        {
            if (_UC == null)
                return;
            if (_UC.gameObject == null)
                return;
            var actors = GetComponents<IPassiveSkillAction>();
            if (actors == null || actors.Length == 0)
                return;
            foreach (var action in actors)
            {
                action.Deactive(_UC);
            }
        }
    }
}
