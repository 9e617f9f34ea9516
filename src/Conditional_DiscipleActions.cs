/*
 * Behavior Designer tasks that run a character's social life: each Conditional decides whether a
 * branch may proceed, and each Action carries out one visit, harassment, marriage, breakup,
 * argument or insult. Every task reads the same SharedAIData, whose AI, AIChr and AIEntity give
 * the acting AI, its Character and its map entity. Most shared state lives in the per-character
 * social data from SocialContactModel: conditionals compare the game clock with its
 * NextEntertainment and NextInteraction times, and actions push those times forward, write records
 * and change impressions. DAIConditionInteraction must run before the entertainment and social
 * conditionals, because it writes the InteractionType they test. Player-facing text goes to
 * RecordModel only when the acting entity's map and region match the player's position.
 */
using BehaviorDesigner.Runtime.Tasks;
using Custom;
using UnityEngine;

/// <summary>
/// A timed task. OnStart fixes a deadline 45 game minutes ahead, OnUpdate keeps returning Running
/// until the clock reaches it, and OnEnd applies the cooldown, modifier and record. Example: a
/// start at minute 1000 returns Success from minute 1045 on.
/// </summary>
public class DAIActionVisitGarden : Action
{
    //游玩
    //前往府内的游戏厅游玩.
    //
    //弟子对话：
    //前往游戏厅娱乐
    //
    //普通记录：
    //{0}和{1}一起前往府内游戏厅玩耍
    public SharedAIData mAIData;

    /// <summary>
    /// Absolute deadline in TimeModel total minutes. OnStart rewrites it each time the task starts,
    /// so OnUpdate relies on OnStart having run first for the current run.
    /// </summary>
    private int EndTime;

    public override void OnStart()
    {
        base.OnStart();
        EndTime = TimeModel.Instance.TotalMinutes + 45;
    }

    public override TaskStatus OnUpdate()
    {
        // The test is >= rather than ==, so a clock that jumps past the deadline still ends the
        // task.
        if (TimeModel.Instance.TotalMinutes >= EndTime)
        {
            return TaskStatus.Success;
        }

        return TaskStatus.Running;
    }

    // Called once the task is completed
    public override void OnEnd()
    {
        // All effects of the visit are applied here in OnEnd rather than in OnUpdate, so they take
        // place when the task ends instead of on the tick that returns Success.
        var teller = mAIData.Value.AIEntity;
        var ai = mAIData.Value.AI;
        var chr = mAIData.Value.AIChr;

        // While the AI is releasing, this returns before base.OnEnd, so no cooldown, modifier or
        // record is written.
        if (ai.Releasing)
        {
            return;
        }

        base.OnEnd();
        // The NextEntertainment time set below is the one DAIConditionVisitGarden tests. Example:
        // ending at minute 1045 allows the next visit from minute 1285 (1045 + 240).
        var socialData   = SocialContactModel.Instance.GetSocialData(chr.ID);
        //下次娱乐时间
        socialData.SetTime(SocialTimeEnum.NextEntertainment, TimeModel.Instance.TotalMinutes + 240);
        chr.AddModifier("school-entertainment", 720);
        // The record's place names come from the teller entity's current location and region, and
        // they fill the format arguments of record text "60096" in that order.
        MapInfo mapInfo           = MapModel.Instance.GetMapInfo(teller.LocationID);
        RegionInfo regionInfo     = MapModel.Instance.GetRegionInfo(teller.LocationID, teller.RegionID);
        SocialContactModel.Instance.AddRecord(chr.ID, "60096", mapInfo.GetName(), regionInfo.GetName());
    }
}

/// <summary>
/// Gate for the visit. It succeeds only when the NextEntertainment cooldown has passed and finished
/// building 26 exists with entity data. On success it stores that building's location and region in
/// the AI's MapID and RegionID string arguments for later tasks to read.
/// </summary>
public class DAIConditionVisitGarden : Conditional
{
    public SharedAIData            mAIData;
    public override TaskStatus OnUpdate()
    {
        var       ai    = mAIData.Value.AI;
        var       chr   = mAIData.Value.AIChr;
        var       socialData  = SocialContactModel.Instance.GetSocialData(chr.ID);
        //冷却时间
        if (TimeModel.Instance.TotalMinutes >= socialData.GetTime(SocialTimeEnum.NextEntertainment))
        {
            // A null result means no such building is finished, and the condition falls through to
            // Failure.
            var gameLevel = BuildingModel.Instance.GetFinishedBuilding(26);
            if (gameLevel != null)
            {
                var gameData = MapEntityModel.Instance.GetEntityData(gameLevel.EntityID);
                if (gameData != null)
                {
                    // The arguments are written only on the success path. On failure they keep
                    // whatever values an earlier run left.
                    ai.SetStringArg(AIArgType.MapID, gameData.LocationID);
                    ai.SetStringArg(AIArgType.RegionID, gameData.RegionID);
                    return TaskStatus.Success;
                }
            }
        }
        return TaskStatus.Failure;
    }
}

