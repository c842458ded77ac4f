/*
 * Runs a modal shop where relics buy grouped, upgradeable options. Setup needs AquiredSkills
 * already assigned; it builds one option list per category and parks each list under its tab, and
 * switching tabs moves the chosen list into the shared scroll container. Toggle listeners record
 * the selected index per category and fill the detail panel, while Move events step through
 * categories (clamped) and options (wrapped). Submit pays, raises OnLearn, and then either levels
 * the option up or rebuilds a first purchase as an unlocked toggle, which can unlock dependants.
 */
using UnityEngine;
using UnityEngine.UI;
using Rewired;
using AK.Wwise;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Collections;
using SeldaVan;
using LORVIRAUtility;
using UnityEngine.EventSystems;
using SCBUtility;

public class UIRelicShop : MonoBehaviour, ISubmitHandler, ICancelHandler, IMoveHandler
{
	[SerializeField] AK.Wwise.Event cancelSound = new AK.Wwise.Event();
	[SerializeField] AK.Wwise.Event confirmSound = new AK.Wwise.Event();
	[SerializeField] AK.Wwise.Event naviSound = new AK.Wwise.Event();
	public event Action<AquirableOption> OnLearn;
	public event Action OnCancel;
	public IReadOnlyDictionary<long, AquirableOption> AquiredSkills { get; set; }
	[SerializeField] CategoryToggle [] categoryToggleConfigs;
	[SerializeField] GameObject [] categoryTips;

	[SerializeField] ScrollRect optionArea;
	[SerializeField] ToggleGroup optionGroup;
	[SerializeField] Toggle optionToggle;
	[SerializeField] Toggle lockedToggle;
	int scrollTweenId;
	RectMask2D optionMask;
	Vector3 [] rectCorners;

	[SerializeField] Text optionName;

	[SerializeField] Text optionLevel;
	[SerializeField] Text optionParam;
	[SerializeField] Text optionDesc;
	[SerializeField] Text optionStory;
	[SerializeField] Image optionIcon;
	[SerializeField] Text relicCount;
	[SerializeField] Text confirmTip;

	Dictionary<string, Toggle> categoryMap;
	Dictionary<string, List<UIRelicOption>> optionMap;

	int curCategory;
	/// <summary>
	/// Remembered option index per category, so returning to a tab reselects the option last viewed
	/// there.
	/// </summary>
	int [] curSkillIndices;

	/// <summary>
	/// Reads and writes the slot of the current category, so curCategory must be set before
	/// curSkill is used.
	/// </summary>
	int curSkill {
		get
		{
			return curSkillIndices [curCategory];
		}
		set
		{
			curSkillIndices [curCategory] = value;
		}
	}

	bool busy;

	PlayerWallet playerWallet;

	public void Setup (PlayerWallet wallet, PlayerWallet.Currency currency, IEnumerable<IGrouping<string, AquirableOption>> options)
	{
		UnitUtility.EnableInput (false, "Dialog");
		UnitUtility.EnablePlayer (false);

		playerWallet = wallet;
		rectCorners = new Vector3 [4];
		optionMask = optionArea.GetComponentInChildren<RectMask2D> ();

		// Dragging the scrollbar would otherwise take selection away, so it is handed back to the
		// shop to keep Move, Submit and Cancel events arriving here.
		if (optionArea.vertical && optionArea.verticalScrollbar)
		{
			optionArea.verticalScrollbar.onValueChanged.AddListener (val => {
				EventSystem.current.SetSelectedGameObject (gameObject);
			});
		}

		int optionCount = options.Count ();
		curSkillIndices = new int [optionCount];
		optionMap = new Dictionary<string, List<UIRelicOption>> (optionCount);

		categoryMap = categoryToggleConfigs.ToDictionary (m => m.Category, m => m.Toggle);
		if (optionCount > categoryToggleConfigs.Length)
		{
			Debug.LogError (string.Format ("RelicShop: existing ({0}) toggles are fewer than required: {1}", categoryToggleConfigs.Length, optionCount));
		}
		// Clamped so the tips count only categories that can have a tab; they show only when two
		// or more remain.
		optionCount = Mathf.Min (optionCount, categoryToggleConfigs.Length);
		for (int i = 0; categoryTips != null && i < categoryTips.Length; i++)
		{
			categoryTips [i].SetActive (optionCount > 1);
		}

		Toggle firstCategory = null;
		foreach (var group in options)
		{
			Toggle tab;
			if (categoryMap.TryGetValue (group.Key, out tab))
			{
				if (!firstCategory)
				{
					firstCategory = tab;
				}
				AddGroup (group, tab);
			}
		}

		// Tabs whose category has no group are hidden, which also keeps them out of the active-tab
		// indexing used for curCategory.
		var unwantedPairs = categoryMap.Where (m => options.All (n => n.Key != m.Key)).Select (m => m.Value);
		foreach (var toggle in unwantedPairs)
		{
			toggle.gameObject.SetActive (false);
		}

		// Buying changes the wallet, so every price is refreshed after each OnLearn.
		OnLearn += op => UpdateAllPrice ();
		relicCount.text = string.Format ("{0}", wallet.Relics);

		if (firstCategory)
		{
			firstCategory.isOn = true;
		}

		EventSystem.current.SetSelectedGameObject (gameObject);
	}

