/*
 * Fills a weapon info card with its icon, title, story and category, and shows the damage value
 * inside a rich-text color tag built from atkColor.
 */
using System;
using NorviLor;
using UnityEngine;
using UnityEngine.UI;

public class UIWeaponEnhanceInfoPanel : MonoBehaviour
{
    [SerializeField]
    private Image icon;

    [SerializeField]
    private Text title;

    [SerializeField]
    private Text category;

    [SerializeField]
    private Text attack;

    [SerializeField]
    private Text story;

    [SerializeField]
    private Color atkColor;

    public void Populate (WeaponBase weapon)
    {
        icon.sprite = weapon.Icon;
        title.text = weapon.WeaponTitle;
        story.text = weapon.DescNoSize;
        category.text = weapon.DisplayCategoryName;

        // Keeps only what follows the last ': ', so 'Attack: 12' shows '12'.
        var s = weapon.DamageText.LastIndexOf (": ", StringComparison.InvariantCulture);
        var content = weapon.DamageText.Substring (s + 2);
        var color = ColorUtility.ToHtmlStringRGB (atkColor);
        attack.text = "<color=#" + color + ">" + content + "</color>";
    }
}
