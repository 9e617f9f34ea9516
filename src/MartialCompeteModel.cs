/*
 * Runs a tournament at a fixed venue as a chain of steps. ChooseContestants fills CompetitorMap by
 * generation from family alliances and tops up shortfalls with preset enemies, StartCompetion
 * prunes absent entrants, adds the player and builds the queue, and NextStep then advances one
 * step each time a quest message finishes, using RoundState to pair entrants, resolve a bout or
 * hand over to AllRoundEnd. NPC-only bouts are predicted, while a bout involving the player starts
 * a real battle whose result comes back through OnBattleEnd into RoundEnd. The queues, RoundState
 * and mFightingCompetitors are shared by all these steps, and mUserData.State gates which entry
 * points act: NotStarted, Started, then AllRoundEnd, after which OnQuarterChanged calls
 * EndCompetion once 24 quarters have passed.
 */
using System;
using System.Collections.Generic;
using Custom.Distribution;
using UnityEngine;
using DG.Tweening;

/// <summary>
/// 武功切磋
/// </summary>
public partial class MartialCompeteModel : ModelBase<MartialCompeteModel>, IModel
{
    /// <summary>
    /// Stores the logger and the name used as the save key, then subscribes to the quarter tick and
    /// to battle ends; both handlers run for every such event and filter by their own checks.
    /// </summary>
    void IModel.InitModel(ILogService logService)
    {
        mLogService = logService;
        // The same name is the key for both DataManager.Load and Save and appears in the
        // load-failure log, so it must not change between saving and loading.
        mName = "MartialCompete";

        // OnQuarterChanged reads mUserData directly, so user data has to be loaded before quarters
        // start ticking.
        EventDispatcher.AddListener("Time.UpdateQuarter", OnQuarterChanged);
        // Every battle end arrives here; OnBattleEnd drops all but LunWu battles.
        EventDispatcher.AddListener<BattleData>("Battle.OnBattleEnd", OnBattleEnd);
    }

    /// <summary>
    /// 加载游戏配置数据
    /// </summary>
    void IModel.LoadGameData()
    {
        // On failure only an error is logged; later reads of HostEntityID, CompetitorCountMap,
        // DefaultEnemyIDMap and DiningTables all depend on this data.
        if (!SingletonMonoBehaviour<GlobalManager>.Instance.TryGetGameData(GameDataType.MartialCompete, out mGameData))
        {
            mLogService.LogError($"{mName}Model 游戏数据加载失败");
        }
    }

    /// <summary>
    /// 加载游戏统计数据
    /// </summary>
    void IModel.LoadInfo()
    {
    }

    /// <summary>
    /// Nothing to do here; the host entity is resolved in AfterLoadUserData instead.
    /// </summary>
    void IModel.AfterLoadGameData()
    {
    }

    /// <summary>
    /// 加载存档数据
    /// </summary>
    /// <param name="path"></param>
    void IModel.LoadUserData(string path, List<ulong> srcModList, List<ulong> newModList)
    {
        // A null path means there is no save to read, so a fresh record is built with State and
        // Round at their defaults.
        if (path != null)
        {
            // Reads the record stored under mName, the same key SaveGame writes.
            mUserData = Singleton<DataManager>.Instance.Load<MartialCompeteUserData>(mName, DataType.User, path);
            // A missing or unreadable save still yields an empty competitor map, so later code
            // never has to null-check CompetitorMap.
            if (mUserData == null)
            {
                mUserData = new MartialCompeteUserData
                {
                    CompetitorMap = new Dictionary<int, CompetitorData>(),
                };
            }
        }
        else
        {
            mUserData = new MartialCompeteUserData
            {
                CompetitorMap = new Dictionary<int, CompetitorData>(),
            };
        }
    }

    /// <summary>
    /// 卸载存档数据
    /// </summary>
    void IModel.UnloadUserData()
    {
        // Until LoadUserData runs again, every member that reads mUserData would throw a
        // NullReferenceException.
        mUserData = null;
    }

    /// <summary>
    /// 在事件Model加载后执行的初始化
    /// </summary>
    void IModel.AfterLoadUserData()
    {
        // The host can be null if the ID does not resolve, which is why the message code uses
        // HostEntity?.ID and HostEntity?.GetTarget.
        HostEntity = MapEntityModel.Instance.GetEntityData(mGameData.HostEntityID);
    }

    /// <summary>
    /// 保存游戏
    /// </summary>
    /// <param name="path"></param>
    void IModel.SaveGame(string path)
    {
        // Saves the whole record, including scores, ranks, State and RoundEndTime, so a reloaded
        // game resumes at the same state.
        Singleton<DataManager>.Instance.Save(mName, mUserData, DataType.User, path);
    }

    /// <summary>
    /// Venue location: competitors are placed here, checked against it before bouts start, and the
    /// banquet hall "dating" belongs to it.
    /// </summary>
    const string CompeteLocationID = "xuanyuandao";
    /// <summary>
    /// Bout region inside the venue; AllRoundEnd only moves entrants still standing in this region
    /// into the banquet hall.
    /// </summary>
    const string CompeteRegionID = "wuchang";

