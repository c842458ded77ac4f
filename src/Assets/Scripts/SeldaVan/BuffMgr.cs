/*
 * Keeps the list of buffs active on one unit, reached through the parent UnitController, and
 * drives their visuals and side effects. AddBuff rejects repeats and immune types, evicts the
 * oldest buff with the same ID once the stack limit is reached, spawns an effect object, starts
 * the buff and lays out the icons. RemoveBuff ends a buff, tears down its effect and recomputes
 * the freeze from the remaining ICE and COLD buffs. Timed buffs also end themselves when
 * BuffProperties.Tick calls back RemoveBuff on their Parent. Update shows a pooled HP bar for five
 * seconds after any HP change and clears all buffs once the unit dies, while a separate
 * reference-counted dictionary holds named effects that callers add and remove.
 */
using Mivador;
using SCB;
using NorviLor;
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

namespace SeldaVan
{
    [RequireComponent(typeof(BuffSound))]
    public class BuffMgr : MonoBehaviour
    {
        /// <summary>
        /// BLEED through COLD are consecutive from 0, and UpdateLayout uses each of these values as
        /// a bit position. OTHER is the fallback type for unrecognised names.
        /// </summary>
        public enum BuffEnum
        {
            BLEED = 0,
            FIRE,
            ICE,
            POISON,
            STUN,
            ELECTRICITY,
            OIL,
            COLD,
            OTHER = 1024,
        }

        /// <summary>
        /// The returned capitalised name is the prefab file AddBuff loads from
        /// Resources/VisualEffect/Buff, for example FIRE gives "Fire". OTHER gets an empty string.
        /// </summary>
        public static string BuffEnum2String(BuffEnum buffType)
        {
            string s = "";
            switch (buffType)
            {
                case BuffEnum.BLEED:
                    s = "Bleed";
                    break;
                case BuffEnum.COLD:
                    s = "Cold";
                    break;                
                case BuffEnum.ELECTRICITY:
                    s = "Electricity";
                    break;
                case BuffEnum.FIRE:
                    s = "Fire";
                    break;
                case BuffEnum.ICE:
                    s = "Ice";
                    break;
                case BuffEnum.OIL:
                    s = "Oil";
                    break;
                case BuffEnum.POISON:
                    s = "Poison";
                    break;
                case BuffEnum.STUN:
                    s = "Stun";
                    break;
            }
            return s;
        }

        /// <summary>
        /// Lower-cases the input before matching, so "FIRE" and "Fire" both give FIRE. Null or
        /// unknown names such as "Frost" give OTHER.
        /// </summary>
        public static BuffEnum BuffString2Enum(string buffname)
        {
            BuffEnum buffType = BuffEnum.OTHER;
            if(buffname == null)
            {
                return buffType;
            }

            buffname = buffname.ToLower();
            switch (buffname)
            {
                case "bleed":
                    buffType = BuffEnum.BLEED;
                    break;
                case "cold":
                    buffType = BuffEnum.COLD;
                    break;
                case "electricity":
                    buffType = BuffEnum.ELECTRICITY;
                    break;
                case "fire":
                    buffType = BuffEnum.FIRE;
                    break;
                case "ice":
                    buffType = BuffEnum.ICE;
                    break;
                case "oil":
                    buffType = BuffEnum.OIL;
                    break;
                case "poison":
                    buffType = BuffEnum.POISON;
                    break;
                case "stun":
                    buffType = BuffEnum.STUN;
                    break;
            }
            return buffType;
        }

        

