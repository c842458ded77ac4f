/*
 * Manages a unit's fixed bar of four item slots: picking items up, dropping them back into the
 * world, switching the active slot, and running press, release and cancel for the active item.
 * AddItem stacks a pickup onto a slot with the same ItemID, or puts it in a free slot, or else
 * drops the active slot's item and takes its place. Press, release, cancel and animation
 * completion all end in _OnItemConsumeOrCancel, which lowers the count, removes used-up items or
 * starts a cooldown. UI messages go out through SendLocalMessage, and only while connected and
 * when ClientIndex matches this unit's UnitInstanceID.
 */
using System;
using UnityEngine;
using System.Linq;
using System.Collections.Generic;
using NorviLor;
using Mivador;

namespace SeldaVan
{
	public class UnitItemMgr
	{
		public const int MaxItemCount = 4;
		/// <summary>
		/// Starts at 0 as an int default, so the first pickup goes to slot 0 through the "current
		/// slot is empty" branch of AddItem.
		/// </summary>
		private int _curItemIndex;
		/// <summary>
		/// Item whose consume button is held down, set on press and cleared on release or cancel;
		/// compared by reference.
		/// </summary>
		private NorviLor.IItem _lastItemConsumeBtnDown;
		private List<IItem> _ListItem = new List<IItem>(MaxItemCount);
		public UnitController UC;
		/// <summary>
		/// False while a pressed item's OnConsumeBtnDown returned false, meaning it is still being
		/// held; SetItemActive refuses to switch while this is false.
		/// </summary>
		bool _CanSWitch = true;

		public UnitItemMgr()
		{
			// Slots are pre-filled with nulls so indices 0 to MaxItemCount-1 are always valid and
			// an empty slot is a null entry.
			for (int i = 0; i < MaxItemCount; i++)
			{
				_ListItem.Add(null);
			}
			Share<MessageCenter>.shared.Register("PAUSE_GAME", OnGamePaused);
		}

		~UnitItemMgr()
		{
			// Undoes the registration made in the constructor.
			Share<MessageCenter>.shared.UnRegister("PAUSE_GAME", OnGamePaused);
		}

		protected void SendLocalMessage(string msg, object w, object l)
		{
			if (!Singleton<GameNetWorkMgr>.shared.IsConnected) return;
			if (!UC) return;
			if (Singleton<GameNetWorkMgr>.shared.ClientIndex != UC.UnitInstanceID) return;
			Share<MessageCenter>.shared.SendMessage(msg, w, l);
		}

		public IList<IItem> ItemList
		{
			get
			{
				return _ListItem;
			}
		}

		public IList<IItem> AllItems
		{
			get
			{
				// Builds a new list of the non-null slots on each call, unlike ItemList, which is
				// the live list including nulls.
				return _ListItem.Where(m => m != null).ToList();
			}
		}