    /// <summary>
    /// 选定参赛人员
    /// </summary>
    public void ChooseContestants()
    {
        // Starts from empty so entrants from an earlier tournament cannot remain in the map or
        // either queue.
        mUserData.CompetitorMap.Clear();
        PromotionChrIDList.Clear();
        NotCompetedChrIDList.Clear();

        // 筛选参赛人员
        using (DictionaryPool<int, List<string>>.Block(out var topGenEntityMap))
        {
            // First pass groups candidate entity IDs by generation; the second pass below fills
            // each generation's quota from those groups.
            foreach (var item1 in AllianceModel.Instance.mUserData.AllianceDataMap)
            {
                var allianceInfo = AllianceModel.Instance.GetAllianceInfo(item1.Key);
                // Only base-game (ModID 0) family alliances supply contestants.
                if (allianceInfo is not { ModID: 0, IsFamily: true }) continue;

                var allianceData = item1.Value;
                foreach (var entityID in allianceData.RandomEntityIDList)
                {
                    // 再过滤一遍，尽量不选跟随者
                    if (MapEntityModel.Instance.IsFollower(entityID)) continue;

                    var entityData = MapEntityModel.Instance.GetEntityData(entityID);
                    // Candidates must be in Normal state, have interactable AI, be of generation 2
                    // to 5 and have a real age of at most 29, e.g. a generation-6 or age-30
                    // character is skipped.
                    if (entityData is not { State: EntityState.Normal }) continue;
                    if (!entityData.HaveInteractableAI()) continue;

                    var chr = entityData.GetTarget<Character>();
                    if (chr is not { Gen: <= 5 and >= 2, }) continue;
                    if (chr.GetRealAge() > 29) continue;

                    // Each list comes from ListPool and is registered in the map at once, because
                    // the recycling loop at the end only returns lists reachable through
                    // topGenEntityMap.
                    if (!topGenEntityMap.TryGetValue(chr.Gen, out var list))
                    {
                        list = ListPool<string>.Get();
                        topGenEntityMap[chr.Gen] = list;
                    }

                    list.Add(entityID);
                }
            }

            // Only generations listed in CompetitorCountMap are filled; candidates of any other
            // generation are never picked.
            foreach (var item1 in mGameData.CompetitorCountMap)
            {
                var eligibleCount = 0; // 达到要求的人数
                // Entities absent from the grouping count as zero eligible, so the whole quota for
                // that generation falls to default enemies.
                if (topGenEntityMap.TryGetValue(item1.Key, out var entityList))
                {
                    // Shuffled so that when a generation has more candidates than its quota, the
                    // chosen ones differ each time.
                    entityList.RandomSort();
                    foreach (var entityID in entityList)
                    {
                        var playerCharacterEntity = MapEntityModel.Instance.GetEntityData(entityID) as CharacterEntity;
                        // Chosen entrants are recovered and paused before placement so they stay
                        // put until StartCompetion moves them into the bout region.
                        playerCharacterEntity.Recover();
                        // AI is paused so contestants stay at the venue until the bouts start;
                        // StartCompetion and EndCompetion remove this value again.
                        playerCharacterEntity.SetTemporaryValue(EntityTempValue.PauseAI, 1);

                        var competitor = new CompetitorData
                        {
                            EntityID = playerCharacterEntity.ID,
                            ChrID = playerCharacterEntity.TargetID,
                        };

                        var mapInfo = MapModel.Instance.GetMapInfo(CompeteLocationID);
                        // The map is keyed by ChrID and Dictionary.Add throws ArgumentException if
                        // that ChrID is already a key.
                        mUserData.CompetitorMap.Add(playerCharacterEntity.TargetID, competitor);
                        // RandomPlace only puts the entrant somewhere at the venue location; the
                        // bout region is set later by StartCompetion.
                        playerCharacterEntity.RandomPlace(CompeteLocationID);

                        ChrSocialData socialData = SocialContactModel.Instance.GetSocialData(playerCharacterEntity.TargetID);
                        // Adds a social record to the entrant whose parameter is the venue's
                        // display name.
                        socialData.AddRecord("60102", mapInfo.GetName());

                        // The quota from CompetitorCountMap caps picks per generation, e.g. a
                        // value of 3 stops after the third chosen entity.
                        if ((eligibleCount += 1) >= item1.Value)
                            break;
                    }
                }

                // Shortfalls are filled with freshly created preset enemies, e.g. quota 4 with 1
                // eligible creates 3; if no default enemy is set for the generation, the field
                // simply stays short.
                if (eligibleCount < item1.Value)
                {
                    // 如果达到要求的人数不够且设定有默认敌对NPC
                    if (mGameData.DefaultEnemyIDMap.TryGetValue(item1.Key, out string defaultEnemyID))
                    {
                        using (ListPool<MapEntityData>.Block(out var entityDataList))
                        {
                            // Unlike chosen entrants, these new entities are neither recovered nor
                            // paused; IsDefaultEnemy marks them so EndCompetion can destroy them
                            // afterwards.
                            MapEntityModel.Instance.CreateEntityData(defaultEnemyID,
                                                                     item1.Value - eligibleCount,
                                                                     entityDataList);
                            foreach (var entityData in entityDataList)
                            {
                                var competitor = new CompetitorData
                                {
                                    EntityID        = entityData.ID,
                                    ChrID           = entityData.TargetID,
                                    IsDefaultEnemy  = true,
                                };

                                var mapInfo = MapModel.Instance.GetMapInfo(CompeteLocationID);
                                mUserData.CompetitorMap.Add(entityData.TargetID, competitor);
                                entityData.RandomPlace(CompeteLocationID);
                            }
                        }
                    }
                }
            }

            // 回收
            foreach (var item in topGenEntityMap)
            {
                // Hands each pooled list back; the dictionary itself is returned when the using
                // block closes.
                ListPool<string>.Recycle(item.Value);
            }
        }
    }

    /// <summary>
    /// Runs every quarter but only acts in the AllRoundEnd state, comparing the clock with
    /// RoundEndTime.
    /// </summary>
    void OnQuarterChanged()
    {
        // After all rounds the venue stays up for 24 quarters before being cleared, e.g. rounds
        // ending at quarter 1000 clear at quarter 1024 or later.
        if (mUserData.State == LunWuState.AllRoundEnd)
        {
            if (TimeModel.Instance.TotalQuarters >= mUserData.RoundEndTime + 24)
            {
                // EndCompetion sets State back to NotStarted, so this fires once per tournament.
                EndCompetion();
            }
        }
    }

    /// <summary>
    /// 开始事件
    /// </summary>
    public void StartEvent()
    {
        // Ignored unless idle, so repeated triggers do not reselect contestants mid-event.
        if (mUserData.State != LunWuState.NotStarted)
            return;

        // Moving to Started before selection is what lets StartCompetion and EndEvent act
        // afterwards.
        mUserData.State = LunWuState.Started;

        ChooseContestants();
    }

