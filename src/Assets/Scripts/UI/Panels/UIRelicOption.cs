/*
 * Renders one purchasable option entry: icon, name, level toggles, a price colored by what the
 * wallet can afford, and prerequisite text built from database lookups. The Option property must
 * be set before SetLevel, SetPrerequisites or CopyFrom, which read it. CopyFrom clones another
 * entry's option, icon, toggle group and place in the hierarchy. FlashWhite punches the background
 * to white before running a callback.
 */
using System.Collections.Generic;
using System.Linq;
using System.Text;
using SeldaVan;
using UnityEngine;
using UnityEngine.UI;

public class UIRelicOption : MonoBehaviour {

	[SerializeField]
	Image icon;
	[SerializeField]
	Image background;
	[SerializeField]
	Image rupee;
	[SerializeField]
	Text nameLabel;
	[SerializeField]
	Text price;
	[SerializeField]
	Toggle[] levels;

	Toggle toggle;
	public AquirableOption Option { get; set; }
	public string Prerequisites { get; private set; }

	public bool HasLevel {
		get {
			return levels != null && levels.Length != 0;
		}
	}

	void Awake() {
		toggle = GetComponent<Toggle>();
	}

	public void SetIcon(Sprite sprite)
	{
		icon.sprite = sprite;
		icon.preserveAspect = true;
	}
		
	public void SetName(string opName)
	{
		if (nameLabel) {
				nameLabel.text = opName;
		}
	}

	public void SetLevel(long level) {
		if (level <= 0) {
			foreach (var t in levels)
				t.gameObject.SetActive(false);
			return;
		}

		// Toggles up to MaxLevel are shown, and those below level - 1 are on. For example,
		// MaxLevel 3 and level 2 show three toggles with only the first on.
		for (var i = 0; i < levels.Length; ++i) {
			if (i + 1> Option.MaxLevel) {
				levels[i].gameObject.SetActive(false);
			} else {
				levels[i].gameObject.SetActive(true);
				levels[i].isOn = i < level - 1;
			}
		}
	}

	public void SetPrerequisites(System.Collections.Generic.IReadOnlyDictionary<long, AquirableOption> aquired)
	{
		// Each prerequisite pairs a skill id (Item1) with a required level (Item2).
		if (!Option.Prerequisites.Any()) {
			Prerequisites = string.Empty;
			return;
		}

		var builder = new StringBuilder();
		var suffix = LocalizeUtil.Suffix;
		var require = LocalizeUtil.GetLocalized("localization", suffix, "cn", "需要领悟");
		var level = LocalizeUtil.GetLocalized("localization", suffix, "cn", "等级");

		builder.AppendFormat("{0}: \n", require);

		for(var i = 0; i != Option.Prerequisites.Count(); ++i) {
			var dep = Option.Prerequisites.ElementAt(i);
			var color = "red";
			AquirableOption op;
			// Green only when the skill is already acquired at or above the required level;
			// otherwise red.
			if (aquired.TryGetValue(dep.Item1, out op)) {
				if (op.Level >= dep.Item2) {
					color = "green";
				}
			}

			// The skill name comes from the passive_skill column for the current localization
			// suffix.
			var sql = string.Format("select name_{0} from passive_skill where id = {1}", suffix, dep.Item1);
			DbUtil.active.Read(sql, reader => {
				string name = reader.GetString(0);
				builder.AppendFormat("<color={0}>{1} ({2}: {3})</color>", color, name,level, dep.Item2);
			});
			// Lines are separated by newlines, with none after the last prerequisite.
			if (i < Option.Prerequisites.Count() - 1) {
				builder.AppendLine();
			}
		}
		Prerequisites = builder.ToString();
	}

	public void SetPrice(long value, PlayerWallet wallet) {
		var afford = wallet.Afford((int)value, PlayerWallet.Currency.Relic);
		var color = afford ? "white" : "red";
		// A zero or negative price clears the text and hides the currency icon.
		if (value <= 0) {
			price.text = string.Empty;
		} else {
			price.text = string.Format("<color={0}>{1}</color>", color, value);
		}

		if (rupee) {
			rupee.gameObject.SetActive(value > 0);
		}
	}
	public void SetBackgroundColor(Color color) {
		background.color = color;
	}

	public void CopyFrom(UIRelicOption other) {
		this.Option = other.Option;
		this.nameLabel.text = this.Option.Name;
		this.icon.sprite = other.icon.sprite;
		this.toggle.group = other.toggle.group;

		this.transform.SetParent(other.transform.parent);
		this.transform.SetSiblingIndex(other.transform.GetSiblingIndex());
		this.transform.localScale = Vector3.one;
	}

	public void FlashWhite(System.Action callback) {
		var picker = LeanTween.color(background.rectTransform, Color.white, 0.2f);
		picker.setEasePunch();
		picker.setOnComplete(callback);
	}

	public Image Icon
	{
		get
		{
			return icon;
		}
	}

	public Toggle Toggle {
		get {
			return toggle;
		}
	}

	public void SetGroup(ToggleGroup g)
	{
		this.toggle.group = g;
	}
}
