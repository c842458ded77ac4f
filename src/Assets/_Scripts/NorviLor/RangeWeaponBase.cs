/*
 * Moves a projectile in a straight line from its position at Init to TargetPos at Speed, and
 * routes its hits. Init fixes the flight time and the trail, and it must run before Update can
 * move the projectile; when the timer reaches the flight time, OnDestroySelf stops the trail and
 * destroys the object a second later. Hits go to the Launcher weapon. With no Launcher they go
 * through HitByEnemy, which takes the shooter's DefaultDamage off the target and makes the
 * shooter's other projectiles pass through that target.
 */
using Mivador;
using SCBUI;
using UnityEngine;
using SeldaVan;
using SCB;
using System.Linq;

namespace NorviLor
{
    public class RangeWeaponBase : MonoBehaviour, IDamageSource
    {
        public SeldaVan.UnitController OwnerUC;
        /// <summary>
        /// 伤害
        /// </summary>
        public int Damage;
        /// <summary>
        /// 蓄力值（0~1）
        /// </summary>
        public float ChargePercent { get; set; }
        /// <summary>
        /// 移动速度
        /// </summary>
        public float Speed;
        /// <summary>
        /// 穿透力（0~1）
        /// </summary>
        public float PiercePercent;

        [SerializeField] ParticleSystem m_trailPrefabSmall;
        [SerializeField] ParticleSystem m_trailPrefabHuge;

        [HideInInspector] public Vector3 TargetPos;
        [HideInInspector] public string TargetUnitInstanceID;

        public float OffsetY = 0.2f;

        public float OffsetDegree = 30f;

        public IWeapon Launcher { get; set; }

        /// <summary>
        /// Damage scaled by the pierce factor: with Damage 40 and PiercePercent 0.5, this gives 20
        /// after Init and 10 after one Pierce.
        /// </summary>
        public int PierceDamage
        {
            get { return Mathf.RoundToInt(Damage * _piercePercent); }
        }

        private float _duration;
        protected float _timer = 0;
        protected Vector3 _startPos;
        private float _piercePercent;

        ParticleSystem trail;

        /// <summary>
        /// 初始化数据，一定要在<see cref="UnitController.SetParameter"/>之后调用
        /// </summary>
        public void Init()
        {
            // A fresh projectile then keeps _duration at 0, and OnUpdate never moves it.
            if (Speed <= 0)
            {
                return;
            }

            var distance = transform.position - TargetPos;
            // Only planar distance counts: from (0,0) to (6,8) at Speed 5, the flight takes 10 / 5
            // = 2 seconds.
            distance.z = 0;
            
            _duration = Mathf.Abs(distance.magnitude) / (Speed );
            _timer = 0;
            _startPos = transform.position;

            // A trail is created only when both prefabs are set, and a charge above 0.8 takes the
            // huge one.
            if (m_trailPrefabHuge && m_trailPrefabSmall)
            {
                var trailPrefab = ChargePercent > 0.8f ? m_trailPrefabHuge : m_trailPrefabSmall;
                trail = Instantiate(trailPrefab, transform);
                trail.transform.localPosition = Vector3.zero;
            }

            // Resets the pierce factor so that each Init starts from PiercePercent.
            _piercePercent = PiercePercent;
        }

        /// <summary>
        /// 穿透OnHitTarget调用
        /// </summary>
        public void Pierce()
        {
            // Each call compounds the factor, so 0.5 becomes 0.25, then 0.125.
            _piercePercent *= PiercePercent;
        }

        private void Update()
        {
            OnUpdate();
        }

        protected virtual void OnUpdate()
        {
            if (_duration <= 0)
            {
                return;
            }

            _timer += Time.deltaTime;

            // Lerp clamps the fraction to 1, so the last frame lands exactly on TargetPos; at 1
            // second of a 2-second flight the projectile is halfway.
            Vector3 position = Vector3.Lerp(_startPos, TargetPos, _timer / _duration);
            transform.position = position;

            if (_timer >= _duration)
            {
                _duration = -1; // Ensure to trigger once
                OnDestroySelf();
            }
        }

        public virtual void HitAndDestroy()
        {
            OnDestroySelf();
        }

        protected virtual void OnDestroySelf()
        {
            if (trail)
            {
                trail.Stop();
            }
            Destroy(gameObject, 1f);
        }

        public virtual void OnHitTarget(UnitController target, GameObject source)
        {
            if (Launcher == null)
            {
                HitByEnemy(target, source);
            }
            else
            {
                Launcher.OnHitTarget(target, source);
            }
        }

        /// <summary>
        /// Stops every EnemyUnitOffence collider under the source's root from touching the target's
        /// PlayerUnitDefence colliders, and HitByEnemy later reads this as a hit that already
        /// happened.
        /// </summary>
        private void IgnoreSiblingArrows(UnitController target, GameObject source)
        {
            var playerDefence = LayerMask.NameToLayer("PlayerUnitDefence");
            var enemyOffence = LayerMask.NameToLayer("EnemyUnitOffence");
            foreach (var colA in target.GetComponentsInChildren<Collider2D>().Where(m=>m.gameObject.layer == playerDefence))
            {
                foreach (var colB in source.transform.root.GetComponentsInChildren<Collider2D>().Where(m=>m.gameObject.layer == enemyOffence))
                {
                    Physics2D.IgnoreCollision(colA, colB);
                }
            }
        }

        private void DisableSiblingArrows(GameObject source)
        {
            var enemyOffence = LayerMask.NameToLayer("EnemyUnitOffence");
            foreach (var col in source.transform.root.GetComponentsInChildren<Collider2D>().Where(m => m.gameObject.layer == enemyOffence))
            {
                col.enabled = false;
            }
        }

        private void HitByEnemy(UnitController target, GameObject source)
        {
            // An inactive source has already struck, because a hit deactivates it below.
            if (!source.activeInHierarchy)
            {
                return;
            }
            var uc = source.GetComponentInParent<UnitController>();
            if (!uc)
            {
                return;
            }
            var col = source.GetComponent<Collider2D>();
            // If the source's collider already ignores any of the target's PlayerUnitDefence
            // colliders, a projectile from the same shooter has already struck this target, so no
            // second hit is applied.
            foreach (var collider2D in 
                target.GetComponentsInChildren<Collider2D>().Where(m => m.gameObject.layer == LayerMask.NameToLayer("PlayerUnitDefence")))
            {
                if (col && Physics2D.GetIgnoreCollision(col, collider2D))
                {
                    return;
                }
            }

            // UnitAWillBeatUnitB goes out before the HP change, and UnitABeatUnitB goes out after
            // it, carrying the HP before damage.
            MessageCenter.shared.SendMessage("UnitAWillBeatUnitB", uc, target);

            int hpBeforeDamage = target.CurrentHP;
            target.CurrentHP -= uc.DefaultDamage;

            source.SetActive(false);

            IgnoreSiblingArrows(target, source);

            var param = new UnitDamageParam
            {
                Source = uc,
                Damage = uc.DefaultDamage,
                HpBeforeDamage = hpBeforeDamage,
                WeaponType = "Bow"
            };
            MessageCenter.shared.SendMessage("UnitABeatUnitB", param, target);
        }
    }
}