/// <summary>
/// Completes in a single tick. It returns Failure when TryGetInteractEntity finds nobody, and
/// otherwise returns Success after setting the cooldown, rolling the outcome, writing records for
/// both sides, changing impressions and, when the player is present, narrating.
/// </summary>
public class DAIActionHarass : Action
{
    //调戏
    //和刺激的人搭话, 调戏一番.
    //调戏后被调戏的人对施害者产生一定的印象下降, 有一定概率成功
    //
    //弟子对话：
    //桀桀桀...
    //
    //普通记录：
    //{0}去调戏{1}
    //
    //特殊记录：
    //{0}调戏你+{1}印象
    //
    //调戏成功：
    //{0}被{1}调戏你的事件, {1}对你+{2}印象
    //
    //被人调戏成功：
    //{0}调戏你+{1}印象
    public SharedAIData mAIData;

    public override TaskStatus OnUpdate()
    {
        var entity  = mAIData.Value.AIEntity;
        var chr      = mAIData.Value.AIChr;
        var socialData = SocialContactModel.Instance.GetSocialData(chr.ID);

        CharacterEntity targetEntity;
        if (TryGetInteractEntity(socialData, out targetEntity))
        {
            // The cooldown starts as soon as a target is found, before the roll, so success and
            // refusal both block DAIConditionInteraction for InteractionCDTime minutes.
            socialData.SetTime(SocialTimeEnum.NextInteraction, TimeModel.Instance.TotalMinutes + MapEntityAIModel.Instance.mGameData.InteractionCDTime);
            Character targetChr = targetEntity.GetTarget<Character>();

            int deltaImpression;
            bool agree = false;

            //根据调戏对象的气质与调戏者的颜值计算是否成功
            int knowledgeContact = chr.GetKnowledgeLevel("contact");
            int chrGlamour       = chr.GetCurrentValue(CharacterPropertyType.Appearance);
            // Random.Range with int bounds excludes the upper bound, so the roll is 0 to
            // agreeParam-1 and success needs at least 41. Example: contact knowledge 50 and
            // appearance 60 give ceil(5 + 60) = 65, so 24 of 65 rolls (41..64) succeed. Any
            // agreeParam of 41 or less can never succeed.
            int agreeParam       = Mathf.CeilToInt((knowledgeContact * 0.1f) + (chrGlamour));
            if (Random.Range(0, agreeParam) > 40)
            {
                agree = true;
            }

            MapInfo  mapInfo     = MapModel.Instance.GetMapInfo(entity.LocationID);
            var       _mapName   = mapInfo.GetName();
            RegionInfo regionInfo = MapModel.Instance.GetRegionInfo(entity.LocationID, entity.RegionID);
            var       _region    = regionInfo.GetName();

            //自己贴一条调戏记录
            if (agree)
            {
                // Each outcome writes a record for the actor through its own social data and a
                // matching record for the target through SocialContactModel, each naming the other
                // party.
                deltaImpression = 5000;
                socialData.AddRecord(ConstText.EntityHarassAgree, _mapName, _region, targetEntity.GetName());
                SocialContactModel.Instance.AddRecord(targetChr.ID, ConstText.EntityBeHarassedAgree, _mapName, _region, entity.GetName());
            }
            else
            {
                deltaImpression = -5000;
                socialData.AddRecord(ConstText.EntityHarass, _mapName, _region, targetEntity.GetName());
                SocialContactModel.Instance.AddRecord(targetChr.ID, ConstText.EntityBeHarassed, _mapName, _region, entity.GetName());
            }
            // The actor's impression of the target always rises by 5000, while the target's
            // impression of the actor moves by deltaImpression: +5000 on success, -5000 on
            // refusal.
            SocialContactModel.Instance.ChangeImpression(chr.ID, targetChr.ID, 5000);
            if (deltaImpression != 0)
            {
                SocialContactModel.Instance.ChangeImpression(targetChr.ID, chr.ID, deltaImpression);
            }
            // Narration is added only when the actor stands in the player's map and region.
            if (MapModel.Instance.IsPlayerPosition(entity.LocationID, entity.RegionID))
            {
                //自己角色进行文字播报
                var leaderColor = CustomColor.Teal;
                string playerName;
                // When the target is the leader, the localized ConstText.You text replaces the
                // name, so the lines address the player directly.
                if (targetChr.ID == CharacterModel.Instance.mUserData.LeaderChrID)
                {
                    playerName = Singleton<LocalizationManager>.Instance.GetText(ConstText.You);
                } else
                {
                    playerName = targetChr.GetName();
                }
                // Gender 0 picks a template from MaleHarassTexts with two arguments. Any other
                // gender picks from FemaleHarassTexts and passes an extra respect term from
                // GetRespect. The int Random.Range index covers 0 to Length-1.
                if (chr.Gender == 0)
                {
                    //对NPC进行对话
                    var dialogTpl = ConstText.MaleHarassTexts[Random.Range(0, ConstText.MaleHarassTexts.Length)];
                    //{A}看着{B}
                    var text = Singleton<LocalizationManager>.Instance.FormatTextID(dialogTpl, chr.GetName(), playerName); //对NPC进行对话
                    RecordModel.Instance.AddRecord(leaderColor, text);
                } else
                {
                    //{A}看着{B}
                    var respect = Singleton<LocalizationManager>.Instance.GetRespect(chr, targetChr);
                    var dialogTpl = ConstText.FemaleHarassTexts[Random.Range(0, ConstText.FemaleHarassTexts.Length)];
                    var text = Singleton<LocalizationManager>.Instance.FormatTextID(dialogTpl, chr.GetName(), playerName, respect); //对NPC进行对话
                    RecordModel.Instance.AddRecord(leaderColor, text);
                }

                // The outcome line is always added in Normal color: "1116" on refusal and "1117"
                // on success, both with the target's name first.
                if (!agree)
                {
                    var text = Singleton<LocalizationManager>.Instance.FormatTextID("1116", playerName, chr.GetName());
                    RecordModel.Instance.AddRecord(CustomColor.Normal, text);
                } else
                {
                    var text = Singleton<LocalizationManager>.Instance.FormatTextID("1117", playerName, chr.GetName());
                    RecordModel.Instance.AddRecord(CustomColor.Normal, text);
                }
            }
            return TaskStatus.Success;
        }
        return TaskStatus.Failure;
    }

