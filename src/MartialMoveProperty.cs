/*
 * Names the tunable properties of a martial move, each tagged with a display label and a
 * MartialMovesProperty attribute holding three flags and a tooltip string. Values are implicit
 * from 0, so AtkFactor is 0 and Count is 29, and inserting a member anywhere shifts every later
 * value and Count.
 */
using System.ComponentModel;

public enum MartialMoveProperty
{
    [Description("外功系数")]
    [MartialMovesProperty(true, true, false, "计算招式外功伤害（治疗招式此项无效）时使用的系数")]
    AtkFactor,
    [Description("内功系数")]
    [MartialMovesProperty(true, true, false, "计算招式内功伤害（治疗招式为计算治疗量）时使用的系数")]
    ForceFactor,
    [Description("释放偏移")]
    [MartialMovesProperty(true, true, false, "施展招式过程中自身的位置偏移，一般为0，不为0时会一边施展一边移动")]
    CastOffset,
    [Description("击退偏移")]
    [MartialMovesProperty(true, true, false, "施展招式过程中目标被击退的距离，一般为20")]
    KnockbackOffset,
    [Description("冷却回合")]
    [MartialMovesProperty(true, false, false, "")]
    CDTime,
    /// <summary>
    /// This is the only member whose third attribute flag is true. Its tooltip describes the value
    /// as a multiple of the base cost of a normal attack, so 2 means twice that cost.
    /// </summary>
    [Description("内力消耗")]
    [MartialMovesProperty(true, false, true, "普通攻击消耗的内力为基础内力消耗，此项数值表示N倍的基础内力消耗")]
    MPCost,
    [Description("气势消耗")]
    [MartialMovesProperty(true, false, false, "")]
    SPCost,
    [Description("目标类型")]
    [MartialMovesProperty(false, true, false, "")]
    TargetType,
    [Description("受伤动画")]
    [MartialMovesProperty(false, true, false, "")]
    BodyHurtAnimType,
    /// <summary>
    /// This is a percentage value where each point is 1 percent, so 15 means 15 percent lifesteal.
    /// </summary>
    [Description("伤害吸血")]
    [MartialMovesProperty(true, true, false, "招式吸血的百分比（每1点表示1%吸血）")]
    HPRecover,
    [Description("暴击加成")]
    [MartialMovesProperty(true, true, false, "招式的暴击加成（每1点表示1%暴击几率），数值与面板暴击相加")]
    CriticalBonus,
    [Description("损失气血比例")]
    [MartialMovesProperty(true, true, false, "施展招式时自身按当前气血的百分比损失气血（每1点表示损失1%当前气血）")]
    CurHPCost,
    [Description("施法距离最小值")]
    [MartialMovesProperty(false, true, false, "")]
    CastDistanceMin,
    [Description("施法距离最大值")]
    [MartialMovesProperty(false, true, false, "")]
    CastDistanceMax,
    [Description("施法范围类型")]
    [MartialMovesProperty(false, true, false, "")]
    CastAreaType,
    [Description("施法范围半径")]
    [MartialMovesProperty(false, true, false, "")]
    CastAreaRadius,
    [Description("施法目标队伍筛选")]
    [MartialMovesProperty(false, true, false, "")]
    CastTeamFilter,
    [Description("禁止暴击")]
    [MartialMovesProperty(false, true, false, "")]
    NoCriticalHit,
    [Description("移动至释放点")]
    [MartialMovesProperty(false, true, false, "")]
    MoveToCastPoint,
    [Description("反击距离最小值")]
    [MartialMovesProperty(false, true, false, "")]
    CounterDistanceMin,
    [Description("反击距离最大值")]
    [MartialMovesProperty(false, true, false, "")]
    CounterDistanceMax,
    /// <summary>
    /// These three bonuses add to the panel stat, while HitChance, PoZhao and ForcePenetration
    /// replace it. The tooltips pair each bonus with its replacement and say only one of the pair
    /// takes effect when both are set.
    /// </summary>
    [Description("精准加成")]
    [MartialMovesProperty(true, false, false, "招式的精准加成（每1点表示1%精准），数值与面板精准相加。与“招式精准”冲突，同时设置两项只会生效一项。")]
    HitBonus,
    [Description("破招加成")]
    [MartialMovesProperty(true, false, false, "招式的破招加成（每1点表示1%破招），数值与面板破招相加。与“招式破招”冲突，同时设置两项只会生效一项。")]
    PoZhaoBonus,
    [Description("破气加成")]
    [MartialMovesProperty(true, false, false, "招式的破气加成（每1点表示1%破气），数值与面板破气相加。与“招式破气”冲突，同时设置两项只会生效一项。")]
    PoQiBonus,
    [Description("招式精准")]
    [MartialMovesProperty(true, false, false, "使用设定的数值代替角色的精准（每1点表示1%精准）。与“精准加成”冲突，同时设置两项只会生效一项。")]
    HitChance,
    [Description("招式破招")]
    [MartialMovesProperty(true, false, false, "使用设定的数值代替角色的破招（每1点表示1%破招）。与“破招加成”冲突，同时设置两项只会生效一项。")]
    PoZhao,
    [Description("招式破气")]
    [MartialMovesProperty(true, false, false, "使用设定的数值代替角色的破气（每1点表示1%破气）。与“破气加成”冲突，同时设置两项只会生效一项。")]
    ForcePenetration,
    /// <summary>
    /// The range the cast marks on the grid; ModFixer copies it from the cast distance.
    /// </summary>
    [MartialMovesProperty(false, false, false, "")]
    MarkCastRangeMin,
    /// <summary>
    /// Like MarkCastRangeMin, it has all three flags false, an empty tooltip and no Description
    /// attribute.
    /// </summary>
    [MartialMovesProperty(false, false, false, "")]
    MarkCastRangeMax,
    /// <summary>
    /// Count is not a property: its value, 29, equals the number of members before it, so it must
    /// stay last.
    /// </summary>
    Count
}
