/*
 * Runs a sparring match between the AI character and a random eligible character in the same
 * region. TryGetCompeteEntity filters the region's occupants. OnUpdate then sets the interaction
 * cooldown, predicts the winner through BattleManager and writes player-visible records when the
 * player is present. It also applies experience, potential, rivalry modifiers, social records and
 * impression gains to both sides. When no opponent qualifies nothing changes, and the task returns
 * Success either way.
 */
using BehaviorDesigner.Runtime.Tasks;
using System.Collections.Generic;

/// <summary>
/// 执行比武行动
/// </summary>
public class EAIActionCompete : Action
{
    public SharedAIData mAIData;

    public override TaskStatus OnUpdate()
    {
        CharacterEntity entity = mAIData.Value.AIEntity;
        Character chr = mAIData.Value.AIChr;

        ChrSocialData socialData = SingletonMonoBehaviour<SocialContactModel>.Instance.GetSocialData(chr.ID);
        if (TryGetCompeteEntity(socialData, out CharacterEntity targetEntity))
        {
            socialData.SetTime(SocialTimeEnum.NextInteraction, SingletonMonoBehaviour<TimeModel>.Instance.TotalMinutes + SingletonMonoBehaviour<MapEntityAIModel>.Instance.mGameData.InteractionCDTime);
            Character target = targetEntity.GetTarget<Character>();

            //记录交互详情
            bool isPlayerPosition = SingletonMonoBehaviour<MapModel>.Instance.IsPlayerPosition(entity.LocationID, entity.RegionID);
            if (isPlayerPosition)
            {
                //1121	{0}提议与{1}进行比武切磋，双方互相拱手{2}
                string text = Singleton<LocalizationManager>.Instance.FormatTextID(ConstTextID.Id_1121, chr.GetName(), target.GetName(), Singleton<LocalizationManager>.Instance.GetRespect(chr, target));
                SingletonMonoBehaviour<RecordModel>.Instance.AddRecord(CustomColor.Teal, text);

                //1122	{0}也立刻拱手回礼表示同意
                text = Singleton<LocalizationManager>.Instance.FormatTextID(ConstTextID.Id_1122, target.GetName(), Singleton<LocalizationManager>.Instance.GetRespect(target, chr));
                SingletonMonoBehaviour<RecordModel>.Instance.AddRecord(CustomColor.Teal, text);

                //1132	比武正式开始
                text = Singleton<LocalizationManager>.Instance.GetText(ConstTextID.Id_1132);
                SingletonMonoBehaviour<RecordModel>.Instance.AddRecord(CustomColor.Normal, text);
            }

            //进行比武
            List<int> teamA = ListPool<int>.Get();
            teamA.Add(chr.ID);
            List<int> teamB = ListPool<int>.Get();
            teamB.Add(targetEntity.TargetID);
            // A true result is handled as a win for the initiating character in teamA.
            bool isWin = BattleManager.Instance.PredictBattle(teamA, teamB);
            int cButtonExp;
            int cTargetExp;
            if (isWin)
            {
                // The winner gets 20 experience and the loser 10. When the initiator wins, the
                // target's 10 later becomes 100 potential; when the target wins, its 20 becomes
                // 200.
                cButtonExp = 20;
                cTargetExp = 10;
                if (isPlayerPosition)
                {
                    //1133	{0}赢了
                    string text = Singleton<LocalizationManager>.Instance.FormatTextID(ConstTextID.Id_1133, chr.GetName());
                    SingletonMonoBehaviour<RecordModel>.Instance.AddRecord(CustomColor.Teal, text);
                    // Cruel or Frank losers get the harsher defeat text and other natures the
                    // milder one; this only changes the log line.
                    if (target.Nature == (int)ChrNature.Cruel || target.Nature == (int)ChrNature.Frank)
                    {
                        //1134	{0}摔死在地上
                        text = Singleton<LocalizationManager>.Instance.FormatTextID(ConstTextID.Id_1134, target.GetName());
                        SingletonMonoBehaviour<RecordModel>.Instance.AddRecord(CustomColor.Teal, text);
                    }
                    else
                    {
                        //1135	{0}趴在地上不知生死
                        text = Singleton<LocalizationManager>.Instance.FormatTextID(ConstTextID.Id_1135, target.GetName());
                        SingletonMonoBehaviour<RecordModel>.Instance.AddRecord(CustomColor.Teal, text);
                    }
                }
                //增加宿敌数量
                if (target.IsJoinedSchool())
                {
                    // Rivalry modifiers apply only to school-joined targets. The second argument
                    // is false when the target lost and true when it won.
                    SingletonMonoBehaviour<CharacterModel>.Instance.AddCompeteModifier(target, false, false);
                }
                
                // Each side keeps its own social record with win and lose swapped: the initiator
                // through socialData, the target through the social model by ID.
                socialData.AddRecord(ConstText.EntityCompeteWin, target.GetName());
                SingletonMonoBehaviour<SocialContactModel>.Instance.AddRecord(target.ID, ConstText.EntityCompeteLose, chr.GetName());
            }
            else
            {
                cButtonExp = 10;
                cTargetExp = 20;
                if (isPlayerPosition)
                {
                    //1133	{0}赢了
                    string text = Singleton<LocalizationManager>.Instance.FormatTextID(ConstTextID.Id_1133, target.GetName());
                    SingletonMonoBehaviour<RecordModel>.Instance.AddRecord(CustomColor.Teal, text); 
                    if (chr.Nature == (int)ChrNature.Cruel || chr.Nature == (int)ChrNature.Frank)
                    {
                        //1134	{0}摔死在地上
                        text = Singleton<LocalizationManager>.Instance.FormatTextID(ConstTextID.Id_1134, chr.GetName());
                        SingletonMonoBehaviour<RecordModel>.Instance.AddRecord(CustomColor.Teal, text);
                    }
                    else
                    {
                        //1135	{0}趴在地上不知生死
                        text = Singleton<LocalizationManager>.Instance.FormatTextID(ConstTextID.Id_1135, chr.GetName());
                        SingletonMonoBehaviour<RecordModel>.Instance.AddRecord(CustomColor.Teal, text);
                    }
                }
                //增加宿敌数量
                if (target.IsJoinedSchool())
                {
                    SingletonMonoBehaviour<CharacterModel>.Instance.AddCompeteModifier(target, true, false);
                }
                socialData.AddRecord(ConstText.EntityCompeteLose, target.GetName());
                SingletonMonoBehaviour<SocialContactModel>.Instance.AddRecord(target.ID, ConstText.EntityCompeteWin, chr.GetName());
            }
            //发起者属性变化
            chr.ChangeStatRawValue(CharacterPropertyType.Experience, cButtonExp);
            //对手属性变化
            target.ChangeStatRawValue(CharacterPropertyType.Experience, cTargetExp);
            if (target.IsJoinedSchool())
            {
                target.AddPotential(cTargetExp * 10);
            }

            //双方印象变化
            SingletonMonoBehaviour<SocialContactModel>.Instance.ChangeImpression(chr.ID, target.ID, 8000);
            SingletonMonoBehaviour<SocialContactModel>.Instance.ChangeImpression(target.ID, chr.ID, 8000);

            ListPool<int>.Recycle(teamA);
            ListPool<int>.Recycle(teamB);
        }
        return TaskStatus.Success;
    }

