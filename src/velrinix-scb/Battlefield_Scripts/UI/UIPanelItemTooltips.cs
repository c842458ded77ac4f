/*
 * A tooltip panel that fills in an icon, title, description, cooldown and category text and can
 * show itself. The first UpdateContent overload splits the description at newlines. Its first line
 * becomes the body, with '|' turned into line breaks, and its second line becomes the cooldown
 * text, with the cooldown panel shown. The second overload shows no cooldown or category. Title,
 * Category, CoolDown and CDPanel are null-checked, so the prefab may omit them.
 */
using System;
using System.Collections.Generic;
using SCB;
using SCBUI;
using NorviLor;
using UnityEngine;
using UnityEngine.UI;

public class UIPanelItemTooltips : ToggleTooltip
{
    public GameObject CDPanel;

    public Image outerPanel;

    public Image innerPanel;

    public Image Icon;

    public Text Title;

    public Text Description;

    public Text CoolDown;

    public Text Category;
    
    public Text Price;

    public GameObject originPrice;
    
    public Text discountPrice;
    
    public Text discount;

    public GameObject PricePanel;
    
    public GameObject DiscountPanel;

    [SerializeField]
    private GameObject tooltip;

    public void Clear()
    {
        // Hides the icon by making it transparent; UpdateContent makes it opaque again.
        this.Icon.color = new Color(1f, 1f, 1f, 0f);
        this.Description.text = string.Empty;
    }

    public void UpdateSize()
    {
        this.Icon.SetNativeSize();
    }

    public void UpdateContent(Sprite icon, string title, string description, string skillCategory,
        bool needOpenPanel = true)
    {
        this.Icon.sprite = icon;
        this.Icon.color = Color.white;
        if(this.Title)
            this.Title.text = title;
        
        
        // Example: "Heals|allies\n10s" gives the body "Heals", a line break, "allies", and the
        // cooldown "10s". Lines after the second are dropped.
        string[] splitStr = description.Split('\n');
        
        if (splitStr.Length > 1)
        {
            // Colour replacement runs on the first line only, before '|' is turned into a newline.
            UIHelper.GetInstance().replaceTextColor(ref splitStr[0]);
            string realDescription = splitStr[0].Replace('|', '\n');
            this.Description.text = realDescription;
            if(this.CoolDown)
                this.CoolDown.text = splitStr[1];
            if(this.CDPanel != null)
                this.CDPanel.SetActive(true);
        }
        else
        {
            UIHelper.GetInstance().replaceTextColor(ref description);
            this.Description.text = description;
            if(this.CDPanel != null)
                this.CDPanel.SetActive(false);
        }
        
        if(this.Category != null)
            this.Category.text = skillCategory != null ? skillCategory : string.Empty;
        if(needOpenPanel)
            base.gameObject.SetActive(true);
    }
    
    public void UpdateContent(Sprite icon, string title, string description, 
        bool needOpenPanel = true)
    {
        this.Icon.sprite = icon;
        this.Icon.color = Color.white;
        if(this.Title)
            this.Title.text = title;
        if(this.Category)
            this.Category.text = string.Empty;
        if(this.CDPanel != null)
            this.CDPanel.SetActive(false);
        UIHelper.GetInstance().replaceTextColor(ref description);
        this.Description.text = description;
        if(needOpenPanel)
            base.gameObject.SetActive(true);
    }

    /// <summary>
    /// Joins, with commas and in enum order, the names of the PassiveSkillCategory members whose
    /// bits are set in category. A member with value 0 never matches. The trailing comma is
    /// removed, and the result is empty when nothing matches.
    /// </summary>
    public string CategoryIntToString(int category)
    {
        var strcate = "";
        foreach (PassiveSkillCategory cate in Enum.GetValues(typeof(PassiveSkillCategory)))
        {
            if ((category & (int) (cate)) > 0)
            {
                strcate += cate.ToString();
                strcate += ",";
            }
        }

        if (strcate.Length > 0)
            strcate = strcate.Remove(strcate.Length - 1);
        return strcate;
    }

    /// <summary>
    /// Hides only the inner tooltip object, not this panel.
    /// </summary>
    public void DisableTooltip()
    {
        if(this.tooltip)
            this.tooltip.SetActive(false);
    }
}