        /// <summary>
        /// Each known type passes its fixed text and the current LocalizeUtil.Suffix to
        /// LocalizeUtil.GetLocalized. OTHER returns an empty string without any lookup.
        /// </summary>
        public static string BuffTypeLocalizeName(BuffEnum buffType)
        {
            switch (buffType)
            {
                case BuffEnum.BLEED:
                    return LocalizeUtil.GetLocalized("localization", LocalizeUtil.Suffix, "cn", "出血");
                case BuffEnum.COLD:
                    return LocalizeUtil.GetLocalized("localization", LocalizeUtil.Suffix, "cn", "冰");         
                case BuffEnum.ELECTRICITY:
                    return LocalizeUtil.GetLocalized("localization", LocalizeUtil.Suffix, "cn", "电击");
                case BuffEnum.FIRE:
                    return LocalizeUtil.GetLocalized("localization", LocalizeUtil.Suffix, "cn", "燃烧");
                case BuffEnum.ICE:
                    return LocalizeUtil.GetLocalized("localization", LocalizeUtil.Suffix, "cn", "冰冻");
                case BuffEnum.OIL:
                    return LocalizeUtil.GetLocalized("localization", LocalizeUtil.Suffix, "cn", "油");
                case BuffEnum.POISON:
                    return LocalizeUtil.GetLocalized("localization", LocalizeUtil.Suffix, "cn", "毒");
                case BuffEnum.STUN:
                    return LocalizeUtil.GetLocalized("localization", LocalizeUtil.Suffix, "cn", "眩晕");
                default:
                    return string.Empty;
            }
        }

        /// <summary>
        /// Only read in Start, where enemy-layer units with this flag set get a pooled HP bar.
        /// </summary>
        public bool ShowHPUI = true;
        /// <summary>
        /// Copied to the bar's UIUnitHP offset in Start. HPSize becomes the bar's RectTransform
        /// sizeDelta at the same point.
        /// </summary>
        public Vector3 HP_Offset = new Vector3(0, -0.2f, 0);
        public Vector2 HPSize = new Vector2(0.5f, 0.06f);

        private static GameObject PrefabUIHP;

        /// <summary>
        /// Raised with the buff's type after it is added or removed. They are not raised when
        /// AddBuff rejects a buff or when RemoveAllBuff clears the list.
        /// </summary>
        public event Action<BuffEnum> OnBuffAdded;
        public event Action<BuffEnum> OnBuffRemoved;


        public static GameObject PrefabDefaultIceSpawn;
        /// <summary>
        /// Pooled bar taken from the WorldSpaceCanvas cache in Start and returned to it in
        /// OnDestroy. It stays null when the unit gets no bar.
        /// </summary>
        public GameObject GameobjectUIHP;
        public GameObject prefabIceSpawn;
        public GameObject PrefabBuff;

        /// <summary>
        /// Filled in Awake from this object or one of its parents.
        /// </summary>
        [HideInInspector]
        public UnitController UC;
        /// <summary>
        /// Optional anchor for the HP bar; when unset, this object's own transform is followed.
        /// </summary>
        [SerializeField]
        private Transform uiFollower;

        public Transform FollowPivot
        {
            get
            {
                return uiFollower;
            }
        }

        /// <summary>
        /// True when uiFollower is assigned, through Unity's object-to-bool conversion.
        /// </summary>
        public bool CustomPivot
        {
            get
            {
                return uiFollower;
            }
        }

        public Vector3 FollowPos
        {
            get
            {
                if(!uiFollower)
                    return transform.position;
                return uiFollower.position;
            }
        }

        /// <summary>
        /// Five-second timer started each time the bar is shown; its OnFinish, subscribed in Start,
        /// hides the bar again.
        /// </summary>
        private SCBEase _hpEase = new SCBEase();
        /// <summary>
        /// HP recorded at the last bar refresh; Update compares the live HP against it to detect
        /// damage or healing.
        /// </summary>
        private int _lastHP;
        /// <summary>
        /// Active buffs in the order they were added. The first match found by a HasBuffType
        /// overload is therefore the oldest, which is the one AddBuff evicts.
        /// </summary>
        protected List<BuffItem> _ListBuff = new List<BuffItem>();
        /// <summary>
        /// Types listed here are refused by AddBuff before any other check.
        /// </summary>
        public List<BuffEnum> Immune = new List<BuffEnum>();
        /// <summary>
        /// Pairs a buff with its effect object. Icon stays null when the type has no animation name
        /// or when no prefab with that name exists.
        /// </summary>
        protected class BuffItem
        {
            public GameObject Icon;
            public IBuff Buff;
        }

        /// <summary>
        /// Cancelling first keeps OnFinish from touching the bar after destruction. The bar then
        /// goes back to the cache under the same key it was taken with, but only in play mode.
        /// </summary>
        void OnDestroy()
        {
            _hpEase.Cancel();
            if (GameobjectUIHP != null && Application.isPlaying)
            {                
                CurrentBaseT<WorldSpaceCanvas>.current.CacheObject("UI/UnitHP", GameobjectUIHP);
            }
        }

