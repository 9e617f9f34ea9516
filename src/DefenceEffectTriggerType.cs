/*
 * Gives the four moments a defensive effect can fire: before or after the opponent's move, or
 * before or after taking damage.
 */
using System.ComponentModel;

public enum DefenceEffectTriggerType
{
    [Description("对方释放招式后")] AfterPerform,
    [Description("自身受到伤害后")] AfterDamaged,
    [Description("自身受到伤害前")] BeforeDamaged,
    [Description("对方释放招式前")] BeforePerform,
}
