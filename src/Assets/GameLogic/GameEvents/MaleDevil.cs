/*
 * Lets the player give up one weapon, one item and one relic, each kind at most once, in exchange
 * for max HP and roll bonuses. A Show method lists the player's entries of one kind in the shared
 * menu dialog in list order and records that kind in lastSacrificed. Sacrifice must follow: it
 * uses the dialog's last selected index to remove that same entry and apply its reward, then marks
 * the kind as used in the sacrificed flags and plays the effect.
 */
using System;
using System.Collections.Generic;
using Fungus;
using UnityEngine;

namespace GameEvents {
    public class MaleDevil : InGameEvents {
        [Flags]
        public enum Sacrificible : byte {
            None,
            Weapon = 1 << 0,
            Item = 1 << 1,
            Relic = 1 << 2,
        }

        /// <summary>
        /// Bit set of kinds already given up; bits are only ever added.
        /// </summary>
        private Sacrificible sacrificed;
        /// <summary>
        /// Kind chosen by the most recent Show call, reset to None after each Sacrifice.
        /// </summary>
        private Sacrificible lastSacrificed;

        public bool AllSacrificed {
            get {
                // Steps s through 1, 2, 3 and 4, so the result is true only when all three bits
                // are set; for example, sacrificed = Weapon|Relic (5) fails at s = 2.
                for (var s = Sacrificible.Weapon; s <= Sacrificible.Relic; s++) {
                    if ((sacrificed & s) == 0) {
                        return false;
                    }
                }

                return true;
            }
        }

        public bool CanSacrificeAny() {
            // None is included but fails, because its switch case returns false.
            foreach (Sacrificible s in Enum.GetValues(typeof(Sacrificible))) {
                if (CanSacrifice(s)) {
                    return true;
                }
            }

            return false;
        }

        public bool CanSacrifice(string s) {
            Sacrificible opt;
            return Enum.TryParse(s, true, out opt) && CanSacrifice(opt);
        }

        public bool CanSacrifice(Sacrificible s) {
            if ((sacrificed & s) != 0) {
                return false;
            }

            var u = InGameEvents.GetPlayer<SeldaVan.UnitController>();
            switch (s) {
                case Sacrificible.Item:
                    return u.Items.AllItems.Count > 0;
                case Sacrificible.Relic:
                    return u.ThePassiveSkillMgr.AllSkills().Count > 0;
                case Sacrificible.Weapon:
                    // More than one weapon is required, so the last weapon cannot be offered.
                    return u.Weapons.AllWeapons().Count > 1;
                default:
                    return false;
            }
        }

        private void Sacrifice(Sacrificible s) {
            sacrificed |= s;
        }

        private void AddCancelOption(Flowchart flowchart, MenuDialog dialog) {
            var failedBlock = flowchart.FindBlock("Enable Player");
            // Without an "Enable Player" block no cancel entry is added.
            if (failedBlock) {
                dialog.AddOption("取消", true, false, failedBlock);
            }
        }

        public void ShowWeapons(string block) {
            var u = InGameEvents.GetPlayer<SeldaVan.UnitController>();
            var dialog = MenuDialog.GetMenuDialog();
            var flowchart = GetComponent<Flowchart>();

            var failedBlock = flowchart.FindBlock(block);
            dialog.SetActive(true);
            foreach (var weapon in u.Weapons.AllWeapons()) {
                // Entries are added in AllWeapons order, so the dialog index equals the weapon's
                // list index in Sacrifice; trailing line breaks are trimmed from titles.
                dialog.AddOption(weapon.WeaponTitle.TrimEnd(new[] { '\n', '\r' }), true, false, failedBlock);
            }

            AddCancelOption(flowchart, dialog);
            lastSacrificed = Sacrificible.Weapon;
        }

        public void ShowItems(string block) {
            var u = InGameEvents.GetPlayer<SeldaVan.UnitController>();
            var dialog = MenuDialog.GetMenuDialog();
            var flowchart = GetComponent<Flowchart>();

            var failedBlock = flowchart.FindBlock(block);
            dialog.SetActive(true);
            foreach (NorviLor.ItemBase weapon in u.Items.AllItems) {
                dialog.AddOption(weapon.ItemDescriptionTitle, true, false, failedBlock);
            }

            AddCancelOption(flowchart, dialog);
            lastSacrificed = Sacrificible.Item;
        }

        public void ShowRelics(string block) {
            var u = InGameEvents.GetPlayer<SeldaVan.UnitController>();
            var dialog = MenuDialog.GetMenuDialog();
            var flowchart = GetComponent<Flowchart>();

            var failedBlock = flowchart.FindBlock(block);
            dialog.SetActive(true);
            foreach (NorviLor.PassiveSkillBase weapon in u.ThePassiveSkillMgr.AllSkills()) {
                dialog.AddOption(weapon.Name, true, false, failedBlock);
            }

            AddCancelOption(flowchart, dialog);
            lastSacrificed = Sacrificible.Relic;
        }

        public void Sacrifice() {
            var dialog = MenuDialog.GetMenuDialog();
            var u = InGameEvents.GetPlayer<SeldaVan.UnitController>();
            var roll = InGameEvents.GetPlayer<PlayerRollController>();
            // This is an index into the list shown by the last Show call; the cancel entry sits
            // after the last real entry.
            var index = dialog.LastSelected;
            switch (lastSacrificed) {
                case Sacrificible.Item:
                    roll.RollMax++;
                    u.Items.RemoveITem(index);
                    break;
                case Sacrificible.Relic:
                    u.HPMAX += 20;
                    var skill = u.ThePassiveSkillMgr.AllSkills()[index];
                    u.ThePassiveSkillMgr.Remove(skill);
                    break;
                case Sacrificible.Weapon:
                    u.HPMAX += 20;
                    roll.RollMax++;
                    // If the equipped weapon is being removed, the next one is equipped and its
                    // action category is activated first.
                    if (u.Weapons.CurWeaponIndex == index) {
                        var newWeapon = u.Weapons.NextWeapon(false);
                        u.ActionMgr.ActivateActionCategoryByWeapon(newWeapon.CategoryName);
                    }
                    u.Weapons.RemoveWeapon(index, true);
                    break;
            }

            // When no Show call preceded this, lastSacrificed is None: nothing is removed or
            // marked, but the effect still plays.
            Sacrifice(lastSacrificed);
            ShowFx(u.transform.position);
            lastSacrificed = Sacrificible.None;
        }
    }
}
