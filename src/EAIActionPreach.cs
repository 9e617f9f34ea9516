/*
 * Lets a monk lecture a nearby member of another alliance whose morality is negative. OnUpdate
 * asks GetPreachTarget for a random eligible entity in the same region and fails if there is none.
 * Otherwise it starts the interaction cooldown, rolls against a rate built from the target's
 * nature and the preacher's buddhism level, and writes social records for both sides. A success
 * raises the target's morality and their impression of the preacher, while a failure lowers that
 * impression. The player sees the exchange only when standing in the same region, and the task
 * finishes in a single tick.
 */
using System.Collections.Generic;
using UnityEngine;
using BehaviorDesigner.Runtime.Tasks;


// 训诫作恶的他人
public class EAIActionPreach : Action
{
    public SharedAIData mAIData = null;


    public override TaskStatus OnUpdate()
    {
        string targetID = GetPreachTarget();
        if (targetID == null)
        {
            return TaskStatus.Failure;
        }

        CharacterEntity entity = mAIData.Value.AIEntity;
        Character chr = mAIData.Value.AIChr;

        ChrSocialData socialData = SingletonMonoBehaviour<SocialContactModel>.Instance.GetSocialData(chr.ID);
        // The cooldown is set before the roll, so a failed lecture still makes the preacher wait
        // before the next interaction.
        socialData.SetTime(SocialTimeEnum.NextInteraction, SingletonMonoBehaviour<TimeModel>.Instance.TotalMinutes + SingletonMonoBehaviour<MapEntityAIModel>.Instance.mGameData.InteractionCDTime);

        // GetPreachTarget returns only IDs whose entity cast to CharacterEntity, so this cast is
        // expected to succeed.
        CharacterEntity chrData = SingletonMonoBehaviour<MapEntityModel>.Instance.GetEntityData(targetID) as CharacterEntity;
        Character target = chrData.GetTarget<Character>();
        ChrSocialData targetSocial = SingletonMonoBehaviour<SocialContactModel>.Instance.GetSocialData(target.ID);

        // 默认训诫成功概率
        float successRate = 0.0f;

        // 按性格加修正
        switch ((ChrNature)target.Nature)
        {
            case ChrNature.Frank:
            case ChrNature.Honest:
                successRate = 0.2f;
                break;
            case ChrNature.Sinister:
            case ChrNature.Cruel:
                successRate = -0.2f;
                break;
        }

        // 佛学修正
        int buddhismLevel = chr.GetKnowledgeLevel("buddhism");
        // Each buddhism level adds 0.5. A Frank target with level 1 gives 0.7, and a Cruel target
        // with level 1 gives 0.3. With level 2, a Frank or Honest target reaches 1.2, which every
        // roll beats.
        successRate += buddhismLevel * 0.5f;

        MapInfo mapInfo = SingletonMonoBehaviour<MapModel>.Instance.GetMapInfo(entity.LocationID);
        RegionInfo regionInfo = SingletonMonoBehaviour<MapModel>.Instance.GetRegionInfo(entity.LocationID, entity.RegionID);

        // Random.value lies between 0 and 1, so a rate at or below zero never succeeds.
        if (UnityEngine.Random.value < successRate)
        {
            socialData.AddRecord("60071", mapInfo.GetName(), regionInfo.GetName(), target.GetName());
            targetSocial.AddRecord("60072", mapInfo.GetName(), regionInfo.GetName(), chr.GetName());
            targetSocial.ChangeImpression(chr.ID, 5000);
            // Morality is raised before the message check below, so the player's message reflects
            // the value after the lecture.
            target.ChangeStatRawValue(CharacterPropertyType.Moral, 10);

            if (SingletonMonoBehaviour<MapModel>.Instance.IsPlayerPosition(entity.LocationID, entity.RegionID))
            {
                string text;
                // The opening line depends on whether the target's morality is below -30; the
                // failure branch makes the same choice.
                if (target.GetCurrentValue(CharacterPropertyType.Moral) < -30)
                {
                    text = Singleton<LocalizationManager>.Instance.FormatTextID("1200", chr.GetName(), target.GetName());
                    SingletonMonoBehaviour<RecordModel>.Instance.AddRecord(CustomColor.Teal, text);
                }
                else
                {
                    text = Singleton<LocalizationManager>.Instance.FormatTextID("1201", chr.GetName(), target.GetName());
                    SingletonMonoBehaviour<RecordModel>.Instance.AddRecord(CustomColor.Teal, text);
                }

                text = Singleton<LocalizationManager>.Instance.FormatTextID("1204", chr.GetName(), target.GetName());
                SingletonMonoBehaviour<RecordModel>.Instance.AddRecord(CustomColor.Teal, text);

                text = Singleton<LocalizationManager>.Instance.FormatTextID("1202", target.GetName(), chr.GetName());
                SingletonMonoBehaviour<RecordModel>.Instance.AddRecord(CustomColor.Teal, text);
            }
        }
        else
        {
            socialData.AddRecord("60073", mapInfo.GetName(), regionInfo.GetName(), target.GetName());
            targetSocial.AddRecord("60074", mapInfo.GetName(), regionInfo.GetName(), chr.GetName());
            // A failure only lowers the target's impression of the preacher; morality is left
            // unchanged.
            targetSocial.ChangeImpression(chr.ID, -5000);

            if (SingletonMonoBehaviour<MapModel>.Instance.IsPlayerPosition(entity.LocationID, entity.RegionID))
            {
                string text;
                if (target.GetCurrentValue(CharacterPropertyType.Moral) < -30)
                {
                    text = Singleton<LocalizationManager>.Instance.FormatTextID("1200", chr.GetName(), target.GetName());
                    SingletonMonoBehaviour<RecordModel>.Instance.AddRecord(CustomColor.Teal, text);
                }
                else
                {
                    text = Singleton<LocalizationManager>.Instance.FormatTextID("1201", chr.GetName(), target.GetName());
                    SingletonMonoBehaviour<RecordModel>.Instance.AddRecord(CustomColor.Teal, text);
                }

                text = Singleton<LocalizationManager>.Instance.FormatTextID("1204", chr.GetName(), target.GetName());
                SingletonMonoBehaviour<RecordModel>.Instance.AddRecord(CustomColor.Teal, text);

                text = Singleton<LocalizationManager>.Instance.FormatTextID("1203", target.GetName(), chr.GetName());
                SingletonMonoBehaviour<RecordModel>.Instance.AddRecord(CustomColor.Teal, text);
            }
        }

        return TaskStatus.Success;
    }

