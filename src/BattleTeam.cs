/*
 * Two battle sides, the player team (0) and the enemy team (1), labelled by Description
 * attributes; Count is 2.
 */
using System.ComponentModel;

public enum BattleTeam
{
    [Description("玩家队伍")]
    TEAM_PLAYER,
    [Description("敌人队伍")]
    TEAM_ENEMY,
    Count
}
