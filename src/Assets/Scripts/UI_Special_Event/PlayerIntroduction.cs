/*
 * Trigger zone that shows a tutorial hint while the player stands in it. Entering sets a save flag
 * for some categories, invokes the configured event and broadcasts SHOW.INTRODUCTION with the
 * category. Leaving broadcasts HIDE.INTRODUCTION. TryTutorial spawns such a zone from the
 * "Tutorials" resource prefab unless the save key already exists.
 */
using Mivador;
using Pathfinding;
using ProceduralDungeon;
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using UnityEngine.Events;

public class PlayerIntroduction : MonoBehaviour
{
	public enum Category
	{
		All,
		Roll,
		ChangeWeapon,
		UseAndChangeItem,
		HammerBreakStone,
		RollCut
	}

	[SerializeField]
	private Category m_category;

	[SerializeField]
	private UnityEvent m_event;

	private void OnTriggerEnter2D(Collider2D collision)
	{
		if (!isValid(collision))
		{
			return;
		}
		// All and RollCut set no save flag but still raise the event and the message.
		switch (m_category)
		{
		case Category.Roll:
			PrefsUtil.CurSaveData.SetValue<int>(RoomCategory.Tutorial1.ToString(), 1);
			break;
		case Category.ChangeWeapon:
			PrefsUtil.CurSaveData.SetValue<int>(RoomCategory.Tutorial2.ToString(), 1);
			break;
		case Category.UseAndChangeItem:
			PrefsUtil.CurSaveData.SetValue<int>(RoomCategory.TutorialUseItem.ToString(), 1);
			break;
		case Category.HammerBreakStone:
			PrefsUtil.CurSaveData.SetValue<int>("HammerBreakStone", 1);
			break;
		}
		m_event.Invoke();
		MessageCenter.shared.SendMessage("SHOW.INTRODUCTION", m_category, null);
	}

	private void OnTriggerExit2D(Collider2D collision)
	{
		if (isValid(collision))
		{
			MessageCenter.shared.SendMessage("HIDE.INTRODUCTION", null, null);
		}
	}

	/// <summary>
	/// Only objects on the PlayerUnit layer that are also tagged Player count.
	/// </summary>
	private bool isValid(Collider2D collision)
	{
		if (collision.gameObject.layer != LayerMask.NameToLayer("PlayerUnit"))
		{
			return false;
		}
		if (collision.gameObject.tag != "Player")
		{
			return false;
		}
		return true;
	}

	public void SetCategory(Category cat)
	{
		m_category = cat;
	}

	/// <summary>
	/// Places the zone at the pivot, or at the nearest point on the current room's A* graph of the
	/// same name. It starts 2 units higher and bounces down over one second. Exceptions are logged,
	/// not thrown.
	/// </summary>
	public static void TryTutorial(Category category, string tutorialKey, Vector3 pivot)
	{
		if (PrefsUtil.CurSaveData.HasValue(tutorialKey))
		{
			return;
		}
		try
		{
			GameObject gameObject = Resources.Load<GameObject>("Tutorials");
			if ((bool)gameObject)
			{
				GameObject gameObject2 = UnityEngine.Object.Instantiate(gameObject);
				gameObject2.GetComponent<PlayerIntroduction>().SetCategory(category);
				Vector3 vector = pivot;
				if ((bool)LordeTo.Area.Current)
				{
					LordeTo.RoomGridGraph roomGridGraph = LordeTo.Area.Current.GetComponent<LordeTo.RoomGridGraph>();
					if ((bool)roomGridGraph)
					{
						IEnumerable<NavGraph> enumerable = AstarPath.active.graphs.Where((NavGraph m) => m.name.Equals(roomGridGraph.name));
						if (enumerable.Any())
						{
							vector = enumerable.First().GetNearest(vector).clampedPosition;
						}
					}
				}
				gameObject2.transform.position = vector + Vector3.up * 2f;
				LeanTween.moveY(gameObject2, vector.y, 1f).setEaseOutBounce();
			}
			else
			{
				Debug.LogError("failed to load prefab of tutorial!");
			}
		}
		catch (Exception ex)
		{
			Debug.LogException(ex);
		}
	}
}
