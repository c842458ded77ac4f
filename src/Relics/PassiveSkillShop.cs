/*
 * Spawns relic pickups for the local player's unit and prices relics and skills by the current
 * level. Candidates load from the PassiveSkill resources folder and are narrowed to relic-room
 * skills the player lacks whose prerequisites are all owned. SelectPrefabs picks from the 通用
 * category and fills the remaining slots with one pick each from randomly drawn other categories.
 * Pickups go to spawn points or to a row centred on this object, and picking any one destroys them
 * all. A static counter alternates the number of 通用 picks between spawns, and
 * PassiveSkillMgr.Awake resets it.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Mivador;
using SeldaVan;
using UnitSpawn;
using UnityEngine;

namespace NorviLor
{
    public class PassiveSkillShop : MonoBehaviour
    {
        [SerializeField] Transform[] spawnPoints;

        public static int RelicPrice
        {
            // At level 5, the price is (1 + 0.04 * 25) * 40 = 80.
            get { return Mathf.RoundToInt((1 + 0.04f * Mathf.Pow(LordeTo.RoundMgr.CurrentLevel, 2)) * 40); }
        }

        public static int SkillPrice
        {
            // Uses level - 1 and a base of 60: level 1 gives 60, and level 6 gives (1 + 0.04 * 25)
            // * 60 = 120.
            get { return Mathf.RoundToInt((1 + 0.04f * Mathf.Pow(LordeTo.RoundMgr.CurrentLevel - 1, 2)) * 60); }
        }

        static int counter = 0; // 第几次生成遗物

        private List<PassiveSkill_ItemPickUp> spawnedPickups;

        /// <summary>
        /// Number of pickups per spawn: the spawn point count, or 3 when there are no points.
        /// </summary>
        int MaxCount
        {
            get
            {
                if (spawnPoints == null || spawnPoints.Length == 0)
                {
                    return 3;
                }
                else
                {
                    return spawnPoints.Length;
                }
            }
        }

        public static void Reset()
        {
            counter = 0;
        }

        private void Awake()
        {
            spawnedPickups = new List<PassiveSkill_ItemPickUp>();
        }

        private Dictionary<PassiveSkillCategory, List<PassiveSkill_ItemPickUp>> Group(
            IEnumerable<KeyValuePair<PassiveSkill_ItemPickUp, PassiveSkillBase>> allPickups)
        {
            // Starts with an empty list for every category, so the lookups in SelectPrefabs always
            // find a key.
            var retDic = ((PassiveSkillCategory[]) Enum.GetValues(typeof(PassiveSkillCategory))).Cast<PassiveSkillCategory>().
                ToDictionary(m => m, m => new List<PassiveSkill_ItemPickUp>());

            var suf = LocalizeUtil.Suffix;
            foreach (var item in allPickups)
            {
                foreach (var cate in (PassiveSkillCategory[]) Enum.GetValues(typeof(PassiveSkillCategory)))
                {
                    // A skill belongs to a category when its Category string equals that
                    // category's localized name for the current suffix, looked up by the enum's
                    // integer value.
                    var catPath = LocalizeUtil.GetLocalized("skill_category", "name_" + suf, "id", ((int)cate).ToString());
                    if (item.Value.Category.Equals(catPath))
                    {
                        retDic[cate].Add(item.Key);
                    }
                }
            }

            return retDic;
        }

        public static bool FilterPrerequisite(PassiveSkillBase relic, IEnumerable<int> possessed)
        {
            // Every prerequisite ID must be owned; an empty prerequisite list passes.
            return relic.PrerequisiteIds.All(m => possessed.Contains(m));
        }

        public static IEnumerable<KeyValuePair<PassiveSkill_ItemPickUp, PassiveSkillBase>> ChooseRandomRelics(
            PassiveSkillMgr mgr)
        {
            // The explicit bool cast uses Unity's object check, so a missing or destroyed manager
            // yields no candidates.
            if ((bool) mgr)
            {
                var possessed = mgr.AllSkills();
                var possessedIds = possessed.Select(m => int.Parse(m.ID));
                // The resources load and the dictionary are built immediately, but the Where
                // filters after ToDictionary run only when the result is enumerated, using the
                // owned skills at that moment.
                var list1 = Resources.LoadAll<PassiveSkill_ItemPickUp>("PassiveSkill")
                    .Where(m => m.PassiveSkillPrefab).ToDictionary(
                        m => m, m => m.PassiveSkillPrefab.GetComponent<PassiveSkillBase>())
                    .Where(m => m.Value.Region == PassiveRagion.RelicRoom)
                    .Where(m => possessed.All(p => !p.ID.Equals(m.Value.ID)))
                    .Where(m => FilterPrerequisite(m.Value, possessedIds));

                return list1;
            }

            return Enumerable.Empty<KeyValuePair<PassiveSkill_ItemPickUp, PassiveSkillBase>>();
        }

        private void Spawn()
        {
            var unit = Singleton<UnitMgr>.shared.GetUnit(Singleton<GameNetWorkMgr>.shared.ClientIndex);
            if (unit == null)
                return;
            var list = ChooseRandomRelics(unit.GetComponentInChildren<PassiveSkillMgr>());

            var prefabs = SelectPrefabs(list);

            // 0-center, (n-1)-left

            var halfX = (prefabs.Count - 1) * -0.5f; // -0.5  -1
            for (int i = 0; i < prefabs.Count; i++)
            {
                var pickup = Instantiate(prefabs[i], transform);

                // Picking up any one pickup destroys every pickup from this spawn.
                pickup.NotifyPickUp += DestroyAllPickups;

                if (spawnPoints != null && spawnPoints.Length != 0)
                {
                    // prefabs.Count never exceeds MaxCount, which here equals the spawn point
                    // count, so the index stays within the array.
                    pickup.transform.position = spawnPoints[i].position;
                }
                else
                {
                    // Without spawn points, pickups sit one unit apart centred on this object;
                    // three pickups get x values of -1, 0 and 1.
                    pickup.transform.localPosition = new Vector3(halfX, 0);
                    halfX += 1f;
                }

                spawnedPickups.Add(pickup);
            }
        }


        private List<PassiveSkill_ItemPickUp> SelectPrefabs(
            IEnumerable<KeyValuePair<PassiveSkill_ItemPickUp, PassiveSkillBase>> available)
        {
            int randomNum;

            // Calls 0, 2, 4 and so on take all slots from 通用, while odd calls take one from 通用 and
            // fill the rest from other categories; with 3 slots, the second spawn gets 1 general
            // pick and 2 others.
            if (counter++ % 2 == 0)
                randomNum = MaxCount;
            else
                randomNum = 1;

            //按类型分析
            var groupDic = Group(available);
            var holder = groupDic[PassiveSkillCategory.通用];
            //获取到的数量
            List<PassiveSkill_ItemPickUp> retList = new List<PassiveSkill_ItemPickUp>(MaxCount);

            retList.AddRange(GetRandom(holder, randomNum));

            var restList = ((PassiveSkillCategory[]) Enum.GetValues(typeof(PassiveSkillCategory))).Cast<PassiveSkillCategory>()
                .Skip(1).ToList();

            for (int i = randomNum; i < MaxCount; i++)
            {
                // A category can be drawn more than once, but GetRandom removes chosen items, so
                // no pickup repeats; an empty category adds nothing, so fewer than MaxCount
                // pickups can come back.
                var cateIndex = UnityEngine.Random.Range(0, restList.Count);
                holder = groupDic[restList[cateIndex]];
                retList.AddRange(GetRandom(holder, 1));
            }


            return retList;
        }

        private IEnumerable<PassiveSkill_ItemPickUp> GetRandom(IList<PassiveSkill_ItemPickUp> list, int count)
        {
            var retList = new List<PassiveSkill_ItemPickUp>(count);
            for (int i = 0; i < count; i++)
            {
                if (list.Count == 0)
                    break;
                var randomIndex = UnityEngine.Random.Range(0, list.Count);
                retList.Add(list[randomIndex]);
                // Removing from the list changes the grouped list that was passed in, which is
                // what keeps later draws within one SelectPrefabs from repeating a pickup.
                list.RemoveAt(randomIndex);
            }

            return retList;
        }

        private void DestroyAllPickups()
        {
            foreach (var pickup in spawnedPickups)
            {
                // Unity's object check skips pickups that were already destroyed.
                if (pickup)
                {
                    Destroy(pickup.gameObject);
                }
            }

            spawnedPickups.Clear();
        }
    }
}
