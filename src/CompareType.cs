/*
 * Comparison operators from Less (0) to NotEqual (5), labelled by Description attributes; there is
 * no Count member.
 */
using System.ComponentModel;

public enum CompareType {
    [Description("小于")]
    Less,
    [Description("小于等于")]
    LessOrEqual,
    [Description("大于")]
    Greater,
    [Description("大于等于")]
    GreaterOrEqual,
    [Description("等于")]
    Equal,
    [Description("不等于")]
    NotEqual
}
