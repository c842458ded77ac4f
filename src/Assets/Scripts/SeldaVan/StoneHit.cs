/*
 * Handles hits on breakable stones, letting StoneBreaker decide whether a hit can damage them. On
 * an accepted hit, OnHit (also reached through TryToBreakStone) applies the base hit, then checks
 * HP. At or below half HP it switches once to the partly damaged animation. On death it switches
 * to the total damage animation, spawns a death effect and records who broke the stone. A refused
 * hit shows a weapon spark and destroys a range weapon projectile instead. _stage (0, 1, 2) keeps
 * each stage from replaying, and subclasses extend the flow through DamagePatch and
 * CanCreateDeathPrefabEffect.
 */
using System;
using LordeTo;
using SCBUtility;
using NorviLor;
using UnityEngine;
using Spine.Unity;
using Object = UnityEngine.Object;

namespace SeldaVan
{
    /// <summary>
    /// bonus and normal stone will use this script for defaults implements
    /// </summary>
	public class StoneHit : UnitHit
    {
        /// <summary>
        /// When true, the configured death effect is shown only if the attacker, or the unit it
        /// references, is tagged Player.
        /// </summary>
        public bool DeathPrefabEffectPlayerOnly = true;

        public GameObject PrefabEffect;

        public GameObject DeathPrefabEffect;

        /// <summary>
        /// only can be enable when hit success 
        /// stupid bool to limited howmany times play effect
        /// </summary>
        private bool _bHit = false;

        public string PartlyDamageAnimationName;
        public string TotalDamageAnimationName;
        private int _stage;

        void Start()
        {
            // _uc is not declared in this class; OnHit reads its HP and alive state.
            _uc = GetComponentInParent<UnitController>();
        }
		
		/// <summary>
		/// Empty override turns off stay-trigger handling for stones.
		/// </summary>
		protected override void OnTriggerStay2D(Collider2D collision) { }

        protected override void OnHitSpecialEffect(GameObject other)
        {
            // _bHit is set only on an accepted hit and cleared below, so the effect plays at most
            // once per accepted hit.
            if (_bHit == false)
                return;

            if (PrefabEffect != null)
            {
                var g = (GameObject) Object.Instantiate(PrefabEffect);
                g.transform.position = transform.position + Offset;
                g.SetActive(true);
            }

            _bHit = false;
        }

        public void TryToBreakStone(GameObject other)
        {
            OnHit(other);
        }

        /// <summary>
        /// derived class
        /// can override it 
        /// </summary>
        /// <param name="damageSource"></param>
        protected virtual void DamagePatch(GameObject damageSource) { }

        protected virtual bool CanCreateDeathPrefabEffect(UnitController ucAttacker)
        {
            return true;
        }

        protected override void OnHit(GameObject other)
        {
            UnitController ouc;
            if (StoneBreaker.CanBreak(this, other, out ouc))
            {
                _bHit = true;
                base.OnHit(other);
                DamagePatch(other);

                // Multiplying by 1f forces float division: 4 of 10 HP gives 0.4 and enters stage
                // 1, while integer division would give 0.
                if (_uc.CurrentHP*1f/_uc.HPMAX <= 0.5f && _stage == 0)
                {
                    _stage = 1;
                    if (!string.IsNullOrEmpty(PartlyDamageAnimationName))
                    {
                        var sam = GetComponent<SkeletonAnimation>();
                        if (sam)
                        {
                            // The column sound plays only when a name is set and a
                            // SkeletonAnimation is present.
                            sam.AnimationName = PartlyDamageAnimationName;

                            // Play SFX for break one body of the stone
                            AkSoundEngine.PostEvent("Play_IN_Columns", other);
                        }
                    }
                }
                
                // Death can follow stage 0 or stage 1 directly; stage 2 keeps later hits on a dead
                // stone out of this block.
                if (!_uc.Alive && _stage != 2)
                {
                    _stage = 2;
                    if (!string.IsNullOrEmpty(TotalDamageAnimationName) && GetComponent<SkeletonAnimation>() != null)
                    {
                        GetComponent<SkeletonAnimation>().AnimationName = TotalDamageAnimationName;
                    }
                    if(DeathPrefabEffect != null)
                    {
                        CreateDeathEffect(other);
                    }
                    if (ouc != null)
                    {
                        // The attacker's object name, and its last action when an action manager
                        // exists, are stored on the stone as its killer.
                        _uc.MurdererName = ouc.gameObject.name;
                        if(ouc.ActionMgr != null && ouc.ActionMgr.ActiveActionCategory != null)
                        {
                            _uc.MurdererAction = ouc.ActionMgr.ActiveActionCategory.LastAction;
                        }
                         
                        PostSwordBreakSound(ouc);
                    }
                    return;
                }
            }
            else
            {
                // This stone hit also a particle will hit something
                // like range weapon
                // then destroy it
                try
                {
                    // Any exception here is swallowed, so the hit ends quietly if a lookup fails.
                    ouc = other.GetComponentInParent<UnitController>();
                    ShowStoneNotBreakEffect(ouc, this.transform.position);
                    var p = other.GetComponent<RangeWeaponBase>();
                    if (p != null)
                    {
                        p.HitAndDestroy();
                    }
                }
                catch { }
            }
        }

