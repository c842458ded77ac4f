/*
 * Removes a property from the unit by key and, when VisualEffect is not blank, removes the
 * matching buff visual effect that AddUnitProperty shows.
 */
using UnityEngine;

using BehaviorDesigner.Runtime.Tasks;
using BehaviorDesigner.Runtime;
using SeldaVan;

namespace PassiveSkill
{
    [TaskCategory("SCB/Passive Skill")]
    public class RemoveUnitProperty : BaseAction
    {
        public SharedString PropertyKey;
        public SharedString VisualEffect;

        public override void OnStart()
        {
            base.OnStart();

            uc.RemoveUnitProperty(PropertyKey.Value);

            if (!string.IsNullOrWhiteSpace(VisualEffect.Value))
            {
                uc.TheBuffMgr.RemoveBuffVisualEffect(VisualEffect.Value);
            }
        }
    }
}
