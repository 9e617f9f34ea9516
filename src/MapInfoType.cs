/*
 * Classifies maps with Chinese labels, numbered 0 to 3.
 */
using System.ComponentModel;

public enum MapInfoType
{
    [Description("一般")]
    Normal,
    [Description("城镇")]
    City,
    [Description("郊外")]
    Suburd,
    [Description("阵营")]
    Alliance
}
