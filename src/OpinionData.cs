/*
 * Declares alliance relation levels on a signed scale and alliance kinds, with a Description label
 * on each member.
 */
using UnityEngine;

/// <summary>
/// Levels run from -3 to 3 with Neutral at 0, so comparing values orders them from MostHostile up
/// to Closest.
/// </summary>
public enum AllianceRelationLevel
{
    [System.ComponentModel.Description("不共戴天")]
    MostHostile = -3,
    [System.ComponentModel.Description("水火不容")]
    Hostile = -2,
    [System.ComponentModel.Description("剑拔弩张")]
    Unfriendly = -1,
    [System.ComponentModel.Description("互不相干")]
    Neutral = 0,
    [System.ComponentModel.Description("偶有来往")]
    Friendly = 1,
    [System.ComponentModel.Description("过从甚密")]
    Close = 2,
    [System.ComponentModel.Description("同气连枝")]
    Closest = 3,
}

public enum AllianceType
{
    [System.ComponentModel.Description("一般")]
    Normal,
    [System.ComponentModel.Description("门派")]
    Sect,
    [System.ComponentModel.Description("家族")]
    Family
}
