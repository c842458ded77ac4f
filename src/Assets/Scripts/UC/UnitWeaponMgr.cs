/*
 * Keeps a unit's weapon slots: a list of real weapons, a selected index, and an optional virtual
 * dual-wield weapon built from two single-hand swords. Each path that changes the list runs
 * UpdateVirtualWeapons, directly or through Replace, so the virtual weapon, when present, sits at
 * index _weapons.Count in the combined list. Selection goes through SetCurrent, which deactivates
 * the old weapon before activating the new one and can switch the unit's action category. Changes
 * go out as network messages only for the unit this client controls.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Mivador;
using NorviLor;
using UnityEngine;

namespace SeldaVan
{
    /// <summary>
    /// 单位的武器栏
    /// 最多持有 MaxWeaponCount 把武器, 当前武器由 CurWeaponIndex 指定;
    /// 解锁双持后, 两把单手剑合成一把虚拟的双持武器, 排在真实武器之后
    /// </summary>
    public class UnitWeaponMgr
    {
        /// <summary>
        /// Only weapons whose CategoryName equals this can combine into the virtual dual-wield
        /// weapon.
        /// </summary>
        public const string SingleHandSwordCategory = "SingleHandSword";
        public const string DualWieldingCategory = "DualWielding";

        /// <summary>
        /// 双持蓄力击的最长蓄力时间 (1004)
        /// </summary>
        public static float DualWieldingHeavyAttack { get; set; } = 0.2f;

        /// <summary>
        /// 1101 双持时兼有拳的特性
        /// </summary>
        public static bool FistDualWield { get; set; }

        /// <summary>
        /// 1110 双持时兼有脚的特性
        /// </summary>
        public static bool FootDualWield { get; set; }

        /// <summary>
        /// Code below checks this before touching its transform or ActionMgr, so the list still
        /// works without a unit.
        /// </summary>
        public UnitController UC;

        /// <summary>
        /// Caps real weapons only; the virtual dual-wield weapon does not count against it.
        /// </summary>
        public int MaxWeaponCount = 2;

        /// <summary>
        /// 强力投掷的额外伤害与硬直 (由被动技能设置)
        /// </summary>
        public Func<int> PowerThrowDamage = () => 0;

        public Func<float> PowerThrowStun = () => 0;

        /// <summary>
        /// Real weapons in slot order; the order matters because the virtual weapon is rebuilt when
        /// it changes.
        /// </summary>
        private readonly List<IWeapon> _weapons = new List<IWeapon>();

        /// <summary>
        /// Non-null only while exactly two single-hand swords are held and dual wielding is
        /// unlocked.
        /// </summary>
        private WeaponDualWielding _dualWielding;

        /// <summary>
        /// 合成双持武器的两把单手剑
        /// </summary>
        private IWeapon[] _dualWieldingSources = new IWeapon[0];

        /// <summary>
        /// -1 means nothing selected; otherwise an index into AllWeaponsIncludeVirtualWeapons, so 2
        /// selects the dual-wield weapon.
        /// </summary>
        private int _curWeaponIndex = -1;

        public int CurWeaponIndex
        {
            get { return _curWeaponIndex; }
        }

        /// <summary>
        /// 当前武器为双持且带有拳/脚的特性
        /// </summary>
        public bool KarateDualWielding
        {
            get { return (FistDualWield || FootDualWield) && IsDualWieldingActive; }
        }

        private bool IsDualWieldingActive
        {
            // Sources have length 2 whenever the virtual weapon exists, so this holds exactly when
            // index 2 is selected.
            get { return _dualWielding != null && _curWeaponIndex == _dualWieldingSources.Length; }
        }

        protected void SendLocalMessage(string msg, object w, object l)
        {
            // Sends only when connected, the unit exists and its instance ID equals this client's
            // index.
            if (!Singleton<GameNetWorkMgr>.shared.IsConnected) return;
            if (!UC) return;
            if (Singleton<GameNetWorkMgr>.shared.ClientIndex != UC.UnitInstanceID) return;
            Share<MessageCenter>.shared.SendMessage(msg, w, l);
        }

        public IWeapon CurWeapon()
        {
            var all = AllWeaponsIncludeVirtualWeapons();
            return _curWeaponIndex >= 0 && _curWeaponIndex < all.Count ? all[_curWeaponIndex] : null;
        }

        public List<IWeapon> AllWeapons()
        {
            // Returns a copy, so callers can modify it without touching the slots.
            return new List<IWeapon>(_weapons);
        }

        public List<IWeapon> AllWeaponsIncludeVirtualWeapons()
        {
            var all = AllWeapons();
            if (_dualWielding != null)
            {
                all.Add(_dualWielding);
            }
            return all;
        }

        public int CurrentWeaponCount()
        {
            return _weapons.Count;
        }

        public bool IsCurrentWeaponKarate(string category)
        {
            var weapon = CurWeapon();
            if (weapon == null)
            {
                return false;
            }
            if (weapon.CategoryName == category)
            {
                return true;
            }
            // A category match wins first; otherwise Fist or Foot count only while dual wielding
            // is selected and the matching static flag is set.
            if (!IsDualWieldingActive)
            {
                return false;
            }
            return (category == "Fist" && FistDualWield) || (category == "Foot" && FootDualWield);
        }

        /// <summary>
        /// 添加武器
        /// index 为有效位置时替换该位置的武器 (旧武器掉在地上) 并切换过去;
        /// 否则加到末尾, 武器栏已满时替换当前武器
        /// </summary>
        public void AddWeapon(IWeapon weapon, int index = -1)
        {
            // Null or an already-held weapon is ignored, so no slot is ever duplicated.
            if (weapon == null || _weapons.Contains(weapon))
            {
                return;
            }

            weapon.Mgr = this;
            if (index < 0 || index >= _weapons.Count)
            {
                if (_weapons.Count < MaxWeaponCount)
                {
                    _weapons.Add(weapon);
                    UpdateVirtualWeapons();
                    if (_curWeaponIndex < 0)
                    {
                        // Only the first weapon is selected automatically, without switching the
                        // action category.
                        SetCurrent(0, false);
                    }
                    SendLocalMessage("SYSTEM_PLAYER_ADD_WEAPON", weapon, _weapons.Count - 1);
                    return;
                }
                // Full with no valid slot given: replace the selected slot clamped into real
                // slots, so with [A, B] and index 2 selected the new weapon replaces B.
                index = Mathf.Clamp(_curWeaponIndex, 0, _weapons.Count - 1);
            }

            // Replace clears the selection when that slot was selected, so SetCurrent below passes
            // its same-index check.
            var old = Replace(index, weapon);
            Drop(old);
            SetCurrent(index, true);
            SendLocalMessage("SYSTEM_PLAYER_INSERT_WEAPON", weapon, index);
        }

        /// <summary>
        /// 用 weapon 换下当前武器, 返回换下的武器 (由调用者处置)
        /// </summary>
        public IWeapon Exchange(IWeapon weapon)
        {
            if (weapon == null || _weapons.Contains(weapon))
            {
                return null;
            }
            if (_weapons.Count == 0)
            {
                AddWeapon(weapon);
                return null;
            }

            weapon.Mgr = this;
            var index = Mathf.Clamp(_curWeaponIndex, 0, _weapons.Count - 1);
            var old = Replace(index, weapon);
            // The old weapon is only told it was dropped; unlike AddWeapon it is not placed on the
            // ground, and the caller decides its fate.
            old.OnDropOff();

            var go = weapon.WeaponGameObject;
            if (go && UC)
            {
                go.SetActive(false);
                go.transform.SetParent(UC.transform);
            }

            SetCurrent(index, true);
            SendLocalMessage("SYSTEM_PLAYER_INSERT_WEAPON", weapon, index);
            return old;
        }

        /// <summary>
        /// 移除武器, destroy 为 false 时掉在地上
        /// </summary>
        public void RemoveWeapon(int index, bool destroy = false)
        {
            if (index < 0 || index >= _weapons.Count)
            {
                return;
            }

            var weapon = _weapons[index];
            // Removing either sword while dual wielding is selected also removes the current
            // weapon, because the virtual weapon is torn down.
            var wasCurrent = index == _curWeaponIndex || IsDualWieldingActive;
            if (wasCurrent)
            {
                CurWeapon()?.OnDeactive(UC);
                _curWeaponIndex = -1;
            }
            else if (index < _curWeaponIndex)
            {
                // Keeps the index on the same weapon: with [A, B, C] and C at 2, removing A moves
                // it to 1.
                _curWeaponIndex--;
            }

            _weapons.RemoveAt(index);
            if (destroy)
            {
                weapon.OnDropOff();
                if (weapon.WeaponGameObject)
                {
                    UnityEngine.Object.Destroy(weapon.WeaponGameObject);
                }
            }
            else
            {
                Drop(weapon);
            }

            UpdateVirtualWeapons();
            SendLocalMessage("SYSTEM_PLAYER_REMOVE_WEAPON", index, null);
            if (wasCurrent && _weapons.Count > 0)
            {
                // Selects the weapon that slid into the slot, or the last one: removing index 1 of
                // two selects 0.
                SetCurrent(Mathf.Min(index, _weapons.Count - 1), true);
            }
        }

        public IWeapon NextWeapon(bool activateAction)
        {
            UpdateVirtualWeapons();
            var count = AllWeaponsIncludeVirtualWeapons().Count;
            if (count > 0)
            {
                // Wraps over the combined list; from -1 it selects 0, and from index 2 of [A, B,
                // dual] it returns to 0.
                SetCurrent((_curWeaponIndex + 1) % count, activateAction);
            }
            return CurWeapon();
        }

        public IWeapon PreWeapon()
        {
            UpdateVirtualWeapons();
            var count = AllWeaponsIncludeVirtualWeapons().Count;
            if (count > 0)
            {
                // Adding count keeps the operand non-negative: from 0 with three entries it
                // selects 2.
                SetCurrent((_curWeaponIndex - 1 + count) % count, true);
            }
            return CurWeapon();
        }

        public void SetWeaponActive(int index)
        {
            UpdateVirtualWeapons();
            SetCurrent(index, true);
        }

        private void SetCurrent(int index, bool activateAction)
        {
            var all = AllWeaponsIncludeVirtualWeapons();
            if (index < 0 || index >= all.Count || index == _curWeaponIndex)
            {
                return;
            }

            // Must run before the index changes, because CurWeapon looks the weapon up by index.
            CurWeapon()?.OnDeactive(UC);
            _curWeaponIndex = index;
            var weapon = all[index];
            weapon.OnActive(UC);
            if (activateAction && UC && UC.ActionMgr)
            {
                UC.ActionMgr.ActivateActionCategoryByWeapon(weapon.CategoryName);
            }
            SendLocalMessage("SYSTEM_PLAYER_SET_WEAPON_INDEX", index, UC ? UC.UnitInstanceID : -1);
        }

        /// <summary>
        /// 把 index 处的武器换成 weapon, 返回旧武器
        /// </summary>
        private IWeapon Replace(int index, IWeapon weapon)
        {
            // Callers pass an index within _weapons; nothing is checked here.
            var old = _weapons[index];
            // Also clears the selection when dual wielding is selected, since changing either
            // sword invalidates the virtual weapon.
            if (index == _curWeaponIndex || IsDualWieldingActive)
            {
                CurWeapon()?.OnDeactive(UC);
                _curWeaponIndex = -1;
            }
            _weapons[index] = weapon;
            UpdateVirtualWeapons();
            return old;
        }

        /// <summary>
        /// 卸下武器并放回地面
        /// </summary>
        private void Drop(IWeapon weapon)
        {
            weapon.OnDropOff();
            var go = weapon.WeaponGameObject;
            if (!go)
            {
                return;
            }
            // Goes under the current area, or the scene root when none, at the unit's position,
            // then is shown.
            go.transform.SetParent(LordeTo.Area.Current ? LordeTo.Area.Current.transform : null);
            if (UC)
            {
                go.transform.position = UC.transform.position;
            }
            go.SetActive(true);
        }

        /// <summary>
        /// 持有两把单手剑且已解锁双持时, 合成虚拟的双持武器
        /// </summary>
        private void UpdateVirtualWeapons()
        {
            // Needs dual wielding unlocked (Percent above 0), exactly two real weapons, and both
            // single-hand swords.
            var canDualWield = WeaponDualWielding.Percent > 0 && _weapons.Count == 2
                && _weapons.All(m => m.CategoryName == SingleHandSwordCategory);
            // A virtual weapon built from the same swords in the same order is kept; swapping
            // their slots rebuilds it.
            if (_dualWielding != null && canDualWield && _dualWieldingSources.SequenceEqual(_weapons))
            {
                return;
            }

            // Read before teardown so a selected dual weapon can be reselected after rebuilding.
            var wasActive = IsDualWieldingActive;
            if (_dualWielding != null)
            {
                if (wasActive)
                {
                    _dualWielding.OnDeactive(UC);
                    _curWeaponIndex = -1;
                }
                UnityEngine.Object.Destroy(_dualWielding.gameObject);
                _dualWielding = null;
                _dualWieldingSources = new IWeapon[0];
            }

            if (canDualWield)
            {
                var go = new GameObject(DualWieldingCategory);
                go.SetActive(false);
                if (UC)
                {
                    go.transform.SetParent(UC.transform, false);
                }
                _dualWielding = go.AddComponent<WeaponDualWielding>();
                _dualWielding.WeaponCategoryName = DualWieldingCategory;
                // This static value, shared by every manager, is set to 0 only when unset, so
                // rebuilding does not reset it.
                if (!WeaponDualWielding.ExtraBuffCount.HasValue)
                {
                    WeaponDualWielding.ExtraBuffCount = 0;
                }
                _dualWielding.CombineSingleSwords2DualWielding(_weapons[0] as WeaponBase, _weapons[1] as WeaponBase);
                _dualWielding.Mgr = this;
                _dualWieldingSources = _weapons.ToArray();
            }

            if (wasActive)
            {
                // Reselects the rebuilt weapon at index 2, or falls back to slot 0 when dual
                // wielding no longer applies.
                SetCurrent(_dualWielding != null ? _weapons.Count : 0, true);
            }
        }
    }
}
