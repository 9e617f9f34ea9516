/*
 * Lists nine damage kinds with explicit values 0 through 8.
 */
using System.ComponentModel;

public enum DamageType
{
    [Description("割伤")] GeShang = 0,
    [Description("刺伤")] CiShang = 1,
    [Description("瘀伤")] YuShang = 2,
    [Description("内伤")] NeiShang = 3,
    [Description("点穴")] DianXue = 4,
    [Description("抽伤")] ChouShang = 5,
    [Description("砸伤")] ZaShang = 6,
    [Description("咬伤")] YaoShang = 7,
    [Description("抓伤")] ZhuaShang = 8,
    /// <summary>
    /// Count is 9, one past the last kind, so a new kind added before it takes 9 and Count must
    /// move up to match.
    /// </summary>
    Count = 9
}
