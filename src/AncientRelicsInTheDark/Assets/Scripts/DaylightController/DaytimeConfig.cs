/*
 * Holds the dungeon's current daytime and maps it to a light name and a camera mask colour. The
 * state lives in static fields. The lazily created singleton seeds CurrentDaytime from the layout
 * config's Weather on the first GetInstance call, falling back to daylight when there is no config
 * or the config asks for random. SetRandomDaytime may later replace the daytime, and
 * SetCustomColors lets callers override the built-in colours per daytime.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class DaytimeConfig
{
    /// <summary>
    /// This is created by the first GetInstance call, and the constructor runs only then, so later
    /// changes to the config don't reset the daytime.
    /// </summary>
    private static DaytimeConfig Instance = null;
    public static int RainyRoomCount = 0;

    public static bool hasPuddle = false;
    public static int puddleRoomCount = 0;

    /// <summary>
    /// Gates SetRandomDaytime; while it is false, the daytime stays as set.
    /// </summary>
    public static bool randomOn = true;

    private static Daytime currentDaytime = Daytime.daylight;
    /// <summary>
    /// These two are read only for Daytime.specific: the colour by GetCamMaskColor and the name by
    /// GetEnabledLight.
    /// </summary>
    public static Color specificColor;
    public static string specificLightName;

    public static Daytime CurrentDaytime
    {
        get { return DaytimeConfig.currentDaytime; }
        set { DaytimeConfig.currentDaytime = value; }
    }

    private IDictionary<Daytime, Color> customColors;

    public static DaytimeConfig GetInstance()
    {
        if (Instance == null)
        {
            Instance = new DaytimeConfig();
        }
        return Instance;
    }

    private DaytimeConfig()
    {
        if (ProceduralDungeon.LayoutMgr.Config != null && ProceduralDungeon.LayoutMgr.Config.Weather != Daytime.random)
        {
            CurrentDaytime = ProceduralDungeon.LayoutMgr.Config.Weather;
        }
        else
        {
            CurrentDaytime = Daytime.daylight;
        }
    }

    /// <summary>
    /// Daytimes outside the switch, such as random, fall back to "daylight". The specific case
    /// returns specificLightName, which is null if it was never assigned.
    /// </summary>
    public string GetEnabledLight()
    {
        string result = "daylight";
        switch (CurrentDaytime)
        {
            case Daytime.daylight:
                result = "daylight";
                break;
            case Daytime.night:
                result = "night";
                break;
            case Daytime.rainy:
                result = "rainy";
                break;
            case Daytime.specific:
                result = DaytimeConfig.specificLightName;
                break;
            default:
                break;
        }
        return result;
    }

    public Color GetCamMaskColor()
    {
        Color result = Color.white;
        // A colour supplied through SetCustomColors for the current daytime takes precedence over
        // the built-in table.
        if (customColors != null && customColors.TryGetValue(CurrentDaytime, out result))
        {
            return result;
        }
        switch (CurrentDaytime)
        {
            case Daytime.daylight:
                result = hexToColor("536167");
                break;
            case Daytime.night:
                result = hexToColor("00499C");
                break;
            case Daytime.rainy:
                result = hexToColor("6CA4FF");
                break;
            case Daytime.specific:
                result = specificColor;
                break;
        }
        return result;
    }

    public void SetRandomDaytime()
    {
        if (!DaytimeConfig.randomOn)
            return;

        // The integer overload excludes the upper bound, so only 0, 1 and 2 occur.
        switch (Random.Range(0, 3))
        {
            case 0:
                CurrentDaytime = Daytime.daylight;
                break;
            case 1:
                CurrentDaytime = Daytime.night;
                break;
            case 2:
                CurrentDaytime = Daytime.rainy;
                break;
            default:

                return;
        }
    }

    public void SetCustomColors(IDictionary<Daytime, Color> dic)
    {
        // The dictionary is stored by reference, so later edits by the caller affect lookups.
        this.customColors = dic;
    }

    /// <summary>
    /// Accepts RRGGBB or RRGGBBAA, optionally prefixed with 0x or #, and alpha is 255 unless eight
    /// digits remain. For "#FF8000" this gives (255,128,0,255). Fewer than six digits make
    /// Substring throw, and text that isn't hex makes byte.Parse throw.
    /// </summary>
    public static Color hexToColor(string hex)
    {
        hex = hex.Replace("0x", "");//in case the string is formatted 0xFFFFFF
        hex = hex.Replace("#", "");//in case the string is formatted #FFFFFF
        byte a = 255;//assume fully visible unless specified in hex
        byte r = byte.Parse(hex.Substring(0, 2), System.Globalization.NumberStyles.HexNumber);
        byte g = byte.Parse(hex.Substring(2, 2), System.Globalization.NumberStyles.HexNumber);
        byte b = byte.Parse(hex.Substring(4, 2), System.Globalization.NumberStyles.HexNumber);
        //Only use alpha if the string has enough symbols
        if (hex.Length == 8)
        {
            a = byte.Parse(hex.Substring(6, 2), System.Globalization.NumberStyles.HexNumber);
        }
        return new Color32(r, g, b, a);
    }
}
