/*
 * Condition that checks a target unit's BuffMgr for any buff in ListBuff, succeeding on the first
 * match and failing otherwise. It also drives the active action group's TimeScale: a matched ICE
 * buff freezes it at 0, and a failed check puts it back to 1.
 */
using System.Collections.Generic;
using UnityEngine;
using BehaviorDesigner.Runtime;
using BehaviorDesigner.Runtime.Tasks;
using Mivador;

namespace SeldaVan
{
    /// <summary>
    /// this node returns success if unit has one of the listed buffs, failure otherwise
    /// </summary>
    [TaskCategory("SCB/Unit")]
    [TaskDescription("Check whether unit has a special buff")]
    public class BDConditionUnitHasBuff : Conditional
    {
        [BehaviorDesigner.Runtime.Tasks.Tooltip("")]
        public SharedGameObject Target;
        [BehaviorDesigner.Runtime.Tasks.Tooltip("unit has one of the following buff will return success")]
        public List<BuffMgr.BuffEnum> ListBuff = new List<BuffMgr.BuffEnum>();

        private UnitController _uc;

        public override void OnStart()
        {
            // GetDefaultGameObject falls back to this task's own GameObject when Target is unset.
            var go = GetDefaultGameObject(Target.Value);
            _uc = go.GetComponent<UnitController>();
        }

        public override TaskStatus OnUpdate()
        {
            var ret = TaskStatus.Failure;
            if (_uc != null && _uc.TheBuffMgr!=null )
            {
                // List order decides which buff matches first; with an empty list the result is
                // always Failure and TimeScale is set to 1.
                foreach ( var buff in ListBuff )
                {
                    if( _uc.TheBuffMgr.HasBuffType(buff) > 0 )
                    {
                        if (buff == BuffMgr.BuffEnum.ICE && _uc.ActionMgr.ActiveActionCategory != null )
                            _uc.ActionMgr.ActiveActionCategory.TimeScale = 0f;
                        // A match on any other buff leaves TimeScale untouched, so a freeze set
                        // earlier stays until a check fails.
                        ret = TaskStatus.Success;
                        break;
                    }
                }
            }

            if (ret == TaskStatus.Failure && _uc != null && _uc.ActionMgr != null && _uc.ActionMgr.ActiveActionCategory != null)
                _uc.ActionMgr.ActiveActionCategory.TimeScale = 1f;

            return ret;
        }

        public override void OnReset()
        {
        }
    }
}
