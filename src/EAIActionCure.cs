/*
 * Runs as a behaviour-tree action that reads the acting entity and character from the shared AI
 * data on every update. It stops unless the character has medicine knowledge and its walk-event
 * cooldown has passed, then searches the current region for a comatose candidate. TryGetTarget
 * reads the Entity and Chr fields, so it only works after OnUpdate has set them. On a hit, the
 * cooldown is pushed forward, the target is woken, its untreated injuries and poisons switch to
 * Treating, and both characters get a social record.
 */
using BehaviorDesigner.Runtime.Tasks;

/// <summary>
/// A character with medicine knowledge wakes a comatose friend or ally in the same region and
/// starts treatment of their untreated injuries and poisons.
/// </summary>
public class EAIActionCure : Action
{
    public SharedAIData mAIData;
    /// <summary>
    /// Entity and Chr are refreshed at the start of each update so that TryGetTarget can use them
    /// without parameters.
    /// </summary>
    private CharacterEntity Entity;
    private Character Chr;

    public override TaskStatus OnUpdate()
    {
        Entity = mAIData.Value.AIEntity;
        Chr = mAIData.Value.AIChr;

        var medicineLevel = Chr.GetKnowledgeLevel("medicine");
        // Without medicine knowledge this returns Failure, unlike the cooldown case, which returns
        // Success.
        if (medicineLevel == 0)
        {
            return TaskStatus.Failure;
        }

        var socialData = SingletonMonoBehaviour<SocialContactModel>.Instance.GetSocialData(Chr.ID);
        // While the cooldown is running this returns Success, so the tree treats the action as
        // done rather than failed.
        if (socialData.GetTime(SocialTimeEnum.NextWalkEvent) >
            SingletonMonoBehaviour<TimeModel>.Instance.TotalMinutes)
            return TaskStatus.Success;
        if (TryGetTarget(socialData, out var targetEntity))
        {
            // The cooldown is set only when a target is found; without a target the search repeats
            // on the next update.
            socialData.SetTime(SocialTimeEnum.NextWalkEvent,
                SingletonMonoBehaviour<TimeModel>.Instance.TotalMinutes +
                SingletonMonoBehaviour<MapEntityAIModel>.Instance.mGameData.WalkEventTime.GetValue());
            var targetChr = targetEntity.GetTarget<Character>();
            // The visible log line is added only when this character stands at the player's
            // position.
            if (SingletonMonoBehaviour<MapModel>.Instance.IsPlayerPosition(Entity.LocationID, Entity.RegionID))
            {
                var recordText = Singleton<LocalizationManager>.Instance.FormatTextID("60106", Chr.GetName(),
                    targetEntity.GetName());
                SingletonMonoBehaviour<RecordModel>.Instance.AddRecord(CustomColor.Normal, recordText);
            }

            //苏醒治疗
            targetEntity.Awake(false);
            //治疗伤势和中毒
            if (targetChr.InjuryMap != null)
            {
                foreach (var pair in targetChr.InjuryMap)
                {
                    // Only entries with Status 0 are changed, so injuries already in treatment
                    // keep their progress and effect.
                    if (pair.Value.Status != 0) continue;
                    // Progress keeps three quarters and is truncated, e.g. 10 becomes 7 because
                    // 7.5 is cut.
                    pair.Value.Progress = (int)(pair.Value.Progress * 0.75f);
                    pair.Value.Status = (int)InjuryStatus.Treating;
                    // The effect comes from this character's medicine level and the first
                    // configured medicine ID, so MedicineID needs at least one entry.
                    pair.Value.TreatEffect = SingletonMonoBehaviour<ClinicModel>.Instance.CalcTreatEffect(medicineLevel,
                        SingletonMonoBehaviour<ClinicModel>.Instance.mGameData.MedicineID[0]);
                }
            }

            if (targetChr.PoisonList != null)
            {
                foreach (var poisonID in targetChr.PoisonList)
                {
                    var poisonData = SingletonMonoBehaviour<PoisonModel>.Instance.GetPoison(poisonID);
                    // Poisons follow the same rule and factor as injuries, and poison records that
                    // can't be found are skipped.
                    if (poisonData == null || poisonData.Status != 0) continue;
                    poisonData.Progress = (int)(poisonData.Progress * 0.75f);
                    poisonData.Status = (int)InjuryStatus.Treating;
                    poisonData.TreatEffect = SingletonMonoBehaviour<ClinicModel>.Instance.CalcTreatEffect(
                        medicineLevel, SingletonMonoBehaviour<ClinicModel>.Instance.mGameData.MedicineID[0]);
                }
            }

            // The actor's location is used in both records; the target shares it because it was
            // picked from the same region.
            var mapInfo = SingletonMonoBehaviour<MapModel>.Instance.GetMapInfo(Entity.LocationID);
            var regionInfo = SingletonMonoBehaviour<MapModel>.Instance.GetRegionInfo(Entity.LocationID, Entity.RegionID);
            SingletonMonoBehaviour<SocialContactModel>.Instance.AddRecord(Chr.ID, "60107",
                mapInfo.GetName(), regionInfo.GetName(), targetChr.GetName());
            SingletonMonoBehaviour<SocialContactModel>.Instance.AddRecord(targetChr.ID, "60108",
                mapInfo.GetName(), regionInfo.GetName(), Chr.GetName());
        }

        return TaskStatus.Success;
    }

