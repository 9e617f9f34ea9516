/*
 * Two behaviour-tree actions for AI characters, a courting attempt and a friendly spar, both
 * reading the acting entity and character from the shared AI data. Each one first looks for a
 * target. Chase scans the player's character list for the highest impression, and Compete picks at
 * random among eligible characters in its own region. Only when a target is found does the action
 * set the actor's NextInteraction cooldown, apply its effects and return Success to the tree.
 * Record messages are added only when the action happens at the player's position, but the stat,
 * impression and social-record changes apply everywhere.
 */
using System.Collections.Generic;
using BehaviorDesigner.Runtime.Tasks;

/// <summary>
/// Courting action: picks a player-side character to woo, teleports next to them and resolves the
/// attempt. It fails without setting any cooldown when common conditions or the target search fail.
/// </summary>
public class DAIActionChase : Action
{
    /// <summary>
    /// Both OnUpdate and the target search read AIEntity and AIChr from this shared value without
    /// null checks, so the tree must fill it in before the task runs.
    /// </summary>
    public SharedAIData mAIData;

    public override TaskStatus OnUpdate()
    {
        CharacterEntity AIEntity = mAIData.Value.AIEntity;
        Character AIChr = mAIData.Value.AIChr;
        if (!SocialContactModel.Instance.CheckWooCommonCondition(AIChr))
        {
            return TaskStatus.Failure;
        }
        // The same social data object is passed to GetWooEntity. There its NextWooLeader time
        // gates the leader as a candidate and its impressions rank the others.
        ChrSocialData socialData = SocialContactModel.Instance.GetSocialData(AIChr.ID);

        CharacterEntity targetEntity = GetWooEntity(socialData);
        if (targetEntity == null)
        {
            return TaskStatus.Failure;
        }

        Character targetChr = targetEntity.GetTarget<Character>();

        // The interaction cooldown starts as soon as a target is chosen, whatever the outcome.
        socialData.SetTime(SocialTimeEnum.NextInteraction, TimeModel.Instance.TotalMinutes + MapEntityAIModel.Instance.mGameData.InteractionCDTime);

        //瞬移至目标位置
        if (targetChr.ID == CharacterModel.Instance.mUserData.LeaderChrID)
        {
            // For the leader, the destination comes from the map's current player location and
            // region, not from the target entity's own fields.
            AIEntity.MoveTo(-1, MapModel.Instance.mUserData.LocationID, MapModel.Instance.mUserData.RegionID);
        }
        else
        {
            AIEntity.MoveTo(-1, targetEntity.LocationID, targetEntity.RegionID);
        }


        // Messages appear only when the action takes place where the player is. Gender value 1
        // selects the alternate text.
        bool showMessage = MapModel.Instance.IsPlayerPosition(AIEntity.LocationID, AIEntity.RegionID);

        if (targetChr.ID != CharacterModel.Instance.mUserData.LeaderChrID)
        {
            if (showMessage)
            {
                if (AIChr.GetGender() == 1)
                {
                    string text = LocalizationManager.Instance.FormatTextID("1123", AIChr.GetName(), targetChr.GetName());
                    RecordModel.Instance.AddRecord(CustomColor.Teal, text);
                }
                else
                {
                    string text = LocalizationManager.Instance.FormatTextID("1124", AIChr.GetName(), targetChr.GetName());
                    RecordModel.Instance.AddRecord(CustomColor.Teal, text);
                }
            }
            //寻觅成功
            if (SocialContactModel.Instance.CanNpcPursueSuccessfully(AIChr, targetChr))
            {
                if (showMessage)
                {
                    // Here the text variant follows the target's gender, while the earlier pair
                    // follows the AI character's gender.
                    if (targetChr.GetGender() == 1)
                    {
                        string text = LocalizationManager.Instance.FormatTextID("1126", targetChr.GetName(), AIChr.GetName());
                        RecordModel.Instance.AddRecord(CustomColor.Normal, text);
                    }
                    else
                    {
                        string text = LocalizationManager.Instance.FormatTextID("1127", targetChr.GetName(), AIChr.GetName());
                        RecordModel.Instance.AddRecord(CustomColor.Normal, text);
                    }
                }
            }
            else
            {
                //寻觅失败
                if (showMessage)
                {
                    string text = LocalizationManager.Instance.FormatTextID("1125", targetChr.GetName(), AIChr.GetName());
                    RecordModel.Instance.AddRecord(CustomColor.Normal, text);
                }
            }
        }
        else
        {
            // Wooing the leader sets its own longer timer and runs the pursuit without messages;
            // the result is not used here.
            socialData.SetTime(SocialTimeEnum.NextWooLeader, TimeModel.Instance.TotalMinutes + MapEntityAIModel.Instance.mGameData.WooLeaderTime.GetValue());
            SocialContactModel.Instance.CanNpcPursueSuccessfully(AIChr, targetChr);
        }

        return TaskStatus.Success;
    }
    /// <summary>
    /// 获取求娶的目标角色
    /// </summary>
    private CharacterEntity GetWooEntity(ChrSocialData socialData)
    {
        // Candidates are skipped if they are the AI itself, are null, cannot be disciple AI
        // targets, are a blocked or not-yet-due leader, have too many lovers, do not want a
        // relationship, have no character entity or cannot be wooed by the AI. Null comes back
        // when nothing passes.
        Character aiChr = mAIData.Value.AIChr;
        CharacterEntity targetEntity = null;
        // Starting at -1 lets a target with an impression of 0 be chosen, but a candidate whose
        // impression is -1 or lower is never picked.
        int value = -1;
        // For example, if candidate A has impression -3 and B has 0, B is chosen; if only A passes
        // the filters, the result is null.
        foreach (int chrid in CharacterModel.Instance.mUserData.PlayerChrIDList)
        {
            //非自身的角色
            if (chrid == aiChr.ID)
            {
                continue;
            }

            Character potentialTarget = CharacterModel.Instance.GetChrByID(chrid);
            if (potentialTarget == null || !MapEntityAIModel.Instance.CanBeDiscipleAITarget(chrid))
            {
                continue;
            }

            // The candidate's own social data is fetched for every candidate, the leader included,
            // and feeds the lover count and the willingness check below.
            ChrSocialData potentialTargetData = SocialContactModel.Instance.GetSocialData(chrid);
            if (chrid == CharacterModel.Instance.mUserData.LeaderChrID)
            {
                //求娶召唤师需要：
                //1.不存在血仇
                //2.不在进行时间更新，且不处在瞬移状态
                //3.求娶召唤师AI的个人Time计时器已经到达指定的间隔
                if (MapEntityAIManager.Instance.HaveFlag(AIFlag.HaveRevenger) || MapModel.Instance.IsUpdating || MapModel.Instance.IsTeleporting)
                {
                    continue;
                }
                // The leader is skipped until the NextWooLeader time set in OnUpdate has passed.
                if (socialData.GetTime(SocialTimeEnum.NextWooLeader) > TimeModel.Instance.TotalMinutes)
                {
                    continue;
                }
            }

            // Characters with 10 or more lovers are never targets.
            if (potentialTargetData.LoversCount >= 10)
            {
                continue;
            }

            if (!SocialContactModel.Instance.WantRelationshipWithOthers(potentialTarget, potentialTargetData))
            {
                continue;
            }
            // The as cast yields null for a missing entity or one that is not a CharacterEntity,
            // and such candidates are simply not considered.
            CharacterEntity entity = MapEntityModel.Instance.GetEntityByChrID(chrid) as CharacterEntity;
            if (entity != null)
            {
                if (!entity.CanBeWooed(aiChr))
                {
                    continue;
                }
                //好感度最高的角色优先
                int impression = socialData.GetImpression(chrid);
                // A strict > means ties keep the first candidate in PlayerChrIDList order.
                if (impression > value)
                {
                    targetEntity = entity;
                    value = impression;
                }
            }
        }
        return targetEntity;
    }
}

