/*
 * Player action group for a launcher weapon. Activation caches the current WeaponLauncher, finds
 * or creates the reload UI and announces the maximum ammo. Fire runs either a single-shot
 * coroutine or a hold-to-fire loop, and both call EmitProjectile, which checks reload, recoil and
 * ammo, spawns the launcher's projectile, spends a round and starts recoil. DoAction rejects
 * attacks during recoil and keeps the weapon raised after a shot. CheckInput ticks the reload
 * delay and calls Reload every frame. lastRecoilDuration feeds AtkRecoilDuration, which paces the
 * base class's next-attack wait.
 */
using System;
using System.Collections;
using Mivador;
using SCBInput;
using SCBUI;
using LORVIRAUtility;
using NorviLor;
using Spine;
using UnityEngine;
using Random = UnityEngine.Random;

namespace SeldaVan
{
    public class PlayerLauncherActionGroup : PlayerProjectileActionGroup
    {
        private WeaponLauncher launcher;
        /// <summary>
        /// Set by each successful shot; the next "idle" request is then swallowed once so the
        /// weapon stays raised.
        /// </summary>
        private bool keepHoldingWeapon = false;

        private Transform muzzle;

        private LauncherReloadUI reloadUI;
        private float lastRecoilDuration;

        protected override string GuideAnim => "wait";
        /// <summary>
        /// The longer of the weapon's recoil and the recoil recorded by the last Fire.
        /// </summary>
        protected override float AtkRecoilDuration => Mathf.Max(launcher.RecoilDuration, lastRecoilDuration);
        /// <summary>
        /// 激活动作组时触发
        /// </summary>
        /// <param name="active"></param>
        protected override void OnActivate(bool active)
        {
            if (active)
            {
                launcher = GetUnitController().Weapons.CurWeapon() as WeaponLauncher;
                reloadUI = WorldSpaceCanvas.current.GetComponentInChildren<LauncherReloadUI>();
                if (!reloadUI)
                {
                    var prefab = Resources.Load<LauncherReloadUI>("UI/ReloadUI");
                    reloadUI =
                        UnityEngine.Object.Instantiate(prefab, WorldSpaceCanvas.current.transform);
                }

                if (!muzzle)
                {
                    muzzle = FindEmitPosition();
                }

                // Sent with the maximum ammo so listeners can initialise the launcher display.
                MessageCenter.shared.SendMessage("SYSTEM_PLAYER_INIT_LAUNCHER", launcher.MaxAmmo);
            }
            else
            {
                // Deactivation cancels any reload in progress.
                launcher.CancelReload();
                MessageCenter.shared.SendMessage("SYSTEM_PLAYER_CANCEL_RELOAD", launcher.MaxAmmo);
            }

            keepHoldingWeapon = false;
            base.OnActivate(active);
            // Shown after base.OnActivate, which has already set the guide line to GuideAnim.
            if (active)
            {
                _guideLine.ShowAnim(true, false);
            }
            // The custom cursor is on only while this group is active.
            InputMgr.shared.UseCustomCursor = active;
        }

        protected override float GetAttackFreqency()
        {
            return AtkRecoilDuration;
        }
        
        /// <summary>
        /// Called from the base DoAction on "attack1". It picks auto or single fire from the
        /// weapon, clears the accumulation value and records one shot's recoil for
        /// AtkRecoilDuration.
        /// </summary>
        protected override void Fire(Vector3 direction, UnitOrientation orientation)
        {
            var bullets = 1;
            if(launcher.RunningFire)
            {
                _uc.StartCoroutine(CoAutoFire());
                _guideLine.ShowTimeElapsed = 0;
            }
            else
            {
                _uc.StartCoroutine(CoSingleFire());
            }
            _lastAccu = 0;

            this.lastRecoilDuration = bullets * launcher.RecoilDuration;
            UpdateAttackWaitTime();
        }

        protected override void SetAnim(string guideAnim)
        {
            _guideLine.SetLauncherAnim(guideAnim);
        }

