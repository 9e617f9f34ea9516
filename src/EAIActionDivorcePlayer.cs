/*
 * Lets a non-loyal AI character divorce a character chosen by the player-side divorce query in the
 * social data. After the cooldown is set, a partner dispatched on travel makes the entity move to
 * the player's map location first, and then the divorce is applied. No records are written when
 * the partner is the leader character. Otherwise the detailed texts appear when the entity shares
 * the player's position, and a single school record is written when it does not. Success is
 * returned on every path.
 */
using BehaviorDesigner.Runtime.Tasks;

/// <summary>
/// 与中级以下玩家离婚
/// </summary>
public class EAIActionDivorcePlayer : Action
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
        if (socialData.TryGetDivorceablePlayerForEAI(entity, out Character target))
        {
            socialData.SetTime(SocialTimeEnum.NextInteraction, SingletonMonoBehaviour<TimeModel>.Instance.TotalMinutes + SingletonMonoBehaviour<MapEntityAIModel>.Instance.mGameData.InteractionCDTime);

            // For a travelling partner, the entity is sent to the player's current location and
            // region rather than to the partner's.
            if (SingletonMonoBehaviour<SchoolModel>.Instance.GetWorkData(target.ID).Dispatch == DispatchType.Travel)
            {
                entity.MoveTo(-1, SingletonMonoBehaviour<MapModel>.Instance.mUserData.LocationID, SingletonMonoBehaviour<MapModel>.Instance.mUserData.RegionID);
            }
            SingletonMonoBehaviour<SocialContactModel>.Instance.Divorce(chr, target, true);
            // No record of any kind is written when the divorced partner is the player's leader.
            if (target.ID != SingletonMonoBehaviour<CharacterModel>.Instance.mUserData.LeaderChrID)
            {
                if (SingletonMonoBehaviour<MapModel>.Instance.IsPlayerPosition(entity.LocationID, entity.RegionID))
                {
                    string text = Singleton<LocalizationManager>.Instance.FormatTextID(ConstTextID.Id_1149, chr.GetName(), target.GetName());
                    SingletonMonoBehaviour<RecordModel>.Instance.AddRecord(CustomColor.Teal, text);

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
                else
                {
                    //1417	{0}心里有些不平衡，决定和{1}离婚
                    string text = Singleton<LocalizationManager>.Instance.FormatTextID(ConstTextID.Id_1417, target.GetName(), chr.GetName());
                    // Divorces away from the player still produce one school-type record in place
                    // of the on-site texts.
                    SingletonMonoBehaviour<RecordModel>.Instance.AddRecord(RecordType.School, text);
                }
            }

        }
        return TaskStatus.Success;
    }
}
