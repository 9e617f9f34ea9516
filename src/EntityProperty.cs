/*
 * Bit-flag set of entity properties using contiguous bits 0 through 17, combined with OR. Its
 * numbers differ from the obsolete EntityAttributes (NoAttack is bit 7 here but bit 19 there), so
 * values cannot be copied between the two.
 */
using System.ComponentModel;

public enum EntityProperty
{
    /// <summary>
    /// ResetOnDeath and CycleReset are the only members without a CustomFlag tag. Here a reset
    /// character is regenerated as a new one, and an environment object starts closed, then
    /// recloses and refreshes its inventory after being opened.
    /// </summary>
    [Description("死亡重置")][ToolTip("<color=#ffff00>实体“死亡”一段时间后会重置为初始状态：</color>\n·角色实体死亡后会重新生成新的角色\n·物品实体被拾取后会重新生成\n·环境物实体初始为关闭状态，切换为开启状态后会重新关闭并刷新背包物品")] ResetOnDeath = 1 << 0,//死亡重置
    /// <summary>
    /// Per its tooltip, random movement has no effect once HaveAI is also set.
    /// </summary>
    [Description("可移动")][ToolTip("勾选后实体会随机移动，此选项对有AI的实体无效")][CustomFlag("Character")] Moveable = 1 << 1,//可移动
    [Description("不可给予")][ToolTip("勾选后角色实体隐藏“给予”交互")][CustomFlag("Character")] NoAcceptItem = 1 << 2,//不可给予
    [Description("不主动攻击")][ToolTip("勾选后角色实体不会主动攻击")][CustomFlag("Character")] NoActiveAttack = 1 << 3,//不主动攻击
    [Description("悬赏令")][ToolTip("勾选后环境物实体在“查看”时将显示悬赏令信息")][CustomFlag("EnvironmentObj")] BountyBoard = 1 << 4,//悬赏令
    [Description("禁止交际")][ToolTip("勾选后角色实体交互时不会改变好感，且不会接受物品")][CustomFlag("Character")] NoContact = 1 << 5,//禁止交际
    /// <summary>
    /// Matters only while NoActiveAttack is clear, and the choice to attack depends on the player
    /// party's strength.
    /// </summary>
    [Description("欺软怕硬")][ToolTip("对设置了主动攻击的角色实体有效，勾选后实体会根据玩家队伍实力决定是否主动攻击")][CustomFlag("Character")] Bully = 1 << 6,//欺软怕硬
    [Description("不可攻击")][ToolTip("勾选后角色实体隐藏“攻击”和“下毒”交互，且不会因被偷窃或下毒攻击玩家")][CustomFlag("Character")] NoAttack = 1 << 7,//不可攻击
    [Description("不可切磋")][ToolTip("勾选后角色实体隐藏“切磋”交互")][CustomFlag("Character")] NoCompete = 1 << 8,//不可切磋
    [Description("循环重置")][ToolTip("勾选后实体每隔一段时间会被重置")] CycleReset = 1 << 9,//会循环重置
    [Description("跳过昏迷")][ToolTip("勾选后角色实体被打倒时不进入昏迷而是直接死亡")][CustomFlag("Character")] SkipFaint = 1 << 10,//没有昏迷状态
    [Description("不可偷窃")][ToolTip("勾选后角色实体隐藏“偷窃”交互")][CustomFlag("Character")] NoStealing = 1 << 11,//不可偷窃
    [Description("AI")][ToolTip("勾选后角色实体拥有AI")][CustomFlag("Character")] HaveAI = 1 << 12,//有AI
    /// <summary>
    /// SchoolBuilding and Obstacle are the only members also tagged HideInEditor.
    /// </summary>
    [Description("门派建筑")][ToolTip("门派建筑")][CustomFlag("EnvironmentObj")][HideInEditor] SchoolBuilding = 1 << 13,//门派建筑
    [Description("门派障碍")][ToolTip("门派障碍")][CustomFlag("EnvironmentObj")][HideInEditor] Obstacle = 1 << 14,//门派障碍
    [Description("不可劫持")][ToolTip("勾选后角色实体隐藏“劫持”交互")][CustomFlag("Character")]NoKidnap = 1 << 15,// 不可劫持
    /// <summary>
    /// Blocks death from attacks and poison, but per its tooltip a trigger can still kill the
    /// entity.
    /// </summary>
    [Description("不会死亡")][ToolTip("勾选后角色实体不会因为被攻击和中毒而死亡（使用触发器使其死亡不受此影响）。")][CustomFlag("Character")]NoDeath = 1 << 16, // 不会死亡
    [Description("不可唤醒")][ToolTip("角色实体隐藏“唤醒”交互")][CustomFlag("Character")] NoAwake = 1 << 17, // 不可唤醒
}
