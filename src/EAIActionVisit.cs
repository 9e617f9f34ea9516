/*
 * Picks one acquaintance who stands in a city other than the character's own, moves the character
 * to them, and records the meeting on both sides. TryGetInteractEntity filters the character's
 * relation map and makes a random pick; OnUpdate then applies the move, the two log entries, the
 * impression change and two cooldowns. NextVisit gates this task itself, while NextInteraction is
 * only set here.
 */
using UnityEngine;

/// <summary>
/// Moves the character straight to a random acquaintance in another city, logs the visit for both,
/// and raises their impressions of each other.
/// </summary>
public class EAIActionVisit : BehaviorDesigner.Runtime.Tasks.Action
{
    public SharedAIData mAIData;

    //-----------------------------------------------------------
    public override BehaviorDesigner.Runtime.Tasks.TaskStatus OnUpdate()
    {
        var entity = mAIData.Value.AIEntity;
        var chr = mAIData.Value.AIChr;
        var socialData = SingletonMonoBehaviour<SocialContactModel>.Instance.GetSocialData(chr.ID);
        // Returns Success, not Failure, when on cooldown or when no one qualifies, so the tree
        // carries on past this task.
        if (socialData.GetTime(SocialTimeEnum.NextVisit) > SingletonMonoBehaviour<TimeModel>.Instance.TotalMinutes || !TryGetInteractEntity(socialData, out var targetEntity))
        {
            return BehaviorDesigner.Runtime.Tasks.TaskStatus.Success;
        }

        var targetSocialData = SingletonMonoBehaviour<SocialContactModel>.Instance.GetSocialData(targetEntity.TargetID);

        // One MoveTo call puts the character in the target's map and region; no navigation route
        // is built.
        entity.MoveTo(-1, targetEntity.LocationID, targetEntity.RegionID, false);
        var mapInfo = SingletonMonoBehaviour<MapModel>.Instance.GetMapInfo(targetEntity.LocationID);
        var regionInfo = SingletonMonoBehaviour<MapModel>.Instance.GetRegionInfo(targetEntity.LocationID, targetEntity.RegionID);
        // Both records name the same place, the target's, and each names the other party.
        socialData.AddRecord("60064", mapInfo.GetName(), regionInfo.GetName(), targetEntity.GetName());
        targetSocialData.AddRecord("60064", mapInfo.GetName(), regionInfo.GetName(), entity.GetName());
        // Both impressions rise by 10000, on the same scale ChangeImpression uses.
        socialData.ChangeImpression(targetEntity.TargetID, 10000);
        targetSocialData.ChangeImpression(entity.TargetID, 10000);
        // InteractionCDTime is added straight to the minute count, so it is measured in game
        // minutes.
        socialData.SetTime(SocialTimeEnum.NextInteraction, SingletonMonoBehaviour<TimeModel>.Instance.TotalMinutes + SingletonMonoBehaviour<MapEntityAIModel>.Instance.mGameData.InteractionCDTime);
        // The next visit is allowed after 2880 minutes, two game days.
        socialData.SetTime(SocialTimeEnum.NextVisit, SingletonMonoBehaviour<TimeModel>.Instance.TotalMinutes + 2880);

        return BehaviorDesigner.Runtime.Tasks.TaskStatus.Success;
    }
    //-----------------------------------------------------------
    private bool TryGetInteractEntity(ChrSocialData socialData, out MapEntityData result)
    {
        var entity = mAIData.Value.AIEntity;
        result = null;
        // The candidate list is pooled and returned when the using block ends; only the chosen
        // entity reference leaves it.
        using (ListPool<MapEntityData>.Block(out var validPool))
        {
            foreach(var pair in socialData.RelationMap)
            {
                var targetEntity = SingletonMonoBehaviour<MapEntityModel>.Instance.GetEntityByChrID(pair.Key);
                // Characters with no map entity, and those already on the character's map, are
                // dropped, so a visit always changes map.
                if(targetEntity == null || targetEntity.LocationID == entity.LocationID)
                {
                    continue;
                }
                if(SingletonMonoBehaviour<MapEntityModel>.Instance.IsFollower(targetEntity.ID))
                {
                    continue;
                }
                var mapInfo = SingletonMonoBehaviour<MapModel>.Instance.GetMapInfo(targetEntity.LocationID);
                // Only City maps qualify; a missing map info is skipped too.
                if(mapInfo == null || mapInfo.MapType != MapInfoType.City)
                {
                    continue;
                }
                var regionInfo = SingletonMonoBehaviour<MapModel>.Instance.GetRegionInfo(targetEntity.LocationID, targetEntity.RegionID);
                if(regionInfo == null || regionInfo.CheckAttributes(RegionAttributes.ForbidAIChase))
                {
                    continue;
                }
                var targetChr = SingletonMonoBehaviour<CharacterModel>.Instance.GetChrByID(pair.Key);
                // Characters who have joined a school are never visited.
                if(targetChr == null || targetChr.IsJoinedSchool()){continue;}
                // Any positive hatred rules a contact out; zero passes.
                if(pair.Value.Hatred > 0){continue;}
                validPool.Add(targetEntity);
            }
            // With no candidates, result stays null and false is returned, which OnUpdate treats
            // as nothing to do.
            if(validPool.Count > 0)
            {
                result = validPool.GetRandomValue();
                return true;
            }
        }
        return false;
    }
}
