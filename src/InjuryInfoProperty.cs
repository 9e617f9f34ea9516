/*
 * Holds one injury info property, RecoverFactor at 0, so Count is 1.
 */
using System.ComponentModel;

public enum InjuryInfoProperty
{
    [Description("自愈恢复速度")]
    RecoverFactor,
    Count
}
