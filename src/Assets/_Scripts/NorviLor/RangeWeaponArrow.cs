/*
 * Adds arrow behaviour to the flying projectile: hit effects with sound, knockback for fully
 * charged shots early in flight, piercing, and splitting into extra arrows on a piercing hit.
 * OnHitTarget lets the base apply damage, then splits, keeps flying, or ends the arrow.
 * OnDestroySelf plays the break animation, removes the body and disables the collider while the
 * object lingers. The split settings and KnockBackDuration are static, so each value applies to
 * every arrow at once.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using SeldaVan;
using SCBUtility;
using Spine;
using Spine.Unity;

using Mivador;
using Rewired;
using AK.Wwise;

namespace NorviLor
{
    public class RangeWeaponArrow : RangeWeaponBase
    {
        public class ArrowEvents
        {
            /// <summary>
            /// Sent on each hit that passes the HitOver guard, with the arrow as the first argument
            /// and the target as the second.
            /// </summary>
            public const string PlayerArrowHit = "Player_Arrow_Hit";
        }

        public enum HitEffectType
        {
            NONESPECIFIC,   //要求Chargepercent和criticalarrow都成立，才能使用对应的特效
            NORMAL,         //普通特效
            CRITICAL,       //暴击特效
            FULLCHARGE,     //蓄力特效
            NONE,           //没特效
        }

        private UnitController self_unitcontroller;
        /// <summary>
        /// Looks up the UnitController on this object once and reuses it afterwards.
        /// </summary>
        public UnitController ArrowUnitController { get { if (self_unitcontroller == null) { self_unitcontroller = GetComponent<UnitController>(); } return self_unitcontroller; } }


        /// <summary>
        /// Knockback only applies while the arrow's flight timer is below this value.
        /// </summary>
        public static float KnockBackDuration { get; set; }

        //绑定物体
        public PlayerBowActionGroup BowActionGroup;
        public GameObject hitFxSmall;
        public GameObject hitFxHuge;

        public LayerMask KnockBackMask;

        public bool PierceArrow;
        public bool CriticalArrow;
        public const float CriticalMultiplier = 1.5f;
        public float fxAngleOffset = -20.0f;
        public float KnockBackDistance = 0.2f;

        public bool HitOver;

        public static int splitArrowsCount = 0;
        public static float splitArrowDamagePercent = 0;
        /// <summary>
        /// Loaded from Resources on the first split when left unassigned.
        /// </summary>
        public GameObject PrefabArrow;

        public static string[] ArrowAnimationName = new string[]
        {
            "None",
            "shot_1",
            "shot_3",
            "shot_2"
        };

        public HitEffectType UnitHitEffect;
        public HitEffectType DestroyHitEffect;

        [Header("箭身显示")]
        public GameObject ArrowBody;
        public SkeletonAnimation ArrowSpineAnim;

        [Header("射线打击判定组件 未完成")]
        public bool UseLinearHitDetection;

        public AK.Wwise.Event hitSound = new AK.Wwise.Event();

        public Collider2D OriginalCollider;

        [SerializeField] protected Transform T_ArrowHead;

        [SerializeField] protected LayerMask DetectionLayerMask;

        protected Dictionary<Collider2D, UnitController> ArrowHitDict = new Dictionary<Collider2D, UnitController>();

        protected Vector3 last_arrowhead_pos = Vector3.zero;
        protected Vector3 arrow_direction = Vector3.zero;
        public Vector3 ArrowDirection { get { if (arrow_direction == Vector3.zero) { arrow_direction = TargetPos - _startPos; } return arrow_direction; } }

        /// <summary>
        /// Picks a prefab suffix and loads VisualEffect/arrow_att_&lt;suffix&gt;. NONESPECIFIC and
        /// unlisted values decide from the arrow itself: a critical arrow gives b, otherwise full
        /// charge gives normal, otherwise ss, so a non-critical arrow at 0.5 charge loads
        /// arrow_att_ss. NONE returns before loading, and a missing prefab skips both the effect
        /// and the sound.
        /// </summary>
        private void CreateHitFx(HitEffectType effect_type = HitEffectType.NONESPECIFIC, Vector3? fix_pos = null)
        {
            var effect_name = string.Empty;

            switch (effect_type)
            {
                case HitEffectType.NONESPECIFIC:
                    if (CriticalArrow) { effect_name = "b"; }
                    else if (ChargePercent >= 1) { effect_name = "normal"; }
                    else { effect_name = "ss"; }
                    break;
                case HitEffectType.NORMAL: effect_name = "ss"; break;
                case HitEffectType.CRITICAL: effect_name = "b"; break;
                case HitEffectType.FULLCHARGE: effect_name = "normal"; break;
                case HitEffectType.NONE: return;
                default:
                    if (CriticalArrow) { effect_name = "b"; }
                    else if (ChargePercent >= 1) { effect_name = "normal"; }
                    else { effect_name = "ss"; }
                    break;
            }

            var obj = Resources.Load<GameObject>(string.Format("VisualEffect/arrow_att_{0}", effect_name));

            if (obj != null) {
                var newFxObj = Instantiate(obj);
                var pos = fix_pos != null ? fix_pos.GetValueOrDefault() : transform.position;
                newFxObj.transform.position = pos;

                var renderers = newFxObj.GetComponentsInChildren<Renderer>();
                foreach (var render in renderers) {
                    render.sortingLayerName = "Unit";
                }

                // Aligns the effect with the arrow's right axis, then turns it by fxAngleOffset.
                float zRot = MathUtility.AngleBetween(Vector2.right, transform.right, MathUtility.AngleSignFlag.Angle360);
                newFxObj.transform.localEulerAngles = new Vector3(0, 0, zRot + fxAngleOffset);

                if (hitSound.IsValid()) {
                    hitSound.Post(newFxObj);
                }

                Destroy(newFxObj, 2f);
            }
        }

        void OnTriggerEnter2D(Collider2D other)
        {
            if (UseLinearHitDetection) { return; }

            // All three must hold: the flight timer is below KnockBackDuration, the charge is at
            // 1, and the other collider's layer bit is set in KnockBackMask, where layer 9 means
            // bit 512.
            if (_timer < KnockBackDuration
                && Mathf.Approximately(ChargePercent, 1)
                && (1 << other.gameObject.layer & KnockBackMask.value) != 0)
            {
                UnitController target = other.GetComponentInParent<UnitController>();
                Vector3 direction = (TargetPos - _startPos).normalized;
                KnockBackUnit.KnockBack(target, direction, KnockBackDistance, 0.1f);
            }
        }

        /// <summary>
        /// Spawns splitArrowsCount arrows at origin. The first goes along +x and each next one is
        /// turned 90 degrees, so four arrows go right, up, left and down, and a fifth repeats
        /// right. Each deals weaponDamage times splitArrowDamagePercent, rounded, so 30 at 0.5
        /// gives 15.
        /// </summary>
        private void DoArrowSplit(Vector3 origin, float weaponDamage, UnitController origin_target)
        {
            var dirToTarget = new Vector3(1, 0, 0);
            var deltaRotate = Quaternion.AngleAxis(90, new Vector3(0, 0, 1));

            Collider2D[] ignore_colliders = null;

            if (origin_target != null)
            {
                // These colliders are passed on so that the split arrows pass through the unit
                // just struck.
                ignore_colliders = origin_target.GetComponentsInChildren<Collider2D>();
            }

            for (var i = 0; i < splitArrowsCount; i++)
            {
                CreateSplitArrow(dirToTarget, origin, Mathf.RoundToInt(weaponDamage * splitArrowDamagePercent), ignore_colliders);
                dirToTarget = deltaRotate * dirToTarget;
            }
        }

        public override void OnHitTarget(UnitController target, GameObject source)
        {
            // A spent arrow ignores further hits while it lingers.
            if (HitOver) { return; }

            MessageCenter.shared.SendMessage(ArrowEvents.PlayerArrowHit, this, target);

            base.OnHitTarget(target, source);
            CreateHitFx(UnitHitEffect, target.SfxPos);

            // Piercing arrows keep flying and spawn splits first when splitArrowsCount is above 0;
            // a non-piercing arrow ends here.
            if (splitArrowsCount > 0 && PierceArrow)
            {
                // A critical arrow scales the split base damage by 1.5, so 20 becomes 30.
                DoArrowSplit(target.transform.position, CriticalArrow ? Damage * CriticalMultiplier : Damage, target);
                return;
            }

            if (!PierceArrow)
            {
                HitOver = true;
                DestroyHitEffect = HitEffectType.NONE;//这样就不会播放销毁的特效，迫不得已的死亡标记...王八与绿豆不能相亲。
                OnDestroySelf();
            }
        }


        /// <summary>
        /// Sets the rotation from direction with Atan2, so (0, 1) gives 90 degrees. The new arrow
        /// shares this arrow's Launcher and gets full charge, full pierce so that its PierceDamage
        /// equals damage, a fifth of its prefab speed and a target two units out. Init runs last
        /// because it reads Speed, TargetPos and ChargePercent.
        /// </summary>
        private void CreateSplitArrow(Vector3 direction, Vector3 origin, int damage, Collider2D[] ignore_colliders)
        {
            if (this.PrefabArrow == null)
            {
                PrefabArrow = Resources.Load<GameObject>("Weapon/Range_Arrow");
            }

            if (PrefabArrow != null)
            {
                var go = GameObject.Instantiate(PrefabArrow);
                go.transform.position = origin;

                Vector3 vec = direction.normalized;

                float rad = Mathf.Atan2(vec.y, vec.x);
                float degree = rad * Mathf.Rad2Deg;

                go.transform.eulerAngles = new Vector3(0, 0, degree);

                var rw = go.GetComponent<RangeWeaponBase>();

                if (rw != null)
                {
                    rw.Launcher = base.Launcher;
                    rw.Damage = damage;
                    rw.ChargePercent = 1;
                    rw.PiercePercent = 1.0f;
                    rw.Speed *= 0.2f;
                    rw.TargetPos = origin + direction * 2;
                    rw.Init();
                }

                var arrow = go.GetComponent<RangeWeaponArrow>();

                if (arrow != null)
                {
                    // Split arrows end without a destroy effect.
                    arrow.DestroyHitEffect = RangeWeaponArrow.HitEffectType.NONE;
                }

                var col = go.GetComponent<Collider2D>();

                if (ignore_colliders != null && ignore_colliders.Length > 0)
                {
                    for (var i = 0; i < ignore_colliders.Length; i++)
                    {
                        Physics2D.IgnoreCollision(col, ignore_colliders[i]);
                    }
                }
            }
        }

        public override void HitAndDestroy()
        {
            OnDestroySelf();
        }

        /// <summary>
        /// Plays the effect chosen by DestroyHitEffect, switches the child skeleton to the break
        /// animation and removes the arrow body. The base then stops the trail and destroys the
        /// object after one second.
        /// </summary>
        protected override void OnDestroySelf()
        {
            CreateHitFx(DestroyHitEffect);

            var skeleton = GetComponentInChildren<SkeletonAnimation>();

            skeleton.AnimationName = "archery_0_arrow_break";

            Destroy(ArrowBody);
            base.OnDestroySelf();

            // The collider goes off at once, so the lingering object registers no more hits.
            if (gameObject.activeSelf) {
                DisableCollider();
            }
        }

        System.Collections.IEnumerator CoDisableCollider()
        {
            yield return new WaitForSeconds(0.05f);
            GetComponent<Collider2D>().enabled = false;

            if (BowActionGroup != null) {
                BowActionGroup.RemoveArrow(ArrowUnitController);
            }
        }

        /// <summary>
        /// Also removes the arrow from BowActionGroup's list when one is bound.
        /// </summary>
        protected void DisableCollider()
        {
            GetComponent<Collider2D>().enabled = false;

            if (BowActionGroup != null) {
                BowActionGroup.RemoveArrow(ArrowUnitController);
            }
        }
    }
}
