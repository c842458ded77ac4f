/*
 * Waits, checking once per frame in the Start coroutine, until DbUtil.active exists. It then reads
 * every row of weapon_buff_config asynchronously, turning the first three string columns into a
 * type, a grade and a field map. The collected list goes to
 * WeaponDataProviderMgr.shared.InitBuffConfig.
 */
using Mivador;
using NorviLor;
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

namespace SeldaVan
{
    [DisallowMultipleComponent]
    public class BuffDbConfig : MonoBehaviour
    {
        private IEnumerator Start()
        {
            while(DbUtil.active == null)
            {
                yield return null;
            }
            LoadConfigAsync();
        }

        async void LoadConfigAsync()
        {
            List<BuffDataConfig> configs = new List<BuffDataConfig>();
            await DbUtil.active.ReadAsync("select * from weapon_buff_config", (reader) =>
            {
                string type = reader.GetString(0);
                string gradeStr = reader.GetString(1);
                string fieldsStr = reader.GetString(2);
                WeaponGradeEnum grade;
                // Rows are dropped without notice when the grade text does not parse as
                // WeaponGradeEnum or when BuffDataConfig.TryParse rejects the field text. The rows
                // that are kept stay in query order.
                if(!Enum.TryParse(gradeStr, out grade))
                {
                    return;
                }
                Dictionary<string, string> fields;
                if(!BuffDataConfig.TryParse(fieldsStr, out fields))
                {
                    return;
                }
                configs.Add(new BuffDataConfig { Type = type,Grade = grade,Fields = fields});
            });
            WeaponDataProviderMgr.shared.InitBuffConfig(configs);
        }
    }
}
