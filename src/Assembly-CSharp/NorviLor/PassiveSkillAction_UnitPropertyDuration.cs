/*
 * Grants a unit a bundle of stat changes (a named custom property, flat HP, base damage and move
 * speed), either permanently or as a timed buff. With a positive BuffDuration, OnActive registers
 * a CommonBuffProperties buff with the unit's BuffMgr, and its start and end callbacks apply and
 * undo the changes. With zero or less, the changes apply at once and OnDeactive leaves them in
 * place. Boosts created at start are kept in lists so the end callback removes exactly those by
 * Id. Some custom properties also subscribe to game messages so the skill icon flashes when they
 * fire.
 */
using SeldaVan;
using Spine.Unity;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

namespace NorviLor
{
    public class PassiveSkillAction_UnitPropertyDuration : PassiveSkillActionSimpleBase
    {
        [Header("持续时间 <= 0， 表示永久提升属性")]
        public float BuffDuration = 1.0f;
        public string BuffID;
        public int MaxBuffCount = 1;
        
        [Header("SimpleStack 简单叠加")]
        [Header("UpdateStack 叠加新buff，已存在Buff持续时间重新计时")]
        public StackModeEnum StackMode = StackModeEnum.SimpleStack;
        
        [Header("自定义属性,小数表示")]
        public bool CustomProperty;
        public string CustomPropertyName;
        
        public float CustomPropertyValue;
        
        [Header("血量提升,正数(点)表示")]
        public bool HP;

        public int HPValue;
        
        [Header("攻击力提升,小数表示")]
        public bool DamageInc;
        
        public float DamageIncValue = 0.0f;
        
        [Header("移动速度提升,小数表示")]
        public bool MoveSpeedInc;
        
        public float MoveSpeedValue = 0.0f;
        
        [Header("特效名称")]
        public string VEName;

        /// <summary>
        /// Set only on the timed path, so OnDeactive removes a buff only when this action added
        /// one.
        /// </summary>
        protected bool _bActive = false;
        private SkeletonAnimation ps130;

        /// <summary>
        /// Each buff start adds one entry; InternalOnBuffEnd removes every entry in the list at
        /// once.
        /// </summary>
        private List<UnitPropBoost> boosts = new List<UnitPropBoost>();
        private List<UnitPropBoost> speedBoosts = new List<UnitPropBoost>();

        protected override void OnActive(UnitController uc)
        {
            // With no BuffID nothing is applied, not even on the permanent path.
            if (string.IsNullOrEmpty(BuffID)) { return; } 

            // Permanent path: the start effects apply directly, with no buff and no matching end
            // call.
            if (BuffDuration <= 0.0f)
            {
                InternalOnBuffStart(uc);
                return;
            }

            _bActive = true;

            if (StackMode == StackModeEnum.UpdateStack)
            {
                uc.TheBuffMgr.ResetBuffTimer(BuffID);
            }
            CommonBuffProperties buffProperties = new CommonBuffProperties();
            buffProperties.Parent = uc.TheBuffMgr;
            buffProperties.MaxBuffCount = MaxBuffCount;
            buffProperties.BuffID = BuffID;
            buffProperties.BuffType = BuffMgr.BuffEnum.OTHER;
            buffProperties.Duration = BuffDuration;
            // VEName wins when set; otherwise damage takes precedence over speed, and with neither
            // flag the name is an empty string.
            buffProperties.VisualEffectName = string.IsNullOrEmpty(VEName) ? VisualEffectName() : VEName;
            buffProperties.DelegateOnBuffStart += InternalOnBuffStart;
            buffProperties.DelegateOnBuffEnd += InternalOnBuffEnd;
                      
            uc.TheBuffMgr.AddBuff(buffProperties);
        }

        string VisualEffectName()
        {
            if (DamageInc) { return "AttUp"; }

            if (MoveSpeedInc) { return "FastWalking" ; }

            return string.Empty;
        }

        protected override void OnDeactive(UnitController uc)
        {
            // Mirrors OnActive: effects that are permanent or were never started are not undone.
            if (string.IsNullOrEmpty(BuffID) || BuffDuration <= 0.0f || !_bActive)
            {
                return;
            }

            _bActive = false;
            uc.TheBuffMgr.RemoveBuff(BuffID);
        }

