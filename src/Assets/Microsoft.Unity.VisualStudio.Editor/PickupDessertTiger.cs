/*
 * Heals the holder by HPInc, capped at HPMAX (80 + 60 with a maximum of 100 gives 100), before
 * applying the base consumable buffs.
 */
using UnityEngine;
/// <summary>
/// 虎影可露丽
/// </summary>
namespace NorviLor {
public class PickupDessertTiger : PickupConsumable {

	public int HPInc = 60;
	public override bool OnConsumeBtnDown()
	{
		Mgr.UC.CurrentHP = Mathf.Min (Mgr.UC.CurrentHP + HPInc, Mgr.UC.HPMAX);

		return base.OnConsumeBtnDown();
	}
}}
