/*
 * Picks the Text component's minimum auto-resize font size when enabled: "cn" and "en" suffixes
 * use their own values, and any other suffix leaves it unchanged.
 */
using UnityEngine;
using UnityEngine.UI;

public class UITextAutoSize : MonoBehaviour
{
	[SerializeField]
	private Text textComponent;

	public int CNTextMinSize;

	public int ENTextMinSize;

	private void OnEnable()
	{
		if (textComponent == null)
		{
			textComponent = GetComponent<Text>();
		}
		if (textComponent)
		{
			switch (LocalizeUtil.Suffix)
			{
				case "cn":
					textComponent.resizeTextMinSize = CNTextMinSize;
					break;
				case "en":
					textComponent.resizeTextMinSize = ENTextMinSize;
					break;
			}
		}
	}
}