/// <summary>
/// Friendly sparring against a random eligible character in the same region. The battle result is
/// predicted, not fought.
/// </summary>
public class DAIActionCompete : Action
{
    public SharedAIData mAIData;

    public override TaskStatus OnUpdate()
    {
        CharacterEntity AIEntity = mAIData.Value.AIEntity;
        Character AIChr = mAIData.Value.AIChr;
        // On failure, nothing is changed: there is no cooldown, stat change or record.
        if (TryGetCompeteEntity(out CharacterEntity targetEntity))
        {
            ChrSocialData socialData = SocialContactModel.Instance.GetSocialData(AIChr.ID);
            socialData.SetTime(SocialTimeEnum.NextInteraction, TimeModel.Instance.TotalMinutes + MapEntityAIModel.Instance.mGameData.InteractionCDTime);

            Character targetChr = targetEntity.GetTarget<Character>();
            // For the leader, the localized "you" text replaces the name, and that same text is
            // stored in the AI's social record below.
            string targetName;
            if (targetChr.ID == CharacterModel.Instance.mUserData.LeaderChrID)
            {
                targetName = LocalizationManager.Instance.GetText(ConstText.You);
            }
            else
            {
                targetName = targetChr.GetName();
            }
            //只有在玩家所在地点才显示消息
            bool showMessage = MapModel.Instance.IsPlayerPosition(AIEntity.LocationID, AIEntity.RegionID);
            if (showMessage)
            {
                string text = LocalizationManager.Instance.FormatTextID("1121", AIChr.GetName(), targetName, LocalizationManager.Instance.GetRespect(AIChr, targetChr));
                RecordModel.Instance.AddRecord(CustomColor.Teal, text);

                text = LocalizationManager.Instance.FormatTextID("1122", targetName, LocalizationManager.Instance.GetRespect(targetChr, AIChr));
                RecordModel.Instance.AddRecord(CustomColor.Teal, text);

                text = LocalizationManager.Instance.GetText("1132");
                RecordModel.Instance.AddRecord(CustomColor.Normal, text);
            }
            // Both pooled lists are returned to the pool at the end of the success path.
            List<int> chrIDList_1 = ListPool<int>.Get();
            chrIDList_1.Add(AIChr.ID);
            List<int> chrIDList_2 = ListPool<int>.Get();
            chrIDList_2.Add(targetEntity.TargetID);

            // A true result is treated as the AI's side winning; the target's side is the single
            // character behind the target entity.
            bool bWin = BattleManager.Instance.PredictBattle(chrIDList_1, chrIDList_2);
            int aiAdd;
            int targetAdd;
            if (bWin)
            {
                // The winner gains 20 experience and the loser 10; potential gains are 10 times
                // these, so 200 and 100.
                aiAdd = 20;
                targetAdd = 10;
                if (showMessage)
                {
                    string text = LocalizationManager.Instance.FormatTextID("1133", AIChr.GetName());
                    RecordModel.Instance.AddRecord(CustomColor.Teal, text);
                    // The second message describes the loser's reaction: a Frank or Honest nature
                    // picks one text, and every other nature picks the other.
                    if (targetChr.Nature == (int)ChrNature.Frank || targetChr.Nature == (int)ChrNature.Honest)
                    {
                        text = LocalizationManager.Instance.FormatTextID("1134", targetName);
                        RecordModel.Instance.AddRecord(CustomColor.Teal, text);
                    }
                    else
                    {
                        text = LocalizationManager.Instance.FormatTextID("1135", targetName);
                        RecordModel.Instance.AddRecord(CustomColor.Teal, text);
                    }
                }
                // The second argument is true for the winner and false for the loser, mirrored in
                // the losing branch, and the third is false in every call.
                CharacterModel.Instance.AddCompeteModifier(AIChr, true, false);
                CharacterModel.Instance.AddCompeteModifier(targetChr, false, false);
                // Social records are written whether or not messages were shown. The AI's record
                // goes through its own social data and the target's through SocialContactModel by
                // ID.
                socialData.AddRecord(ConstText.EntityCompeteWin, targetName);
                SocialContactModel.Instance.AddRecord(targetChr.ID, ConstText.EntityCompeteLose, AIChr.GetName());
            }
            else
            {
                aiAdd = 10;
                targetAdd = 20;
                if (showMessage)
                {
                    string text = LocalizationManager.Instance.FormatTextID("1133", targetName);
                    RecordModel.Instance.AddRecord(CustomColor.Teal, text);
                    if (AIChr.Nature == (int)ChrNature.Frank || AIChr.Nature == (int)ChrNature.Honest)
                    {
                        text = LocalizationManager.Instance.FormatTextID("1134", AIChr.GetName());
                        RecordModel.Instance.AddRecord(CustomColor.Teal, text);
                    }
                    else
                    {
                        text = LocalizationManager.Instance.FormatTextID("1135", AIChr.GetName());
                        RecordModel.Instance.AddRecord(CustomColor.Teal, text);
                    }
                }
                CharacterModel.Instance.AddCompeteModifier(AIChr, false, false);
                CharacterModel.Instance.AddCompeteModifier(targetChr, true, false);
                socialData.AddRecord(ConstText.EntityCompeteLose, targetName);
                SocialContactModel.Instance.AddRecord(targetChr.ID, ConstText.EntityCompeteWin, AIChr.GetName());
            }
            // For example, when the AI loses it gains 10 experience and 100 potential, while the
            // target gains 20 and 200.
            AIChr.ChangeStatRawValue(CharacterPropertyType.Experience, aiAdd);
            targetChr.ChangeStatRawValue(CharacterPropertyType.Experience, targetAdd);
            AIChr.AddPotential(aiAdd * 10);
            targetChr.AddPotential(targetAdd * 10);

            //双方好感度变化依赖性格
            if ((AIChr.GetCharacteristicFlags() & CharacteristicFlags.Cold) == CharacteristicFlags.Cold)
            {
                SocialContactModel.Instance.ChangeImpression(AIChr.ID, targetChr.ID, 4000);
            }
            else if ((AIChr.GetCharacteristicFlags() & CharacteristicFlags.Ebullient) == CharacteristicFlags.Ebullient)
            {
                SocialContactModel.Instance.ChangeImpression(AIChr.ID, targetChr.ID, 12000);
            }
            else
            {
                SocialContactModel.Instance.ChangeImpression(AIChr.ID, targetChr.ID, 8000);
            }

            if ((targetChr.GetCharacteristicFlags() & CharacteristicFlags.Cold) == CharacteristicFlags.Cold)
            {
                SocialContactModel.Instance.ChangeImpression(targetChr.ID, AIChr.ID, 4000);
            }
            else if ((targetChr.GetCharacteristicFlags() & CharacteristicFlags.Ebullient) == CharacteristicFlags.Ebullient)
            {
                SocialContactModel.Instance.ChangeImpression(targetChr.ID, AIChr.ID, 12000);
            }
            else
            {
                SocialContactModel.Instance.ChangeImpression(targetChr.ID, AIChr.ID, 8000);
            }
            // The lists are recycled only here, because they are taken from the pool only on the
            // success path.
            ListPool<int>.Recycle(chrIDList_1);
            ListPool<int>.Recycle(chrIDList_2);
            return TaskStatus.Success;
        }
        else
        {
            return TaskStatus.Failure;
        }
    }

