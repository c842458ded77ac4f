/*
 * Offers a limited number of trades between the player's max HP and max roll. ShowOptions fills
 * the shared menu dialog with a localized entry for each trade the player can afford. The
 * parameterless Sacrifice then reads the chosen button's label back into an option, applies it and
 * counts the use against MaxCount.
 */
using System;
using Fungus;
using UnityEngine;

namespace GameEvents {
    [RequireComponent(typeof(InGameEvents))]
    public class FemaleDevil : MonoBehaviour {
        [Flags]
        enum Option : byte {
            None,
            Hp = 1 << 0,
            Roll = 1 << 1,
        }

        /// <summary>
        /// Uses so far; only CanSacrifice() compares it with MaxCount.
        /// </summary>
        private int count;
        private InGameEvents inGameEvents;

        public int MaxCount = 3;

        private void Awake() {
            inGameEvents = GetComponent<InGameEvents>();
        }

        public bool CanSacrifice() {
            if (count >= MaxCount) {
                return false;
            }

            // GetValues also yields None, which the private overload rejects.
            foreach (Option opt in Enum.GetValues(typeof(Option))) {
                if (CanSacrifice(opt)) {
                    return true;
                }
            }
            return false;
        }

        public bool CanSacrifice(string option) {
            Option opt;
            // Parsing ignores case; an unparsable name yields false.
            return Enum.TryParse(option, true, out opt) && CanSacrifice(opt);
        }

        private bool CanSacrifice(Option opt) {
            var u = InGameEvents.GetPlayer<SeldaVan.UnitController>();
            var roll = InGameEvents.GetPlayer<PlayerRollController>();
            switch (opt) {
                case Option.Hp:
                    return u.CurrentHP > 1;
                case Option.Roll:
                    return roll.RollMax > 2;
                default:
                    return false;
            }
        }

        private void Sacrifice(string option) {
            var u = InGameEvents.GetPlayer<SeldaVan.UnitController>();
            var roll = InGameEvents.GetPlayer<PlayerRollController>();
            Option opt;
            if (!Enum.TryParse(option, true, out opt)) {
                return;
            }

            switch (opt) {
                case Option.Hp:
                    // Example: HPMAX 100 and RollMax 3 become 80 and 5; the Roll case reverses
                    // this.
                    u.HPMAX -= 20;
                    roll.RollMax += 2;
                    break;
                case Option.Roll:
                    u.HPMAX += 20;
                    roll.RollMax -= 2;
                    break;
            }
            // Counted for any name that parses, including None, which changes no stats.
            count++;
        }

        public void ShowOptions(string block) {
            var flowchart = GetComponent<Flowchart>();
            var failedBlock = flowchart.FindBlock(block);
            var dialog = MenuDialog.GetMenuDialog();
            dialog.SetActive(true);
            // Walks Hp (1) then Roll (2); every shown option jumps to the caller's block.
            for (var opt = Option.Hp; opt <= Option.Roll; opt++) {
                if (!CanSacrifice(opt)) {
                    continue;
                }
                var key = string.Format("Pray.{0}", opt);
                var text = Localization.GetLocalizedString(key);
                dialog.AddOption(text, true, false, failedBlock);
            }
        }

        public void Sacrifice() {
            var dialog = MenuDialog.GetMenuDialog();
            var button = dialog.CachedButtons[dialog.LastSelected];
            var text = button.GetComponentInChildren<UnityEngine.UI.Text>(true);
            var option = text.text;
            foreach (Option opt in Enum.GetValues(typeof(Option))) {
                // Maps the clicked label back to its enum name by comparing it with the localized
                // Pray.* strings; with no match the raw label is parsed instead, and an unparsable
                // one changes nothing.
                if (Localization.GetLocalizedString(string.Format("Pray.{0}", opt)) == text.text) {
                    option = opt.ToString();
                    break;
                }
            }
            Sacrifice(option);
        }
    }
}
