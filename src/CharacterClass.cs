/*
 * Character classes labelled by Description attributes, with Default at 0 and Count at 6, one past
 * Beggar.
 */
using System.ComponentModel;

public enum CharacterClass {
    [Description("默认")]
    Default,
    [Description("僧人")]
    Bonze,
    [Description("道士")]
    Taoist,
    [Description("武者")]
    Warrior,
    [Description("学者")]
    Scholar,
    [Description("乞丐")]
    Beggar,
    Count
}
