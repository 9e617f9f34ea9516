/*
 * Service roles numbered sequentially from 1 to 17 rather than as bit flags, each granting the
 * extra interactions named in its tooltip. Banker through Beautician carry CustomFlag("Character")
 * and Container through Water carry CustomFlag("EnvironmentObj").
 */
using System.ComponentModel;

public enum EntityFunctionType
{
    /// <summary>
    /// Numbering starts at 1, so the default value 0 matches no role.
    /// </summary>
    [Description("庄家")][ToolTip("庄家拥有“下注”交互")][CustomFlag("Character")] Banker = 1,
    [Description("车夫")][ToolTip("车夫拥有“乘车”交互")][CustomFlag("Character")] CartDriver = 2,
    [Description("船夫")][ToolTip("船夫拥有“乘船”交互")][CustomFlag("Character")] BoatMan = 3,
    [Description("大夫")][ToolTip("大夫拥有“就医”交互")][CustomFlag("Character")] Doctor = 4,//大夫
    [Description("娼妓")][ToolTip("娼妓拥有“对酌”、“听曲”和“春风一度”交互")][CustomFlag("Character")] Prostitute = 5,//青楼女子
    [Description("铁匠")][ToolTip("铁匠拥有“修理装备”交互")][CustomFlag("Character")] Smith = 6,//铁匠
    [Description("客栈小二")][ToolTip("客栈小二拥有“住店”交互")][CustomFlag("Character")] InnWaiter = 7,//客栈小二
    [Description("消息灵通者")][ToolTip("消息灵通者拥有“打听”交互，可打听随机任务")][CustomFlag("Character")] WellInformedSource = 8,//消息灵通
    [Description("阵营商人")][ToolTip("阵营商人拥有“人情兑换”交互")][CustomFlag("Character")] AllianceShop = 9,//阵营商人
    [Description("修容师")][ToolTip("修容师拥有“修容”交互")][CustomFlag("Character")] Beautician = 10,//修容师
    /// <summary>
    /// Per its tooltip, access is hidden while the entity is locked or while it is a closed
    /// Switchable, so this role combines with Locked and Switchable.
    /// </summary>
    [Description("容器")][ToolTip("容器拥有“存取”交互\n·<indent=1em>实体处于上锁状态时隐藏交互</indent>\n·<indent=1em>实体为“可切换物体”并且处于关闭状态时隐藏交互</indent>")][CustomFlag("EnvironmentObj")] Container = 11,//容器
    /// <summary>
    /// Gathering shows only in the closed state, hands over the whole inventory and then switches
    /// the entity to open.
    /// </summary>
    [Description("资源")][ToolTip("资源拥有“采集”交互，只在实体处于关闭状态时显示，采集可获得实体背包内的全部物品，同时实体切换为打开状态")][CustomFlag("EnvironmentObj")] Resource = 12,//资源
    [Description("可切换物体")][ToolTip("可切换物体拥有“打开”和“关闭”交互")][CustomFlag("EnvironmentObj")] Switchable = 13,//可切换物体
    [Description("上锁物体")][ToolTip("上锁物体拥有“开锁”交互，实体处于开锁状态时隐藏交互")][CustomFlag("EnvironmentObj")] Locked = 14,//上锁物体
    [Description("制毒工具")][ToolTip("制毒工具拥有“淬毒”和“炼毒”交互")][CustomFlag("EnvironmentObj")] PoisonTool = 15,//制毒工具
    [Description("入口")][ToolTip("入口拥有“进入”交互")][CustomFlag("EnvironmentObj")] Entrance = 16,//入口
    [Description("水源")][ToolTip("水源拥有“清洗”交互")][CustomFlag("EnvironmentObj")] Water = 17//水源
}