        /// <summary>
        /// Adds BuffSound at runtime when the object lacks it, alongside the RequireComponent
        /// attribute.
        /// </summary>
        void Awake()
        {
            UC = GetComponentInParent<UnitController>();
            if (!GetComponent<BuffSound>())
            {
                gameObject.AddComponent<BuffSound>();
            }
        }

        // Use this for initialization
        void Start()
        {

            // Subscribing once here means every later StartEasing hides the bar when it runs out.
            if (UC != null)
            {
                _lastHP = UC.CurrentHP;
                _hpEase.OnFinish += () =>
                {
                    if(GameobjectUIHP)
                        GameobjectUIHP.SetActive(false);
                };
            }


            // Only units on the EnemyUnit layer get a bar, and only while a WorldSpaceCanvas is
            // current. The bar starts hidden until HP first changes.
            if (UC != null && ShowHPUI && UC.gameObject.layer == LayerMask.NameToLayer("EnemyUnit")
                && CurrentBaseT<WorldSpaceCanvas>.current != null)
            {
                var go = CurrentBaseT<WorldSpaceCanvas>.current.GetCachedObject("UI/UnitHP");                
                var hp = go.GetComponent<UIUnitHP>();
                if(hp != null)
                {
                    hp.UC = GetComponentInParent<UnitController>();
                    hp.Offset = HP_Offset;
                    hp.Follow = uiFollower ? uiFollower : transform;
                    hp.GetComponent<RectTransform>().sizeDelta = HPSize;
                }

                GameobjectUIHP = go;
                GameobjectUIHP.SetActive(false);
            }            
        }

        // Update is called once per frame
        void Update()
        {
            if (UC == null)
            {
                return;
            }
                 
            // Any HP change, up or down, reshows the bar and restarts its timer. ShowHpBar stores
            // the new HP, so this fires once per change rather than every frame.
            if (_lastHP != UC.CurrentHP)
            {
                ShowHpBar(true);
            }

            // A dead unit loses every buff at once, which also resets the freeze to zero.
            if(!UC.Alive && _ListBuff.Count > 0)
            {
                RemoveAllBuff();
            }
        }

        /// <summary>
        /// Cancelling before restarting lets each new hit extend the display instead of the older
        /// timer hiding the bar early. Hiding leaves the timer stopped, and both paths record the
        /// current HP.
        /// </summary>
        private void ShowHpBar(bool show)
        {
            _hpEase.Cancel();
            if (GameobjectUIHP)
            {
                GameobjectUIHP.SetActive(show);                
            }
                
            if(show)
                _hpEase.StartEasing(5, SCBEase.EaseType.linear);
            _lastHP = UC.CurrentHP;
        }

        /// <summary>
        /// Guarded because ShowHpBar reads UC.CurrentHP.
        /// </summary>
        public void HideHpBar()
        {
            if (UC)
                ShowHpBar(false);
        }

        /// <summary>
        /// Counts buffs of one type and returns the oldest of them through firstBuf. For example,
        /// two COLD buffs give a count of 2 and the one added first.
        /// </summary>
        public int HasBuffType(BuffEnum buffType, out IBuff firstBuf)
        {
            firstBuf = null;
            int count = 0;
            for (int i = 0; i < _ListBuff.Count; i++)
            {
                if (_ListBuff[i].Buff.BuffType == buffType)
                {
                    if(firstBuf == null)
                    {
                        firstBuf = _ListBuff[i].Buff;
                    }              
                    count++;
                }
            }
            return count;
        }

        /// <summary>
        /// Deferred LINQ query: the filtering runs over _ListBuff when the result is enumerated,
        /// not when GetBuffs is called.
        /// </summary>
        public IEnumerable<IBuff> GetBuffs(BuffEnum buffType)
        {
            return _ListBuff.Select(m=>m.Buff).Where(m=>m.BuffType == buffType);
        }

        public int HasBuffType(BuffEnum buffType)
        {
            IBuff buff;
            return HasBuffType(buffType, out buff);
        }

