/*
 * Activates or deactivates the PassiveSkillActionBase script on the tree's GameObject for this
 * unit, depending on Active, so a behaviour tree can switch a relic's feature on and off.
 */
using UnityEngine;
using BehaviorDesigner.Runtime.Tasks;
using BehaviorDesigner.Runtime;

using SeldaVan;
using NorviLor;
using Mivador;

namespace PassiveSkill
{
    [TaskCategory("SCB/Passive Skill")]
    [TaskDescription("在行为树中开启/关闭遗物上的功能脚本")]
    public class TriggerPassiveSkillAction : BaseAction
    {
        public SharedBool Active;

        PassiveSkillActionBase action;
        public override void OnAwake()
        {
            // Found once on the same GameObject, not in its parents or children.
            action = GetComponent<PassiveSkillActionBase>();
        }

        public override void OnStart()
        {
            base.OnStart();

            if (action)
            {
                if (Active.Value)
                {
                    action.Active(uc);
                }
                else
                {
                    action.Deactive(uc);
                }
            }
            else
            {
                // A missing script is logged with the GameObject as context, and nothing else
                // happens.
                Debug.LogError("failed to get PassiveSkillActionBase!", gameObject);
            }
        }
    }
}
