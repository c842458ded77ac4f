/*
 * Tutorial checklist that stores the most recently woken instance in a static field. It localizes
 * each entry's text from the localization table and adds the entry at the current list length,
 * below the existing entries.
 */
using UnityEngine;

public class CheckListTutorialController : CheckListController
{
    public static CheckListTutorialController _instance;

    void Awake(){
		_instance = this;
	}
    string localizedTableName = "localization";
	public void AddTutorialUnit(string tutorial_text,bool block_tag = false)
    {
		var localized_text = LocalizeUtil.GetLocalized(localizedTableName, LocalizeUtil.Suffix, "cn", tutorial_text);
		// The count returns to 0 once removal clears the list, so a new batch starts again at the
		// top position.
		var target_position = CheckListUnits.Count;
		AddCheckListUnit(localized_text,target_position,block_tag);
	}
	public void CompleteTutorialUnit(int index){
		CompleteCheckListUnit(index);
	}
	public override void RemoveAllCheckListUnit()
	{
		base.RemoveAllCheckListUnit();
	}
}
