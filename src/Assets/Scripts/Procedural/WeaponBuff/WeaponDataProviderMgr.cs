/*
 * A singleton that holds the run's weapon and item drop data and produces drops from it. Weapons
 * are picked at random by grade, and items are picked by weighted priority groups. Both pass
 * through filters for the boomerang lock and used weapon titles, and items also through their
 * unlock state. Spawned weapons then get grade, level and damage from a database lookup. It also
 * keeps per-grade prices and colours, plus the buff config rows that UpdateBuffValue copies onto
 * buff data fields by reflection.
 */
using System.Collections.Generic;
using Mivador;
using UnityEngine;
using NorviLor;
using System.Linq;
using System;
using Random = UnityEngine.Random;
using System.Reflection;
using ProceduralDungeon;

namespace SeldaVan {
    [Serializable]
    public class WeaponGradeProbability {
        public WeaponGradeEnum Grade;
        public float Probability;
    }

    [Serializable]
    public class WeaponGradeLevel {
        public WeaponGradeEnum Grade;
        public int Level;
    }

    [Serializable]
    public class WeaponGradeColor {
        public WeaponGradeEnum Grade;
        public Color Color;
    }

    /// <summary>
    /// 所有武器类型
    /// 1.武器信息 适用于ALL
    /// 2.武器技能类
    /// 描述了武器增益效果
    /// </summary>
    public class WeaponDataProviderMgr : Singleton<WeaponDataProviderMgr> {
        #region 所有武器信息

        // -------------------------------------------
        /* 所有武器信息
         * 所有武器信息
        */
        public List<IWeapon> AllWeaponPrefabs = new List<IWeapon>();
        // -------------------------------------------
        #endregion

        public List<WeaponDataProvider.DataProviderGroup> ListGroup = new List<WeaponDataProvider.DataProviderGroup>();

        /// <summary>
        /// While this is false, any weapon whose CategoryName is exactly "Boomerang" is left out of
        /// both GenerateWeapon and GenerateGameObject.
        /// </summary>
        public bool BoomerangUnlocked { get; set; }

        /// <summary>
        /// Only InitBuffConfig sets this, and ClearAll does not reset it. WeaponDataProvider polls
        /// it every frame before registering its data.
        /// </summary>
        public bool BuffConfigured { get; private set; }

        public Dictionary<WeaponGradeEnum, Color> DictWeaponGradeColor = new Dictionary<WeaponGradeEnum, Color>();

        /// <summary>
        /// Only the presence of a key is checked, by WeaponTitle, to exclude a weapon from
        /// generation; the int values are not read here.
        /// </summary>
        public Dictionary<string, int> usedWeapon = new Dictionary<string, int>();

        private WeaponDataProviderMgr() {}

        /// <summary>
        /// Prices, buff configs, BuffConfigured and BoomerangUnlocked are left untouched.
        /// </summary>
        public void ClearAll()
        {
            AllWeaponPrefabs.Clear();
            ListGroup.Clear();
            DictWeaponGradeColor.Clear();
            usedWeapon.Clear();
        }

        /// <summary>
        /// A grade with no configured colour falls back to opaque white.
        /// </summary>
        public Color GetWeaponGradeColor(WeaponGradeEnum grade)
        {
            if (DictWeaponGradeColor.ContainsKey(grade))
            {
                return DictWeaponGradeColor[grade];
            }
            else
            {
                return new Color(1, 1, 1, 1);
            }
        }

        public GameObject GenerateWeapon(WeaponGradeEnum grade) {
            // Keeps weapons whose grade is not above the requested one in enum order, that pass
            // the boomerang lock, and whose WeaponBase title is unused. A weapon whose game object
            // has no WeaponBase is rejected here.
            List<IWeapon> filteredWeaponList = AllWeaponPrefabs.FindAll(e => e.Grade <= grade && FilterBoomerang(e) && FilterUsedWeapon(e));
            if (filteredWeaponList == null || filteredWeaponList.Count == 0) {
                return null;
            }

            var prefab = filteredWeaponList[Random.Range(0, filteredWeaponList.Count)];

            GameObject go = UnityEngine.Object.Instantiate(prefab.WeaponGameObject);
            WeaponBase wb = go.GetComponent<WeaponBase>();
            if (wb) {
                ConfigureWeapon(wb);
            }

            return go;
        }

