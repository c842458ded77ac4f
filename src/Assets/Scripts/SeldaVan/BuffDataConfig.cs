/*
 * Holds one buff config row (a handler type name, a weapon grade and field overrides) and parses
 * override text into a key/value map. TryParse accepts pairs split by ';', ',' or newline, written
 * with '=' or ':', with optional outer braces and quotes.
 */
using System.Collections.Generic;
using NorviLor;

namespace SeldaVan
{
    /// <summary>
    /// weapon_buff_config的一行: 处理器类名, 品质, 要覆盖的数据字段
    /// </summary>
    public class BuffDataConfig
    {
        /// <summary>
        /// 处理器类名, 如 "BuffExtraDamage_Handler"
        /// </summary>
        public string Type;
        public WeaponGradeEnum Grade;
        public Dictionary<string, string> Fields;

        /// <summary>
        /// 解析 "字段=值;字段=值" (也接受 ':' 和 ',' 以及 {"字段": 值} 形式)
        /// </summary>
        public static bool TryParse(string text, out Dictionary<string, string> fields)
        {
            fields = null;
            if (text == null)
            {
                return false;
            }
            var result = new Dictionary<string, string>();
            // Example: {"Damage": 5, "Rate": 0.2} loses its braces, splits on ',' and yields
            // Damage=5 and Rate=0.2; a value that contains ',' or ';' is cut at that character.
            foreach (var pair in text.Trim().Trim('{', '}').Split(';', ',', '\n'))
            {
                if (string.IsNullOrWhiteSpace(pair))
                {
                    continue;
                }
                // The first '=' or ':' splits the pair, so a=b:c gives key a and value b:c. A
                // missing separator, one at index 0 or an empty key fails the whole parse, and
                // fields stays null.
                int sep = pair.IndexOfAny(new[] { '=', ':' });
                if (sep <= 0)
                {
                    return false;
                }
                string key = pair.Substring(0, sep).Trim().Trim('"');
                string value = pair.Substring(sep + 1).Trim().Trim('"');
                if (key.Length == 0)
                {
                    return false;
                }
                // A repeated key keeps its last value, and empty or whitespace-only text returns
                // true with an empty map.
                result[key] = value;
            }
            fields = result;
            return true;
        }
    }
}
