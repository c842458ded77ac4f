/*
 * Tooltip panel showing an icon, title and description; UpdateContent writes all three and then
 * makes the panel visible.
 */
using UnityEngine;
using UnityEngine.UI;

public class UIPanelGearTooltips : SCBUI.ToggleTooltip
{
    public GameObject CDPanel;
    public Image outerPanel;
    public Image innerPanel;
    public Image Icon;
    public Text Title;
    public Text Description;

    public void UpdateContent(Sprite icon, string title, string description)
    {
        Icon.sprite = icon;
        Title.text = title;
        Description.text = description;
        gameObject.SetActive(true);
    }
}