        public void ConfigureWeapon(WeaponBase wb)
        {
            // With no layout config, or when it yields no grade/level entry, the weapon keeps its
            // prefab damage, grade and level.
            if (LayoutMgr.Config == null)
            {
                return;
            }

            WeaponGradeLevel config = LayoutMgr.Config.GetRandomWeaponConfig();
            if (config == null)
            {
                return;
            }

            int min = 0;
            int max = 0;
            // Joins the weapon's category to the damage table at the chosen level and requires a
            // grade row for the weapon's name. The name is quoted through EscapeSqlText, and the
            // grade enum is formatted by its name.
            DbUtil.active.Read("select d.lower_min, d.lower_max, d.upper_min, d.upper_max from weapon as w "
                + string.Format("join weapon_grade as g on g.name = w.name and g.grade = '{0}' ", config.Grade)
                + string.Format("join weapon_level_damage as d on d.category = w.category and d.level = {0} ", config.Level)
                + "where w.name = '" + EscapeSqlText(wb.WeaponDisplayNameID) + "' ",
                (reader) =>
                {
                    // The integer Random.Range excludes its maximum, hence the +1. For example,
                    // lower_min 5 and lower_max 8 give a min of 5 to 8 inclusive. Max is rolled
                    // the same way from the upper columns.
                    min = Random.Range((int)reader.GetInt64(0), (int)reader.GetInt64(1) + 1);
                    max = Random.Range((int)reader.GetInt64(2), (int)reader.GetInt64(3) + 1);
                }
            );

            // If no row was read, both values stay 0. The error is then logged and the prefab
            // damage kept, but the grade and level below are still applied.
            if (min > 0 && max > 0)
            {
                wb.DamageMin = min;
                wb.DamageMax = max;
            }
            else
            {
                Debug.LogError(string.Format("failed to configure {0} with grade {1}", wb.name, config.Grade) );
            }

            wb.WeaponGrade = config.Grade;
            wb.WeaponLevel = config.Level;
        }

        /// <summary>
        /// Doubles each single quote so the value stays inside a SQL string literal: it's becomes
        /// it''s. Null becomes an empty string.
        /// </summary>
        private static string EscapeSqlText(object value)
        {
            return value == null ? string.Empty : value.ToString().Replace("'", "''");
        }

