/*
 * Opens the path selector panel once, hides the object tagged Player, and invokes EV when the
 * panel finishes.
 */
using UnityEngine;
using UnityEngine.Events;

namespace LordeTo {
public class InvokePathSelector : MonoBehaviour
{
    public UnityEvent EV;

    private bool showed = false;

    public void Show() {
        if (showed)
            return;

        var ui = Instantiate(
            Resources.Load<ProceduralDungeon.UIPanelPathSelector>("UI/Panel-PathSelector")
        );
        if (ui) {
            var player = GameObject.FindWithTag("Player");
            if (player) {
                player.SetActive(false);
            }

            ui.OnFinished += EV.Invoke;
        }

        // Set even when nothing was shown, so later calls do nothing.
        showed = true;
    }
}

}
