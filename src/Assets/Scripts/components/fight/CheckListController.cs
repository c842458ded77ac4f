/*
 * Builds a vertical UI checklist. Each entry is made from a prefab under this object, placed by
 * its index, and animated through coroutines on CheckListUnit. Entries are completed one at a time
 * or in a timed batch. Removal plays each entry's end animation in reverse order, then destroys
 * all entries and empties the list. Removal also runs on room entry when AutoRemoveOnRoomEnter is
 * set, and when the relic selector opens, through MessageCenter handlers that are registered only
 * while the component is enabled.
 */
using Mivador;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class CheckListController : MonoBehaviour
{
    #region 预设变量

	[Header("清单条目组件")] [SerializeField]
	GameObject CheckListUnitPrefab;
	public List<CheckListUnit> CheckListUnits = new List<CheckListUnit>(); //清单条目列表

	[Header("排版相关参数")]
	public Vector2 StartRectPos = new Vector2 (558f, -340f); //起始位置
	public Vector3 VerticalDistance = new Vector3 (0, 78f, 0); //间隔距离

	[Header("条目动画参数")]
	public float IntervalDelay = 0.15f; //动画间隔时间
	public float AutoCompleteDelay = 0.5f; //自动完成子弹动作延迟时间
	public float AutoCompleteIntervalDelay = 0.25f; //批量完成清单间隔

	[Header("单位自动移除时间")]
	public float DelayAutoRemoveTime = 0f; //自动延迟移除清单的时间
	public bool AutoComplete = false; 

	[Header("进入新房间时自动移除清单")]
	public bool AutoRemoveOnRoomEnter = true; 

    [SerializeField] protected bool DebugMode = false;

    protected IEnumerator current_delay_autoremove;
    #endregion

    #region 执行逻辑
    public virtual void AddCheckListUnit(string unit_text,int target_index,bool lock_tag){
		GameObject unit_object = Instantiate(CheckListUnitPrefab, transform);
		CheckListUnit unit = unit_object.GetComponent<CheckListUnit>();
		RectTransform unit_rect = unit_object.GetComponent<RectTransform>();
		// The Vector3 spacing converts to a Vector2 and is multiplied componentwise by down. Index
		// 2 with the defaults gives (558, -340) + (0, -156) = (558, -496).
		unit_rect.anchoredPosition = StartRectPos + Vector2.down * VerticalDistance*target_index;
        unit.IsLock = lock_tag;
		// A locked entry ends in the lock colour, and both completion paths skip it.
		if(unit.IsLock){
			unit.EndTextColor = unit.LockTextColor;
		}
		StartCoroutine(unit.UnitStart(unit_text));
		CheckListUnits.Add(unit);
    }
	public virtual void CompleteCheckListUnit(int target_index){
		if (CheckListUnits[target_index]==null || CheckListUnits[target_index].IsLock )
		{
			return;
		}

		StartCoroutine(CheckListUnits[target_index].UnitComplete());
    }
	public virtual void RemoveCheckListUnit(int target_index){
	}
	public virtual void RemoveAllCheckListUnit(){
        StartCoroutine(AutoRemoveCheckList());
	}
    protected IEnumerator AutoCompleteCheckList()
    {
		if (CheckListUnits.Count == 0 || CheckListUnits == null){
            yield break;
		}
        // Locked entries are skipped without waiting, so only completed entries use up
        // AutoCompleteIntervalDelay.
        for (int i = 0; i < CheckListUnits.Count; i++){
			if(!CheckListUnits[i].IsLock){
				StartCoroutine(CheckListUnits[i].UnitComplete());
                yield return new WaitForSeconds(AutoCompleteIntervalDelay);
			}
        }
        yield break;
	}
    protected IEnumerator AutoRemoveCheckList()
    {
		if (CheckListUnits.Count == 0 || CheckListUnits == null){
            yield break;
        }
        StopCoroutine(AutoCompleteCheckList());
        // Waits while the game is paused, because WaitForSeconds runs on scaled time.
        while (Time.timeScale == 0){
            yield return null;
        }
        // Ends entries from the last added to the first. Three entries with IntervalDelay 0.15
        // take 0.45 seconds.
        for (int i = CheckListUnits.Count - 1; i >= 0; i--){
			if (CheckListUnits != null && CheckListUnits.Count>0 && i < CheckListUnits.Count && CheckListUnits[i] != null)
			    StartCoroutine(CheckListUnits[i].UnitOver());
			yield return new WaitForSeconds(IntervalDelay);
		}
		// Destruction is delayed by 2 seconds so the end animations can play. The list is cleared
		// at once, so new entries begin again at an empty list.
		for (int i = 0; i < CheckListUnits.Count; i++)
		{
			Destroy(CheckListUnits[i].gameObject,2.0f);
		}
        CheckListUnits.Clear();
        yield break;
	}
    protected IEnumerator AutoRemoveCheckListWithDelay(float delay_seconds){
		yield return new WaitForSeconds(delay_seconds);
		StartCoroutine(AutoRemoveCheckList());
    }

	#endregion
	#region msg相关
	[OnMessage("SYSTEM_PLAYER_AREA_ENTER")]
	public void OnRoomEnter(object w = null, object l = null)
	{
		if (AutoRemoveOnRoomEnter)
		{
			StartCoroutine(AutoRemoveCheckList());
		}
	}

	[OnMessage("SYSTEM_UI_RELIC_SELECTOR_ENABLE")]
	public void OnRelicEnable(object w = null, object l = null)
	{
        StartCoroutine(AutoRemoveCheckList());
	}
	#endregion
	/// <summary>
	/// The two handlers are registered here and removed in OnDisable, so a disabled checklist
	/// ignores both messages.
	/// </summary>
	protected virtual void OnEnable()
	{
		MessageCenter.shared.Register("SYSTEM_PLAYER_AREA_ENTER", OnRoomEnter);
		MessageCenter.shared.Register("SYSTEM_UI_RELIC_SELECTOR_ENABLE", OnRelicEnable);
	}

	// Use this for initialization
	IEnumerator Start () 
	{
		yield break;
	}

	protected virtual void OnDisable()
	{
		MessageCenter.shared.UnRegister("SYSTEM_PLAYER_AREA_ENTER", OnRoomEnter);
		MessageCenter.shared.UnRegister("SYSTEM_UI_RELIC_SELECTOR_ENABLE", OnRelicEnable);
	}
}
/// <summary>
/// Animation names used by the checklist entries.
/// </summary>
public class CheckListData
{
	public const string StartAnim = "start";
	public const string LoopAnim = "loop";
    public const string CompleteAnim = "complete";
	public const string OverAnim = "over";
}
