using System.Collections.Generic;

/// <summary>
/// 武功切磋
/// </summary>
[MoonSharp.Interpreter.MoonSharpUserData]
public class MartialCompeteUserData
{
    /// <summary>
    /// 参赛者
    /// </summary>
    public Dictionary<int, CompetitorData> CompetitorMap;
    /// <summary>
    /// 切磋的进度
    /// </summary>
    public int Round;
    /// <summary>
    /// 结束切磋的时间
    /// </summary>
    public int RoundEndTime;

    // 活动结束后才有
    /// <summary>
    /// 玩家是否获得第一名
    /// </summary>
    public bool WonFirstPrize;

    /// <summary>
    /// 沙洲切磋状态
    /// </summary>
    public LunWuState State;
}

[MoonSharp.Interpreter.MoonSharpUserData]
public class MartialCompeteGameData : BaseGameData
{
    /// <summary>
    /// 主持NPC的EntityID
    /// </summary>
    public string HostEntityID;
    /// <summary>
    /// 一般奖励道具ID
    /// </summary>
    public string CommonPrizeID;
    /// <summary>
    /// 储值点ID
    /// </summary>
    public string LunwuPointID;
    /// <summary>
    /// 解锁研制试丹线的quest
    /// </summary>
    public string TrialQuestID;

    /// <summary>
    /// 参赛者人数记录，输入指定代数，返回所需的比赛人数（含玩家）
    /// </summary>
    public Dictionary<int,int> CompetitorCountMap;
    /// <summary>
    /// 不同代数的默认敌对NPC，输入指定代数，返回CharacterEntity的OriginalID
    /// </summary>
    public Dictionary<int,string> DefaultEnemyIDMap;
    /// <summary>
    /// 宴会上的食物列表
    /// </summary>
    public List<string> DiningTables;
}

public class CompetitorData
{
    /// <summary>
    /// 得分
    /// </summary>
    public int Score;

    /// <summary>
    /// 该角色的EntityID
    /// </summary>
    public string EntityID;
    /// <summary>
    /// 该角色的ChrID
    /// </summary>
    public int ChrID;
    /// <summary>
    /// 该参赛者是否时预设的敌对NPC
    /// </summary>
    public bool IsDefaultEnemy;

    /// <summary>
    /// 名次，活动结束后才会有
    /// </summary>
    public int Rank;
}
