/*
 * Gives the six grid directions 0 to 5 in clockwise order from RightUp, with None at -1 and Count
 * at 6. Opposite directions differ by 3, for example Right (1) and Left (4).
 */
using System;
using System.ComponentModel;

[Serializable]
public enum BattleGridDirection
{
    None = -1,
    [Description("右上")]
    RightUp,
    [Description("右方")]
    Right,
    [Description("右下")]
    RightDown,
    [Description("左下")]
    LeftDown,
    [Description("左方")]
    Left,
    [Description("左上")]
    LeftUp,
    Count
}