    /// <summary>
    /// 结束事件
    /// </summary>
    public void EndEvent()
    {
        // Started covers both the wait before the bouts and the bouts themselves, so this can end
        // the event at either point; once AllRoundEnd has run, clean-up waits for the quarter
        // timer instead.
        if (mUserData.State != LunWuState.Started)
            return;

        EndCompetion();
    }

    /// <summary>
    /// 开始切磋
    /// </summary>
    public void StartCompetion()
    {
        // Counts only NPC entrants, since the player is added after this check, e.g. two NPCs left
        // means the start is refused.
        const int MinCompetitorCount = 3;

        if (mUserData.State != LunWuState.Started)
        {
            string chatText = Singleton<LocalizationManager>.Instance.GetText("713");
            chatText = TextFormater.FormatDialogueText(chatText, HostEntity?.GetTarget<Character>(),
                                                       SingletonMonoBehaviour<CharacterModel>.Instance.GetLeader());
            RecordModel.Instance.AddRecord(CustomColor.Teal, chatText);
            return;
        }

        // Entrants who are no longer Normal, lost their character or left the venue are dropped
        // and their AI pause is lifted; removals are collected first because a Dictionary cannot
        // be changed while it is being enumerated.
        using (ListPool<int>.Block(out var removeList))
        {
            foreach (var pair in mUserData.CompetitorMap)
            {
                var competitorEntity = MapEntityModel.Instance.GetEntityData(pair.Value.EntityID);
                if (competitorEntity is not { State: EntityState.Normal } ||
                    competitorEntity.GetTarget<Character>() == null ||
                    competitorEntity.LocationID != CompeteLocationID)
                {
                    removeList.Add(pair.Key);
                    if (competitorEntity != null)
                        competitorEntity.RemoveTemporaryValue(EntityTempValue.PauseAI);
                }
            }

            foreach (var chrID in removeList)
            {
                mUserData.CompetitorMap.Remove(chrID);
            }
        }

        if (mUserData.CompetitorMap.Count < MinCompetitorCount)
        {
            string chatText = Singleton<LocalizationManager>.Instance.GetText("714");
            chatText = TextFormater.FormatDialogueText(chatText, HostEntity?.GetTarget<Character>(),
                                                       SingletonMonoBehaviour<CharacterModel>.Instance.GetLeader());
            RecordModel.Instance.AddRecord(CustomColor.Teal, chatText);
            return;
        }

        // NextStep increments Round before announcing, so the first bout is announced as round 1.
        mUserData.Round = 0;
        RoundState = 0;

        // Moves every remaining entrant from elsewhere in the venue into the bout region.
        foreach (var pair in mUserData.CompetitorMap)
        {
            var competitorEntity = MapEntityModel.Instance.GetEntityData(pair.Value.EntityID);
            if (competitorEntity.State != EntityState.Normal)
                continue;

            MapModel.Instance.MoveEntity(CompeteLocationID, CompeteRegionID, competitorEntity);
        }

        // The player joins with a null EntityID; elsewhere a null EntityID is how the player's
        // entry is recognised.
        var hostCompetitor = new CompetitorData
        {
            ChrID = CharacterModel.Instance.mUserData.LeaderChrID,
        };
        // The leader's ChrID becomes the player's key, so IsCompetitor returns true for the player
        // from here on.
        mUserData.CompetitorMap.Add(hostCompetitor.ChrID, hostCompetitor);

        // The queue holds every entrant, the player included.
        foreach (var item in mUserData.CompetitorMap)
        {
            NotCompetedChrIDList.Add(item.Key);
        }
        // Sorted so the highest generation sits at the end, where NextStep takes bouts from; equal
        // generations are ordered randomly.
        NotCompetedChrIDList.Sort(SortCompetior);

        // The opening message's OnFinish starts the chain; each later message sets OnFinish to
        // NextStep again, so the tournament advances one step per finished message.
        var questMessageData = PanelQuestMessage.GetQuestMessageData(QuestMessageType.Common);
        questMessageData.OnFinish = NextStep;
        questMessageData.AddMessage(HostEntity?.ID, Singleton<LocalizationManager>.Instance.GetText(701));
        RecordModel.Instance.ShowQuestMessage(questMessageData);
    }

    /// <summary>
    /// Orders ChrIDs by generation, largest first. An entry with no EntityID, like the player, or
    /// whose character no longer resolves counts as generation 0, so it sorts to the end of the
    /// list, e.g. NPCs of generations 3, 5 and the player sort as 5, 3, player.
    /// </summary>
    int SortCompetior(int chrID1, int chrID2)
    {
        var competitor1 = mUserData.CompetitorMap[chrID1];
        var competitor2 = mUserData.CompetitorMap[chrID2];

        int gen1 = 0;
        int gen2 = 0;
        if (competitor1.EntityID != null)
        {
            var chr = MapEntityModel.Instance.GetEntityData(competitor1.EntityID)?.GetTarget<Character>();
            if (chr != null)
            {
                gen1 = chr.Gen;
            }
        }
        if (competitor2.EntityID != null)
        {
            var chr = MapEntityModel.Instance.GetEntityData(competitor2.EntityID)?.GetTarget<Character>();
            if (chr != null)
            {
                gen2 = chr.Gen;
            }
        }

        if (gen1 == gen2)
        {
            // Random result for ties shuffles same-generation entrants, but makes the comparer
            // inconsistent, so the exact order is not stable.
            return UnityEngine.Random.Range(-1, 2);
        }
        else
        {
            // Negated so larger generations sort first in ascending List.Sort order.
            return -gen1.CompareTo(gen2);
        }
    }

