/*
 * Three ways to order a mod list; Count is 3.
 */
using System.ComponentModel;

/// <summary>
/// Mod分类方式
/// </summary>
public enum ModSortType
{
    [Description("最热门")]
    Trend,
    [Description("最新")]
    MostRecent, 
    [Description("人气最多")]
    TotalUniqueSubscribers,
    Count,
}
