/*
 * Turns arrow piercing on or off and sets the pierce damage percentage for each action group that
 * the unit's ActionMgr finds under "Bow".
 */
using UnityEngine;

using BehaviorDesigner.Runtime.Tasks;
using BehaviorDesigner.Runtime;
using SeldaVan;
using NorviLor;


namespace PassiveSkill
{
    /// <summary>
    /// 设置弓箭可穿透
    /// </summary>
    [TaskCategory("SCB/Passive Skill")]
    [TaskDescription("设置弓箭可穿透")]
    public class SetArrowPierceThrough : BaseAction
    {
        public SharedBool Pierce;
        public SharedFloat Percent;

        public override void OnStart()
        {
            base.OnStart();

            var groups = uc.ActionMgr.FindAllAcionGroups("Bow");
            // foreach casts each group to PlayerBowActionGroup, so a group of any other type there
            // throws InvalidCastException.
            foreach(PlayerBowActionGroup g in groups)
            {
                g.PierceThrough = Pierce.Value;
                g.PierceDamagePercent = Percent.Value;
            }
        }
    }
}
