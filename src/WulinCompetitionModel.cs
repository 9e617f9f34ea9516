/*
 * Runs a martial competition event: it announces the event on quarter ticks, gathers audiences and
 * placed entities on the competition map, forms teams from eligible family alliances, plays an
 * elimination bracket and finally sends everyone back. Control moves through chained quest-message
 * and dialog callbacks: StartCompetition hands off to NextRound, which starts a match, a free
 * round or the end, and each match resolves in OnBattleEnd or CompetitionRoundEnd, which call
 * NextRound again. Saved state sits in mUserData, while the bracket lists, current match and used
 * entities live only in fields. Stroll events and stratagem priorities are bound by reflection
 * from private method names in LoadGameData.
 */
using Custom.Distribution;
using ExcelDataReader;
using System;
using System.Collections.Generic;
using System.Data;
using System.IO;
using System.Reflection;
using UnityEngine;

/// <summary>
/// Reflection-bound delegates target Instance, so they act on the same object the rest of the model
/// uses. Dialog and message callbacks run later than the code that queues them, so fields set
/// before a dialog opens must stay valid until its callback fires.
/// </summary>
public class WulinCompetitionModel : ModelBase<WulinCompetitionModel>, IModel
{
    /// <summary>
    /// Configuration for an entity placed during the event. Type 0 means ID is a template and
    /// InitEventEntities creates a new entity from it; any other Type means ID names an existing
    /// entity that is looked up. Either way the entity is then moved to PlacementMapID and
    /// PlacementRegionID.
    /// </summary>
    public class EventEntity
    {
        public int Type;
        public string ID;
        public string PlacementMapID;
        public string PlacementRegionID;
    }

    /// <summary>
    /// Saved record of an entity moved by InitEventEntities, holding its location before the move
    /// so EndEvent can send entities that are not Dynamic back there.
    /// </summary>
    public class EventEntityData
    {
        public string ID;
        public string LastMapID;
        public string LastRegionID;
    }

    /// <summary>
    /// One member of a team. StartCompetition fills LastMapID and LastRegionID only for the leader;
    /// generated teammates start on the competition map and are destroyed in EndEvent, so they need
    /// no return location.
    /// </summary>
    public class CompetitorData
    {
        public bool Disabled;
        public bool IsLeader;
        public string EntityID;
        public string LastMapID;
        public string LastRegionID;
    }

    /// <summary>
    /// Stored in TeamDataMap under the alliance ID. Competitors is keyed by character ID (the
    /// entity's TargetID), which IsCompetitor relies on, and the EntityID inside an entry can be
    /// rewritten when ValidateTeamData replaces a lost teammate.
    /// </summary>
    public class TeamData
    {
        public string AllianceID;
        public Dictionary<int, CompetitorData> Competitors;
        /// <summary>
        /// Per-match power adjustment; sneak attacks and plots set it to -1000, and
        /// ValidateTeamData resets it to 0 whenever the team is next drawn for a match.
        /// </summary>
        public int ChangedPower;

        /// <summary>
        /// Base power comes from the game data's AlliancePowerMap, so the alliance must have an
        /// entry there. Example: base 300 with ChangedPower -1000 gives max(-700, 0) = 0; base 300
        /// with ChangedPower 0 gives 300.
        /// </summary>
        public int GetActualPower()
        {
            // Clamped at 0 so the -1000 sabotage penalty cannot make a power negative in the
            // weighted roll.
            return Mathf.Max(WulinCompetitionModel.Instance.mGameData.AlliancePowerMap[this.AllianceID] + this.ChangedPower, 0);
        }
    }

    /// <summary>
    /// Pairs an event kind with its bound handler. Stroll calls handlers in turn; true means the
    /// handler opened its own dialog and now owns the flow, false means it could not run and the
    /// next one is tried.
    /// </summary>
    public class CompetitionEventFunction
    {
        public CompetitionEvent Type;
        public Func<bool> Function;
    }

    public class StratagemValue
    {
        public int BaseValue;
        public int LevelFactor;

        /// <summary>
        /// Linear scaling: base 20 with factor 4 at level 2 gives 20 + 4 × 2 = 28. Callers pass a
        /// knowledge level already divided by 100.
        /// </summary>
        public int GetValue(int level)
        {
            return this.BaseValue + this.LevelFactor * level;
        }
    }

    /// <summary>
    /// One selectable tactic. Weight drives the player's weighted draw, RequireLevel is compared
    /// with the raw knowledge level (not divided by 100), ConditionFunction names the priority
    /// method used when an NPC chooses, ModifierID is what ApplyStratagem adds, and Values holds
    /// one or two scaled numbers for the description and the modifier.
    /// </summary>
    public class Stratagem
    {
        public int ID;
        public string Name;
        public string Desc;
        public int Weight;
        public int RequireLevel;
        public string ConditionFunction;
        public string ModifierID;
        public List<StratagemValue> Values;
    }

    /// <summary>
    /// Each name must match a private parameterless bool method for LoadGameData to bind it. The
    /// numeric values matter as well: Challenge is stored as 5 in UnavailableEvents, so reordering
    /// the members changes that check.
    /// </summary>
    public enum CompetitionEvent
    {
        Conflict,
        PlotInSecret,
        MeetMaster,
        LostItem,
        Gamble,
        Challenge,
        Faint
    }
    /// <summary>
    /// StartEvent moves NotStarted to Ready, the end of a competition sets CompetitionEnd, and
    /// EndEvent returns to NotStarted. OnQuarterChanged only tears the event down while the state
    /// is CompetitionEnd.
    /// </summary>
    public enum CompetitionState
    {
        NotStarted,
        Ready,
        CompetitionEnd
    }

    /// <summary>
    /// Set when a match or free round begins. StrollEnd uses it to decide whether an NPC match
    /// still needs resolving, OnBattleEnd treats a battle as a bracket match only under
    /// PlayerFight, and PlotInSecret and Gamble run only under NPCFight.
    /// </summary>
    public enum RoundType
    {
        NPCFight,
        PlayerFight,
        Rest
    }

    private ILogService mLogService;
    public WulinCompetitionUserData mUserData;
    public WulinCompetitionGameData mGameData;
    /// <summary>
    /// Resolved in AfterLoadUserData from HostEntityID and used to format the host's lines when a
    /// start is cancelled for lack of teams.
    /// </summary>
    private MapEntityData HostEntity;
    /// <summary>
    /// The two alliance IDs of the current match. Index 0 is the opponent whenever the player
    /// fights; stratagem conditions, ApplyStratagem and StartBattle all read index 0 as the enemy
    /// team.
    /// </summary>
    private List<string> FightingAlliances = new List<string>();
    /// <summary>
    /// Teams still waiting to be drawn in the current bracket round, in shuffled order. It is an
    /// instance field rather than part of mUserData, so SaveGame does not write it.
    /// </summary>
    private List<string> NotCompetedAllianceList = new List<string>();
    /// <summary>
    /// Winners of the current bracket round; NextRound merges them back into
    /// NotCompetedAllianceList once every waiting team has played.
    /// </summary>
    private List<string> PromotionAllianceList = new List<string>();
    /// <summary>
    /// Stratagem ID to priority delegate, filled once in LoadGameData; IDs without an entry score 0
    /// in GetStratagemPriority.
    /// </summary>
    private Dictionary<int, Func<int>> PriorityFuncMap = new Dictionary<int, Func<int>>();
    /// <summary>
    /// Bound stroll handlers; Stroll shuffles this list in place before each attempt, so the order
    /// in which events are tried varies between strolls.
    /// </summary>
    private List<CompetitionEventFunction> EventFuncList = new List<CompetitionEventFunction>();

    /// <summary>
    /// The stratagems offered to the player in the current dialog. The dialog callback indexes it
    /// by button id, so it must not change between ShowBattleDialog and the player's choice.
    /// </summary>
    private List<Stratagem> StratagemList = new List<Stratagem>();
    /// <summary>
    /// Entity IDs already used by a stroll event in this competition; the audience and leader
    /// pickers skip them. Cleared at StartCompetition.
    /// </summary>
    private HashSet<string> UnavailableEntities = new HashSet<string>();
    /// <summary>
    /// CompetitionEvent values used up for this competition, stored as ints; only Challenge adds to
    /// it.
    /// </summary>
    private HashSet<int> UnavailableEvents = new HashSet<int>();

    /// <summary>
    /// Cap on NextRound calls used both for free-round padding and for choosing the final-round
    /// text; see NextRound.
    /// </summary>
    private const int MaxRound = 15;

    /// <summary>
    /// Incremented once per NextRound call and reset to 0 only by an interactive StartCompetition,
    /// so the first match sees 1.
    /// </summary>
    private int CurrentRound;
    private RoundType CurrentRoundType;
    /// <summary>
    /// The event whose handler was tried last in Stroll; after a successful handler it names that
    /// event.
    /// </summary>
    private CompetitionEvent CurrentEvent;

    /// <summary>
    /// Listeners are added here and kept for the session, so OnQuarterChanged and OnBattleEnd must
    /// check state and battle type themselves. mName is set here and used as the save key and log
    /// prefix, so InitModel must run before any load or save.
    /// </summary>
    void IModel.InitModel(ILogService logService)
    {
        this.mLogService = logService;
        this.mName = "WulinCompetition";
        // Quarter ticks drive both the announcement and the final teardown.
        EventDispatcher.AddListener("Time.UpdateQuarter", this.OnQuarterChanged);
        EventDispatcher.AddListener<BattleData>("Battle.OnBattleEnd", this.OnBattleEnd);
    }

    void IModel.LoadGameData()
    {
        // On failure the method returns before binding anything, leaving PriorityFuncMap and
        // EventFuncList empty: every stratagem priority scores 0 and Stroll goes straight to the
        // no-event path.
        if (!GlobalManager.Instance.TryGetGameData<WulinCompetitionGameData>(GameDataType.WulinCompetition, out this.mGameData))
        {
            this.mLogService.LogError(this.mName + "Model 游戏数据加载失败");
            return;
        }
        Type type = typeof(WulinCompetitionModel);

        // Each stratagem's ConditionFunction names a private instance method returning int; names
        // that do not resolve are left out of PriorityFuncMap and score 0.
        foreach (KeyValuePair<int, Stratagem> kvp in this.mGameData.Stratagems)
        {
            if (string.IsNullOrEmpty(kvp.Value.ConditionFunction))
            {
                continue;
            }
            // The named method must be a private instance method taking no parameters and
            // returning int, or CreateDelegate throws. PriorityFuncMap.Add also throws if a
            // stratagem ID is bound twice, so this loop expects to run once per session.
            MethodInfo method = type.GetMethod(kvp.Value.ConditionFunction, BindingFlags.Instance | BindingFlags.NonPublic);
            if (method != null)
            {
                // Delegates are bound to Instance rather than this, so they call the singleton.
                var func = System.Delegate.CreateDelegate(typeof(Func<int>), WulinCompetitionModel.Instance, method) as Func<int>;
                this.PriorityFuncMap.Add(kvp.Key, func);
            }
        }

        var eventTypes = Enum.GetValues(typeof(CompetitionEvent));
        // Event handlers are found by enum name, so each CompetitionEvent is only active if a
        // private bool method with exactly that name exists.
        foreach (CompetitionEvent type2 in eventTypes)
        {
            // Same rule for events: the matching method must take no parameters and return bool.
            // Enum members with no such method are simply absent from EventFuncList.
            MethodInfo method = type.GetMethod(type2.ToString(), BindingFlags.Instance | BindingFlags.NonPublic);
            if(method != null)
            {
                var func = System.Delegate.CreateDelegate(typeof(Func<bool>), WulinCompetitionModel.Instance, method) as Func<bool>;
                this.EventFuncList.Add(new CompetitionEventFunction()
                {
                    Type = type2,
                    Function = func
                });
            }
        }
    }

    void IModel.LoadInfo() { }

    void IModel.AfterLoadGameData()
    {
    }

    /// <summary>
    /// Any collection missing from the loaded data, or a missing save altogether, is replaced with
    /// an empty one, so the rest of the model uses every collection without null checks.
    /// </summary>
    void IModel.LoadUserData(string path, List<ulong> srcModList, List<ulong> newModList)
    {
        // A null result is replaced by a fresh object, and the checks below then fill in each null
        // collection.
        this.mUserData = DataManager.Instance.Load<WulinCompetitionUserData>(this.mName, DataType.User, path, 0UL, false);
        if (this.mUserData == null)
        {
            this.mUserData = new WulinCompetitionUserData();
        }
        if (this.mUserData.TeamDataMap == null)
        {
            this.mUserData.TeamDataMap = new Dictionary<string, TeamData>();
        }
        if (this.mUserData.EventEntityList == null)
        {
            this.mUserData.EventEntityList = new List<EventEntityData>();
        }
        if (this.mUserData.AllianceDisableMap == null)
        {
            this.mUserData.AllianceDisableMap = new Dictionary<string, int>();
        }
        if (this.mUserData.Audiences == null)
        {
            this.mUserData.Audiences = new List<string>();
        }
        if (this.mUserData.RankingList == null)
        {
            this.mUserData.RankingList = new List<string>();
        }
        if (this.mUserData.ScoreMap == null)
        {
            this.mUserData.ScoreMap = new Dictionary<string, int>();
        }
    }

    void IModel.AfterLoadUserData()
    {
        // Resolved here, after user data is loaded; GetEntityData can return null, and only the
        // cancelled-start dialogue reads this field.
        this.HostEntity = MapEntityModel.Instance.GetEntityData(this.mGameData.HostEntityID);
        // The achievement is requested again on every load once the player has any win, so a win
        // recorded while the distribution channel was not ready is still unlocked later.
        if (this.mUserData.PlayerWonTimes > 0)
        {
            DistributionChannel channel = DistributionManager.Instance.Channel;
            if (channel != null && channel.InitOK)
            {
                channel.UnlockAchievement("wulinchampion", true);
            }
        }
    }

    void IModel.UnloadUserData()
    {
        this.mUserData = null;
    }

    void IModel.SaveMod(ulong modID)
    {
    }

    int IModel.GetModFileCount(ModInfo modInfo)
    {
        return 0;
    }

    void IModel.LoadModGameData(ModInfo modInfo)
    {
    }

    /// <summary>
    /// Only mUserData is written. Round counters, bracket lists, the current match and the
    /// used-entity sets are instance fields and are not part of the save.
    /// </summary>
    void IModel.SaveGame(string path)
    {
        DataManager.Instance.Save(this.mName, this.mUserData, DataType.User, path, 0UL, false);
    }

    /// <summary>
    /// A null character, an empty alliance or an alliance without a team all give false.
    /// Competitors is keyed by character ID, so the check uses character.ID rather than an entity
    /// ID.
    /// </summary>
    public bool IsCompetitor(Character character)
    {
        if (string.IsNullOrEmpty(character?.Alliance))
        {
            return false;
        }
        TeamData teamData;
        if (!this.mUserData.TeamDataMap.TryGetValue(character.Alliance, out teamData))
        {
            return false;
        }
        return teamData.Competitors.ContainsKey(character.ID);
    }

    /// <summary>
    /// Announces once inside the notice window [noticeTime, noticeTime + NoticeDuration]. Outside
    /// it, once the state is CompetitionEnd and EndTime has passed, everything is torn down.
    /// </summary>
    private void OnQuarterChanged()
    {
        // NoticeTime is converted to an absolute quarter count. Example: if it converts to 1000
        // and NoticeDuration is 8, any tick from 1000 through 1008 inclusive can announce, and
        // Announced keeps it to one announcement until EndEvent clears the flag.
        int noticeTime = TimeModel.Instance.CalcTotalQuarters(mGameData.NoticeTime);
        int close_time = noticeTime + this.mGameData.NoticeDuration;
        if (TimeModel.Instance.TotalQuarters >= noticeTime && TimeModel.Instance.TotalQuarters <= close_time && !this.mUserData.Announced)
        {
            this.mUserData.Announced = true;
            MapInfo mapInfo = MapModel.Instance.GetMapInfo(this.mGameData.CompetitionMapID);
            RegionInfo regionInfo = MapModel.Instance.GetRegionInfo(this.mGameData.CompetitionMapID, this.mGameData.CompetitionRegionID);
            string mapName = mapInfo.GetName();
            string regionName = regionInfo.GetName();
            var content = LocalizationManager.Instance.FormatTextID("1581", mapName, regionName);
            UIManager.Instance.OpenUnique(PanelEnum.Prompt, new PromptData()
            {
                Content = content,
                Buttons = PromptButton.Yes,
                Countdown = 10
            });
            RecordModel.Instance.AddRecord(RecordType.School, content);
        }
        else if (TimeModel.Instance.TotalQuarters >= this.mUserData.EndTime && mUserData.State == CompetitionState.CompetitionEnd)
        {
            this.EndEvent();
        }
    }

    /// <summary>
    /// Calls while Ready or CompetitionEnd are ignored; only EndEvent resets the state so a new
    /// event can start.
    /// </summary>
    public void StartEvent()
    {
        if (this.mUserData.State != CompetitionState.NotStarted)
        {
            return;
        }
        this.mUserData.State = CompetitionState.Ready;
        // Entities are placed before audiences are chosen; both lists live in mUserData, so
        // EndEvent can undo them after a reload.
        this.InitEventEntities();
        this.ChooseAudiences();
    }

