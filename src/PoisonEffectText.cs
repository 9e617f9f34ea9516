/*
 * Text fields of a poison: name, category, onset and death descriptions.
 */
using System.ComponentModel;

public enum PoisonEffectText
{
    [Description("名字")]
    Name,

    [Description("类别")]
    Catalog,

    [Description("发作描述")]
    EffectDesc,

    [Description("死亡描述")]
    DeadDesc
}
