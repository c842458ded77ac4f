/*
 * Throws a boomerang through the unit's active action category, but only when that category is a
 * PlayerBoomerangActionGroup; otherwise the task does nothing.
 */
using UnityEngine;

using BehaviorDesigner.Runtime.Tasks;
using BehaviorDesigner.Runtime;
using SeldaVan;
using NorviLor;

namespace PassiveSkill
{
    /// <summary>
    /// 扔回旋镖
    /// </summary>
    [TaskCategory("SCB/Passive Skill")]
    public class ThrowBoomerang : BaseAction
    {
        public override void OnStart()
        {
            base.OnStart();

            var cate = uc.ActionMgr.ActiveActionCategory;
            if(cate is PlayerBoomerangActionGroup)
            {
                (cate as PlayerBoomerangActionGroup).Throw(uc, 1);
            }
        }
    }
}