    /// <summary>
    /// Puts everything back: leaders still on the competition map return to where they were,
    /// generated teammates are destroyed, audience members get their AI back and head off, and
    /// event entities are destroyed if dynamic or sent back otherwise.
    /// </summary>
    public void EndEvent()
    {
        // State and the announce flag are reset first, so a later quarter tick inside the notice
        // window can announce again.
        this.mUserData.State = CompetitionState.NotStarted;
        this.mUserData.Announced = false;
        foreach (var kvp in this.mUserData.TeamDataMap)
        {
            foreach (var kvp2 in kvp.Value.Competitors)
            {
                CompetitorData competitorData = kvp2.Value;
                var entity = MapEntityModel.Instance.GetEntityData(competitorData.EntityID) as CharacterEntity;
                if (entity == null)
                {
                    continue;
                }
                // Leaders who have already left the competition map stay where they are; only
                // those still there are moved back to their recorded location.
                if (competitorData.IsLeader)
                {
                    if (entity.LocationID == this.mGameData.CompetitionMapID)
                    {
                        entity.MoveTo(-1, competitorData.LastMapID, competitorData.LastRegionID, false);
                    }
                }
                else
                {
                    // Non-leaders are the generated teammates, so they are destroyed instead of
                    // moved.
                    MapEntityModel.Instance.AddToDestructionList(entity.ID, false);
                }
            }
        }
        // Cleared after the loop, once every competitor has been restored or destroyed.
        this.mUserData.TeamDataMap.Clear();

        foreach (var entityID in this.mUserData.Audiences)
        {
            var entity = MapEntityModel.Instance.GetEntityData(entityID) as CharacterEntity;
            if(entity != null)
            {
                // AI is restored for every audience entity that still exists, including those that
                // are not moved below.
                entity.RemoveTemporaryValue(EntityTempValue.PauseAI);
                // Followers stay with the party, and only Normal audience members still on the
                // competition map are sent to the fixed destination.
                if (!MapEntityModel.Instance.IsFollower(entity.ID) && entity.LocationID == this.mGameData.CompetitionMapID && entity.State == EntityState.Normal)
                {
                    entity.MoveTo(-1, "songshan", "junji", false);
                }
                
            }
        }
        this.mUserData.Audiences.Clear();

        foreach(var info in this.mUserData.EventEntityList)
        {
            var entity = MapEntityModel.Instance.GetEntityData(info.ID) as CharacterEntity;
            if (entity == null)
            {
                continue;
            }
            // Entities flagged Dynamic are destroyed; the others return to the location saved in
            // InitEventEntities.
            if (entity.Dynamic)
            {
                MapEntityModel.Instance.AddToDestructionList(entity.ID, false);
            }
            else
            {
                entity.MoveTo(-1, info.LastMapID, info.LastRegionID, false);
            }
        }
        this.mUserData.EventEntityList.Clear();
    }

    private void InitEventEntities()
    {
        foreach(var entry in this.mGameData.EventEntities)
        {
            CharacterEntity entity = null;
            // For Type 0, CreateEntityData is asked for one entity and only the first result is
            // used; if creation fails the entry is skipped.
            if(entry.Type == 0)
            {
                using (ListPool<MapEntityData>.Block(out var out_datas))
                {
                    if (MapEntityModel.Instance.CreateEntityData(entry.ID, 1, out_datas))
                    {
                        entity = out_datas[0] as CharacterEntity;
                    }
                }
            }
            else
            {
                entity = MapEntityModel.Instance.GetEntityData(entry.ID) as CharacterEntity;
            }
            if(entity != null)
            {
                // The entity's location is recorded before MoveTo so EndEvent can return it.
                this.mUserData.EventEntityList.Add(new EventEntityData()
                {
                    ID = entity.ID,
                    LastMapID = entity.LocationID,
                    LastRegionID = entity.RegionID
                });
                entity.MoveTo(-1, entry.PlacementMapID, entry.PlacementRegionID, false);
            }
        }
    }

    /// <summary>
    /// Audiences are rebuilt from scratch: candidate regions are those of the competition map
    /// flagged as shown on the map, and each spectator is sent to a random one of them.
    /// </summary>
    private void ChooseAudiences()
    {
        this.mUserData.Audiences.Clear();
        var tempList = ListPool<string>.Get();
        // Only regions flagged IsShownOnMap become spectator destinations; the pooled list is
        // recycled at the end of the method.
        MapInfo mapInfo = MapModel.Instance.GetMapInfo(this.mGameData.CompetitionMapID);
        foreach (var kvp in mapInfo.RegionDataDict)
        {
            if (kvp.Value.IsShownOnMap)
            {
                tempList.Add(kvp.Key);
            }
        }
        // Eligible alliances are non-mod families, jiazu or the idle-man alliance; the pooled list
        // is then shuffled so the order in which alliances send spectators varies.
        using (ListPool<AllianceData>.Block(out var allianceDataCache))
        {
            foreach (var kvp in AllianceModel.Instance.mUserData.AllianceDataMap)
            {
                AllianceInfo allianceInfo = AllianceModel.Instance.GetAllianceInfo(kvp.Key);
                if(allianceInfo == null)
                {
                    continue;
                }
                if(allianceInfo.ModID != 0)
                {
                    // Mod alliances are skipped; only families, jiazu and the idle-man alliance
                    // send spectators.
                    continue;
                }
                if (!allianceInfo.IsFamily && !allianceInfo.IsJiazu && allianceInfo.ID != AllianceModel.Instance.mGameData.IdleManAllianceID)
                {
                    continue;
                }
                allianceDataCache.Add(kvp.Value);
            }
            allianceDataCache.RandomSort();
            foreach (AllianceData allianceData in allianceDataCache)
            {
                int num = 0;
                // Alliances with random members send up to 4 non-follower spectators; others send
                // up to 2 from their jiazu list. Spectators have AI paused until EndEvent.
                if (allianceData.RandomEntityIDList.Count > 0)
                {
                    // RandomSort shuffles the alliance's stored list in place, so this also
                    // reorders the saved member list.
                    allianceData.RandomEntityIDList.RandomSort();
                    foreach (string text in allianceData.RandomEntityIDList)
                    {
                        if (!MapEntityModel.Instance.IsFollower(text))
                        {
                            var entity = MapEntityModel.Instance.GetEntityData(text) as CharacterEntity;
                            // Members not in Normal state or without interactable AI are skipped
                            // and do not count toward the cap.
                            if (entity.State != EntityState.Normal || !entity.HaveInteractableAI())
                            {
                                continue;
                            }
                            entity.SetTemporaryValue(EntityTempValue.PauseAI, 1);
                            // Random members are first placed somewhere on the competition map and
                            // then moved to a random shown region; jiazu members below are only
                            // moved.
                            entity.RandomPlace(this.mGameData.CompetitionMapID);
                            entity.MoveTo(-1, this.mGameData.CompetitionMapID, tempList.GetRandomValue<string>(), false);
                            this.mUserData.Audiences.Add(text);
                            num++;
                            if (num >= 4)
                            {
                                break;
                            }
                        }                        
                    }
                }
                else
                {
                    allianceData.JiazuEntityIDList.RandomSort();
                    foreach (string text in allianceData.JiazuEntityIDList)
                    {
                        if (!MapEntityModel.Instance.IsFollower(text))
                        {
                            var entity = MapEntityModel.Instance.GetEntityData(text) as CharacterEntity;
                            if (entity.State != EntityState.Normal || !entity.HaveInteractableAI())
                            {
                                continue;
                            }
                            entity.SetTemporaryValue(EntityTempValue.PauseAI, 1);
                            entity.MoveTo(-1, this.mGameData.CompetitionMapID, tempList.GetRandomValue<string>(), false);
                            this.mUserData.Audiences.Add(text);
                            num++;
                            if (num >= 2)
                            {
                                break;
                            }
                        }                        
                    }
                }
            }
        }
        ListPool<string>.Recycle(tempList);
    }

    /// <summary>
    /// Eligible teams are non-mod family alliances that have a teammate template, a disable counter
    /// of 0, a Normal leader entity and a leader who still belongs to the alliance. autoStart
    /// chooses between the interactive bracket and an instant random result.
    /// </summary>
    public void StartCompetition(bool autoStart)
    {
        this.UnavailableEntities.Clear();
        this.UnavailableEvents.Clear();

        using (ListPool<MapEntityData>.Block(out var leaderDataCache))
        {
            foreach (var kvp in AllianceModel.Instance.mUserData.AllianceDataMap)
            {
                AllianceInfo allianceInfo = AllianceModel.Instance.GetAllianceInfo(kvp.Key);
                // Mod alliances and non-families are excluded, the same filter Ranking(0) uses.
                if(allianceInfo == null || allianceInfo.ModID != 0)
                {
                    continue;
                }
                if (!allianceInfo.IsFamily)
                {
                    continue;
                }
                if (!this.mGameData.AllianceTeammateMap.ContainsKey(kvp.Key))
                {
                    continue;
                }
                int value;
                // A positive counter from EnableAllianceParticipateCompetition keeps the alliance
                // out.
                if (this.mUserData.AllianceDisableMap.TryGetValue(kvp.Key, out value) && value > 0)
                {
                    continue;
                }
                MapEntityData leaderEntity = MapEntityModel.Instance.GetEntityData(kvp.Value.LeaderEntityID);
                if (leaderEntity == null || leaderEntity.State != EntityState.Normal)
                {
                    continue;
                }
                Character leader = leaderEntity.GetTarget<Character>();
                // A leader who has switched alliances is not counted for the alliance that still
                // lists them.
                if (leader.Alliance != kvp.Key)
                {
                    continue;
                }
                leaderDataCache.Add(leaderEntity);
            }

            // Fewer than eight eligible families cancels the event: an interactive start shows the
            // host's dialogue and ends the event when it finishes; an automatic start ends it at
            // once and posts a rumor.
            if (leaderDataCache.Count < 8)
            {
                if (!autoStart)
                {
                    Action action0 = () =>
                    {
                        this.EndEvent();
                    };
                    Character host = this.HostEntity.GetTarget<Character>();
                    Character leader = CharacterModel.Instance.GetLeader();
                    var msg = PanelQuestMessage.GetQuestMessageData(QuestMessageType.Common);
                    msg.OnFinish = action0;
                    msg.AddMessage(mGameData.HostEntityID, TextFormater.FormatDialogueText(LocalizationManager.Instance.GetText("1587"), host, leader));
                    msg.AddMessage(mGameData.HostEntityID, TextFormater.FormatDialogueText(LocalizationManager.Instance.GetText("1588"), host));
                    RecordModel.Instance.ShowQuestMessage(msg);
                    FestivalModel.Instance.DisableFestival(7);
                }
                else
                {
                    this.EndEvent();
                    string rumor = LocalizationManager.Instance.GetText("10052");
                    RecordModel.Instance.AddRecord(RecordType.Rumor, rumor);
                    UIManager.Instance.OpenUnique(PanelEnum.Prompt, new PromptData()
                    {
                        Content = rumor,
                        Buttons = PromptButton.Yes,
                        YesText = LocalizationManager.Instance.GetText(ConstText.Confirm)
                    });
                }
                return;
            }

            // Previous teams, bracket lists and scores are cleared only after the eight-team check
            // passes; a cancelled start returns before touching them.
            this.mUserData.TeamDataMap.Clear();
            this.NotCompetedAllianceList.Clear();
            this.PromotionAllianceList.Clear();
            this.mUserData.ScoreMap.Clear();

            foreach (CharacterEntity entity in leaderDataCache)
            {
                Character character = entity.GetTarget<Character>();
                TeamData teamData = new TeamData()
                {
                    AllianceID = character.Alliance,
                    Competitors = new Dictionary<int, CompetitorData>()
                };
                // Each alliance contributes one leader, so TeamDataMap.Add sees each alliance ID
                // once.
                this.mUserData.TeamDataMap.Add(character.Alliance, teamData);
                // The leader is keyed by character ID and keeps its current location for EndEvent
                // to restore.
                teamData.Competitors.Add(entity.TargetID, new CompetitorData()
                {
                    EntityID = entity.ID,
                    IsLeader = true,
                    LastMapID = entity.LocationID,
                    LastRegionID = entity.RegionID
                });
                entity.MoveTo(-1, this.mGameData.CompetitionMapID, this.mGameData.CompetitionRegionID, false);

                // Only interactive starts bring in four generated teammates and queue the team for
                // the bracket; automatic starts rank at random with leaders only.
                if (!autoStart)
                {
                    // The eligibility filter already required a template for this alliance, so the
                    // lookup succeeds.
                    this.mGameData.AllianceTeammateMap.TryGetValue(character.Alliance, out var id);
                    using (ListPool<MapEntityData>.Block(out var dataCache))
                    {
                        // Four teammates are requested from the alliance's template; each created
                        // one is added to the team under its character ID.
                        MapEntityModel.Instance.CreateEntityData(id, 4, dataCache);
                        foreach (CharacterEntity teammate in dataCache)
                        {
                            teamData.Competitors.Add(teammate.TargetID, new CompetitorData()
                            {
                                EntityID = teammate.ID,
                                IsLeader = false
                            });

                            // Generated teammates are hidden with ForceShow(false) and moved to
                            // the competition region with their leader.
                            teammate.ForceShow(false);
                            teammate.MoveTo(-1, this.mGameData.CompetitionMapID, this.mGameData.CompetitionRegionID, false);
                        }
                    }
                    this.NotCompetedAllianceList.Add(character.Alliance);
                }
            }

            if (!autoStart)
            {
                // Below 1500 prestige the player is told it cannot enter, and the bracket holds
                // only NPC teams.
                if(SchoolModel.Instance.mUserData.Prestige < 1500)
                {
                    UIManager.Instance.OpenUnique(PanelEnum.Prompt, new PromptData()
                    {
                        Buttons = PromptButton.Yes,
                        Content = LocalizationManager.Instance.GetText("1691"),
                        YesText = LocalizationManager.Instance.GetText(ConstText.Confirm)
                    });
                }
                else
                {
                    // "player" acts as a pseudo alliance ID in the bracket; it has no TeamData
                    // entry, and ValidateTeamData, ProcessCompetiton and OnBattleEnd handle it by
                    // name.
                    this.NotCompetedAllianceList.Add("player");
                }
                // Reset before the first NextRound, which increments it to 1 and makes
                // ProcessCompetiton use the opening announcement.
                this.CurrentRound = 0;
                this.NotCompetedAllianceList.RandomSort();
                Action action = () =>
                {
                    this.NextRound();
                };
                var msg = PanelQuestMessage.GetQuestMessageData(QuestMessageType.Common);
                msg.OnFinish = action;
                msg.AddMessage(string.Empty, LocalizationManager.Instance.GetText("1603"));
                msg.AddMessage(string.Empty, LocalizationManager.Instance.GetText("1622"));
                msg.AddMessage(this.mGameData.HostEntityID, LocalizationManager.Instance.GetText("1604"));
                msg.AddMessage(this.mGameData.HostEntityID, LocalizationManager.Instance.GetText("1605"));
                RecordModel.Instance.ShowQuestMessage(msg);
            }
            else
            {
                // With leaders only, the result is a shuffle of the entered teams, and
                // RankingList[0] is taken as the champion.
                this.Ranking(1);
                TriggerModel.Instance.RemoveEntityCustomValue(this.mGameData.HostEntityID, "competition");

                // After Ranking(1) the first entry is an entered team, so its alliance info is
                // expected to exist.
                AllianceInfo winChampion = AllianceModel.Instance.GetAllianceInfo(this.mUserData.RankingList[0]);
                string rumor = LocalizationManager.Instance.FormatTextID("10051", winChampion.GetName());
                RecordModel.Instance.AddRecord(RecordType.Rumor, rumor);
                UIManager.Instance.OpenUnique(PanelEnum.Prompt, new PromptData()
                {
                    Content = rumor,
                    Buttons = PromptButton.Yes,
                    YesText = LocalizationManager.Instance.GetText(ConstText.Confirm)
                });

                // The same end state EndCompetition sets, so the later quarter tick tears the
                // event down on both paths.
                this.mUserData.State = CompetitionState.CompetitionEnd;
                // 16 quarters after the end, OnQuarterChanged calls EndEvent to send everyone
                // home.
                this.mUserData.EndTime = TimeModel.Instance.TotalQuarters + 16;
                this.NPCEatFood();
            }
        }
    }

    /// <summary>
    /// flag 0 ranks every eligible family alliance at random, flag 1 shuffles the entered teams,
    /// and any other value ranks the entered teams plus the player by score.
    /// </summary>
    public void Ranking(int flag)
    {
        // RankingList is rebuilt on every call. Example for the score order: A with 3 wins ranks
        // above B and C with 2 wins each; between B (power 80) and C (power 50), B comes first.
        // Teams missing from ScoreMap count as 0 wins.
        this.mUserData.RankingList.Clear();
        if (flag == 0)
        {
            foreach (var kvp in AllianceModel.Instance.mUserData.AllianceDataMap)
            {
                AllianceInfo allianceInfo = AllianceModel.Instance.GetAllianceInfo(kvp.Key);
                if(allianceInfo == null || allianceInfo.ModID != 0)
                {
                    continue;
                }
                if (!allianceInfo.IsFamily)
                {
                    continue;
                }
                if (!this.mGameData.AllianceTeammateMap.ContainsKey(kvp.Key))
                {
                    continue;
                }
                this.mUserData.RankingList.Add(kvp.Key);
            }
            this.mUserData.RankingList.RandomSort();
        }
        else if(flag == 1)
        {
            foreach (var kvp in this.mUserData.TeamDataMap)
            {
                this.mUserData.RankingList.Add(kvp.Key);
            }
            this.mUserData.RankingList.RandomSort();
        }
        else
        {
            foreach (var kvp in this.mUserData.TeamDataMap)
            {
                this.mUserData.RankingList.Add(kvp.Key);
            }
            this.mUserData.RankingList.Add("player");
            this.mUserData.RankingList.RandomSort();
            // Orders by wins, descending, then by AlliancePowerMap, descending. The random shuffle
            // first only affects ties the comparer leaves equal. Every key, "player" included,
            // must be in AlliancePowerMap or the indexer throws.
            this.mUserData.RankingList.Sort((string itemA, string itemB) =>
            {
                // Missing scores default to 0 through TryGetValue, so teams without any win still
                // sort.
                this.mUserData.ScoreMap.TryGetValue(itemA, out var tempA);
                this.mUserData.ScoreMap.TryGetValue(itemB, out var tempB);
                if (tempA != tempB)
                {
                    return -tempA.CompareTo(tempB);
                }
                int orderA = this.mGameData.AlliancePowerMap[itemA];
                int orderB = this.mGameData.AlliancePowerMap[itemB];
                return -orderA.CompareTo(orderB);
            });
        }
    }

