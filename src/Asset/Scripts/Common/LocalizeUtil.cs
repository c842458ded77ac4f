/*
 * Translates UI Text through the database. The current language code selects the column, the
 * Chinese text is the lookup key, and any lookup that finds nothing yields the key itself.
 */
using System.Data.Common;
using System.Runtime.CompilerServices;
using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// 本地化: 当前语言后缀(cn/en), 从数据库的本地化表取文字
/// </summary>
public static class LocalizeUtil
{
    private const string DefaultTable = "localization";
    private const string KeyColumn = "cn";

    /// <summary>
    /// 记录每个Text的原始(中文)文字, 切换语言时用它重新查找
    /// </summary>
    private static readonly ConditionalWeakTable<Text, string> _originalTexts = new ConditionalWeakTable<Text, string>();

    private static string _suffix;

    /// <summary>
    /// 当前语言后缀, 也是本地化表的列名: cn, en
    /// </summary>
    public static string Suffix
    {
        get
        {
            if (string.IsNullOrEmpty(_suffix))
            {
                // Computed on first read and cached. Chinese system languages map to cn and all
                // others to en.
                _suffix = IsChinese(Application.systemLanguage) ? "cn" : "en";
            }
            return _suffix;
        }
    }

    public static void ChangeSuffix(string suffix)
    {
        if (!string.IsNullOrEmpty(suffix))
        {
            // Lowercased, so "EN" selects column en. Null or empty input keeps the current value.
            _suffix = suffix.ToLowerInvariant();
        }
    }

    /// <summary>
    /// select column from table where keyColumn = key; 没有数据库或找不到时返回key
    /// </summary>
    public static string GetLocalized(string table, string column, string keyColumn, string key)
    {
        if (string.IsNullOrEmpty(key) || DbUtil.active == null)
        {
            return key;
        }
        string result = null;
        // Identifiers are wrapped in brackets and single quotes in key are doubled, so the key
        // it's becomes 'it''s'.
        string sql = string.Format("select [{0}] from [{1}] where [{2}] = '{3}'", column, table, keyColumn, key.Replace("'", "''"));
        try
        {
            DbUtil.active.Read(sql, reader =>
            {
                // When several rows match, only the first non-null value is kept.
                if (result == null && !reader.IsDBNull(0))
                {
                    result = reader.GetString(0);
                }
            });
        }
        catch (DbException e)
        {
            Debug.LogWarning("LocalizeUtil: " + e.Message + " (" + sql + ")");
        }
        // An empty translation and a query that failed with a DbException also fall back to the
        // key.
        return string.IsNullOrEmpty(result) ? key : result;
    }

    /// <summary>
    /// 把go(及子物体)上所有Text的文字按当前语言替换; 原文字为本地化表cn列的值
    /// </summary>
    public static void LocalizeText(this GameObject go, bool includeInactive = true)
    {
        if (go == null)
        {
            return;
        }
        foreach (var text in go.GetComponentsInChildren<Text>(includeInactive))
        {
            string original;
            // The original is recorded only once. A second language switch therefore looks up the
            // Chinese key, not text the first switch already translated.
            if (!_originalTexts.TryGetValue(text, out original))
            {
                original = text.text;
                _originalTexts.Add(text, original);
            }
            text.text = GetLocalized(DefaultTable, Suffix, KeyColumn, original);
        }
    }

    private static bool IsChinese(SystemLanguage language)
    {
        return language == SystemLanguage.Chinese || language == SystemLanguage.ChineseSimplified || language == SystemLanguage.ChineseTraditional;
    }
}