    /// <summary>
    /// Returns a random entity ID from the preacher's current region. It returns null when the
    /// preacher is not a monk, has no buddhism level, the region is unknown, or nobody qualifies.
    /// </summary>
    private string GetPreachTarget()
    {
        CharacterEntity entity = mAIData.Value.AIEntity;
        Character chr = mAIData.Value.AIChr;

        // Only monks with at least one buddhism level may preach.
        if (chr.ChrClass != (int)CharacterClass.Bonze)
        {
            return null;
        }

        // 门外不能讲道
        int buddhismLevel = chr.GetKnowledgeLevel("buddhism");
        if (buddhismLevel == 0)
        {
            return null;
        }

        // 如果正在移动或正在更新地图则表示现在正在往门派返回
        bool haveArrivedInSchool = (SingletonMonoBehaviour<MapModel>.Instance.IsMoving || SingletonMonoBehaviour<MapModel>.Instance.IsUpdating) || SingletonMonoBehaviour<MapModel>.Instance.IsTeleporting;

        RegionInfo mapRegion = SingletonMonoBehaviour<MapModel>.Instance.GetRegionInfo(entity.LocationID, entity.RegionID);
        if (mapRegion != null)
        {
            // The pooled list is released when the using block ends, so the random pick is
            // returned from inside the block.
            using (ListPool<string>.Block(out List<string> idList))
            {
                for (int i = 0; i < mapRegion.EntityIDList.Count; i++)
                {
                    string entityID = mapRegion.EntityIDList[i];
                    if (entityID == entity.ID) continue;

                    CharacterEntity chrData = SingletonMonoBehaviour<MapEntityModel>.Instance.GetEntityData(entityID) as CharacterEntity;
                    // A candidate must be a character with its own AI and in the normal entity
                    // state.
                    if (chrData == null || !Singleton<MapEntityAIManager>.Instance.HaveAI(entityID) || chrData.State != EntityState.Normal) continue;

                    MapEntityAI ai = Singleton<MapEntityAIManager>.Instance.GetMapEntityAI(chrData.ID);
                    // Anyone whose AI is busy with another activity is left alone.
                    if (ai.Status != AIStatus.Normal) continue;

                    // The player's leader character is never chosen.
                    if (chrData.TargetID == SingletonMonoBehaviour<CharacterModel>.Instance.mUserData.LeaderChrID) continue;

                    // 如果没有到门派，则跳过正在离门活动的人物
                    WorkData other = SingletonMonoBehaviour<SchoolModel>.Instance.GetWorkData(chrData.TargetID);
                    if (other != null && other.Dispatch == DispatchType.Travel && haveArrivedInSchool) continue;

                    Character target = chrData.GetTarget<Character>();

                    // 只训诫别派的人物
                    if (target.Alliance == chr.Alliance) continue;

                    // Only strictly negative morality qualifies; a value of zero does not.
                    if (target.GetCurrentValue(CharacterPropertyType.Moral) < 0)
                    {
                        idList.Add(entityID);
                    }
                }
                if (idList.Count > 0)
                {
                    return idList.GetRandomValue();
                }
            }
        }

        return null;
    }

}
