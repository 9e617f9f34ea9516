/*
 * Names hit checks with Chinese display labels; values 1, 2 and 4 are separate bits, with Parry
 * implicitly taking 2.
 */
using System.ComponentModel;

public enum HitCheckType
{
    [Description("闪避")]
    Dodge = 1,
    [Description("招架")]
    Parry,
    [Description("御气")]
    ForceResist = 4
}