    /// <summary>
    /// Finds a harassment target. It passes a relationship gate and a nature-based chance, collects
    /// every character entity in the actor's region that meets all the filters, and returns one of
    /// them through GetRandomValue. It returns false with a null target when any step fails.
    /// </summary>
    private bool TryGetInteractEntity(ChrSocialData socialData, out CharacterEntity targetEntity)
    {
        var entity = mAIData.Value.AIEntity;
        var chr     = mAIData.Value.AIChr;
        targetEntity = null;

        // When WantRelationshipWithOthers rejects, no random roll is spent.
        if (!SocialContactModel.Instance.WantRelationshipWithOthers(chr, socialData))
            return false;
        //有一定概率调戏
        var chance = 0.5f;
        var nature = chr.GetNature();
        switch ((ChrNature)nature)
        {
            case ChrNature.Frank:
            case ChrNature.Honest:
                chance = 0;
                break;
            case ChrNature.Sinister:
            case ChrNature.Cruel:
                chance = 1;
                break;
            default:
                break;
        }
        if (chance == 0 || Random.value > chance)
            return false;

        RegionInfo regionInfo = MapModel.Instance.GetRegionInfo(entity.LocationID, entity.RegionID);
        // The using declaration disposes the pooled block when the method returns, so tempList
        // must not be kept. Only the chosen element leaves through targetEntity.
        using var _ = ListPool<CharacterEntity>.Block(out var tempList);
        foreach (var entityID in regionInfo.EntityIDList)
        {
            if (entityID == entity.ID) continue;
            // The leader is excluded only while the map is moving, updating or teleporting. At
            // other times the leader can be picked like anyone else.
            bool moving = MapModel.Instance.IsMoving || MapModel.Instance.IsUpdating || MapModel.Instance.IsTeleporting;
            CharacterEntity targetEntity1 = MapEntityModel.Instance.GetEntityData(entityID) as CharacterEntity;
            if (targetEntity1 == null) continue;
            {
                // The target's Gender must equal 1 minus the actor's, so an actor of gender 0
                // accepts only targets of gender 1, and the reverse.
                Character target = targetEntity1.GetTarget<Character>();
                //跳过玩家
                if (target.ID == CharacterModel.Instance.mUserData.LeaderChrID && moving)
                {
                    continue;
                }
                //目标性别需要相反
                if (target.Gender != 1 - chr.Gender) continue;
                //目标不能在杀人, 精神状态也不能在杀人
                var result         = MapEntityAIModel.Instance.CanBeDiscipleAITarget(targetEntity1.TargetID);
                // Targets rejected by CanBeDiscipleAITarget are skipped before any relation or
                // impression checks.
                if (result == false) continue;
                //跳过师徒夫妻
                var existingRelation = socialData.GetRelation(target.ID);
                // Any relation entry whose RelationList is non-null excludes the target, even if
                // that list is empty.
                if (existingRelation?.RelationList != null)
                    continue;
                //目标好感必须大于50
                if (socialData.GetImpression(target.ID) < 5000)
                    continue;
                //目标颜值必须大于25
                if (target.GetRealAge() >= 40 || target.GetCurrentValue(CharacterPropertyType.Appearance) < 25) continue;
                // A target is added only if the actor's impression of it is at least 5000, its
                // real age is under 40 and its appearance is at least 25.
                tempList.Add(targetEntity1);
            }
        }
        if (tempList.Count > 0)
        {
            // If there are no candidates, targetEntity stays null and the method returns false.
            targetEntity = tempList.GetRandomValue();
            return true;
        }
        return false;
    }
}

