/*
 * Turns on weapon abilities for the player by writing static fields and collections on other
 * weapon classes. Each inspector field enables one change. OnActive and OnDeactive test the same
 * conditions, and each setting is reset to 0, false, null or empty, or removed from its list,
 * rather than restored to an earlier value. Param returns the first set numeric or string field,
 * in a fixed order, for the skill description.
 */
using SeldaVan;
using UnityEngine;

namespace NorviLor
{
    public class PassiveSkillAction_WeaponCapability : PassiveSkillActionBase
    {
        [Header("1003 解锁双持")]
        public float DualWieldingPercent;
        [Header("1004 双持蓄力击")]
        public float DualWieldingHeavyAttack;
        [Header("1035 大剑蓄力击")]
        public bool TwoHandAccumulation;
        [Header("1036 锤蓄力击")]
        public bool HammerAccumulation;
        [Header("409 以守为攻")]
        public string WeaponCategory;
        [Header("504 击球手")]
        public bool HammerKickBomb;
        [Header("605 弓箭击退")]
        public float ArrowKnockBack;
        [Header("606 老猎人，伤害提高百分比（小数）")]
        public float MinDamage;
        [Header("701 解锁回力刀")]
        public bool BoomerangUnlocked;
        [Header("703 血之花")]
        public int BoomerangExtraDamageThreshold;
        [Header("704 顺势而为")]
        public int BoomerangExtraDamageDuration;
        [Header("705 蝶舞")]
        public float BoomerangExtraDamagePercent;
        [Header("1101 手加持")]
        public bool FistDualWield;
        [Header("1110 脚加持")]
        public bool FootDualWield;
        [Header("1111 翻滚踢")]
        public bool RollKick;

        /// <summary>
        /// If several are set, only the first in this order reaches the description; bool fields
        /// never do.
        /// </summary>
        public override object Param
        {
            get
            {
                if (DualWieldingPercent > 0.0f) { return DualWieldingPercent; }
                if (DualWieldingHeavyAttack > 0.0f) { return DualWieldingHeavyAttack;}
                if (!string.IsNullOrWhiteSpace(WeaponCategory)) { return WeaponCategory; }
                if (ArrowKnockBack > 0.0f) { return ArrowKnockBack; }
                // Approximately lets negative values count as well, unlike the positive-only
                // checks above.
                if (!Mathf.Approximately(MinDamage, 0.0f)) { return MinDamage;}
                if (BoomerangExtraDamageThreshold > 0) { return BoomerangExtraDamageThreshold;}
                if (BoomerangExtraDamageDuration > 0) { return BoomerangExtraDamageDuration; }
                if (!Mathf.Approximately(BoomerangExtraDamagePercent, 0.0f)) { return BoomerangExtraDamagePercent; }

                return null;
            }
        }

        protected override void OnActive(UnitController uc)
        {
            if (DualWieldingPercent > 0.0f)
            {
                // Only positive values are written; zero or negative leaves the field as it was.
                WeaponDualWielding.Percent = DualWieldingPercent;
            }

            if (DualWieldingHeavyAttack > 0.0f)
            {
                UnitWeaponMgr.DualWieldingHeavyAttack = DualWieldingHeavyAttack;
            }

            if (TwoHandAccumulation)
            {
                // These collections are reached through the class name, so the change applies to
                // every user of that class and not only to uc.
                PlayerHammerActionGroup.AccumulateCategories.Add( "TwoHandSword" );
            }

            if (HammerAccumulation)
            {
                PlayerHammerActionGroup.AccumulateCategories.Add( "Hammer" );
            }

            if ( !string.IsNullOrWhiteSpace(WeaponCategory) )
            {
                BulletObstacleDetection.FatalWeaponCategory = WeaponCategory;
            }
            if (HammerKickBomb)
            {
                // Each kick flashes the icon; OnDeactive must unsubscribe the same handler.
                KickBombToUnit.Enabled = true;
                KickBombToUnit.OnKicked += ShowUI;
            }
            if (ArrowKnockBack > 0.0f)
            {
                RangeWeaponArrow.KnockBackDuration = ArrowKnockBack;
            }
            if (!Mathf.Approximately(MinDamage, 0.0f))
            {
                // The strength argument is ignored. E.g. MinDamage 0.25 turns 40 damage into
                // RoundToInt(50.0) = 50.
                PlayerBowActionGroup.CustomDamageFunc = (int damage, float strength) =>
                    { return Mathf.RoundToInt(damage * (1 + MinDamage)); };
            }
            if(BoomerangUnlocked)
            {
                // Drops a boomerang pickup at the unit's position on every activation;
                // deactivation does not remove it.
                SpawnBoomerang( uc.transform.position );
                Mivador.Singleton<WeaponDataProviderMgr>.shared.BoomerangUnlocked = true;
            }
            if (BoomerangExtraDamageThreshold > 0)
            {
                BoomerangDamage.ExtraDamageThreshold = BoomerangExtraDamageThreshold;
            }
            if (BoomerangExtraDamageDuration > 0)
            {
                PlayerBoomerangActionGroup.ExtraDamageDuration = BoomerangExtraDamageDuration;
            }
            if (!Mathf.Approximately(BoomerangExtraDamagePercent, 0.0f))
            {
                Boomerang.ExtraDamagePercent = BoomerangExtraDamagePercent;
            }
            // OR-ing leaves a flag that is already true untouched, while OnDeactive sets it false
            // whenever this component's own flag is set.
            UnitWeaponMgr.FistDualWield |= FistDualWield;
            UnitWeaponMgr.FootDualWield |= FootDualWield;
            if (RollKick)
            {
                BDPlayerSprint.WeaponCategories.Add( "Foot" );
            }
        }

