/*
 * Drives one item tile: it shows an icon at the sprite's native size, writes the max and current
 * counts, and tints its own background Image while toggled on. Awake stores the background's
 * starting color so that OnToggle can put it back when the tile is toggled off.
 */
using UnityEngine.UI;
using UnityEngine;

public class UIItemIconPanelToolTip : MonoBehaviour {
    public Image itemIcon;
    public Text MaxCount;
    public Text CurrentCount;
    private Image Background;
    private Color defaultColor;

    [SerializeField]
    private GameObject amount;

    private void Awake() {
        Background = gameObject.GetComponent<Image>();
        defaultColor = Background.color;
    }

    public void UpdateIcon(Sprite sprite) {
        itemIcon.sprite = sprite;
        itemIcon.SetNativeSize();
    }

    public void UpdateInfo(Image icon, int maxCount, int currentCount) {
        this.itemIcon = icon;
        MaxCount.text = maxCount.ToString();
        CurrentCount.text = currentCount.ToString();
    }

    public void OnToggle(bool isOn) {
        var col = isOn ? new Color(1, 1, 1, 0.2f) : defaultColor;
        // Looks up the background here if Awake has not run yet.
        if (!Background) {
            Background = gameObject.GetComponent<Image>();
            defaultColor = Background.color;
        }
        Background.color = col;
    }

    public void DisableAmount() {
        amount.SetActive(false);
    }
}
