/*
 * Adapts the karate group to kicks. DoAction remaps "attack" to "attack1" with its own Spine event
 * handler, which slides the player a short distance on each att_move event. It also records where
 * a rush or roll began and switches ghosting. OnActivate caches the equipped foot weapon so attack
 * animations use its speed.
 */
namespace SeldaVan
{
    using Mivador;
    using SCBInput;
    using SCBUtility;
    using NorviLor;
    using System;
    using UnityEngine;

    public class PlayerFootActionGroup : PlayerKarateActionGroup
    {
        private WeaponFoot weapon;

        public override bool DoAction(string actionName, UnitOrientation orientation, bool loop, Spine.AnimationState.TrackEntryEventDelegate ev = null)
        {
            // Cleared on every call; only playermovefastatt02 sets it.
            this.playerAnimationOnly = false;
            // Non-attack actions clear the rush start; movefast and roll then set it again, and
            // attacks keep the earlier value.
            if (!actionName.StartsWith("attack"))
            {
                this.RushStartPos = null;
            }
            string str = actionName;
            if (str != null)
            {
                if (!(str == "attack"))
                {
                    if (str == "playermovefastatt02")
                    {
                        this.playerAnimationOnly = true;
                    }
                    else if (str == "movefast")
                    {
                        this.playerGhost.ghostingEnabled = true;
                        this.RushStartPos = new Vector3?(this._uc.transform.position);
                    }
                    else if (str == "roll")
                    {
                        this.RushStartPos = new Vector3?(this._uc.transform.position);
                    }
                    else
                    {
                        // Only the listed names leave ghosting unchanged; any other action,
                        // including attack1 to attack5, turns it off.
                        this.playerGhost.ghostingEnabled = false;
                    }
                }
                else
                {
                    actionName = "attack1";
                    // The OnAttMove handler replaces any event delegate passed in.
                    ev = new Spine.AnimationState.TrackEntryEventDelegate(this.OnAttMove);
                }
            }
            return base.DoAction(actionName, orientation, loop, ev);
        }

        protected override void OnActivate(bool active)
        {
            WeaponFoot weaponFoot;
            // The cache changes only when the current weapon is a WeaponFoot; otherwise the
            // earlier value stays.
            var currentWeapon = this._uc.Weapons.CurWeapon();
            if ((weaponFoot = currentWeapon as WeaponFoot) != null)
            {
                this.weapon = weaponFoot;
            }
            base.OnActivate(active);
        }

        private void OnAttMove(Spine.TrackEntry entry, Spine.Event ev)
        {
            if (ev.Data.Name.Equals("att_move"))
            {
                Vector3 moveDir;
                float distance = 0.6f;
                float horizontal = Singleton<InputMgr>.shared.Horizontal;
                float vertical = Singleton<InputMgr>.shared.Vertical;
                moveDir = new Vector3(horizontal, vertical);
                // With the stick centred, the kick moves only 0.2 along the facing instead of 0.6
                // along the input.
                if (moveDir == Vector3.zero)
                {
                    moveDir = SCBUtility.UnitUtility.Oritation2Direction(this._uc.Orientation);
                    distance = 0.2f;
                }
                else
                {
                    moveDir = Vector3.Normalize(moveDir);
                }
                this.MoveOnAttack(moveDir, distance, 0.1f);
            }
        }

        /// <summary>
        /// Uniform deceleration that stops after exactly distance over duration: v0 = 2d/T and
        /// accel = -2d/T². For d = 0.6 and T = 0.1 that is v0 = 12 and accel = -120, with speed
        /// falling linearly to 0 as t goes from 0 to duration.
        /// </summary>
        private void MoveOnAttack(Vector2 dir, float distance, float duration)
        {
            float accel = (-distance * 2f) / Mathf.Pow(duration, 2f);
            float v0 = -accel * duration;
            LeanTween.value(0f, duration, duration).setOnUpdate(delegate (float t) {
                float speed = v0 + (accel * t);
                this._uc.RigidBodyMove((Vector3) ((speed * Time.deltaTime) * dir), true);
            });
        }

        /// <summary>
        /// Same tests as the fist group's offsets, with kick-specific values scaled by 0.3.
        /// </summary>
        protected override Vector2 GetAttackOffset(UnitOrientation orientation)
        {
            Vector2 offset = Vector2.one;
            if ((orientation & UnitOrientation.UP) != UnitOrientation.NONE)
            {
                offset = new Vector2(0f, -2.3f);
            }
            else if ((orientation & UnitOrientation.DOWN) != UnitOrientation.NONE)
            {
                offset = new Vector2(0f, 1f);
            }
            else if ((orientation & UnitOrientation.LEFT) != UnitOrientation.NONE)
            {
                offset = new Vector2(1.8f, -0.8f);
            }
            else if ((orientation & UnitOrientation.RIGHT) != UnitOrientation.NONE)
            {
                offset = new Vector2(-1.8f, -0.8f);
            }
            return (offset * 0.3f);
        }

        protected override float CalcAnimSpeed(UnitController uc, string actionName, string speedKeyword)
        {
            // With a foot weapon equipped, attack animations use its AttackSpeed in place of the
            // speed calculation in the base group.
            if ((this.weapon != null) && actionName.StartsWith("attack"))
            {
                return this.weapon.AttackSpeed;
            }
            return base.CalcAnimSpeed(uc, actionName, speedKeyword);
        }

        /// <summary>
        /// Position where the latest movefast or roll started; null after any other non-attack
        /// action.
        /// </summary>
        public Vector3? RushStartPos { get; protected set; }

        protected override float AttackRadius =>
            1.5f;
    }
}
