/*
 * Behavior-tree action in which an AI character in a family or Jiazu alliance tips a random
 * character in its region whose AI status is PerformMartial. TryGetTargetEntity finds the
 * recipient. OnUpdate then moves 50 to 100 money, starts the NextWalkEvent cooldown and logs the
 * tip in the giver's social record. If the player is in that region, it also posts a visible line.
 * The task returns Success in every case.
 */
using BehaviorDesigner.Runtime.Tasks;
using UnityEngine;

public class EAIActionGiveTip : Action
{
    public SharedAIData mAIData;

    public override TaskStatus OnUpdate()
    {
        var entity = mAIData.Value.AIEntity;
        var chr = mAIData.Value.AIChr;
        var socialData = SingletonMonoBehaviour<SocialContactModel>.Instance.GetSocialData(chr.ID);
        // While the walk-event cooldown is running, the task still reports Success and does
        // nothing.
        if (socialData.GetTime(SocialTimeEnum.NextWalkEvent) > SingletonMonoBehaviour<TimeModel>.Instance.TotalMinutes)
            return TaskStatus.Success;
        if (TryGetTargetEntity(out var targetEntity))
        {
            // The cooldown is set only when a recipient was found, so a failed search can retry on
            // the next run.
            socialData.SetTime(SocialTimeEnum.NextWalkEvent,
                SingletonMonoBehaviour<TimeModel>.Instance.TotalMinutes +
                SingletonMonoBehaviour<MapEntityAIModel>.Instance.mGameData.WalkEventTime.GetValue());
            // Random.Range with int bounds excludes the upper bound, so the tip is 50 to 100
            // inclusive.
            var amount = Random.Range(50, 101);
            entity.CostMoney(amount);
            targetEntity.AddMoney(amount);
            var mapInfo = SingletonMonoBehaviour<MapModel>.Instance.GetMapInfo(entity.LocationID);
            var regionInfo = SingletonMonoBehaviour<MapModel>.Instance.GetRegionInfo(entity.LocationID, entity.RegionID);
            // The currency item's full name is built for the amount and used in both the social
            // record and the visible line.
            SingletonMonoBehaviour<ItemModel>.Instance.TryGetItemInfo(SingletonMonoBehaviour<ItemModel>.Instance
                .mGameData.MoneyID, out var itemInfo);
            var currency = itemInfo.GetFullName(amount);
            socialData.AddRecord("60076", mapInfo?.GetName(),
                regionInfo?.GetName(), targetEntity.GetName(), currency);
            if (SingletonMonoBehaviour<MapModel>.Instance.IsPlayerPosition(entity.LocationID, entity.RegionID))
            {
                // One template is picked at random from ConstText.GiveTip.
                var str = ConstText.GiveTip[Random.Range(0, ConstText.GiveTip.Length)];
                var text = Singleton<LocalizationManager>.Instance.FormatTextID(str, chr.GetName(),
                    targetEntity.GetName(), currency);
                SingletonMonoBehaviour<RecordModel>.Instance.AddRecord(CustomColor.Teal, text);
            }
        }

        return TaskStatus.Success;
    }

    /// <summary>
    /// Fills targetEntity and returns true when a recipient exists. The alliance type and a 200
    /// money floor are checked before the region is scanned.
    /// </summary>
    private bool TryGetTargetEntity(out CharacterEntity targetEntity)
    {
        targetEntity = null;
        var entity = mAIData.Value.AIEntity;
        var chr = mAIData.Value.AIChr;
        var allianceInfo = SingletonMonoBehaviour<AllianceModel>.Instance.GetAllianceInfo(chr.Alliance);
        // A null alliance matches neither pattern, so a character without an alliance never tips.
        if (allianceInfo is not { IsFamily: true } &&
            allianceInfo is not { IsJiazu: true }) return false;
        if (entity.GetMoney() < 200)
            return false;
        var regionInfo = SingletonMonoBehaviour<MapModel>.Instance.GetRegionInfo(entity.LocationID, entity.RegionID);
        if (regionInfo != null)
        {
            using (ListPool<string>.Block(out var entityList))
            {
                foreach (var entityID in regionInfo.EntityIDList)
                {
                    if (entityID == entity.ID) continue;
                    var mapEntityAI = Singleton<MapEntityAIManager>.Instance.GetMapEntityAI(entityID);
                    // Entities without AI, or whose AI status is not PerformMartial, are skipped.
                    if (mapEntityAI is not { Status: AIStatus.PerformMartial }) continue;
                    entityList.Add(entityID);
                }

                if (entityList.Count > 0)
                {
                    targetEntity =
                        SingletonMonoBehaviour<MapEntityModel>.Instance.GetEntityData(entityList.GetRandomValue()) as
                            CharacterEntity;
                    return true;
                }
            }
        }

        return false;
    }
}