    /// <summary>
    /// Example: two disables leave the counter at 2; one enable brings it to 1, so the alliance is
    /// still excluded from StartCompetition; a second enable reaches 0. Enabling at 0 stays at 0.
    /// Null or empty IDs are ignored.
    /// </summary>
    public void EnableAllianceParticipateCompetition(string allianceID, bool enable)
    {
        if (string.IsNullOrEmpty(allianceID))
        {
            return;
        }
        // A missing entry reads as 0.
        this.mUserData.AllianceDisableMap.TryGetValue(allianceID, out var value);
        if (enable)
        {
            // A disable counter: each disable adds 1 and each enable subtracts 1, floored at 0,
            // and the alliance may enter only at 0.
            this.mUserData.AllianceDisableMap[allianceID] = Mathf.Max(value - 1, 0);
        }
        else
        {
            this.mUserData.AllianceDisableMap[allianceID] = value + 1;
        }
    }

    /// <summary>
    /// Round flow: once every remaining team has fought and more than one winner exists, winners
    /// are announced and reshuffled into a new bracket, starting with a free round. With two teams
    /// left and no winners yet, a free round comes before the final unless MaxRound is reached.
    /// When the list is empty and at most one winner remains, the competition ends.
    /// </summary>
    private void NextRound()
    {
        // CurrentRound counts every call, free rounds included, so MaxRound caps calls, not
        // bracket rounds.
        this.CurrentRound++;
        // Trace with eight teams: calls 1 to 4 play four matches and leave four winners; call 5
        // announces them, merges and starts a free round; calls 6 and 7 play two matches; call 8
        // merges the two finalists into a free round; calls 9 to 14 are free rounds because two
        // teams wait with no winners; call 15 plays the final with the final-round text; call 16
        // finds nothing waiting and one winner, and ends the competition.
        if (this.NotCompetedAllianceList.Count == 0 && this.PromotionAllianceList.Count > 1)
        {
            var sb = Custom.Util.GetStringBuilder();
            foreach (string id in this.PromotionAllianceList)
            {
                AllianceInfo allianceInfo = AllianceModel.Instance.GetAllianceInfo(id);
                if (sb.Length > 0)
                {
                    sb.Append("、");
                }
                sb.Append(allianceInfo.GetName());
            }
            var text0 = LocalizationManager.Instance.FormatTextID("1607", sb.ToString());
            Custom.Util.RecycleStringBuiler(sb);
            Action action = () =>
            {
                this.NotCompetedAllianceList.AddRange(this.PromotionAllianceList);
                this.PromotionAllianceList.Clear();
                this.NotCompetedAllianceList.RandomSort();
                this.ProcessFreeRound();
            };
            var msg = PanelQuestMessage.GetQuestMessageData(QuestMessageType.Common);
            msg.OnFinish = action;
            msg.AddMessage(this.mGameData.HostEntityID, text0);
            RecordModel.Instance.ShowQuestMessage(msg);
            return;
        }
        if (this.NotCompetedAllianceList.Count > 0)
        {
            // Free rounds repeat while exactly two teams wait, so the final is padded out to call
            // MaxRound; if that many calls have already passed, the final is played at once with
            // one of the two ordinary match texts.
            if (this.NotCompetedAllianceList.Count == 2 && PromotionAllianceList.Count == 0 && this.CurrentRound < MaxRound)
            {
                ProcessFreeRound();
                return;
            }
            this.ProcessCompetiton();
            return;
        }
        // Reached only when nothing is waiting and at most one team has advanced.
        this.EndCompetition();
    }

    private void EndCompetition()
    {
        // Ranking(2) always includes "player", even when the player never entered, with a score of
        // 0 in that case.
        Ranking(2);
        // PromotionAllianceList holds the single remaining winner here, since NextRound only ends
        // the competition when at most one team has advanced.
        AllianceInfo winAlliance = AllianceModel.Instance.GetAllianceInfo(this.PromotionAllianceList[0]);
        Action action = () =>
        {
            FestivalModel.Instance.DisableFestival(7);
            TriggerModel.Instance.RemoveEntityCustomValue(this.mGameData.HostEntityID, "competition");
            string rumor = LocalizationManager.Instance.FormatTextID("10051", winAlliance.GetName());
            RecordModel.Instance.AddRecord(RecordType.Rumor, rumor);
            this.mUserData.State = CompetitionState.CompetitionEnd;
            this.mUserData.EndTime = TimeModel.Instance.TotalQuarters + 16;
            NPCEatFood();
            // The food amount equals the number of dispatched characters at the moment the message
            // finishes.
            ItemModel.Instance.Inventory.AddItem(InventoryType.Backpack, this.mGameData.FoodID, MapModel.Instance.mUserData.DispatchedChrIDList.Count, 0, MsgShowType.All);
            if (winAlliance.ID == "player")
            {
                // Prestige is raised before the 1500 check below runs in the same callback, so a
                // win can carry the player over that threshold.
                SchoolModel.Instance.ChangePrestige(1000, MsgShowType.Record, -1);
                this.mUserData.PlayerWonTimes++;
                foreach (int chrID in CharacterModel.Instance.mUserData.PlayerChrIDList)
                {
                    Character chr = CharacterModel.Instance.GetChrByID(chrID);
                    // Null entries from GetChrByID are skipped by the null-conditional call.
                    chr?.AddModifier("140", 2880, 1);
                }

                // Unlocked here only on the first win; AfterLoadUserData repeats the request on
                // later loads.
                if(this.mUserData.PlayerWonTimes == 1)
                {
                    var channel = DistributionManager.Instance.Channel;
                    if (channel != null && channel.InitOK)
                    {
                        channel.UnlockAchievement("wulinchampion", true);
                    }
                }
            }
            // The reward dialog has one button; its callback ignores the button id and grants
            // tokens by win count plus two item stacks sized by the dispatched-character count.
            if (SchoolModel.Instance.mUserData.Prestige >= 1500)
            {
                string content = LocalizationManager.Instance.GetText("1724");
                content = TextFormater.FormatDialogueText(content, null);
                Action<int> action1 = (id) =>
                {
                    RecordModel.Instance.AddRecord(CustomColor.Normal, content);
                    // ScoreMap holds wins per team and is used as the key into TokenCountMap; a
                    // missing key gives a count of 0.
                    this.mUserData.ScoreMap.TryGetValue("player", out var rank);
                    this.mGameData.TokenCountMap.TryGetValue(rank, out var count);
                    ItemModel.Instance.Inventory.AddItem(InventoryType.Backpack, this.mGameData.TokenID, count, 0, MsgShowType.All);
                    ItemModel.Instance.Inventory.AddItem(InventoryType.Backpack, "wudaowan", MapModel.Instance.mUserData.DispatchedChrIDList.Count, 0, MsgShowType.All);
                    ItemModel.Instance.Inventory.AddItem(InventoryType.Backpack, "xuanlingdan", MapModel.Instance.mUserData.DispatchedChrIDList.Count, 0, MsgShowType.All);
                };
                UIManager.Instance.OpenUnique(PanelEnum.Dialog, new DialogData()
                {
                    Content = content,
                    DialogID = "WulinCompetition_Gift",
                    Callback = action1,
                    Type = DialogType.Custom,
                    ChrID = -1
                });
                EventDispatcher.Broadcast<ulong, string, int, string>("Dialog.CreateNoTooltipButton", 0UL, "WulinCompetition_Gift", 0, LocalizationManager.Instance.GetText("1725"));
            }
        };

        // The champion messages are queued now, but the rewards and the end state wait for
        // OnFinish, after the player has read them.
        var msg = PanelQuestMessage.GetQuestMessageData(QuestMessageType.Common);
        msg.OnFinish = action;
        msg.AddMessage(this.mGameData.HostEntityID, LocalizationManager.Instance.FormatTextID("1666", winAlliance.GetName()));
        msg.AddMessage(string.Empty, LocalizationManager.Instance.FormatTextID("1667", winAlliance.GetName()));
        if(winAlliance.ID == "player")
        {
            msg.AddMessage(string.Empty, LocalizationManager.Instance.GetText("1672"));
        }
        else
        {
            msg.AddMessage(string.Empty, LocalizationManager.Instance.FormatTextID("1668", winAlliance.GetName()));
        }
        msg.AddMessage(this.mGameData.HostEntityID, LocalizationManager.Instance.GetText("1669"));
        msg.AddMessage(string.Empty, LocalizationManager.Instance.GetText("1670"));
        msg.AddMessage(string.Empty, LocalizationManager.Instance.GetText("1671"));
        RecordModel.Instance.ShowQuestMessage(msg);
    }

    /// <summary>
    /// Only leaders among the competitors consume the food item; teammates are skipped. Audience
    /// members must exist and be in Normal state. Each consumer gets its own temporary item from
    /// GetTempData.
    /// </summary>
    private void NPCEatFood()
    {
        foreach(var kvp in this.mUserData.TeamDataMap)
        {
            foreach (var kvp2 in kvp.Value.Competitors)
            {
                CompetitorData competitorData = kvp2.Value;
                var entity = MapEntityModel.Instance.GetEntityData(competitorData.EntityID) as CharacterEntity;
                if (entity == null)
                {
                    continue;
                }
                if (competitorData.IsLeader)
                {
                    var item = ItemModel.Instance.GetTempData(this.mGameData.FoodID, 1);
                    entity.GetTarget<Character>().ApplyItemEffect(item, 1, false);
                }
            }
        }
        foreach (var entityID in this.mUserData.Audiences)
        {
            var entity = MapEntityModel.Instance.GetEntityData(entityID) as CharacterEntity;
            if (entity == null || entity.State != EntityState.Normal)
            {
                continue;
            }
            var item = ItemModel.Instance.GetTempData(this.mGameData.FoodID, 1);
            entity.GetTarget<Character>().ApplyItemEffect(item, 1, false);
        }
    }

    private void ProcessCompetiton()
    {
        this.FightingAlliances.Clear();
        // Odd team out: the remaining team advances without a fight.
        if (this.NotCompetedAllianceList.Count < 2)
        {
            // With a single team left, its name is read now for the announcement.
            AllianceInfo allianceInfo = AllianceModel.Instance.GetAllianceInfo(this.NotCompetedAllianceList[0]);
            string promotionText = LocalizationManager.Instance.FormatTextID("1601", allianceInfo.GetName());
            Action action = () =>
            {
                // This reads index 0 inside the callback, so the list must not change before the
                // message finishes.
                this.AlliancePromotion(this.NotCompetedAllianceList[0]);
                this.NotCompetedAllianceList.Clear();
                this.NextRound();
            };
            var promotionMsg = PanelQuestMessage.GetQuestMessageData(QuestMessageType.Common);
            promotionMsg.OnFinish = action;
            promotionMsg.AddMessage(this.mGameData.HostEntityID, promotionText);
            RecordModel.Instance.ShowQuestMessage(promotionMsg);
            return;
        }
        int index;
        // The two teams at the end of the shuffled list are taken and removed, and each is healed
        // or replenished before its fight.
        for(index = 0; index < 2; index++)
        {
            this.FightingAlliances.Add(this.NotCompetedAllianceList[this.NotCompetedAllianceList.Count - 1]);
            this.NotCompetedAllianceList.RemoveAt(this.NotCompetedAllianceList.Count - 1);
            this.ValidateTeamData(this.FightingAlliances[index]);
        }
        // The player is always kept at index 1; ShowBattleDialog, ApplyStratagem and OnBattleEnd
        // treat index 0 as the enemy.
        if(this.FightingAlliances[0] == "player")
        {
            this.FightingAlliances[0] = this.FightingAlliances[1];
            this.FightingAlliances[1] = "player";
        }
        AllianceInfo alliance0 = AllianceModel.Instance.GetAllianceInfo(this.FightingAlliances[0]);
        AllianceInfo alliance1 = AllianceModel.Instance.GetAllianceInfo(this.FightingAlliances[1]);
        string text;
        // Text choice: call 1 uses the opening line, call MaxRound the final line, otherwise one
        // of two lines at 50% each.
        if (this.CurrentRound == 1)
        {
            text = LocalizationManager.Instance.FormatTextID("1589", alliance0.GetName(), alliance1.GetName());
        }
        else if (this.CurrentRound == MaxRound)
        {
            text = LocalizationManager.Instance.FormatTextID("1593", alliance0.GetName(), alliance1.GetName());
        }
        else if (UnityEngine.Random.value < 0.5f)
        {
            text = LocalizationManager.Instance.FormatTextID("1590", alliance0.GetName(), alliance1.GetName());
        }
        else
        {
            text = LocalizationManager.Instance.FormatTextID("1591", alliance0.GetName(), alliance1.GetName());
        }
        Action action2 = () =>
        {
            // Whether "player" sits at index 1 decides the round type: a player match opens the
            // stratagem choice, otherwise the watch dialog opens.
            if (this.FightingAlliances[1] == "player")
            {
                this.CurrentRoundType = RoundType.PlayerFight;
                this.ShowBattleDialog();
                return;
            }
            this.CurrentRoundType = RoundType.NPCFight;
            this.ShowWatchBattleDialog();
        };
        var msg = PanelQuestMessage.GetQuestMessageData(QuestMessageType.Common);
        msg.OnFinish = action2;
        msg.AddMessage(this.mGameData.HostEntityID, text);
        RecordModel.Instance.ShowQuestMessage(msg);
    }

    /// <summary>
    /// Prepares a team just drawn for a match. For "player" every dispatched character is fully
    /// recovered; for NPC teams missing competitors are brought back and existing ones recovered.
    /// An ID with no team returns without changes.
    /// </summary>
    private void ValidateTeamData(string allianceID)
    {
        if (allianceID == "player")
        {
            foreach(int chrID in  MapModel.Instance.mUserData.DispatchedChrIDList)
            {
                Character chr = CharacterModel.Instance.GetChrByID(chrID);
                chr.Recover(true, true, true, true);
            }
            return;
        }
        TeamData teamData;
        if(!this.mUserData.TeamDataMap.TryGetValue(allianceID, out teamData))
        {
            return;
        }
        // Sabotage penalties last only one match: they are reset whenever a team is drawn to
        // fight.
        teamData.ChangedPower = 0;
        foreach (var kvp in teamData.Competitors)
        {
            CompetitorData competitorData = kvp.Value;
            CharacterEntity entity = MapEntityModel.Instance.GetEntityData(competitorData.EntityID) as CharacterEntity;
            // A missing leader is revived under the same entity ID. A missing teammate is replaced
            // by a fresh entity whose new ID is written back, because EndEvent and later lookups
            // use EntityID.
            if (entity == null)
            {
                if (competitorData.IsLeader)
                {
                    MapEntityModel.Instance.ReviveEntity(competitorData.EntityID);
                }
                else
                {
                    using (ListPool<MapEntityData>.Block(out var dataCache))
                    {
                        // The teammate template is read with the indexer, so the alliance must
                        // still be in AllianceTeammateMap.
                        MapEntityModel.Instance.CreateEntityData(this.mGameData.AllianceTeammateMap[allianceID], 1, dataCache);
                        entity = dataCache[0] as CharacterEntity;
                        entity.MoveTo(-1, this.mGameData.CompetitionMapID, this.mGameData.CompetitionRegionID, false);
                        competitorData.EntityID = entity.ID;
                    }
                }
            }
            else
            {
                // Competitors that still exist are recovered in place.
                entity.Recover();
            }
        }
    }

    private void ShowBattleDialog()
    {
        AllianceInfo allianceInfo = AllianceModel.Instance.GetAllianceInfo(this.FightingAlliances[0]);
        // The best raw knowledge level among dispatched characters sets both the RequireLevel
        // filter, compared unscaled, and, divided by 100, the value level.
        int stratagemLevel = 0;
        foreach (int chrID in MapModel.Instance.mUserData.DispatchedChrIDList)
        {
            Character character = CharacterModel.Instance.GetChrByID(chrID);
            int level = character.GetKnowledgeLevel("zaxue");
            if (level > stratagemLevel)
            {
                stratagemLevel = level;
            }
        }
        this.StratagemList.Clear();
        using (ListPool<Stratagem>.Block(out var validList))
        {
            // Stratagems whose RequireLevel is above the best level are left out of the draw
            // entirely.
            int totalWeight = 0;
            foreach (var kvp in this.mGameData.Stratagems)
            {
                var stratagem = kvp.Value;
                if (stratagem.RequireLevel > stratagemLevel)
                {
                    continue;
                }
                totalWeight += stratagem.Weight;
                validList.Add(stratagem);
            }
            // Three weighted draws without replacement. Example with weights 10, 20, 30 (total 60)
            // and a roll of 35: the scan starts at the end, 35 is not below 30 so it becomes 5,
            // then 5 is below 20 and the middle one is taken; the total drops to 40 for the next
            // draw.
            for (int index = 0; index < 3; index++)
            {
                // Zero-weight stratagems are never drawn, because value < 0 cannot hold. When
                // fewer than three are valid, later draws scan an empty list and add nothing, so
                // StratagemList can hold fewer than three.
                var value = UnityEngine.Random.Range(0, totalWeight);
                for (int i = validList.Count - 1; i >= 0; i--)
                {
                    var stratagem = validList[i];
                    if (value < stratagem.Weight)
                    {
                        this.StratagemList.Add(stratagem);
                        validList.RemoveAt(i);
                        totalWeight -= stratagem.Weight;
                        break;
                    }
                    else
                    {
                        value -= stratagem.Weight;
                    }
                }
            }
        }
        // Knowledge levels are scaled down by 100 before reaching StratagemValue.GetValue, so a
        // best level of 350 gives level 3, and a value of base 10 and factor 5 becomes 25.
        int stratagemLevelFinal = stratagemLevel / 100;
        // The button id indexes StratagemList. The player's stratagem is applied here, before
        // StartBattle applies the NPC's choice and queues the battle.
        Action<int> callback = (id) =>
        {
            ApplyStratagem(this.StratagemList[id], stratagemLevelFinal, true);
            this.StartBattle(this.StratagemList[id]);
        };
        UIManager.Instance.OpenUnique(PanelEnum.Dialog, new DialogData()
        {
            Content = LocalizationManager.Instance.FormatTextID("1602", allianceInfo.GetName()),
            DialogID = "Competition_Battle",
            Callback = callback,
            Type = DialogType.Custom
        });
        // Buttons are created after the dialog opens, one per offered stratagem, with ids matching
        // StratagemList positions.
        for (int index = 0; index < this.StratagemList.Count; index++)
        {
            var stratagem = this.StratagemList[index];
            string text = LocalizationManager.Instance.Format("{0}：{1}", stratagem.Name, stratagem.Desc);
            // Desc is a format string: the first Format joins name and description, the second
            // fills Desc's placeholders with one or two scaled values.
            if (stratagem.Values.Count == 1)
            {
                text = LocalizationManager.Instance.Format(text, stratagem.Values[0].GetValue(stratagemLevelFinal).ToString());
            }
            else
            {
                text = LocalizationManager.Instance.Format(text, stratagem.Values[0].GetValue(stratagemLevelFinal).ToString(), 
                    stratagem.Values[1].GetValue(stratagemLevelFinal).ToString());
            }
            EventDispatcher.Broadcast<ulong, string, int, string>("Dialog.CreateNoTooltipButton", 0UL, "Competition_Battle", index, text);
        }
    }

