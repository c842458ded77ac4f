/*
 * Sets each grouped Text from its cn source string, using the named table and the current
 * LocalizeUtil.Suffix. The texts are reapplied whenever UI_CHANGE_LANGUAGE_SETTINGS is posted
 * through MessageCenter. Awake registers and applies once, and OnDestroy unregisters.
 */
using System.Collections.Generic;
using Mivador;
using UnityEngine;
using UnityEngine.UI;

public class LocalizedText : MonoBehaviour
{
	[SerializeField]
	string localizedTableName = "localization";

	[SerializeField]
	List<LocalizeTextGroup> textGroups = new List<LocalizeTextGroup>();

	[System.Serializable]
	public struct LocalizeTextGroup
	{
		public Text textElement;
		public string cnText;
	}

	public void AddTextGroup(Text textElement, string cnText)
	{
		textGroups.Add(new LocalizeTextGroup() { textElement = textElement, cnText = cnText });
	}

	[OnMessage("UI_CHANGE_LANGUAGE_SETTINGS")]
	void OnLanguageChanged(object w = null, object l = null)
	{
		foreach (var group in textGroups)
		{
			if (group.textElement == null)
				continue;
			group.textElement.text = LocalizeUtil.GetLocalized(localizedTableName, LocalizeUtil.Suffix, "cn", group.cnText);
		}
	}
	private void Awake() {
		Mivador.Share<MessageCenter>.shared.Register("UI_CHANGE_LANGUAGE_SETTINGS", OnLanguageChanged);
		OnLanguageChanged();
	}

	private void Start()
	{
		// With no groups configured, hands the whole GameObject to LocalizeUtil.LocalizeText
		// instead.
		if (textGroups.Count == 0)
		{
			LocalizeUtil.LocalizeText(this.gameObject, false);
			return;
		}
		// Applies again so that groups added through AddTextGroup after Awake are localized as
		// well.
		OnLanguageChanged();
	}
	private void OnDestroy() {
		Mivador.Share<MessageCenter>.shared.UnRegister("UI_CHANGE_LANGUAGE_SETTINGS", OnLanguageChanged);
	}
}