	void AddGroup (IGrouping<string, AquirableOption> group, Toggle tab)
	{
		tab.name = group.Key;
		tab.onValueChanged.AddListener (ToggleGroup);
		List<UIRelicOption> options = new List<UIRelicOption> (group.Count ());
		List<AquirableOption> list = group.OrderBy (m => m.Cost).ToList ();
		list.Sort (AquirableOption.Compare);
		foreach (var o in list)
		{
			bool aquired = AquiredSkills.ContainsKey (o.Id);
			// An option is locked only when it is not yet acquired and its prerequisites are
			// unmet.
			bool locked = !aquired && !o.MeetPrerequisits (AquiredSkills);
			Toggle prefab = locked ? lockedToggle : optionToggle;
			UIRelicOption op = CreateOption (prefab, tab.transform, o, locked, aquired);
			op.gameObject.SetActive (false);
			options.Add (op);
		}
		optionMap.Add (group.Key, options);
	}

	UIRelicOption CreateOption (Toggle prefab, Transform parent, AquirableOption o, bool locked, bool aquired)
	{
		Toggle toggle = Instantiate (prefab);
		if (locked)
		{
			toggle.onValueChanged.AddListener (SelectLocked);
		}
		else
		{
			toggle.onValueChanged.AddListener (SelectUnlocked);
		}
		UIRelicOption item = toggle.GetComponent<UIRelicOption> ();
		if (item)
		{
			item.Option = o;
			item.SetGroup (optionGroup);
			// The icon comes from the pickup prefab for the option's id at its max level; a
			// missing asset only logs and leaves the icon unset.
			string assetPath = PassiveSkill_ItemPickUp.FormatPath (o.Id, o.MaxLevel);
			var skill = Resources.Load<PassiveSkill_ItemPickUp> (assetPath);
			if (skill)
			{
				item.SetIcon (skill.GetComponentInChildren<SpriteRenderer> ().sprite);
			}
			else
			{
				Debug.LogError (string.Format ("failed to get passiveskill: {0} level = {1} max = {2}", assetPath, o.Level, o.MaxLevel));
			}
			item.SetName (o.Name);
			item.SetLevel (aquired ? o.Level : 0);
			item.SetPrice (o.FullyUpgraded ? -1 : o.Cost, playerWallet);
		}
		toggle.transform.SetParent (parent);
		toggle.transform.localScale = Vector3.one;
		return item;
	}

	/// <summary>
	/// Every category toggle calls this on both on and off changes; each active tab either shows
	/// its list (when on) or parks it back under itself.
	/// </summary>
	void ToggleGroup (bool isOn)
	{
		foreach (var pair in categoryMap)
		{
			var toggle = pair.Value;
			if (toggle.gameObject.activeSelf)
			{
				var options = optionMap [pair.Key];
				if (toggle.isOn)
				{
					// The tab's position among active tabs is set before EnableGroup because
					// curSkill reads through curCategory.
					curCategory = categoryMap.Values.Where (m => m.gameObject.activeSelf).ToList ().IndexOf (toggle);
					EnableGroup (options);
				}
				else
				{
					DisableGroup (pair.Key, options);
				}
			}
		}
	}

