/*
 * Drives a charged three-hit melee combo for the player. An "accumulate" request goes to
 * Accumulate, which starts CoFlashWhite (a brightness ping-pong tween that moves status from
 * Normal to Accumulating and, after 0.6 s, to FullyAccumulated) and freezes the matching
 * accumulate animation. An "attack" request asks GetAttackName for the next step; a full charge
 * forces the heavy fourth animation and subscribes OnPlayerDamageUnit so hammer hits stun their
 * target. Every action other than "accumulate" calls Stop, which cancels the tween and returns
 * status to Normal; desc, status, attackIndex and timer are shared across these calls.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using BehaviorDesigner.Runtime;
using Mivador;
using SCBInput;
using LORVIRAUtility;
using Spine;
using UnityEngine;

namespace SeldaVan
{
    public class PlayerHammerActionGroup : PlayerDefaultActionGroup
    {
        /// <summary>
        /// Behavior-tree variable name; when that shared bool is true, GetAttackName pins the combo
        /// to index 2, the "attack3" animation.
        /// </summary>
        private const string Atk3Only = "AttackIndex3";
        /// <summary>
        /// Accumulation maps these to 0, 0.5 and 1 in declaration order.
        /// </summary>
        private enum Status
        {
            Normal,
            Accumulating,
            FullyAccumulated,
        }

        /// <summary>
        /// Running brightness tween; null means no charge is in progress, and both Stop and
        /// CoFlashWhite test it.
        /// </summary>
        private LTDescr desc;
        /// <summary>
        /// Set when OnPlayerDamageUnit is subscribed, so the next DoAction unsubscribes it and the
        /// stun only applies during the heavy attack.
        /// </summary>
        private bool registered;
        protected bool heavyAttack;
        /// <summary>
        /// Zero-based combo step: 0 to 2 for normal hits and MaxAttack (3) for the charged hit; the
        /// played animation is "attack" plus index + 1.
        /// </summary>
        protected int attackIndex;
        /// <summary>
        /// Time.time deadline; an uncharged attack after it restarts the combo at attack1.
        /// </summary>
        private float timer;
        private const int MaxAttack = 3;
        private SharedBool atk3Only;
        private Status status = Status.Normal;
        private Coroutine flashCoroutine;
        protected virtual bool LoopAttack { get { return false; } }

        public static List<string> AccumulateCategories { get; set; } = new List<string>();
        public override float Accumulation
        {
            get
            {
                if (status == Status.Accumulating)
                    return 0.5f;
                if (status == Status.FullyAccumulated)
                    return 1;
                return 0;
            }
        }

        /// <summary>
        /// Clears every Atk input state so a held button does not immediately restart charging,
        /// then ends the tween and the flash coroutine.
        /// </summary>
        public override void ResetAccumulation()
        {
            InputMgr.shared.ClearButton("Atk");
            InputMgr.shared.ClearButtonHold("Atk");
            InputMgr.shared.ClearButtonDown("Atk");
            Stop();
            if (flashCoroutine != null)
                _uc.StopCoroutine(flashCoroutine);
            flashCoroutine = null;
            base.ResetAccumulation();
        }

        protected override void OnActivate(bool active)
        {
            timer = 0;
            attackIndex = 0;
        }

        
        /// <summary>
        /// Routes accumulate and attack requests, then plays the resolved animation through the
        /// base group and calls the PostAction hook.
        /// </summary>
        public override bool DoAction(string actionName, UnitOrientation orientation, bool loop,
            Spine.AnimationState.TrackEntryEventDelegate ev = null)
        {
            var stop = false;
            if (registered)
                MessageCenter.shared.UnRegister("UnitABeatUnitB", OnPlayerDamageUnit);
            heavyAttack = false;
            switch (actionName)
            {
                case "accumulate":
                    Accumulate(actionName);
                    stop = true;
                    break;
                case "attack":
                {
                    actionName = GetAttackName();
                    // Only true when GetAttackName saw a full charge; subclasses can force that
                    // animation to loop through LoopAttack.
                    if (attackIndex == MaxAttack)
                    {
                        loop |= LoopAttack;
                        heavyAttack = true;
                        stop = false;
                    }

                    // Advances the combo with wrap-around. Example: the charged hit plays
                    // "attack4" at index 3, then (3 + 1) % 3 = 1, so the next uncharged attack
                    // within 0.8 s plays "attack2".
                    attackIndex = (attackIndex + 1) % MaxAttack;
                    break;
                }
            }

            // Must come after GetAttackName, which reads FullyAccumulated before Stop resets
            // status to Normal.
            if (!stop)
                Stop();
            var re = base.DoAction(actionName, orientation, loop, ev);
            PostAction(actionName);
            return re;
        }

        protected virtual void PostAction(string actionName)
        {
        }

        /// <summary>
        /// Picks the combo index in priority order: full charge, then the attack-3-only flag, then
        /// a timeout reset; otherwise the current index is kept. The behavior-tree variable is
        /// looked up once and cached.
        /// </summary>
        private string GetAttackName()
        {
            if (atk3Only == null)
            {
                var tree = Owner.GetComponent<BehaviorTree>();
                atk3Only = tree.GetVariable(Atk3Only) as SharedBool;
            }

            if (status == Status.FullyAccumulated)
            {
                attackIndex = MaxAttack;
                registered = true;
                MessageCenter.shared.Register("UnitABeatUnitB", OnPlayerDamageUnit);
            }
            else if (atk3Only != null && atk3Only.Value)
            {
                attackIndex = 2;
            }
            else if (status == Status.Normal && timer < Time.time)
            {
                attackIndex = 0;
            }
            else if (status == Status.Accumulating)
                InputMgr.shared.ClearButtonHold("Atk");

            // Opens a 0.8 s window in which the next attack continues the combo.
            timer = Time.time + 0.8f;
            return $"attack{attackIndex + 1}";
        }

        /// <summary>
        /// Handler for "UnitABeatUnitB": w carries the damage parameters and l the damaged unit; it
        /// acts only when this unit dealt the damage while wielding a weapon of category "Hammer".
        /// </summary>
        private void OnPlayerDamageUnit(object w, object l)
        {
            var target = l as UnitController;
            var param = w as UnitDamageParam;
            if (param == null || target == null)
                return;
            if (param.Source != _uc || target.TheBuffMgr == null)
                return;
            var weapon = _uc.Weapons.CurWeapon();
            if (weapon == null)
                return;

            var category = weapon.CategoryName;
            if (category != "Hammer")
                return;
            // One-second stun with zero damage, capped at one instance on the target.
            var stun = new BuffPeriodicDamage_Handler();
            stun.Target = IBuffTargetEnum.TARGET;
            stun.Duration = 1;
            stun.Damage = 0;
            stun.DamageInterval = 1;
            stun.BuffType = BuffMgr.BuffEnum.STUN;
            stun.MaxBuffCount = 1;
            target.TheBuffMgr.AddBuff(stun);
        }

        /// <summary>
        /// Tweens brightness between 1 and 3 every 0.2 s while charging; after 0.6 s the pulse
        /// tightens to 0.05 s and the charge counts as full. If Stop cleared desc during the wait,
        /// the full-charge state is never set.
        /// </summary>
        private IEnumerator CoFlashWhite()
        {
            desc = LeanTween.value(1, 3, 0.2f);
            desc.setOnUpdate((float val) => { _uc.ActionMgr.SpineAnim.SetBrightness(val); });
            desc.setLoopPingPong();
            status = Status.Accumulating;
            yield return new WaitForSeconds(0.6f);
            if (desc == null)
                yield break;
            desc.setTime(0.05f);
            status = Status.FullyAccumulated;
        }

        /// <summary>
        /// Only a call made while status is Normal starts the flash and sends the charge-start
        /// message, so repeated accumulate requests do not stack coroutines. The first cached
        /// animation matching the current orientation is set looping on track 0 with TimeScale 0,
        /// holding its pose.
        /// </summary>
        private void Accumulate(string actionName)
        {
            if (status == Status.Normal)
            {
                flashCoroutine = _uc.StartCoroutine(CoFlashWhite());
                MessageCenter.shared.SendMessage("PLAYER_ACCUMLATE_ATTACK_START", null);
            }

            if (_cache.TryGetValue(actionName, out var anim))
            {
                var items = anim.Values.Where(m => m.Orientation == _uc.Orientation);
                if (items.Count() > 0)
                {
                    var attack3 = _uc.ActionMgr.SpineAnim.AnimationState.SetAnimation(0,
                        items.First().SpineAnimName,
                        true);
                    attack3.TimeScale = 0;
                }
            }
        }

        /// <summary>
        /// Does nothing when no tween is running; otherwise resets brightness to 1 and status to
        /// Normal.
        /// </summary>
        private void Stop()
        {
            if (desc == null)
                return;
            LeanTween.cancel(desc.id);
            _uc.ActionMgr.SpineAnim.SetBrightness(1);
            desc = null;
            status = Status.Normal;
        }
    }
}
