/*
 * Lets the owner survive a lethal hit by rolling within a short window. When damage leaves the
 * owner at 0 HP with at least one roll available, OnDamage sets HP to 1 and starts the window.
 * Update then takes one of two paths. If "BeginRoll" arrives in time, the rolls are emptied and
 * roll recovery is slowed for 30 seconds. If the window ends without a roll, HP is set to 0 and
 * the kill message is sent with the last damage parameter. The flags and timers are shared between
 * both handlers and Update.
 */
using SeldaVan;
using UnityEngine;

namespace NorviLor
{
    public class PassiveSkillAction_EscapeDeath : PassiveSkillActionBase
    {
        public float rollDetectTime = 0.2f;
        public float RollRecoveryModifier = .25f;

        /// <summary>
        /// elapsedTime measures the rescue window, and debuffElapsedTime measures the fixed 30 s
        /// slowdown.
        /// </summary>
        private float elapsedTime, debuffElapsedTime, debuffDuration = 30f;
        private UnitController owner;
        private PlayerRollController rollCtrl;
        private bool beginTimer, beginDebuff, rolled;
        private float timeChangeValue;
        private UnitDamageParam lastParam;

        protected override void OnActive(UnitController uc)
        {
            owner = uc;
            // Gives the owner a DelayBeforeDeath of the same length as the roll window that Update
            // checks.
            owner.DelayBeforeDeath = rollDetectTime;
            rollCtrl = owner.gameObject.GetComponent<PlayerRollController>();

            Mivador.Share<Mivador.MessageCenter>.shared.Register("AFTER_DO_DAMAGE", OnDamage);
            Mivador.Share<Mivador.MessageCenter>.shared.Register("BeginRoll", PlayerRoll);
        }

        protected override void OnDeactive(UnitController uc)
        {
            owner = null;
            Mivador.Share<Mivador.MessageCenter>.shared.UnRegister("AFTER_DO_DAMAGE", OnDamage);
            Mivador.Share<Mivador.MessageCenter>.shared.UnRegister("BeginRoll", PlayerRoll);
        }

        private void OnDamage(object w, object l)
        {
            var param = w as UnitDamageParam;
            if (param == null)
            {
                return;
            }

            if (owner.Equals(l))
            {
                lastParam = param;
                // Both must hold: a roll in stock and HP already at 0 after this hit.
                if (rollCtrl.CurRollCount >= 1 && owner.CurrentHP == 0)
                {
                    owner.SetHpAfterDeath(1);
                    beginTimer = true;
                    // Shows the rescue window on the skill's cooldown display.
                    _skill.StartCD(rollDetectTime);
                }
            }
        }

        private void PlayerRoll(object w, object l)
        {
            // A roll counts only while the window is open, and it empties the roll count.
            if(beginTimer)
            {
                rollCtrl.CurRollCount = 0;
                rolled = true;
            }
        }

        private void BeginDebuff()
        {
            if (beginDebuff)
            {
                // A slowdown already running has its earlier increase removed first, so a second
                // rescue restarts the 30 s instead of stacking.
                rollCtrl.RollRecoveryTime -= timeChangeValue;
            }
            beginDebuff = true;
            debuffElapsedTime = 0;
            // The increase is a share of the original time: with OriginRecoveryTime 2 s and
            // modifier 0.25, recovery grows by 0.5 s.
            timeChangeValue = rollCtrl.OriginRecoveryTime * RollRecoveryModifier;
            rollCtrl.RollRecoveryTime += timeChangeValue;
        }

        private void Update()
        {
            if (beginTimer)
            {
                if (elapsedTime < rollDetectTime)
                {
                    if (rolled)
                    {
                        elapsedTime = 0;
                        rolled = false;
                        beginTimer = false;
                        _skill?.Show(Vector3.zero);
                        BeginDebuff();
                    }
                    elapsedTime += Time.deltaTime;
                }
                else
                {
                    elapsedTime = 0;
                    beginTimer = false;

                    // A roll reported after the last in-window frame still rescues the owner here.
                    // Otherwise the owner dies, with the stored damage parameter as the cause.
                    if (!rolled)
                    {
                        owner.CurrentHP = 0;
                        Mivador.Share<Mivador.MessageCenter>.shared.SendMessage("UnitAKillUnitB", lastParam, owner);
                    }
                    else
                    {
                        BeginDebuff();
                    }
                    rolled = false;
                }
            }
            

            // Once 30 s of frame time have accumulated, the recovery increase is removed again.
            if(beginDebuff)
            {
                if(debuffElapsedTime < debuffDuration)
                {
                    debuffElapsedTime += Time.deltaTime;
                }
                else
                {
                    beginDebuff = false;
                    debuffElapsedTime = 0;
                    rollCtrl.RollRecoveryTime -= timeChangeValue;
                }
            }
        }
    }
}
