/*
 * Lists battle outcomes from the player's side (win, loss, halted sparring, escape and surrender),
 * each labelled by a Description attribute.
 */
using System.ComponentModel;

public enum BattleResult
{
    [Description("玩家胜利")]
    PlayerWin,
    [Description("玩家失败")]
    PlayerLose,
    [Description("停止切磋")]
    Halt,
    [Description("玩家逃跑")]
    PlayerEscape,
    [Description("玩家投降")]
    Surrender
}