        /// <summary>
        /// Makes a weighted pick of one prefab from the group named Key and spawns it through
        /// ItemDrop.Create, configuring it if it is a weapon. Returns null if the key is unknown or
        /// nothing is picked. Exceptions are logged, and whatever was created by then is returned.
        /// </summary>
        public GameObject GenerateGameObject(string Key, Func<GameObject, bool> filter = null) {
            GameObject go = null;
            try {
                var group = ListGroup.Find(e => e.key == Key);
                if (group != null) {
                    var list = group.Items;

                    int totalPriority = 0;
                    list.ForEach(e => {
                        // Items with no prefabs add no weight, and negative priorities count as 0.
                        // For example, priorities 3 and 1 give a total of 4, so random falls in
                        // 0..3.
                        totalPriority += e.ListPrefabs.Count == 0 ? 0 : Mathf.Max(0, e.priority);
                    });

                    int random = Random.Range(0, totalPriority);

                    totalPriority = 0;

                    int indexRandom = -1;

                    WeaponDataProvider.DataProviderItem item = null;
                    GameObject prefab = null;
                    foreach (var e in list) {
                        // Removes null entries, boomerangs while they are locked, used weapon
                        // titles and locked items, then applies the caller's optional filter.
                        var filteredPrefabs = e.ListPrefabs.Where(m => m && FilterBoomerang(m) && FilterUsedWeapon(m) && FilterLockedItem(m)).Where(m => filter == null || filter(m)).ToList();
                        // An item with nothing left is skipped without adding its priority to the
                        // running total, so its band goes to the next eligible item.
                        if (filteredPrefabs.Count == 0) {
                            continue;
                        }

                        // Continuing the example, a roll of 0 to 2 lands in the first item's band
                        // and a roll of 3 lands in the second's. This comparison uses the raw
                        // priority, not the clamped value.
                        if (random < totalPriority + e.priority) {
                            item = e;
                            indexRandom = Random.Range(0, filteredPrefabs.Count);
                            
                            prefab = filteredPrefabs[indexRandom];
                            go = ItemDrop.Create(prefab);

                            WeaponBase wb = go.GetComponent<WeaponBase>();
                            if (!wb) {
                                break;
                            }

                            ConfigureWeapon(wb);
                            break;
                        } else {
                            totalPriority += e.priority;
                        }
                    }

                    // The chosen prefab is removed from the shared group list so that later draws
                    // from this item cannot repeat it. An item's last prefab is always kept.
                    if (item != null && prefab && item.ListPrefabs.Count > 1) {
                        item.ListPrefabs.Remove(prefab);
                    }
                }
            } catch (Exception e) {
                Debug.LogException(e);
            }

            return go;
        }

        private bool FilterBoomerang(GameObject prefab) {
            var obj = prefab.GetComponent<IWeapon>();

            return obj == null || FilterBoomerang(obj);
        }

        private bool FilterBoomerang(IWeapon weapon) {
            if (BoomerangUnlocked == false && weapon.CategoryName.Equals("Boomerang")) {
                return false;
            }

            return true;
        }

        /// <summary>
        /// Objects without a WeaponBase pass here, whereas the IWeapon overload below rejects a
        /// weapon whose game object lacks one.
        /// </summary>
        private bool FilterUsedWeapon(GameObject prefab)
        {
            var weaponBase = prefab.GetComponent<WeaponBase>();

            return weaponBase ==null || FilterUsedWeapon(weaponBase);
        }

        private bool FilterUsedWeapon(IWeapon prefab)
        {
            var weaponBase = prefab.WeaponGameObject.GetComponent<WeaponBase>();

            return weaponBase != null && FilterUsedWeapon(weaponBase);
        }

        private bool FilterUsedWeapon(WeaponBase weapon)
        {
            if (usedWeapon.ContainsKey(weapon.WeaponTitle)) {
                return false;
            }

            return true;
        }

        /// <summary>
        /// Decides whether an item prefab may drop. In boss runs, or when blueprint pickup is
        /// prohibited while the item dealer is unlocked, everything passes. Otherwise the item's
        /// unlock flag is read from the database and stays -1 if no row exists.
        /// </summary>
        public bool FilterLockedItem(GameObject prefab) {
            if (AppConfig.IsBoss) {
                return true;
            }

            if (BlueprintPickup.Prohibited && !LordeTo.UnlockNpc.Locked(LordeTo.Dealer.Item)) {
                return true;
            }

            var item = prefab.GetComponent<ItemBase>();
            if (item && DbUtil.active != null) {
                long unlock = -1;
                DbUtil.active.Read(string.Format("select unlock from item where id = {0}", item.DbId), reader => {
                    unlock = reader.GetInt64(0);
                });

                // While the item dealer is locked and no item_unlock room was generated, only
                // items whose unlock value is non-zero can drop, and that includes items with no
                // row.
                if (LordeTo.UnlockNpc.Locked(LordeTo.Dealer.Item) && !LayoutConfig.GeneratedRoom("item_unlock")) {
                    return unlock != 0;
                }

                // Otherwise an item with unlock 0 is held back once the player has any blueprint,
                // unless that item is already in the acquired list.
                if (unlock == 0 && PlayerAbility.Blueprints.Any() && !PlayerAbility.AquiredItemList.Any(m => m.Id == item.DbId)) {
                    return false;
                }
            }

            return true;
        }

