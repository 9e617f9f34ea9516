/*
 * Lists the jobs or states a character can be dispatched to, from idle, mining and farming to
 * sleeping, dining, reading and sparring, each labeled by a Chinese Description.
 */
using System.ComponentModel;

public enum DispatchType
{
    /// <summary>
    /// None is 0, so a default-initialized DispatchType means idle.
    /// </summary>
    [Description("空闲")] None,
    [Description("采矿")] Mine,
    [Description("种植")] Cultivate,
    [Description("炼药")] Alchemy,
    [Description("锻造")] Smith,
    [Description("修炼")] Train,
    [Description("押镖")] Escort,
    [Description("游历")] Travel,
    [Description("睡觉")] Sleeping,
    [Description("吃饭")] Dining,
    [Description("建造")] Build,
    [Description("坐诊")] MedicalCare,
    [Description("撰写")] Writing,
    [Description("烹饪")] Cooking,
    [Description("养病")] Lying,
    [Description("研究")] Technology,
    [Description("探索")] Explore,
    [Description("裁缝")] Tailor,
    [Description("手工")] Handwork,
    [Description("砍伐")] Cutdown,
    [Description("打猎")] Hunt,
    [Description("采集")] Gather,
    [Description("罢工")] Strike,
    [Description("加工")] Process,
    [Description("突破")] BreakThrough,
    [Description("求医")] SeeDoctor,
    [Description("看店")] KeepShop,
    [Description("演出")] Show,
    [Description("弟子历练")] StableTravel,
    [Description("外出")] Outing,
    [Description("打坐")] Zazen,
    [Description("读书")] Reading,
    [Description("炼毒")] MakePoison,
    [Description("清理")] Clear,
    [Description("酿酒")] MakeWine,
    [Description("思过")] Introspection,
    [Description("比试")] Compete,
    /// <summary>
    /// Count takes implicit value 37, one past Compete at 36, so new jobs belong above it.
    /// </summary>
    Count
}
