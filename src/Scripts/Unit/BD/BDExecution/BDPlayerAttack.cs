/*
 * Action that plays AnimName on the active action group, broadcasts PLAYER_ATTACK, and waits for
 * the animation to complete plus waitTime seconds before succeeding. It fails early when the group
 * lacks the animation, unless IgnoreAnimation is set. It succeeds early when CheckActionGroup is
 * set and the active group changes while it runs.
 */
using UnityEngine;
using BehaviorDesigner.Runtime;
using BehaviorDesigner.Runtime.Tasks;
using Mivador;
using SeldaVan;

namespace SeldaVan
{
    [TaskCategory("SCB/PlaySpineAnimation"), TaskDescription("Play Spine Animation")]
    public class BDPlayerAttack : BehaviorDesigner.Runtime.Tasks.Action
    {
        public SharedString AnimName;
        public SharedFloat waitTime;
        public SharedBool IgnoreAnimation;
        public SharedBool CheckActionGroup = false;
        public bool Loop;
        UnitController _us;
        float _Timer;
        bool _hasAnimation;
        IUnitActionGroup start_actiongroup;

        public override void OnStart()
        {
            _Timer = 0f;
            _us = GetComponent<UnitController>();
            // Checked before DoAction and stored, so OnUpdate judges the group that was active at
            // start.
            _hasAnimation = _us.ActionMgr.ActiveActionCategory.HasAnimation(AnimName.Value);
            _us.ActionMgr.ActiveActionCategory.DoAction(AnimName.Value, _us.Orientation, Loop);
            start_actiongroup = _us.ActionMgr.ActiveActionCategory;

            Mivador.Share<MessageCenter>.shared.SendMessage("PLAYER_ATTACK", null, null);
        }

        public override TaskStatus OnUpdate() {
            // The missing-animation check comes first, so the task fails even if the group has
            // since changed.
            if (!IgnoreAnimation.Value && _hasAnimation == false) {
                return TaskStatus.Failure;
            }

            if (CheckActionGroup.Value && start_actiongroup != _us.ActionMgr.ActiveActionCategory) {
                return TaskStatus.Success;
            }

            if (_us.ActionMgr.ActiveActionCategory.IsComplete) {
                _Timer += Time.deltaTime;
                if (_Timer >= waitTime.Value) {
                    return TaskStatus.Success;
                }
            }
            return TaskStatus.Running;
        }

        public override void OnReset()
        {
        }
    }
}