/// <summary>
/// Cooldown gate for all interactions. When NextInteraction has passed, it draws a fresh
/// InteractionType from DiscipleInteractionWeightMap, passing 30 as the second argument. On Failure
/// the old InteractionType is left in place.
/// </summary>
public class DAIConditionInteraction : Conditional
{
    public SharedAIData            mAIData;
    public override TaskStatus OnUpdate()
    {
        var       chr          = mAIData.Value.AIChr;
        var       ai           = mAIData.Value.AI;
        TaskStatus state         = TaskStatus.Failure;
        var       socialData = SocialContactModel.Instance.GetSocialData(chr.ID);
        //冷却时间
        if (TimeModel.Instance.TotalMinutes >= socialData.GetTime(SocialTimeEnum.NextInteraction))
        {
            state                 = TaskStatus.Success;
            // The entertainment and social conditionals below only read this value, so this task
            // has to run earlier in the same pass to give them a fresh draw.
            ai.InteractionType    = Util.GetRandomByWeight(MapEntityAIModel.Instance.mGameData.DiscipleInteractionWeightMap, 30);
        }
        return state;
    }
}

public class DAIConditionInteractionEntertainment : Conditional
{
    public SharedAIData mAIData;

    public override TaskStatus OnUpdate()
    {
        //随机交互类型
        TaskStatus state = TaskStatus.Failure;
        // Succeeds only for interaction type 3, the value drawn by DAIConditionInteraction.
        if (mAIData.Value.AI.InteractionType == 3)
        {
            state = TaskStatus.Success;
        }
        return state;
    }
}

public class DAIConditionInteractionSocial : Conditional
{
    public SharedAIData mAIData;

    public override TaskStatus OnUpdate()
    {
        //随机交互类型
        TaskStatus state = TaskStatus.Failure;
        // Succeeds only for interaction type 0. Any other drawn value fails both this and the
        // entertainment check.
        if (mAIData.Value.AI.InteractionType == 0)
        {
            state = TaskStatus.Success;
        }
        return state;
    }
}

//联姻
//
//和喜欢的人成为情侣, 并让双方解除原先情侣关系.
//
//无需概率
//请保证道侣同意联姻
//
//弟子对话：
//我们结婚吧...
//
//结婚记录：
//{0}和{1}结婚了
public class DAIActionMarry : Action
{
    public SharedAIData mAIData;

    /// <summary>
    /// Picks the lover to marry. With none, it fails without starting a cooldown. Otherwise it
    /// starts the cooldown, sends the actor toward the lover's location, calls Marry and, when the
    /// player is present, adds four lines.
    /// </summary>
    public override TaskStatus OnUpdate()
    {
        var propry = mAIData.Value.AIEntity;
        var chr     = mAIData.Value.AIChr;
        var socialData = SocialContactModel.Instance.GetSocialData(chr.ID);
        // GetMarryEntity returns null both when the proposal conditions fail and when no lover
        // passes the filters.
        var targetEntity = GetMarryEntity(socialData);
        if (targetEntity == null)
        {
            return TaskStatus.Failure;
        }
        var  targetChr     = targetEntity.GetTarget<Character>();

        //进入冷却
        socialData.SetTime(SocialTimeEnum.NextInteraction, TimeModel.Instance.TotalMinutes + MapEntityAIModel.Instance.mGameData.InteractionCDTime);

        //移动至isLover的位置
        propry.MoveTo(-1, targetEntity.LocationID, targetEntity.RegionID, false);

        // The cooldown and move are issued before Marry, so they happen on every successful run,
        // whether or not the player sees it.
        SocialContactModel.Instance.Marry(chr.ID, targetChr.ID, true);

        if (MapModel.Instance.IsPlayerPosition(propry.LocationID, propry.RegionID))
        {
            // Each participant gets its own line, and the text ID depends on that character's
            // GetGender: 1 selects "1128" or "1130", any other value "1129" or "1131". That
            // character's name is always the first argument.
            if (chr.GetGender() == 1)
            {
                //【你】与【男主角的名字】结婚了！
                var text = Singleton<LocalizationManager>.Instance.FormatTextID("1128", chr.GetName(), targetChr.GetName());
                RecordModel.Instance.AddRecord(CustomColor.Teal, text);
            } else
            {
                //【女主角的名字】与【你】结婚了！
                var text = Singleton<LocalizationManager>.Instance.FormatTextID("1129", chr.GetName(), targetChr.GetName());
                RecordModel.Instance.AddRecord(CustomColor.Teal, text);
            }

            if (targetChr.GetGender() == 1)
            {
                //【你】与【男主角的名字】结婚了！
                var text = Singleton<LocalizationManager>.Instance.FormatTextID("1130", targetChr.GetName(), chr.GetName());
                RecordModel.Instance.AddRecord(CustomColor.Teal, text);
            } else
            {
                //【女主角的名字】与【你】结婚了！
                var text = Singleton<LocalizationManager>.Instance.FormatTextID("1131", targetChr.GetName(), chr.GetName());
                RecordModel.Instance.AddRecord(CustomColor.Teal, text);
            }
        }
        return TaskStatus.Success;
    }

