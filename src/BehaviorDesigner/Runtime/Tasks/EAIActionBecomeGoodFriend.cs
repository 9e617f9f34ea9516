
/*
 * A behaviour-tree action in which an AI character finds a character in its own map region whose
 * alliance is a family and draws the two together socially. TryGetInteractEntity only reads state
 * while it searches for a target. OnUpdate then writes to both characters' social data in the same
 * way: one record each, hatred set to zero and an impression floor. Only the acting character gets
 * the interaction cooldown. The task succeeds when a target is found; otherwise it fails and
 * writes nothing.
 */
namespace BehaviorDesigner.Runtime.Tasks
{
    [TaskDescription("假装好友")]
    public class EAIActionBecomeGoodFriend : Action
    {
        public SharedAIData mAIData;

        public override TaskStatus OnUpdate()
        {
            var entity = mAIData.Value.AIEntity;
            var self = mAIData.Value.AIChr;
            // Social data is looked up by character ID, and further down the entity's TargetID
            // serves as that key for both sides.
            var socialData = SingletonMonoBehaviour<SocialContactModel>.Instance.GetSocialData(self.ID);

            if (TryGetInteractEntity(socialData, out var targetEntity))
            {
                var targetSocialData = SingletonMonoBehaviour<SocialContactModel>.Instance.GetSocialData(targetEntity.TargetID);
                // Each side gets a record with the same key that names the other party, so the two
                // histories mirror each other.
                socialData.AddRecord("60087", targetEntity.GetName());
                targetSocialData.AddRecord("60087", entity.GetName());

                socialData.SetHatred(targetEntity.TargetID, 0);
                targetSocialData.SetHatred(entity.TargetID, 0);

                // Impression is raised to MinRelativeImpression and never lowered, and each
                // direction is checked separately. With a floor of 50, an impression of 30 becomes
                // 50 and 70 stays 70.
                if (socialData.GetImpression(targetEntity.TargetID) < SingletonMonoBehaviour<SocialContactModel>.Instance.mGameData.MinRelativeImpression)
                {
                    socialData.SetImpression(targetEntity.TargetID, SingletonMonoBehaviour<SocialContactModel>.Instance.mGameData.MinRelativeImpression);
                }
                if (targetSocialData.GetImpression(entity.TargetID) < SingletonMonoBehaviour<SocialContactModel>.Instance.mGameData.MinRelativeImpression)
                {
                    targetSocialData.SetImpression(entity.TargetID, SingletonMonoBehaviour<SocialContactModel>.Instance.mGameData.MinRelativeImpression);
                }
                // The cooldown goes only into the acting character's data, so the target's own
                // cooldown is left as it was.
                socialData.SetTime(SocialTimeEnum.NextInteraction, SingletonMonoBehaviour<TimeModel>.Instance.TotalMinutes + SingletonMonoBehaviour<MapEntityAIModel>.Instance.mGameData.InteractionCDTime);
                return TaskStatus.Success;
            }
            return TaskStatus.Failure;
        }

        /// <summary>
        /// Returns the first qualifying character entity in the AI's region, in EntityIDList order.
        /// When none qualifies it returns false and the out value stays null.
        /// </summary>
        private bool TryGetInteractEntity(ChrSocialData socialData, out CharacterEntity targetEntity)
        {
            targetEntity = null;
            var entity = mAIData.Value.AIEntity;

            // Counts friends whose alliance is a family. Three or more such friends end the search
            // before the region is scanned.
            var familyMemberCount = 0;
            foreach (var kv in socialData.RelationMap)
            {
                if (kv.Value.IsFriend())
                {
                    var chr = SingletonMonoBehaviour<CharacterModel>.Instance.GetChrByID(kv.Key);
                    if (chr != null)
                    {
                        var allianceInfo = SingletonMonoBehaviour<AllianceModel>.Instance.GetAllianceInfo(chr.Alliance);
                        if (allianceInfo != null && allianceInfo.IsFamily)
                        {
                            familyMemberCount++;
                        }
                    }
                }
            }
            if (familyMemberCount >= 3)
            {
                return false;
            }
            
            var regionInfo = SingletonMonoBehaviour<MapModel>.Instance.GetRegionInfo(entity.LocationID, entity.RegionID);
            foreach (var entityID in regionInfo.EntityIDList)
            {
                if (entityID == entity.ID)
                {
                    continue;
                }
                // Skips entities that are not characters and characters that have no AI registered
                // in MapEntityAIManager.
                if (!(SingletonMonoBehaviour<MapEntityModel>.Instance.GetEntityData(entityID) is CharacterEntity targetChrEntity) ||
                   !Singleton<MapEntityAIManager>.Instance.HaveAI(entityID))
                {
                    continue;
                }
                // The target must already have a relation entry, and relatives are excluded.
                if (!socialData.RelationMap.TryGetValue(targetChrEntity.TargetID, out var relation) || relation.IsRelative())
                {
                    continue;
                }
                // The relation needs hatred of 10 or less and a nonzero impression, and must not
                // already be a friendship. For example, hatred 12 or impression 0 skips the
                // entity.
                if (!(relation.Hatred <= 10 && relation.Impression != 0) || relation.IsFriend())
                {
                    continue;
                }
                if (SingletonMonoBehaviour<MapEntityModel>.Instance.IsFollower(targetChrEntity.ID))
                {
                    continue;
                }
                var targetChr = targetChrEntity.GetTarget<Character>();
                if (targetChr.IsJoinedSchool())
                {
                    continue;
                }
                var allianceInfo = SingletonMonoBehaviour<AllianceModel>.Instance.GetAllianceInfo(targetChr.Alliance);
                // The property pattern is false for null alliance info, so such characters are
                // skipped rather than dereferenced.
                if (allianceInfo is {IsFamily: true})
                {
                    targetEntity = targetChrEntity;
                    return true;
                }
            }
            return false;
        }


        
    }
}
