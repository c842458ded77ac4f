/*
 * Keeps one static string-to-object map shared by all callers; Reset empties it in place.
 */
using System.Collections.Generic;

/// <summary>
/// 一局游戏内的临时键值, 回到庇护所(Home)时清空
/// </summary>
public static class KeyValueUtil
{
    private static readonly Dictionary<string, object> _values = new Dictionary<string, object>();

    public static void Reset()
    {
        _values.Clear();
    }
}
