/*
 * Declares attack effect kinds, the moments at which they can trigger, bit flags for those
 * moments, and cast area shapes and positions. Most members carry Description labels, and each
 * trigger member also carries a Bool attribute. AttackEffectTriggerTypeFlag mirrors the trigger
 * enum bit by bit. Each Count member equals the number of members before it.
 */
using UnityEngine;
using System.ComponentModel;

/// <summary>
/// Values are implicit, 0 to 33 in declaration order, so inserting or reordering a member renumbers
/// every member after it.
/// </summary>
public enum AttackEffectType
{
    [Description("按百分比增加伤害")]
    ChangeDamageFactor,
    [Description("按数值减少目标内力")]
    ReduceMP,
    [Description("目标附加状态")]
    AddModifier,
    [Description("触发连击")]
    Combo,
    [Description("获取目标正面效果")]
    StealBuff,
    [Description("自身获得状态")]
    AddSelfModifier,
    [Description("按最大气血恢复气血")]
    RecoverHP,
    [Description("按最大内力恢复内力")]
    RecoverMP,
    [Description("按数值增加伤害")]
    EnhanceDamageConstant,
    [Description("解除自身负面效果")]
    PurgeSelfDebuff,
    [Description("按造成伤害恢复内力")]
    RecoverMPFromDamage,
    [Description("移除自身状态")]
    RemoveSelfModifier,
    [Description("解除目标正面效果")]
    PurgeBuff,
    [Description("按造成伤害恢复气血")]
    RecoverHPFromDamage,
    [Description("自定义(仅伤害类招式)")]
    CustomForDamage,
    [Description("伤害目标武器")]
    DamageWeapon,
    [Description("秒杀")]
    OneHitKill,
    [Description("按百分比减少目标内力")]
    ReduceMPFactor,
    [Description("暴击")]
    CriticalAttack,
    [Description("追击")]
    AdditionalAttack,
    [Description("无视")]
    IgnoreDefence,
    [Description("按百分比增加外功伤害")]
    ChangeWaigongDamageFactor,
    [Description("按百分比增加内功伤害")]
    ChangeNeigongDamageFactor,
    [Description("额外外功伤害")]
    ExtraWaigongDamage,
    [Description("额外内功伤害")]
    ExtraNeigongDamage,
    [Description("额外真实伤害")]
    ExtraSpecialDamage,
    [Description("额外毒性伤害")]
    ExtraPoisonDamage,
    [Description("必定暴击")]
    MustBeCritical,
    [Description("增加暴击伤害")]
    ChangeCriticalDamage,
    [Description("无视护盾")]
    IgnoreShield,
    [Description("必中")]
    HitWithoutFail,
    [Description("锁定暴击伤害")]
    LockCriticalDamage,
    [Description("自定义(不限招式类型)")]
    CustomForAll,
    [Description("改变暴击几率")]
    ChangeCritRate,
}

/// <summary>
/// OnMoveCast and OnMoveCastOver carry Bool(true); the other three members carry Bool(false).
/// </summary>
public enum AttackEffectTriggerType
{
    [Description("招式开始施展时")]
    [Bool(false)]
    OnMoveStart,
    [Description("发动招式效果时")]
    [Bool(true)]
    OnMoveCast,
    [Description("招式效果结束时")]
    [Bool(true)]
    OnMoveCastOver,
    [Description("招式结束施展时")]
    [Bool(false)]
    OnMoveOver,
    [Description("发动招式效果前")]
    [Bool(false)]
    BeforceMoveCast
}

/// <summary>
/// Each flag is 1 shifted by the index of the trigger with the same name. For example, OnMoveCast
/// has index 1, so its flag is 1 &lt;&lt; 1 = 2, and an OR such as 2 | 8 = 10 holds both OnMoveCast
/// and OnMoveOver.
/// </summary>
public enum AttackEffectTriggerTypeFlag
{
    OnMoveStart = 1 << 0,
    OnMoveCast = 1 << 1,
    OnMoveCastOver = 1 << 2,
    OnMoveOver = 1 << 3,
    BeforceMoveCast = 1 << 4,
}
public enum BattleCastAreaType
{
    [Description("点")]
    Point,
    [Description("直线")]
    Line,
    [Description("圆形")]
    Circle,
    [Description("圆环")]
    Ring,
    [Description("扇形")]
    Sector,
    /// <summary>
    /// Count is 5, one past Sector, so it works as a bound for the four shapes before it plus
    /// Point.
    /// </summary>
    Count
}

public enum BattleCastPosition
{
    [Description("目标")]
    Target,
    [Description("释放者")]
    Caster,
    [Description("敌人全体")]
    AllEnemies,
    [Description("队友全体")]
    AllTeammate,
    Count
}
