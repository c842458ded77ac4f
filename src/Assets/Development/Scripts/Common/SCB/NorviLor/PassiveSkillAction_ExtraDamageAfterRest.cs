/*
 * Grants a flat damage bonus once the owner has gone duration seconds without being hit. Update
 * advances a timer and raises OnStage once per whole second, then OnFullDamage once. A
 * "UnitABeatUnitB" message naming the owner calls ResetTimer, as does every hit dealt through
 * GetExtraDamage. ResetTimer zeroes the timer and stage and restarts the cooldown display.
 */
using Mivador;
using SeldaVan;
using UnityEngine;

namespace NorviLor
{
    public class PassiveSkillAction_ExtraDamageAfterRest : PassiveSkillActionBase, IExtraDamage, IMultiDamageSource
    {
        [SerializeField]
        private float duration = 3.0f;

        [SerializeField]
        private int extraDamage = 60;

        private float timer = 0;
        private int stage = 0;

        private UnitController player;

        public event System.Action<int> OnStage;
        public event System.Action OnReset;
        public event System.Action OnFullDamage;

        public ExtraDamageStage Stage
        {
            get
            {
                return ExtraDamageStage.Normal;
            }
        }

        protected override void OnActive(UnitController uc)
        {
            player = uc;

            ResetTimer();
            Mivador.Share<Mivador.MessageCenter>.shared.Register("UnitABeatUnitB", ReceiveDamage);
        }

        protected override void OnDeactive(UnitController uc)
        {
            Mivador.Share<Mivador.MessageCenter>.shared.UnRegister("UnitABeatUnitB", ReceiveDamage);
        }

        private void Update()
        {
            // The timer stops just past duration, so a ready bonus waits until it is used.
            if(timer <= duration)
            {
                timer += Time.deltaTime;
            }

            // Stage follows whole seconds: at a timer of 2.1, stage becomes 2 and OnStage(2) fires
            // once.
            if(Mathf.Floor(timer) > stage)
            {
                stage++;
                OnStage?.Invoke(stage);
            }

            // Once stage equals duration (3 by default), OnFullDamage fires. The extra increment
            // moves stage past duration, so it cannot fire again before a reset.
            if(Mathf.Approximately(stage, duration))
            {
                stage++;
                OnFullDamage?.Invoke();
            }
        }

        private void ReceiveDamage(object w, object l)
        {
            if(player.Equals(l))
            {
                ResetTimer();
            }
        }

        private void ResetTimer()
        {
            timer = 0;
            stage = 0;
            _skill.StartCD(duration);
            OnReset?.Invoke();
        }

        public int GetExtraDamage(UnitController target, int damage)
        {
            int value = 0;
            // Each hit dealt restarts the rest period, whether or not the bonus was ready.
            if (timer >= duration)
            {
                value = extraDamage;
                _skill.Show(Vector3.zero);
            }
            ResetTimer();
            return value;
        }
    }
}
