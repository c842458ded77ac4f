/*
 * Splits a second count into wrapped year, day, hour, minute and second values and zero-padded
 * strings. The sign goes in Negative, and Date is a fixed base DateTime advanced by the same
 * number of seconds.
 */
using System;
using Mivador;

namespace Mivador
{

public class TimeData
{
    /// <summary>
    /// With dur 3725, sec is 5, min is 2 and hr is 1. Years wrap at ushort.MaxValue.
    /// </summary>
    public int sec => (int)(dur % 60);
    public int min => (int)((dur / 60) % 60);
    public int hr => (int)((dur / 3600) % 24);
    public int day => (int)((dur / (3600 * 24)) % 365);
    public int year => (int)((dur / (3600 * 24 * 365)) % ushort.MaxValue);
    // 表现值
    public string s => sec.ToString("D2");
    public string m => min.ToString("D2");
    public string h => hr.ToString("D2");
    public string d => day.ToString("D3");
    public string y => year.ToString("D4");

    public DateTime Date { get; private set; }

    public bool Negative { get; private set; }
    public long dur;

    public TimeData(long secL)
    {
        Negative = secL < 0;
        dur = Math.Abs(secL);
        Date = new DateTime(1900, 1, 1, 0, 0, 0);
        Date = Date.AddSeconds(dur);
    }
}
}