		/// <summary>
		/// <para>添加道具</para>
		/// 如果没有相同道具，则加到下一个空格或者替换激活中道具
		/// 如果有相同道具，则加到相同道具数量中（有上限则丢掉多余部分）
		/// 如果都满了则拾取失败
		/// </summary>
		/// <param name="item"></param>
		/// <param name="needTutorial">是否需要指引</param>
		/// <returns></returns>
		public bool AddItem(IItem item, bool needTutorial = true)
		{
			if (item == null)
			{
				return false;
			}

			// 蓝图道具暂时不放入道具栏
			if (item is BlueprintPickup)
			{
				return true;
			}

			//查找是否有相同道具
			int same_item_index = -1;
			for (int i = 0; i < MaxItemCount; ++i)
			{
				if (ItemList[i] != null && ItemList[i].ItemID == item.ItemID)
				{
					same_item_index = i;
					break;
				}
			}

			//如果有相同道具，则增加数量
			if (same_item_index >= 0)
			{
				IItem li = _ListItem[same_item_index];
				ItemBase nci = item as ItemBase;
				// original count
				int o_count = li.Count;
				// max count
				int m_count = (li as ItemBase).ItemCountOrg;
				// Example: 3 held, 4 picked up, ItemCountOrg 5 gives cur 5 and delta 4-2=2, so 2
				// are dropped back; with IgnoreMaxCount the sum is only floored at 0.
				int cur = ItemBase.IgnoreMaxCount ? Mathf.Max(o_count + nci.PickupCount, 0) : Mathf.Min(o_count + nci.PickupCount, m_count);
				_ListItem[same_item_index].Count = cur;
				int delta = nci.PickupCount - (cur - o_count);
				if (delta > 0)
				{
					//丢弃多余的部分
					Drop(nci, delta);
				}
				else
				{
					// The whole pickup was merged into the existing stack, so its own GameObject
					// is no longer needed.
					UnityEngine.Object.Destroy(nci.gameObject);
				}

				// true: picked up successfully
				return delta == 0;
			}
			else
			{
				item.Mgr = this;
				if (CurItemIndex == -1)
				{
					//直接添加
					Insert(item, 0);
				}
				else if (CurItemIndex > -1 && _ListItem[CurItemIndex] == null)
				{
					//当前位置为空则放入当前位置
					Insert(item, CurItemIndex);
				}
				else
				{
					//查找是否放在其他空格
					bool foundSpace = false;
					// Scans slots from 0 upward for the first empty one.
					foreach (int i in GetInOrderIndices())
					{
						if (_ListItem[i] == null)
						{
							Insert(item, i);
							foundSpace = true;
							break;
						}
					}

					if (!foundSpace)
					{
						//查找替换的目标
						IItem dropItem = _ListItem[_curItemIndex];
						//替换当前道具
						if (dropItem != null && dropItem.Count > 0)
						{
							// A held item that is about to be replaced is cancelled first, so the
							// pending press does not refer to a dropped item.
							if (_lastItemConsumeBtnDown != null && ReferenceEquals(_lastItemConsumeBtnDown, dropItem))
							{
								ConsumeBtnCancel();
							}
							// The replaced item goes back into the world with its full count and
							// is not destroyed; the else branch destroys it through RemoveITem.
							Drop(dropItem as ItemBase, dropItem.Count);
						}
						else
						{
							//丢弃当前没消耗完的
							RemoveITem(_curItemIndex);
						}

						//添加
						_ListItem[_curItemIndex] = item;
						// Remove is sent before insert so the UI clears the slot before showing
						// the new item.
						SendLocalMessage("SYSTEM_PLAYER_REMOVE_ITEM", _curItemIndex, null);
						SendLocalMessage("SYSTEM_PLAYER_INSERT_ITEM", item, _curItemIndex);
					}
				}
				// Tutorial
				if (needTutorial)
				{
					PlayerIntroduction.TryTutorial(PlayerIntroduction.Category.UseAndChangeItem, "TutorialUseItem", item.ItemGameObject.transform.position);
				}
				return true;
			}
		}

		/// <summary>
		/// Selects the slot only when no slot is active yet.
		/// </summary>
		private void Insert(IItem item, int index)
		{
			_ListItem[index] = item;
			if (_curItemIndex < 0)
			{
				SetItemActive(index);
			}
			SendLocalMessage("SYSTEM_PLAYER_INSERT_ITEM", item, index);
		}

		/// <summary>
		/// 掉落道具
		/// </summary>
		public void Drop(ItemBase item, int count)
		{
			var root = item.transform;
			var col = item.GetComponentInChildren<Collider2D>();
			// The collider stays off during the flight so the item cannot be picked up mid-air; it
			// is turned back on in setOnComplete.
			col.enabled = false;
			item.UpdateCount(count);
			item.ClearCoverFlowEvent();

			var startPos = (Vector2)UC.transform.position;
			// Landing point is the nearest pathfinding node to a random spot within 0.3 units of
			// the unit; the arc peaks 0.2 above the midpoint, and the end points are repeated as
			// spline control points.
			var floorPos = (Vector2)AstarPath.active.GetNearest(startPos + UnityEngine.Random.insideUnitCircle * 0.3f).position;
			var midPoint = (floorPos + startPos) * 0.5f + Vector2.up * 0.2f;

			var t = LeanTween.moveSpline(
				root.gameObject,
				new Vector3[] { startPos, startPos, midPoint, floorPos, floorPos },
				0.8f);
			t.setOnStart(() =>
			{
				if (LordeTo.Area.Current)
				{
					// Moves the item out of the unit's hierarchy into the current area, or to the
					// root of the active scene.
					root.parent = LordeTo.Area.Current.transform;
				}
				else
				{
					root.parent = null;
					var scene = UnityEngine.SceneManagement.SceneManager.GetActiveScene();
					UnityEngine.SceneManagement.SceneManager.MoveGameObjectToScene(root.gameObject, scene);
				}
				root.gameObject.SetActive(true);
			});
			t.setDelay(0.1f);
			t.setEaseOutBounce();
			t.setOnComplete(() => { col.enabled = true; });
			AkSoundEngine.PostEvent("Play_UI_replace", item.gameObject);
		}

