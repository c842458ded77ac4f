/*
 * Applies a timed, stackable bonus to a unit property by reusing or creating a
 * PassiveUnitPropertyHelper, keyed by PropertyKey, on the tree's GameObject. Below MaxCount each
 * run adds another stack; at the cap a run only extends the shared duration. The optional buff
 * visual effect is added on every run.
 */
using UnityEngine;

using BehaviorDesigner.Runtime.Tasks;
using BehaviorDesigner.Runtime;
using SeldaVan;
using System.Linq;

namespace PassiveSkill
{
    [TaskCategory("SCB/Passive Skill")]
    public class AddUnitProperty : BaseAction
    {
        public SharedString PropertyKey;
        public SharedFloat PropertyValue;
        public SharedString VisualEffect;
        public SharedFloat Duration;
        public SharedInt MaxCount;

        public override void OnStart()
        {
            base.OnStart();

            var helpers = from m in gameObject.GetComponents<PassiveUnitPropertyHelper>()
                          where m.Key.Equals(PropertyKey.Value)
                          select m;

            PassiveUnitPropertyHelper helper;
            if (helpers.Count() > 0)
            {
                helper = helpers.First();
            }
            else
            {
                helper = gameObject.AddComponent<PassiveUnitPropertyHelper>();
            }
            // Key must be set before Add, because Add applies the value under this key.
            helper.Key = PropertyKey.Value;

            // Example with Value 5, Duration 3 and MaxCount 2: the first two runs add 5 each
            // (property +10, Duration 6), and the third run only adds 3 seconds. With MaxCount 0
            // the property is never raised.
            if (helper.Count >= MaxCount.Value)
            {
                helper.Duration += Duration.Value;
            }
            else
            {
                helper.Add(PropertyValue.Value, Duration.Value);
            }

            if (!string.IsNullOrWhiteSpace(VisualEffect.Value))
            {
                uc.TheBuffMgr.AddBuffVisualEffect(VisualEffect.Value);
            }
        }
    }
}
