/*
 * Runs a pause-menu backpack page with three rows of toggles: weapons, items and player status.
 * Populate builds the weapon and item slots from a unit controller. Each slot's listener records
 * the focused row in curGroupIndex and the slot in subGroupIndices, then fills the shared title
 * and description texts. HandleMove either moves focus between rows and slots or, while an item is
 * being moved, slides an arrow along the item row. Update reads Rewired player 0: Interact starts
 * a move, and Confirm swaps the item and its icons while Cancel ends the move without swapping.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Mivador;
using Rewired;
using SeldaVan;
using NorviLor;
using UnitSpawn;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

namespace SCBUI
{
	public class UIBackpack : MonoBehaviour, IPausePage
	{
		[SerializeField] private UIPanelPropertiesToolTips weaponTooltip;
		[SerializeField] private UIPanelItemTooltips itemTooltip;
		[SerializeField] private Toggle weaponToggle;
		[SerializeField] private Toggle itemToggle;
		[SerializeField] private HorizontalLayoutGroup m_weaponGroup;
		[SerializeField] private HorizontalLayoutGroup m_itemGroup;
		[SerializeField] private HorizontalLayoutGroup m_statusGroup;
		[SerializeField] private Text itemTitle;
		[SerializeField] private Text itemDesc;
		[SerializeField] private Color headerColor;

		// Status

		[SerializeField] string[] statusFormatTexts = new[]
		{
			"增加 {0} 格生命上限", "增加 {0} 格体力上限",
			"攻击伤害提高 {0:P0}", "攻击速度提高 {0:P0}", "移动速度提高 {0:P0}", "体力恢复速度提高 {0:P0}"
		};

		// Common

		List<HorizontalLayoutGroup> groups;
		/// <summary>
		/// Slot the arrow points at while an item is being moved; MoveArrow keeps it within the
		/// item toggles.
		/// </summary>
		int curArrowIndex;
		/// <summary>
		/// Row index: 0 is weapons, 1 is items, 2 is status. subGroupIndices remembers the last
		/// slot in each row, so returning to a row restores it.
		/// </summary>
		int curGroupIndex;
		int[] subGroupIndices;
		/// <summary>
		/// True only between EnterItemSwitch and ExitItemSwitch.
		/// </summary>
		public bool IsBusy => changingItemSlot;
		public event Action OnWeaponChanged;

		/// <summary>
		/// Item moves read and reorder this controller's item list, so Populate must have run
		/// first.
		/// </summary>
		SeldaVan.UnitController _lastPopulateUC;

		private void Awake()
		{
			EventSystem.current.SetSelectedGameObject(transform.root.gameObject);

			MessageCenter.shared.Register("UI_CHANGE_LANGUAGE_SETTINGS", OnLanguageChangedPopulate);
		}

		#region 道具位置切换

		// 道具位置切换

		[SerializeField] private RectTransform slotArrow;
		private bool changingItemSlot;

		private void Update()
		{
			Player p = Rewired.ReInput.players.GetPlayer(0);

			// Both checks run in the same frame. If Cancel and Confirm are pressed together,
			// Cancel ends the move and Confirm then still swaps.
			if (changingItemSlot)
			{
				if (p.GetButtonDown("Cancel"))
					ExitItemSwitch(false);

				if (p.GetButtonDown("Confirm"))
				{
					ExitItemSwitch(true);
				}
			}
			else
			{
				if (p.GetButtonDown("Interact") && curGroupIndex == 1)
				{
					EnterItemSwitch();
				}
			}
		}

		/// <summary>
		/// Swaps the selected slot's entry with newIdx in the controller's own list, then exchanges
		/// the two slot icons instead of rebuilding the slots. Example: selected 2 and arrow at 5
		/// means entries 2 and 5 trade places, the message carries (2, 5), and slot 5 becomes
		/// selected.
		/// </summary>
		private void SwitchItemPosition(int newIdx)
		{
			var items = _lastPopulateUC.Items.ItemList;
			int oldIdx = subGroupIndices[1];
			IItem temp = items[oldIdx];
			items[oldIdx] = items[newIdx];
			items[newIdx] = temp;

			MessageCenter.shared.SendMessage("SYSTEM_PLAYER_MOVE_ITEM", oldIdx, newIdx);

			// Relies on the active item toggles being in list order, as PopulateItems creates
			// them.
			var childItemToggles = m_itemGroup.GetComponentsInChildren<Toggle>();
			var oldChildSprite = GetIcon(childItemToggles[oldIdx].transform);
			var newChildSprite = GetIcon(childItemToggles[newIdx].transform);
			SetIcon(childItemToggles[oldIdx].transform, newChildSprite);
			SetIcon(childItemToggles[newIdx].transform, oldChildSprite);

			// Turning this slot on fires its listener, which rereads the item from the list and
			// shows its details.
			childItemToggles[newIdx].isOn = true;
			subGroupIndices[1] = newIdx;
		}

		#endregion

		#region 道具 / 武器详情

		/// <summary>
		/// A null or destroyed item clears both texts. The title colour is reset in both cases
		/// because weapon details colour it by grade.
		/// </summary>
		private void UpdateItemDetails(ItemBase i)
		{
			if (i)
			{
				itemTitle.text = i.Title;
				itemDesc.text = i.Description;
			}
			else
			{
				itemTitle.text = string.Empty;
				itemDesc.text = string.Empty;
			}
			itemTitle.color = headerColor;
		}

		/// <summary>
		/// The title colour changes only when a weapon is present.
		/// </summary>
		private void UpdateWeaponDetails(WeaponBase i)
		{
			if (i)
			{
				itemTitle.text = i.WeaponTitle;
				itemDesc.text = $"{i.DamageText}\n\n{i.DescNoSize}";
				itemTitle.color = WeaponDataProviderMgr.shared.GetWeaponGradeColor(i.Grade);
			}
			else
			{
				itemTitle.text = string.Empty;
				itemDesc.text = string.Empty;
			}
		}

		/// <summary>
		/// The Status heading is set even when index is out of range, and in that case the
		/// description keeps its old text. index is the slot's position in the status row, so
		/// statusFormatTexts must follow that order. For the P0 entries, a value of 0.25 prints as
		/// 25 percent.
		/// </summary>
		private void UpdateStatusDetails(int index, float value)
		{
			var language = LocalizeUtil.Suffix;

			itemTitle.color = headerColor;
			itemTitle.text = LocalizeUtil.GetLocalized("localization", language, "en", "Status");

			if (index < 0 || index >= statusFormatTexts.Length)
				return;

			var formatKey = statusFormatTexts[index];
			var format = LocalizeUtil.GetLocalized("localization", language, "cn", formatKey);
			itemDesc.text = string.Format(format, value);
		}

		#endregion

		#region 填充面板

		// 填充

		public void Populate(SeldaVan.UnitController uc)
		{
			// Resets row memory on each call. Slots are only added here; ClearAll destroys them.
			_lastPopulateUC = uc;
			groups = new List<HorizontalLayoutGroup> { m_weaponGroup, m_itemGroup, m_statusGroup };
			subGroupIndices = new int[groups.Count];
			PopulateItems(uc.Items);
			PopulateWeapons(uc.Weapons);
		}

		/// <summary>
		/// The template is hidden before cloning, so each clone is activated explicitly. Its
		/// listener ignores isOn, so it runs on any change: it activates that weapon, shows its
		/// details and raises OnWeaponChanged.
		/// </summary>
		private void PopulateWeapons(SeldaVan.UnitWeaponMgr mgr)
		{
			{
				var weapons = mgr.AllWeaponsIncludeVirtualWeapons();

				weaponToggle.gameObject.SetActive(false);

				int count = weapons.Count();

				List<Toggle> curSlots = new List<Toggle>();
				for (int i = 0; i < count; i++)
				{
					var wb = weapons.ElementAt(i) as WeaponBase;

					var instance = Instantiate(weaponToggle, m_weaponGroup.transform);
					instance.transform.localScale = Vector3.one;
					instance.transform.localPosition = Vector3.zero;

					SetIcon(instance.transform, wb.Icon, wb.Icon2);

					// Copied per iteration so each listener keeps its own index.
					int weaponIndex = i;
					instance.onValueChanged.AddListener((bool isOn) =>
					{
						curGroupIndex = 0;
						subGroupIndices[0] = weaponIndex;
						mgr.SetWeaponActive(weaponIndex);
						UpdateWeaponDetails(wb);
						OnWeaponChanged?.Invoke();
						EventSystem.current.SetSelectedGameObject(transform.root.gameObject);
					});

					curSlots.Add(instance);

					instance.gameObject.SetActive(true);
				}

				// Turning on the current weapon's slot runs its listener, which focuses the weapon
				// row.
				curSlots[_lastPopulateUC.Weapons.CurWeaponIndex].isOn = true;
			}
		}

		/// <summary>
		/// Builds one slot per list entry, null entries included, and those get a hidden icon. The
		/// listener rereads the list when clicked, so it reflects swaps.
		/// </summary>
		private void PopulateItems(SeldaVan.UnitItemMgr mgr)
		{
			for (int i = 0; i < mgr.ItemList.Count; ++i)
			{
				var instance = Instantiate(itemToggle, m_itemGroup.transform);
				instance.transform.localPosition = Vector3.zero;
				instance.transform.localScale = Vector3.one;

				var item = mgr.ItemList[i];
				SetIcon(instance.transform, item?.Icon);

				int itemIndex = i;
				instance.onValueChanged.AddListener((bool isOn) =>
				{
					item = mgr.ItemList[itemIndex];
					UpdateItemDetails(item as ItemBase);
					curGroupIndex = 1;
					subGroupIndices[1] = itemIndex;
					EventSystem.current.SetSelectedGameObject(transform.root.gameObject);
				});

				instance.gameObject.SetActive(true);
			}
			slotArrow.gameObject.SetActive(false);
			itemToggle.gameObject.SetActive(false);
		}

		/// <summary>
		/// Sets the child image. Change button sprite or hide it.
		/// </summary>
		private void SetIcon(Transform t, Sprite sprite, Sprite sprite1 = null)
		{
			// Writes to the Images under the toggle's last child, inactive ones included. The
			// first gets sprite, the second gets sprite1, and each is enabled only if it ends up
			// with a sprite.
			var buttonIcons = t.GetChild(t.childCount - 1).GetComponentsInChildren<Image>(true);
			for (int i = 0; i < buttonIcons.Length; i++)
			{
				if (i == 0)
					buttonIcons[i].sprite = sprite;

				if (i == 1)
					buttonIcons[i].sprite = sprite1;

				buttonIcons[i].enabled = buttonIcons[i].sprite;
			}
		}

		private Sprite GetIcon(Transform t)
		{
			// Reads the Image on the last child itself, which is the first Image SetIcon writes
			// to.
			var buttonIcon = t.GetChild(t.childCount - 1).GetComponent<Image>();
			if (buttonIcon)
				return buttonIcon.sprite;
			return null;
		}

		[OnMessage("UI_CHANGE_LANGUAGE_SETTINGS")]
		private void OnLanguageChangedPopulate(object w = null, object l = null)
		{
		}
		#endregion

		#region 清除全部
		// 清除全部

		public void ClearAll()
		{
			// Only active toggles are found and destroyed; the status row is untouched.
			var weaponSlots = m_weaponGroup.GetComponentsInChildren<Toggle>();
			foreach (var b in weaponSlots)
			{
				Destroy(b.gameObject);
			}
			var itemSlots = m_itemGroup.GetComponentsInChildren<Toggle>();
			foreach (var i in itemSlots)
			{
				Destroy(i.gameObject);
			}
		}
		#endregion

		#region 控制: 组切换/聚焦上一个或下一个

		// 控制: 组切换/聚焦上一个或下一个 

		private void SwitchGroup(int delta)
		{
			// Clamping keeps Up on the weapons row and Down on the status row in place. The target
			// row's remembered slot is turned on, and its listener updates the details.
			int updatedIndex = Mathf.Clamp(curGroupIndex + delta, 0, groups.Count - 1);

			var toggles = groups[updatedIndex].GetComponentsInChildren<Toggle>();

			int subGroupIndex = subGroupIndices[updatedIndex];
			toggles[subGroupIndex].isOn = true;

			curGroupIndex = updatedIndex;
		}

		private void FocusPreviousOrNext(int delta)
		{
			var toggles = groups[curGroupIndex].GetComponentsInChildren<Toggle>();

			// Stops at the ends. With 4 slots and focus at 3, +1 stays at 3.
			int updatedIndex = Mathf.Clamp(subGroupIndices[curGroupIndex] + delta, 0, toggles.Length - 1);
			if (updatedIndex < toggles.Length)
			{
				toggles[updatedIndex].isOn = true;
				subGroupIndices[curGroupIndex] = updatedIndex;
			}
		}

		public void FocusPlayerStatus(bool isOn)
		{
			// Acts only when isOn is true. It finds whichever status slot is on and shows details
			// from that slot's Value.
			if (!isOn)
				return;

			var stateList = m_statusGroup.GetComponentsInChildren<UIPlayerStatus>().ToList();
			int subGroupIndex = stateList.FindIndex(m => m.GetComponent<Toggle>().isOn);
			UpdateStatusDetails(subGroupIndex, stateList[subGroupIndex].Value);

			curGroupIndex = 2;
			subGroupIndices[2] = subGroupIndex;
		}

		#endregion

		// 道具位置切换 进入/退出
		private void EnterItemSwitch()
		{
			if (changingItemSlot)
				return;

			int itemIndex = subGroupIndices[1];
			var theItem = _lastPopulateUC.Items.ItemList[itemIndex];
			// Empty slots cannot be moved.
			if (theItem == null)
				return;

			int arrowIndex = _lastPopulateUC.Items.FindVacancyOrNext(itemIndex);
			curArrowIndex = arrowIndex;
			// Delta 0 only clamps and positions the arrow at the starting slot.
			MoveArrow(0);

			slotArrow.gameObject.SetActive(true);
			// Drawn above the slots, with the item's icon at 30 percent alpha.
			slotArrow.transform.SetAsLastSibling();
			var im = slotArrow.GetChild(slotArrow.childCount - 1).GetComponent<Image>();
			if (im)
			{
				im.sprite = theItem.Icon;
				im.color = new Color(1, 1, 1, 0.3f);
			}

			changingItemSlot = true;
		}

		private void ExitItemSwitch(bool keep)
		{
			changingItemSlot = false;
			if (keep)
			{
				SwitchItemPosition(curArrowIndex);
			}

			slotArrow.gameObject.SetActive(false);
		}

		private void MoveArrow(int delta)
		{
			var toggles = m_itemGroup.GetComponentsInChildren<Toggle>();
			int updatedIndex = Mathf.Clamp(curArrowIndex + delta, 0, toggles.Length - 1);

			// Takes the slot's x but keeps the arrow's own y, so the arrow slides horizontally.
			var pos = toggles[updatedIndex].GetComponent<RectTransform>().anchoredPosition;
			pos.y = slotArrow.anchoredPosition.y;
			slotArrow.anchoredPosition = pos;
			curArrowIndex = updatedIndex;
		}

		#region 使用控制器

		// 使用控制器

		public void HandleMove(MoveDirection dir)
		{
			// While moving, Up and Down are ignored, so the row cannot change.
			if (changingItemSlot)
			{
				switch (dir)
				{
					case MoveDirection.Left:
						MoveArrow(-1);
						break;

					case MoveDirection.Right:
						MoveArrow(1);
						break;
				}
			}
			else
			{
				switch (dir)
				{
					case MoveDirection.Left:
						FocusPreviousOrNext(-1);
						break;

					case MoveDirection.Right:
						FocusPreviousOrNext(1);
						break;

					case MoveDirection.Up:
						SwitchGroup(-1);
						break;

					case MoveDirection.Down:
						SwitchGroup(1);
						break;
				}
			}
		}

		public void HandleSubmit()
		{
		}

		#endregion

		#region 资源管理

		private void OnDestroy()
		{
			MessageCenter.shared.UnRegister("UI_CHANGE_LANGUAGE_SETTINGS", OnLanguageChangedPopulate);
		}

		#endregion
	}
}
