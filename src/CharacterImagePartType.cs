/*
 * Character image parts, each labelled by a Description attribute, with Count at 12.
 */
using System.ComponentModel;

public enum CharacterImagePartType {
    [Description("头发")]
    ForeHair,
    [Description("后部头发")]
    BackHair,
    [Description("脸型")]
    Face,
    [Description("左眉毛")]
    LEyebrow,
    [Description("右眉毛")]
    REyebrow,
    [Description("左眼")]
    LEye,
    [Description("右眼")]
    REye,
    [Description("鼻子")]
    Nose,
    [Description("嘴巴")]
    Mouth,
    [Description("胡子")]
    Beard,
    [Description("衣着")]
    Cloth,
    /// <summary>
    /// MiddleHair takes 11, after Cloth, so the hair parts are not contiguous: ForeHair is 0 and
    /// BackHair is 1.
    /// </summary>
    [Description("中部头发")]
    MiddleHair,
    Count
}