    /// <summary>
    /// Adds the stratagem's modifier to one side. The local function stores the scaled values as
    /// the modifier's custom values, updates the modifier with a context carrying its ID, then
    /// pushes the resulting properties onto the character's stats.
    /// </summary>
    private void ApplyStratagem(Stratagem stratagem, int level, bool useByPlayer)
    {
        ModifierInfo modifierInfo = ModifierModel.Instance.GetModifierInfoByID(stratagem.ModifierID);
        void ApplyModifier(Character chr)
        {
            // A null result from AddModifier means nothing was added, and that character is
            // skipped.
            var modifier = chr.AddModifier(stratagem.ModifierID, -1, 1);
            if (modifier == null)
            {
                return;
            }
            if (stratagem.Values.Count == 1)
            {
                modifier.SetCustomValue("stratagem_value", stratagem.Values[0].GetValue(level));
            }
            else
            {
                modifier.SetCustomValue("stratagem_value", stratagem.Values[0].GetValue(level));
                modifier.SetCustomValue("stratagem_value2", stratagem.Values[1].GetValue(level));
            }
            // The context is borrowed from ContextModel, given the modifier's ID, used for
            // UpdateValuesOverTime and then recycled.
            var context = ContextModel.Instance.GetContext();
            context.SetIntArg(ContextArgType.Modifier, modifier.ID);
            modifier.UpdateValuesOverTime(context);
            ContextModel.Instance.Recycle(context);
            using (ListPool<float>.Block(out var propertyValues))
            {
                modifier.UpdateProperties(propertyValues);
                CharacterStatUtility.Instance.SetProperties(chr, modifierInfo.Properties, propertyValues, CharacterStatUtility.StatAction.Use, StatSource.Modifier, true);
            }            
        }
        // A player's buff goes on the dispatched characters and a debuff on the opposing team; the
        // NPC branch below mirrors this, so a modifier's IsBuff flag decides the side.
        if (useByPlayer)
        {
            if (modifierInfo.HasFlag(ModifierFlags.IsBuff))
            {
                foreach(int chrID in MapModel.Instance.mUserData.DispatchedChrIDList)
                {
                    Character chr = CharacterModel.Instance.GetChrByID(chrID);
                    ApplyModifier(chr);
                }
                return;
            }
            TeamData teamData = this.mUserData.TeamDataMap[this.FightingAlliances[0]];
            foreach (var kvp in teamData.Competitors)
            {
                CompetitorData competitorData = kvp.Value;
                Character chr = MapEntityModel.Instance.GetEntityData(competitorData.EntityID).GetTarget<Character>();
                ApplyModifier(chr);
            }
            return;
        }
        if (!modifierInfo.HasFlag(ModifierFlags.IsBuff))
        {
            foreach (int chrID in MapModel.Instance.mUserData.DispatchedChrIDList)
            {
                Character chr = CharacterModel.Instance.GetChrByID(chrID);
                ApplyModifier(chr);
            }
            return;
        }
        TeamData teamData2 = this.mUserData.TeamDataMap[this.FightingAlliances[0]];
        foreach (var kvp in teamData2.Competitors)
        {
            CompetitorData competitorData = kvp.Value;
            Character chr = MapEntityModel.Instance.GetEntityData(competitorData.EntityID).GetTarget<Character>();
            ApplyModifier(chr);
        }
    }

    /// <summary>
    /// The NPC's choice ignores RequireLevel and starts from every stratagem. It is applied
    /// immediately, after the player's stratagem; the battle itself is prepared only once the
    /// announcement message finishes.
    /// </summary>
    private void StartBattle(Stratagem playerStratagem)
    {
        AllianceInfo allianceInfo = AllianceModel.Instance.GetAllianceInfo(this.FightingAlliances[0]);
        AllianceData allianceData = AllianceModel.Instance.GetAllianceData(allianceInfo.ID);
        // The leader used for the NPC's stratagem level comes from the alliance's current leader
        // entity, not from the team's competitor list.
        Character leader = MapEntityModel.Instance.GetEntityData(allianceData.LeaderEntityID).GetTarget<Character>();
        Stratagem stratagem;
        using (ListPool<Stratagem>.Block(out var stratagemList))
        {
            foreach (var kvp in this.mGameData.Stratagems)
            {
                var current = kvp.Value;
                stratagemList.Add(current);
            }
            stratagemList.RandomSort();
            // Keeps the first three after shuffling (indices 0..2), so the NPC picks among three
            // random stratagems, ordered by priority.
            for (int i = stratagemList.Count - 1; i > 2; i--)
            {
                stratagemList.RemoveAt(i);
            }
            stratagemList.Sort((Stratagem item1, Stratagem item2) =>
            {
                int priority1 = this.GetStratagemPriority(item1.ID);
                int priority2 = this.GetStratagemPriority(item2.ID);
                // Descending priority. Stratagems with no condition function score 0, so a
                // condition returning -1 ranks below them and 1 ranks above.
                return -priority1.CompareTo(priority2);
            });
            stratagem = stratagemList[0];
            // The NPC's stratagem level is its leader's knowledge level / 100, the same scale the
            // player's choice uses.
            this.ApplyStratagem(stratagem, leader.GetKnowledgeLevel("zaxue") / 100, false);
        }
        // Runs after the two announcement lines: every enemy competitor uses the alliance's
        // medicine item, then the battle is prepared with the dispatched characters against those
        // competitors, and finally AssaultPlayer may mark a player character.
        Action action = () =>
        {
            using (ListPool<int>.Block(out var list))
            using (ListPool<int>.Block(out var list2))
            {
                list.AddRange(MapModel.Instance.mUserData.DispatchedChrIDList);
                TeamData teamData = this.mUserData.TeamDataMap[this.FightingAlliances[0]];
                // AllianceMedicineMap is read with the indexer, so every entered alliance needs an
                // entry.
                string itemID = this.mGameData.AllianceMedicineMap[teamData.AllianceID];
                foreach (var kvp in teamData.Competitors)
                {
                    CompetitorData competitorData = kvp.Value;
                    MapEntityData entity = MapEntityModel.Instance.GetEntityData(competitorData.EntityID);
                    Character character = entity.GetTarget<Character>();
                    list2.Add(character.ID);
                    var item = ItemModel.Instance.GetTempData(itemID, 1);
                    character.ApplyItemEffect(item, 1, false);
                }
                // The player's side is the full dispatched list; the enemy side is the opponent's
                // competitor character IDs, collected in the same loop that applies the medicine.
                BattleManager.Instance.TryPrepareBattle(BattleType.WulinCompetition, BattleSettings.DisallowAssist, list, list2);
                this.AssaultPlayer();
            }
        };
        var msg = PanelQuestMessage.GetQuestMessageData(QuestMessageType.Common);
        msg.OnFinish = action;
        msg.AddMessage(string.Empty, LocalizationManager.Instance.FormatTextID("1608", playerStratagem.Name));
        msg.AddMessage(string.Empty, LocalizationManager.Instance.FormatTextID("1609", allianceInfo.GetName(), stratagem.Name));
        RecordModel.Instance.ShowQuestMessage(msg);
    }

    /// <summary>
    /// Marks at most one player character with an initial modifier for this battle. Hostile
    /// relations are checked for every entered team, not only the opponent. Example: with two
    /// hostile teams the leader is marked with chance 1 - 0.8 × 0.8 = 36%.
    /// </summary>
    private void AssaultPlayer()
    {
        foreach (var kvp in this.mUserData.TeamDataMap)
        {
            // Each hostile entered alliance gives a 20% chance to mark the leader, and the first
            // hit returns. Otherwise each hateful audience member and dispatched character pair
            // adds a 20% candidate, and one is picked at random.
            if (SchoolModel.Instance.TryGetAllianceRelation(kvp.Key, out AllianceRelationForSchool relation)
                && relation.GetActualLevel() < AllianceRelationLevel.Neutral)
            {
                if(UnityEngine.Random.value < 0.2f)
                {
                    BattleManager.Instance.SetChrInitialModifier(CharacterModel.Instance.mUserData.LeaderChrID, "139");
                    return;
                }
            }
        }
        using (ListPool<int>.Block(out var list))
        {
            foreach (string entityID in this.mUserData.Audiences)
            {
                var entity = MapEntityModel.Instance.GetEntityData(entityID);
                var chr = entity?.GetTarget<Character>();
                if (chr == null)
                {
                    continue;
                }
                var socialData = SocialContactModel.Instance.GetSocialData(chr.ID);
                foreach (var chrID in MapModel.Instance.mUserData.DispatchedChrIDList)
                {
                    // A hated pair only becomes a candidate on a separate 20% roll, and a
                    // character can be added once per audience member that hates them, which
                    // raises their odds in the final pick.
                    if(socialData.GetHatred(chrID) > 0 && UnityEngine.Random.value < 0.2f)
                    {
                        list.Add(chrID);
                    }
                }
            }
            // Only one character is marked, picked uniformly from the candidate list.
            if(list.Count > 0)
            {
                BattleManager.Instance.SetChrInitialModifier(list.GetRandomValue(), "139");
            }
        }
            
    }

    /// <summary>
    /// Bracket matches and stroll challenges share BattleType.WulinCompetition; CurrentRoundType
    /// tells them apart, since challenges only come from strolls during NPC matches or free rounds.
    /// </summary>
    public void OnBattleEnd(BattleData battleData)
    {
        if (battleData.Type != BattleType.WulinCompetition)
        {
            return;
        }
        // Under PlayerFight the enemy is at index 0, because ProcessCompetiton moves "player" to
        // index 1.
        if (this.CurrentRoundType == RoundType.PlayerFight)
        {
            AllianceInfo enemyAllianceInfo = AllianceModel.Instance.GetAllianceInfo(this.FightingAlliances[0]);
            string winnerName;
            Action action;
            if (battleData.Result == BattleResult.PlayerWin)
            {
                winnerName = SchoolModel.Instance.mUserData.SchoolName;
                // The winner is promoted and scored before the message shows; NextRound runs only
                // after the player reads it.
                this.AlliancePromotion("player");
                action = () =>
                {
                    // Winning before the last round brings a new recruit, whose dialogue leads to
                    // the next round.
                    if (this.CurrentRound < MaxRound)
                    {
                        this.NewEnrollChrEvent();
                    }
                    else
                    {
                        this.NextRound();
                    }
                };
            }
            else
            {
                // On a loss the opponent is promoted, and "player" is left in neither bracket
                // list, so the player takes no further part.
                winnerName = enemyAllianceInfo.GetName();
                this.AlliancePromotion(enemyAllianceInfo.ID);
                action = () =>
                {
                    this.NextRound();
                };
            }
            var msg = PanelQuestMessage.GetQuestMessageData(QuestMessageType.Common);
            msg.OnFinish = action;
            msg.AddMessage(this.mGameData.HostEntityID, LocalizationManager.Instance.FormatTextID("1600", winnerName));
            RecordModel.Instance.ShowQuestMessage(msg);
        }
        else
        {
            // Other battles of this type outside a player match are ignored unless the last stroll
            // event was Challenge.
            if(this.CurrentEvent == CompetitionEvent.Challenge)
            {
                if (battleData.Result == BattleResult.PlayerWin)
                {
                    this.ChallengeWin(battleData);
                }
                else
                {
                    this.ChallengeLose(battleData);
                }
            }
        }
    }

    /// <summary>
    /// The recruit is created by the school model; button 0 of the following dialog enrols it and
    /// button 1 queues it for destruction, and both paths continue to NextRound after a fade.
    /// </summary>
    private void NewEnrollChrEvent()
    {
        CharacterEntity entity = SchoolModel.Instance.CreateNewEnrollChrForWulinCompetition();
        Action action = () =>
        {
            this.NewEnrollChrDialog(entity);
        };
        var msg = PanelQuestMessage.GetQuestMessageData(QuestMessageType.Common);
        msg.OnFinish = action;
        msg.AddMessage(string.Empty, LocalizationManager.Instance.FormatTextID("1711", entity.GetName()));
        string text = TextFormater.FormatDialogueText(LocalizationManager.Instance.GetText("1712"), entity.GetTarget<Character>());
        msg.AddMessage(entity.ID, text);
        RecordModel.Instance.ShowQuestMessage(msg);
    }

    private void NewEnrollChrDialog(CharacterEntity entity)
    {
        Action<int> action = (id) =>
        {
            switch (id)
            {
                case 0:
                    NewEnrollChr_Result0(entity);
                    break;
                case 1:
                    NewEnrollChr_Result1(entity);
                    break;
            }
        };
        UIManager.Instance.OpenUnique(PanelEnum.Dialog, new DialogData()
        {
            Content = LocalizationManager.Instance.FormatTextID("1713", entity.GetName(), 
                SchoolModel.Instance.mUserData.SchoolName),
            DialogID = "Competition_Enroll",
            Callback = action,
            Type = DialogType.Custom,
            ChrID = entity.TargetID
        });
        EventDispatcher.Broadcast<ulong, string, int, string>("Dialog.CreateNoTooltipButton", 0UL, "Competition_Enroll", 0, LocalizationManager.Instance.GetText("1188"));
        EventDispatcher.Broadcast<ulong, string, int, string>("Dialog.CreateNoTooltipButton", 0UL, "Competition_Enroll", 1, LocalizationManager.Instance.GetText("1189"));
    }

    /// <summary>
    /// Enrolment runs when the message finishes, and NextRound waits for the fade that follows.
    /// </summary>
    private void NewEnrollChr_Result0(CharacterEntity entity)
    {
        Action action = () =>
        {
            // EnrollChr is called with the recruit's entity ID, and a float text announces the
            // join.
            SchoolModel.Instance.EnrollChr(entity.ID, true);
            RecordModel.Instance.AddFloatText(TextFormater.FormatDialogueText(LocalizationManager.Instance.GetText(ConstText.JoinSchoolText), entity.GetTarget<Character>()));
        };
        Action action2 = () =>
        {
            NextRound();
        };
        var msg = PanelQuestMessage.GetQuestMessageData(QuestMessageType.Common);
        msg.OnFinish = action;
        msg.IsFadeOnFinish = true;
        msg.OnFadeComplete = action2;
        msg.AddMessage(string.Empty, LocalizationManager.Instance.FormatTextID("1714", entity.GetName()));
        string text = TextFormater.FormatDialogueText(LocalizationManager.Instance.GetText("1715"), entity.GetTarget<Character>());
        msg.AddMessage(entity.ID, text);
        RecordModel.Instance.ShowQuestMessage(msg);
    }

    /// <summary>
    /// The recruit is queued for destruction instead of enrolled; the bracket continues after the
    /// fade.
    /// </summary>
    private void NewEnrollChr_Result1(CharacterEntity entity)
    {
        Action action = () =>
        {
            MapEntityModel.Instance.AddToDestructionList(entity.ID, false);
        };
        Action action2 = () =>
        {
            NextRound();
        };
        var msg = PanelQuestMessage.GetQuestMessageData(QuestMessageType.Common);
        msg.OnFinish = action;
        msg.IsFadeOnFinish = true;
        msg.OnFadeComplete = action2;
        msg.AddMessage(string.Empty, LocalizationManager.Instance.FormatTextID("1716", entity.GetName()));
        string text = TextFormater.FormatDialogueText(LocalizationManager.Instance.GetText("1717"), entity.GetTarget<Character>());
        msg.AddMessage(entity.ID, text);
        RecordModel.Instance.ShowQuestMessage(msg);
    }

