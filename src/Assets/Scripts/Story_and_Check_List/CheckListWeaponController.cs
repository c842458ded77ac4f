/*
 * Builds the weapon check list for the local player's current weapon. This happens on each
 * weapon-change message, or once at start in the first safehouse rooms. It removes the shown rows
 * and, if the category may be shown, adds one row per tip, locking tips whose skill the player
 * lacks. PickupList is static, so categories already shown are shared by every instance until
 * Start clears the list in the safehouse.
 */
using Mivador;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using SeldaVan;
using NorviLor;
using UnitSpawn;

public class CheckListWeaponController : CheckListController
{
	[Header("各武器清单数据")]
	public List<CheckListAssets_Weapon> CheckListWeaponDatas = new List<CheckListAssets_Weapon>();

	private UnitController uc_player;

	private CheckListData_Weapon.WeaponCategory current_category;

	/// <summary>
	/// Categories whose list has already been loaded. Outside the safehouse and debug mode, a
	/// listed category is not shown again.
	/// </summary>
	private static List<CheckListData_Weapon.WeaponCategory> PickupList = new List<CheckListData_Weapon.WeaponCategory>();

	/// <summary>
	/// DebugMode and the two safehouse rooms allow the list. Tutorial rooms and "zzz" areas refuse
	/// it. Anywhere else, it is allowed only when the category is not yet in PickupList, so an
	/// empty list allows any category.
	/// </summary>
	public bool CheckWeaponListStatus(CheckListData_Weapon.WeaponCategory weapon_category)
	{
		if (DebugMode)
		{
			return true;
		}
		if (LordeTo.Area.Current != null)
		{
			if (LordeTo.Area.Current.name == "room_safehouse_lv01" || LordeTo.Area.Current.name == "room_safehouse_lv01_1")
			{
				return true;
			}
			if (LordeTo.Area.Current.name.Contains("tutorial") && LordeTo.Area.Current.name.Contains("room"))
			{
				return false;
			}
			if (LordeTo.Area.Current.name.Contains("zzz"))
			{
				return false;
			}
		}
		if (PickupList.Count == 0)
		{
			return true;
		}
		for (int i = 0; i < PickupList.Count; i++)
		{
			if (PickupList[i] == weapon_category)
			{
				return false;
			}
		}
		return true;
	}

	public bool CheckWeaponListStatus(string category_name)
	{
		return CheckWeaponListStatus(CheckListData_Weapon.GetWeaponCategory(category_name));
	}

	public IEnumerator LoadWeaponCheckList(string weapon_category_name)
	{
		CheckListData_Weapon.WeaponCategory category = CheckListData_Weapon.GetWeaponCategory(weapon_category_name);
		// Unknown names and the category already loaded end the coroutine without adding rows.
		if (category == CheckListData_Weapon.WeaponCategory.None || category == current_category)
		{
			yield break;
		}
		current_category = category;
		// The category is recorded before the asset lookup, so it counts as shown even if no rows
		// are added afterwards.
		if (!PickupList.Contains(category))
		{
			PickupList.Add(CheckListData_Weapon.GetWeaponCategory(weapon_category_name));
		}
		if (CheckListWeaponDatas == null)
		{
			yield break;
		}
		CheckListAssets_Weapon check_list_weapon_data = null;
		for (int i = 0; i < CheckListWeaponDatas.Count; i++)
		{
			if (CheckListWeaponDatas[i].WeaponCategory == category)
			{
				check_list_weapon_data = CheckListWeaponDatas[i];
				break;
			}
		}
		if (uc_player == null)
		{
			if (UnitMgr.shared != null && GameNetWorkMgr.shared != null)
			{
				uc_player = UnitMgr.shared.GetUnit(GameNetWorkMgr.shared.ClientIndex).GetComponent<UnitController>();
			}
			if (uc_player == null)
			{
				yield break;
			}
		}
		IList<IPassiveSkill> skill_list = uc_player.ThePassiveSkillMgr.AllSkills();
		for (int j = 0; j < check_list_weapon_data.Tips.Count; j++)
		{
			// A tip is enabled when its SkillID is empty or equals the ID of any passive skill the
			// player has. Otherwise it is added as a locked row carrying the lock text.
			bool enable = false;
			if (check_list_weapon_data.Tips[j].SkillID != string.Empty)
			{
				for (int k = 0; k < skill_list.Count; k++)
				{
					if (check_list_weapon_data.Tips[j].SkillID == skill_list[k].ID)
					{
						enable = true;
						break;
					}
				}
			}
			else
			{
				enable = true;
			}
			string tip_text = ((!enable) ? CheckListData_Weapon.GetLocalizedLockText() : CheckListData_Weapon.GetLocalizedTipText(check_list_weapon_data.Tips[j]));
			AddCheckListUnit(tip_text, CheckListUnits.Count, !enable);
			yield return new WaitForSeconds(IntervalDelay);
		}
		yield return new WaitForSeconds(AutoCompleteDelay);
		if (AutoComplete)
		{
			StartCoroutine(AutoCompleteCheckList());
		}
	}

