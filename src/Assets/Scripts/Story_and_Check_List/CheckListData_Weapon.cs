/*
 * Converts weapon categories to and from their exact string names and picks Chinese or English
 * text for tips and locked entries. Unknown names map to None, None maps to an empty string, and
 * any language suffix other than "cn" falls back to English.
 */
using UnityEngine;

public class CheckListData_Weapon : CheckListData
{
	public enum WeaponCategory
	{
		None,
		Boomerang,
		Bow,
		Hammer,
		SingleHandSword,
		TwoHandSword,
		Fist,
		Foot
	}

	[System.Serializable]
	public struct TipData
	{
		public string SkillID;

		public string CNText;

		public string ENText;
	}

	public const string LockTextCN = "未掌握";

	public const string LockTextEN = "Skill Not Required";

	public static string GetWeaponName(WeaponCategory target_weapon_category)
	{
		switch (target_weapon_category)
		{
		case WeaponCategory.Boomerang:
			return "Boomerang";
		case WeaponCategory.Bow:
			return "Bow";
		case WeaponCategory.Hammer:
			return "Hammer";
		case WeaponCategory.SingleHandSword:
			return "SingleHandSword";
		case WeaponCategory.TwoHandSword:
			return "TwoHandSword";
		case WeaponCategory.Fist:
			return "Fist";
		case WeaponCategory.Foot:
			return "Foot";
		default:
			return string.Empty;
		}
	}

	/// <summary>
	/// Matching is exact and case-sensitive, so "bow" returns None.
	/// </summary>
	public static WeaponCategory GetWeaponCategory(string target_category_name)
	{
		switch (target_category_name)
		{
		case "Boomerang":
			return WeaponCategory.Boomerang;
		case "Bow":
			return WeaponCategory.Bow;
		case "Hammer":
			return WeaponCategory.Hammer;
		case "SingleHandSword":
			return WeaponCategory.SingleHandSword;
		case "TwoHandSword":
			return WeaponCategory.TwoHandSword;
		case "Fist":
			return WeaponCategory.Fist;
		case "Foot":
			return WeaponCategory.Foot;
		default:
			return WeaponCategory.None;
		}
	}

	public static string GetLocalizedTipText(TipData tip_data)
	{
		switch (LocalizeUtil.Suffix)
		{
		case "cn":
			return tip_data.CNText;
		case "en":
			return tip_data.ENText;
		default:
			return tip_data.ENText;
		}
	}

	/// <summary>
	/// Returns the same strings as the LockText constants, using the same suffix rule as the tip
	/// text.
	/// </summary>
	public static string GetLocalizedLockText()
	{
		switch (LocalizeUtil.Suffix)
		{
		case "cn":
			return "未掌握";
		case "en":
			return "Skill Not Required";
		default:
			return "Skill Not Required";
		}
	}
}