    /// <summary>
    /// Offered during NPC matches. Button 0 watches, buttons 1 and 2 target the team at that index
    /// in FightingAlliances, button 3 strolls. The two targeting buttons appear only at 1500
    /// prestige or more.
    /// </summary>
    private void ShowWatchBattleDialog()
    {
        AllianceInfo allianceInfo = AllianceModel.Instance.GetAllianceInfo(this.FightingAlliances[0]);
        AllianceInfo allianceInfo2 = AllianceModel.Instance.GetAllianceInfo(this.FightingAlliances[1]);
        Action<int> action = (id) =>
        {
            switch (id)
            {
                case 0:
                    WatchBattle();
                    break;
                case 1:
                    SneakAttack(0);
                    break;
                case 2:
                    SneakAttack(1);
                    break;
                case 3:
                    Stroll();
                    break;
            }
        };
        var text = LocalizationManager.Instance.GetText("1592");
        UIManager.Instance.OpenUnique(PanelEnum.Dialog, new DialogData()
        {
            Content = text,
            DialogID = "Competition_WatchBattle",
            Callback = action,
            Type = DialogType.Custom
        });
        EventDispatcher.Broadcast<ulong, string, int, string>("Dialog.CreateNoTooltipButton", 0UL, "Competition_WatchBattle", 0, LocalizationManager.Instance.GetText("1595"));
        if(SchoolModel.Instance.mUserData.Prestige >= 1500)
        {
            EventDispatcher.Broadcast<ulong, string, int, string>("Dialog.CreateNoTooltipButton", 0UL, "Competition_WatchBattle", 1, LocalizationManager.Instance.FormatTextID("1597", allianceInfo.GetName()));
            EventDispatcher.Broadcast<ulong, string, int, string>("Dialog.CreateNoTooltipButton", 0UL, "Competition_WatchBattle", 2, LocalizationManager.Instance.FormatTextID("1597", allianceInfo2.GetName()));
        }
        EventDispatcher.Broadcast<ulong, string, int, string>("Dialog.CreateNoTooltipButton", 0UL, "Competition_WatchBattle", 3, LocalizationManager.Instance.GetText("1598"));
    }

    /// <summary>
    /// A round with no match. Button 1 strolls, and because the round type is Rest, StrollEnd then
    /// calls NextRound.
    /// </summary>
    private void ProcessFreeRound()
    {
        this.CurrentRoundType = RoundType.Rest;
        Action<int> action = (id) =>
        {
            // Any id other than 1, including 0, shows two lines and moves to NextRound.
            if (id == 1)
            {
                Stroll();
                return;
            }
            Action action2 = () =>
            {
                this.NextRound();
            };
            var msg = PanelQuestMessage.GetQuestMessageData(QuestMessageType.Common);
            msg.OnFinish = action2;
            msg.AddMessage(string.Empty, LocalizationManager.Instance.GetText("1625"));
            msg.AddMessage(string.Empty, LocalizationManager.Instance.GetText("1626"));
            RecordModel.Instance.ShowQuestMessage(msg);
        };
        UIManager.Instance.OpenUnique(PanelEnum.Dialog, new DialogData()
        {
            Content = LocalizationManager.Instance.GetText("1596"),
            DialogID = "Competition_FreeRound",
            Callback = action,
            Type = DialogType.Custom
        });
        EventDispatcher.Broadcast<ulong, string, int, string>("Dialog.CreateNoTooltipButton", 0UL, "Competition_FreeRound", 0, LocalizationManager.Instance.GetText("1624"));
        EventDispatcher.Broadcast<ulong, string, int, string>("Dialog.CreateNoTooltipButton", 0UL, "Competition_FreeRound", 1, LocalizationManager.Instance.GetText("1598"));
    }

    private void CompetitionRoundEnd()
    {
        // Both lookups use the indexer; this method is reached only from NPC-match paths, where
        // neither index is "player".
        TeamData teamData0 = this.mUserData.TeamDataMap[this.FightingAlliances[0]];
        TeamData teamData1 = this.mUserData.TeamDataMap[this.FightingAlliances[1]];
        int actualPower0 = teamData0.GetActualPower();
        int actualPower1 = teamData1.GetActualPower();
        // The winner is drawn in proportion to power: with powers 300 and 100, a roll in [0, 400)
        // below 300 gives team 0 a 75% chance. Sabotage sets ChangedPower to -1000, which
        // GetActualPower clamps to 0, and a team at 0 power always loses unless both are 0. With
        // both at 0, Random.Range(0, 0) returns 0, which is not below 0, so team 1 wins.
        int powerTotal = UnityEngine.Random.Range(0, actualPower0 + actualPower1);
        int winner = powerTotal < actualPower0 ? 0 : 1;
        AllianceInfo winAlliance = AllianceModel.Instance.GetAllianceInfo(this.FightingAlliances[winner]);
        AllianceInfo loseAlliance = AllianceModel.Instance.GetAllianceInfo(this.FightingAlliances[1 - winner]);
        this.AlliancePromotion(winAlliance.ID);
        Action action = () =>
        {
            this.NextRound();
        };
        var msg = PanelQuestMessage.GetQuestMessageData(QuestMessageType.Common);
        msg.OnFinish = action;
        // The losing line is drawn at random from a fixed list of text IDs and filled with the
        // loser, then the winner.
        var text = ConstText.WulinCompetitonLoseTexts[UnityEngine.Random.Range(0, ConstText.WulinCompetitonLoseTexts.Length)];
        msg.AddMessage(string.Empty, LocalizationManager.Instance.FormatTextID(text, loseAlliance.GetName(), winAlliance.GetName()));
        msg.AddMessage(this.mGameData.HostEntityID, LocalizationManager.Instance.FormatTextID("1600", winAlliance.GetName()));
        // BetID stays 0 unless Gameble_Result placed a bet during this match, and settlement lines
        // are added only then.
        if(this.mUserData.BetID > 0)
        {
            // BetID stores the chosen index plus one, so 0 means no bet; winner is 0 or 1, so a
            // bet on index 0 is stored as 1 and matches winner + 1.
            if(this.mUserData.BetID == winner + 1)
            {
                MapEntityData entity = MapEntityModel.Instance.GetEntityByChrID(CharacterModel.Instance.mUserData.LeaderChrID);
                msg.AddMessage(entity.ID, LocalizationManager.Instance.FormatTextID("1687", winAlliance.GetName()));
                msg.AddMessage(string.Empty, LocalizationManager.Instance.GetText("1688"));
                Action<int> action1 = (step) =>
                {
                    // The payout fires when the message at index 3 is displayed, i.e. the leader's
                    // line, counting the lose text, the host line and the bet line before it;
                    // adding or removing an earlier message moves this trigger.
                    if (step == 3)
                    {
                        ItemModel.Instance.AddMoney(20000, MsgShowType.All);
                    }
                };
                msg.OnDisplayMessage = action1;
            }
            else
            {
                MapEntityData entity = MapEntityModel.Instance.GetEntityByChrID(CharacterModel.Instance.mUserData.LeaderChrID);
                msg.AddMessage(entity.ID, LocalizationManager.Instance.FormatTextID("1689", winAlliance.GetName()));
                msg.AddMessage(string.Empty, LocalizationManager.Instance.GetText("1690"));
            }
            // The bet is cleared after settlement, win or lose, so it cannot pay twice.
            this.mUserData.BetID = 0;
        }

        RecordModel.Instance.ShowQuestMessage(msg);
    }

    /// <summary>
    /// Appends the winner to this bracket round's list and counts the win in ScoreMap. Example: a
    /// team that wins three matches ends with a score of 3, which Ranking(2) and the token reward
    /// both read.
    /// </summary>
    private void AlliancePromotion(string allianceID)
    {
        this.mUserData.ScoreMap.TryGetValue(allianceID, out var originalScore);
        this.PromotionAllianceList.Add(allianceID);
        this.mUserData.ScoreMap[allianceID] = originalScore + 1;
    }

    /// <summary>
    /// Potential is granted as the message opens, not after it finishes; the match is resolved
    /// afterwards.
    /// </summary>
    private void WatchBattle()
    {
        Action action = () =>
        {
            CompetitionRoundEnd();
        };
        var msg = PanelQuestMessage.GetQuestMessageData(QuestMessageType.Common);
        msg.OnFinish = action;
        string text = LocalizationManager.Instance.GetText("1599");
        msg.AddMessage(string.Empty, text);
        RecordModel.Instance.ShowQuestMessage(msg);
        foreach (int chrID in MapModel.Instance.mUserData.DispatchedChrIDList)
        {
            Character chr = CharacterModel.Instance.GetChrByID(chrID);
            // Example: WuXing 50 gives 50 × 20 = 1000, scaled by a factor from 0.9 to 1.1 and
            // rounded up, so 900 to 1100.
            var amount = Mathf.CeilToInt(chr.GetCurrentValue(CharacterPropertyType.WuXing) * 20 * UnityEngine.Random.Range(0.9F, 1.1F));
            chr.AddPotential(amount, false);
            RecordModel.Instance.AddFloatText(LocalizationManager.Instance.FormatTextID("1550", chr.GetName(), amount.ToString()));
        }
    }

    /// <summary>
    /// Offered during an NPC match against one fighting team: the attempt either lowers that team's
    /// power for this match or costs relation with it, and the match is then resolved at once.
    /// </summary>
    private void SneakAttack(int index)
    {
        AllianceInfo allianceInfo = AllianceModel.Instance.GetAllianceInfo(this.FightingAlliances[index]);
        TeamData teamData = this.mUserData.TeamDataMap[allianceInfo.ID];
        Action action = () =>
        {
            this.CompetitionRoundEnd();
        };
        var msg = PanelQuestMessage.GetQuestMessageData(QuestMessageType.Common);
        msg.OnFinish = action;
        string text = LocalizationManager.Instance.FormatTextID("1612", allianceInfo.GetName());
        msg.AddMessage(string.Empty, text);
        int leaderRank = CharacterModel.Instance.GetLeader().GetRank();
        // Sabotage chance falls by 5% for each rank below 11 and is clamped to 10%..60%. Rank 11
        // or above gives 60%; rank 5 gives 0.6 - 6 * 0.05 = 30%; rank 1 would give 10%.
        float p = Mathf.Clamp(0.6F - (11 - leaderRank) * 0.05F, 0.1F, 0.6F);
        if (UnityEngine.Random.value < p)
        {
            text = LocalizationManager.Instance.FormatTextID("1613", allianceInfo.GetName());
            msg.AddMessage(string.Empty, text);
            // Lowers the team's power by 1000, not below 0, for the CompetitionRoundEnd queued by
            // this message.
            teamData.ChangedPower = -1000;
        }
        else
        {
            text = LocalizationManager.Instance.FormatTextID("1614", allianceInfo.GetName(), "100");
            msg.AddMessage(string.Empty, text);
            // On failure the attempt costs 100 relation with the targeted alliance, and the match
            // is decided on normal power.
            SchoolModel.Instance.ChangeAllianceRelationValue(allianceInfo.ID, 100, ValueAlterMode.Decrease, MsgShowType.None, true);
        }
        RecordModel.Instance.ShowQuestMessage(msg);
    }

    private void Stroll()
    {
        // Events are tried in random order, and the first handler returning true shows its dialog;
        // if none fire, the no-event path runs.
        this.EventFuncList.RandomSort();
        using (ListPool<string>.Block(out var textCache))
        {
            textCache.Add(LocalizationManager.Instance.GetText("1615"));
            Action action = () =>
            {
                foreach (var eventType in this.EventFuncList)
                {
                    // CurrentEvent is set before each attempt, so after success it names the event
                    // that fired; OnBattleEnd uses it to route Challenge fights.
                    this.CurrentEvent = eventType.Type;
                    if (eventType.Function.Invoke())
                    {
                        return;
                    }
                }
                StrollNoEvent();
            };
            // The event search is handed to the progress panel as its callback, so no handler runs
            // until the panel calls it.
            PanelInteractionProgress.SetArgs(2f, 1, textCache, null, action);
            UIManager.Instance.OpenUnique(PanelEnum.InteractionProgress, Array.Empty<object>());
        }
    }

    /// <summary>
    /// Shown when no event handler accepted the stroll.
    /// </summary>
    private void StrollNoEvent()
    {
        Action action = () => 
        {
            this.StrollEnd();
        };
        var msg = PanelQuestMessage.GetQuestMessageData(QuestMessageType.Common);
        msg.OnFinish = action;
        msg.AddMessage(string.Empty, LocalizationManager.Instance.GetText("1718"));
        RecordModel.Instance.ShowQuestMessage(msg);
    }

    /// <summary>
    /// Where every stroll and event ends. During an NPC match the match is still undecided, so it
    /// resolves the match; in a free round it continues to NextRound. Player matches start no
    /// stroll.
    /// </summary>
    private void StrollEnd()
    {
        if(this.CurrentRoundType == RoundType.NPCFight)
        {
            Action action1 = () =>
            {
                this.CompetitionRoundEnd();
            };
            var msg1 = PanelQuestMessage.GetQuestMessageData(QuestMessageType.Common);
            msg1.OnFinish = action1;
            msg1.AddMessage(string.Empty, LocalizationManager.Instance.GetText("1627"));
            RecordModel.Instance.ShowQuestMessage(msg1);
        }
        else
        {
            Action action = () =>
            {
                this.NextRound();
            };
            var msg = PanelQuestMessage.GetQuestMessageData(QuestMessageType.Common);
            msg.OnFinish = action;
            msg.AddMessage(string.Empty, LocalizationManager.Instance.GetText("1727"));
            RecordModel.Instance.ShowQuestMessage(msg);
        }
    }

    /// <summary>
    /// Picks two audience members from different alliances. The first valid member is marked used
    /// as soon as it is picked, so a search that finds no partner still uses it up.
    /// </summary>
    private bool Conflict()
    {
        CharacterEntity[] entities = new CharacterEntity[2];
        this.mUserData.Audiences.RandomSort();
        string allianceID = null;
        foreach (string entityID in this.mUserData.Audiences)
        {
            if (this.UnavailableEntities.Contains(entityID))
            {
                continue;
            }
            CharacterEntity entity = MapEntityModel.Instance.GetEntityData(entityID) as CharacterEntity;
            if (entity == null)
            {
                continue;
            }
            // The first audience member is taken unconditionally, and the second must belong to a
            // different alliance.
            if (entities[0] == null)
            {
                entities[0] = entity;
                this.UnavailableEntities.Add(entityID);
                allianceID = entity.GetTarget<Character>().Alliance;
                continue;
            }
            Character chr = entity.GetTarget<Character>();
            if(chr.Alliance != allianceID)
            {
                entities[1] = entity;
                this.UnavailableEntities.Add(entityID);
                break;
            }
        }
        // Returns false without opening a dialog when no such pair exists, so Stroll tries the
        // next event.
        if (entities[0] == null || entities[1] == null)
        {
            return false;
        }
        // Buttons 0 and 1 side with the first or second member, 2 runs the item scuffle, 3 the
        // contact-level outcome and 4 a single message.
        Action<int> callback = (id) =>
        {
            switch (id)
            {
                case 0:
                    Conflict_Result0(entities);
                    break;
                case 1:
                    Conflict_Result1(entities);
                    break;
                case 2:
                    Conflict_Result2(entities);
                    break;
                case 3:
                    Conflict_Result3(entities);
                    break;
                case 4:
                    Conflict_Result4(entities);
                    break;
            }
        };
        var content = LocalizationManager.Instance.FormatTextID("1616", entities[0].GetName(), entities[1].GetName());
        UIManager.Instance.OpenUnique(PanelEnum.Dialog, new DialogData()
        {
            Content = content,
            ChrID = entities[0].TargetID,
            SecondChrID = entities[1].TargetID,
            DialogID = "Competition_Conflict",
            Callback = callback,
            Type = DialogType.Custom
        });
        EventDispatcher.Broadcast<ulong, string, int, string>("Dialog.CreateNoTooltipButton", 0UL, "Competition_Conflict", 0, LocalizationManager.Instance.FormatTextID("1617", entities[0].GetName()));
        EventDispatcher.Broadcast<ulong, string, int, string>("Dialog.CreateNoTooltipButton", 0UL, "Competition_Conflict", 1, LocalizationManager.Instance.FormatTextID("1617", entities[1].GetName()));
        EventDispatcher.Broadcast<ulong, string, int, string>("Dialog.CreateNoTooltipButton", 0UL, "Competition_Conflict", 2, LocalizationManager.Instance.GetText("1618"));
        EventDispatcher.Broadcast<ulong, string, int, string>("Dialog.CreateNoTooltipButton", 0UL, "Competition_Conflict", 3, LocalizationManager.Instance.GetText("1619"));
        EventDispatcher.Broadcast<ulong, string, int, string>("Dialog.CreateNoTooltipButton", 0UL, "Competition_Conflict", 4, LocalizationManager.Instance.GetText("1621"));
        return true;
    }

    /// <summary>
    /// Siding with the first member: they gain 30000 impression of the leader, the other loses
    /// 30000, their family alliances move by +30 and -30, and the two gain 5 hatred toward each
    /// other with a social record. Conflict_Result1 is the mirror image.
    /// </summary>
    private void Conflict_Result0(CharacterEntity[] entities)
    {
        Action action = () =>
        {
            this.StrollEnd();
        };
        var msg = PanelQuestMessage.GetQuestMessageData(QuestMessageType.Common);
        msg.OnFinish = action;
        msg.AddMessage(string.Empty, LocalizationManager.Instance.FormatTextID("1623", entities[0].GetName(), entities[1].GetName()));
        string text = TextFormater.FormatDialogueText(LocalizationManager.Instance.GetText("1628"),
            entities[0].GetTarget<Character>(), CharacterModel.Instance.GetLeader());
        msg.AddMessage(entities[0].ID, text);
        msg.AddMessage(string.Empty, LocalizationManager.Instance.FormatTextID("1629", entities[0].GetName()));
        RecordModel.Instance.ShowQuestMessage(msg);
        entities[0].ChangeImpressionOfLeader(30000, false, MsgShowType.FloatText);
        entities[1].ChangeImpressionOfLeader(-30000, false, MsgShowType.FloatText);
        AllianceInfo allianceInfo = AllianceModel.Instance.GetAllianceInfo(entities[0].GetTarget<Character>().Alliance);
        if(allianceInfo != null && allianceInfo.IsFamily)
        {
            SchoolModel.Instance.ChangeAllianceRelationValue(allianceInfo.ID, 30, ValueAlterMode.Increase, MsgShowType.FloatText, true);
        }
        allianceInfo = AllianceModel.Instance.GetAllianceInfo(entities[1].GetTarget<Character>().Alliance);
        if (allianceInfo != null && allianceInfo.IsFamily)
        {
            SchoolModel.Instance.ChangeAllianceRelationValue(allianceInfo.ID, -30, ValueAlterMode.Decrease, MsgShowType.FloatText, true);
        }
        MapInfo mapInfo = MapModel.Instance.GetMapInfo(this.mGameData.CompetitionMapID);
        var socialData = SocialContactModel.Instance.GetSocialData(entities[0].TargetID);
        socialData.ChangeHatred(entities[1].TargetID, 5, 0f);
        socialData.AddRecord("60048", mapInfo.GetName(), string.Empty, entities[1].GetName());
        socialData = SocialContactModel.Instance.GetSocialData(entities[1].TargetID);
        socialData.ChangeHatred(entities[0].TargetID, 5, 0f);
        socialData.AddRecord("60048", mapInfo.GetName(), string.Empty, entities[0].GetName());
    }

