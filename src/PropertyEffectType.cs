/*
 * Whether a property effect adds to a value or restores it.
 */
using System.ComponentModel;

public enum PropertyEffectType
{
    [Description("附加")]
    Add,

    [Description("恢复")]
    Restore,
}