    /// <summary>
    /// Driven by each message's OnFinish callback. RoundState 0 pairs the next two entrants or ends
    /// the tournament, 1 resolves the current bout, 2 awards prizes.
    /// </summary>
    public void NextStep()
    {
        // Both pruning loops run backwards so RemoveAt does not shift indices that are still to be
        // visited; ChrIDs whose character no longer resolves leave both queues before every step.
        for (int i = NotCompetedChrIDList.Count - 1; i >= 0; i--)
        {
            // 去除可能已经不存在的角色
            var chr = CharacterModel.Instance.GetChrByID(NotCompetedChrIDList[i]);
            if (chr == null)
            {
                NotCompetedChrIDList.RemoveAt(i);
            }
        }

        for (int i = PromotionChrIDList.Count - 1; i >= 0; i--)
        {
            // 去除可能已经不存在的角色
            var chr = CharacterModel.Instance.GetChrByID(PromotionChrIDList[i]);
            if (chr == null)
            {
                PromotionChrIDList.RemoveAt(i);
            }
        }

        switch (RoundState)
        {
            case 0:
                // Round grows on every case-0 step, so it counts announced bouts rather than
                // bracket rounds, e.g. six entrants give bouts announced as 1, 2 and 3 before any
                // winner fights again.
                mUserData.Round++;

                // The previous pair is discarded before a new pair or the final ranking is set up.
                mFightingCompetitors.Clear();

                // When a round's queue is empty and more than one winner remains, the winners
                // become the next round's queue; with one or zero winners the tournament ends.
                if (NotCompetedChrIDList.Count == 0 && PromotionChrIDList.Count > 1)
                {
                    // The winners become the new queue and are re-sorted by generation the same
                    // way as at the start.
                    NotCompetedChrIDList.AddRange(PromotionChrIDList);
                    PromotionChrIDList.Clear();
                    NotCompetedChrIDList.Sort(SortCompetior);
                }

                // Two or more queued entrants form a pair, exactly one gets a bye, and none left
                // ends the tournament; with three entrants this runs one bout, a bye, then one
                // final bout between the two winners.
                if (NotCompetedChrIDList.Count > 0)
                {
                    if (NotCompetedChrIDList.Count > 1)
                    {
                        // RoundState 1 makes the next finished message resolve this pair.
                        RoundState = 1;

                        var chatTextBuilder = Custom.Util.GetStringBuilder();
                        // Text 702 gets the round number in Chinese numerals first; the school and
                        // name placeholders are replaced in the loop below.
                        chatTextBuilder.Append(Singleton<LocalizationManager>.Instance.FormatTextID("702",Singleton<LocalizationManager>.Instance.GetChineseNumber(mUserData.Round)));
                        #region cTextReplace

                        // Takes the last two entrants as the pair; placeholders School0/ENTITY0
                        // and School1/ENTITY1 in text 702 are filled with their school or alliance
                        // and name.
                        for (int i = 0; i < 2; i++)
                        {
                            // Each pass reads the current last element and removes it by value;
                            // ChrIDs are unique keys, so two passes take the last two entrants,
                            // which after sorting includes the player while the player is still
                            // queued.
                            var competitor = mUserData.CompetitorMap[NotCompetedChrIDList[NotCompetedChrIDList.Count - 1]];

                            mFightingCompetitors.Add(competitor);
                            NotCompetedChrIDList.Remove(competitor.ChrID);


                            var paramBuilder = Custom.Util.GetStringBuilder();
                            paramBuilder.Append("School").Append(i);

                            var chr = CharacterModel.Instance.GetChrByID(competitor.ChrID);
                            if (chr != null)
                            {
                                // Members of a school show SchoolModel's SchoolName, everyone else
                                // their alliance's name.
                                if (!chr.IsJoinedSchool())
                                {
                                    var allianceInfo = AllianceModel.Instance.GetAllianceInfo(chr.Alliance);
                                    chatTextBuilder.Replace(paramBuilder.ToString(), allianceInfo.GetName());
                                }
                                else
                                {
                                    chatTextBuilder.Replace(paramBuilder.ToString(), SchoolModel.Instance.mUserData.SchoolName);
                                }
                            }
                            else
                            {
                                // A character that no longer resolves is shown with the localized
                                // Unknown text.
                                chatTextBuilder.Replace(paramBuilder.ToString(), Singleton<LocalizationManager>.Instance.GetText(ConstText.Unknown));
                            }

                            paramBuilder.Clear();
                            paramBuilder.Append("ENTITY").Append(i);

                            // If the character is missing, null is passed, which
                            // StringBuilder.Replace treats as removing the placeholder.
                            chatTextBuilder.Replace(paramBuilder.ToString(), chr?.GetName());

                            Custom.Util.RecycleStringBuiler(paramBuilder);
                        }
                        #endregion
                        var questMessageData = PanelQuestMessage.GetQuestMessageData(QuestMessageType.Common);
                        questMessageData.OnFinish = NextStep;
                        questMessageData.AddMessage(HostEntity?.ID, chatTextBuilder.ToString());
                        RecordModel.Instance.ShowQuestMessage(questMessageData);

                        // Recycled only after ToString, since the message keeps its own string
                        // copy.
                        Custom.Util.RecycleStringBuiler(chatTextBuilder);
                    }
                    else
                    {
                        // An odd entrant out gets a bye: one point and promotion without fighting.
                        var competitor = mUserData.CompetitorMap[NotCompetedChrIDList[0]];
                        // RoundState stays 0, so the next step either turns the winners into a new
                        // queue or, with a single winner left, moves on to the final ranking.
                        competitor.Score++;

                        PromotionChrIDList.Add(competitor.ChrID);

                        NotCompetedChrIDList.Clear();

                        var chr = CharacterModel.Instance.GetChrByID(competitor.ChrID);

                        var chatTextBuilder = Custom.Util.GetStringBuilder();
                        // Text 804 is formatted with the bye recipient's name.
                        chatTextBuilder.AppendFormat(Singleton<LocalizationManager>.Instance.GetText(804), chr.GetName());

                        var questMessageData = PanelQuestMessage.GetQuestMessageData(QuestMessageType.Common);
                        questMessageData.OnFinish = NextStep;
                        questMessageData.AddMessage(HostEntity?.ID, chatTextBuilder.ToString());
                        RecordModel.Instance.ShowQuestMessage(questMessageData);
                        Custom.Util.RecycleStringBuiler(chatTextBuilder);
                    }
                }
                else
                {
                    // RoundState 2 makes the next finished message call AllRoundEnd.
                    RoundState = 2;

                    using (ListPool<CompetitorData>.Block(out var list))
                    {
                        foreach (var item in mUserData.CompetitorMap)
                        {
                            list.Add(item.Value);
                        }
                        // Sorted by score, highest first; List.Sort is not stable, so entrants
                        // with equal scores can come out in either order and still get different
                        // ranks.
                        list.Sort(SortCompetitor);

                        var chatTextBuilder = Custom.Util.GetStringBuilder();
                        var paramTextBuilder = Custom.Util.GetStringBuilder();
                        for (int i = 0; i < list.Count; i++)
                        {
                            var competitor = list[i];

                            // The player's entry has a null EntityID, so first place with a null
                            // EntityID means the player won.
                            if (i == 0 && competitor.EntityID == null)
                            {
                                mUserData.WonFirstPrize = true;
                            }

                            // Only the top four names are listed in the announcement; ranks are
                            // still assigned to everyone, ordered by score alone.
                            if (i < 4)
                            {
                                paramTextBuilder.Append(CharacterModel.Instance.GetChrByID(competitor.ChrID).GetName());
                                if (i != 3)
                                {
                                    paramTextBuilder.Append("、");
                                }
                            }

                            // Rank is the 1-based position in this order; AllRoundEnd reads it for
                            // the player's first-place bonus and for NPC social records.
                            competitor.Rank = i + 1;
                        }

                        var questMessageData = PanelQuestMessage.GetQuestMessageData(QuestMessageType.Common);
                        questMessageData.OnFinish = NextStep;
                        chatTextBuilder.AppendFormat(Singleton<LocalizationManager>.Instance.GetText(707), paramTextBuilder.ToString());
                        questMessageData.AddMessage(HostEntity?.ID, chatTextBuilder.ToString());
                        // The second line is spoken by a fixed entity ID, the same one
                        // EndCompetion moves back to the bout region.
                        questMessageData.AddMessage("xuanyuandao-daozhu_0_20200513224554", Singleton<LocalizationManager>.Instance.GetText(708));
                        Custom.Util.RecycleStringBuiler(paramTextBuilder);
                        Custom.Util.RecycleStringBuiler(chatTextBuilder);
                        RecordModel.Instance.ShowQuestMessage(questMessageData);
                    }
                }
                break;

            case 1:

                // Both entrants are NPCs: the outcome is predicted, not fought. If either side is
                // the player, a real battle starts and OnBattleEnd continues the flow.
                if (mFightingCompetitors[0].EntityID != null &&
                    mFightingCompetitors[1].EntityID != null)
                {
                    int winnerIndex;
                    var chr0 = MapEntityModel.Instance.GetEntityData(mFightingCompetitors[0].EntityID)?.GetTarget<Character>();
                    var chr1 = MapEntityModel.Instance.GetEntityData(mFightingCompetitors[1].EntityID)?.GetTarget<Character>();

                    if (chr0 != null && chr1 != null)
                    {
                        // 两个战斗人都还存在则预测获胜者
                        List<int> team0 = ListPool<int>.Get();
                        List<int> team1 = ListPool<int>.Get();
                        team0.Add(chr0.ID);
                        team1.Add(chr1.ID);
                        // PredictBattle returning true means team0, and so chr0 with slot 0, is
                        // taken as the winner.
                        if (BattleManager.Instance.PredictBattle(team0, team1))
                        {
                            winnerIndex = 0;
                        }
                        else
                        {
                            winnerIndex = 1;
                        }
                        ListPool<int>.Recycle(team0);
                        ListPool<int>.Recycle(team1);
                    }
                    else if (chr0 == null && chr1 == null)
                    {
                        // If both entrants are gone the bout is void, no one is promoted, and
                        // RoundState returns to 0.
                        winnerIndex = -1;
                    }
                    else if (chr0 == null)
                    {
                        winnerIndex = 1;
                    }
                    else
                    {
                        winnerIndex = 0;
                    }
                    if (winnerIndex >= 0)
                    {
                        var winner = mFightingCompetitors[winnerIndex];
                        var loser = mFightingCompetitors[1 - winnerIndex];
                        // The winner is promoted before any message is shown, so the next case-0
                        // step already counts them.
                        PromotionChrIDList.Add(winner.ChrID);
                        if (chr0 != null && chr1 != null)
                        {
                            // Both fighters present: RoundEnd adds the point and queues move
                            // narration, potential gain and the closing remark.
                            RoundEnd(winner, loser, false);
                        }
                        else
                        {
                            // 对手已不存在则直接晋级
                            RoundState = 0;
                            winner.Score++;
                            var chatTextBuilder = Custom.Util.GetStringBuilder();
                            chatTextBuilder.Append(Singleton<LocalizationManager>.Instance.GetText(703));
                            chatTextBuilder.ReplaceParam("ENTITY", (chr0 ?? chr1).GetName());
                            var questMessageData = PanelQuestMessage.GetQuestMessageData(QuestMessageType.Common);
                            questMessageData.OnFinish = NextStep;
                            // An empty speaker ID is used, as for RoundEnd's narration lines.
                            questMessageData.AddMessage(string.Empty, chatTextBuilder.ToString());
                            Custom.Util.RecycleStringBuiler(chatTextBuilder);
                            RecordModel.Instance.ShowQuestMessage(questMessageData);
                        }
                    }
                    else
                    {
                        // 两个战斗人都去世则对局无效
                        RoundState = 0;
                        var questMessageData = PanelQuestMessage.GetQuestMessageData(QuestMessageType.Common);
                        questMessageData.OnFinish = NextStep;
                        questMessageData.AddMessage(HostEntity?.ID,
                                                    Singleton<LocalizationManager>.Instance.GetText(
                                                            "706"));
                        RecordModel.Instance.ShowQuestMessage(questMessageData);
                    }
                }
                else
                {
                    // 玩家参赛
                    foreach (var competitor in mFightingCompetitors)
                    {
                        if (competitor.EntityID != null)
                        {
                            (MapEntityModel.Instance.GetEntityData(competitor.EntityID) as CharacterEntity)?.CompetePlayer(BattleType.LunWu, CharacterModel.Instance.mUserData.LeaderChrID);
                        }
                    }
                }
                break;

            case 2:
                AllRoundEnd();
                break;
        }
    }

