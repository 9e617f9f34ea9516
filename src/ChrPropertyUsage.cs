/*
 * [Flags] property usage contexts with one bit each from 1 to 32, labelled by Description
 * attributes; Modifier | Equipment is 3.
 */
using System;
using System.ComponentModel;

[Flags]
public enum ChrPropertyUsage {
    [Description("Modifier")]
    Modifier = 1,
    [Description("装备")]
    Equipment = 2,
    [Description("角色背景")]
    ChrSetting = 4,
    [Description("可使用物品")]
    UseableItem = 8,
    [Description("角色编辑")]
    CharacterEditor = 16,
    [Description("角色特性")]
    Characteristic = 32
}
