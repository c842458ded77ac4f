/*
 * Forwards each call to the CheckListTutorialController held in its static _instance, which must
 * have woken first.
 */
using SeldaVan;
using UnityEngine;

public class CheckListTutorial : MonoBehaviour
{
	public void AddTutorialUnit(string tutorial_text,bool block_tag = false){
		CheckListTutorialController._instance.AddTutorialUnit(tutorial_text,block_tag);
	}
	public void CompleteTutorialUnit(int index){
		CheckListTutorialController._instance.CompleteTutorialUnit(index);
	}
	public void RemoveAllCheckListUnit(){
		CheckListTutorialController._instance.RemoveAllCheckListUnit();
	}
}
