/*
 * Supply object that gets cooked by buffs or fire and then turns into an upgraded item. OnHit,
 * which UnderAttack also calls, looks for a Utility_BuffBase on the hitter and applies the first
 * matching entry of cookConfigurations. Without one, a fire entry still applies if the hitter
 * ignites or raises fire. Once cooked, a barbecue effect appears and Update counts up to
 * CookDuration. It then spawns UpgradeItem at Parent's position, marks its pickup as cooked, stops
 * the effect and destroys Parent. Update also resets HP to 1 whenever the unit dies and keeps the
 * collider on while uncooked.
 */
using Mivador;
using SCBUtility;
using NorviLor;
using System;
using System.Linq;
using UnityEngine;

namespace SeldaVan
{
    public class SupplyHit : UnitHit
    {
        [Serializable]
        public class Config
        {
            public BuffMgr.BuffEnum Buff;
            public GameObject Prefab;
        }

        private void Start()
        {

            // Start doubles the configured duration, so the default 3 becomes 6 before Update
            // compares against it.
            CookDuration *= 2;
        }

        public float CookDuration = 3f;
        public GameObject Parent;
        public GameObject UpgradeItem;

        /// <summary>
        /// Once true, OnHit ignores further hits and Update starts the timer.
        /// </summary>
        private bool cooked = false;
        private float _Timer;
        private GameObject _visualEffect;
        [SerializeField]
        private Config[] cookConfigurations = null;

        public override void UnderAttack(GameObject otherGo)
        {
            OnHit(otherGo);

            if (_uc != null && _uc.ActionMgr != null && _uc.ActionMgr.SpineAnim != null)
            {
                _uc.ActionMgr.SpineAnim.SetBrightness(3f);
                CoroutineUtil.shared.StartCoroutine(CoResetColor(_uc));
            }
        }

        private void EnableCollision(bool enable)
        {
            Collider2D collider = GetComponent<Collider2D>();
            if (collider != null)
                collider.enabled = enable;
        }

        protected override void OnHitSpecialEffect(GameObject damageSourceGo)
        {
        }

        protected override void OnHit(GameObject other)
        {
            if (cooked)
                return;

            Utility_BuffBase buff = other.GetComponentInParent<Utility_BuffBase>();

            //判斷是否被各種buff或火烤
            if (buff)
            {
                // Passing null as the unit means a fire entry can cook only through an IFireRaiser
                // on the hitter's parents, because isIgniter is then false.
                Hit(other, null, (BuffMgr.BuffEnum m) => buff.BuffType == m);
            }
            else if (cookConfigurations.Any(m => m.Buff == BuffMgr.BuffEnum.FIRE))
            {
                // When several fire entries exist, only the first is used.
                Config fireConfig = cookConfigurations.First(m => m.Buff == BuffMgr.BuffEnum.FIRE);
                UnitController ouc = other.GetComponentInParent<UnitController>();
                HitByFire(other, ouc, fireConfig.Prefab);
            }
            //這邊判斷by Fire的原因，是因為
            //FireTrigger.cs  在 collision發生時才會掛上 Fire 這個 buff
            //設計上的特殊性
            if (cooked && _visualEffect == null)
            {
                // The _visualEffect check spawns this effect once per cooking, even if cooked is
                // already true on later calls.
                GameObject obj = Resources.Load("VisualEffect/barbecue_big") as GameObject;
                if (obj != null)
                {
                    _visualEffect = UnityEngine.Object.Instantiate<GameObject>(obj);
                    _visualEffect.transform.localScale = Vector3.one * 1.2f;
                    _visualEffect.transform.position = transform.position;
                }
            }
        }

        private void Hit(GameObject other, UnitController ouc, Func<BuffMgr.BuffEnum, bool> compareBuff)
        {
            foreach (var config in cookConfigurations)
            {
                if (compareBuff(config.Buff))
                {
                    if (config.Buff == BuffMgr.BuffEnum.FIRE)
                    {
                        HitByFire(other, ouc, config.Prefab);
                    }
                    else
                    {
                        HitByOtherBuff(config);
                    }

                    // The collider turns off after any matching entry, even if fire did not
                    // actually cook it. Update turns it back on next frame while the supply is
                    // still uncooked.
                    EnableCollision(false);
                    break;//只會包含一個config， return;
                }
            }
        }

        private void Update()
        {
            // Any death is undone on the next frame by setting HP back to 1, so the supply stays
            // alive until it is converted.
            if (!_uc.Alive)
                _uc.CurrentHP = 1;

            if (!cooked)
            {
                EnableCollision(true);
                return;
            }

            _Timer += Time.deltaTime;

            //Resources process
            if (_Timer >= CookDuration && UpgradeItem != null)
            {
                GameObject go = UnityEngine.Object.Instantiate<GameObject>(UpgradeItem);
                go.transform.position = Parent.transform.position;
                SpaceArrangement s = go.GetComponent<SpaceArrangement>();

                if (s)
                {
                    s.enabled = true;
                }
                else
                {
                    go.AddComponent<SpaceArrangement>();
                }

                SupplyPickUp supplyPickUp = go.GetComponentInChildren<SupplyPickUp>();

                if (supplyPickUp)
                {
                    supplyPickUp.Cooked = true;
                }

                try
                {
                    if (_visualEffect != null)
                    {
                        _visualEffect.GetComponent<ParticleSystem>().Stop();
                        // The particles stop emitting now, and the effect object is removed two
                        // seconds later.
                        UnityEngine.Object.Destroy(_visualEffect, 2f);
                        _visualEffect = null;
                    }
                }
                catch { }

                UnityEngine.Object.Destroy(Parent);
            }
        }

        private void HitByFire(GameObject other, UnitController ouc, GameObject newItem)
        {
            // Either a unit with the Ignite property or an IFireRaiser on the hitter or its
            // parents cooks the supply. Otherwise nothing changes.
            bool isIgniter = ouc && ouc.SpecialProperties.Contains("Ignite");
            bool isFireRaiser = other.GetComponentInParent<IFireRaiser>() != null;

            if (isIgniter || isFireRaiser)
            {
                cooked = true;
                UpgradeItem = newItem;
            }
        }

        private void HitByOtherBuff(Config config)
        {
            cooked = true;
            UpgradeItem = config.Prefab;
        }
    }

}
