/*
 * Supplies a flat increase to a weapon's base damage through IIncreaseOriginalDamage.
 * GetIncOriginalDamage passes one running total by ref through owner-based, target-based and then
 * random adjustments; it shows the result as skill text and returns it. Subclasses override the
 * three hooks. OnActive waits one frame in a coroutine and then calls it once with no target, so
 * the skill text gets an initial value.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using SeldaVan;

namespace NorviLor
{
    public class PassiveSkillAction_ReinforceWeapon : PassiveSkillActionBase, IIncreaseOriginalDamage
    {
        //武器升级
        [Header("武器基础伤害增幅最小值")]
        public int MinOrgDamage = 15;
        [Header("武器基础伤害增幅最大值")]
        public int MaxOrgDamage = 15;

        [Header("浮动值与攻击方相关")]
        public bool RelateToOwner = false;
        [Header("浮动值与受击方相关")]
        public bool RelateToTarget = false;

        protected UnitController owner = null;

        protected IEnumerator InitUI()
        {
            yield return null;
            // Called with a null target, so when RelateToTarget is set this returns 0 before any
            // text is shown.
            GetIncOriginalDamage(owner, null, 0);
        }

        protected override void OnActive(UnitController uc)
        {
            owner = uc;
            StartCoroutine(InitUI());
        }
        protected override void OnDeactive(UnitController uc)
        {
            owner = null;
        }
        protected virtual void SetOrgDamageBaseOnTarget(UnitController target, int current_org_damage, ref int inc_damage)
        {
            //Nothing to do by default
        }
        protected virtual void SetOrgDamageBaseOnOwner(UnitController owner, int current_org_damage, ref int inc_damage)
        {
            //Nothing to do by default
        }
        protected virtual void SetOrgDamage(int current_org_damage, ref int inc_damage)
        {
            // Integer Random.Range excludes the max and returns min when the two are equal. So Min
            // = Max = 15 adds exactly 15, while 10 and 15 add 10 to 14.
            inc_damage += Random.Range(MinOrgDamage, MaxOrgDamage);
        }
        public virtual int GetIncOriginalDamage(UnitController owner, UnitController target, int current_org_damage)
        {
            int inc_damage = 0;

            // Returns 0 when a required side is missing, before later hooks run or text is
            // updated.
            if (RelateToOwner == true && owner == null)//未获取到攻击方相关
            {
                return 0;
            }
            SetOrgDamageBaseOnOwner(owner, current_org_damage, ref inc_damage);

            if (RelateToTarget == true && target == null)//未获取到受击方相关
            {
                return 0;
            }
            SetOrgDamageBaseOnTarget(target, current_org_damage, ref inc_damage);

            SetOrgDamage(current_org_damage, ref inc_damage);

            _skill.SetText(string.Format("{0}", inc_damage));
            _skill.Show(Vector3.zero);

            return inc_damage;
        }
    }
}
