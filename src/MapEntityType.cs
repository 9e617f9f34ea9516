/*
 * Names map entity kinds with Chinese labels; Count equals 4.
 */
using System.ComponentModel;

public enum MapEntityType
{
    [Description("角色")]
    Character,
    [Description("物品")]
    Item,
    [Description("环境物")]
    EnvironmentObj,
    [Description("尸体")]
    Corpse,
    Count
}
