/*
 * Editor component for a weapon skill aimed at poisoned targets, holding the damage, limit,
 * duration and buff-type values plus an index that selects one of ConfigCount configurations.
 */
using System;
using ProtoBuf;
using UnityEngine;
using NorviLor;

namespace SeldaVan {
	[AddComponentMenu("武器技能/针对中毒")]
    public class BuffPoisonSpecial : BuffDataMonobehaviour
    {
        [Header("0 额外伤害; 1吸血")]
        public int BuffIndex = -1;
        public float BuffPoisonSpecialDamage = 0;
        public float BuffPoisonSpecialDamageLimit = 10f;
        public float BuffDamageDuration = 3f;
        public string DamageBuffType;
        protected override void Awake ()
        {
            // -1 means unset; an index from 0 to 3 is rolled before base.Awake runs.
            if (BuffIndex == -1)
            {
                BuffIndex = UnityEngine.Random.Range(0, ConfigCount);
            }
            base.Awake ();
        }
        public override bool DynamicBuff
        {
            get { return true; }
        }
        
        public const int ConfigCount = 4; //Config的数量，用于产生随机数
    }
}