    /// <summary>
    /// 战斗结束
    /// </summary>
    public void OnBattleEnd(BattleData battleData)
    {
        // Only LunWu battles pass; the handler does not check State or RoundState.
        if (battleData.Type != BattleType.LunWu) return;
        
        CompetitorData winner, loser;
        // A null EntityID in slot 0 means the player holds slot 0, so PlayerWin makes slot 0 the
        // winner and the NPC in slot 1 has its state set back to Normal; the other branch mirrors
        // this with the player in slot 1.
        if (mFightingCompetitors[0].EntityID == null)
        {
            if (battleData.Result == BattleResult.PlayerWin)
            {
                winner = mFightingCompetitors[0];
                loser = mFightingCompetitors[1];
            }
            else
            {
                winner = mFightingCompetitors[1];
                loser = mFightingCompetitors[0];
            }

            // Returns the NPC opponent to Normal state after the fight.
            MapEntityModel.Instance.GetEntityData(mFightingCompetitors[1].EntityID).State = EntityState.Normal;
        }
        else
        {
            if (battleData.Result == BattleResult.PlayerWin)
            {
                winner = mFightingCompetitors[1];
                loser = mFightingCompetitors[0];
            }
            else
            {
                winner = mFightingCompetitors[0];
                loser = mFightingCompetitors[1];
            }

            MapEntityModel.Instance.GetEntityData(mFightingCompetitors[0].EntityID).State = EntityState.Normal;
        }

        // The winner is promoted here; RoundEnd only adds the point and messages.
        PromotionChrIDList.Add(winner.ChrID);
        var winnerChr = CharacterModel.Instance.GetChrByID(winner.ChrID);
        // Both fighters, the player included, are recovered after the real battle.
        winnerChr.Recover(true, true, true, true);

        var loserChr = CharacterModel.Instance.GetChrByID(loser.ChrID);
        loserChr.Recover(true, true, true, true);

        // hasPlayer true skips the move narration and the potential reward inside RoundEnd.
        RoundEnd(winner, loser, true);
    }

