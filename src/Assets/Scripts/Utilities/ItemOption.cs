/*
 * Describes shop entries for items the player can unlock or upgrade. Both kinds load an icon and
 * an ItemBase config from a Resources prefab, and read or write the player's acquired-item list
 * through PlayerAbility. Unlock options are acquired once, taking the level-1 field from the
 * item_level_cost table when a row exists. Upgrade options step Level by one and read the next
 * level's value and cost from the same table. The static Compare methods sort unfinished entries
 * first, cheapest first.
 */
using Mivador;
using NorviLor;
using System;
using System.Linq;
using UnityEngine;
using UnityEngine.UI;

namespace SeldaVan
{
    public abstract class ItemOption
    {
        public long Id;
        public long Cost;

        public Sprite Icon { get; private set; }
        public ItemBase Config { get; private set; }

        /// <summary>
        /// Loads Resources/Item/&lt;prefab&gt;. Icon is the sprite of the first SpriteRenderer in
        /// the prefab or its children, and Config is the ItemBase on the root. If the prefab is
        /// missing, both keep their previous values, which are null on a fresh instance.
        /// </summary>
        public virtual void Initialize(string prefab)
        {
            var res = Resources.Load<GameObject>("Item/" + prefab);
            if(res)
            {
                var sr = res.GetComponentInChildren<SpriteRenderer>();
                if (sr)
                {
                    this.Icon = sr.sprite;
                }

                this.Config = res.GetComponent<ItemBase>();
            }
        }
    }

    public class ItemUnlockOption : ItemOption
    {
        public bool Unlocked { get; private set; }

        public override void Initialize(string prefab)
        {
            base.Initialize(prefab);
            // True when any acquired entry already has this Id, so Id must be set before
            // Initialize is called.
            Unlocked = PlayerAbility.AquiredItemList.Any(m => m.Id.Equals(Id));
        }

        public void Unlock()
        {
            if (Unlocked) return;

            // Only the callback sets hasRecord, so the fallback below depends on Read running it
            // before it returns. With no matching row the item is still acquired, with an empty
            // field at level 0.
            bool hasRecord = false;
            string sqlString = "select field from item_level_cost " + string.Format("where id = '{0}' and level = 1", Id);
            DbUtil.active.Read(sqlString, (reader) => {
                string field = reader.GetString(0); //< This need to get from DB
                if (!string.IsNullOrEmpty(field))
                {
                    hasRecord = true;
                    PlayerAbility.AquireItem(Id, field, 1);
                }
            });
            if (!hasRecord)
            {
                PlayerAbility.AquireItem(Id, string.Empty, 0);
            }

            this.Unlocked = true;
        }

        public static int Compare(ItemUnlockOption i0, ItemUnlockOption i1)
        {
            if (i0.Unlocked && !i1.Unlocked) return 1;
            else if (!i0.Unlocked && i1.Unlocked) return -1;
            else return i0.Cost.CompareTo(i1.Cost);
        }
    }

    public class ItemUpgradeOption : ItemOption
    {
        public long Level;
        public long MaxLevel;
        public string Param;
        public double Value;
        public double Current;

        /// <summary>
        /// True when the player has no acquired entry with this Id and Param, or when that entry's
        /// level is 0 or has reached MaxLevel, so a missing entry blocks Upgrade. Example: with
        /// MaxLevel 5, a stored level of 3 gives false and a stored level of 5 gives true.
        /// </summary>
        public bool Max
        {
            get
            {
                var i = PlayerAbility.AquiredItemList.FindIndex(m => 
                    m.Id == this.Id &&  m.Param != null && m.Param.Equals(this.Param));

                if (i >= 0)
                {
                    var d = PlayerAbility.AquiredItemList[i];
                    return d.Level == 0 || d.Level >= MaxLevel;
                }

                return true;
            }
        }

        public void Upgrade()
        {
            if (Max) return;

            // The player's record is updated with the current Level before the local fields
            // advance.
            PlayerAbility.UpgradeItem(Id, Param, Level);

            string sqlString = "select value, cost from item_level_cost " + 
                string.Format("where id = '{0}' and field = '{1}' and level = {2}", Id, (Param ?? string.Empty).Replace("'", "''"), Level + 1);
            // The callback runs once per returned row, so with no row for the next level, Level,
            // Value and Cost stay unchanged. Example: Level 2, MaxLevel 3, Value 10 queries level
            // 3. Current becomes 10, Level becomes 3, and Value and Cost take the row's numbers.
            DbUtil.active.Read(sqlString, (reader) => {
                Current = (Level + 1) > MaxLevel ? 0 : Value; //< the maxLevel + 1 will get current = 0
                Level = Level + 1;
                Value = reader.GetDouble(0);  //< This need to get from DB
                Cost = reader.GetInt64(1);
            });
        }

        public static int Compare(ItemUpgradeOption i0, ItemUpgradeOption i1)
        {
            if (i0.Max && !i1.Max) return 1;
            else if (!i0.Max && i1.Max) return -1;
            else return i0.Cost.CompareTo(i1.Cost);
        }
    }
}
