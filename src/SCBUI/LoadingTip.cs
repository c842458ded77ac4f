/*
 * While enabled, cycles through loading tips every few seconds. The tip ids are 1 up to the number
 * of loading_tip rows whose condition is at or below the progress stored in the current save, and
 * each tip's text is looked up in the column for the current language suffix. Save records that
 * progress under a fixed key.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Data.Common;
using System.Linq;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

namespace SCBUI
{
    public class LoadingTip : MonoBehaviour
    {
        public enum Progress
        {
            Default = 1,
            AfterTutorial = 2,
            DrugUnlock = 3,
            FattyUnlock = 4,
            ItemUnlock = 5,
            Chapter2 = 6,
            Chapter3 = 7,
        }

        [SerializeField] private Text tipUI = null;
        /// <summary>
        /// Save-data key for the stored Progress value.
        /// </summary>
        private const string Key = "33175485-3ADA-4A00-93B9-5228FF63E3CA";

        public void Clear()
        {
            this.tipUI.text = string.Empty;
        }

        /// <summary>
        /// Stops at once if no database is active or no tip qualifies. Each round fades out for 0.1
        /// s, then fades the new tip in over 0.5 s and holds it for 3 s.
        /// </summary>
        public System.Collections.IEnumerator CoDisplay()
        {
            Clear();

            if (DbUtil.active == null)
            {
                yield break;
            }
            
            int? lastTip = null;
            var tipIds = GetTipIds().ToList();
            do
            {
                if (tipIds.Count == 0)
                {
                    break;
                }

                tipUI.CrossFadeAlpha(0, 0.1f, true);
                yield return new WaitForSeconds(0.1f);

                var idx = UnityEngine.Random.Range(0, tipIds.Count);
                // Drawing the same index twice in a row waits a frame and draws again.
                if (lastTip.HasValue && lastTip.Value == idx)
                {
                    // retry
                    yield return null;
                }
                else
                {
                    tipUI.text = LoadTip(tipIds[idx]);
                    this.tipUI.CrossFadeAlpha(1, 0.5f, true);
                    yield return new WaitForSeconds(3.0f);

                    lastTip = idx;
                }
            } while (enabled);
        }

        /// <summary>
        /// The query only counts rows, so tips are taken to be ids 1..count. For example, with
        /// saved progress 3 and twelve qualifying rows, the ids are 1 through 12. Default is used
        /// when no progress is saved.
        /// </summary>
        private IEnumerable<int> GetTipIds()
        {
            IEnumerable<int> result = Enumerable.Empty<int>();
            var condition = PrefsUtil.CurSaveData.GetValue(Key, (int) Progress.Default);
            var query = $"select count(id) from loading_tip where condition <= {condition}";
            DbUtil.active.Read(query, (reader) =>
            {
                var count = (int) reader.GetInt64(0);
                result = Enumerable.Range(1, count).ToList();
            });
            return result;
        }

        private string LoadTip(int tipId)
        {
            var ret = string.Empty;

            var suffix = LocalizeUtil.Suffix;
            ret = LocalizeUtil.GetLocalized("loading_tip", $"text_{suffix}", "id", $"{tipId}");

            return ret;
        }

        public static void Save(Progress progress)
        {
            PrefsUtil.CurSaveData.SetValue(Key, (int) progress);
        }
    }
}
