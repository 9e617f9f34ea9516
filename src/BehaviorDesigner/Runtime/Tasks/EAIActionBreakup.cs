
/*
 * A behaviour-tree action in which an AI character ends a love relation with a lover on the same
 * map. TryGetBreakupCharacter chooses the lover. OnUpdate then sets the interaction cooldown,
 * moves the AI to the lover's region and calls SocialContactModel.Breakup, adding two records when
 * this happens at the player's position. Characters with the Loyal flag skip all of this. The task
 * reports Success on every path, including when no lover qualifies.
 */
namespace BehaviorDesigner.Runtime.Tasks
{
    [TaskDescription("分手")]
    public class EAIActionBreakup : Action
    {
        public SharedAIData mAIData;

        public override TaskStatus OnUpdate()
        {
            var entity = mAIData.Value.AIEntity;
            var self = mAIData.Value.AIChr;

            // Loyal characters end the task at once with Success, and their cooldown is left
            // unchanged.
            if (self.ContainCharacteristicFlag(CharacteristicFlags.Loyal))
            {
                return TaskStatus.Success;
            }

            {
                var socialData = SingletonMonoBehaviour<SocialContactModel>.Instance.GetSocialData(self.ID);
                if (TryGetBreakupCharacter(socialData, out var targetChr))
                {
                    // The cooldown is set as soon as a target is chosen and before the entity
                    // lookup, so it applies even if the target has no map entity.
                    socialData.SetTime(SocialTimeEnum.NextInteraction, SingletonMonoBehaviour<TimeModel>.Instance.TotalMinutes + SingletonMonoBehaviour<MapEntityAIModel>.Instance.mGameData.InteractionCDTime);
                    var targetEntity = SingletonMonoBehaviour<MapEntityModel>.Instance.GetEntityByChrID(targetChr.ID);
                    if (targetEntity != null)
                    {
                        // The AI moves to the lover's own map and region before the breakup is
                        // applied.
                        entity.MoveTo(-1, targetEntity.LocationID, targetEntity.RegionID, false);
                        SingletonMonoBehaviour<SocialContactModel>.Instance.Breakup(self, targetChr);
                        // Records are added only when the AI's location, read after MoveTo,
                        // matches the player's position.
                        if (SingletonMonoBehaviour<MapModel>.Instance.IsPlayerPosition(entity.LocationID, entity.RegionID))
                        {
                            var text = Singleton<LocalizationManager>.Instance.FormatTextID("1143", self.GetName(), targetChr.GetName());
                            SingletonMonoBehaviour<RecordModel>.Instance.AddRecord(CustomColor.Teal, text);

                            // The second record depends on the left lover's nature. Cunning,
                            // Sinister and Cruel select their own text and any other nature gets
                            // the default. Only the Sinister/Cruel text also uses the AI's name.
                            switch ((ChrNature)targetChr.GetNature())
                            {
                                case ChrNature.Cunning:
                                    text = Singleton<LocalizationManager>.Instance.FormatTextID("1145", targetChr.GetName());
                                    break;
                                case ChrNature.Sinister:
                                case ChrNature.Cruel:
                                    text = Singleton<LocalizationManager>.Instance.FormatTextID("1146", targetChr.GetName(), self.GetName());
                                    break;
                                default:
                                    text = Singleton<LocalizationManager>.Instance.FormatTextID("1144", targetChr.GetName());
                                    break;
                            }
                            SingletonMonoBehaviour<RecordModel>.Instance.AddRecord(CustomColor.Teal, text);
                        }
                    }
                }
            }
            return TaskStatus.Success;
        }

        /// <summary>
        /// First filters lovers down to those on the same map in a region that allows chasing, then
        /// chooses by priority. A forced pick ends the loop at once; otherwise the eligible lover
        /// with the lowest impression wins.
        /// </summary>
        private bool TryGetBreakupCharacter(ChrSocialData socialData, out Character targetChr)
        {
            var entity = mAIData.Value.AIEntity;
            var self = mAIData.Value.AIChr;

            targetChr = null;
            // Start value for the minimum search. A lover's impression must be below 100000 to be
            // chosen by impression.
            var targetImpression = 100000;
            foreach (var loverID in socialData.LoverList)
            {
                var lover = SingletonMonoBehaviour<CharacterModel>.Instance.GetChrByID(loverID);
                if (lover == null || lover.IsJoinedSchool())
                {
                    continue;
                }
                var loverEntity = SingletonMonoBehaviour<MapEntityModel>.Instance.GetEntityByChrID(loverID);
                if (loverEntity == null || loverEntity.State != EntityState.Normal)
                {
                    continue;
                }
                if (loverEntity.LocationID != entity.LocationID)
                {
                    continue;
                }
                var regionInfo = SingletonMonoBehaviour<MapModel>.Instance.GetRegionInfo(loverEntity.LocationID, loverEntity.RegionID);
                if (regionInfo == null || regionInfo.CheckAttributes(RegionAttributes.ForbidAIChase))
                {
                    continue;
                }

                // A ChrClass of 1 on either side picks this lover at once and stops the loop, even
                // if an earlier lover was already picked by impression.
                if (self.ChrClass == 1 || lover.ChrClass == 1)
                {
                    targetChr = lover;
                    break;
                }

                // A lover in the same alliance is picked at once when that alliance's info has
                // IsJiazu set.
                if (self.Alliance == lover.Alliance)
                {
                    var allianceInfo = SingletonMonoBehaviour<AllianceModel>.Instance.GetAllianceInfo(self.Alliance);
                    if (allianceInfo is {IsJiazu: true})
                    {
                        targetChr = lover;
                        break;
                    }
                }
                
                var impression = socialData.GetImpression(loverID);
                // A lover is eligible when impression is at or below SperateImpressionThreshold,
                // or when the AI has more than two lovers, which makes every filtered lover
                // eligible. With a threshold of 20 and lovers at 15 and 5, the one at 5 is chosen.
                // With three lovers at 40, 30 and 60, the one at 30 is chosen.
                if (impression <= SingletonMonoBehaviour<MapEntityAIModel>.Instance.mGameData.SperateImpressionThreshold ||
                    socialData.LoversCount > 2)
                {
                    if (impression < targetImpression)
                    {
                        targetImpression = impression;
                        targetChr = lover;
                    }
                }
            }
            return targetChr != null;
        }

    }
}