        public static void ShowStoneNotBreakEffect(UnitController ouc, Vector3 position)
        {
            if (ouc == null) return;
            IWeapon wp = ouc.Weapons.CurWeapon();
            if (wp == null || wp.WeaponGameObject == null)
                return;
            GameObject goProperty = Instantiate(Resources.Load<GameObject>("VisualEffect/stone_weapon_collision_particle"));
            // The spark appears halfway between the attacker and the stone.
            goProperty.transform.position = (ouc.transform.position + position) * 0.5f;
            string strEvent = "Play_IN_Weapon_StoneHit";
            // Fist and Foot weapons post the glove sound instead of the stone hit sound.
            if (wp.CategoryName.Equals("Fist") || wp.CategoryName.Equals("Foot"))
            {
                strEvent = "Play_Character_Gloves_hit";
            }

            AkSoundEngine.PostEvent(strEvent, goProperty);
        }

        /// <summary>
        /// create one visual effect if have death effect prefab
        /// </summary>
        /// <param name="other"></param>
        void CreateDeathEffect(GameObject other)
        {
            bool bShow = true;
            var enemyUC = other.GetComponentInParent<UnitController>();
            // With player-only on, the effect is suppressed when there is no attacker unit or when
            // neither the attacker nor its ReferenceUnitController is tagged Player.
            if (DeathPrefabEffectPlayerOnly)
            {
                if (enemyUC == null)
                    bShow = false;
                else if (!enemyUC.gameObject.CompareTag("Player"))
                {
                    if(!enemyUC.ReferenceUnitController || !enemyUC.ReferenceUnitController.gameObject.CompareTag("Player"))
                    bShow = false;
                }
            }

            GameObject go = DeathPrefabEffect;
            if(!bShow)
                go = Resources.Load<GameObject>("VisualEffect/stone_sui_qi_02");

            // The effect is created only when bShow holds and the subclass filter accepts this
            // attacker.
            if (bShow && CanCreateDeathPrefabEffect(enemyUC))
            {
                GameObject mBonus = Instantiate(go);
                mBonus.transform.position = this.transform.position;

                Vector2 center = other.gameObject.transform.position;
                UnitController ouc = other.gameObject.GetComponentInParent<UnitController>();
                if (ouc != null)
                {
                    center = ouc.transform.position;
                }
                // The angle is measured from +X to the direction from the attacker toward the
                // stone, over 0 to 360; an attacker directly left of the stone gives 0.
                mBonus.transform.localEulerAngles = new Vector3(0, 0, MathUtility.AngleBetween(Vector2.right, ((Vector2)(this.transform.position) - center).normalized, MathUtility.AngleSignFlag.Angle360));

                var go_uc = mBonus.GetComponent<UnitController>();
                if (go_uc != null)
                {
                    // A spawned effect carrying a UnitController goes on the EnemyUnitOffence
                    // layer unless the attacker is tagged Player.
                    if (enemyUC.gameObject.tag != "Player")
                    {
                        go_uc.gameObject.layer = LayerMask.NameToLayer("EnemyUnitOffence");
                    }
                    
                }
                
                // Play SFX for Die
                AkSoundEngine.PostEvent("Play_IN_Hit_Stone", mBonus);
            }
        }

        public static void PostSwordBreakSound(UnitController ouc)
        {
            IWeapon wp = ouc.Weapons.CurWeapon();
            if (wp != null)
            {
                if (wp.CategoryName.Equals("SingleHandSword") || wp.CategoryName.Equals("TwoHandSword"))
                {
                    // Only attack indices 1 to 3 post an event, with the number put into the name,
                    // so 2 gives Play_Weapon_Hammer_Hit_2.
                    Single hit_index = ouc.GetUnitProperty("PLAYER_ATTACK_INDEX", 0f);
                    if (hit_index > 0 && hit_index <= 3)
                    {
                        string sfx_name = string.Format("Play_Weapon_Hammer_Hit_{0}", hit_index);
                        AkSoundEngine.PostEvent(sfx_name, ouc.gameObject);
                    }
                }
            }
        }
    }
}