    /// <summary>
    /// Returns the valid lover the actor likes most. Lovers are skipped when they are missing,
    /// rejected by CanBeDiscipleAITarget, the leader, lacking a character entity, refused by
    /// CanMarry, or still in mourning. It returns null when CheckProposalCommonCondition fails.
    /// </summary>
    private CharacterEntity GetMarryEntity(ChrSocialData socialData)
    {
        var chr = mAIData.Value.AIChr;
        var canUse = SocialContactModel.Instance.CheckProposalCommonCondition(socialData);

        if (canUse == false)
        {
            return null;
        }
        CharacterEntity targetLover = null;

        // Starting at -1 means any lover with an impression of 0 or more can win, but one with a
        // negative impression never can. Example: impressions 3000 and 8000 choose the 8000 lover,
        // and because the test is strict, a tie keeps the earlier lover in LoverList.
        var impression    = -1;
        //从相恋对象中选择印象最高的
        foreach (var loverID in socialData.LoverList)
        {
            var lover = CharacterModel.Instance.GetChrByID(loverID);
            if (lover == null || !MapEntityAIModel.Instance.CanBeDiscipleAITarget(loverID))
                continue;
            //跳过玩家
            if (loverID == CharacterModel.Instance.mUserData.LeaderChrID)
            {
                continue;
            }
            CharacterEntity loverEntity = MapEntityModel.Instance.GetEntityByChrID(loverID) as CharacterEntity;
            if (loverEntity == null)
                continue;
            if (!loverEntity.CanMarry(chr.ID))
            {
                continue;
            }
            var loverSocial = SocialContactModel.Instance.GetSocialData(loverEntity.TargetID);
            // A lover whose Mourning time is still later than the current minute is skipped.
            if (loverSocial.GetTime(SocialTimeEnum.Mourning) > TimeModel.Instance.TotalMinutes)
            {
                continue;
            }
            var value = socialData.GetImpression(loverID);
            if (value > impression)
            {
                targetLover = loverEntity;
                impression    = value;
            }
        }

        return targetLover;
    }
}

//分手
//
//对于心怡对象的心理悬案, 弟子只会主动分手.
//
//分手时, 主角名字贴记录, 消息展示第三人称的名字和男女主.
//
//无需概率
//请保证道侣同意分手
//
//弟子对话：
//我们分手吧...
//
//分手记录：
//{0}和{1}分手了
//
//用户提示：
//无需处理
public class DAIActionSeparate : Action
{
    public SharedAIData mAIData;

    /// <summary>
    /// Always returns Success. A Loyal actor leaves at once without a cooldown or breakup, and so
    /// does an actor with no breakup target.
    /// </summary>
    public override TaskStatus OnUpdate()
    {
        var entity = mAIData.Value.AIEntity;
        var chr     = mAIData.Value.AIChr;

        if (chr.ContainCharacteristicFlag(CharacteristicFlags.Loyal))
        {
            return TaskStatus.Success;
        }

        var socialData = SocialContactModel.Instance.GetSocialData(chr.ID);
        CharacterEntity targetEntity;
        //离婚
        if (TryGetBreakupEntity(socialData, out targetEntity))
        {
            var  targetChr     = targetEntity.GetTarget<Character>();
            //进入冷却
            socialData.SetTime(SocialTimeEnum.NextInteraction, TimeModel.Instance.TotalMinutes + MapEntityAIModel.Instance.mGameData.InteractionCDTime);
            //移动至isLover的位置
            //玩家当前的所在位置
            if (targetChr.ID == CharacterModel.Instance.mUserData.LeaderChrID)
            {
                // For the leader, the move goes to the player's stored location in MapModel rather
                // than the leader entity's own location.
                entity.MoveTo(-1, MapModel.Instance.mUserData.LocationID, MapModel.Instance.mUserData.RegionID, false);
            } else
            {
                entity.MoveTo(-1, targetEntity.LocationID, targetEntity.RegionID, false);
            }

            // Breakup runs before the narration. Narration is skipped entirely when the partner is
            // the leader, and otherwise shown only when the player shares the actor's map and
            // region.
            SocialContactModel.Instance.Breakup(chr, targetChr);
            if (!(targetChr.ID == CharacterModel.Instance.mUserData.LeaderChrID))
            {
                if (MapModel.Instance.IsPlayerPosition(entity.LocationID, entity.RegionID))
                {
                    //【你】与【女主角的名字】分手了！
                    {
                        var text = Singleton<LocalizationManager>.Instance.FormatTextID("1143", chr.GetName(), targetChr.GetName());
                        RecordModel.Instance.AddRecord(CustomColor.Teal, text);
                    }
                    // The partner's nature picks the follow-up line: Cunning uses "1145", Sinister
                    // and Cruel use "1146" with both names, and every other nature uses "1144".
                    switch (targetChr.GetNature())
                    {
                        case (int)ChrNature.Cunning:
                            {
                                //【女主角的名字】温婉说道：“无论到哪里，我始终记得，你是我的好夫君...”
                                var text = Singleton<LocalizationManager>.Instance.FormatTextID("1145", targetChr.GetName());
                                RecordModel.Instance.AddRecord(CustomColor.Teal, text);
                            }
                            break;
                        case (int)ChrNature.Sinister:
                        case (int)ChrNature.Cruel:
                        {
                            //【女主角的名字】狠狠的瞪着你，说道：“小男人，我在这里等着你，等你明白，少了我你是什么也不是...”
                            var text = Singleton<LocalizationManager>.Instance.FormatTextID("1146", targetChr.GetName(), chr.GetName());
                            RecordModel.Instance.AddRecord(CustomColor.Teal, text);
                        }
                            break;
                        default:
                            {
                                //【女主角的名字】嫣然巧笑：“夫君，妾身会在这里等你，你办完事之后再回来找人家吧~”
                                var text = Singleton<LocalizationManager>.Instance.FormatTextID("1144", targetChr.GetName());
                                RecordModel.Instance.AddRecord(CustomColor.Teal, text);
                            }
                            break;
                    }
                }
            }
        }
        return TaskStatus.Success;
    }

