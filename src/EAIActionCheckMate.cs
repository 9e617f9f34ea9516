/*
 * Makes the player's mate leave on its own when the relationship has soured. CheckMateLeave
 * decides; on a positive result the mate link is cleared and the entity heads to a random main
 * city other than its current location. Failure is returned when the mate stays, which lets the
 * tree try other branches.
 */
using BehaviorDesigner.Runtime.Tasks;
using System.Collections.Generic;

/// <summary>
/// 道侣自动离队
/// </summary>
public class EAIActionCheckMate : Action
{
    public SharedAIData mAIData;

    public override TaskStatus OnUpdate()
    {
        Character chr = mAIData.Value.AIChr;
        CharacterEntity entity = mAIData.Value.AIEntity;
        if (!CheckMateLeave())
        {
            return TaskStatus.Failure;
        }
        if (chr.IsHuman())
        {
            //1171	{0}对你的印象太差了，{1}不愿再与你成为道侣
            string text = Singleton<LocalizationManager>.Instance.FormatTextID(ConstTextID.Id_1171, chr.GetName(), Singleton<LocalizationManager>.Instance.GetSelfPoliteAppellation(chr));
            SingletonMonoBehaviour<RecordModel>.Instance.AddRecord(CustomColor.Teal, text);
        }
        SingletonMonoBehaviour<MapEntityModel>.Instance.UnsetMate();
        // The pooled list is returned when the using block exits. Removing the current location
        // keeps the entity from choosing the city it is already in, and has no effect when it is
        // elsewhere.
        using (ListPool<string>.Block(out List<string> list))
        {
            list.AddRange(SingletonMonoBehaviour<MapModel>.Instance.GetMainCityMapList());
            list.Remove(entity.LocationID);
            MapInfo mapInfo = SingletonMonoBehaviour<MapModel>.Instance.GetMapInfo(list.GetRandomValue());
            entity.MoveTo(-1, mapInfo.ID, mapInfo.StartRegionID);
        }
        return TaskStatus.Success;
    }

    /// <summary>
    /// 道侣自动脱离
    /// </summary>
    private bool CheckMateLeave()
    {
        if (SingletonMonoBehaviour<MapEntityModel>.Instance.mUserData.MateID == mAIData.Value.AIEntity.ID)
        {
            ChrSocialData chrSocialData = SingletonMonoBehaviour<SocialContactModel>.Instance.GetSocialData(mAIData.Value.AIChr.ID);
            ChrRelation relation = chrSocialData.GetRelation(SingletonMonoBehaviour<CharacterModel>.Instance.mUserData.LeaderChrID);
            // The mate leaves when its actual impression of the leader drops below the chase-agree
            // minimum or its hatred reaches 25 or more. Any entity that is not the player's mate
            // yields false.
            if (relation.GetActualImpression() < SingletonMonoBehaviour<SocialContactModel>.Instance.mGameData.ChaseAgreeImpressionMin || relation.Hatred >= 25)
            {
                return true;
            }
        }
        return false;
    }
}
