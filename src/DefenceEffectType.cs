/*
 * Enumerates what a defensive effect does once it fires, ranging from draining MP and
 * counterattacks to healing, revival, damage reduction and redirecting fatal damage.
 */
using System.ComponentModel;

public enum DefenceEffectType
{
    /// <summary>
    /// Values are implicit and follow declaration order (StealMP 0 through ChangeDodge 24), so
    /// inserting a member shifts every later number.
    /// </summary>
    [Description("按数值吸取目标内力")] StealMP,
    [Description("反击")] CounterAttack,
    [Description("目标附加状态")] AddModifier,
    [Description("自身获得状态")] AddSelfModifier,
    [Description("按最大气血恢复气血")] RecoverHP,
    [Description("按最大内力恢复内力")] RecoverMP,
    [Description("解除自身负面效果")] PurgeDebuff,
    [Description("复活")] Revive,
    [Description("获得不死状态")] Undead,
    [Description("按数值伤害目标")] DoDamage,
    [Description("自定义")] Custom,
    /// <summary>
    /// RecoverHP and RecoverMP scale with the defender's maximum, but these two scale with the
    /// damage just taken.
    /// </summary>
    [Description("按受到伤害恢复气血")] RecoverHPByDamage,
    [Description("按受到伤害恢复内力")] RecoverMPByDamage,
    [Description("转移致死伤害给队友")] FatalDamageRedirection,
    [Description("致死伤害无效化")] FatalDamageInvalid,
    [Description("闪避伤害")] Dodge,
    [Description("按百分比减少受到伤害")] ChangePercentDamage,
    [Description("按百分比伤害目标")] DoFactorDamage,
    [Description("伤害转化治疗")] DamageConvertToHeal,
    [Description("无视距离反击")] IgnoreDistanceCounterAttack,
    [Description("按数值减少受到伤害")] ChangeConstantDamage,
    [Description("反射伤害")] ReflectDamage,
    [Description("限制伤害")] DamageLimit,
    [Description("被攻击时必中")] UnavoidableHit,
    [Description("改变闪避值")] ChangeDodge,
}