    /// <summary>
    /// Awards a point to the winner and queues the narration. For NPC-only bouts it also narrates
    /// one move from each side and grants the leader potential, e.g. WuXing 10 gives
    /// ceil(10*4*0.9..1.1) = 36 to 44.
    /// </summary>
    void RoundEnd(CompetitorData winner, CompetitorData loser, bool hasPlayer)
    {
        // RoundState goes back to 0 so the next finished message draws the next pair.
        RoundState = 0;
        winner.Score++;

        var winnerChr = CharacterModel.Instance.GetChrByID(winner.ChrID);
        var loserChr = CharacterModel.Instance.GetChrByID(loser.ChrID);
        var chatTextBuilder = Custom.Util.GetStringBuilder();

        var questMessageData = PanelQuestMessage.GetQuestMessageData(QuestMessageType.Common);
        questMessageData.OnFinish = NextStep;

        // Both fighters' attack skills are fetched up front because the closing remark may name
        // either one.
        MartialSkillData atkSkill0 = winnerChr.GetAtkMartialSkill();
        MartialSkillInfo martialSkillInfo0 = MartialSkillModel.Instance.GetSkillInfoByID(atkSkill0.ID);
        MartialSkillData atkSkill1 = loserChr.GetAtkMartialSkill();
        MartialSkillInfo martialSkillInfo1 = MartialSkillModel.Instance.GetSkillInfoByID(atkSkill1.ID);

        if (!hasPlayer)
        {
            // Each side's random normal move supplies one narration line; a null move or an empty
            // cast description adds nothing.
            int atkSkillType0 = winnerChr.GetAtkMartialSkillType();
            var martialMove0 = atkSkill0.GetRandomNormalMove(atkSkillType0);
            if (martialMove0 != null)
            {
                var castDesc = martialSkillInfo0.GetMovesText(martialMove0.ID, "CastDesc");
                // Placeholders are replaced across the whole builder right after each line is
                // appended, so the first line is already filled when the second line's Attacker
                // and Defender are swapped in.
                if (castDesc.Length > 0)
                {
                    chatTextBuilder.AppendLine(castDesc);
                    chatTextBuilder.ReplaceParam("Attacker", winnerChr?.GetName());
                    chatTextBuilder.ReplaceParam("Defender", loserChr?.GetName());
                    chatTextBuilder.ReplaceParam("AtkWeapon", winnerChr?.GetWeaponName());
                    chatTextBuilder.ReplaceParam("DefWeapon", loserChr?.GetWeaponName());
                    chatTextBuilder.ReplaceParam("BodyPart", CharacterModel.Instance.GetRandomBodyPart().GetName());
                }
            }

            int atkSkillType1 = loserChr.GetAtkMartialSkillType();
            var martialMove1 = atkSkill1.GetRandomNormalMove(atkSkillType1);
            if (martialMove1 != null)
            {
                var castDesc = martialSkillInfo1.GetMovesText(martialMove1.ID, "CastDesc");
                if (castDesc.Length > 0)
                {
                    chatTextBuilder.AppendLine(castDesc);
                    chatTextBuilder.ReplaceParam("Attacker", loserChr?.GetName());
                    chatTextBuilder.ReplaceParam("Defender", winnerChr?.GetName());
                    chatTextBuilder.ReplaceParam("AtkWeapon", loserChr?.GetWeaponName());
                    chatTextBuilder.ReplaceParam("DefWeapon", winnerChr?.GetWeaponName());
                    chatTextBuilder.ReplaceParam("BodyPart", CharacterModel.Instance.GetRandomBodyPart().GetName());
                }
            }

            if (chatTextBuilder.Length > 0)
            {
                var leader = CharacterModel.Instance.GetLeader();

                int addPotential = Mathf.CeilToInt(leader.GetCurrentValue(CharacterPropertyType.WuXing) * 4 * UnityEngine.Random.Range(0.9f, 1.1f));
                chatTextBuilder.AppendLine();
                chatTextBuilder.AppendFormat(Singleton<LocalizationManager>.Instance.GetText(709), addPotential.ToString());
                leader.AddPotential(addPotential, false);
                // Narration and potential gain happen only when at least one move text was
                // produced.
                questMessageData.AddMessage(string.Empty, chatTextBuilder.ToString());
            }
        }

        // Clear drops the narration, which has already been copied into a message; the builder is
        // reused for text 703 announcing the winner.
        chatTextBuilder.Clear();
        chatTextBuilder.Append(Singleton<LocalizationManager>.Instance.GetText(703));
        chatTextBuilder.ReplaceParam("ENTITY", winnerChr.GetName());
        questMessageData.AddMessage(string.Empty, chatTextBuilder.ToString());

        chatTextBuilder.Clear();
        // The closing remark praises either the winner's or the loser's skill at even odds.
        if (UnityEngine.Random.value < 0.5f)
        {
            chatTextBuilder.AppendFormat(Singleton<LocalizationManager>.Instance.GetText(704), winnerChr.GetName(), martialSkillInfo0.GetName());
        }
        else
        {
            chatTextBuilder.AppendFormat(Singleton<LocalizationManager>.Instance.GetText(705), loserChr.GetName(), martialSkillInfo1.GetName());
        }
        questMessageData.AddMessage(HostEntity?.ID, chatTextBuilder.ToString());
        Custom.Util.RecycleStringBuiler(chatTextBuilder);

        // The queued lines play in order and their OnFinish hands control back to NextStep.
        RecordModel.Instance.ShowQuestMessage(questMessageData);
    }

