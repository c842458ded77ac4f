/*
 * Static process-wide flags. Unlocked and HideSteamOption are read from the command line, IsDemo
 * can be set by anyone, and IsBoss changes only through SetBossMode.
 */
using System.Collections.Generic;
using System.Linq;


public static class AppConfig
{
    public static bool Unlocked
    {
        get; private set;
    }

    public static bool HideSteamOption
    {
        get; private set;
    }

    /// <summary>
    /// 是否是演示
    /// </summary>
    public static bool IsDemo
    {
        get; set;
    }


    public static bool IsBoss
    {
        get{ return isBoss; }
    }

    static bool isBoss;

    public static void ParseCommandLineArgs()
    {
        // Leading dashes are trimmed, so "-unlock" and "--unlock" both match; the match is exact
        // and case-sensitive. Until this runs, both flags stay false.
        IEnumerable<string> e = System.Environment.GetCommandLineArgs().Select(m => m.TrimStart('-'));

        Unlocked = (e.Contains("unlock"));
        HideSteamOption = (e.Contains("steam"));
    }


    public static void SetBossMode(bool boss)
    {
        isBoss = boss;
    }
}