        void InternalOnBuffStart(UnitController uc)
        {
            if (CustomProperty)
            {
                // Each recognised name subscribes an icon-flash handler, and InternalOnBuffEnd
                // must unsubscribe the same name and handler pair, so both chains have to be
                // edited together. Any other name only changes the unit property.
                if (CustomPropertyName.Equals("ItemConsume"))
                {
                    Mivador.Share<Mivador.MessageCenter>.shared.Register("ITEM_ON_THE_HOUSE", ShowFreeItemEffect);
                }
                else if (CustomPropertyName.Equals("ItemColdDown"))
                {
                    Mivador.Share<Mivador.MessageCenter>.shared.Register("ITEM_COOL_DOWN_START", ShowUI);
                }
                else if (CustomPropertyName.Equals("PlayerBounceBullet"))
                {
                    Mivador.Share<Mivador.MessageCenter>.shared.Register("PlayerBounceBullet", ShowUI);
                }
                else if (CustomPropertyName.Equals("IncreaseAllInjure"))
                {
                    Mivador.Share<Mivador.MessageCenter>.shared.Register("IncreaseAllInjure", ShowUI);
                }
                else if (CustomPropertyName.Equals("PlayerCharge"))
                {
                    BDPlayerCanCharge.OnPlayerCharged += ShowUI;
                }
                else if (CustomPropertyName.Equals("PlayerChargeDamageSpecial"))
                {
                    BDPlayerCanChargeDamageSpecial.OnPlayerChargeDamage += ShowUI;
                }
                else if (CustomPropertyName.Equals( "SYSTEM_PLAYER_REMOVE_ITEM" ))
                {
                    Mivador.Share<Mivador.MessageCenter>.shared.Register( "SYSTEM_PLAYER_REMOVE_ITEM", ShowUI );
                }



                // The value is added here and the same amount is subtracted at buff end, e.g. +0.2
                // then -0.2, which returns the property to where it was.
                uc.AddUnitProperty(CustomPropertyName, CustomPropertyValue);
            }

            if (HP)
            {
                uc.CurrentHP += HPValue;
                CreateVisualEffect("BuffVisualEffect/HpIncreaseEffect", uc);
            }

            if (DamageInc)
            {
                var boost = Create(DamageIncValue);

                // 增伤%
                uc.AddProperty("IncreaseBaseDamage", boost);
                boosts.Add(boost);
                // Only the damage boost starts the icon's cooldown display, using the buff length.
                _skill?.StartCD(BuffDuration);
            }
            if (MoveSpeedInc)
            {
                var boost = Create(MoveSpeedValue);
                uc.AddProperty("IncreaseMoveSpeed", boost);
                speedBoosts.Add(boost);
            }
        }

        void InternalOnBuffEnd(UnitController uc)
        {
            if (CustomProperty)
            {
                if (CustomPropertyName.Equals("ItemConsume"))
                {
                    Mivador.Share<Mivador.MessageCenter>.shared.UnRegister("ITEM_ON_THE_HOUSE", ShowFreeItemEffect);
                }
                else if (CustomPropertyName.Equals("ItemColdDown"))
                {
                    Mivador.Share<Mivador.MessageCenter>.shared.UnRegister("ITEM_COOL_DOWN_START", ShowUI);
                }
                else if (CustomPropertyName.Equals("PlayerBounceBullet"))
                {
                    Mivador.Share<Mivador.MessageCenter>.shared.UnRegister("PlayerBounceBullet", ShowUI);
                }
                else if (CustomPropertyName.Equals("IncreaseAllInjure"))
                {
                    Mivador.Share<Mivador.MessageCenter>.shared.UnRegister("IncreaseAllInjure", ShowUI);
                }
                else if (CustomPropertyName.Equals("PlayerCharge"))
                {
                    BDPlayerCanCharge.OnPlayerCharged -= ShowUI;
                }
                else if(CustomPropertyName.Equals("PlayerChargeDamageSpecial"))
                {
                    BDPlayerCanChargeDamageSpecial.OnPlayerChargeDamage -= ShowUI;
                }
                else if (CustomPropertyName.Equals( "SYSTEM_PLAYER_REMOVE_ITEM" ))
                {
                    Mivador.Share<Mivador.MessageCenter>.shared.UnRegister( "SYSTEM_PLAYER_REMOVE_ITEM", ShowUI );  
                }

                uc.AddUnitProperty(CustomPropertyName, -CustomPropertyValue);
            }

            if (HP)
            {
                // Takes the granted HP back but leaves at least 5. E.g. 12 HP with HPValue 10
                // gives max(2, 5) = 5, and 3 HP gives max(-7, 5) = 5.
                uc.CurrentHP = Mathf.Max(uc.CurrentHP - HPValue, 5);
            }
            if (DamageInc)
            {
                foreach (var boost in boosts)
                {
                    uc.RemoveProperty("IncreaseBaseDamage", boost.Id);
                }
                boosts.Clear();
            }
            if (MoveSpeedInc)
            {
                foreach (var boost in speedBoosts)
                {
                    uc.RemoveProperty("IncreaseMoveSpeed", boost.Id);
                }
                speedBoosts.Clear();
            }
        }

        IEnumerator CoShowEffect(SkeletonAnimation spine, string anim)
        {
            // Waits one frame at a time until the skeleton has an AnimationState, so the animation
            // is not set before the state exists.
            while (spine.AnimationState == null) { yield return null; }
            spine.AnimationState.SetAnimation(0, anim, false);
        }

        void ShowFreeItemEffect(object w, object l)
        {
            // Reacts only when the message's first argument is the unit this action was activated
            // on.
            if (!w.Equals(_uc)) { return; }
            _skill.Show(Vector3.zero);

            // The effect object is created once, parented to this action, and replayed on later
            // triggers.
            if (!ps130)
            {
                var prefab = Resources.Load<SkeletonAnimation>("VisualEffect/Stingy");
                ps130 = Instantiate(prefab);
                ps130.transform.SetParent(transform);
                ps130.transform.localPosition = Vector3.zero;
            }

            StartCoroutine(CoShowEffect(ps130, "stingy"));
        }

        /// <summary>
        /// Adapter matching the message-center handler signature; both arguments are ignored.
        /// </summary>
        void ShowUI(object w, object l) { ShowUI(); }
        void ShowUI()
        {
            _skill.Show(Vector3.zero);
        }

        public enum StackModeEnum
        {
            SimpleStack,
            UpdateStack,
        }
    }
}
