/*
 * Team filters for enemy, teammate or any side, labelled by Description attributes; Count is 3.
 */
using System.ComponentModel;

public enum BattleTeamFilter
{
    [Description("敌方")]
    Enemy,
    [Description("友方")]
    Teammate,
    [Description("任意")]
    All,
    Count
}
