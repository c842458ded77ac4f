/*
 * Base for the buff effects, holding protobuf-serialised parameters: duration, tick interval,
 * damage, type, stack limit and creator. StartBuff runs a LeanTween value tween from 0 to Duration
 * that calls Tick on each update. Tick applies damage through OnInterval every DamageInterval and
 * removes the buff from its BuffMgr once Duration is reached. Subclasses customise behaviour
 * through the On* hooks and OnCalDamage, and the generic variant fetches grade-specific data
 * during Awake. BuffMgr.AddBuff sets Parent before calling StartBuff, and EndBuff cancels the
 * tween.
 */
using Mivador;
using NorviLor;
using System;
using System.Data;
using System.Data.Common;
using UnityEngine;
using ProtoBuf;
using SCB;
namespace SeldaVan
{
    public abstract class BuffProperties<T> : BuffProperties where T:BuffDataMonobehaviour
    {
        [MVCMember]
        protected T _data;

        /// <summary>
        /// Runs OnAwake first so a subclass can fill _data itself. Only if it is still null is the
        /// grade's data fetched, so OnInitGrade always sees the final _data.
        /// </summary>
        public override void Awake()
        {
            OnAwake();
            if(_data == null)
            {
                _data = BuffDataProviderMgr.shared.GetValue<T>(Grade);
            }
            OnInitGrade(Grade);
        }
    }

    /// <summary>
    /// Each ProtoInclude tag identifies its subclass in serialised data, so tags must stay unique
    /// and unchanged.
    /// </summary>
    [ProtoContract]
    [ProtoInclude(10, typeof(BuffBleedSpecial_Handler))]
    [ProtoInclude(20, typeof(BuffIceSpecial_Handler))]
    [ProtoInclude(30, typeof(BuffStunSpecial_Handler))]
    [ProtoInclude(40, typeof(BuffPoisonSpecial_Handler))]
    [ProtoInclude(50, typeof(BuffExtraDamage_Handler))]
    [ProtoInclude(60, typeof(BuffIncreaseAllAttackInjure_Handler))]
    [ProtoInclude(70, typeof(BuffIncreaseAttackSpeed_Handler))]
    [ProtoInclude(80, typeof(BuffIncreaseBaseDamage_Handler))]
    [ProtoInclude(90, typeof(BuffIncreaseHP_Handler))]
    [ProtoInclude(100, typeof(BuffIncreaseHPPercent_Handler))]
    [ProtoInclude(110, typeof(BuffIncreaseMoveSpeed_Handler))]
    [ProtoInclude(120, typeof(BuffPeriodicDamageFire_Handler))]
    [ProtoInclude(130, typeof(BuffPeriodicIncreaseAtk_Handler))]
    [ProtoInclude(140, typeof(BuffPeriodicIncreaseAtkSpeed_Handler))]
    [ProtoInclude(150, typeof(BuffPeriodicDamageBleed_Handler))]
    public abstract class BuffProperties : IBuff
    {
        /// <summary>
        /// Seconds the tween runs. At zero or less no tween starts, so the buff neither ticks nor
        /// ends by itself.
        /// </summary>
        [ProtoMember(1)]
        public float Duration = 1;
        /// <summary>
        /// Seconds between OnInterval calls. At 0, every tween update fires one interval, and a
        /// negative value skips the tween entirely.
        /// </summary>
        [ProtoMember(2)]
        public float DamageInterval = 0.5f;
        [ProtoMember(3)]
        public float Damage = 1;
        [ProtoMember(4)]
        public BuffMgr.BuffEnum BuffType { get; set; } = BuffMgr.BuffEnum.OTHER;
        public BuffMgr Parent { get; set; }
        public WeaponGradeEnum Grade
        {
            get;set;
        }
        public IBuffTargetEnum Target { get; set;}
        public IOwnable Owner { get; set; }
        public virtual string Name
        {
            get;set;
        }

        public virtual string BuffID
        {
            get;set;
        }

        /// <summary>
        /// Per-BuffID stack limit used by BuffMgr.AddBuff, where values below 1 act as 1.
        /// </summary>
        [ProtoMember(5)]
        public virtual int MaxBuffCount { get; set; }

        /// <summary>
        /// Unboosted result of the latest CalDamage call.
        /// </summary>
        public float LastDamage
        {
            get; protected set;
        }