    private bool TryGetTarget(ChrSocialData socialData, out CharacterEntity targetEntity)
    {
        targetEntity = null;
        var regionInfo = SingletonMonoBehaviour<MapModel>.Instance.GetRegionInfo(Entity.LocationID, Entity.RegionID);
        // The pooled list is returned when the block ends, so the chosen target is copied out
        // before that.
        using (ListPool<CharacterEntity>.Block(out var entityList))
        {
            foreach (var entityID in regionInfo.EntityIDList)
            {
                // The acting entity itself is never a candidate.
                if (entityID == Entity.ID) continue;
                if (SingletonMonoBehaviour<MapEntityModel>.Instance.GetEntityData(entityID) is not
                    CharacterEntity characterEntity || characterEntity.State != EntityState.Comatose) continue;
                // Only comatose entities that have a wake-up time recorded are candidates.
                if (!characterEntity.TryGetTempValue(EntityTempValue.WakeUpTime, out _)) continue;
                // A friend is accepted with no hatred, betrayal or alliance check.
                if (socialData.IsFriend(characterEntity.TargetID))
                {
                    entityList.Add(characterEntity);
                }
                else
                {
                    // Non-friends are helped only when neither side is a betrayer, hatred is below
                    // 15, and the target's alliance is an assist alliance or a friend of this
                    // character's alliance.
                    if (Chr.Betrayed)
                    {
                        continue;
                    }

                    var entityChr = characterEntity.GetTarget<Character>();
                    if (entityChr.Betrayed)
                    {
                        continue;
                    }

                    // Hatred of 14 still passes, while 15 or more excludes the candidate.
                    if (socialData.GetHatred(characterEntity.TargetID) >= 15)
                    {
                        continue;
                    }

                    var allianceInfo = SingletonMonoBehaviour<AllianceModel>.Instance.GetAllianceInfo(Chr.Alliance);
                    if (allianceInfo?.AssistAllianceIDList != null &&
                        allianceInfo.AssistAllianceIDList.Contains(entityChr.Alliance))
                    {
                        entityList.Add(characterEntity);
                    }
                    else
                    {
                        // This runs when the assist list is missing or doesn't match;
                        // GetAllianceData is used without a null check.
                        var allianceData = SingletonMonoBehaviour<AllianceModel>.Instance.GetAllianceData(Chr.Alliance);
                        if (allianceData.IsFriend(entityChr.Alliance))
                        {
                            entityList.Add(characterEntity);
                        }
                    }
                }
            }

            // One candidate is picked at random; with none, this returns false and targetEntity
            // stays null.
            if (entityList.Count > 0)
            {
                targetEntity = entityList.GetRandomValue();
                return true;
            }
        }

        return false;
    }
}