    private void Conflict_Result1(CharacterEntity[] entities)
    {
        Action action = () =>
        {
            this.StrollEnd();
        };
        var msg = PanelQuestMessage.GetQuestMessageData(QuestMessageType.Common);
        msg.OnFinish = action;
        msg.AddMessage(string.Empty, LocalizationManager.Instance.FormatTextID("1623", entities[1].GetName(), entities[0].GetName()));
        string text = TextFormater.FormatDialogueText(LocalizationManager.Instance.GetText("1628"),
            entities[1].GetTarget<Character>(), CharacterModel.Instance.GetLeader());
        msg.AddMessage(entities[1].ID, text);
        msg.AddMessage(string.Empty, LocalizationManager.Instance.FormatTextID("1629", entities[1].GetName()));
        RecordModel.Instance.ShowQuestMessage(msg);
        entities[1].ChangeImpressionOfLeader(30000, false, MsgShowType.FloatText);
        entities[0].ChangeImpressionOfLeader(-30000, false, MsgShowType.FloatText);
        AllianceInfo allianceInfo = AllianceModel.Instance.GetAllianceInfo(entities[1].GetTarget<Character>().Alliance);
        if (allianceInfo != null && allianceInfo.IsFamily)
        {
            SchoolModel.Instance.ChangeAllianceRelationValue(allianceInfo.ID, 30, ValueAlterMode.Increase, MsgShowType.FloatText, true);
        }
        allianceInfo = AllianceModel.Instance.GetAllianceInfo(entities[0].GetTarget<Character>().Alliance);
        if (allianceInfo != null && allianceInfo.IsFamily)
        {
            SchoolModel.Instance.ChangeAllianceRelationValue(allianceInfo.ID, -30, ValueAlterMode.Decrease, MsgShowType.FloatText, true);
        }
        MapInfo mapInfo = MapModel.Instance.GetMapInfo(this.mGameData.CompetitionMapID);
        var socialData = SocialContactModel.Instance.GetSocialData(entities[0].TargetID);
        socialData.ChangeHatred(entities[1].TargetID, 5, 0f);
        socialData.AddRecord("60048", mapInfo.GetName(), string.Empty, entities[1].GetName());
        socialData = SocialContactModel.Instance.GetSocialData(entities[1].TargetID);
        socialData.ChangeHatred(entities[0].TargetID, 5, 0f);
        socialData.AddRecord("60048", mapInfo.GetName(), string.Empty, entities[0].GetName());
    }

    /// <summary>
    /// Gives the player one item from the quarrelling pair. Candidates come from both backpacks,
    /// the drawn item is removed from its owner now, and the player receives it when the message
    /// finishes.
    /// </summary>
    private void Conflict_Result2(CharacterEntity[] entities)
    {
        ItemData itemData;
        CharacterEntity owner = null;
        using (ListPool<int>.Block(out var itemList))
        {
            foreach (var entity in entities)
            {
                var totalItemList = entity.GetBackpackList(true);
                if (totalItemList == null)
                {
                    continue;
                }
                foreach (var itemID in totalItemList)
                {
                    var data = ItemModel.Instance.GetItemDataByID(itemID);
                    if (!ItemModel.Instance.TryGetItemInfo(data?.InfoID, out var info))
                    {
                        continue;
                    }
                    // Only items of grade 3 or below, and not of type 6, can be dropped in the
                    // scuffle.
                    if (info.Grade > 3 || info.Type == 6)
                    {
                        continue;
                    }
                    itemList.Add(itemID);
                }
            }
            if (itemList.Count > 0)
            {
                itemData = ItemModel.Instance.GetItemDataByID(itemList.GetRandomValue());
                foreach (var entity in entities)
                {
                    var list = entity.GetBackpackList(true);
                    // The chosen ID is removed from whichever of the two backpacks holds it, so
                    // owner is that entity. The item is only added to the player's inventory
                    // later, when the message finishes.
                    if(list != null && list.Remove(itemData.ID))
                    {
                        owner = entity;
                        break;
                    }
                }
            }
            else
            {
                // Fallback when neither side holds a qualifying item: 400..1000 money, attributed
                // to the first entity.
                itemData = ItemModel.Instance.GetTempData(ItemModel.Instance.mGameData.MoneyID, UnityEngine.Random.Range(400, 1001));
                owner = entities[0];
            }
        }
        // The item reaches the player only after the message finishes, and then the match or round
        // continues.
        Action action = () =>
        {
            ItemModel.Instance.Inventory.AddItem(InventoryType.Backpack, itemData, itemData.Amount, MsgShowType.All);
            this.StrollEnd();
        };
        var msg = PanelQuestMessage.GetQuestMessageData(QuestMessageType.Common);
        msg.OnFinish = action;
        msg.AddMessage(string.Empty, LocalizationManager.Instance.GetText("1632"));
        msg.AddMessage(string.Empty, LocalizationManager.Instance.FormatTextID("1633", owner.GetName(), itemData.GetFullName()));
        RecordModel.Instance.ShowQuestMessage(msg);

        Character leader = CharacterModel.Instance.GetLeader();
        // The leader's moral drops by 10 at once, and both members gain HatredForHitting toward
        // each other.
        leader.ChangeMoral(-10, true, MsgShowType.FloatText);
        MapInfo mapInfo = MapModel.Instance.GetMapInfo(this.mGameData.CompetitionMapID);
        var socialData = SocialContactModel.Instance.GetSocialData(entities[0].TargetID);
        socialData.ChangeHatred(entities[1].TargetID, MapEntityModel.Instance.mGameData.HatredForHitting, 0f);
        socialData.AddRecord("60048", mapInfo.GetName(), string.Empty, entities[1].GetName());
        socialData = SocialContactModel.Instance.GetSocialData(entities[1].TargetID);
        socialData.ChangeHatred(entities[0].TargetID, MapEntityModel.Instance.mGameData.HatredForHitting, 0f);
        socialData.AddRecord("60048", mapInfo.GetName(), string.Empty, entities[0].GetName());
    }

    /// <summary>
    /// The outcome depends on the leader's contact knowledge, read once so the message and the
    /// effects agree. Below 200 both members lose 25000 impression and gain mutual hatred; from 200
    /// to 349 they gain 10000 each with hatred; at 350 or more they gain 15000 with no hatred.
    /// </summary>
    private void Conflict_Result3(CharacterEntity[] entities)
    {
        Character leader = CharacterModel.Instance.GetLeader();
        var entity = MapEntityModel.Instance.GetEntityByChrID(leader.ID);
        int contactLevel = leader.GetKnowledgeLevel("contact");
        Action action = () =>
        {
            // This branch mirrors the message branch chosen before the queue was shown.
            if (contactLevel < 200)
            {
                MapInfo mapInfo = MapModel.Instance.GetMapInfo(this.mGameData.CompetitionMapID);
                var socialData = SocialContactModel.Instance.GetSocialData(entities[0].TargetID);
                socialData.ChangeHatred(entities[1].TargetID, 5, 0f);
                socialData.AddRecord("60048", mapInfo.GetName(), string.Empty, entities[1].GetName());
                socialData = SocialContactModel.Instance.GetSocialData(entities[1].TargetID);
                socialData.ChangeHatred(entities[0].TargetID, 5, 0f);
                socialData.AddRecord("60048", mapInfo.GetName(), string.Empty, entities[0].GetName());
                entities[1].ChangeImpressionOfLeader(-25000, false, MsgShowType.FloatText);
                entities[0].ChangeImpressionOfLeader(-25000, false, MsgShowType.FloatText);
            }
            else if (contactLevel < 350)
            {
                MapInfo mapInfo = MapModel.Instance.GetMapInfo(this.mGameData.CompetitionMapID);
                var socialData = SocialContactModel.Instance.GetSocialData(entities[0].TargetID);
                socialData.ChangeHatred(entities[1].TargetID, 5, 0f);
                socialData.AddRecord("60048", mapInfo.GetName(), string.Empty, entities[1].GetName());
                socialData = SocialContactModel.Instance.GetSocialData(entities[1].TargetID);
                socialData.ChangeHatred(entities[0].TargetID, 5, 0f);
                socialData.AddRecord("60048", mapInfo.GetName(), string.Empty, entities[0].GetName());
                entities[1].ChangeImpressionOfLeader(10000, false, MsgShowType.FloatText);
                entities[0].ChangeImpressionOfLeader(10000, false, MsgShowType.FloatText);
            }
            else
            {
                entities[1].ChangeImpressionOfLeader(15000, false, MsgShowType.FloatText);
                entities[0].ChangeImpressionOfLeader(15000, false, MsgShowType.FloatText);
            }
            this.StrollEnd();
        };
        var msg = PanelQuestMessage.GetQuestMessageData(QuestMessageType.Common);
        msg.OnFinish = action;
        msg.AddMessage(entity.ID, LocalizationManager.Instance.GetText("1637"));
        if (contactLevel < 200)
        {
            msg.AddMessage(string.Empty, LocalizationManager.Instance.GetText("1634"));
        }
        else if (contactLevel < 350)
        {
            msg.AddMessage(string.Empty, LocalizationManager.Instance.GetText("1635"));
        }
        else
        {
            msg.AddMessage(string.Empty, LocalizationManager.Instance.GetText("1636"));
        }
        RecordModel.Instance.ShowQuestMessage(msg);
        // Moral rises by 10 immediately, whatever the contact level; the impression and hatred
        // effects wait until the message finishes.
        leader.ChangeMoral(10, true, MsgShowType.FloatText);
    }

    /// <summary>
    /// Only a message; no values change, and the flow continues through StrollEnd.
    /// </summary>
    private void Conflict_Result4(CharacterEntity[] entities)
    {
        Action action = () =>
        {
            this.StrollEnd();
        };
        var msg = PanelQuestMessage.GetQuestMessageData(QuestMessageType.Common);
        msg.OnFinish = action;
        msg.AddMessage(string.Empty, LocalizationManager.Instance.GetText("1631"));
        RecordModel.Instance.ShowQuestMessage(msg);
    }

    /// <summary>
    /// Runs only during an NPC match. It picks one of the two fighting teams as target and a
    /// spectator from another alliance, marks that spectator used, and opens a two-button dialog.
    /// </summary>
    private bool PlotInSecret()
    {
        if(this.CurrentRoundType != RoundType.NPCFight)
        {
            return false;
        }
        // The target team is one of the two fighters, and the schemer must come from another
        // alliance.
        AllianceInfo selectedAlliance = AllianceModel.Instance.GetAllianceInfo(this.FightingAlliances.GetRandomValue());
        CharacterEntity selectedEntity = null;
        this.mUserData.Audiences.RandomSort();
        foreach (string entityID in this.mUserData.Audiences)
        {
            if (this.UnavailableEntities.Contains(entityID))
            {
                continue;
            }
            CharacterEntity entity = MapEntityModel.Instance.GetEntityData(entityID) as CharacterEntity;
            if (entity == null)
            {
                continue;
            }
            Character chr = CharacterModel.Instance.GetChrByID(entity.TargetID);
            if(chr.Alliance != selectedAlliance.ID)
            {
                selectedEntity = entity;
                this.UnavailableEntities.Add(entityID);
                break;
            }
        }
        if(selectedEntity == null)
        {
            return false;
        }
        // Button 0 shows one line and opens the four-option dialog; any other button ends the
        // stroll.
        Action<int> callback = (id) =>
        {
            if(id == 0)
            {
                Action action = () =>
                {
                    PlotInSecretDialog(selectedEntity, selectedAlliance);
                };
                var msg = PanelQuestMessage.GetQuestMessageData(QuestMessageType.Common);
                msg.OnFinish = action;
                msg.AddMessage(string.Empty, LocalizationManager.Instance.GetText("1641"));
                RecordModel.Instance.ShowQuestMessage(msg);
                return;
            }
            StrollEnd();
        };
        string text = LocalizationManager.Instance.GetText("1638");
        UIManager.Instance.OpenUnique(PanelEnum.Dialog, new DialogData()
        {
            Content = text,
            DialogID = "Competition_PlotInSecret",
            Callback = callback,
            Type = DialogType.Custom
        });
        EventDispatcher.Broadcast<ulong, string, int, string>("Dialog.CreateNoTooltipButton", 0UL, "Competition_PlotInSecret", 0, LocalizationManager.Instance.GetText("1639"));
        EventDispatcher.Broadcast<ulong, string, int, string>("Dialog.CreateNoTooltipButton", 0UL, "Competition_PlotInSecret", 1, LocalizationManager.Instance.GetText("1640"));
        return true;
    }

    /// <summary>
    /// Four responses, each handled by one PlotInSecret_Result method with the same spectator and
    /// target team.
    /// </summary>
    private void PlotInSecretDialog(CharacterEntity selectedEntity, AllianceInfo selectedAlliance)
    {
        Action<int> callback = (id) =>
        {
            switch (id)
            {
                case 0:
                    PlotInSecret_Result0(selectedEntity, selectedAlliance);
                    break;
                case 1:
                    PlotInSecret_Result1(selectedEntity, selectedAlliance);
                    break;
                case 2:
                    PlotInSecret_Result2(selectedEntity, selectedAlliance);
                    break;
                case 3:
                    PlotInSecret_Result3(selectedEntity, selectedAlliance);
                    break;
            }
        };
        string text = LocalizationManager.Instance.FormatTextID("1642", selectedAlliance.GetName());
        UIManager.Instance.OpenUnique(PanelEnum.Dialog, new DialogData()
        {
            Content = text,
            DialogID = "Competition_PlotInSecret",
            Callback = callback,
            ChrID = selectedEntity.TargetID,
            Type = DialogType.Custom
        });
        EventDispatcher.Broadcast<ulong, string, int, string>("Dialog.CreateNoTooltipButton", 0UL, "Competition_PlotInSecret", 0, LocalizationManager.Instance.GetText("1643"));
        EventDispatcher.Broadcast<ulong, string, int, string>("Dialog.CreateNoTooltipButton", 0UL, "Competition_PlotInSecret", 1, LocalizationManager.Instance.GetText("1644"));
        EventDispatcher.Broadcast<ulong, string, int, string>("Dialog.CreateNoTooltipButton", 0UL, "Competition_PlotInSecret", 2, LocalizationManager.Instance.GetText("1645"));
        EventDispatcher.Broadcast<ulong, string, int, string>("Dialog.CreateNoTooltipButton", 0UL, "Competition_PlotInSecret", 3, LocalizationManager.Instance.GetText("1646"));
    }

    /// <summary>
    /// Leader moral rises by 10 either way. On success the spectator's impression rises by 30000
    /// and a family alliance gains 30 relation; otherwise the targeted team is sabotaged for this
    /// match.
    /// </summary>
    private void PlotInSecret_Result0(CharacterEntity selectedEntity, AllianceInfo selectedAlliance)
    {
        Character leader = CharacterModel.Instance.GetLeader();
        var entity = MapEntityModel.Instance.GetEntityByChrID(leader.ID);
        int contactLevel = leader.GetKnowledgeLevel("contact");
        // Success is decided before the message is queued, so the lines and the effects match.
        bool success = false;
        Action action = () =>
        {
            StrollEnd();
        };
        var msg = PanelQuestMessage.GetQuestMessageData(QuestMessageType.Common);
        msg.OnFinish = action;
        msg.AddMessage(entity.ID, LocalizationManager.Instance.GetText("1647"));
        // d20 roll plus contact level / 100 must reach 12. Contact level 300 adds 3, so a roll of
        // 9 or more succeeds, 12 of 20 outcomes (60%).
        if (UnityEngine.Random.Range(1, 21) + contactLevel / 100 >= 12)
        {
            success = true;
            msg.AddMessage(string.Empty, LocalizationManager.Instance.FormatTextID("1650", selectedEntity.GetName()));
            msg.AddMessage(selectedEntity.ID, TextFormater.FormatDialogueText(LocalizationManager.Instance.GetText("1651"), selectedEntity.GetTarget<Character>(), leader));
        }
        else
        {
            msg.AddMessage(string.Empty, LocalizationManager.Instance.FormatTextID("1648", selectedEntity.GetName()));
            msg.AddMessage(string.Empty, LocalizationManager.Instance.GetText("1649"));
            msg.AddMessage(string.Empty, LocalizationManager.Instance.FormatTextID("1652", selectedEntity.GetName(), selectedAlliance.GetName()));
        }
        RecordModel.Instance.ShowQuestMessage(msg);
        leader.ChangeMoral(10, true, MsgShowType.FloatText);

        if (success)
        {
            selectedEntity.ChangeImpressionOfLeader(30000, false, MsgShowType.FloatText);
            AllianceInfo allianceInfo = AllianceModel.Instance.GetAllianceInfo(selectedEntity.GetTarget<Character>().Alliance);
            if (allianceInfo != null && allianceInfo.IsFamily)
            {
                SchoolModel.Instance.ChangeAllianceRelationValue(allianceInfo.ID, 30, ValueAlterMode.Increase, MsgShowType.FloatText, true);
            }
        }
        else
        {
            TeamData teamData = this.mUserData.TeamDataMap[selectedAlliance.ID];
            teamData.ChangedPower = -1000;
        }
    }