        /// <summary>
        /// 暴击, 所有buff产生了任何暴击都是暴击
        /// </summary>
        public virtual bool Critical
        {
            get
            {
                return false;
            }
        }

        public virtual string Description
        {
            get
            {
                return "";
            }
        }

        [ProtoMember(6)]
        public string RelicsCreator
        {
            get; set;
        }

        /// <summary>
        /// MemberwiseClone copies every field, including Parent, the tween id and the timer
        /// counters, and shares any referenced objects.
        /// </summary>
        public IBuff ShallowCopy()
        {
            return MemberwiseClone() as IBuff;
        }

        public virtual void Awake()
        {
            OnAwake();
            OnInitGrade(Grade);
        }

        /// <summary>
        /// Scales damage and duration together, so 0.5 turns 4 damage over 2 seconds into 2 damage
        /// over 1 second.
        /// </summary>
        public void AdjustEffect(float adjustModifier)
        {
            Damage *= adjustModifier;
            Duration *= adjustModifier;
        }


        /// <summary>
        /// LeanTween id of the running tween, or null when none is running. It is cleared on
        /// completion and in EndBuff.
        /// </summary>
        int? workId = null;
        public void StartBuff()
        {
            // Restarting cancels the earlier tween so the buff is never ticked twice per update.
            if (workId != null)
                LeanTween.cancel(workId.Value);

            if (Duration > 0 && DamageInterval >= 0)
            {
                // The tween value equals elapsed seconds, for example 1.5 halfway through a
                // 3-second buff. Tick uses it both for the interval delta and for the end check.
                var ltDescr = LeanTween.value(0, Duration, Duration);
                ltDescr.setOnStart(ResetTimer);
                ltDescr.setOnUpdate(Tick);
                ltDescr.setOnComplete(() =>
                {
                    workId = null;
                });
                workId = ltDescr.id;
            }
            OnBuffStart();
        }

        public void EndBuff()
        {
            if (workId != null)
            {
                LeanTween.cancel(workId.Value);
                workId = null;
            }
            OnBuffEnd();
        }

        /// <summary>
        /// Reads through Parent, its UC and the active action category, so the buff must be
        /// attached first.
        /// </summary>
        protected float Percent
        {
            get
            {
                return Parent.UC.ActionMgr.ActiveActionCategory.BuffPercent;
            }
        }

        public virtual WeaponGradeEnum MinGrade
        {
            get
            {
                return WeaponGradeEnum.CUSTOM;
            }
        }

        protected virtual void OnAwake()
        {
            
        }

        /// <summary>
        /// 拥有者拿起该buff
        /// </summary>
        public virtual void OnPickUp()
        {

        }

        /// <summary>
        /// 拥有者放下该buff
        /// </summary>
        public virtual void OnDropOff()
        {

        }


        protected virtual void OnBuffStart()
        {

        }

        protected virtual void OnBuffEnd()
        {

        }

        protected virtual void OnInitGrade(WeaponGradeEnum grade)
        {

        }

        /// <summary>
        /// Carries fractional damage between intervals. Damage 1.4 deals 1, then 1, then 2 once the
        /// carried 0.4+0.4+0.4 = 1.2 reaches 1, which leaves 0.2.
        /// </summary>
        protected float accumulation = 0;
        protected virtual void OnInterval()
        {
            if (Parent != null && Parent.UC != null)
            {
                int damage = (int)Damage;
                accumulation += (Damage - damage);
                if (accumulation >= 1)
                {
                    damage += (int)accumulation;
                    accumulation -= (int)accumulation;
                }
                // HP is lowered even when damage is 0. The UnitABeatUnitB message goes out only
                // for positive damage, with this buff's type and Extra false.
                Parent.UC.CurrentHP -= damage;
                if (damage > 0)
                {
                    UnitDamageParam param = new UnitDamageParam { Buff = this.BuffType,
                        Extra = false, Damage = damage };
                    Mivador.Share<MessageCenter>.shared.SendMessage<UnitDamageParam>(
                                        "UnitABeatUnitB", param, Parent.UC);
                    
                }
            }


        }

        public virtual IBuffCalDamageType CalDamageType
        {
            get
            {
                return IBuffCalDamageType.DEFAULT;
            }
        }

