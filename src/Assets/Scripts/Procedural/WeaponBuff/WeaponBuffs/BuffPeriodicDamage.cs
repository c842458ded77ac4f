/*
 * Pairs an inspector data component, which holds min/max ranges for a periodic damage buff, with a
 * generic handler that turns those ranges into concrete values when the grade is initialised. The
 * damage type and maximum stack count are copied as they are. Damage, interval and duration are
 * each rolled independently through RandomRange.
 */
using UnityEngine;

using NorviLor;

namespace SeldaVan {
    [AddComponentMenu("武器技能/造成每秒 X 点伤害")]
    public class BuffPeriodicDamage : BuffDataMonobehaviour {
        [Header("伤害类型(毒，出血，冰冻等等)")]
        public BuffMgr.BuffEnum DamageBuffType;

        [Header("武器技能/造成每秒 X 点伤害")]
        [Header("伤害值")]
        public float DamageMin = 4;
        public float DamageMax = 4;

        [Header("持续时间(s)")]
        public float DurationMin = 15;
        public float DurationMax = 15;

        [Header("伤害间隔(s)")]
        public float IntervalMin = 1;
        public float IntervalMax = 1;

        [Header("最大堆叠层数")]
        public int MaxBuffCount = 1;
    }
}

namespace SeldaVan {
    public class BuffPeriodicDamage_Handler<T> : BuffProperties<T> where T : BuffPeriodicDamage {
        protected override void OnInitGrade(WeaponGradeEnum grade) {
            // Mathf.RoundToInt rounds halves to the nearest even integer, so a roll of 4.5 becomes
            // 4 and a roll of 5.5 becomes 6.
            this.Damage = Mathf.RoundToInt(RandomRange(_data.DamageMin, _data.DamageMax));

            this.DamageInterval = RandomRange(_data.IntervalMin, _data.IntervalMax);

            this.Duration = RandomRange(_data.DurationMin, _data.DurationMax);

            this.MaxBuffCount = _data.MaxBuffCount;

            this.BuffType = _data.DamageBuffType;
        }
    }
}
