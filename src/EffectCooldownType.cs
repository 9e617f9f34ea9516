/*
 * Chooses whether an effect has no cooldown, or a cooldown counted per round or per action.
 */
using System.ComponentModel;

public enum EffectCooldownType
{
    [Description("无冷却")] None,
    [Description("按回合冷却")] Round,
    [Description("按行动冷却")] Action
}
