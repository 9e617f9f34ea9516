/// <summary>
/// Where a piece of data comes from: shipped game data, user-created data, a mod, or a mod export.
/// </summary>
public enum DataType
{
    Game,//游戏数据
    User,//用户创建数据
    Mod,//Mod数据
    ModProject,//Mod导出数据
    /// <summary>
    /// Count is a size marker that follows the last real source, so new sources go before it.
    /// </summary>
    Count
}
