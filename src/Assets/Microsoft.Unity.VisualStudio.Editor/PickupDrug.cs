/*
 * Consuming spawns the prefab at the holder, parented to it when ChildOfCastingUnit is set. It
 * then hands the prefab's ItemBuffMgr the unit and makes this item the owner of each weapon buff.
 */
using UnityEngine;


namespace NorviLor {
public class PickupDrug : PickUpCommonItems {


	public override bool OnConsumeBtnDown()
	{
		var obj = GameObject.Instantiate(PrefabGameObject);

		if (ChildOfCastingUnit)
			obj.transform.SetParent (Mgr.UC.transform);
		obj.transform.position = Mgr.UC.transform.position;

		SeldaVan.ItemBuffMgr instance = obj.GetComponent<SeldaVan.ItemBuffMgr>();
		if(instance != null)
		{
			instance.UC = Mgr.UC;
			instance.WeaponBuffs.ForEach(buf => buf.Buff.Owner = this);

		}
		return false;
	}
}}
