/*
 * Behavior-tree action in which an AI character may provoke another AI character in its region
 * into mutual hatred. TryGetInteracEntity walks the region's entities in order and takes the first
 * one that passes the random check in CanIncreaseHatred. OnUpdate then writes the same record key
 * for both sides and shows three lines if the player is present. Finally it raises hatred in both
 * directions and starts the actor's interaction cooldown. The task returns Success whether or not
 * anyone was provoked.
 */
using BehaviorDesigner.Runtime.Tasks;
using UnityEngine;

public class EAIActionHatred : Action
{
    public SharedAIData mAIData;

    public override TaskStatus OnUpdate()
    {
        var entity = mAIData.Value.AIEntity;
        var chr = mAIData.Value.AIChr;
        var socialData = SingletonMonoBehaviour<SocialContactModel>.Instance.GetSocialData(chr.ID);
        if (TryGetInteracEntity(socialData, out var targetEntity))
        {
            // The target's social data is reached through the entity's TargetID.
            var targetData = SingletonMonoBehaviour<SocialContactModel>.Instance.GetSocialData(targetEntity.TargetID);
            var mapInfo = SingletonMonoBehaviour<MapModel>.Instance.GetMapInfo(entity.LocationID);
            var regionInfo = SingletonMonoBehaviour<MapModel>.Instance.GetRegionInfo(entity.LocationID, entity.RegionID);
            socialData.AddRecord("60048", mapInfo.GetName(),
                regionInfo.GetName(), targetEntity.GetName());
            targetData.AddRecord("60048", mapInfo.GetName(),
                regionInfo.GetName(), chr.GetName());
            if (SingletonMonoBehaviour<MapModel>.Instance.IsPlayerPosition(entity.LocationID, entity.RegionID))
            {
                var text = Singleton<LocalizationManager>.Instance.FormatTextID("1140", chr.GetName(),
                    targetEntity.GetName());
                SingletonMonoBehaviour<RecordModel>.Instance.AddRecord(CustomColor.Normal, text);
                text = Singleton<LocalizationManager>.Instance.FormatTextID("1141", chr.GetName(),
                    targetEntity.GetName());
                SingletonMonoBehaviour<RecordModel>.Instance.AddRecord(CustomColor.Normal, text);
                text = Singleton<LocalizationManager>.Instance.FormatTextID("1142", targetEntity.GetName());
                SingletonMonoBehaviour<RecordModel>.Instance.AddRecord(CustomColor.Normal, text);
            }

            // ChangeHatred runs in both directions with 5 and 0. Only the actor's interaction
            // cooldown is reset.
            socialData.ChangeHatred(targetEntity.TargetID, 5, 0);
            targetData.ChangeHatred(chr.ID, 5, 0);
            socialData.SetTime(SocialTimeEnum.NextInteraction,
                SingletonMonoBehaviour<TimeModel>.Instance.TotalMinutes +
                SingletonMonoBehaviour<MapEntityAIModel>.Instance.mGameData.InteractionCDTime);
        }

        return TaskStatus.Success;
    }

    /// <summary>
    /// Each candidate gets its own roll in EntityIDList order, so earlier entities are tested first
    /// and are more likely to be picked.
    /// </summary>
    private bool TryGetInteracEntity(ChrSocialData socialData, out CharacterEntity targetEntity)
    {
        var entity = mAIData.Value.AIEntity;
        var chr = mAIData.Value.AIChr;
        targetEntity = null;
        // The actor's moral value is read once and compared with each candidate's.
        var moral = chr.GetCurrentValue(CharacterPropertyType.Moral);
        var regionInfo = SingletonMonoBehaviour<MapModel>.Instance.GetRegionInfo(entity.LocationID, entity.RegionID);
        foreach (var entityID in regionInfo.EntityIDList)
        {
            if (entityID == entity.ID) continue;
            if (SingletonMonoBehaviour<MapEntityModel>.Instance.GetEntityData(entityID) is not
                CharacterEntity characterEntity || !Singleton<MapEntityAIManager>.Instance.HaveAI(entityID)
                                                || characterEntity.State != EntityState.Normal) continue;
            //不能去攻击队长
            if (characterEntity.TargetID == SingletonMonoBehaviour<CharacterModel>.Instance.mUserData.LeaderChrID)
                continue;
            //道德值一正一负时更容易去惹怒
            if (CanIncreaseHatred(moral, characterEntity))
            {
                targetEntity = characterEntity;
                return true;
            }
        }

        return false;
    }

    /// <summary>
    /// The chance is 5%, raised to 10% when the two moral values have opposite signs. A zero moral
    /// on either side keeps the chance at 5%.
    /// </summary>
    private bool CanIncreaseHatred(int moral, CharacterEntity targetEntity)
    {
        var percent = 0.05f;
        var targetChr = targetEntity.GetTarget<Character>();
        if (moral * targetChr.GetCurrentValue(CharacterPropertyType.Moral) < 0)
        {
            percent += 0.05f;
        }

        return Random.value <= percent;
    }
}
