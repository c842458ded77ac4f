/*
 * Fills a scrollable pause page with one row per skill category, then shows details for the
 * selected skill and moves a cursor over it. PopulateRelics reads each skill's category from the
 * database, drops categories 0 and 5, sorts the rest and spawns a UIRelicGroup row for each one.
 * Each row reports selection to UpdateDetails and focus to UpdateCursor. groupIndex is the shared
 * row position that HandleMove, SelectGroup, UpdateCursor and CoSelectFirst read or write. The
 * first selection waits for OnEnable through pendingSelection, because coroutines only run on an
 * active object.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Data.Common;
using System.Linq;
using Mivador;
using SeldaVan;
using NorviLor;
using UnityEngine;
using UnityEngine.Assertions;
using UnityEngine.EventSystems;
using UnityEngine.UI;

namespace SCBUI {

  public class UIRelicBook : MonoBehaviour, IPausePage {
    [SerializeField]
    private ScrollRect relicView;

    [SerializeField]
    private UIRelicGroup prefab;
    
    [SerializeField]
    private Sprite[] categories;

    [SerializeField]
    private Transform cursor;

    [SerializeField]
    private float relicGroupHeight = 73f;

    /// <summary>
    /// Index into relicGroups of the focused row. SelectGroup wraps it around and ClearAll resets
    /// it to 0.
    /// </summary>
    private int groupIndex;
    private List<UIRelicGroup> relicGroups;
    /// <summary>
    /// Set by PopulateRelics and cleared by CoSelectFirst, so the first row is auto-selected once,
    /// the next time the page is enabled.
    /// </summary>
    private bool pendingSelection;

    // Details
    [SerializeField]
    private Image icon;

    [SerializeField]
    private Image max;

    [SerializeField]
    private Text relicName;

    [SerializeField]
    private Text relicDesc;

    [SerializeField]
    private Toggle[] relicLevels;

    private IPassiveSkill currentSkill;
    public bool IsBusy {
      get {
        return false;
      }
    }

    public void PopulateRelics(IEnumerable<IPassiveSkill> skills) {
      // Without an active database no category can be read, so the list is left as it was.
      if (DbUtil.active == null) {
        return;
      }
      var size = relicView.content.sizeDelta;
      pendingSelection = true;

      // The query is deferred, so Any, Count and foreach each re-run it in full, reading the
      // database once per skill on every pass.
      var groups =
          skills
          .Select(m => {
            // A skill with a non-numeric ID, or with no matching row, keeps category 0 and is
            // removed by the filter below.
            long category = 0;
            if (long.TryParse(m.ID, out long id)) {
              var qry = $"select category from passive_skill where id = {id}";
              DbUtil.active.Read(qry, reader => {
                category = reader.GetInt64(0);
              });
            }
            return new { skill = m, Category = category };
          })
          .Where(m => m.Category > 0 && m.Category != 5)
          .GroupBy(m => m.Category)
          .OrderBy(m => m.Key);

      bool anyRelic= groups.Any();

      // When no category remains, the details and cursor are hidden and the content height
      // collapses to zero.
      max.gameObject.SetActive(anyRelic);
      icon.gameObject.SetActive(anyRelic);
      cursor.gameObject.SetActive(anyRelic);
      relicName.gameObject.SetActive(anyRelic);
      relicDesc.gameObject.SetActive(anyRelic);

      if (!anyRelic) {
        size.y = 0f;
        relicView.content.sizeDelta = size;
        return;
      }

      relicGroups = new List<UIRelicGroup>(groups.Count());

			foreach(var g  in groups) {
        var group = AddGroup(g.Key, g.Select(m => m.skill));
        relicGroups.Add(group);
      }

      // Content height grows linearly with the row count: three rows at 73 give 219.
      var height = relicGroupHeight * relicGroups.Count;
      size.y = height;
      relicView.content.sizeDelta = size;
    }

    public void ClearAll() {
      if (relicGroups == null) {
        return;
      }
      foreach(var group in relicGroups) {
        if (group) {
          GameObject.Destroy(group.gameObject);
        }
      }
      relicGroups = null;
      groupIndex = 0;
    }

    private void Awake() {
      MessageCenter.shared.Register("UI_CHANGE_LANGUAGE_SETTINGS", UpdateRelicDetails);
    }

    private void OnEnable() {
      if (pendingSelection) {
        StartCoroutine(CoSelectFirst());
      }
      // Selection is parked on the root object rather than on a toggle, since row and relic
      // changes arrive through HandleMove.
      EventSystem.current.SetSelectedGameObject(transform.root.gameObject);
    }

    private void OnDestroy() {
      MessageCenter.shared.UnRegister("UI_CHANGE_LANGUAGE_SETTINGS", UpdateRelicDetails);
    }

    private IEnumerator CoSelectFirst() {
      if (relicGroups == null) {
        yield break;
      }
      yield return null;
      pendingSelection = false;
      if (relicGroups.Count > 0) {
        // groupIndex is 0 after a fresh populate. Select turns on the row's remembered toggle, or
        // re-raises onSkillSelected if it is already on.
        Toggle toggle = relicGroups[groupIndex].Select();
        UpdateCursor(toggle);
      }
      // Must wait two frames in order to correct the width
      yield return null;
      // Once the second frame has passed, each row's layout component is disabled, leaving its
      // toggles where the layout placed them.
      foreach (var group in relicGroups) {
        group.DisableLayout();
      }
    }

    private UIRelicGroup AddGroup(long category, IEnumerable<IPassiveSkill> skills) {
      var group = Instantiate(prefab);
      group.transform.SetParent(relicView.content);
      group.transform.localScale = Vector3.one;
      group.transform.localPosition = Vector3.zero;
      // Sprites are chosen by category minus one and clamped: category 3 uses categories[2], and
      // category 9 with four sprites uses categories[3].
      var index = Mathf.Clamp((int)category - 1, 0, categories.Length - 1);
      group.SetIcon(categories[index]);
      group.AddSkills(skills);
      group.onSkillSelected += UpdateDetails;
      group.onToggleFocused += UpdateCursor;
      group.gameObject.SetActive(true);
      return group;
    }

    private IEnumerator CoUpdateViewport(Toggle relic) {
      // Waits a frame so the toggle's position is settled, then converts it into the scroll view's
      // local space for the cursor.
      yield return null;
      RectTransform rect = relic.GetComponent<RectTransform>();
      Vector2 pos = relicView.transform.InverseTransformPoint(rect.position);
      cursor.localPosition = pos;

      cursor.gameObject.SetActive(true);
      EventSystem.current.SetSelectedGameObject(this.transform.root.gameObject);
    }

    [OnMessage("UI_CHANGE_LANGUAGE_SETTINGS")]
    private void UpdateRelicDetails(object w = null, object l = null) {
			if (currentSkill == null) {
        return;
      }
      var locale = LocalizeUtil.Suffix;
      var name = LocalizeUtil.GetLocalized("passive_skill", $"name_{locale}", "id", currentSkill.ID);
			var desc = PassiveSkillBase.GetFormattdDescription(currentSkill as PassiveSkillBase);

      icon.sprite = currentSkill.Icon;
      relicName.text = name;
      relicDesc.text = desc;
    }

    private void UpdateDetails(IPassiveSkill skill) {
      currentSkill = skill;

      UpdateRelicDetails();

      var skills = PlayerAbility.AquiredSkills;
      bool owned = false;
      bool reachedLimit = false;
      long level = 0;
      // For an owned skill, e.g. level 2 with max level 3, toggles 0 and 1 are on, toggles 0 to 2
      // are shown and the max badge stays hidden. Unowned skills hide every level toggle.
      long levelmax = relicLevels.Length;
      if (long.TryParse(skill.ID, out long id) && skills.ContainsKey(id)) {
        owned = true;
        level = skills[id].Level;
        var qry = $"select max(level) from skill_level_cost where id = {id}";
        DbUtil.active.Read(qry, reader => {
          levelmax = reader.GetInt64(0);
        });

        reachedLimit = level == levelmax;
      }

      for (int i = 0; i < relicLevels.Length; i++) {
        var toggle = relicLevels[i];
        if (owned) {
          toggle.isOn = i < level;
        }
        toggle.gameObject.SetActive(owned && i < levelmax);
      }

      max.gameObject.SetActive(reachedLimit);
    }

    private void UpdateCursor(Toggle relic) {
      var rg = relic.GetComponentInParent<UIRelicGroup>();
      if (rg) {
        // Keeps groupIndex in step when focus reaches a toggle in another row.
        groupIndex = relicGroups.IndexOf(rg);
      }
      StartCoroutine(CoUpdateViewport(relic));
    }

    /// <summary>
    /// Left and right move within the current row; up and down switch rows.
    /// </summary>
    public void HandleMove(MoveDirection dir) {
      if (relicGroups == null) {
        return;
      }
      switch (dir) {
        case MoveDirection.Left:
          FocusRelic(-1);
          break;
        case MoveDirection.Right:
          FocusRelic(+1);
          break;
        case MoveDirection.Up:
          SelectGroup(-1);
          break;
        case MoveDirection.Down:
          SelectGroup(+1);
          break;
      }
    }

    private void SelectGroup(int delta) {
      if (relicGroups == null) {
        return;
      }
      // Wraps around at both ends: with 3 rows, moving up from 0 lands on 2 and moving down from 2
      // lands on 0.
      groupIndex += delta;
      if (groupIndex >= relicGroups.Count) {
        groupIndex = 0;
      } else if (groupIndex < 0) {
        groupIndex = relicGroups.Count - 1;
      }
      var group = relicGroups[groupIndex];
      var relic = group.Select();
      // The cursor stays hidden until FocusContent scrolls to the row and the callback places it
      // again.
      UIHelper.FocusContent(relicView, groupIndex, () => {
        UpdateCursor(relic);
      });
      cursor.gameObject.SetActive(false);
    }

    private void FocusRelic(int delta) {
      // The row's Focus ends in onToggleFocused, which calls UpdateCursor and shows the cursor
      // again.
      cursor.gameObject.SetActive(false);
      if (relicGroups != null) {
        relicGroups[groupIndex].Focus(delta);
      }
    }

    /// <summary>
    /// Submit has no effect on this page.
    /// </summary>
    public void HandleSubmit() {
    }
  }
}
