/*
 * Carries out an NPC courtship attempt. Once the shared woo conditions pass, it picks the eligible
 * character in the same region for whom the NPC has the highest impression, starts the interaction
 * cooldown and asks the social model whether the pursuit succeeds. The attempt and its outcome are
 * logged only when the player stands in the same location and region. Every path returns Success,
 * so a failed check or a missing target never fails the behavior tree branch.
 */
using BehaviorDesigner.Runtime.Tasks;

/// <summary>
/// 执行洽谈追求
/// </summary>
public class EAIActionChase : Action
{
    public SharedAIData mAIData;

    public override TaskStatus OnUpdate()
    {
        CharacterEntity entity = mAIData.Value.AIEntity;
        Character chr = mAIData.Value.AIChr;

        //不满足洽谈追求条件，直接返回
        if (!SingletonMonoBehaviour<SocialContactModel>.Instance.CheckWooCommonCondition(chr))
        {
            return TaskStatus.Success;
        }

        //选择好感度最高的目标进行洽谈追求
        ChrSocialData socialData = SingletonMonoBehaviour<SocialContactModel>.Instance.GetSocialData(chr.ID);
        // A null result means no one in the region passed the filters, so no cooldown is spent.
        Character woo = GetWooCharacter(socialData);
        if (woo == null)
        {
            return TaskStatus.Success;
        }

        //设置下一个交互时间
        socialData.SetTime(SocialTimeEnum.NextInteraction, SingletonMonoBehaviour<TimeModel>.Instance.TotalMinutes + SingletonMonoBehaviour<MapEntityAIModel>.Instance.mGameData.InteractionCDTime);

        //记录交互详情
        bool isPlayerPosition = SingletonMonoBehaviour<MapModel>.Instance.IsPlayerPosition(entity.LocationID, entity.RegionID);
        if (isPlayerPosition)
        {
            // The text announcing the attempt depends on the pursuer's gender, while the success
            // text further down depends on the target's gender.
            if (chr.GetGender() == (int)GenderType.Male)
            {
                string text = Singleton<LocalizationManager>.Instance.FormatTextID(ConstTextID.Id_1123, chr.GetName(), woo.GetName());
                SingletonMonoBehaviour<RecordModel>.Instance.AddRecord(CustomColor.Teal, text);
            }
            else
            {
                string text = Singleton<LocalizationManager>.Instance.FormatTextID(ConstTextID.Id_1124, chr.GetName(), woo.GetName());
                SingletonMonoBehaviour<RecordModel>.Instance.AddRecord(CustomColor.Teal, text);
            }
        }

        //判断洽谈追求能否成功
        if (SingletonMonoBehaviour<SocialContactModel>.Instance.CanNpcPursueSuccessfully(chr, woo))
        {
            if (isPlayerPosition)
            {
                if (woo.GetGender() == (int)GenderType.Male)
                {
                    string text = Singleton<LocalizationManager>.Instance.FormatTextID(ConstTextID.Id_1126, woo.GetName(), chr.GetName());
                    SingletonMonoBehaviour<RecordModel>.Instance.AddRecord(CustomColor.Normal, text);
                }
                else
                {
                    string text = Singleton<LocalizationManager>.Instance.FormatTextID(ConstTextID.Id_1127, woo.GetName(), chr.GetName());
                    SingletonMonoBehaviour<RecordModel>.Instance.AddRecord(CustomColor.Normal, text);
                }
            }
        }
        else
        {
            if (isPlayerPosition)
            {
                string text = Singleton<LocalizationManager>.Instance.FormatTextID(ConstTextID.Id_1125, woo.GetName(), chr.GetName());
                SingletonMonoBehaviour<RecordModel>.Instance.AddRecord(CustomColor.Normal, text);
            }
        }
        return TaskStatus.Success;
    }

    private Character GetWooCharacter(ChrSocialData socialData)
    {
        CharacterEntity entity = mAIData.Value.AIEntity;
        Character chr = mAIData.Value.AIChr;
        Character woo = null;
        // Starting at -1 means a candidate needs an impression of at least 0 to be chosen. Because
        // the comparison is strict, ties keep whichever candidate appears first in EntityIDList.
        int impressionValue = -1;
        RegionInfo regionInfo = SingletonMonoBehaviour<MapModel>.Instance.GetRegionInfo(entity.LocationID, entity.RegionID);
        foreach (string id in regionInfo.EntityIDList)
        {
            if (id == entity.ID)
            {
                continue;
            }
            if (SingletonMonoBehaviour<MapEntityModel>.Instance.GetEntityData(id) is CharacterEntity targetEntity)
            {
                // Candidates must be in the Normal state and accept being wooed by this character.
                // Map entities that are not characters are skipped by the type test.
                if (!targetEntity.CheckState(EntityState.Normal) || !targetEntity.CanBeWooed(chr))
                {
                    continue;
                }

                int value = socialData.GetImpression(targetEntity.TargetID);
                if (value > impressionValue)
                {
                    woo = targetEntity.GetTarget<Character>();
                    impressionValue = value;
                }
            }
        }
        return woo;
    }
}