		/// <summary>
		/// 移除道具
		/// </summary>
		public void RemoveITem(IItem item)
		{
			int index = _ListItem.FindIndex(e => (e != null && ReferenceEquals(e, item)));
			if (index >= 0 && index < _ListItem.Count)
			{
				if (!(item is TakeAwayPickup))
				{
					// "ITEM_USE_UP" is skipped for TakeAwayPickup, but the slot is still cleared.
					Share<MessageCenter>.shared.SendMessage("ITEM_USE_UP", UC.UnitInstanceID, null);
				}
				RemoveITem(index);
			}
		}

		/// <summary>
		/// 移除道具
		/// 会销毁移除的道具
		/// </summary>
		/// <param name="itemIndex">Item index.</param>
		public void RemoveITem(int itemIndex)
		{
			if (itemIndex < 0 || itemIndex >= MaxItemCount)
			{
				return;
			}

			SendLocalMessage("SYSTEM_PLAYER_REMOVE_ITEM", itemIndex, null);
			// Removing a slot also unlocks switching, since any hold on that item is over.
			_CanSWitch = true;

			ItemBase item = _ListItem[itemIndex] as ItemBase;
			if (item)
			{
				item.ClearCoverFlowEvent();
				// Destroy is delayed by 0.5 seconds.
				UnityEngine.Object.Destroy(item.gameObject, 0.5f);
			}

			_ListItem[itemIndex] = null;
		}

		IEnumerable<int> GetRemainingIndices(int curIndex)
		{
			if (curIndex < 0 || curIndex >= MaxItemCount)
			{
				return Enumerable.Range(0, MaxItemCount);
			}
			// Lists every other slot in forward order with wraparound, excluding the current one:
			// curIndex 1 gives 2,3,0; curIndex 3 gives Range(3,0), which is empty, so the result
			// is 0,1,2.
			return Enumerable.Range(Mathf.Clamp(curIndex + 1, 0, MaxItemCount - 1), MaxItemCount - 1 - curIndex).Union(Enumerable.Range(0, curIndex));
		}

		IEnumerable<int> GetInOrderIndices()
		{
			return Enumerable.Range(0, MaxItemCount);
		}

		public int FindVacancyOrNext(int curIndex)
		{
			foreach (var i in GetRemainingIndices(curIndex))
			{
				if (_ListItem[i] == null)
					return i;
			}
			// With no empty slot, falls back to the next slot with wraparound, for example 3 to 0.
			return (curIndex + 1) % _ListItem.Count;
		}

		public IItem CurItem()
		{
			if (_curItemIndex < 0 || _curItemIndex >= _ListItem.Count)
			{
				return null;
			}
			return _ListItem[_curItemIndex];
		}

		public int CurItemIndex
		{
			get
			{
				return _curItemIndex;
			}
		}

		public void NextItem()
		{
			IEnumerable<int> indices = GetRemainingIndices(_curItemIndex);
			// First of the remaining indices is the next slot and Last is the previous one; empty
			// slots are not skipped.
			if (indices.Count() > 0)
				SetItemActive(indices.First());
			else
				SetItemActive(Mathf.Clamp(_curItemIndex + 1, 0, _ListItem.Count - 1));
		}

		public void PreItem()
		{
			IEnumerable<int> indices = GetRemainingIndices(_curItemIndex);
			if (indices.Count() > 0)
				SetItemActive(indices.Last());
			else
				SetItemActive(Mathf.Clamp(_curItemIndex - 1, 0, _ListItem.Count - 1));
		}

