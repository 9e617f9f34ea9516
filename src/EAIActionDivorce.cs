/*
 * Lets a non-loyal AI character divorce a partner chosen by the social data. The cooldown is set,
 * the entity moves to the partner's location and region, and the divorce is applied. Records are
 * written when that spot is the player's position. Loyal characters, and cases with no divorceable
 * partner, leave everything unchanged, and Success is returned on every path.
 */
using BehaviorDesigner.Runtime.Tasks;

/// <summary>
/// 执行离婚
/// </summary>
public class EAIActionDivorce : Action
{
    public SharedAIData mAIData;

    public override TaskStatus OnUpdate()
    {
        CharacterEntity entity = mAIData.Value.AIEntity;
        Character chr = mAIData.Value.AIChr;
        if (chr.ContainCharacteristicFlag(CharacteristicFlags.Loyal))
        {
            return TaskStatus.Success;
        }
        ChrSocialData socialData = SingletonMonoBehaviour<SocialContactModel>.Instance.GetSocialData(chr.ID);
        if (socialData.TryGetDivorceableCharacterForEAI(entity, chr, out Character target))
        {
            socialData.SetTime(SocialTimeEnum.NextInteraction, SingletonMonoBehaviour<TimeModel>.Instance.TotalMinutes + SingletonMonoBehaviour<MapEntityAIModel>.Instance.mGameData.InteractionCDTime);

            //寻找目标位置
            MapEntityData mapEntityData = SingletonMonoBehaviour<MapEntityModel>.Instance.GetEntityByChrID(target.ID);
            // Without a map entity for the partner, neither the move nor the divorce happens,
            // although the cooldown has already been set.
            if (mapEntityData != null)
            {
                entity.MoveTo(-1, mapEntityData.LocationID, mapEntityData.RegionID);
                SingletonMonoBehaviour<SocialContactModel>.Instance.Divorce(chr, target, true);
                // The position check runs after MoveTo and uses the entity's location and region
                // as they stand after that call.
                if(SingletonMonoBehaviour<MapModel>.Instance.IsPlayerPosition(entity.LocationID, entity.RegionID))
                {
                    string text = Singleton<LocalizationManager>.Instance.FormatTextID(ConstTextID.Id_1149, chr.GetName(), target.GetName());
                    SingletonMonoBehaviour<RecordModel>.Instance.AddRecord(CustomColor.Teal, text);

                    // Sinister and Cruel partners get one reaction text; all other natures get
                    // another.
                    switch ((ChrNature)target.GetNature())
                    {
                        case ChrNature.Sinister:
                        case ChrNature.Cruel:
                            text = Singleton<LocalizationManager>.Instance.FormatTextID(ConstTextID.Id_1151, target.GetName());
                            break;
                        default:
                            text = Singleton<LocalizationManager>.Instance.FormatTextID(ConstTextID.Id_1150, target.GetName());
                            break;
                    }
                    SingletonMonoBehaviour<RecordModel>.Instance.AddRecord(CustomColor.Teal, text);
                }
            }
        }
        return TaskStatus.Success;
    }
}