    /// <summary>
    /// Chooses whom to leave. If the actor or the lover has ChrClass 1, that lover is taken at once
    /// and the loop stops, overriding any earlier pick. Otherwise the lover with the lowest
    /// impression wins. It returns false when there are no lovers or none qualifies.
    /// </summary>
    private bool TryGetBreakupEntity(ChrSocialData socialData, out CharacterEntity targetEntity)
    {
        var chr = mAIData.Value.AIChr;
        targetEntity = null;
        if (socialData.LoversCount == 0)
            return false;
        // The 100000 start means only lovers with an impression below 100000 can be picked on the
        // impression path.
        var impression = 100000;
        foreach (var loverID in socialData.LoverList)
        {
            var lover = CharacterModel.Instance.GetChrByID(loverID);
            if (lover == null || !MapEntityAIModel.Instance.CanBeDiscipleAITarget(loverID))
                continue;
            //跳过玩家
            if (loverID == CharacterModel.Instance.mUserData.LeaderChrID && (Singleton<MapEntityAIManager>.Instance.HaveFlag(AIFlag.HaveRevenger) || MapModel.Instance.IsUpdating || MapModel.Instance.IsTeleporting))
            {
                continue;
            }
            CharacterEntity loverEntity = MapEntityModel.Instance.GetEntityByChrID(loverID) as CharacterEntity;
            if (loverEntity == null)
                continue;
            //道侣
            if (chr.ChrClass == 1 || lover.ChrClass == 1)
            {
                targetEntity = loverEntity;
                break;
            }
            else
            {
                var value = socialData.GetImpression(loverID);
                // With two or fewer lovers, anyone above SperateImpressionThreshold is protected.
                // Example: threshold 6000 and lovers at 2000 and 9000 choose the 2000 lover. With
                // three or more lovers, nobody is protected and the lowest impression is chosen.
                if (value > MapEntityAIModel.Instance.mGameData.SperateImpressionThreshold && socialData.LoversCount <= 2)
                {
                    continue;
                }
                if (value < impression)
                {
                    impression         = value;
                    targetEntity = loverEntity;
                }
            }
        }
        if (targetEntity == null)
            return false;
        return true;
    }
}

//争吵
//
//可以和心怡对象争吵
//刚烈，阴险，残忍有概率直接争吵
//
//弟子对话：
//就坏就坏...
//
//部分记录也要写上对方的台词：
//例如：
//{1}说道：“整天都只知道工作！这日子没法过了，我们分手吧！”
public class DAIActionArgue : Action
{
    /// <summary>
    /// Argument between two characters: a single-tick action that fails when no target is found.
    /// Otherwise both sides get a "60048" record naming the other, both impressions fall, and both
    /// get the same modifier.
    /// </summary>
    public SharedAIData mAIData;