    /// <summary>
    /// Descending by score, e.g. scores 3, 1 and 2 sort as 3, 2, 1.
    /// </summary>
    int SortCompetitor(CompetitorData competitor1, CompetitorData competitor2)
    {
        return -competitor1.Score.CompareTo(competitor2.Score);
    }

    /// <summary>
    /// Rewards NPCs with common prize items scaled by score (score+1, clamped to 1..5), then pays
    /// the player: e.g. score 2 gives 3 items, 20 points, 60 prestige, plus 10 points and 100
    /// prestige for first place.
    /// </summary>
    public void AllRoundEnd()
    {
        // Stored in quarters; OnQuarterChanged compares the clock against this value plus 24.
        mUserData.RoundEndTime = TimeModel.Instance.TotalQuarters;
        // EndCompetion disables festival 8 as well, so it is off whichever way the event closes.
        FestivalModel.Instance.DisableFestival(8);
        PromotionChrIDList.Clear();
        NotCompetedChrIDList.Clear();

        // 发奖励
        int selfScore = 0;
        // Defaults to 1, so if no player entry is found the first-place bonus still applies.
        int rank = 1;
        // The player's entry is recognised by its null EntityID; its score and rank are kept for
        // the player rewards and it gets no NPC prize.
        foreach (var pair in mUserData.CompetitorMap)
        {
            if (pair.Value.EntityID == null)
            {
                selfScore = pair.Value.Score;
                rank = pair.Value.Rank;
                continue;
            }

            // Score plus one, kept within 1 to 5, e.g. score 0 gives 1 item and score 6 gives 5.
            int amount = Mathf.Clamp(pair.Value.Score + 1, 1, 5);

            // Entrants whose character no longer resolves get neither item nor social record.
            var character = CharacterModel.Instance.GetChrByID(pair.Value.ChrID);
            if (character != null)
            {
                using (ListPool<ItemData>.Block(out var itemDataList))
                {
                    ItemModel.Instance.GenerateItemDataFromInfo(mGameData.CommonPrizeID,
                                                                itemDataList,
                                                                amount);

                    // 一定只会生成一个物品
                    var itemData = itemDataList[0];

                    // A character without a backpack gets an empty one first, so MoveItem has a
                    // target.
                    character.Backpack ??= new();
                    ItemModel.Instance.MoveItem(itemData, itemData.Amount, null,
                                                character.Backpack, false);
                }

                ChrSocialData socialData = SocialContactModel.Instance.GetSocialData(character.ID);
                // The social record's parameter is the entrant's rank in Chinese numerals.
                socialData.AddRecord("60103", Singleton<LocalizationManager>.Instance.GetChineseNumber(pair.Value.Rank));
            }
        }
        
        // E.g. a player score of 0 gives 1 item, 2 points and 20 prestige; a score of 4 with first
        // place gives 5 items, 50 points and 200 prestige.
        int prizeAmount = Mathf.Clamp(selfScore + 1, 1, 5);
        int pointAmount = selfScore * 10;
        // A player with no wins still gets 2 points.
        if (pointAmount == 0) pointAmount = 2;
        int addPrestige = (selfScore + 1) * 20;

        if (rank == 1)
        {
            pointAmount += 10;
            addPrestige += 100;
        }

        // If the prize item info is missing, the player gets no items but still receives points
        // and prestige.
        if (ItemModel.Instance.TryGetItemInfo(mGameData.CommonPrizeID, out var itemInfo))
        {
            ItemModel.Instance.Inventory.AddItem(InventoryType.Backpack, itemInfo.ID,
                                                     prizeAmount);
        }

        // Points are added to the running total rather than replacing it.
        PointStoreModel.Instance.SetAccumulatePoint(mGameData.LunwuPointID, pointAmount,
                                                    ValueAlterMode.Increase);
        SchoolModel.Instance.ChangePrestige(addPrestige, MsgShowType.Record);

        // Set before clean-up so OnQuarterChanged starts counting the 24 quarters from
        // RoundEndTime.
        mUserData.State = LunWuState.AllRoundEnd;

        // 武道大会结束
        foreach (var pair in mUserData.CompetitorMap)
        {
            var competitor = pair.Value;

            // Entries that do not resolve to a CharacterEntity are skipped; only Normal entrants
            // still in the bout region are moved to the banquet hall.
            var competitorEntity = MapEntityModel.Instance.GetEntityData(competitor.EntityID) as CharacterEntity;
            if (competitorEntity == null) continue;

            if (competitorEntity.State == EntityState.Normal &&
                competitorEntity.LocationID == CompeteLocationID &&
                competitorEntity.RegionID == CompeteRegionID)
            {
                MapModel.Instance.MoveEntity(CompeteLocationID, "dating", competitorEntity);
            }
        }

        // 宴会大厅摆放宴会桌
        foreach (var tableInfoID in mGameData.DiningTables)
        {
            // Each DiningTables ID creates one entity in the hall; EndCompetion later destroys
            // hall entities whose InfoID is in the same list.
            using (ListPool<MapEntityData>.Block(out var entityDataList))
            {
                MapEntityModel.Instance.CreateEntityData(tableInfoID,
                                                         1,
                                                         entityDataList);
                foreach (var entityData in entityDataList)
                {
                    MapModel.Instance.MoveEntity(CompeteLocationID, "dating", entityData);
                }
            }
        }

        // First place here means the player's Rank, or the default 1 when no player entry was
        // found.
        if (rank == 1)
        {
            // 第一名解锁研制试丹线
            var questData = QuestModel.Instance.GetQuestData(mGameData.TrialQuestID);
            // The trial quest is only started if it does not exist yet, so winning again does not
            // reset its progress.
            if (questData == null)
            {
                // Stage 0 creates and starts the quest.
                QuestModel.Instance.SetQuestStage(mGameData.TrialQuestID, 0);
            }
        }
    }

