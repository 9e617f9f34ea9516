/*
 * [Flags] property traits labelled by Description attributes, whose bits combine; for example
 * ShowUI | Percentage is 65.
 */
using System;
using System.ComponentModel;

[Flags]
public enum ChrPropertyFlags {
    [Description("在UI显示")]
    ShowUI = 1,
    [Description("复合属性")]
    ComplexStat = 2,
    [Description("随机初始值")]
    RandomStartValue = 4,
    [Description("最大值影响当前值")]
    ChangeWithMaxValue = 8,
    [Description("负面属性")]
    Negative = 16,
    /// <summary>
    /// No member uses 32, so the values jump from Negative's 16 to 64.
    /// </summary>
    [Description("百分比属性")]
    Percentage = 64,
    [Description("动态属性")]
    Dynamic = 128
}