    public override TaskStatus OnUpdate()
    {
        var entity = mAIData.Value.AIEntity;
        var chr     = mAIData.Value.AIChr;

        CharacterEntity targetEntity;
        if (TryGetTalkEntity(out targetEntity))
        {
            var socialData                                                     = SocialContactModel.Instance.GetSocialData(chr.ID);
            var targetSocialData                                               = SocialContactModel.Instance.GetSocialData(targetEntity.TargetID);
            // The cooldown applies to the actor only; the target's NextInteraction is left
            // unchanged.
            socialData.SetTime(SocialTimeEnum.NextInteraction, TimeModel.Instance.TotalMinutes + MapEntityAIModel.Instance.mGameData.InteractionCDTime);
            Character      targetChr         = targetEntity.GetTarget<Character>();
            MapInfo mapInfo                    = MapModel.Instance.GetMapInfo(entity.LocationID);
            RegionInfo regionInfo              = MapModel.Instance.GetRegionInfo(entity.LocationID, entity.RegionID);
            socialData.AddRecord("60048", mapInfo.GetName(), regionInfo.GetName(), targetEntity.GetName());
            targetSocialData.AddRecord("60048", mapInfo.GetName(), regionInfo.GetName(), chr.GetName());
            if (MapModel.Instance.IsPlayerPosition(entity.LocationID, entity.RegionID))
            {
                string playerName;
                if (targetChr.ID == CharacterModel.Instance.mUserData.LeaderChrID)
                {
                    playerName = Singleton<LocalizationManager>.Instance.GetText(ConstText.You);
                } else
                {
                    playerName = targetChr.GetName();
                }
                //{A}对{B}不屑的说道...
                var text = Singleton<LocalizationManager>.Instance.FormatTextID("1140", chr.GetName(), playerName);
                RecordModel.Instance.AddRecord(CustomColor.Normal, text);
                text = Singleton<LocalizationManager>.Instance.FormatTextID("1141", chr.GetName(), playerName);
                RecordModel.Instance.AddRecord(CustomColor.Teal, text);
                text = Singleton<LocalizationManager>.Instance.FormatTextID("1142", playerName);
                RecordModel.Instance.AddRecord(CustomColor.Teal, text);
            }

            // The drop is mutual: each side's impression of the other falls by 10000.
            socialData.ChangeImpression(targetEntity.TargetID, -10000);
            targetSocialData.ChangeImpression(chr.ID, -10000);
            chr.AddModifier("school-contact-shengqi", 720);
            targetChr.AddModifier("school-contact-shengqi", 720);
            return TaskStatus.Success;
        } else
        {
            return TaskStatus.Failure;
        }
    }

    /// <summary>
    /// Collects every other character entity in the actor's region that CanBeDiscipleAITarget
    /// accepts, keeping those whose Moral has the opposite sign to the actor's, or all of them when
    /// the actor is Sinister, Cruel or Cunning. It then returns one through GetRandomValue. Unlike
    /// harassment, this applies no gender, relation or impression filter.
    /// </summary>
    private bool TryGetTalkEntity(out CharacterEntity targetEntity)
    {
        var entity = mAIData.Value.AIEntity;
        var chr     = mAIData.Value.AIChr;
        var nature = chr.GetNature();
        targetEntity = null;
        RegionInfo regionInfo = MapModel.Instance.GetRegionInfo(entity.LocationID, entity.RegionID);
        using var _ = ListPool<CharacterEntity>.Block(out var tempList);
        foreach (var entityID in regionInfo.EntityIDList)
        {
            if (entityID == entity.ID) continue;
            var moving     = MapModel.Instance.IsMoving || MapModel.Instance.IsUpdating || MapModel.Instance.IsTeleporting;
            var targetEntity1 = MapEntityModel.Instance.GetEntityData(entityID) as CharacterEntity;
            if (targetEntity1 == null) continue;
            {
                // The leader is skipped only while the map is moving, updating or teleporting.
                if (targetEntity1.TargetID == CharacterModel.Instance.mUserData.LeaderChrID && moving)
                {
                    continue;
                }
                //目标不能在杀人, 精神状态也不能在杀人
                var result = MapEntityAIModel.Instance.CanBeDiscipleAITarget(targetEntity1.TargetID);
                if (result == false) continue;
                Character target = targetEntity1.GetTarget<Character>();

                //性格冲险刚烈随机对象，性格中立，与善良，玩家人物与自己性格属性冲撞时随机对象
                if (target.GetCurrentValue(CharacterPropertyType.Moral) * chr.GetCurrentValue(CharacterPropertyType.Moral) < 0)
                {
                    tempList.Add(targetEntity1);
                } else if (nature is (int)ChrNature.Sinister or (int)ChrNature.Cruel || nature == (int)ChrNature.Cunning)
                {
                    tempList.Add(targetEntity1);
                }
            }
        }
        if (tempList.Count > 0)
        {
            targetEntity = tempList.GetRandomValue();
            return true;
        }
        return false;
    }
}

//羞辱
//
//弟子对话：
//少生气...
//
//部分记录也要写上对方的话：
//例如：
//{1}嘲讽着对{0}，说道：“就凭你？这些事还要我自己来做。”