        public virtual IBuffCalSource CalSource
        {
            get
            {
                return IBuffCalSource.DEFAULT;
            }
        }

        /// <summary>
        /// 计算伤害
        /// </summary>
        /// <param name="owner">buff的持有者</param>
        /// <param name="target">目标</param>
        /// <param name="orgDamage">原始伤害</param>
        /// <returns></returns>
        public float CalDamage(UnitController owner, UnitController target, float orgDamage)
        {
            // Stores the subclass result, then scales it by the owning weapon's BuffBoost. A
            // result of 10 with a boost of 1.5 returns 15 while LastDamage stays 10, and owners
            // that are not weapons use a factor of 1.
            LastDamage = OnCalDamage(owner, target, orgDamage);
            float customModifier = 1;
            IWeapon weapon = Owner as IWeapon;
            if (weapon != null)
            {
                customModifier = weapon.BuffBoost;
            }
            return LastDamage * customModifier;
        }

        /// <summary>
        /// 计算伤害
        /// </summary>
        /// <param name="owner">buff的持有者的单位控制器</param>
        /// <param name="target">buff作用对象的单位控制器</param>
        /// <param name="orgDamage">原始伤害</param>
        /// <returns></returns>
        protected virtual float OnCalDamage(UnitController owner, UnitController target, float orgDamage)
        {
            return 0;
        }

        protected float RandomRange(float min, float max)
        {
            return UnityEngine.Random.Range(min, max);
        }

        /// <summary>
        /// Unity's int overload excludes max, unlike the float overload above.
        /// </summary>
        protected int RandomRange(int min, int max)
        {
            return UnityEngine.Random.Range(min, max);
        }

        /// <summary>
        /// Builds a key from the runtime class name, for example BuffIncreaseHP_Handler, or
        /// BuffIncreaseHP_Handler_2 for index 2.
        /// </summary>
        protected string DescKey(int? index = null)
        {
            string classname = GetType().Name;
            if (!index.HasValue)
            {
                return classname;
            }
            else
            {
                return string.Format("{0}_{1}", classname, index.Value);
            }
        }

        /// <summary>
        /// Reads the column named by LocalizeUtil.Suffix from the weapon_buff row with this id,
        /// with single quotes in the key doubled so it forms one SQL string literal. Returns empty
        /// when no database is active, no row matches or the value is NULL.
        /// </summary>
        protected string DescFormat(string key)
        {
            string ret = string.Empty;
            if(DbUtil.active != null)
            {
                string column = LocalizeUtil.Suffix;

                var sqlquery = "select " + column + " from weapon_buff where id = '" + (key ?? string.Empty).Replace("'", "''") + "'";
                DbUtil.active.Read(sqlquery, (reader) =>
                {
                    if(!reader.IsDBNull(0))
                        ret = reader.GetString(0);
                });
            }
            return ret;
        }

        protected UnitPropBoost CreateBoost(float value)
        {
            // Uses Owner's unit and icon, so Owner must be set.
            UnitPropBoost boost = UnitPropBoost.Create(Owner.UC, value, true);
            boost.Icon = Owner.Icon;
            return boost;
        }
        /// <summary>
        /// _timer holds the tween value at the last Tick, and _interval holds the time gathered
        /// since the last OnInterval.
        /// </summary>
        protected float _timer = 0f;
        protected float _interval = 0f;
        public void ResetTimer()
        {
            _timer = 0f;
            _interval = 0f;
        }

        /// <summary>
        /// Adds the tween's progress since the previous update to _interval and fires at most one
        /// OnInterval per update, carrying the remainder forward. With an interval of 0.5 and
        /// updates at 0.3 and 0.6, one interval fires at 0.6 with 0.1 left over.
        /// </summary>
        void Tick(float val)
        {
            float dt = val - _timer;
            _interval += dt;
            if(_interval >= DamageInterval)
            {
                _interval -= DamageInterval;
                OnInterval();
            }
            // At or past Duration it detaches through Parent.RemoveBuff, which calls EndBuff, or
            // calls EndBuff directly when no Parent is set.
            if(val >= Duration)
            {
                if(Parent != null)
                    Parent.RemoveBuff(this);
                else
                    EndBuff();
            }
            _timer = val;
        }

        public float Timer
        {
            get
            {
                return _timer;
            }
        }
    }
}
