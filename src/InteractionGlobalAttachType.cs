/*
 * Marks what an interaction attaches to using bits 1 to 16, so kinds combine; Character | Corpse
 * is 9.
 */
using System.ComponentModel;

public enum InteractionGlobalAttachType
{
    [Description("角色")]
    Character = 1,
    [Description("物品")]
    Item = 2,
    [Description("环境物")]
    Environment = 4,
    [Description("尸体")]
    Corpse = 8,
    [Description("玩家弟子")]
    Player = 16
}