    private bool TryGetCompeteEntity(ChrSocialData socialData, out CharacterEntity targetEntity)
    {
        CharacterEntity entity = mAIData.Value.AIEntity;
        targetEntity = null;
        RegionInfo regionInfo = SingletonMonoBehaviour<MapModel>.Instance.GetRegionInfo(entity.LocationID, entity.RegionID);
        // The candidate list is pooled and is returned when the using block exits, including
        // through the return inside it.
        using (ListPool<CharacterEntity>.Block(out List<CharacterEntity> targetList))
        {
            // Computed once before the loop: true while the map is moving, updating or
            // teleporting.
            bool checkTraveling = SingletonMonoBehaviour<MapModel>.Instance.IsMoving || SingletonMonoBehaviour<MapModel>.Instance.IsUpdating || SingletonMonoBehaviour<MapModel>.Instance.IsTeleporting;
            foreach (string id in regionInfo.EntityIDList)
            {
                if (id == entity.ID)
                {
                    continue;
                }
                // Only character entities with an AI registered in the manager qualify, because
                // the AI status is read next.
                if (SingletonMonoBehaviour<MapEntityModel>.Instance.GetEntityData(id) is CharacterEntity chrEntity && Singleton<MapEntityAIManager>.Instance.HaveAI(id))
                {
                    MapEntityAI targetEntityAI = Singleton<MapEntityAIManager>.Instance.GetMapEntityAI(id);
                    //角色只能是自由状态 且状态为日常 才进行战斗
                    if (chrEntity.State != EntityState.Normal || targetEntityAI.Status != AIStatus.Normal)
                    {
                        continue;
                    }
                    // The initiator skips anyone it holds 15 or more hatred toward, or whose
                    // impression is below 5000. For example, impression 4999 excludes a candidate
                    // and 5000 admits one.
                    if (socialData.GetHatred(chrEntity.TargetID) >= 15 || socialData.GetImpression(chrEntity.TargetID) < 5000)
                    {
                        continue;
                    }
                    // The player's leader character is never chosen as an opponent.
                    if (chrEntity.TargetID == SingletonMonoBehaviour<CharacterModel>.Instance.mUserData.LeaderChrID)
                    {
                        continue;
                    }
                    //正在通勤路上就不会参与比武
                    WorkData workData = SingletonMonoBehaviour<SchoolModel>.Instance.GetWorkData(chrEntity.TargetID);
                    // A character dispatched to travel is skipped only while the map is moving,
                    // updating or teleporting. A character with no work data is never skipped
                    // here.
                    if (workData != null && workData.Dispatch == DispatchType.Travel && checkTraveling)
                    {
                        continue;
                    }
                    targetList.Add(chrEntity);
                }
            }
            if (targetList.Count > 0)
            {
                // The opponent is picked at random from everyone who passed the filters, not by
                // impression.
                targetEntity = targetList.GetRandomValue();
                return true;
            }
        }
        return false;
    }
}