        /// <summary>
        /// Edge detection on the Atk button: a press starts the aim sound, and a release stops it
        /// and returns true for that one frame.
        /// </summary>
        protected override bool HandleAim()
        {
            var startAim = InputMgr.shared.GetButton("Atk", 0f);
            if (startAim && !_lastAim)
            {
               
                AkSoundEngine.PostEvent("Play_Weapon1_Bow_XL",Owner);
            }
            
            var isStop = false;
            if (_lastAim && !startAim)
            {
                isStop = true;
                AkSoundEngine.PostEvent("Stop_Weapon1_Bow_XL",Owner);
            }

            _lastAim = startAim;
            return isStop;
        }

        /// <summary>
        /// Random spread about the view axis. Example: ErrorAngle 5 gives a rotation between -5°
        /// and 5°, scaled by multiplier.
        /// </summary>
        private Quaternion RandomRotationOffset(float multiplier = 1)
        {
            return Quaternion.AngleAxis(Random.Range(-launcher.ErrorAngle, launcher.ErrorAngle) * multiplier, Vector3.back);
        }

        /// <summary>
        /// Waits 0.2 s, then fires while Atk is held and ammo remains, each time the timer reaches
        /// RecoilDuration. Example: with RecoilDuration 0.1, a shot adds 0.04 s from its two 0.02 s
        /// pauses, so about 0.06 s more of frames pass before the next shot.
        /// </summary>
        private IEnumerator CoAutoFire()
        {
            var timer = 0f;
            while (timer < 0.2f)
            {
                timer += Time.deltaTime;
                yield return null;
            }

            timer = 0;
            while (InputMgr.shared.GetButton("Atk", 0f) && launcher.Ammo > 0)
            {
                if (timer >= launcher.RecoilDuration)
                {
                    timer = 0;
                    _guideLine.SetLauncherAnim("att");
                    _guideLine.ShowAnim(true, false);
                    _guideLine.ToggleMouseAutoUpdate(true);
                    var dir = RandomRotationOffset() * _guideLine.AimDirection;
                    var newOri = SCBUtility.UnitUtility.Direction2UnitOrientation(dir,
                        _uc.ActionMgr.ActiveActionCategory.D2O);
                    // Calls the base DoAction with "attack", not "attack1", so Fire is not
                    // re-entered and this class's recoil filter is skipped.
                    base.DoAction("attack", newOri, false);
                    EmitProjectile(dir, newOri);
                    var wait = 0.02f;
                    yield return new WaitForSeconds(wait);
                    _guideLine.SetLauncherAnim("start_wait_02");
                    _guideLine.ShowAnim(true, true);
                    yield return new WaitForSeconds(wait);
                    timer += wait + wait;
                }
                else
                {
                    timer += Time.deltaTime;
                }

                yield return null;
            }
            
            // Reached on button release or empty ammo; resets input and accumulation and plays the
            // closing guide animation.
            ResetAccumulation();
            _guideLine.SetLauncherAnim("over");
            _guideLine.ShowAnim(true, false);
            _guideLine.ToggleMouseAutoUpdate(false);
        }

