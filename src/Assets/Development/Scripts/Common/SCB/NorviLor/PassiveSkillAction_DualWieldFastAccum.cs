/*
 * Adds a timed dual-wield buff. Attack index 4 opens an effectDuration window that sets
 * PlayerDualWieldingActionGroup.DurationModifier to accumTimeScale and plays particle effects.
 * Index 5 restores the modifier. While the window is open, GetExtraDamage adds a percentage of the
 * hit at index 5. descId is the shared state: non-null means the window is open, and both the
 * tween's completion and a spent bonus clear it. Messages come through attribute-based
 * registration of the whole component.
 */
using Mivador;
using SeldaVan;
using UnityEngine;

namespace NorviLor
{
    public class PassiveSkillAction_DualWieldFastAccum : PassiveSkillActionBase, IExtraDamage
    {
        [SerializeField]
        private float extraDamagePercent = 0.3f, accumTimeScale = 1;

        [SerializeField]
        private float effectDuration = 5f;

        [SerializeField]
        private ParticleSystem startSfxPrefab, loopSfxPrefab;

        private ParticleSystem sfxStart, sfxLoop;
        
        /// <summary>
        /// LeanTween id of the running window timer; null when no window is open.
        /// </summary>
        private int? descId;

        private UnitController owner;

        public override object Param
        {
            get
            {
                // Reports the share of accumulation time removed, so accumTimeScale 0.6 is shown
                // as 0.4.
                return 1 - accumTimeScale;
            }
        }

        public ExtraDamageStage Stage
        {
            get
            {
                return ExtraDamageStage.Post;
            }
        }

        protected override void OnActive(UnitController uc)
        {
            owner = uc;

            if(startSfxPrefab)
            {
                sfxStart = CreateSfx(startSfxPrefab, false);
            }

            if(loopSfxPrefab)
            {
                sfxLoop = CreateSfx(loopSfxPrefab, true);
            }
            
            Share<MessageCenter>.shared.Register(this);
        }

        protected override void OnDeactive(UnitController uc)
        {
            if(sfxStart)
            {
                Destroy(sfxStart.gameObject);
            }

            if(sfxLoop)
            {
                Destroy(sfxLoop.gameObject);
            }

            Share<MessageCenter>.shared.UnRegister(this, false);
        }

        private ParticleSystem CreateSfx(ParticleSystem prefab, bool loop)
        {
            // Effects are parented to the owner at zero offset so they follow it. They are stopped
            // at once so they play only when OnPlayerAttack starts them.
            var sfx = GameObject.Instantiate(prefab, owner.transform);
            sfx.transform.localPosition = Vector3.zero;

            var main = sfx.main;
            main.playOnAwake = false;
            main.loop = loop;
            sfx.Stop();

            return sfx;
        }

        public int GetExtraDamage(UnitController target, int damage)
        {
            int extra = 0;
            // Needs an open window and the owner's attack index property at 5. Cancelling the
            // tween spends the bonus once per window.
            if (descId != null && Mathf.Approximately(owner.GetUnitProperty("PLAYER_ATTACK_INDEX"), 5))
            {
                LeanTween.cancel(descId.Value);
                descId = null;
                // With the default 0.3, a 57-point hit gains 17 (17.1 rounded).
                extra =  Mathf.RoundToInt(damage * extraDamagePercent);
            }

            return extra;
        }

        [Mivador.OnMessage("PLAYER_ATTACK_INDEX")]
        private void OnPlayerAttack(object w, object l)
        {
            if(!owner.UnitInstanceID.Equals(l))
            {
                return;
            }

            if(5.Equals(w))
            {
                // Leaves descId untouched, so the open window is still visible to GetExtraDamage
                // for this attack.
                ResetHoldTimeScale();
                return;
            }

            if (!4.Equals(w))
            {
                return;
            }

            // A second index-4 attack restarts the window rather than stacking a second one.
            if (descId != null)
            {
                LeanTween.cancel(descId.Value);
                descId = null;
            }

            // The tween only measures time. On completion it clears descId, stops the loop effect
            // and restores the modifier.
            descId = LeanTween.value(0, 1, effectDuration).setOnComplete(() => { descId = null; ResetHoldTimeScale(); }).id;

            if (sfxStart)
            {
                sfxStart.Play();
            }

            if (sfxLoop)
            {
                sfxLoop.Play();
            }
            // Keeps the static scale between 0 and 1, so 1.3 would be stored as 1.
            PlayerDualWieldingActionGroup.DurationModifier = Mathf.Clamp01(accumTimeScale);
        }

        private void ResetHoldTimeScale()
        {
            // Only the loop effect needs stopping; the start effect was created non-looping.
            if (sfxLoop != null)
            {
                sfxLoop.Stop();
            }
            PlayerDualWieldingActionGroup.DurationModifier = 1f;
        }
    }
}
