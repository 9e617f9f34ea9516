/*
 * Keeps mutable competition progress as public fields with no initializers, so collections start
 * null and numbers zero until assigned.
 */
using System.Collections.Generic;
using static WulinCompetitionModel;
using System.Diagnostics.SymbolStore;

public class WulinCompetitionUserData
{
    public bool Announced;
    public CompetitionState State;
    public Dictionary<string, TeamData> TeamDataMap;
    public List<EventEntityData> EventEntityList;
    public Dictionary<string, int> AllianceDisableMap;
    public List<string> Audiences;
    /// <summary>
    /// Stored as a plain int, unlike the GameDateTime used for NoticeTime.
    /// </summary>
    public int EndTime;
    public int PlayerWonTimes;
    public int PlayerJoinTimes;
    public int BetID;//赌局 0不参与 1参与 >1赌局ID
    public List<string> RankingList;
    public Dictionary<string, int> ScoreMap;
}