	void EnableGroup (IList<UIRelicOption> list)
	{
		foreach (var item in list)
		{
			var rt = item as Component;
			rt.transform.SetParent (optionGroup.transform);
			rt.gameObject.SetActive (true);
		}
		StartCoroutine (CoSelectOption (list [curSkill].Toggle));
	}

	void DisableGroup (string key, IList<UIRelicOption> list)
	{
		foreach (var item in list)
		{
			var rt = item as Component;
			rt.gameObject.SetActive (false);
			rt.transform.SetParent (categoryMap [key].transform);
		}
	}

	IEnumerator CoSelectOption (Toggle toggle)
	{
		yield return new WaitForEndOfFrame ();
		if (optionGroup.transform.childCount == 0) { yield break; }
		if (toggle)
		{
			toggle.isOn = true;
			// Setting isOn to a value it already has fires no onValueChanged, so the listener is
			// invoked explicitly to refresh the details.
			toggle.onValueChanged.Invoke (true);
		}
		// Jumps to the top, then tweens toward the selected option, using the last child index as
		// the range.
		optionArea.verticalScrollbar.value = 1;
		ScrollSkillToView (optionGroup.transform.childCount - 1);
	}

	void SelectLocked (bool isOn)
	{
		var options = optionMap.Values.ElementAt (curCategory);
		// The toggle group keeps at most one option on; its index becomes the category's
		// remembered selection.
		int index = options.FindIndex (m => m.Toggle.isOn);
		if (index >= 0)
		{
			curSkill = index;
			UpdateLockedInfo (options [index]);
		}
		// Focus returns to the shop so the clicked toggle does not swallow later Move, Submit and
		// Cancel events.
		EventSystem.current.SetSelectedGameObject (gameObject);
	}

	void UpdateLockedInfo (UIRelicOption option)
	{
		var o = option.Option;
		string lang = LocalizeUtil.Suffix;

		optionName.text = o.Name;
		option.SetPrerequisites (AquiredSkills);
		optionDesc.text = option.Prerequisites;
		optionIcon.sprite = option.Icon.sprite;

		// Locked options show no level and no parameter row, and they list their prerequisites in
		// place of a description.
		optionLevel.text = "--";
		optionParam.transform.parent.gameObject.SetActive (false);
		optionStory.text = string.Empty;

		confirmTip.text = LocalizeUtil.GetLocalized ("localization", lang, "cn", "领悟");
		confirmTip.color = o.MeetPrerequisits (AquiredSkills) ? Color.white : Color.gray;
	}

	void SelectUnlocked (bool isOn)
	{
		var options = optionMap.Values.ElementAt (curCategory);
		int index = options.FindIndex (m => m.Toggle.isOn);
		if (index >= 0)
		{
			curSkill = index;
			UpdateUnlockedInfo (options [index]);
		}
		EventSystem.current.SetSelectedGameObject (gameObject);
	}

	void UpdateUnlockedInfo (UIRelicOption option)
	{
		var o = option.Option;
		optionName.text = o.Name;
		optionDesc.text = o.Description;
		optionStory.text = o.Story;
		optionIcon.sprite = option.Icon.sprite;
		// Level text appears only for acquired options that can still upgrade; the others show
		// dashes.
		optionLevel.text = AquiredSkills.ContainsKey (o.Id) && !o.FullyUpgraded ? string.Format ("{0}", o.Level) : "--";
		// The before → after row appears only when the option is not fully upgraded, MaxLevel is
		// not 1 and Level is not 1; both values use the option's own format string.
		if (o.FullyUpgraded || o.MaxLevel == 1 || o.Level == 1)
		{
			optionParam.transform.parent.gameObject.SetActive (false);
		}
		else
		{
			string parameter = o.GetParamFormat ();
			string value = string.Format (parameter, o.Current);
			string diff = string.Format (parameter, o.Param);
			optionParam.text = value + " → <color=#00FF00>" + diff + "</color>";
			optionParam.transform.parent.gameObject.SetActive (true);
		}

		string activeText = o.FullyUpgraded ? "已领悟" : "领悟";
		confirmTip.text = LocalizeUtil.GetLocalized ("localization", LocalizeUtil.Suffix, "cn", activeText);
		confirmTip.color = o.FullyUpgraded ? Color.gray : Color.white;
	}