        /// <summary>
        /// Matches by BuffID rather than type, so buffs of one type with different IDs are counted
        /// apart. A null buff or an empty ID counts as 0.
        /// </summary>
        public int HasBuffType(IBuff buff, out IBuff firstBuf)
        {
            firstBuf = null;
            if (buff == null || string.IsNullOrEmpty(buff.BuffID))
            {
                return 0;
            }
            int i;
            int count = 0;
            for (i = 0; i < _ListBuff.Count; i++)
            {
                if (_ListBuff[i].Buff.BuffID == buff.BuffID)
                {
                    if (firstBuf == null)
                    {
                        firstBuf = _ListBuff[i].Buff;
                    }
                    count++;
                }
            }
            return count;
        }

        public int HasBuffType(IBuff buff)
        {
            IBuff tmp;
            return HasBuffType(buff, out tmp);
        }
        
        public int BuffCount()
        {
            return _ListBuff.Count;
        }

        /// <summary>
        /// Loads Resources/VisualEffect/Buff/&lt;effectName&gt; and instantiates it, returning null
        /// when no such prefab exists.
        /// </summary>
        GameObject _CreateBuffEffectFromResource(string effectName)
        {
            UnityEngine.Object prefab = Resources.Load("VisualEffect/Buff/" + effectName);
            GameObject ret = null;
            if(prefab != null)
            {
                ret = Instantiate(prefab) as GameObject;
            }
            return ret;
        }

        /// <summary>
        /// Rejects null, the same instance already listed, and immune types. It then makes room
        /// within the per-ID stack limit, creates the effect, starts the buff and applies the ICE,
        /// STUN and COLD side effects.
        /// </summary>
        public void AddBuff(IBuff buff)
        {
            if(buff == null || FindBuff(buff) != null || Immune.FindIndex(e=> e == buff.BuffType) >= 0)
            {
                return;
            }

            IBuff _1stBuff;
            int buffCount = HasBuffType(buff, out _1stBuff);
            // MaxBuffCount below 1 counts as 1. With a limit of 1 and one buff of that ID already
            // present, the old buff is removed and the new one takes its place.
            if (buffCount >= Mathf.Max(buff.MaxBuffCount,1))
            {
                if (_1stBuff == null)
                    return;
                else
                    RemoveBuff(_1stBuff);
            }
            
            // Parent is set before StartBuff so that Tick can call RemoveBuff on this manager when
            // Duration runs out.
            BuffItem item = new BuffItem();
            item.Buff = buff;
            item.Buff.Parent = this;            

            // Only BLEED, FIRE, ICE, POISON and STUN have animation names, so only those types get
            // an effect object.
            string iceAnimName = BuffAnimName(buff);
            if (!string.IsNullOrEmpty(iceAnimName))
            {
                // The prefab is chosen by the capitalised type name from BuffEnum2String, not by
                // the animation name.
                item.Icon = _CreateBuffEffectFromResource(BuffEnum2String(item.Buff.BuffType));
                // Destroyed one second after Duration, whether or not RemoveBuff runs; a 3-second
                // buff gives 4 seconds. No timed destroy is scheduled when Duration is zero or
                // less.
                float? time = (buff as BuffProperties).Duration;
                if (time != null && time > 0)
                {
                    Destroy(item.Icon, time.Value + 1);
                }
                // FIRE and POISON effects keep their prefab's own animation. Every other type sets
                // its Spine animation to the name from BuffAnimName.
                switch (item.Buff.BuffType)
                {
                    case BuffEnum.FIRE:
                        break;
                    case BuffEnum.POISON:
                        break;
                    default:
                        item.Icon.GetComponent<Spine.Unity.SkeletonAnimation>().AnimationName = iceAnimName;
                        break;
                }
                
                // Attached at this manager's origin, with SpaceArrangement set to an order offset
                // of 1 against the unit and to update every frame.
                item.Icon.transform.parent = this.transform;
                item.Icon.transform.localPosition = Vector3.zero;
                SpaceArrangement sa = item.Icon.GetComponentInChildren<SpaceArrangement>();
                if(sa == null)
                    sa = item.Icon.AddComponent<SpaceArrangement>();
                sa.OrderOffset = 1;
                sa.Owner = UC.gameObject;
                sa.UpdateEveryFrame = true;
            }            

            buff.StartBuff();
            _ListBuff.Add(item);

            UpdateLayout();

            // QTE and freeze both act on the Spine animation, so they are skipped for units
            // without one.
            if(UC != null && UC.ActionMgr != null && UC.ActionMgr.SpineAnim != null)
            {
                // ICE freezes fully. COLD freezes by a third per COLD buff while no ICE is
                // present, so two COLD buffs give Freeze(0.67) and the animation runs at 0.33
                // speed.
                if (buff.BuffType == BuffEnum.ICE || buff.BuffType == BuffEnum.STUN)
                {
                    EnableQte(item);
                }
                if(buff.BuffType == BuffEnum.ICE)
                {
                    Freeze(1);
                }
                else if(buff.BuffType == BuffEnum.COLD && HasBuffType(BuffEnum.ICE) == 0)
                {     
                    int coldBuffCount = HasBuffType(BuffEnum.COLD);
                    Freeze(coldBuffCount / (float)3);
                }
                
            }

            // Elite units take STUN at half damage and half duration. The tween was already
            // started with the full Duration, but Tick checks the halved value, so the buff ends
            // at half its time.
            if (buff.BuffType == BuffEnum.STUN && UC != null && UC.Elite)
            {
                buff.AdjustEffect(0.5f);
            }
            OnBuffAdded?.Invoke(buff.BuffType);
        }

        

