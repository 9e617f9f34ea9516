/*
 * Bit flags for the combat states a modifier can impose. The members run from bit 0 to bit 30,
 * each a distinct power of two, so all of a character's states fit in one int and combine with OR.
 * With every flag set the int is 2^31 - 1, which is still positive.
 */
using System.ComponentModel;

/// <summary>
/// 效果状态
/// </summary>
public enum ModifierState
{
    /// <summary>
    /// Per the tooltip, the weapon stops working, cannot be swapped, and move damage drops by 25%.
    /// </summary>
    [Description("缴械")]
    [ToolTip("武器暂时失去效果且禁止被切换，降低25%招式伤害")]
    Disarm = 1 << 0,    //kungfu invalid && Prevent weapon change

    [Description("真气紊乱")]
    [ToolTip("无法施展主动招式")]
    Silenced = 1 << 1,    //Cast martial skill invalid

    [Description("无法闪避")]
    [ToolTip("无法闪避招式")]
    CannotDodge = 1 << 2,    //该角色方无法闪避

    [Description("无法招架")]
    [ToolTip("无法招架招式")]
    CannotParry = 1 << 3,    //该角色方无法招架

    [Description("免疫招式伤害")]
    [ToolTip("免疫招式伤害")]
    Invulnerable = 1 << 4,    //该角色方不受伤害

    [Description("无视")]
    [ToolTip("拥有无视效果的角色施展的招式无视目标防御")]
    IgnoreDefence = 1 << 5   ,    //施放招式无视目标防御效果

    [Description("免疫暴击")]
    [ToolTip("不会被暴击")]
    AvoidCrit = 1 << 6   ,    //免疫暴击

    [Description("无法反击")]
    [ToolTip("不能反击")]
    CannotCounter = 1 << 7   ,    //无法反击

    /// <summary>
    /// Doubles the chance of taking a critical hit.
    /// </summary>
    [Description("破绽")]
    [ToolTip("被暴击几率翻倍")]
    BurstSeam = 1 << 8,     //加强版暴击

    [Description("无法御气")]
    [ToolTip("无法御气招式")]
    CannotForceResist = 1 << 9,//无法御气

    [Description("无法行动")]
    [ToolTip("跳过回合")]
    Stop = 1 << 10,//无法行动

    [Description("免疫反击")]
    [ToolTip("不会被反击")]
    AvoidCounter = 1 << 11, //免疫反击

    [Description("无视护盾")]
    [ToolTip("无视敌人护盾造成伤害")]
    IgnoreShield = 1 << 12,//无视目标护盾

    [Description("免疫招式外伤")]
    [ToolTip("免疫招式的外功伤害")]
    AvoidPhysicalDamage = 1 << 13,//免疫招式外伤

    [Description("免疫招式内伤")]
    [ToolTip("免疫招式的内功伤害")]
    AvoidForceDamage = 1 << 14,//免疫招式内伤

    [Description("激怒")]
    [ToolTip("主动攻击嘲讽自身的敌人")]
    Taunt = 1 << 15,//优先攻击拥有该效果的角色

    [Description("顽强")]
    [ToolTip("不会倒下")]
    Undead = 1 << 16,//气血不会变为0

    [Description("无法暴击")]
    [ToolTip("招式不能暴击")]
    CannotCrit = 1 << 17,//不可暴击

    /// <summary>
    /// Poison modifiers are not blocked; see ModifierFlags.Poison and
    /// ModifierFlags.CounteractDebuff.
    /// </summary>
    [Description("免疫负面效果")]
    [ToolTip("战斗中免疫大部分负面效果，对毒性效果无效。")]
    AvoidDebuff = 1 << 18,//战斗中免疫大部分负面效果

    [Description("免疫正面效果")]
    [ToolTip("战斗中无法获得正面效果")]
    AvoidBuff = 1 << 19,//战斗中无法获得正面效果

    [Description("气势停滞")]
    [ToolTip("无法获得气势")]
    NotGainSP = 1 << 20,//无法获得气势

    [Description("免疫中毒")]
    [ToolTip("免疫毒性效果且不会中毒")]
    AvoidPoison = 1 << 21,//免疫中毒

    [Description("必定逃脱")]
    [ToolTip("逃跑必定成功")]
    MustEscape = 1 << 22,//战斗中逃跑必定成功

    [Description("透劲")]
    [ToolTip("拥有透劲效果的角色的招式不会被目标化劲")]
    Toujin = 1 << 23,//拥有该效果的角色的招式不会被目标化劲

    [Description("禁止移动")]
    [ToolTip("不能移动")]
    CannotMove = 1 << 24,//禁止移动效果

    [Description("反击忽略距离")]
    [ToolTip("反击不受普攻招式的距离限制")]
    InfiniteCounterDistance = 1 << 25,//反击无视招式的距离限制

    [Description("免疫反伤")]
    [ToolTip("免疫反弹伤害")]
    AvoidDamageReturn = 1 << 26,//免疫反弹伤害

    /// <summary>
    /// Crit priority from the tooltips: CannotCrit overrides MustCrit, which overrides AvoidCrit.
    /// </summary>
    [Description("必定暴击")]
    [ToolTip("招式造成暴击，优先级高于“免疫暴击”，低于“无法暴击”")]
    MustCrit = 1 << 27,//必定暴击

    [Description("无法追击")]
    [ToolTip("不能触发追击")]
    NoAdditionalAttack = 1 << 28,//无法追击效果

    [Description("无法连击")]
    [ToolTip("不能触发连击")]
    CannotCombo = 1 << 29,//无法连击效果

    /// <summary>
    /// 1 &lt;&lt; 30 is the highest shift here; 1 &lt;&lt; 31 would be negative in this int-backed
    /// enum.
    /// </summary>
    [Description("封禁")]
    [ToolTip("武功的攻击和防御效果暂时失效")]
    DisableEffect = 1 << 30,//武功的攻击和防御效果失效
}
