/*
 * Offers an NPC's passive skills as dialog toggle options and applies the picked one to the
 * player. Route.ShowOptions receives CreateToggles and OnSelect; toggles are added in list order,
 * so a selected index points at the same list entry, which is then removed and not offered again.
 */
using Mivador;
using SCBInput;
using SCBUtility;
using System.Linq;
using System.Collections.Generic;
using Fungus;
using UnityEngine;
 
using UnityEngine.UI;
using SeldaVan;
 
public class CombatSkillNpc : MonoBehaviour
{
	[SerializeField] ProceduralDungeon.Route route;
	[SerializeField] PassiveSkill_ItemPickUp[] skills;
	List<PassiveSkill_ItemPickUp> list;
	bool firstTime = true;
 
	void Awake()
	{
		list = skills.ToList();
	}
 
	// -------- Called by NPC
	public void ShowSkillOptions( Flowchart flowchart, string block )
	{
		ProceduralDungeon.Route.ShowOptions( flowchart, block, CreateToggles, OnSelect );
	}
	// --------
	void CreateToggles( IList<Toggle> toggles )
	{
		foreach( var item in list )
		{
			route.AddRelicOption( toggles, item );
		}
	}
	void OnSelect( int index )
	{
		// Out-of-range indexes, such as -1, return before player input and control are re-enabled.
		if( index < 0 || index >= list.Count ) { return; }
		var uc = InGameEvents.GetPlayer<UnitController>();
		if( uc )
		{
			list[index].OnPickUp( uc );
		}
		list.RemoveAt( index );
		firstTime = false;
		UnitUtility.EnableInput( true, "Dialog" );
		UnitUtility.EnablePlayer( true );
	}
 
}
