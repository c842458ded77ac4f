/*
 * Behavior Designer passive-skill task that adds Count to the current roll count of the unit's
 * PlayerRollController. The controller is looked up on first start and cached. It can also play a
 * Spine stamina-recovery effect, which is created once and reused afterwards.
 */
using BehaviorDesigner.Runtime;
using BehaviorDesigner.Runtime.Tasks;
using System.Collections;
using UnityEngine;

namespace PassiveSkill
{
    [TaskCategory("SCB/Passive Skill")]
    [TaskDescription("增加体力，实际上就是增加翻滚次数")]
    public class AddRollCount : BaseAction
    {
        public SharedFloat Count;
        public SharedBool EnableFx;

        PlayerRollController roll;
        Spine.Unity.SkeletonAnimation sfx;
        public override void OnStart()
        {
            base.OnStart();
            if (this.roll == null)
            {
                // The lookup repeats only while roll is unset; a unit without a
                // PlayerRollController gets no change, and the effect still plays if enabled.
                this.roll = this.uc.GetComponent<PlayerRollController>();
            }
            if (this.roll)
            {
                this.roll.CurRollCount += Count.Value;
            }
            if (EnableFx.Value)
            {
                this.Owner.StartCoroutine(this.ShowRecoverSfx());
            }
        }

        IEnumerator ShowRecoverSfx()
        {
            if (!this.sfx)
            {
                var prefab = Resources.Load<Spine.Unity.SkeletonAnimation>("VisualEffect/RecoverStr");
                if (prefab)
                {
                    this.sfx = GameObject.Instantiate(prefab);
                    this.sfx.transform.SetParent(this.gameObject.transform);
                    this.sfx.transform.localPosition = Vector3.zero;
                }
                // The one-frame wait runs only when the effect was just created; later starts play
                // the animation at once.
                yield return null;
            }
            if (this.sfx)
            {
                sfx.AnimationState.SetAnimation(0, "recovery_str", false);
            }
        }
    }
}
