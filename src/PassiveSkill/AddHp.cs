/*
 * Behavior Designer passive-skill task that raises the unit's current HP once when the task
 * starts, either by a flat amount or by a fraction of HPMAX. It can then play a Spine recovery
 * effect parented to the task's GameObject; the effect is created on first use and reused
 * afterwards.
 */
using System.Collections;
using BehaviorDesigner.Runtime;
using BehaviorDesigner.Runtime.Tasks;
using SeldaVan;
using UnityEngine;

namespace PassiveSkill
{
    [TaskCategory("SCB/Passive Skill")]
    public class AddHp:BaseAction
    {
        [BehaviorDesigner.Runtime.Tasks.Tooltip("提升值，如果是百分比则填小数")]
        public SharedFloat Amount;
        [BehaviorDesigner.Runtime.Tasks.Tooltip("是否按 HP Max 的百分比提升")]
        public SharedBool Percent;
        [BehaviorDesigner.Runtime.Tasks.Tooltip("是否显示特效")]
        public SharedBool EnableFx=true;
        [BehaviorDesigner.Runtime.Tasks.Tooltip("特效")]
        public SharedGameObject Fx;
        Spine.Unity.SkeletonAnimation sfx;
        public override void OnStart()
        {
            base.OnStart();
            var amount = Amount.Value;
            if (Percent.Value)
            {
                // With Percent set, Amount is a fraction of HPMAX: Amount 0.25 with HPMAX 200
                // gives 50.
                amount *= this.uc.HPMAX;
            }
            // The cast truncates toward zero, so 0.1 of an HPMAX of 15 (1.5) adds only 1.
            this.uc.CurrentHP += (int)amount;
            if (EnableFx.Value)
            {
                this.Owner.StartCoroutine(this.ShowHpRecoverSfx());
            }
        }

        IEnumerator ShowHpRecoverSfx()
        {
            // sfx is cached on the task, so the prefab is loaded and instantiated only once; if
            // loading fails, the next start tries again. The method waits one frame after this
            // branch before playing the animation.
            if (!this.sfx)
            {
                var prefab = Resources.Load<Spine.Unity.SkeletonAnimation>("VisualEffect/RecoverHp");
                if (prefab)
                {
                    this.sfx = GameObject.Instantiate(prefab);
                    this.sfx.transform.SetParent(this.gameObject.transform);
                    this.sfx.transform.localPosition = Vector3.zero;
                }
                yield return null;
            }
            if (this.sfx)
            {
                sfx.AnimationState.SetAnimation(0, "recovery_hp", false);
            }
        }
    }
}
