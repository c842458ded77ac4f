/*
 * Spawns item pickups. Drop rolls a probability and filters out locked items, then calls Create at
 * this object's position. Create swaps the prefab for a blueprint pickup carrying the item's icon
 * and database id when ReplaceWithBlueprint finds the item's unlock value is 0 and the player has
 * not acquired it.
 */
using NorviLor;
using System;
using System.Data.Common;
using System.Linq;
using UnityEngine;
using Mivador;

namespace SeldaVan
{
    public class ItemDrop : MonoBehaviour
    {
        [SerializeField]
        GameObject prefab;
        [SerializeField]
        float probability;

        public void Drop()
        {
            // Random.value lies in [0, 1], so a probability of 1 always passes this roll.
            if (UnityEngine.Random.value > probability)
                return;
            if (!Singleton<WeaponDataProviderMgr>.shared.FilterLockedItem(prefab))
                return;

            Create(prefab, transform.position);
        }

        public static GameObject Create(GameObject prefab, Vector3? position = null)
        {
            Sprite icon = null;
            var item = prefab.GetComponentInChildren<ItemBase>();
            if (item && ReplaceWithBlueprint(item))
            {
                icon = item.Icon;
                // The blueprint prefab replaces the item; the icon and id are copied onto it after
                // instantiation.
                prefab = Resources.Load<GameObject>("Item/Pickup_Blueprint");
            }
            var obj = UnityEngine.Object.Instantiate(prefab);
            if (icon)
            {
                var bp = obj.GetComponent<BlueprintPickup>();
                bp.ItemIcon = icon;
                bp.OtherId = item.DbId;
                obj.transform.GetChild(0).GetComponent<SpriteRenderer>().sprite = icon;
            }
            if (position != null)
                obj.transform.position = position.Value + new Vector3(UnityEngine.Random.Range(-.1f, .1f), UnityEngine.Random.Range(-.1f, .1f));
            return obj;
        }

        private static bool ReplaceWithBlueprint(ItemBase item)
        {
            if (AppConfig.IsBoss)
                return false;
            if (BlueprintPickup.Prohibited && !LordeTo.UnlockNpc.Locked(LordeTo.Dealer.Item))
                return false;
            if (item.DbId == 0)
            {
                Debug.LogError("Missing DB id for item: " + item.name);
                return false;
            }
            if (DbUtil.active == null)
                return false;
            long? unlock = null;
            // The callback runs per row read, leaving unlock null when no row matches the id.
            DbUtil.active.Read(string.Format("select unlock from item where id = {0}", item.DbId), (DbDataReader reader) =>
            {
                unlock = reader.GetInt64(0);
            });
            if (unlock != null)
            {
                if (unlock.Value == 0 && !PlayerAbility.AquiredItemList.Any(m => m.Id == item.DbId))
                {
                    return true;
                }
            }
            else
            {
                Debug.LogError("Failed to find DB id for item: " + item.name);
            }
            return false;
        }
    }
}
