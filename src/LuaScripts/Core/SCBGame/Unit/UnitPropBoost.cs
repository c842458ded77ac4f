/*
 * Describes one property boost with an id, value, temporary flag and icon, and lists which
 * property keys are shown in the UI.
 */
using System;
using UnityEngine;
using Mivador;
using SCBUtility;
using System.Linq;

namespace SeldaVan
{
	public class UnitPropBoost
	{
		public long Id;
		public float Value;
		public bool Temprary;
		public Sprite Icon;

		public static UnitPropBoost Create(UnitController uc, float value, bool temp)
		{
			// Without a unit, falls back to the local client's unit. The new Id is one above that
			// unit's highest boost id.
			if (!uc)
				uc = Singleton<UnitSpawn.UnitMgr>.shared.GetUnit(Singleton<GameNetWorkMgr>.shared.ClientIndex).GetComponent<UnitController>();
			var id = uc.GetMaxBoostId();
			return new UnitPropBoost { Id = id + 1, Value = value, Temprary = temp };
		}
		static string[] keys = new string[] { "IncreaseHpMax", "IncreaseRollMax", "IncreaseMoveSpeed", "IncreaseBaseDamage", "IncreaseAttackSpeed" };
		public static bool DisplayOnUI(string key)
		{
			return keys.Contains(key);
		}
	}
}