        #region Price

        public float PriceMultiplier { get; set; } = 1f;

        private Dictionary<WeaponGradeEnum, int> prices = new Dictionary<WeaponGradeEnum, int>();
        public int GetPrice(WeaponGradeEnum grade)
        {
            int value = 0;
            prices.TryGetValue(grade, out value);
            // Grades without a price give 0. Mathf.RoundToInt rounds halves to even, so a price of
            // 10 with a multiplier of 1.25 gives 12.5 and then 12.
            return Mathf.RoundToInt(value * PriceMultiplier);
        }
        public int GetDefaultPrice(WeaponGradeEnum grade)
        {
            int value = 0;
            prices.TryGetValue(grade, out value);
            return value;
        }
        /// <summary>
        /// Replaces the whole table. The source dictionary's keys are unique, so Add never meets a
        /// duplicate.
        /// </summary>
        public void InitPrices(IDictionary<WeaponGradeEnum, int> pricePerGrade)
        {
            prices.Clear();
            foreach (var kv in pricePerGrade)
            {
                prices.Add(kv.Key, kv.Value);
            }
        }

        #endregion

        #region Buff Config

        private List<BuffDataConfig> buffConfigs = new List<BuffDataConfig>();

        /// <summary>
        /// Replaces any earlier configs and sets BuffConfigured, which releases
        /// WeaponDataProvider's wait.
        /// </summary>
        public void InitBuffConfig(IEnumerable<BuffDataConfig> configs) {
            buffConfigs.Clear();
            buffConfigs.AddRange(configs);

            BuffConfigured = true;
        }

        /// <summary>
        /// Only moves non-CUSTOM buffs to the weapon's grade; config values are not reapplied here.
        /// </summary>
        public void UpgradeWeaponBuff(WeaponBase weapon) {
            foreach (var buff in weapon.WeaponBuffs) {
                if (buff.Grade != WeaponGradeEnum.CUSTOM) {
                    buff.Grade = weapon.Grade;
                }
            }
        }

        /// <summary>
        /// Finds config rows whose grade matches and whose Type equals the data's runtime type name
        /// plus "_Handler", such as "BuffPeriodicDamage_Handler" for BuffPeriodicDamage. It then
        /// copies the first match onto the data's public fields. A non-CUSTOM buff_grade replaces
        /// data.Grade before matching.
        /// </summary>
        public void UpdateBuffValue(BuffDataMonobehaviour data, WeaponGradeEnum buff_grade = WeaponGradeEnum.CUSTOM)
        {
            var type = data.GetType();
            var fields = type.GetFields(BindingFlags.Public | BindingFlags.Instance);

            var handler = type.Name + "_Handler";

            if (buff_grade != WeaponGradeEnum.CUSTOM)
            {
                data.Grade = buff_grade;
            }

            var matchedConfigs = buffConfigs.Where(
                m =>
                {
                    return data.Grade == m.Grade && handler.Equals(m.Type);
                });

            // there maybe multiple configs matching the same grade and type, however they should have different stats
            // find the one with the same base value as configured in data
            if (matchedConfigs.Count() > 1)
            {
                // Narrowing by BuffIndex can leave zero rows, for instance when the data type has
                // no BuffIndex field, and then nothing is applied.
                matchedConfigs = matchedConfigs.Where(m => FilterMoreBuffVariables(m, fields, data));
            }

            if (matchedConfigs.Count() > 0)
            {
                var cfg = matchedConfigs.First();
                ApplyConfigToBuff(cfg, fields, data);
            }
            else
            {
                // When nothing matches, the data keeps its inspector values, and this is reported
                // only when running in the editor.
                if (Application.isEditor)
                    Debug.LogErrorFormat("Not 1 config found for buff {0}, count = {1}", type.Name, matchedConfigs.Count());
            }
        }