	/// <summary>
	/// Waits while the game is paused. It drops the request if the player's current weapon is now
	/// of another category. Otherwise it removes the current rows and waits IntervalDelay per row,
	/// then reloads the list if allowed. Finally it restarts the delayed auto-removal with a delay
	/// of DelayAutoRemoveTime per unlocked row. For example, 3 unlocked and 2 locked rows at 2
	/// seconds give 6 seconds.
	/// </summary>
	private IEnumerator GenerateCheckList(CheckListData_Weapon.WeaponCategory target_category)
	{
		while (Time.timeScale == 0f)
		{
			yield return null;
		}
		if (uc_player != null && CheckListData_Weapon.GetWeaponCategory(uc_player.Weapons.CurWeapon().CategoryName) != target_category)
		{
			yield break;
		}
		// Counted before AutoRemoveCheckList runs, so the wait matches the rows present now.
		float cal_total_remove_time = (float)CheckListUnits.Count * IntervalDelay;
		yield return null;
		yield return StartCoroutine(AutoRemoveCheckList());
		yield return new WaitForSeconds(cal_total_remove_time);
		if (CheckWeaponListStatus(target_category))
		{
			yield return StartCoroutine(LoadWeaponCheckList(CheckListData_Weapon.GetWeaponName(target_category)));
		}
		if (current_delay_autoremove != null)
		{
			StopCoroutine(current_delay_autoremove);
		}
		float delay_time = 0f;
		for (int j = 0; j < CheckListUnits.Count; j++)
		{
			if (!CheckListUnits[j].IsLock)
			{
				delay_time += DelayAutoRemoveTime;
			}
		}
		current_delay_autoremove = AutoRemoveCheckListWithDelay(delay_time);
		StartCoroutine(current_delay_autoremove);
	}

	/// <summary>
	/// Message handler: w and l must both be boxed ints, with l used as the unit instance ID. The
	/// cached controller is replaced when that ID differs. An empty or unknown category name logs
	/// an error and builds nothing.
	/// </summary>
	public void OnChangeWeapon(object w = null, object l = null)
	{
		int? num = w as int?;
		int? num2 = l as int?;
		if (!num.HasValue || !num2.HasValue)
		{
			Debug.LogError("Generate CheckList Failed, Invalid Change Weapon Event Data");
			return;
		}
		if (uc_player == null || uc_player.UnitInstanceID != num2.Value)
		{
			GameObject unit = UnitMgr.shared.GetUnit(num2.Value);
			if (unit != null)
			{
				UnitController component = unit.GetComponent<UnitController>();
				if (component != null)
				{
					uc_player = component;
				}
			}
		}
		if (uc_player == null)
		{
			Debug.LogError("Generate CheckList Failed, No Player UnitController");
			return;
		}
		string categoryName = uc_player.Weapons.CurWeapon().CategoryName;
		CheckListData_Weapon.WeaponCategory weaponCategory = CheckListData_Weapon.GetWeaponCategory(categoryName);
		if (categoryName == string.Empty || weaponCategory == CheckListData_Weapon.WeaponCategory.None)
		{
			Debug.LogError("Generate CheckList Failed, Weapon Category Error");
		}
		else
		{
			StartCoroutine(GenerateCheckList(weaponCategory));
		}
	}

	protected override void OnEnable()
	{
		MessageCenter.shared.Register("SYSTEM_PLAYER_SET_WEAPON_INDEX", OnChangeWeapon);
		base.OnEnable();
	}

	protected override void OnDisable()
	{
		MessageCenter.shared.UnRegister("SYSTEM_PLAYER_SET_WEAPON_INDEX", OnChangeWeapon);
		base.OnDisable();
	}

	/// <summary>
	/// Polls each frame until the local client's unit has a UnitController, then waits 1.5 seconds.
	/// Only in the two safehouse rooms does it clear PickupList and build the list for the current
	/// weapon, falling back to SingleHandSword when the category is None.
	/// </summary>
	private IEnumerator Start()
	{
		while (uc_player == null)
		{
			if (UnitMgr.shared == null || GameNetWorkMgr.shared == null)
			{
				yield return null;
				continue;
			}
			GameObject unit = UnitMgr.shared.GetUnit(GameNetWorkMgr.shared.ClientIndex);
			if (unit != null)
			{
				UnitController component = unit.GetComponent<UnitController>();
				if (component != null)
				{
					uc_player = component;
				}
			}
			yield return null;
		}
		yield return new WaitForSeconds(1.5f);
		if (LordeTo.Area.Current == null)
		{
			yield break;
		}
		if (LordeTo.Area.Current.name != "room_safehouse_lv01" && LordeTo.Area.Current.name != "room_safehouse_lv01_1")
		{
			yield break;
		}
		PickupList.Clear();
		CheckListData_Weapon.WeaponCategory weaponCategory = CheckListData_Weapon.GetWeaponCategory(uc_player.Weapons.CurWeapon().CategoryName);
		if (weaponCategory != CheckListData_Weapon.WeaponCategory.None)
		{
			StartCoroutine(GenerateCheckList(weaponCategory));
		}
		else
		{
			StartCoroutine(GenerateCheckList(CheckListData_Weapon.WeaponCategory.SingleHandSword));
		}
	}
}
