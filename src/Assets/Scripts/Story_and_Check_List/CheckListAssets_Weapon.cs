/*
 * Editor-created asset that pairs one weapon category with the ordered tips shown in that weapon's
 * check list.
 */
using System.Collections.Generic;
using UnityEngine;

[CreateAssetMenu(order = 1, fileName = "CheckListAssets_NewWeaponAssets", menuName = "SCB/UIData/CheckListAssets/WeaponAssets")]
public class CheckListAssets_Weapon : ScriptableObject
{
	public CheckListData_Weapon.WeaponCategory WeaponCategory;

	public List<CheckListData_Weapon.TipData> Tips;
}