        /// <summary>
        /// Waits two frames before reading the aim direction, then fires once with no orientation
        /// and returns the guide line to "wait" after 0.3 s.
        /// </summary>
        private IEnumerator CoSingleFire()
        {
            _guideLine.SetLauncherAnim("att");
            _guideLine.ShowAnim(true, false);
            yield return null;
            yield return null;
            var dir = _guideLine.AimDirection;
            EmitProjectile(dir, UnitOrientation.NONE);
            yield return new WaitForSeconds(0.3f);
            _guideLine.SetLauncherAnim("wait");
            _guideLine.ShowAnim(true, true);
        }
        /// <summary>
        /// Returns null without spending ammo when the weapon is missing, reloading or recoiling;
        /// an empty launcher also reports zero ammo.
        /// </summary>
        protected override GameObject EmitProjectile(Vector3 direction, UnitOrientation orientation)
        {
            if (!launcher ||
                launcher.IsReloading ||
                launcher.IsRecoiling)
                return null;

            if (launcher.Ammo <= 0)
            {
                MessageCenter.shared.SendMessage("SYSTEM_PLAYER_UPDATE_AMMO", 0);
                return null;
            }

            var bullet = GameObject.Instantiate(launcher.PrefabSpecialSkill);
            if (bullet != null)
            {
                // Items implementing IThrowItem get a thrower and direction; otherwise a
                // UnitController projectile gets a movement direction.
                var throwItem = bullet.GetComponent<IThrowItem>();
                if (throwItem != null)
                {
                    throwItem.Thrower = GetUnitController();
                    throwItem.ThrowItemDirection = direction;
                }
                else
                {
                    var megaBullet = bullet.GetComponent<UnitController>();
                    if (megaBullet != null)
                    {
                        megaBullet.UnitMovementDirection = direction;
                    }
                }

                // Spawns midway between the muzzle transform and the guide line's muzzle position.
                bullet.transform.position = (muzzle.position + _guideLine.MuzzlePosition) * 0.5f;
                var dirTmp = direction.normalized;
                // Rotates the projectile to face its direction; for example (0, 1) gives 90°.
                var angle = Mathf.Atan2(dirTmp.y, dirTmp.x) * Mathf.Rad2Deg;
                bullet.transform.eulerAngles = new Vector3(0, 0, angle);
            }

            if (launcher.Ammo > 0)
                --launcher.Ammo;
            launcher.Recoil();
            launcher.ResetDelay();
            keepHoldingWeapon = true;
            // Reports the remaining ammo together with the reload delay plus two seconds.
            MessageCenter.shared.SendMessage("SYSTEM_PLAYER_UPDATE_AMMO", launcher.Ammo, launcher.ReloadDelay+2f);
            return bullet;
        }

        public override bool DoAction(string actionName, UnitOrientation orientation, bool loop,
            Spine.AnimationState.TrackEntryEventDelegate theEvent = null)
        {
            // Attack requests during recoil are refused and return false.
            if (launcher.IsRecoiling &&
                actionName.StartsWith("attack"))
            {
                return false;
            }

            // In single-fire mode the idle aiming pose turns the unit toward the aim direction.
            if (!launcher.RunningFire && actionName.Equals("rangeidle"))
            {
                var dir = _guideLine.AimDirection;
                var d2O = _uc.ActionMgr.ActiveActionCategory.D2O;
                _uc.Orientation = SCBUtility.UnitUtility.Direction2UnitOrientation(dir, d2O);
            }

            // Swallows one "idle" after a shot; the flag is cleared on the next call that gets
            // past this check.
            if (keepHoldingWeapon == true && actionName.Equals("idle"))
            {
                ClearAssociatedAnims();
                return false;
            }

            keepHoldingWeapon = false;

            // Holding Atk with ammo left postpones and cancels reloading.
            if (launcher.Ammo > 0 && InputMgr.shared.GetButton("Atk", 0f))
            {
                launcher.ResetDelay();
                launcher.CancelReload();
            }

            return base.DoAction(actionName, orientation, loop, theEvent);
        }

        /// <summary>
        /// Replaces the base per-frame input handling: keeps the reload UI one unit above the
        /// weapon's owner, counts down the reload delay and lets the launcher decide each frame
        /// whether to reload.
        /// </summary>
        public override void CheckInput(float deltaTime)
        {
            if (!launcher)
                return;
            if (reloadUI)
                reloadUI.transform.position = launcher.UC.transform.position + Vector3.up;
            if (launcher.ReloadDelay > 0)
                launcher.ReloadDelay -= deltaTime;
            launcher.Reload();
        }

        /// <summary>
        /// The muzzle is the unit's own transform.
        /// </summary>
        private Transform FindEmitPosition()
        {
            Transform pos = null;
            if (!pos)
                pos = _uc.transform;
            return pos;
        }
        protected override bool DontScaleAssociatedAnim => true;

        /// <summary>
        /// Attack animations play at 1 / RecoilDuration, so one cycle lasts one recoil; for example
        /// 0.25 s gives speed 4.
        /// </summary>
        protected override float CalcAnimSpeed(UnitController uc, string actionName, string speedKeyword)
        {
             if (actionName.StartsWith("attack"))
             {
                 return 1/launcher.RecoilDuration;
             }
            return base.CalcAnimSpeed(uc, actionName, speedKeyword);
        }
    }
}
