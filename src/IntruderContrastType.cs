/*
 * Picks wealth (0) or prestige (1) as the comparison for intruders.
 */
using System.ComponentModel;

public enum IntruderContrastType
{
    [Description("财富")]
    Wealth,
    [Description("声望")]
    Prestige
}