        /// <summary>
        /// Clamps to 0..1 and drives both the ice tint (up to 0.72) and the Spine time scale. For
        /// example, 0.5 gives a tint of 0.36 and half-speed animation, while 0 restores normal
        /// speed.
        /// </summary>
        void Freeze(float value)
        {
            float v = Mathf.Clamp01(value);
            UC.ActionMgr.SpineAnim.SetIceEffect(0.72f * v);
            UC.ActionMgr.SpineAnim.timeScale = 1 - v;
        }

        /// <summary>
        /// Adds 0.3 per COLD buff with no cap applied here, so four COLD buffs give 1.2.
        /// </summary>
        public float SlowDownRatio()
        {
            return HasBuffType(BuffEnum.COLD) * 0.3f;
        }

        /// <summary>
        /// Calls ResetTimer on each buff with this ID; a null or empty ID does nothing.
        /// </summary>
        public void ResetBuffTimer(string buffID)
        {
            if (string.IsNullOrEmpty(buffID))
            {
                return;
            }

            for (int i = _ListBuff.Count - 1; i >= 0; --i)
            {
                if (_ListBuff[i].Buff.BuffID == buffID)
                {
                    _ListBuff[i].Buff.ResetTimer();
                }
            }
        }

        public void RemoveBuff(string buffID)
        {
            if (string.IsNullOrEmpty(buffID))
            {
                return;
            }

            // Walks backwards because RemoveBuff(IBuff) deletes from _ListBuff during the loop.
            for (int i = _ListBuff.Count - 1; i >= 0; --i)
            {
                if (_ListBuff[i].Buff.BuffID == buffID)
                {
                    RemoveBuff(_ListBuff[i].Buff);
                }
            }
        }

        public void RemoveBuff(BuffEnum buffType)
        {
            for(int i = _ListBuff.Count - 1; i >=0 ; --i)
            {
                if(_ListBuff[i].Buff.BuffType == buffType)
                {
                    RemoveBuff(_ListBuff[i].Buff);
                }
            }
        }

