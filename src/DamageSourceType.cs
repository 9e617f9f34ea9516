/*
 * Labels where a damage instance came from (move, effect, trigger, returned damage, modifier,
 * poison or Fanzhen), each with a Chinese display Description.
 */
using System.ComponentModel;

public enum DamageSourceType
{
    [Description("招式")]
    Move,

    [Description("特殊效果")]
    Effect,

    [Description("触发器")]
    Trigger,

    [Description("角色反伤")]
    DamageReturn,

    [Description("状态效果")]
    Modifier,

    [Description("毒药")]
    Poison,

    [Description("内力反震")]
    Fanzhen
}