        protected override void OnDeactive(UnitController uc)
        {
            if (DualWieldingPercent > 0.0f)
            {
                WeaponDualWielding.Percent = 0.0f;
            }

            if (DualWieldingHeavyAttack > 0.0f)
            {
                UnitWeaponMgr.DualWieldingHeavyAttack = 0.0f;
            }
            if (TwoHandAccumulation)
            {
                PlayerHammerActionGroup.AccumulateCategories.Remove( "TwoHandSword" );
            }

            if(HammerAccumulation)
            {
                PlayerHammerActionGroup.AccumulateCategories.Remove( "Hammer" );
            }
            if (!string.IsNullOrWhiteSpace(WeaponCategory))
            {
                // Cleared to empty, not to any value that was set before activation.
                BulletObstacleDetection.FatalWeaponCategory = string.Empty;
            }
            if (HammerKickBomb)
            {
                KickBombToUnit.Enabled = false;
                KickBombToUnit.OnKicked -= ShowUI;
            }
            if(ArrowKnockBack > 0.0f)
            {
                RangeWeaponArrow.KnockBackDuration = 0.0f;
            }
            if(!Mathf.Approximately(MinDamage, 0.0f))
            {
                // Clears any custom bow damage formula, whoever set it.
                PlayerBowActionGroup.CustomDamageFunc = null;
            }
            if(BoomerangUnlocked)
            {
                Mivador.Singleton<WeaponDataProviderMgr>.shared.BoomerangUnlocked = false;
            }
            if (BoomerangExtraDamageThreshold > 0)
            {
                BoomerangDamage.ExtraDamageThreshold = 0;
            }
            if (BoomerangExtraDamageDuration > 0)
            {
                // The int duration is stored in a float field, so it is reset with 0.0f.
                PlayerBoomerangActionGroup.ExtraDamageDuration = 0.0f;
            }
            if (!Mathf.Approximately(BoomerangExtraDamagePercent, 0.0f))
            {
                Boomerang.ExtraDamagePercent = 0.0f;
            }
            if (FistDualWield)
            {
                UnitWeaponMgr.FistDualWield = false;
            }
            if (FootDualWield)
            {
                UnitWeaponMgr.FootDualWield = false;
            }
            if (RollKick)
            {
                BDPlayerSprint.WeaponCategories.Remove( "Foot" );
            }
        }

        void SpawnBoomerang( Vector3 position )
        {
            var prefab = Resources.Load<GameObject>( "Weapon/Pickup_Boomerang" );
            // A missing prefab is skipped without error.
            if (prefab)
            {
                var go = GameObject.Instantiate(prefab);
                go.transform.position = position;
            }
        }
        void ShowUI()
        {
            // _skill is null when no IPassiveSkill is on the same object, and then nothing shows.
            _skill?.Show(Vector3.zero);
        }
    }
}
