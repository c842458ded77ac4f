/*
 * Groups objects by reparenting them under this transform, and keeps visible and frozen flags set
 * through Show/Hide and Freeze/UnFreeze. CleanUp destroys the whole group at once.
 */
using UnityEngine;

public class qb_Group : MonoBehaviour 
{
	public string groupName;
		
	bool visible;
	bool frozen;
	
	public void AddObject(GameObject newObject)
	{
		newObject.transform.parent = this.transform;
	}
	
	public void Hide()
	{
		this.visible = false;
	}
	
	public void Show()
	{
		this.visible = true;
	}
	
	public void Freeze()
	{
		this.frozen = true;
	}
	
	public void UnFreeze()
	{
		this.frozen = false;	
	}
	
	public void CleanUp()
	{
		// Destroys the group's game object immediately, together with every object reparented
		// under it through AddObject.
		DestroyImmediate(this.gameObject);
	}
}
