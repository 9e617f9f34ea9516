using System.Collections.Generic;

public class MartialCompeteGameData : BaseGameData
{
    /// <summary>
    /// 论武点ID
    /// </summary>
    public string LunwuPointID;

    /// <summary>
    /// 武斗会参赛选手数量表
    /// </summary>
    public Dictionary<int, int> CompetitorCountMap;

    /// <summary>
    /// 饭桌
    /// </summary>
    public List<string> DiningTables;

    /// <summary>
    /// 武斗会通用奖品ID
    /// </summary>
    public string CommonPrizeID;

    /// <summary>
    /// 主持人
    /// </summary>
    public string HostEntityID;

    /// <summary>
    /// 试炼关卡
    /// </summary>
    public string TrialQuestID;

    /// <summary>
    /// 各个武斗会占位。养蛊式武斗会。
    /// </summary>
    public Dictionary<int, string> DefaultEnemyIDMap;
}
