/*
 * Keeps the player's long-term unlocks and drives in-run relic choices and skill shops. Static
 * members read and write item, skill and blueprint lists on PrefsUtil.CurSaveData, so they act on
 * whichever save is current. The component side draws random relic options from PassiveSkillShop
 * and reads learnable skills and per-level costs from the database. It then opens shop or selector
 * prefabs whose callbacks learn or apply an option and return control to the player through
 * UnitUtility.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Mivador;
using NorviLor;
using ProtoBuf;
using SCBUI;
using UnityEngine;

namespace SeldaVan
{
    /// <summary>
    /// 玩家能力
    /// 静态部分: 存档中解锁的道具(及其升级)与技能等级;
    /// 组件部分: 局内遗物/技能的选项, 技能学习与商店面板
    /// </summary>
    public class PlayerAbility : MonoBehaviour
    {
        /// <summary>
        /// 解锁的道具 (每个可升级的字段一条)
        /// </summary>
        [ProtoContract]
        public class ItemData
        {
            /// <summary>
            /// Protobuf reads serialized fields back by these numbers, so renumbering changes how
            /// stored data maps onto Id, Param and Level.
            /// </summary>
            [ProtoMember(1)]
            public long Id;

            [ProtoMember(2)]
            public string Param;

            [ProtoMember(3)]
            public long Level;
        }

        /// <summary>
        /// 学会的技能
        /// </summary>
        [ProtoContract]
        public class SkillData
        {
            [ProtoMember(1)]
            public long Id;

            [ProtoMember(2)]
            public long Level;
        }

        #region 存档数据

        public static List<ItemData> AquiredItemList
        {
            get
            {
                // Creates an empty list on the current save when it has none, so callers never get
                // null; the skill and blueprint lists follow the same pattern.
                var save = PrefsUtil.CurSaveData;
                if (save.AquiredItems == null)
                {
                    save.AquiredItems = new List<ItemData>();
                }
                return save.AquiredItems;
            }
        }

        private static List<SkillData> AquiredSkillList
        {
            get
            {
                var save = PrefsUtil.CurSaveData;
                if (save.AquiredSkills == null)
                {
                    save.AquiredSkills = new List<SkillData>();
                }
                return save.AquiredSkills;
            }
        }

        /// <summary>
        /// 学会的技能, 以技能ID为键
        /// </summary>
        public static IReadOnlyDictionary<long, SkillData> AquiredSkills
        {
            get
            {
                // Rebuilt on every read; if the list holds two entries with the same Id, the later
                // one wins.
                var map = new Dictionary<long, SkillData>();
                foreach (var skill in AquiredSkillList)
                {
                    map[skill.Id] = skill;
                }
                return map;
            }
        }

        /// <summary>
        /// 拾取的蓝图 (道具ID)
        /// </summary>
        public static List<int> Blueprints
        {
            get
            {
                var save = PrefsUtil.CurSaveData;
                if (save.UnlockedBlueprints == null)
                {
                    save.UnlockedBlueprints = new List<int>();
                }
                return save.UnlockedBlueprints;
            }
        }

        /// <summary>
        /// 新解锁、尚未在道具商店展示过的道具
        /// </summary>
        public static List<long> NewlyUnlockedItems { get; } = new List<long>();

        public static void AquireItem(long id, string param, long level)
        {
            // An entry with the same Id and Param is left as it is, so acquiring again never
            // changes its level.
            var index = AquiredItemList.FindIndex(m => m.Id == id && m.Param == param);
            if (index >= 0)
            {
                return;
            }
            AquiredItemList.Add(new ItemData { Id = id, Param = param, Level = level });
        }

        /// <summary>
        /// 道具字段升到 level 级 (ItemUpgradeOption.Level 是要买的那一级)
        /// </summary>
        public static void UpgradeItem(long id, string param, long level)
        {
            // Unlike AquireItem, this adds a missing entry and otherwise overwrites the level with
            // the given value, which can also lower it.
            var index = AquiredItemList.FindIndex(m => m.Id == id && m.Param == param);
            if (index < 0)
            {
                AquiredItemList.Add(new ItemData { Id = id, Param = param, Level = level });
                return;
            }
            AquiredItemList[index].Level = level;
        }

        public static void AquireSkill(long id)
        {
            if (AquiredSkillList.Any(m => m.Id == id))
            {
                return;
            }
            // A new skill starts at level 1, and an Id that is already present is left unchanged.
            AquiredSkillList.Add(new SkillData { Id = id, Level = 1 });
        }

        public static void UpgradeSkill(long id, long level)
        {
            // Sets the level outright, adding the skill if it is absent, so it can also lower an
            // existing level.
            var skill = AquiredSkillList.FirstOrDefault(m => m.Id == id);
            if (skill == null)
            {
                AquiredSkillList.Add(new SkillData { Id = id, Level = level });
                return;
            }
            skill.Level = level;
        }

        /// <summary>
        /// 清除所有解锁的道具、技能与蓝图
        /// </summary>
        public static void DeleteAll()
        {
            AquiredItemList.Clear();
            AquiredSkillList.Clear();
            Blueprints.Clear();
            NewlyUnlockedItems.Clear();
        }

        #endregion

        #region 局内能力

        /// <summary>
        /// 局内遗物的基础选项数
        /// </summary>
        public int OptionCount = 3;

        /// <summary>
        /// 学会后解锁家中技能NPC的翻滚斩技能ID
        /// </summary>
        public string RollCutSkillID;

        /// <summary>
        /// 各面板所列的技能类别 (skill_category 表的 id)
        /// </summary>
        public int[] RelicCategories = new int[0];
        /// <summary>
        /// Same role as RelicCategories, used by the karate and bow panels.
        /// </summary>
        public int[] KarateCategories = new int[0];
        public int[] BowCategories = new int[0];

        /// <summary>
        /// A missing RelicShopPrefab or ItemShopPrefab makes the matching panel method return null,
        /// while a missing RelicSelectorPrefab falls back to a Resources load.
        /// </summary>
        public UIRelicShop RelicShopPrefab;
        public UIItemShop ItemShopPrefab;
        public UIRelicSelector RelicSelectorPrefab;

        /// <summary>
        /// 151 开悟: 额外的遗物选项数
        /// </summary>
        public int ExtraOptionCount { get; set; }

        /// <summary>
        /// 145 苦修: 下楼时额外选一个技能
        /// </summary>
        public bool ExtraSkillDownstairs { get; set; }

        /// <summary>
        /// Raised by GetVolatileSkillOptions whenever ExtraOptionCount is positive, before the
        /// options are drawn.
        /// </summary>
        public event Action OnInGameRelicRequested;

        /// <summary>
        /// Raised by PopExtraSkillSelection once at least one option exists, before the selector is
        /// created.
        /// </summary>
        public event Action OnExtraSkillToBeAquired;

        /// <summary>
        /// Looked up on every access, so it is null when this object has no UnitController.
        /// </summary>
        private UnitController Owner
        {
            get { return GetComponent<UnitController>(); }
        }

        /// <summary>
        /// 局内可选的遗物 (未拥有且满足前置条件)
        /// </summary>
        public IEnumerable<PassiveOption> GetVolatileSkillOptions()
        {
            var uc = Owner;
            // Without a UnitController, the PassiveSkillMgr is searched under this object instead.
            var mgr = uc ? uc.GetComponentInChildren<PassiveSkillMgr>() : GetComponentInChildren<PassiveSkillMgr>();
            var count = OptionCount + ExtraOptionCount;
            if (ExtraOptionCount > 0)
            {
                OnInGameRelicRequested?.Invoke();
            }

            // Draws without replacement. With count 4 and six candidates, four distinct relics are
            // picked; with only two candidates, the list has two. Candidates whose ID does not
            // parse as a long are dropped without using up a slot.
            var relics = PassiveSkillShop.ChooseRandomRelics(mgr).Select(m => m.Value).ToList();
            var options = new List<PassiveOption>(count);
            while (options.Count < count && relics.Count > 0)
            {
                var index = UnityEngine.Random.Range(0, relics.Count);
                if (long.TryParse(relics[index].ID, out var id))
                {
                    options.Add(new PassiveOption(id) { Owner = uc });
                }
                relics.RemoveAt(index);
            }
            return options;
        }

        /// <summary>
        /// 可长期学习的技能 (来自 passive_skill 表), 等级为已学会的等级
        /// </summary>
        public List<AquirableOption> GetPersistantSkillOptions(int[] categories)
        {
            var options = new List<AquirableOption>();
            if (DbUtil.active == null || categories == null || categories.Length == 0)
            {
                return options;
            }

            // The name and description columns are chosen by the language suffix, and each
            // category id is turned into its localized skill_category name.
            var suffix = LocalizeUtil.Suffix;
            var sql = string.Format("select id, name_{0}, desc_{0}, category from passive_skill where category in ({1}) order by id",
                suffix, string.Join(",", categories));
            // Taken once, so rows do not rebuild the dictionary; a skill never learned gets level
            // 0.
            var aquired = AquiredSkills;
            DbUtil.active.Read(sql, reader =>
            {
                var id = reader.GetInt64(0);
                var name = reader.IsDBNull(1) ? string.Empty : reader.GetString(1);
                var desc = reader.IsDBNull(2) ? string.Empty : reader.GetString(2);
                var category = LocalizeUtil.GetLocalized("skill_category", "name_" + suffix, "id", reader.GetInt64(3).ToString());
                var option = new AquirableOption(id, name, desc, category, string.Empty) { Owner = Owner };
                option.Level = aquired.TryGetValue(id, out var data) ? data.Level : 0;
                options.Add(option);
            });
            return options;
        }

        /// <summary>
        /// 读取技能 level 级的价格; 没有这一级时返回 false
        /// </summary>
        public bool GetSkillLevelCost(AquirableOption option, long level)
        {
            if (DbUtil.active == null)
            {
                return false;
            }

            // Cost and Level change only when that exact level row exists, but MaxLevel is
            // refreshed from the table's highest level either way.
            bool found = false;
            DbUtil.active.Read(string.Format("select cost from skill_level_cost where id = {0} and level = {1}", option.Id, level), reader =>
            {
                option.Cost = reader.GetInt64(0);
                found = true;
            });
            DbUtil.active.Read(string.Format("select max(level) from skill_level_cost where id = {0}", option.Id), reader =>
            {
                if (!reader.IsDBNull(0))
                {
                    option.MaxLevel = reader.GetInt64(0);
                }
            });
            if (found)
            {
                option.Level = level;
            }
            return found;
        }

        /// <summary>
        /// 学会 (或升级) 技能
        /// </summary>
        public void Learn(AquirableOption option)
        {
            if (option == null)
            {
                return;
            }
            // An option that was never learned (level 0) is learned at level 1.
            if (option.Level <= 0)
            {
                option.Level = 1;
            }
            option.Owner = Owner;
            option.Aquire();
        }

        /// <summary>
        /// 学会翻滚斩后家中出现技能NPC
        /// </summary>
        public void LearnRollCut(string skillId)
        {
            // Only an exact, non-empty match with the configured id sets the save flag.
            if (!string.IsNullOrEmpty(RollCutSkillID) && RollCutSkillID.Equals(skillId))
            {
                PrefsUtil.CurSaveData.RollCut = true;
            }
        }

        /// <summary>
        /// 145 苦修: 下楼时弹出一次技能选择
        /// </summary>
        public void PopExtraSkillSelection()
        {
            // With no candidates nothing happens: no event is raised and no widget is created.
            var options = GetVolatileSkillOptions().ToList();
            if (options.Count == 0)
            {
                return;
            }
            OnExtraSkillToBeAquired?.Invoke();

            var prefab = RelicSelectorPrefab ? RelicSelectorPrefab : Resources.Load<UIRelicSelector>("UI/Relics3in1");
            if (!prefab)
            {
                return;
            }
            var widget = Instantiate(prefab);
            // The index is bounds-checked before applying, and control returns whatever the
            // choice. Since enable is true, the Dialog argument is not used; Default input and the
            // player's behaviour tree come back.
            widget.OnItemSelected += idx =>
            {
                if (idx >= 0 && idx < options.Count)
                {
                    options[idx].Apply();
                }
                SCBUtility.UnitUtility.EnableInput(true, "Dialog");
                SCBUtility.UnitUtility.EnablePlayer(true);
            };
            widget.Initialize(options, transform);
        }

        #endregion

        #region 面板

        public UIRelicShop ShowRelicsPanel()
        {
            return ShowSkillsPanel(RelicCategories);
        }

        public UIRelicShop ShowKarateSkillsPanel()
        {
            return ShowSkillsPanel(KarateCategories);
        }

        public UIRelicShop ShowBowSkillsPanel()
        {
            return ShowSkillsPanel(BowCategories);
        }

        private UIRelicShop ShowSkillsPanel(int[] categories)
        {
            if (!RelicShopPrefab)
            {
                return null;
            }

            var options = GetPersistantSkillOptions(categories);
            foreach (var option in options)
            {
                // Prices the next level. A skill learned at level 2 that has a level-3 row leaves
                // this loop with Level 3 and that cost, while a maxed skill keeps its current
                // level.
                GetSkillLevelCost(option, option.Level + 1);
            }

            var panel = Instantiate(RelicShopPrefab);
            // Ownership comes from the save's skill list, not from the option levels, which now
            // hold the next level.
            panel.AquiredSkills = options.Where(m => AquiredSkills.ContainsKey(m.Id)).ToDictionary(m => m.Id);
            // Buying goes through Learn; cancelling restores Default input and the player's
            // behaviour tree.
            panel.OnLearn += Learn;
            panel.OnCancel += () =>
            {
                SCBUtility.UnitUtility.EnableInput(true, "Dialog");
                SCBUtility.UnitUtility.EnablePlayer(true);
            };
            // Options are grouped by localized category name and priced in the Relic currency of
            // this object's PlayerWallet.
            panel.Setup(GetComponent<PlayerWallet>(), PlayerWallet.Currency.Relic, options.GroupBy(m => m.Category));
            return panel;
        }

        public UIItemShop ShowItemsUnlockPanel()
        {
            if (!ItemShopPrefab)
            {
                return null;
            }
            // The new instance is returned without further setup.
            return Instantiate(ItemShopPrefab);
        }

        #endregion
    }
}
