/*
 * Models a purchasable, levelled passive skill with a level cap, a parameter shown in its
 * description, and prerequisite skills with minimum levels. A shop checks MeetPrerequisits against
 * what is already acquired, builds a price toggle with Create, then calls Aquire. Aquire applies
 * the skill through the base PassiveOption at level 1, records an upgrade at higher levels, and
 * raises OnSkillAquired. Owner must be set before Create and must carry a PlayerWallet, because
 * the price colour and the toggle's state come from that wallet.
 */
using NorviLor;
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

namespace SeldaVan
{
    public class AquirableOption : PassiveOption
    {
        public readonly string Name;
        public readonly string Desc;
        public readonly string Story;
        public readonly string Category;

        public long Cost = 0;
        public long Level = 0;
        public long MaxLevel = 0;
        public float Param = 0;
        public float Current = 0;

        /// <summary>
        /// Strictly greater than MaxLevel: with MaxLevel 3, Level 3 can still be upgraded and Level
        /// 4 is fully upgraded.
        /// </summary>
        public bool FullyUpgraded { get { return Level > MaxLevel; } }

        /// <summary>
        /// Each tuple is a skill Id and the minimum Level required of it.
        /// </summary>
        private readonly List<Tuple<long, long>> requiredSkillAndLevels;

        public IEnumerable<Tuple<long,long>> Prerequisites { get { return requiredSkillAndLevels; } }

        public event Action<AquirableOption> OnSkillAquired;

        public string Description
        {
            get
            {
                // Desc is a composite format string with Param as argument 0, so any braces in
                // Desc must form valid placeholders or string.Format throws.
                return string.Format(Desc, Param);
            }
        }

        /// <summary>
        /// Gives a level-specific prefab: Id 7 at Level 2 yields
        /// PassiveSkill/Passive_pickup_0007_2. Apply in the base class still loads the path without
        /// the level suffix.
        /// </summary>
        public override string PrefabPath { get { return string.Format("PassiveSkill/Passive_pickup_{0:D4}_{1}", Id, Level); } }

        public AquirableOption(long id, string name, string desc, string category, string story) : base(id)
        {
            Name = name;
            Desc = desc;
            Story = story;
            Category = category;

            requiredSkillAndLevels = new List<Tuple<long, long>>();
        }

        public void AddRequiredSkills(IEnumerable<Tuple<long,long>> list)
        {
            requiredSkillAndLevels.AddRange(list);
        }

        /// <summary>
        /// Fails on the first prerequisite that is absent from aquired or whose acquired Level is
        /// below the required one. An empty list passes.
        /// </summary>
        public bool MeetPrerequisits(IReadOnlyDictionary<long, AquirableOption> aquired)
        {
            foreach(var s in requiredSkillAndLevels)
            {
                if (!aquired.TryGetValue(s.Item1, out var op))
                {
                    return false;
                }
                if(op.Level < s.Item2)
                {
                    return false;
                }
            }
            return true;
        }

        public void Aquire()
        {
            Current = Param;
            // Only the first level instantiates the pickup and grants the skill; later levels just
            // record the new Level.
            if (Level == 1)
            {
                Apply();
                PlayerAbility.AquireSkill(Id);
            }
            else
            {
                PlayerAbility.UpgradeSkill(Id, Level);
            }
            OnSkillAquired?.Invoke(this);
        }

        public AquirableOption Clone()
        {
            // MemberwiseClone makes a shallow copy, so the clone shares the prerequisite list and
            // the current event subscribers with the original.
            return MemberwiseClone() as AquirableOption;
        }

        public override Toggle Create(out PassiveSkill_ItemPickUp pickup)
        {
            pickup = Resources.Load<PassiveSkill_ItemPickUp>(PrefabPath);
            if (pickup)
            {
                var command = pickup.PassiveSkillPrefab.GetComponent<PassiveSkillBase>();

                var wallet = Owner.GetComponent<PlayerWallet>();
                // Affordability is checked in Relic currency against the undiscounted Cost, passed
                // as an int.
                bool enough = wallet.Afford((int)Cost, PlayerWallet.Currency.Relic);
                Color affordanceColor = enough ? Color.green : Color.red;

                var sr = pickup.GetComponentInChildren<SpriteRenderer>();
                if (sr)
                {
                    // The sprite is written onto the PassiveSkillBase of the loaded prefab before
                    // CreateInfoPanel builds the panel from it.
                    command.Icon = sr.sprite;
                }

                var panel = command.CreateInfoPanel("UI/PassiveSkillPriceToggle");
                var tooltip = panel.GetComponent<UIPanelItemTooltips>();

                if (wallet.Discount <= 0) // without discount
                {
                    if (tooltip && tooltip.Price)
                    {
                        tooltip.Price.text = string.Format("<color=#{1}>$ {0}</color>", 
                            Cost, ColorUtility.ToHtmlStringRGB(affordanceColor)
                            );
                    }
                }
                else // with discount
                {
                    if (tooltip && tooltip.DiscountPanel)
                    {
                        tooltip.PricePanel.SetActive(false);
                        tooltip.DiscountPanel.SetActive(true);

                        // Example: Cost 200 with Discount 0.25 shows $ 150 and - 25%. The plain
                        // price panel is hidden and the discount panel is shown instead.
                        float _price = (1f - wallet.Discount) * Cost;
                        tooltip.discountPrice.text = string.Format("<color=#{1}>$ {0}</color>",
                            _price, ColorUtility.ToHtmlStringRGB(affordanceColor)
                            );

                        float _percentage = wallet.Discount * 100;
                        tooltip.discount.text = string.Format("- {0}%", _percentage);
                    }
                }

                Toggle toggle = panel.GetComponent<Toggle>();
                // The toggle can only be selected when the wallet can afford the cost.
                toggle.interactable = enough;
                return toggle;
            }
            Debug.LogError("failed to get prefab: " + PrefabPath);
            return null;
        }



        public override string ToString()
        {
            return string.Format("{0:D4} {1} Lv{2} ¥{3} {4} - {5}", Id, Name, Level, Cost, Category, Description);
        }

        public string GetParamFormat()
        {
            string format = "{0}";

            // Returns the text from the first '{' to the first '}' in Desc, inclusive, so "Heal
            // {0:F1} HP" yields {0:F1}. Without such a pair it falls back to {0}.
            int iFind0 = Desc.IndexOf('{');
            int iFind1 = Desc.IndexOf('}');
            if(iFind0 >= 0 && iFind1 > iFind0)
            {
                format = Desc.Substring(iFind0, iFind1 - iFind0 + 1);
            }

            return format;
        }

        /// <summary>
        /// Sorts only by FullyUpgraded, placing fully upgraded options after the rest and treating
        /// every other pair as equal.
        /// </summary>
        public static int Compare(AquirableOption o1, AquirableOption o2)
        {
            int diff = 0;

            if (o1.FullyUpgraded && !o2.FullyUpgraded)
            {
                diff = 1;
            }
            else if (!o1.FullyUpgraded && o2.FullyUpgraded)
            {
                diff = -1;
            }

            return diff;
        }
    }
}
