/*
 * Runs a passive skill's effect on a unit with an optional timed expiry. Active stores the unit,
 * sets the active flag, calls the OnActive hook and, for a positive EffectDuration, starts an
 * SCBEase countdown and tells the sibling IPassiveSkill to show a cooldown of the same length.
 * When the ease finishes, the callback wired in Awake calls Deactive, which runs OnDeactive and
 * cancels the ease. RestoreWhenDeactive and Mode decide how repeated activations treat an effect
 * that is already running.
 */
using UnityEngine;
using SCB;
using SeldaVan;

namespace NorviLor
{
    public class PassiveSkillActionBase : MonoBehaviour, IPassiveSkillAction
    {
        public enum ModeEnum
        {
            RESTART,
            IGNORE,
        }

        [Header("持续时间 <= 0, 无限时间(忽略Mode), 单位 秒")]
        public float EffectDuration = -1.0f;
        public ModeEnum Mode = ModeEnum.IGNORE;
        /// <summary>
        /// When false, Active and Deactive skip the _active checks, so every call runs the hooks
        /// again and Mode is never consulted.
        /// </summary>
        public bool RestoreWhenDeactive = false;

        protected bool _active;

        protected IPassiveSkill _skill;

        private UnitController _uc;

        private SCBEase _ease = new SCBEase();

        public virtual object Param { get { return null; } }

        private void Awake()
        {
            // Deactive gets the last unit passed to Active; before any Active call _uc is null and
            // a finish is ignored.
            _ease.OnFinish += () =>
            {
                if (_uc != null) { Deactive(_uc); }
            };
            _skill = GetComponent<IPassiveSkill>();
        }

        void _ActiveInternal(UnitController uc)
        {
            _active = true;
            OnActive(uc);
            StartCountDown();
        }

        public void Active(UnitController uc)
        {
            _uc = uc;

            if (RestoreWhenDeactive)
            {
                switch (Mode)
                {
                    case ModeEnum.RESTART:
                        // RESTART tears down the running effect first (a no-op when inactive,
                        // because of the _active check), so the countdown restarts from the full
                        // duration.
                        Deactive(uc);
                        _ActiveInternal(uc);
                        break;
                    case ModeEnum.IGNORE:
                        if (!_active)
                        {
                            _ActiveInternal(uc);
                        }
                        break;
                    default:
                        Debug.Assert(false, $"{gameObject.name} have Unknow PassiveSkillActionBase.Mode");
                        break;
                }
            }
            else
            {
                _ActiveInternal(uc);
            }
        }

        public void Deactive(UnitController uc)
        {
            if (RestoreWhenDeactive)
            {
                if (_active)
                {
                    _active = false;
                    OnDeactive(uc);
                    _ease.Cancel();
                }
            }
            else
            {
                OnDeactive(uc);
                _ease.Cancel();
            }
        }

        void StartCountDown()
        {
            // A duration of zero or below starts no countdown, so the effect lasts until Deactive
            // is called from outside.
            if (EffectDuration > 0.0f)
            {
                _ease.Cancel();
                _ease.StartEasing(EffectDuration, SCBEase.EaseType.linear);
                _skill?.StartCD(EffectDuration);
            }
        }

        protected virtual void OnActive(UnitController uc) { }
        protected virtual void OnDeactive(UnitController uc) { }

        protected UnitPropBoost Create(float value)
        {
            var boost = UnitPropBoost.Create(_uc, value, EffectDuration > 0.0f);
            var sp = GetComponentInChildren<SpriteRenderer>();
            if (sp)
            {
                boost.Icon = sp.sprite;
            }
            return boost;
        }

        public void FlashIcon()
        {
            _skill?.Show(Vector3.zero);
        }

    }
}