    /// <summary>
    /// Adds 35 hatred from the spectator toward the player's leader and raises relation with the
    /// targeted alliance by 50, with no sabotage.
    /// </summary>
    private void PlotInSecret_Result1(CharacterEntity selectedEntity, AllianceInfo selectedAlliance)
    {
        Action action = () =>
        {
            StrollEnd();
        };
        var msg = PanelQuestMessage.GetQuestMessageData(QuestMessageType.Common);
        msg.OnFinish = action;
        msg.AddMessage(string.Empty, LocalizationManager.Instance.FormatTextID("1653", selectedEntity.GetName()));
        msg.AddMessage(selectedEntity.ID, LocalizationManager.Instance.GetText("1654"));
        msg.AddMessage(string.Empty, LocalizationManager.Instance.FormatTextID("1655", selectedEntity.GetName()));
        RecordModel.Instance.ShowQuestMessage(msg);
        SocialContactModel.Instance.ChangeHatred(selectedEntity.TargetID, CharacterModel.Instance.mUserData.LeaderChrID, 35, 0f);
        RecordModel.Instance.AddFloatText(LocalizationManager.Instance.FormatTextID("1656", selectedEntity.GetName(), "35"));
        SchoolModel.Instance.ChangeAllianceRelationValue(selectedAlliance.ID, 50, ValueAlterMode.Increase, MsgShowType.FloatText, true);
    }

    /// <summary>
    /// A 50% chance to sabotage the targeted team; the spectator's impression of the leader rises
    /// by 15000 either way.
    /// </summary>
    private void PlotInSecret_Result2(CharacterEntity selectedEntity, AllianceInfo selectedAlliance)
    {
        Character leader = CharacterModel.Instance.GetLeader();
        var entity = MapEntityModel.Instance.GetEntityByChrID(leader.ID);
        Action action = () =>
        {
            StrollEnd();
        };
        var msg = PanelQuestMessage.GetQuestMessageData(QuestMessageType.Common);
        msg.OnFinish = action;
        msg.AddMessage(entity.ID, LocalizationManager.Instance.GetText("1657"));
        msg.AddMessage(selectedEntity.ID, LocalizationManager.Instance.GetText("1658"));
        // The roll picks between the sabotage line and the other outcome line.
        if (UnityEngine.Random.value < 0.5F)
        {
            msg.AddMessage(string.Empty, LocalizationManager.Instance.FormatTextID("1652", selectedEntity.GetName(), selectedAlliance.GetName()));
            TeamData teamData = this.mUserData.TeamDataMap[selectedAlliance.ID];
            teamData.ChangedPower = -1000;
        }
        else
        {
            msg.AddMessage(string.Empty, LocalizationManager.Instance.FormatTextID("1659", selectedEntity.GetName(), selectedAlliance.GetName()));
        }
        RecordModel.Instance.ShowQuestMessage(msg);
        selectedEntity.ChangeImpressionOfLeader(15000, false, MsgShowType.FloatText);
    }

    private void PlotInSecret_Result3(CharacterEntity selectedEntity, AllianceInfo selectedAlliance)
    {
        Character leader = CharacterModel.Instance.GetLeader();
        var entity = MapEntityModel.Instance.GetEntityByChrID(leader.ID);
        // Random.Range's integer upper bound is exclusive, so the base is 800..1200 per rank; at
        // rank 3 the bribe is 2400..3600 money.
        int amount = UnityEngine.Random.Range(800, 1201) * leader.GetRank();
        ItemData money = ItemModel.Instance.GetTempData(ItemModel.Instance.mGameData.MoneyID, amount);
        Action<int> action1 = (step) =>
        {
            // The money is added as message index 1 is shown, the line naming the sum; reordering
            // the messages moves the payout.
            if (step == 1)
            {
                ItemModel.Instance.Inventory.AddItem(InventoryType.Backpack, money, money.Amount, MsgShowType.All);
            }
        };
        Action action = () =>
        {
            StrollEnd();
        };
        var msg = PanelQuestMessage.GetQuestMessageData(QuestMessageType.Common);
        msg.OnFinish = action;
        msg.OnDisplayMessage = action1;
        msg.AddMessage(entity.ID, LocalizationManager.Instance.GetText("1660"));
        msg.AddMessage(string.Empty, LocalizationManager.Instance.FormatTextID("1661", selectedEntity.GetName(), money.GetFullName()));
        msg.AddMessage(selectedEntity.ID, LocalizationManager.Instance.GetText("1662"));
        if (UnityEngine.Random.value < 0.5F)
        {
            msg.AddMessage(string.Empty, LocalizationManager.Instance.FormatTextID("1652", selectedEntity.GetName(), selectedAlliance.GetName()));
            TeamData teamData = this.mUserData.TeamDataMap[selectedAlliance.ID];
            teamData.ChangedPower = -1000;
        }
        else
        {
            msg.AddMessage(string.Empty, LocalizationManager.Instance.FormatTextID("1659", selectedEntity.GetName(), selectedAlliance.GetName()));
        }
        RecordModel.Instance.ShowQuestMessage(msg);
        // Leader moral falls by 10 whatever the roll gives.
        leader.ChangeMoral(-10, true, MsgShowType.FloatText);
    }

    /// <summary>
    /// Picks a leader of a team outside the current match and not met before, then raises their
    /// impression by 20000 and relation by 30. Returns false when no such leader remains.
    /// </summary>
    private bool MeetMaster()
    {
        using (ListPool<CharacterEntity>.Block(out var leaderDataCache))
        {
            foreach (var kvp in this.mUserData.TeamDataMap)
            {
                // Only leaders of teams not in the current fight can be met, and each at most once
                // through UnavailableEntities.
                if (this.FightingAlliances.Contains(kvp.Key))
                {
                    continue;
                }
                AllianceData allianceData = AllianceModel.Instance.GetAllianceData(kvp.Key);
                if (this.UnavailableEntities.Contains(allianceData.LeaderEntityID))
                {
                    continue;
                }
                leaderDataCache.Add(MapEntityModel.Instance.GetEntityData(allianceData.LeaderEntityID) as CharacterEntity);
            }
            if(leaderDataCache.Count == 0)
            {
                return false;
            }
            // The chosen leader is marked used so later MeetMaster calls skip them.
            CharacterEntity selectedEntity = leaderDataCache.GetRandomValue();
            this.UnavailableEntities.Add(selectedEntity.ID);
            AllianceInfo selectedAlliance = AllianceModel.Instance.GetAllianceInfo(selectedEntity.GetTarget<Character>().Alliance);
            string text;
            // A failed relation lookup falls to the second line, as do relations better than
            // neutral.
            if (SchoolModel.Instance.TryGetAllianceRelation(selectedAlliance.ID, out var relaion) && relaion.GetActualLevel() <= AllianceRelationLevel.Neutral)
            {
                text = LocalizationManager.Instance.FormatTextID("1664", selectedAlliance.GetName());
            }
            else
            {
                text = LocalizationManager.Instance.FormatTextID("1665", selectedAlliance.GetName());
            }
            Action action = () =>
            {
                StrollEnd();
            };
            var msg = PanelQuestMessage.GetQuestMessageData(QuestMessageType.Common);
            msg.OnFinish = action;
            msg.AddMessage(string.Empty, text);
            RecordModel.Instance.ShowQuestMessage(msg);
            // Impression and relation rise whichever line was chosen.
            selectedEntity.ChangeImpressionOfLeader(20000, true, MsgShowType.FloatText);
            SchoolModel.Instance.ChangeAllianceRelationValue(selectedAlliance.ID, 30, ValueAlterMode.Increase, MsgShowType.FloatText, false);
            return true;
        }
    }

    /// <summary>
    /// Needs 1500 prestige and an unused spectator. A random item is taken out of that spectator's
    /// backpack right away; with no item, a money stack is created instead. The three results
    /// decide where the item ends up.
    /// </summary>
    private bool LostItem()
    {
        if(SchoolModel.Instance.mUserData.Prestige < 1500)
        {
            return false;
        }
        this.mUserData.Audiences.RandomSort();
        CharacterEntity selectedEntity = null;
        foreach (string entityID in this.mUserData.Audiences)
        {
            if (this.UnavailableEntities.Contains(entityID))
            {
                continue;
            }
            CharacterEntity entity = MapEntityModel.Instance.GetEntityData(entityID) as CharacterEntity;
            if (entity == null)
            {
                continue;
            }
            selectedEntity = entity;
            this.UnavailableEntities.Add(entityID);
            break;
        }
        if(selectedEntity == null)
        {
            return false;
        }
        ItemData lostItem = null;
        var itemIDList = selectedEntity.GetBackpackList(true);
        if (itemIDList != null)
        {
            // The backpack list is shuffled in place, and the first ID with item data is taken.
            itemIDList.RandomSort();
            for(int index = 0; index < itemIDList.Count; index++)
            {
                ItemData itemData = ItemModel.Instance.GetItemDataByID(itemIDList[index]);
                if(itemData == null)
                {
                    continue;
                }
                lostItem = itemData;
                // The ID is removed from the list returned by GetBackpackList(true); the result
                // handlers then place the item.
                itemIDList.RemoveAt(index);
                break;
            }
        }
        if(lostItem == null)
        {
            // Range(8, 16) yields 8..15, so the fallback money is 800..1500 in steps of 100.
            lostItem = ItemModel.Instance.GetTempData(ItemModel.Instance.mGameData.MoneyID, UnityEngine.Random.Range(8, 16) * 100);
        }
        Action<int> callback = (id) =>
        {
            switch (id)
            {
                case 0:
                    LostItem_Result0(selectedEntity, lostItem);
                    break;
                case 1:
                    LostItem_Result1(selectedEntity, lostItem);
                    break;
                case 2:
                    LostItem_Result2(selectedEntity, lostItem);
                    break;
            }
        };
        var content = LocalizationManager.Instance.FormatTextID("1673", lostItem.GetFullName());
        UIManager.Instance.OpenUnique(PanelEnum.Dialog, new DialogData()
        {
            Content = content,
            DialogID = "Competition_LostItem",
            Callback = callback,
            ChrID = selectedEntity.TargetID,
            Type = DialogType.Custom
        });
        EventDispatcher.Broadcast<ulong, string, int, string>("Dialog.CreateNoTooltipButton", 0UL, "Competition_LostItem", 0, LocalizationManager.Instance.GetText("1674"));
        EventDispatcher.Broadcast<ulong, string, int, string>("Dialog.CreateNoTooltipButton", 0UL, "Competition_LostItem", 1, LocalizationManager.Instance.GetText("1675"));
        EventDispatcher.Broadcast<ulong, string, int, string>("Dialog.CreateNoTooltipButton", 0UL, "Competition_LostItem", 2, LocalizationManager.Instance.GetText("1676"));
        return true;
    }

    /// <summary>
    /// Returns the item to the spectator: moral +10 and impression +20000.
    /// </summary>
    private void LostItem_Result0(CharacterEntity selectedEntity, ItemData itemData)
    {
        Action action = () =>
        {
            StrollEnd();
        };
        var msg = PanelQuestMessage.GetQuestMessageData(QuestMessageType.Common);
        msg.OnFinish = action;
        msg.AddMessage(string.Empty, LocalizationManager.Instance.FormatTextID("1677", itemData.GetName(), selectedEntity.GetName()));
        RecordModel.Instance.ShowQuestMessage(msg);
        Character leader = CharacterModel.Instance.GetLeader();
        leader.ChangeMoral(10, true, MsgShowType.FloatText);
        selectedEntity.ChangeImpressionOfLeader(20000, true, MsgShowType.FloatText);
        List<int> list = selectedEntity.GetBackpackList(false);
        // MoveItem places the item in the spectator's backpack list from GetBackpackList(false).
        ItemModel.Instance.MoveItem(itemData, itemData.Amount, null, list, true);
    }

    private void LostItem_Result1(CharacterEntity selectedEntity, ItemData itemData)
    {
        // A 45% chance the player keeps the item; otherwise it goes back to the spectator. Moral
        // falls by 10 in both cases.
        bool inBag = UnityEngine.Random.value < 0.45F;
        Action action = () =>
        {
            StrollEnd();
        };
        var msg = PanelQuestMessage.GetQuestMessageData(QuestMessageType.Common);
        msg.OnFinish = action;
        if (inBag)
        {
            msg.AddMessage(string.Empty, LocalizationManager.Instance.FormatTextID("1678", itemData.GetName()));
        }
        else
        {
            msg.AddMessage(string.Empty, LocalizationManager.Instance.FormatTextID("1679", selectedEntity.GetName(), itemData.GetName()));
        }
        RecordModel.Instance.ShowQuestMessage(msg);
        Character leader = CharacterModel.Instance.GetLeader();
        leader.ChangeMoral(-10, true, MsgShowType.FloatText);

        if (inBag)
        {
            ItemModel.Instance.Inventory.AddItem(InventoryType.Backpack, itemData, itemData.Amount, MsgShowType.All);
        }
        else
        {
            List<int> list = selectedEntity.GetBackpackList(false);
            ItemModel.Instance.MoveItem(itemData, itemData.Amount, null, list, true);
        }
    }

    /// <summary>
    /// The item is moved into the backpack of the first other spectator found in the audience list,
    /// not returned to its owner.
    /// </summary>
    private void LostItem_Result2(CharacterEntity selectedEntity, ItemData itemData)
    {
        Action action = () =>
        {
            StrollEnd();
        };
        var msg = PanelQuestMessage.GetQuestMessageData(QuestMessageType.Common);
        msg.OnFinish = action;
        msg.AddMessage(string.Empty, LocalizationManager.Instance.FormatTextID("1680", itemData.GetName()));
        RecordModel.Instance.ShowQuestMessage(msg);
        foreach (string entityID in this.mUserData.Audiences)
        {
            if(entityID == selectedEntity.ID)
            {
                continue;
            }
            CharacterEntity character = MapEntityModel.Instance.GetEntityData(entityID) as CharacterEntity;
            if(character != null)
            {
                List<int> list = character.GetBackpackList(false);
                ItemModel.Instance.MoveItem(itemData, itemData.Amount, null, list, true);
                break;
            }
        }
    }

    /// <summary>
    /// Needs 1500 prestige and an NPC match. Buttons 0 and 1 bet on the team at that index; button
    /// 2 declines, and StrollEnd resolves the match without a bet.
    /// </summary>
    private bool Gamble()
    {
        if (SchoolModel.Instance.mUserData.Prestige < 1500)
        {
            return false;
        }
        if (this.CurrentRoundType != RoundType.NPCFight)
        {
            return false;
        }
        // The previous bet is cleared, so a stroll that offers gambling without a wager never
        // settles a stale bet.
        this.mUserData.BetID = 0;
        AllianceInfo allianceInfo = AllianceModel.Instance.GetAllianceInfo(this.FightingAlliances[0]);
        AllianceInfo allianceInfo2 = AllianceModel.Instance.GetAllianceInfo(this.FightingAlliances[1]);
        Action<int> action = (id) =>
        {
            switch (id)
            {
                case 0:
                    Gameble_Result(0);
                    break;
                case 1:
                    Gameble_Result(1);
                    break;
                case 2:
                    StrollEnd();
                    break;
            }
        };
        string text = LocalizationManager.Instance.GetText("1682");
        UIManager.Instance.OpenUnique(PanelEnum.Dialog, new DialogData()
        {
            Content = text,
            DialogID = "Competition_Gamble",
            Callback = action,
            Type = DialogType.Custom
        });
        EventDispatcher.Broadcast<ulong, string, int, string>("Dialog.CreateNoTooltipButton", 0UL, "Competition_Gamble", 0, LocalizationManager.Instance.FormatTextID("1683", allianceInfo.GetName()));
        EventDispatcher.Broadcast<ulong, string, int, string>("Dialog.CreateNoTooltipButton", 0UL, "Competition_Gamble", 1, LocalizationManager.Instance.FormatTextID("1683", allianceInfo2.GetName()));
        EventDispatcher.Broadcast<ulong, string, int, string>("Dialog.CreateNoTooltipButton", 0UL, "Competition_Gamble", 2, LocalizationManager.Instance.GetText("1684"));
        return true;
    }

    /// <summary>
    /// Example: with 25000 money, the bet takes 10000 and a correct pick pays 20000, ending at
    /// 35000; a wrong pick ends at 15000. With under 10000, StrollEnd resolves the match without a
    /// bet.
    /// </summary>
    private void Gameble_Result(int index)
    {
        // The bet costs 10000 and pays 20000 on a correct pick; without enough money the player
        // goes back to strolling and no bet is placed.
        if (ItemModel.Instance.GetMoney() < 10000)
        {
            Action action = () =>
            {
                StrollEnd();
            };
            var msg = PanelQuestMessage.GetQuestMessageData(QuestMessageType.Common);
            msg.OnFinish = action;
            msg.AddMessage(string.Empty, LocalizationManager.Instance.GetText("1686"));
            RecordModel.Instance.ShowQuestMessage(msg);
            return;
        }
        AllianceInfo allianceInfo = AllianceModel.Instance.GetAllianceInfo(this.FightingAlliances[index]);
        Action action2 = () =>
        {
            CompetitionRoundEnd();
        };
        var msg2 = PanelQuestMessage.GetQuestMessageData(QuestMessageType.Common);
        msg2.OnFinish = action2;
        msg2.AddMessage(string.Empty, LocalizationManager.Instance.FormatTextID("1685", allianceInfo.GetName()));
        RecordModel.Instance.ShowQuestMessage(msg2);
        // Money is taken and the bet stored before the queued CompetitionRoundEnd runs, which
        // settles and clears it.
        ItemModel.Instance.AddMoney(-10000, MsgShowType.All);
        this.mUserData.BetID = index + 1;
    }

