/*
 * Stocks a seller's stands and syncs its Fungus dialogue flags with the save data. Start copies
 * the saved intro and gift flags into the flowchart. It then splits the config entries for the
 * current level into unlocked and locked pools; an entry also counts as unlocked when
 * ItemPick.Unlocked holds its name. Finally it spawns the stand prefab at each anchor and fills it
 * with a weighted random pick. Each pick is removed from its pool, so no item repeats.
 */
using System.Linq;
using System.Collections.Generic;
using UnitSpawn;
using UnityEngine;

namespace LordeTo
{
    [RequireComponent(typeof(Fungus.Flowchart))]
    public class TravelingSales : MonoBehaviour
    {
        public Transform[] Anchors;
        public GameObject Prefab;
        public SalesConfig config;
        public string BlockName = "Camp Sales";

        Fungus.Flowchart flowchart;
        bool introduced, giftGranted;

        List<SalesConfig.SalesItem> unlockedConfigs;
        List<SalesConfig.SalesItem> lockedConfigs;

        /// <summary>
        /// Walks cumulative weights divided by the total and returns the first entry whose ratio
        /// reaches the random value, removing it from the list. For example, weights 1 and 3 with a
        /// random value of 0.4 give ratios 0.25 and 1.0, so the second entry is chosen.
        /// </summary>
        static SalesConfig.SalesItem GetRandomConfig(List<SalesConfig.SalesItem> list)
        {
            var curWeight = 0f;
            var random = Random.value;
            var total = list.Sum(m => m.Weight);
            for (int i = 0; i < list.Count; i++)
            {
                var next = curWeight + list[i].Weight;
                var ratio = next / total;
                if (random <= ratio)
                {
                    var item = list[i];
                    // avoid duplicate
                    list.RemoveAt(i);
                    return item;
                }
                else curWeight = next;
            }
            // Reached for an empty list, or when every weight is zero, because the ratio is then
            // NaN and no comparison succeeds.
            return null;
        }

        void Start()
        {
            // Skips setup when running in the editor outside play mode.
            if (!Application.isPlaying && Application.isEditor) return;

            introduced = PrefsUtil.CurSaveData.HasValue("intro");
            giftGranted = PrefsUtil.CurSaveData.HasValue("gift");
            flowchart = GetComponent<Fungus.Flowchart>();
            flowchart.SetBooleanVariable("intro", introduced);
            flowchart.SetBooleanVariable("gift", giftGranted);

            lockedConfigs = new List<SalesConfig.SalesItem>();
            unlockedConfigs = new List<SalesConfig.SalesItem>();
            var curLevel = RoundMgr.CurrentLevel;
            var inLevels = config.Configs.Where(m => m.Levels.Contains(curLevel));
            if (inLevels != null)
            {
                unlockedConfigs.AddRange(inLevels.Where(m => m.Unlocked));
                var temps = inLevels.Where(m => !m.Unlocked);
                foreach (var temp in temps)
                {
                    if (ItemPick.Unlocked.Contains(temp.Name))
                        unlockedConfigs.Add(temp);
                    else
                        lockedConfigs.Add(temp);
                }
            }
            var index = 0;
            foreach (var anchor in Anchors)
            {
                var gameobject = GameObject.Instantiate(Prefab);
                gameobject.transform.SetParent(anchor);
                gameobject.transform.localPosition = Vector3.zero;
                var item = gameobject.GetComponent<ItemForSale>();
                // The selector below uses the locked pool only when the gift is granted and this
                // is the last anchor. Because of short-circuiting, index counts only in that case,
                // and only for stands that have an ItemForSale.
                if (item)
                {
                    // gift the last one
                    var selector = !giftGranted || ++index != Anchors.Length ? unlockedConfigs : lockedConfigs;
                    // An exhausted pool yields null, which leaves this stand without an item.
                    var config = GetRandomConfig(selector);
                    if (config != null)
                        item.SetItem(Object.Instantiate(config.Prefab), flowchart, BlockName);
                }
            }
        }

        public void SavePlayerPrefs(string key)
        {
            // Start checks only whether the intro and gift keys exist, not their stored values.
            PrefsUtil.CurSaveData.SetValue<int>(key, 1);
        }

        public void Finish()
        {
            // Turns the local player's physics and camera following back on. It expects the local
            // unit to exist.
            UnitMgr.shared.GetUnit(GameNetWorkMgr.shared.ClientIndex).GetComponent<Rigidbody2D>().simulated = true;
            CameraFollower.active.enabled = true;
        }
    }
}