    /// <summary>
    /// The search covers the AI's current region and leaves out the AI itself, non-character
    /// entities, anything that cannot be a disciple AI target, and the leader while checkLeader is
    /// true. On false, targetEntity stays null.
    /// </summary>
    private bool TryGetCompeteEntity(out CharacterEntity targetEntity)
    {
        CharacterEntity AIEntity = mAIData.Value.AIEntity;

        targetEntity = null;

        RegionInfo regionInfo = MapModel.Instance.GetRegionInfo(AIEntity.LocationID, AIEntity.RegionID);

        using (ListPool<CharacterEntity>.Block(out List<CharacterEntity> entityList))
        {
            // While the map is moving, updating or teleporting, the leader is left out of the
            // candidates.
            bool checkLeader = MapModel.Instance.IsMoving || MapModel.Instance.IsUpdating || MapModel.Instance.IsTeleporting;
            foreach (string entityID in regionInfo.EntityIDList)
            {
                if (entityID != AIEntity.ID)
                {
                    if (MapEntityModel.Instance.GetEntityData(entityID) is CharacterEntity entityData)
                    {
                        if (!MapEntityAIModel.Instance.CanBeDiscipleAITarget(entityData.TargetID))
                        {
                            continue;
                        }
                        if (entityData.TargetID == CharacterModel.Instance.mUserData.LeaderChrID && checkLeader)
                        {
                            continue;
                        }
                        entityList.Add(entityData);
                        continue;
                    }
                }
            }
            if (entityList.Count > 0)
            {
                // Only the chosen entity reference leaves the block, so recycling the pooled list
                // at the end of the using does not affect the returned target.
                targetEntity = entityList.GetRandomValue();
                return true;
            }
        }
        return false;
    }
}
