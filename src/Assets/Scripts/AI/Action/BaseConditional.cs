/*
 * Base class for passive-skill conditional tasks that react to messages from the shared Mivador
 * MessageCenter. OnStart registers the task object and resolves its UnitController, and
 * OnBehaviorComplete unregisters it. Subclasses can call IsMessageFromSelf to filter messages by
 * sender.
 */
using UnityEngine;
using BehaviorDesigner.Runtime.Tasks;
using BehaviorDesigner.Runtime;

using SeldaVan;
using Mivador;

namespace PassiveSkill
{
    public abstract class BaseConditional : Conditional
    {
        public SharedGameObject unit;

        protected UnitController uc;

        public override void OnStart()
        {
            // 让逻辑支持对招和翻滚
            Mivador.Share<Mivador.MessageCenter>.shared.Register(this);

            // GetDefaultGameObject falls back to the task's own GameObject when unit is unset.
            GameObject go = GetDefaultGameObject(unit.Value);

            // uc is looked up only once and is kept across restarts of the task.
            if (uc == null)
            {
                uc = go.GetComponentInParent<UnitController>();
            }
        }

        public override void OnBehaviorComplete()
        {
            // 让逻辑支持对招和翻滚
            Mivador.Share<Mivador.MessageCenter>.shared.UnRegister(this);
        }

        protected bool IsMessageFromSelf(object w)
        {
            // Returns true only when w is non-null and equals this unit's UnitInstanceID, so a
            // message with a null sender never counts as coming from this unit.
            if (w != null && w.Equals(uc.UnitInstanceID))
            {
                return true;
            }
            return false;
        }
    }
}