public class DAIActionInsult : Action
{
    /// <summary>
    /// Insult: the same flow as the argument, but one-sided. The actor records "60092" and the
    /// target "60093", and only the target loses 10000 impression of the actor and receives the
    /// modifier.
    /// </summary>
    public SharedAIData mAIData;

    public override TaskStatus OnUpdate()
    {
        var entity = mAIData.Value.AIEntity;
        var chr     = mAIData.Value.AIChr;

        CharacterEntity targetEntity;
        if (TryGetTargetEntity(out targetEntity))
        {
            var socialData                                                 = SocialContactModel.Instance.GetSocialData(chr.ID);
            var targetSocialData                                           = SocialContactModel.Instance.GetSocialData(targetEntity.TargetID);
            // As with the argument, only the actor's NextInteraction cooldown moves forward.
            socialData.SetTime(SocialTimeEnum.NextInteraction, TimeModel.Instance.TotalMinutes + MapEntityAIModel.Instance.mGameData.InteractionCDTime);
            Character      targetChr     = targetEntity.GetTarget<Character>();
            MapInfo mapInfo                = MapModel.Instance.GetMapInfo(entity.LocationID);
            RegionInfo regionInfo          = MapModel.Instance.GetRegionInfo(entity.LocationID, entity.RegionID);
            socialData.AddRecord("60092", mapInfo.GetName(), regionInfo.GetName(), targetEntity.GetName());
            targetSocialData.AddRecord("60093", mapInfo.GetName(), regionInfo.GetName(), chr.GetName());
            if (MapModel.Instance.IsPlayerPosition(entity.LocationID, entity.RegionID))
            {
                string playerName;
                if (targetChr.ID == CharacterModel.Instance.mUserData.LeaderChrID)
                {
                    playerName = Singleton<LocalizationManager>.Instance.GetText(ConstText.You);
                } else
                {
                    playerName = targetChr.GetName();
                }
                // The first line also passes the target's personal pronoun as a third argument.
                // The second line puts the target's name, or the localized "You" text, first.
                var text = Singleton<LocalizationManager>.Instance.FormatTextID("60094", chr.GetName(), playerName, targetChr.GetPersonalPronoun());
                RecordModel.Instance.AddRecord(CustomColor.Normal, text);
                //{1}嘲讽着对{0}说道:就凭你这等货色?企图还想踩着奴家上位, 有点可笑...
                text = Singleton<LocalizationManager>.Instance.FormatTextID("60095", playerName, chr.GetName());
                RecordModel.Instance.AddRecord(CustomColor.Normal, text);
            }

            targetSocialData.ChangeImpression(chr.ID, -10000);
            targetChr.AddModifier("school-contact-chaofeng", 720);
            return TaskStatus.Success;
        } else
        {
            return TaskStatus.Failure;
        }
    }

    /// <summary>
    /// Uses the same candidate rules as TryGetTalkEntity. Here the three natures are written as one
    /// pattern, which accepts the same set.
    /// </summary>
    private bool TryGetTargetEntity(out CharacterEntity targetEntity)
    {
        var       entity = mAIData.Value.AIEntity;
        var       chr     = mAIData.Value.AIChr;
        var       nature  = chr.GetNature();
        targetEntity = null;
        RegionInfo      regionInfo = MapModel.Instance.GetRegionInfo(entity.LocationID, entity.RegionID);
        using var _          = ListPool<CharacterEntity>.Block(out var tempList);
        foreach (var entityID in regionInfo.EntityIDList)
        {
            if (entityID == entity.ID) continue;
            var moving     = MapModel.Instance.IsMoving || MapModel.Instance.IsUpdating || MapModel.Instance.IsTeleporting;
            var targetEntity1 = MapEntityModel.Instance.GetEntityData(entityID) as CharacterEntity;
            if (targetEntity1 == null) continue;
            {
                if (targetEntity1.TargetID == CharacterModel.Instance.mUserData.LeaderChrID && moving)
                {
                    continue;
                }
                //目标不能在杀人, 精神状态也不能在杀人
                var result = MapEntityAIModel.Instance.CanBeDiscipleAITarget(targetEntity1.TargetID);
                if (result == false) continue;
                Character target = targetEntity1.GetTarget<Character>();

                //性格冲险刚烈随机对象，性格中立，与善良，玩家人物与自己性格属性冲撞时随机对象
                if (target.GetCurrentValue(CharacterPropertyType.Moral) * chr.GetCurrentValue(CharacterPropertyType.Moral) < 0)
                {
                    tempList.Add(targetEntity1);
                } else if (nature is (int)ChrNature.Sinister or (int)ChrNature.Cruel or (int)ChrNature.Cunning)
                {
                    tempList.Add(targetEntity1);
                }
            }
        }
        if (tempList.Count > 0)
        {
            // The pooled list is released when the method returns, so only the chosen entity is
            // passed out.
            targetEntity = tempList.GetRandomValue();
            return true;
        }
        return false;
    }
}