	void UpdateAllPrice ()
	{
		var optionPairs = optionMap.Values;
		foreach (var options in optionPairs)
		{
			for (int i = 0; i < options.Count; i++)
			{
				var o = options [i];
				o.SetPrice (o.Option.FullyUpgraded ? -1 : o.Option.Cost, playerWallet);
			}
		}
	}

	void UpdatePrerequisites (AquirableOption condition)
	{
		var optionPairs = optionMap.Values;
		foreach (var options in optionPairs)
		{
			for (int i = 0; i < options.Count; i++)
			{
				var o = options [i];
				// An option is swapped for an unlocked one when it depends on the just-learned id,
				// has no level yet and now passes MeetPrerequisits.
				if (o.Option.Prerequisites.Any (m => m.Item1 == condition.Id) && !o.HasLevel && o.Option.MeetPrerequisits (AquiredSkills))
				{
					// The replacement takes the old sibling index and list slot, so the order and
					// the curSkill indices stay valid.
					int index = o.transform.GetSiblingIndex ();
					var newOption = CreateOption (optionToggle, o.transform.parent, o.Option, false, false);
					newOption.transform.SetSiblingIndex (index);
					options [i] = newOption;
					Destroy (o.gameObject);
				}
			}
		}
	}

	void NextCategory (int delta)
	{
		// Categories clamp at both ends instead of wrapping; at 0, a left move stays at 0 and
		// plays no switch sound.
		int count = optionMap.Count () - 1;
		int next = Mathf.Clamp (curCategory + delta, 0, count);
		if (next != curCategory)
		{
			curCategory = next;
			categoryMap.Values.Where (m => m.gameObject.activeSelf).ElementAt (next).isOn = true;
			AkSoundEngine.PostEvent ("Play_UI_Menu_Switch", gameObject);
		}
	}

	void NextSkill (int delta)
	{
		optionMask.rectTransform.GetWorldCorners (rectCorners);
		Rect container = new Rect (rectCorners [0], rectCorners [2] - rectCorners [0]);
		string key = optionMap.Keys.ElementAt (curCategory);
		int maxIndex = optionMap [key].Count - 1;
		int index = curSkill + delta;
		// Options wrap: with 5 options (maxIndex 4), moving down from 4 goes to 0 and moving up
		// from 0 goes to 4.
		if (index > maxIndex)
		{
			index = 0;
		}
		else if (index < 0)
		{
			index = maxIndex;
		}
		curSkill = index;
		UIRelicOption option = optionMap [key] [curSkill];
		(option as Component).GetComponent<RectTransform> ().GetWorldCorners (rectCorners);
		// Scrolls only when the option's bottom-left or top-left world corner lies outside the
		// mask's visible rectangle.
		if (!(container.Contains (rectCorners [0]) && container.Contains (rectCorners [1])))
		{
			ScrollSkillToView (maxIndex);
		}
		option.Toggle.isOn = true;
	}

	void ScrollSkillToView (int max)
	{
		LeanTween.cancel (scrollTweenId);
		// Scrollbar value 1 is the top; with max 4 and curSkill 1 the target is 0.75, and a
		// single-item list (max 0) stays at 1.
		float target = max > 0 ? 1f * (max - curSkill) / max : 1f;
		var tween = LeanTween.value (optionArea.verticalScrollbar.value, target, 0.3f);
		tween.setOnUpdate (value => {
			optionArea.verticalScrollbar.value = value;
		});
		tween.setEaseOutQuad ();
		scrollTweenId = tween.id;
	}

	/// <summary>
	/// On a first purchase, the old toggle is rebuilt as an unlocked one with the same data, asked
	/// to move to level 2 and put in the same list slot.
	/// </summary>
	void ReplaceLocked (UIRelicOption oldOption)
	{
		var toggle = Instantiate (optionToggle);
		toggle.onValueChanged.AddListener (SelectUnlocked);
		var option = toggle.GetComponent<UIRelicOption> ();
		if (oldOption && option)
		{
			option.CopyFrom (oldOption);
			UpdateOptionDetails (option, 2);
			var options = optionMap.Values.ElementAt (curCategory);
			int index = options.IndexOf (oldOption);
			options [index] = option;
		}
		Destroy (oldOption.gameObject);
		toggle.isOn = true;
	}