        /// <summary>
        /// Ends the buff, tears down its effect and removes it from the list. The freeze is then
        /// recomputed from what remains: any ICE keeps a full freeze, otherwise a third per COLD
        /// buff, so with none left Freeze(0) restores normal speed.
        /// </summary>
        public void RemoveBuff(IBuff buff)
        {
            BuffItem item = FindBuff(buff);
            if (item == null)
            {
                return;
            }

            item.Buff.EndBuff();
            if (item.Icon != null)
            {
                BuffEnum buffType = item.Buff.BuffType;
                // 燃烧持续的伤害效果没那么快结束，所以由粒子系统支持
                if (buffType == BuffEnum.FIRE || buffType == BuffEnum.POISON)
                {
                    // The object itself is left in place. It is destroyed by the delayed Destroy
                    // that AddBuff scheduled when Duration was positive.
                    var ps = item.Icon.GetComponent<ParticleSystem>();
                    if(ps != null)
                        ps.Stop();
                }
                else
                {
                    Destroy(item.Icon);
                }
            }
            _ListBuff.Remove(item);

            // Relayout lets another buff of the same type, previously hidden as a duplicate, show
            // its effect.
            UpdateLayout();

            if (UC != null && UC.ActionMgr != null && UC.ActionMgr.SpineAnim != null)
            {
                if(HasBuffType(BuffEnum.ICE) > 0)
                {
                    Freeze(1);
                }
                else
                {         
                    int coldBuffCount = HasBuffType(BuffEnum.COLD);
                    Freeze(coldBuffCount / (float)3);
                }
            }

            OnBuffRemoved?.Invoke(item.Buff.BuffType);
        }

        /// <summary>
        /// Unlike RemoveBuff, this destroys FIRE and POISON effects at once and raises no
        /// OnBuffRemoved events. It resets the freeze straight to 0.
        /// </summary>
        public void RemoveAllBuff()
        {
            foreach (var item in _ListBuff)
            {
                item.Buff.EndBuff();
                if (item.Icon != null)
                {
                    Destroy(item.Icon);
                }
            }
            _ListBuff.Clear();


            UpdateLayout();

            if (UC != null && UC.ActionMgr != null && UC.ActionMgr.SpineAnim != null)
            {
                Freeze(0);
            }
        }

        /// <summary>
        /// Kept between calls so each layout reuses the same list; it holds the items shown by the
        /// latest layout.
        /// </summary>
        List<BuffItem> _listUpdateLayout;

        /// <summary>
        /// Shows only the first-added buff of each type and hides the effects of later duplicates.
        /// Visible FIRE and POISON effects are moved to the unit's world position, and the other
        /// effects to this manager's local origin.
        /// </summary>
        void UpdateLayout()
        {
            if (_listUpdateLayout == null)
            {
                _listUpdateLayout = new List<BuffItem>(12);
            }


            _listUpdateLayout.Clear();

            // MagicInt是用int型的bit位表示BuffEnum组合， 如第0位置1， 代表
            // BuffManager列表中已有了的 BLEED Buff
            int MagicInt = 0;
            int rowBuffCount = 0;
            foreach (var item in _ListBuff)
            {
                // Worked example: for a list [ICE, FIRE, ICE], ICE sets bit 0b100 and is shown,
                // and FIRE sets 0b10 and is shown. The second ICE finds its bit already set, so
                // its icon is hidden.
                var buffIndex = (1 << (int)item.Buff.BuffType);

                bool showBuff = false;

                // 两个同类型的Buff，只显示一个
                if ((buffIndex & MagicInt) == 0)
                {
                    MagicInt |= buffIndex;
                    _listUpdateLayout.Add(item);
                    showBuff = true;
                }

                if (item.Icon != null)
                {
                    item.Icon.SetActive(showBuff);
                }

                switch (item.Buff.BuffType)
                {
                    case BuffEnum.FIRE:
                        break;
                    case BuffEnum.POISON:
                        break;
                    default:
                        // Counts every buff other than FIRE and POISON, duplicates included.
                        rowBuffCount++;
                        break;
                }

            }

            float interval = 0.15f;
            int count = rowBuffCount;
            Vector3 pos = Vector3.zero;
            if(count % 2 == 0)
            {
                pos.x -= (count / 2 - 0.5f) * interval;
            }
            else
            {
                pos.x -= (count / 2) * interval;
            }
            _listUpdateLayout.ForEach(e =>
            {
                if (e.Icon != null && e.Icon.activeSelf)
                {
                    switch (e.Buff.BuffType)
                    {
                        case BuffEnum.FIRE:
                            {
                                e.Icon.transform.position = UC.gameObject.transform.position;
                                break;
                            }
                        case BuffEnum.POISON:
                            {
                                e.Icon.transform.position = UC.gameObject.transform.position;
                                break;
                            }

                        default:
                            e.Icon.transform.localPosition = Vector3.zero;
                            pos.x += interval;
                            break;
                    }
                }
            });
        }