        /// <summary>
        /// Accepts a config only when three things hold: the data has a BuffIndex field (its name
        /// matched ignoring case), the config has a "BuffIndex" key, and the parsed value equals
        /// the field's. For example, config "2" matches an int field holding 2. Unparsable values
        /// and BuffEnum fields reject the config, and so do other types.
        /// </summary>
        private bool FilterMoreBuffVariables(BuffDataConfig config, FieldInfo[] fields, object buff)
        {
            var index_field = fields.Where(m => m.Name.Equals("BuffIndex", StringComparison.InvariantCultureIgnoreCase));

            string valueStr;
            if (index_field.Count() > 0 && config.Fields.TryGetValue("BuffIndex", out valueStr))
            {
                var field = index_field.First();
                var type = field.FieldType;

                if (type == typeof(int))
                {
                    int value;
                    if (int.TryParse(valueStr, out value) && field.GetValue(buff).Equals(value))
                    {
                        return true;
                    }
                }
                else if (type == typeof(float))
                {
                    float value;
                    if (float.TryParse(valueStr, out value))
                    {
                        return field.GetValue(buff).Equals(value);
                    }
                }
                else if (type == typeof(string))
                {
                    return field.GetValue(buff).Equals(valueStr);
                }
                else if (type == typeof(BuffMgr.BuffEnum))
                {

                }
                else
                {
                    Debug.LogErrorFormat("Unhandled variable type {0} in buff {1}", type.Name, buff.GetType().Name);
                }
            }

            return false;
        }

        /// <summary>
        /// Copies each config value whose key exactly matches a public instance field name, parsing
        /// int and float values first. Values that fail to parse leave the field as it is, BuffEnum
        /// fields are skipped and other types are logged. Keys with no matching field are ignored.
        /// </summary>
        private void ApplyConfigToBuff(BuffDataConfig cfg, FieldInfo[] fields, object buff)
        {
            foreach (var field in fields)
            {
                string valueStr;
                if (cfg.Fields.TryGetValue(field.Name, out valueStr))
                {
                    var type = field.FieldType;
                    if (type == typeof(int))
                    {
                        int value;
                        if (int.TryParse(valueStr, out value))
                        {
                            field.SetValue(buff, value);
                        }
                    }
                    else if (type == typeof(float))
                    {
                        float value;
                        if (float.TryParse(valueStr, out value))
                        {
                            field.SetValue(buff, value);
                        }
                    }
                    else if (type == typeof(string))
                    {
                        field.SetValue(buff, valueStr);
                    }
                    else if (type == typeof(BuffMgr.BuffEnum))
                    {

                    }
                    else
                    {
                        Debug.LogError("Unhandled variable type " + type.Name + " in buff " + buff.GetType().Name);
                    }
                }
            }
        }

        /// <summary>
        /// Returns the first config whose grade matches and whose Type equals the type's plain
        /// name. Unlike UpdateBuffValue, no "_Handler" suffix is added. fields is null when no
        /// config matches.
        /// </summary>
        public bool GetBuffConfig(Type type, WeaponGradeEnum grade, out IDictionary<string, string> fields)
        {
            var matchedConfigs = buffConfigs.Where(
                m =>
                {
                    return m.Type.Equals(type.Name) && m.Grade == grade;
                });

            if (matchedConfigs.Any())
            {
                var cfg = matchedConfigs.First();
                fields = cfg.Fields;
                return true;
            }
            else
            {
                fields = null;
                return false;
            }
        }

        public void ValidateBuffField(Type type, WeaponGradeEnum grade, FieldInfo field)
        {
            var matchedConfigs = buffConfigs.Where(
                m =>
                {
                    return m.Type.Equals(type.Name) && m.Grade == grade;
                });

            if (matchedConfigs.Count() == 0)
            {
                return;
            }

            var first = matchedConfigs.First();
        }

        #endregion
    }
}