		public void ConsumeBtnCancel()
		{
			_CanSWitch = true;

			if (_lastItemConsumeBtnDown != null)
			{
				var guideLine = UC.GetComponentInChildren<PlayerAimGuideLine>(true);
				if (guideLine != null)
				{
					guideLine.Show(false);
					guideLine.ShowAccum(false);
					UC.UnitMoveSpeedScale = 1;
				}

				// The item's OnConsumeBtnCancel decides whether the cancel counts as a use.
				_OnItemConsumeOrCancel(_lastItemConsumeBtnDown.OnConsumeBtnCancel(), _lastItemConsumeBtnDown);
			}
			
			_lastItemConsumeBtnDown = null;
			UC.SustainedActionLoop = false;
			UC.SustainedActionName = string.Empty;
		}

		public void CurItemConsumeBtnDown()
		{
			var item = CurItem();
			if (item == null) return;

			if (!item.IsReady)
			{
				item.FlashColor(Color.red);
				AkSoundEngine.PostEvent("Play_UI_GMSB", UC.gameObject);
				return;
			}

			_lastItemConsumeBtnDown = item;

			// Energy is deducted at press time, whatever OnConsumeBtnDown returns.
			UC.CurEnergyCount -= _lastItemConsumeBtnDown.EnergyCount;

			bool result = item.OnConsumeBtnDown();
			_CanSWitch = result;
			_OnItemConsumeOrCancel(result, item);

			Share<MessageCenter>.shared.SendMessage("USE_ITEM", null, null);
		}

		public void CurItemConsumeBtnUp()
		{
			var item = CurItem();
			// A release that does not match the pressed, ready active item is ignored, but
			// switching is still unlocked.
			if (item == null || item != _lastItemConsumeBtnDown || !item.IsReady)
			{
				// Handle exception
				_CanSWitch = true;
				return;
			}

			var last = _lastItemConsumeBtnDown;
			_CanSWitch = true;
			// The pressed item is cleared before its OnConsumeBtnUp runs.
			_lastItemConsumeBtnDown = null;

			_OnItemConsumeOrCancel(last.OnConsumeBtnUp(), last);
		}

		public void ItemConsumeAnimationComplete(IItem using_item)
		{
			_OnItemConsumeOrCancel(true, using_item);
		}

		private void _OnItemConsumeOrCancel(bool consume, IItem item)
		{
			var remainCount = false;
			if (consume)
			{
				Share<MessageCenter>.shared.SendMessage("ITEM_WILL_CONSUME", UC.UnitInstanceID, null);
				var itemConsumeChance = UC.GetUnitProperty("ItemConsume", 0.0f);
				// With probability ItemConsume the use is free and the count is kept; otherwise
				// consumeCount is subtracted. Either way a cooldown follows unless the item was
				// used up and removed.
				if (itemConsumeChance > 0.0f && UnityEngine.Random.value < itemConsumeChance)
				{
					remainCount = true;
					Share<MessageCenter>.shared.SendMessage("ITEM_ON_THE_HOUSE", UC, null);
				}
				else
				{
					remainCount = true;
					item.Count -= item.consumeCount;
				}
			}

			var removed = false;
			// Checked even when consume is false, so a used-up item is removed on cancel as well.
			if (item.UsedUp)
			{
				removed = true;
				RemoveITem(item);
			}

			if (!removed && remainCount)
			{
				Mivador.Share<MessageCenter>.shared.SendMessage("ITEM_COOL_DOWN_START", UC.UnitInstanceID, null);
				item.StartCD();
			}
		}

		public IItem SetItemActive(int index)
		{
			if (!_CanSWitch || index < 0 || index >= _ListItem.Count)
			{
				return null;
			}

			// Reselecting the active slot returns its item without sending the index message.
			if (_curItemIndex == index)
			{
				return _ListItem[_curItemIndex];
			}

			_curItemIndex = index;
			SendLocalMessage("SYSTEM_PLAYER_SET_ITEM_INDEX", index, null);
			return _ListItem[_curItemIndex];
		}

		internal void OnGamePaused(object w, object l)
		{
			// Pausing counts as releasing the consume button.
			if ((bool)w)
			{
				CurItemConsumeBtnUp();
			}
		}
	}
}
