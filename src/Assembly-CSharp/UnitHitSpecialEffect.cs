/*
 * Base hit-effect component. A subclass either spawns its own effect in CreateSpecialEffect or
 * returns false and supplies a prefab through SpecialEffect. The protected helpers filter targets
 * by layer mask, check inputs and post the Wwise hit sound.
 */
using UnityEngine;

namespace SeldaVan
{
    /// <summary>
    /// 命中特效: 挂在武器/伤害源上, 命中目标时由 UnitHit 生成
    /// </summary>
    public class UnitHitSpecialEffect : MonoBehaviour
    {
        public GameObject PrefabSpecialEffect;

        /// <summary>
        /// 特效跟随目标
        /// </summary>
        public bool EffectAttachTarget;

        public AK.Wwise.Event HitSound = new AK.Wwise.Event();

        /// <summary>
        /// 只对这些层的目标生效
        /// </summary>
        protected int targetFilterMask = ~0;

        /// <summary>
        /// 返回要生成的特效预制体
        /// </summary>
        public virtual GameObject SpecialEffect(UnitController source, UnitController target, UnitHit hit)
        {
            return PrefabSpecialEffect;
        }

        /// <summary>
        /// 自行生成特效; 返回 false 时由 UnitHit 按 SpecialEffect 生成
        /// </summary>
        public virtual bool CreateSpecialEffect(UnitController source, UnitController target, UnitHit hit)
        {
            return false;
        }

        protected bool targetFilter(UnitController target)
        {
            // With the default mask ~0 every bit is set, so any layer passes. A target on layer 8
            // passes only when bit 1<<8 is set in the mask.
            return target != null && (targetFilterMask & (1 << target.gameObject.layer)) != 0;
        }

        protected bool IsValid(GameObject prefab, UnitHit hit)
        {
            return prefab != null && hit != null;
        }

        protected void PlaySound(UnitHit hit)
        {
            // An unassigned or invalid event posts nothing. The sound is posted on the hit's
            // GameObject.
            if (hit != null && HitSound != null && HitSound.IsValid())
            {
                HitSound.Post(hit.gameObject);
            }
        }
    }
}