    /// <summary>
    /// Clears the venue: resumes AI, destroys preset enemies that are not followers or school
    /// members, sends other outside NPCs away, removes banquet tables and items, and resets the
    /// host positions and the state.
    /// </summary>
    public void EndCompetion()
    {
        // Also disabled here, so cancelling through EndEvent turns the festival off too.
        FestivalModel.Instance.DisableFestival(8);

        foreach (var competitorData in mUserData.CompetitorMap.Values)
        {
            // The player's entry has no entity and is skipped.
            if (competitorData.EntityID == null) continue;

            if (MapEntityModel.Instance.GetEntityData(competitorData.EntityID) is CharacterEntity
                competitorEntity)
            {
                // The AI pause set by ChooseContestants is lifted from every entrant still in the
                // map, whatever their role.
                competitorEntity.RemoveTemporaryValue(EntityTempValue.PauseAI);
                if (competitorData.IsDefaultEnemy)
                {
                    // 如果是预设的参赛者则删除
                    if (!MapEntityModel.Instance.IsFollower(competitorEntity.ID) && !competitorEntity.GetTarget<Character>().IsJoinedSchool())
                    {
                        // Preset enemies are destroyed unless they have since become a follower or
                        // joined a school; in those cases they stay as ordinary characters.
                        MapEntityModel.Instance.AddToDestructionList(competitorEntity.ID, false);
                    }
                }
                else
                {
                    if (!MapEntityModel.Instance.IsFollower(competitorEntity.ID) && !competitorEntity.GetTarget<Character>().IsJoinedSchool())
                    {
                        if (competitorEntity.State == EntityState.Normal)
                        {
                            // Chosen NPCs who are not followers or school members and are still
                            // Normal are sent to a fixed destination away from the venue.
                            competitorEntity.MoveTo(-1, "hangzhou", "majiu");
                        }
                    }
                }
            }
        }

        // 清空宴会地点
        var regionInfo = MapModel.Instance.GetRegionInfo(CompeteLocationID,"dating");
        // Only the banquet hall is scanned, so items and tables elsewhere in the venue are
        // untouched.
        foreach (var entityID in regionInfo.EntityIDList)
        {
            var entityData = MapEntityModel.Instance.GetEntityData(entityID);
            // Only items and banquet tables are destroyed; other entities in the hall stay.
            if (entityData.GetEntityType() == MapEntityType.Item ||
                mGameData.DiningTables.Contains(entityData.InfoID))
            {
                MapEntityModel.Instance.AddToDestructionList(entityData.ID, false);
            }
        }

        // 武道会主持回原位
        var daozhu = MapEntityModel.Instance.GetEntityData("xuanyuandao-daozhu_0_20200513224554");
        // The host and the fixed entity named in the final ranking message both return to the bout
        // region.
        MapModel.Instance.MoveEntity(CompeteLocationID, CompeteRegionID, HostEntity);
        MapModel.Instance.MoveEntity(CompeteLocationID, CompeteRegionID, daozhu);

        // After this IsCompetitor returns false for everyone, the player included.
        mUserData.CompetitorMap.Clear();
        NotCompetedChrIDList.Clear();

        // NotStarted lets StartEvent run a new tournament.
        mUserData.State = LunWuState.NotStarted;

        // 如果玩家在悬远道就通知
        if (MapModel.Instance.IsPlayerPosition(CompeteLocationID,"dating") is true)
        {
            // The notice with text 1583 appears only when the player is in the banquet hall at
            // clean-up.
            RecordModel.Instance.AddRecordWithTextID(CustomColor.Normal, "1583");
        }
    }

    /// <summary>
    /// Still true during the tournament for the player's own ChrID, because the player is added to
    /// the map.
    /// </summary>
    public bool IsCompetitor(int chrID)
    {
        // Covers all entrants from selection until EndCompetion clears the map, including the 24
        // quarters after the final ranking.
        return mUserData.CompetitorMap.ContainsKey(chrID);
    }

    #region mod相关方法
    /// <summary>
    /// This model stores nothing per mod.
    /// </summary>
    void IModel.SaveMod(ulong modID)
    {
    }

    int IModel.GetModFileCount(ModInfo modInfo)
    {
        // Reports zero mod files, so there is no mod data to load here.
        return 0;
    }

    /// <summary>
    /// Mod game data is ignored; only the base game data from LoadGameData is used.
    /// </summary>
    void IModel.LoadModGameData(ModInfo modInfo)
    {
    }
    #endregion
}
