/*
 * Character setting kinds, family background and experience, labelled by Description attributes;
 * Count is 2.
 */
using System.ComponentModel;

public enum ChrSettingType {
    [Description("人物出身")]
    Family,
    [Description("江湖经历")]
    Experience,
    Count
}
