using System.Collections.Generic;

/// <summary>
/// 武功切磋
/// </summary>
public partial class MartialCompeteModel : ModelBase<MartialCompeteModel>, IModel
{
    ILogService mLogService;
    public MartialCompeteUserData mUserData;
    public MartialCompeteGameData mGameData;
    /// <summary>
    /// 主持NPC
    /// </summary>
    MapEntityData HostEntity;
    /// <summary>
    /// 当前回合的进度
    /// </summary>
    public int RoundState;

    /// <summary>
    /// 玩家战斗的对手
    /// </summary>
    List<CompetitorData> mFightingCompetitors = new();
    /// <summary>
    /// 待参加切磋的角色
    /// </summary>
    List<int> NotCompetedChrIDList = new();
    /// <summary>
    /// 胜出的角色
    /// </summary>
    List<int> PromotionChrIDList = new();
}
