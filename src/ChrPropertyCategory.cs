/*
 * Character property categories from Common (0) to Other (5), labelled by Description attributes;
 * there is no Count member.
 */
using System.ComponentModel;

public enum ChrPropertyCategory {
    [Description("一般属性")]
    Common,
    [Description("天赋属性")]
    Talent,
    [Description("攻击属性")]
    BattleAttack,
    [Description("防御属性")]
    BattleDefence,
    [Description("修炼属性")]
    Practice,
    [Description("其他属性")]
    Other
}
