// The dungeon's HUD: the row of relics the player holds, one UIRelic a slot (the oldest relic first), and PlayerHPTest, which
// once the player is dead fades its foreground to black and ends the run.
using UnityEngine;
using UnityEngine.UI;

public static partial class Scenes
{
    public static GameObject Hud()
    {
        var hud = new GameObject("HUD", typeof(RectTransform), typeof(Canvas), typeof(CanvasGroup));
        var foreground = UI("Foreground", hud, typeof(Image)).GetComponent<Image>();
        foreground.color = Color.clear;
        Set(hud.AddComponent<PlayerHPTest>(), "Foreground", foreground);
        var row = UI("Relics", hud, typeof(HorizontalLayoutGroup));
        for (int i = 0; i < 3; i++)
        {
            var slot = UI("Relic" + i, row, typeof(Animator));
            slot.SetActive(false);
            var relic = slot.AddComponent<UIRelic>();
            foreach (var part in new[] { "relics", "background", "countdown" }) Set(relic, part, UI(part, slot, typeof(Image)).GetComponent<Image>());
            Set(relic, "percentage", UI("percentage", slot, typeof(Text)).GetComponent<Text>());
            Set(relic, "triggerParam", "trigger");
            slot.SetActive(true);
        }
        return hud;
    }
}