        /// <summary>
        /// Matches by reference, so a ShallowCopy of a listed buff is not found and counts as a new
        /// buff.
        /// </summary>
        BuffItem FindBuff(IBuff buff)
        {
            BuffItem ret = null;
            foreach (var item in _ListBuff)
            {
                if (item.Buff == buff)
                {
                    ret = item;
                    break;
                }
            }
            return ret;
        }

        /// <summary>
        /// COLD, ELECTRICITY, OIL and OTHER return empty, which makes AddBuff skip creating an
        /// effect for them.
        /// </summary>
        string BuffAnimName(IBuff buff)
        {
            string animName = string.Empty;

            if (buff == null)
            {
                return animName;
            }

            switch (buff.BuffType)
            {
                case BuffEnum.BLEED:
                    animName = "bleed";
                    break;
                case BuffEnum.FIRE:
                    animName = "fire";
                    break;
                case BuffEnum.ICE:
                    animName = "ice";
                    break;
                case BuffEnum.POISON:
                    animName = "poison";
                    break;
                case BuffEnum.STUN:
                    animName = "stun";
                    break;
            }
            return animName;
        }

        /// <summary>
        /// Returns null for unknown names instead of throwing.
        /// </summary>
        public GameObject GetBuffVisualEffect(string name)
        {
            if (!_ve.ContainsKey(name))
                return null;
            return _ve[name];
        }
        /// <summary>
        /// 查询buff需要的特效，是否已经制作出来
        /// </summary>
        /// <param name="name"></param>
        /// <returns></returns>
        public bool HasBuffVisualEffect(string name)
        {
            return _ve.ContainsKey(name);
        }
        /// <summary>
        /// 制作buff需要的特效
        /// </summary>
        /// <param name="name"></param>
        public void AddBuffVisualEffect(string name)
        {
            if (string.IsNullOrEmpty(name))
                return;
            // A repeat request for the same name only raises the count, and the existing object is
            // shared.
            if (_ve.ContainsKey(name))
            {
                _ve.IncreaseReferenceCount(name);
                return;
            }

            // Loaded from Resources/BuffVisualEffect/<name> and attached at the unit's origin
            // rather than this manager's.
            GameObject ve = GameObject.Instantiate(Resources.Load("BuffVisualEffect/" + name) as GameObject);
            _ve[name] = ve;
            ve.transform.SetParent(this.UC.gameObject.transform);
            ve.transform.localPosition = Vector3.zero;
        }
        /// <summary>
        /// 当不需要时，移除某buff的特效
        /// </summary>
        /// <param name="name"></param>
        public void RemoveBuffVisualEffect(string name)
        {
            // Any exception from DecreaseReferenceCount is logged instead of reaching the caller;
            // a null or empty name is ignored.
            try
            {
                if (!string.IsNullOrEmpty(name))
                    _ve.DecreaseReferenceCount(name);
            }
            catch (Exception ex)
            {
                Debug.LogException(ex);
            }
        }
        /// <summary>
        /// The callback given here receives an entry's key and object. It does nothing if the
        /// object is already destroyed, enables a GameObjectAutoDestroy when the object has one,
        /// and otherwise destroys the object.
        /// </summary>
        private Mivador.RcDictionary<string, GameObject> _ve = new Mivador.RcDictionary<string, GameObject>(null, (key, value) => {
            if (!value) return;
            var vau = value.GetComponent<GameObjectAutoDestroy>();
            if(vau != null)
            {
                vau.enabled = true;
            }
            else
                Destroy(value);
        });

        /// <summary>
        /// Acts only for the unit the camera follows, handing the buff to a PlayerQTE on its effect
        /// object when one is present.
        /// </summary>
        void EnableQte(BuffItem item)
        {
            if (CameraFollower.active.gameObject != UC.gameObject)
                return;
            PlayerQTE qte = item.Icon.GetComponent<PlayerQTE>();
            if (qte)
            {
                qte.Buff = item.Buff as BuffProperties;
            }
        }

    }
}
