
/*
 * A behaviour-tree action in which an AI character breaks up with a lover who has school work
 * data, rather than a lover on its own map. TryGetBreakupCharacter filters lovers by that work
 * data and by whether the AI may follow the player. OnUpdate sets the cooldown, moves the AI to
 * the player's stored position when the lover is travelling, and calls SocialContactModel.Breakup.
 * Records are written only when the lover is not the leader: to the normal log at the player's
 * position, and as a school record elsewhere. Loyal characters do nothing, and every path reports
 * Success.
 */
namespace BehaviorDesigner.Runtime.Tasks
{
    [TaskDescription("分手玩家")]
    public class EAIActionBreakupPlayer : Action
    {
        public SharedAIData mAIData;

        public override TaskStatus OnUpdate()
        {
            var entity = mAIData.Value.AIEntity;
            var self = mAIData.Value.AIChr;

            if (self.ContainCharacteristicFlag(CharacteristicFlags.Loyal))
            {
                return TaskStatus.Success;
            }

            {
                var socialData = SingletonMonoBehaviour<SocialContactModel>.Instance.GetSocialData(self.ID);
                if (TryGetBreakupCharacter(socialData, out var targetChr))
                {
                    socialData.SetTime(SocialTimeEnum.NextInteraction, SingletonMonoBehaviour<TimeModel>.Instance.TotalMinutes + SingletonMonoBehaviour<MapEntityAIModel>.Instance.mGameData.InteractionCDTime);
                    // Work data is non-null here because the selection skipped lovers without it.
                    if (SingletonMonoBehaviour<SchoolModel>.Instance.GetWorkData(targetChr.ID).Dispatch == DispatchType.Travel)
                    {
                        // For a travelling lover the AI moves to the player's stored location and
                        // region, the same map that canChase required it to be on.
                        entity.MoveTo(-1, SingletonMonoBehaviour<MapModel>.Instance.mUserData.LocationID, SingletonMonoBehaviour<MapModel>.Instance.mUserData.RegionID, false);
                    }
                    SingletonMonoBehaviour<SocialContactModel>.Instance.Breakup(self, targetChr);
                    // A breakup with the leader ends the task here, so no record is written.
                    if (targetChr.ID == SingletonMonoBehaviour<CharacterModel>.Instance.mUserData.LeaderChrID)
                    {
                        return TaskStatus.Success;
                    }

                    if (SingletonMonoBehaviour<MapModel>.Instance.IsPlayerPosition(entity.LocationID, entity.RegionID))
                    {
                        var text = Singleton<LocalizationManager>.Instance.FormatTextID("1143", self.GetName(), targetChr.GetName());
                        SingletonMonoBehaviour<RecordModel>.Instance.AddRecord(CustomColor.Teal, text);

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
                    else
                    {
                        // Away from the player's position the breakup is logged once, with the
                        // School record type, instead of the two coloured records.
                        var text = Singleton<LocalizationManager>.Instance.FormatTextID("1167", self.GetName(), targetChr.GetName());
                        SingletonMonoBehaviour<RecordModel>.Instance.AddRecord(RecordType.School, text);
                    }
                }
            }
            return TaskStatus.Success;
        }

        private bool TryGetBreakupCharacter(ChrSocialData socialData, out Character targetChr)
        {
            var entity = mAIData.Value.AIEntity;
            var self = mAIData.Value.AIChr;

            targetChr = null;
            // With no lovers there is no target, so the canChase checks are skipped.
            if (socialData.LoversCount == 0)
            {
                return false;
            }

            // canChase is fixed before the loop. Travelling lovers are eligible only if the AI is
            // on the player's map and MapEntityAIManager.CanChasePlayer allows it.
            var canChase = true;
            if (entity.LocationID != SingletonMonoBehaviour<MapModel>.Instance.mUserData.LocationID)
            {
                canChase = false;
            }
            if (!MapEntityAIManager.CanChasePlayer())
            {
                canChase = false;
            }

            var targetImpression = 100000;
            foreach (var loverID in socialData.LoverList)
            {
                var workData = SingletonMonoBehaviour<SchoolModel>.Instance.GetWorkData(loverID);
                if (workData == null)
                {
                    continue;
                }

                var lover = SingletonMonoBehaviour<CharacterModel>.Instance.GetChrByID(loverID);
                if (lover == null)
                {
                    continue;
                }

                // The leader is skipped while the HaveRevenger AI flag is set.
                if (loverID == SingletonMonoBehaviour<CharacterModel>.Instance.mUserData.LeaderChrID)
                {
                    if (Singleton<MapEntityAIManager>.Instance.HaveFlag(AIFlag.HaveRevenger))
                    {
                        continue;
                    }
                }

                // A travelling lover requires canChase; any other lover must be WorkingInSchool.
                if (workData.Dispatch == DispatchType.Travel)
                {
                    if (!canChase)
                    {
                        continue;
                    }
                }
                else if (!workData.WorkingInSchool())
                {
                    continue;
                }

                // Same choice rule as the map version but without the alliance check. ChrClass 1
                // forces the pick; otherwise the lowest impression wins among lovers at or below
                // SperateImpressionThreshold, or among all filtered lovers when there are more
                // than two.
                if (self.ChrClass == 1 || lover.ChrClass == 1)
                {
                    targetChr = lover;
                    break;
                }

                var impression = socialData.GetImpression(loverID);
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
