/*
 * Launcher weapon with an ammo count that refills one round at a time through LeanTween timers.
 * The nullable tween ids reload and recoil mark the reloading and recoiling states. When the
 * weapon is deactivated with missing ammo, a coroutine on the unit refills it in the background,
 * and reactivating the weapon stops that coroutine.
 */
using Mivador;
using SCB;
using SeldaVan;
using UnityEngine;

namespace NorviLor
{
    public class WeaponLauncher : WeaponBase
    {
        [Header("连发")]
        public bool RunningFire;

        public float ErrorAngle = 0f;

        public int MaxAmmo = 5;
        public int Ammo { get; set; }

        public float RecoilDuration = 0.3f;

        public float ReloadSpeedPerAmmo = 0.5f;
        public float ReloadDelay { get; set; }

        private int? reload;
        private int? recoil;

        private Coroutine backgroundReload;

        public bool IsRecoiling
        {
            get { return recoil.HasValue; }
        }
        public bool IsReloading
        {
            get { return reload.HasValue; }
        }

        public override string AmmoStatus
        {
            // For example "3 / 5".
            get { return string.Format("{0} / {1}", Ammo, MaxAmmo); }
        }

        protected override void Awake()
        {
            base.Awake();
            Ammo = MaxAmmo;
        }

        /// <summary>
        /// Does nothing while a reload tween is running, so only one round loads at a time. Each
        /// round takes ReloadSpeedPerAmmo seconds and is clamped to MaxAmmo. Filling up sets a
        /// one-second ReloadDelay.
        /// </summary>
        private void ReloadOneAmmo(bool showUI)
        {
            if (IsReloading) { return; }
            LTDescr tween = LeanTween.value(0, 1, ReloadSpeedPerAmmo);
            tween.setOnComplete(() => 
            {
                reload = null;
                Ammo = Mathf.Clamp(Ammo + 1, 0, MaxAmmo);
                if (Ammo == MaxAmmo)
                {
                    ResetDelay();
                }
                if (showUI)
                {
                    Share<MessageCenter>.shared.SendMessage("SYSTEM_PLAYER_FLASH_AMMO", Ammo);
                }
            });
            if (showUI)
            {
                Share<MessageCenter>.shared.SendMessage("SYSTEM_PLAYER_RELOAD_LAUNCHER", Ammo);
                tween.setOnUpdate((float val) =>
                {
                    // Reports a fractional count for a progress display. With 2 rounds and the
                    // tween at 0.4, it sends 2.4.
                    Share<MessageCenter>.shared.SendMessage("SYSTEM_PLAYER_UPDATE_AMMO", Ammo + val);
                });
            }
            reload = tween.id;
        }

        /// <summary>
        /// After any delay, it loops until full. The first pass starts a tween, and later passes
        /// yield a frame while that tween runs.
        /// </summary>
        private System.Collections.IEnumerator CoReloadInBackground()
        {
            if (ReloadDelay > 0f)
            {
                yield return new WaitForSeconds(ReloadDelay);
            }
            ReloadDelay = 0;
            while (Ammo < MaxAmmo)
            {
                if (IsReloading)
                {
                    yield return null;
                }
                ReloadOneAmmo(false);
            }
        }

        /// <summary>
        /// Refuses to start while ReloadDelay is positive or ammo is full.
        /// </summary>
        public void Reload()
        {
            if (Ammo < MaxAmmo && ReloadDelay <= 0)
            {
                ReloadOneAmmo(true);
            }
        }

        /// <summary>
        /// Cancelling the tween also skips its completion, so no round is added.
        /// </summary>
        public void CancelReload()
        {
            if (reload != null)
            {
                LeanTween.cancel(reload.Value);
                reload = null;
            }
        }

        public void Recoil()
        {
            // The tween only tracks time. recoil stays set until it completes.
            var tween = LeanTween.value(0, 1, RecoilDuration);
            tween.setOnComplete(() => 
            {
                recoil = null;
            });
            recoil = tween.id;
        }

        public void ResetDelay()
        {
            ReloadDelay = 1f;
        }

        public void InitAmmo()
        {
            Ammo = MaxAmmo;
        }

        public override void OnActive(UnitController uc)
        {
            if (backgroundReload != null)
            {
                uc.StopCoroutine(backgroundReload);
                backgroundReload = null;
            }
            base.OnActive(uc);
        }

        public override void OnDeactive(UnitController uc)
        {
            if (Ammo < MaxAmmo)
            {
                // Started on the unit controller rather than on this weapon.
                backgroundReload = uc.StartCoroutine(CoReloadInBackground());
            }
            base.OnDeactive(uc);
        }

    }


}
