/*
 * Older bit-flag set of entity traits, marked Obsolete so any reference is flagged as deprecated.
 * Each member is a distinct power of two, so traits combine with bitwise OR and are tested with
 * AND.
 */
using System.ComponentModel;

[System.Obsolete]
public enum EntityAttributes
{
    /// <summary>
    /// Per its tooltip, a dead entity later returns to its initial state: characters revive and
    /// regenerate their inventory, items respawn after pickup, and opened switchable objects close
    /// and refill.
    /// </summary>
    [Description("死亡重置")] [ToolTip("<color=#ffff00>勾选后实体“死亡”后一段时间会重置为初始状态：</color>\n*角色实体死亡后会复活并重新生成背包物品\n*物品实体被拾取后会重新生成\n*环境物实体的开关状态切换为打开后会自动关闭并重新生成背包物品")] ResetOnDeath = 1 << 0,//被玩家拾取后重置（死亡后会复活）
    [Description("可移动")] [ToolTip("勾选后实体会被AI控制移动，需要勾选“AI”才会生效")] [CustomFlag("Character")]Moveable = 1 << 1,//可移动
    /// <summary>
    /// The put-in/take-out interaction shows only while the object is not switchable or is open,
    /// and is unlocked, so it interacts with Switchable and Locked.
    /// </summary>
    [Description("容器")] [ToolTip("1.勾选后实体拥有“放入/取出”的交互\n2.“放入/取出”的交互仅在环境物实体为不可开关或者处于打开状态、且未上锁时才会显示")]Container = 1 << 2,//容器
    [Description("不可给予")] [ToolTip("勾选后角色实体将隐藏“给予”按钮")]NoAcceptItem = 1 << 3,//不可给予
    /// <summary>
    /// Bit 4 is skipped here, as are bits 7 and 23 below, so these numbers do not line up with
    /// EntityProperty's bits.
    /// </summary>
    [Description("资源")] [ToolTip("勾选后环境物实体拥有“采集”按钮，只在环境物处于关闭状态时显示，采集会获得环境物实体背包内的物品，并切换为打开状态")]Resource = 1 << 5,//资源
    [Description("庄家")] [ToolTip("勾选后角色实体拥有“下注”按钮")]Banker = 1 << 6,//庄家
    [Description("车夫")] [ToolTip("勾选后角色实体拥有“乘车”按钮")]CartDriver = 1 << 8,//车夫
    [Description("船夫")] [ToolTip("勾选后角色实体拥有“乘船”按钮")]BoatMan = 1 << 9,//船夫
    [Description("可开关")] [ToolTip("勾选后环境物实体拥有“打开”和“关闭”按钮")]Switchable = 1 << 10,//是否可开关
    [Description("不主动攻击")] [ToolTip("勾选后角色实体不会主动攻击")]NoActiveAttack = 1 << 11,//是否会主动发起攻击
    [Description("悬赏令")] [ToolTip("勾选后环境物实体在“查看”时将显示悬赏令信息")]BountyBoard = 1 << 12,//悬赏令
    [Description("禁止交际")] [ToolTip("勾选后角色实体交互时不会改变好感，且不会接受物品")]NoContact = 1 << 13,//禁止交际
    [Description("消息灵通")] [ToolTip("勾选后角色实体拥有“打听”交互")]WellInformed = 1 << 14,//消息灵通
    [Description("带锁的")] [ToolTip("勾选后环境物实体拥有“开锁”交互")]Locked = 1 << 15,//是否带锁
    [Description("可进入")] [ToolTip("勾选后环境物实体拥有“进入”交互")]CanEnter = 1 << 16,//可进入
    [Description("欺软怕硬")] [ToolTip("对设置了主动攻击的角色实体有效，勾选后实体会根据玩家队伍实力决定是否主动攻击")]Bully = 1 << 17,//欺软怕硬
    [Description("人情兑换")] [ToolTip("勾选后角色实体拥有“人情兑换”按钮")]AllianceShop = 1 << 18,//人情兑换
    [Description("不可攻击")] [ToolTip("勾选后角色实体无法被攻击")]NoAttack = 1 << 19,//不可攻击
    [Description("不可切磋")] [ToolTip("勾选后角色实体无法被切磋")]NoCompete = 1 << 20,//不可切磋
    [Description("循环重置")] [ToolTip("勾选后实体每隔一段时间会重置为初始状态")]CycleReset = 1 << 21,//会循环重置
    [Description("直接死亡")] [ToolTip("勾选后角色实体被打倒时不会昏迷而是直接死亡")]NoFaint = 1 << 22,//没有昏迷状态
    [Description("不可偷窃")] [ToolTip("勾选后角色实体无法被偷窃")]NoStealing = 1 << 24,//不可偷窃
    [Description("雇主")] [ToolTip("角色实体AI会发生替拥有“雇主”属性的实体打工赚钱的事件")]Hirer = 1 << 25,//雇主
    [Description("医生")] [ToolTip("勾选后角色实体拥有“治病疗伤”交互")]Doctor = 1 << 26,//医生
    [Description("AI")] [ToolTip("勾选后角色实体拥有AI")]HaveAI = 1 << 27,//有AI
    [Description("青楼女子")] [ToolTip("勾选后角色实体拥有“听曲”按钮")]Prostitute = 1 << 28,//青楼女子
}
