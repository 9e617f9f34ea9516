/*
 * Names four injury influence factors with Chinese labels; the trailing Count equals 4.
 */
using System.ComponentModel;

public enum InjuryFactor
{
    [Description("气血影响系数")]
    HPFactor,
    [Description("效率影响系数")]
    EfficiencyFactor,
    [Description("外防影响系数")]
    DefFactor,
    [Description("内防影响系数")]
    ForceDefFactor,
    Count
}