	void UpdateOptionDetails (UIRelicOption option, long nextLevel)
	{
		var ability = playerWallet.GetComponent<PlayerAbility> ();
		if (ability)
		{
			// When the ability reports a next level, the option takes it with its new cost and may
			// unlock dependants. Otherwise it is marked maxed with Level long.MaxValue and price
			// 0.
			if (ability.GetSkillLevelCost (option.Option, nextLevel))
			{
				option.SetLevel (nextLevel);
				option.SetPrice (option.Option.Cost, playerWallet);
				UpdatePrerequisites (option.Option);
			}
			else
			{
				option.Option.Level = long.MaxValue;
				option.SetLevel (long.MaxValue);
				option.SetPrice (0, playerWallet);
				ShowMaxLevelSfx (option);
			}
		}

		if (nextLevel > 1)
		{
			UpdateUnlockedInfo (option);
		}
	}

	void ShowMaxLevelSfx (UIRelicOption option)
	{
		// busy blocks Move and Submit until the flash callback has moved the maxed option to the
		// end of its list and sibling order and scrolled to it.
		busy = true;
		option.FlashWhite (() => {
			option.transform.SetAsLastSibling ();
			var options = optionMap.Values.ElementAt (curCategory);
			options.RemoveAt (curSkill);
			options.Add (option);
			curSkill = options.Count - 1;
			ScrollSkillToView (curSkill);
			busy = false;
			UpdatePrerequisites (option.Option);
		});
	}

	public void OnSubmit (BaseEventData eventData)
	{
		Submit ();
		eventData.Use ();
	}

	void ICancelHandler.OnCancel (BaseEventData eventData)
	{
		eventData.Use ();
		Cancel ();
	}

	public void OnMove (AxisEventData eventData)
	{
		if (busy) { return; }

		switch (eventData.moveDir)
		{
			case MoveDirection.Left:
				NextCategory (-1);
				break;
			case MoveDirection.Right:
				NextCategory (1);
				break;
			case MoveDirection.Up:
				NextSkill (-1);
				break;
			case MoveDirection.Down:
				NextSkill (1);
				break;
		}
		// The navigation sound plays for every handled move, even when a clamp leaves the category
		// unchanged.
		naviSound.Post (playerWallet.gameObject);
		eventData.Use ();
	}

	public void Submit ()
	{
		if (busy)
		{
			return;
		}
		// A purchase stops silently when the shop is busy, the option is fully upgraded,
		// prerequisites are missing or Pay fails; the cost is cast to int for Pay.
		var options = optionMap.Values.ElementAt (curCategory);
		UIRelicOption option = options [curSkill];
		AquirableOption aquireOption = option.Option;
		if (aquireOption.FullyUpgraded)
		{
			return;
		}
		if (!aquireOption.MeetPrerequisits (AquiredSkills))
		{
			Debug.Log ("prerequisits needed to aquire skill " + aquireOption.Name);
			return;
		}
		if (!playerWallet.Pay ((int)aquireOption.Cost, PlayerWallet.Currency.Relic))
		{
			return;
		}
		confirmSound.Post (playerWallet.gameObject);

		// Level is read before OnLearn runs, so the branch follows the pre-purchase level: above 1
		// levels up, otherwise the first-purchase path runs.
		bool hasLevel = (aquireOption.Level > 1);
		OnLearn?.Invoke (aquireOption);
		if (hasLevel)
		{
			UpdateOptionDetails (option, aquireOption.Level + 1);
		}
		else
		{
			ReplaceLocked (option);
		}
		relicCount.text = string.Format ("{0}", playerWallet.Relics);
	}

	public void Cancel ()
	{
		cancelSound.Post (playerWallet.gameObject);
		OnCancel?.Invoke ();
		Destroy (gameObject);
	}

	[Serializable]
	class CategoryToggle
	{
		public string Category;
		public Toggle Toggle;
	}
}
