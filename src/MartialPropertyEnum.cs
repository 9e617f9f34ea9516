/*
 * Two views of martial properties. MartialProperty uses explicit, non-contiguous values (2, 8, 13
 * and 14 are unused), so its values cannot index arrays directly. MartialPropertySortID numbers
 * twelve of them from 0 to 11 and leaves out Level and MoveType.
 */
using System.ComponentModel;

public enum MartialProperty
{
    [Description("内力")] MPFactor = 0,
    [Description("破招")] PoZhaoFactor = 1,
    [Description("外功攻击")] AtkFactor = 3,
    [Description("外功防御")] DefFactor = 4,
    [Description("精准")] HitChanceFactor = 5,
    [Description("招架")] ParryFactor = 6,
    [Description("闪避")] DodgeFactor = 7,
    [Description("等级")] Level = 9,
    [Description("内功攻击")] ForceAtkFactor = 10,
    [Description("内功防御")] ForceDefFactor = 11,
    [Description("御气")] ForceResistanceFactor = 12,
    [Description("破气")] ForcePenetrationFactor = 15,
    [Description("气血")] HPFactor = 16,
    [Description("招式类型")] MoveType = 17,
}


public enum MartialPropertySortID
{
    DefFactor,
    ForceDefFactor,
    HPFactor,
    MPFactor,
    AtkFactor,
    ForceAtkFactor,
    HitChanceFactor,
    PoZhaoFactor,
    ForcePenetrationFactor,
    DodgeFactor,
    ParryFactor,
    ForceResistanceFactor,
    /// <summary>
    /// Count is 12, so a loop up to it covers DefFactor through ForceResistanceFactor.
    /// </summary>
    Count,
}
