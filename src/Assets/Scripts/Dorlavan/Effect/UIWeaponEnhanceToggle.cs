/*
 * Drives one weapon button on the enhance screen: it shows the weapon icon, a price coloured by
 * affordability with an optional discount, and a row of level marks cloned from a template.
 * ShowSfx plays an effect at the icon while blanking it and fading it back.
 */
using UnityEngine;
using UnityEngine.UI;

[RequireComponent (typeof (Toggle))]
public class UIWeaponEnhanceToggle : MonoBehaviour
{
    /// <summary>
    /// Last value given to SetPrice, read back by the enhance screen when it charges.
    /// </summary>
    public int Price { get; private set; }

    [SerializeField]
    private Image icon;

    [SerializeField]
    private Text price;

    [SerializeField]
    private Toggle levelMark;

    private Toggle toggle;
    /// <summary>
    /// Looked up on first use and cached.
    /// </summary>
    public Toggle Toggle
    {
        get
        {
            if (!toggle)
            {
                toggle = GetComponent<Toggle> ();
            }
            return toggle;
        }
    }

    [SerializeField]
    private ParticleSystem sfxPrefab;

    private Sprite weaponIcon;

    public void ShowSfx ()
    {
        // Without an effect prefab, the icon fade is skipped as well.
        if (!sfxPrefab)
        {
            return;
        }

        // Tweens 1 to 0 over 0.3 s: the sprite is blanked at start, alpha follows the value, and
        // at the end the stored sprite and full white are restored.
        var t = LeanTween.value (1, 0, 0.3f);
        t.setOnStart (() =>
        {
            icon.sprite = null;
        });
        t.setOnComplete (() =>
        {
            icon.sprite = weaponIcon;
            icon.color = Color.white;
        });
        t.setOnUpdate ((float val) =>
        {
            icon.color = new Color (1f, 1f, 1f, val);
        });

        var sfx = Instantiate (sfxPrefab);
        sfx.transform.position = icon.transform.position;
        sfx.Play ();
        Destroy (sfx.gameObject, 5f);
    }

    /// <summary>
    /// Visits max(existing marks, max) children: those at or past max are hidden, missing ones
    /// below max are cloned from levelMark, and the first level ones are checked. E.g. 1 child and
    /// SetLevel(2, 3) clones two and checks two; SetLevel(0, 0) hides all.
    /// </summary>
    public void SetLevel (int level, int max)
    {
        Transform parent = levelMark.transform.parent;
        int count = parent.childCount;
        for (int i = 0, len = Mathf.Max (count, max); i < len; i++)
        {
            if (i >= max)
            {
                parent.GetChild (i).gameObject.SetActive (false);
                continue;
            }

            Toggle x = null;
            if (i >= count)
            {
                x = Instantiate (levelMark, parent);
            }
            if (x == null)
            {
                x = parent.GetChild (i).GetComponent<Toggle> ();
            }
            x.isOn = i < level;
            x.gameObject.SetActive (true);
        }
    }

    public void SetIcon (Sprite sprite)
    {
        weaponIcon = sprite;
        icon.sprite = sprite;
        icon.gameObject.SetActive (sprite != null);
    }

    public void SetPrice (int value, bool afford = true, float discount = 0)
    {
        var color = afford ? "white" : "red";
        // Discount appears as a green negative percentage at 70% of the price font size.
        var sale = discount > 0 ? string.Format ("<size={1}><color=green> (-{0:P0})</color></size>", discount, price.fontSize * 0.7f) : string.Empty;
        Price = value;
        // Zero or negative prices show '--', without colour or discount.
        price.text = value <= 0 ? "--" : string.Format ("<color={0}>{1}</color>{2}", color, value, sale);
    }
}
