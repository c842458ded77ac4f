using System;
using System.Collections.Generic;
using System.Linq;
using NorviLor;
using UnityEngine;
using UnityEngine.UI;

namespace SCBUI {
  public class UIRelicGroup : MonoBehaviour {
    [SerializeField]
    private Image icon;

    [SerializeField]
    private Toggle relic;

    [SerializeField]
    private ScrollRect root;

    private int index;
    private Dictionary<IPassiveSkill, Toggle> map;
    public ToggleGroup Root { get; private set; }
    public event Action<Toggle> onToggleFocused;
    public event Action<IPassiveSkill> onSkillSelected;

    public void SetIcon(Sprite sprite) {
      icon.sprite = sprite;
    }

    public void AddSkills(IEnumerable<IPassiveSkill> skills) {
      int i = 0;
      map = new Dictionary<IPassiveSkill, Toggle>(skills.Count());
      Root = root.content.GetComponent<ToggleGroup>();
      foreach (var skill in skills) {
        var toggle = Instantiate(relic);
        toggle.transform.SetParent(root.content);
        toggle.transform.localScale = Vector3.one;
        toggle.transform.localPosition = Vector3.zero;
        var image = toggle.GetComponent<Image>();
        if (image) {
          image.sprite = skill.Icon;
        }
        int j = i++;
        toggle.onValueChanged.AddListener(isOn => {
          if (isOn) {
            index = j;
            onSkillSelected?.Invoke(skill);
            onToggleFocused?.Invoke(toggle);
          }
        });
#if UNITY_EDITOR
        toggle.name = $"{ skill.ID }.{ skill.AsTableString() }";
#endif
        toggle.gameObject.SetActive(true);
        map.Add(skill, toggle);
      }
      float toggleWidth = relic.GetComponent<RectTransform>().sizeDelta.x;
      var grid = root.content.GetComponent<GridLayoutGroup>();
      float width = grid.padding.left + grid.padding.right;
      width += (map.Count * toggleWidth);
      width += ((map.Count - 1) * grid.spacing.x);

      RectTransform root2 = grid.GetComponent<RectTransform>();
      Vector2 rsize = root2.sizeDelta;
      if (rsize.x < width) {
        rsize.x = width;
        root2.sizeDelta = rsize;
      }
      LayoutRebuilder.MarkLayoutForRebuild(root2);
    }

    public void Focus(int delta) {
      int idx = UIHelper.FocusPrevOrNext(Root, delta);
      UIHelper.FocusContent(root, idx, () => {
        var pair = map.ElementAt(idx);
        onToggleFocused?.Invoke(pair.Value);
      });
    }

    public Toggle Select() {
      var pair = map.ElementAt(index);
      if (pair.Value.isOn) {
        onSkillSelected?.Invoke(pair.Key);
      } else {
        pair.Value.isOn = true;
      }
      return pair.Value;
    }

    public void DisableLayout() {
      var grid = root.content.GetComponent<LayoutGroup>();
      if (grid) {
        grid.enabled = false;
      }
    }
  }
}
