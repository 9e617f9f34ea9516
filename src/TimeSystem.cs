/*
 * Defines weather and season enums and a teleport timing struct. Season.All is -1, so Spring to
 * Winter stay at 0 to 3, and Weather's Count is 4.
 */
using System;
using System.ComponentModel;

[Serializable]
public enum Weather
{
    [Description("晴")]
    Sunny,

    [Description("雨")]
    Rainy,

    [Description("风")]
    Windy,

    [Description("雪")]
    Snow,

    Count
}

[Serializable]
public enum Season
{
    [Description("全年")]
    All = -1,

    [Description("春季")]
    Spring,

    [Description("夏季")]
    Summer,

    [Description("秋季")]
    Autumn,

    [Description("冬季")]
    Winter
}

public struct TeleportData
{
    public float ElapsedTime;
    public int Time;
}