    /// <summary>
    /// Needs 1500 prestige and fires once per competition. A challenger is created from one of two
    /// templates at 50% each, and the player accepts or declines.
    /// </summary>
    private bool Challenge()
    {
        if(SchoolModel.Instance.mUserData.Prestige < 1500)
        {
            return false;
        }
        // 5 is the Challenge value in CompetitionEvent, so the challenge fires at most once per
        // competition.
        if (this.UnavailableEvents.Contains(5))
        {
            return false;
        }
        // Marked used before the dialog opens, so declining also uses it up.
        this.UnavailableEvents.Add(5);
        CharacterEntity challenger;
        using (ListPool<MapEntityData>.Block(out var dataCache))
        {
            // The two template IDs are fixed strings, chosen at 50% each.
            if (UnityEngine.Random.value < 0.5F)
            {
                MapEntityModel.Instance.CreateEntityData("58", 1, dataCache);
            }
            else
            {
                MapEntityModel.Instance.CreateEntityData("59", 1, dataCache);
            }
            challenger = dataCache[0] as CharacterEntity;
        }

        Action<int> callback = (id) =>
        {
            switch (id)
            {
                case 0:
                    Challenge_Result0(challenger);
                    break;
                case 1:
                    Challenge_Result1(challenger);
                    break;
            }
        };
        var text = LocalizationManager.Instance.GetText("1692");
        UIManager.Instance.OpenUnique(PanelEnum.Dialog, new DialogData()
        {
            Content = text,
            DialogID = "Competition_Challenge",
            Callback = callback,
            Type = DialogType.Custom,
            ChrID = challenger.TargetID
        });
        EventDispatcher.Broadcast<ulong, string, int, string>("Dialog.CreateNoTooltipButton", 0UL, "Competition_Challenge", 0, LocalizationManager.Instance.GetText("1693"));
        EventDispatcher.Broadcast<ulong, string, int, string>("Dialog.CreateNoTooltipButton", 0UL, "Competition_Challenge", 1, LocalizationManager.Instance.GetText("1694"));
        return true;
    }

    /// <summary>
    /// Accepting starts a one-on-one battle; OnBattleEnd routes its result to ChallengeWin or
    /// ChallengeLose because CurrentEvent is still Challenge.
    /// </summary>
    private void Challenge_Result0(CharacterEntity challenger)
    {
        MapEntityData leader = MapEntityModel.Instance.GetEntityByChrID(CharacterModel.Instance.mUserData.LeaderChrID);
        Action action2 = () =>
        {
            using (ListPool<int>.Block(out var list))
            using (ListPool<int>.Block(out var list2))
            {
                list.Add(CharacterModel.Instance.mUserData.LeaderChrID);
                list2.Add(challenger.TargetID);
                // Only the leader fights, and assistance is disallowed.
                BattleManager.Instance.TryPrepareBattle(BattleType.WulinCompetition, BattleSettings.DisallowAssist, list, list2);
            }
        };
        var msg = PanelQuestMessage.GetQuestMessageData(QuestMessageType.Common);
        msg.OnFinish = action2;
        msg.AddMessage(leader.ID, LocalizationManager.Instance.GetText("1695"));
        RecordModel.Instance.ShowQuestMessage(msg);
    }

    /// <summary>
    /// Declining costs prestige through LostPrestigeByPercentage with 0.05, and the challenger is
    /// destroyed.
    /// </summary>
    private void Challenge_Result1(CharacterEntity challenger)
    {
        Action action2 = () =>
        {
            SchoolModel.Instance.LostPrestigeByPercentage(0.05F, 50, MsgShowType.FloatText);
            MapEntityModel.Instance.AddToDestructionList(challenger.ID, false);
            StrollEnd();
        };
        var msg = PanelQuestMessage.GetQuestMessageData(QuestMessageType.Common);
        msg.OnFinish = action2;
        msg.AddMessage(challenger.ID, LocalizationManager.Instance.GetText("1698"));
        msg.AddMessage(string.Empty, LocalizationManager.Instance.GetText("1699"));
        RecordModel.Instance.ShowQuestMessage(msg);
    }

    /// <summary>
    /// The challenger is found from the battle's first enemy ID, then destroyed after +50 prestige.
    /// </summary>
    private void ChallengeWin(BattleData battleData)
    {
        MapEntityData enemyEntity = MapEntityModel.Instance.GetEntityByChrID(battleData.Enemies[0]);
        Action action = () =>
        {
            SchoolModel.Instance.ChangePrestige(50, MsgShowType.FloatText);
            MapEntityModel.Instance.AddToDestructionList(enemyEntity.ID, false);
            StrollEnd();
        };
        var msg = PanelQuestMessage.GetQuestMessageData(QuestMessageType.Common);
        msg.OnFinish = action;
        msg.AddMessage(enemyEntity.ID, LocalizationManager.Instance.GetText("1696"));
        msg.AddMessage(string.Empty, LocalizationManager.Instance.GetText("1697"));
        RecordModel.Instance.ShowQuestMessage(msg);
    }

    /// <summary>
    /// Losing costs more prestige than declining (0.10 against 0.05), and the challenger is
    /// destroyed either way.
    /// </summary>
    private void ChallengeLose(BattleData battleData)
    {
        MapEntityData enemyEntity = MapEntityModel.Instance.GetEntityByChrID(battleData.Enemies[0]);
        Action action = () =>
        {
            SchoolModel.Instance.LostPrestigeByPercentage(0.10F, 100, MsgShowType.FloatText);
            MapEntityModel.Instance.AddToDestructionList(enemyEntity.ID, false);
            StrollEnd();
        };
        var msg = PanelQuestMessage.GetQuestMessageData(QuestMessageType.Common);
        msg.OnFinish = action;
        msg.AddMessage(enemyEntity.ID, LocalizationManager.Instance.GetText("1700"));
        msg.AddMessage(string.Empty, LocalizationManager.Instance.GetText("1699"));
        RecordModel.Instance.ShowQuestMessage(msg);
    }

    /// <summary>
    /// Needs 1500 prestige and an unused spectator. The injury is added before the dialog, so it
    /// stays whichever option is chosen; button 2 just continues.
    /// </summary>
    private bool Faint()
    {
        if (SchoolModel.Instance.mUserData.Prestige < 1500)
        {
            return false;
        }
        this.mUserData.Audiences.RandomSort();
        CharacterEntity selectedEntity = null;
        foreach (string entityID in this.mUserData.Audiences)
        {
            if (this.UnavailableEntities.Contains(entityID))
            {
                continue;
            }
            CharacterEntity entity = MapEntityModel.Instance.GetEntityData(entityID) as CharacterEntity;
            if (entity == null)
            {
                continue;
            }
            selectedEntity = entity;
            this.UnavailableEntities.Add(entityID);
            break;
        }
        if (selectedEntity == null)
        {
            return false;
        }
        // Applied to the chosen spectator's character with amount 50000 under the injury model's
        // NeishangID.
        selectedEntity.GetTarget<Character>().AddInjury(InjuryModel.Instance.mGameData.NeishangID, 50000);
        Action<int> callback = (id) =>
        {
            switch (id)
            {
                case 0:
                    Faint_Result0(selectedEntity);
                    break;
                case 1:
                    Faint_Result1(selectedEntity);
                    break;
                case 2:
                    StrollEnd();
                    break;
            }
        };
        var content = LocalizationManager.Instance.FormatTextID("1701", selectedEntity.GetName());
        UIManager.Instance.OpenUnique(PanelEnum.Dialog, new DialogData()
        {
            Content = content,
            DialogID = "Competition_Faint",
            Callback = callback,
            Type = DialogType.Custom,
            ChrID = selectedEntity.TargetID
        });
        EventDispatcher.Broadcast<ulong, string, int, string>("Dialog.CreateNoTooltipButton", 0UL, "Competition_Faint", 0, LocalizationManager.Instance.GetText("1702"));
        EventDispatcher.Broadcast<ulong, string, int, string>("Dialog.CreateNoTooltipButton", 0UL, "Competition_Faint", 1, LocalizationManager.Instance.GetText("1703"));
        EventDispatcher.Broadcast<ulong, string, int, string>("Dialog.CreateNoTooltipButton", 0UL, "Competition_Faint", 2, LocalizationManager.Instance.GetText("1704"));
        return true;
    }

    /// <summary>
    /// Helping: +30 prestige, +10 moral, +30000 impression and +30 relation with the spectator's
    /// family alliance.
    /// </summary>
    private void Faint_Result0(CharacterEntity selectedEntity)
    {
        Character chr = selectedEntity.GetTarget<Character>();
        Character leader = CharacterModel.Instance.GetLeader();
        Action action = () =>
        {
            StrollEnd();
        };
        var msg = PanelQuestMessage.GetQuestMessageData(QuestMessageType.Common);
        msg.OnFinish = action;
        msg.AddMessage(string.Empty, LocalizationManager.Instance.FormatTextID("1705", selectedEntity.GetName()));
        string text = TextFormater.FormatDialogueText(LocalizationManager.Instance.GetText("1706"), chr, leader);
        msg.AddMessage(selectedEntity.ID, text);
        RecordModel.Instance.ShowQuestMessage(msg);
        // These changes apply as the message opens, before the player reads it.
        SchoolModel.Instance.ChangePrestige(30, MsgShowType.FloatText);
        leader.ChangeMoral(10, true, MsgShowType.FloatText);
        selectedEntity.ChangeImpressionOfLeader(30000, false, MsgShowType.FloatText);
        AllianceInfo allianceInfo = AllianceModel.Instance.GetAllianceInfo(chr.Alliance);
        if (allianceInfo != null && allianceInfo.IsFamily)
        {
            SchoolModel.Instance.ChangeAllianceRelationValue(allianceInfo.ID, 30, ValueAlterMode.Increase, MsgShowType.FloatText, true);
        }
    }

    /// <summary>
    /// Moral falls by 10 at once. On a 45% roll the player takes every backpack item and everything
    /// in equipment slots 0 to 4.
    /// </summary>
    private void Faint_Result1(CharacterEntity selectedEntity)
    {
        bool steal = UnityEngine.Random.value < 0.45F;
        Character leader = CharacterModel.Instance.GetLeader();
        leader.ChangeMoral(-10, true, MsgShowType.FloatText);

        Action action = () =>
        {
            StrollEnd();
        };
        var msg = PanelQuestMessage.GetQuestMessageData(QuestMessageType.Common);
        msg.OnFinish = action;
        if (steal)
        {
            Character chr = selectedEntity.GetTarget<Character>();
            msg.AddMessage(string.Empty, LocalizationManager.Instance.FormatTextID("1707", selectedEntity.GetName()));
            // The same backpack list is read and then cleared, so the items leave the spectator.
            List<int> list = selectedEntity.GetBackpackList(true);
            if(list != null)
            {
                foreach(var itemID in list)
                {
                    ItemData itemData = ItemModel.Instance.GetItemDataByID(itemID);
                    if(itemData != null)
                    {
                        ItemModel.Instance.Inventory.AddItem(InventoryType.Backpack
                            , itemData, itemData.Amount, MsgShowType.All);
                    }
                }
                list.Clear();
            }
            // Equipment slots 0..4 are scanned, and empty slots are skipped through TryGetValue.
            for(int index = 0; index < 5; index++)
            {
                if (!chr.EquipMap.TryGetValue(index, out int value))
                {
                    continue;
                }
                ItemData itemData = ItemModel.Instance.GetItemDataByID(value);
                if(itemData != null)
                {
                    ItemModel.Instance.Inventory.AddItem(InventoryType.Backpack
                        , itemData, itemData.Amount, MsgShowType.All);
                }
            }
            // The equip map is cleared and stats recomputed so the character no longer gains stats
            // from items now in the player's backpack.
            chr.EquipMap.Clear();
            CharacterStatUtility.Instance.UpdateAllStat(chr);
        }
        else
        {
            msg.AddMessage(string.Empty, LocalizationManager.Instance.FormatTextID("1708", selectedEntity.GetName()));
        }
        RecordModel.Instance.ShowQuestMessage(msg);
    }

    /// <summary>
    /// Reads stratagems from a spreadsheet chosen in a file dialog. Returns null when no file is
    /// chosen or the sheet is absent. Columns: 0 ID, 1 name, 2 description, 3 weight, 4 values, 5
    /// required level, 6 condition method name, 7 modifier ID.
    /// </summary>
    public static Dictionary<int, Stratagem> LoadExcelData()
    {
        Dictionary<int, Stratagem> map = null;
        // 打开选择文件面板
        string path = WindowsUtil.OpenFilePanel("打开Excel文件", Application.persistentDataPath ,"*.xlsx;*.xls", "Excel文件");
        // An empty path means the dialog was cancelled, and map stays null.
        if (path.Length > 0)
        {
            using (FileStream stream = File.Open(path, FileMode.Open, FileAccess.Read, FileShare.ReadWrite))
            {
                using (IExcelDataReader reader = ExcelReaderFactory.CreateReader(stream))
                {
                    do
                    {
                        // Only the sheet named as below is read, and its first row is skipped as a
                        // header. Column 4 holds "base,factor" pairs joined by '|'.
                        if (reader.Name.Equals("计策"))
                        {
                            // The first Read skips the header row; a new dictionary is created
                            // here, so a matching sheet found later would replace it.
                            reader.Read();
                            map = new Dictionary<int, Stratagem>();
                            while (reader.Read())
                            {
                                // Rows whose first cell is not an integer are skipped, which also
                                // skips blank rows.
                                if (int.TryParse(reader.GetValue(0)?.ToString(), out int id))
                                {
                                    var data = new Stratagem()
                                    {
                                        ID = id,
                                        Values = new List<StratagemValue>(),
                                    };
                                    // Added before the rest is parsed; Dictionary.Add throws on a
                                    // repeated ID.
                                    map.Add(id, data);
                                    data.Name = reader.GetString(1);
                                    data.Desc = reader.GetString(2);
                                    // A weight that does not parse becomes 0, which the player's
                                    // draw never selects.
                                    int.TryParse(reader.GetValue(3).ToString(), out var weight);
                                    data.Weight = weight;
                                    // Example: "10,5|20,0" gives two values, 10 + 5 × level and a
                                    // flat 20. int.Parse throws on a malformed pair.
                                    string[] values = reader.GetValue(4).ToString().Split('|');
                                    foreach (var value in values)
                                    {
                                        var structure = new StratagemValue();
                                        data.Values.Add(structure);
                                        var split = value.Split(',');
                                        structure.BaseValue = int.Parse(split[0]);
                                        structure.LevelFactor = int.Parse(split[1]);
                                    }
                                    // The required level is parsed strictly, unlike the weight.
                                    data.RequireLevel = int.Parse(reader.GetValue(5).ToString());
                                    data.ConditionFunction = reader.GetValue(6)?.ToString();
                                    data.ModifierID = reader.GetValue(7).ToString();
                                }
                            }
                        }
                    } while (reader.NextResult());
                }
            }
        }
        return map;
    }

    /// <summary>
    /// Stratagems without a bound condition score 0; a bound method is called on every comparison
    /// in StartBattle's sort.
    /// </summary>
    private int GetStratagemPriority(int id)
    {
        if(this.PriorityFuncMap.TryGetValue(id, out var func))
        {
            return func.Invoke();
        }
        return 0;
    }

    /// <summary>
    /// Reached through reflection by name from a stratagem's ConditionFunction. It reads the
    /// opponent slot, so it is only meaningful while a match is set up.
    /// </summary>
    private int StratagemCondition_0()
    {
        // A priority of 1 when the enemy alliance ID matches; otherwise 0, the default.
        if (this.FightingAlliances[0] == "20")
        {
            return 1;
        }
        return 0;
    }

    /// <summary>
    /// Priority 1 when the opponent is either of the two listed alliance IDs, else 0.
    /// </summary>
    private int StratagemCondition_2()
    {
        if (this.FightingAlliances[0] == "0"
            || this.FightingAlliances[0] == "8")
        {
            return 1;
        }
        return 0;
    }

    /// <summary>
    /// Returns -1 for three listed opponents, so the stratagem sorts below those with no condition.
    /// </summary>
    private int StratagemCondition_6()
    {
        if (this.FightingAlliances[0] == "7"
            || this.FightingAlliances[0] == "8"
            || this.FightingAlliances[0] == "20")
        {
            return -1;
        }
        TeamData teamData = this.mUserData.TeamDataMap[this.FightingAlliances[0]];
        // Gender 0 counts into the first tally and any other value into the second, for the
        // opponent team's competitors.
        int maleCount = 0;
        int femaleCount = 0;
        foreach(var kvp in teamData.Competitors)
        {
            Character chr = MapEntityModel.Instance.GetEntityData(kvp.Value.EntityID).GetTarget<Character>();
            if(chr.Gender == 0)
            {
                maleCount++;
            }
            else
            {
                femaleCount++;
            }
        }
        int maleCount2 = 0;
        int femaleCount2 = 0;
        // The same split for the player's dispatched characters.
        foreach(int chrID in MapModel.Instance.mUserData.DispatchedChrIDList)
        {
            Character chr = CharacterModel.Instance.GetChrByID(chrID);
            if(chr.Gender == 0)
            {
                maleCount2++;
            }
            else
            {
                femaleCount2++;
            }
        }
        // Returns 1 when the enemy team and the player's party together have at least one
        // opposite-gender pair.
        if((maleCount > 0 && femaleCount2 > 0) || (femaleCount > 0 && maleCount2 > 0))
        {
            return 1;
        }
        return 0;
    }
}
