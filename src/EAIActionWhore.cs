/*
 * Carries out the paid visit chosen by EAIConditionWhore. If the entity still has at least the
 * cost stored in the AI's Money arg, it charges that cost, spends stamina, bumps the SexTimes
 * stat, logs a social record and starts the interaction cooldown.
 */
using UnityEngine;

public class EAIActionWhore : BehaviorDesigner.Runtime.Tasks.Action
{
    public SharedAIData mAIData;

    //-----------------------------------------------------------
    public override BehaviorDesigner.Runtime.Tasks.TaskStatus OnUpdate()
    {
        var entity = mAIData.Value.AIEntity;
        var chr = mAIData.Value.AIChr;
        var ai = mAIData.Value.AI;
        var totalMoney = entity.GetMoney();
        var whoreValue = ai.GetIntArgValue(AIArgType.Money);
        // With too little money nothing happens, yet the task still returns Success.
        if (totalMoney >= whoreValue)
        {
            var mapInfo = SingletonMonoBehaviour<MapModel>.Instance.GetMapInfo(entity.LocationID);
            var mapName = mapInfo.GetName();
            var regionInfo = SingletonMonoBehaviour<MapModel>.Instance.GetRegionInfo(entity.LocationID, entity.RegionID);
            var regionName = regionInfo.GetName();

            chr.ChangeStatRawValue(CharacterPropertyType.SexTimes, 1);
            entity.CostMoney(whoreValue);
            var needSp = SingletonMonoBehaviour<MapInteractionModel>.Instance.GetGeneralInteraction(40).StaminaCost;
            chr.ChangeStatRawValue(CharacterPropertyType.Stamina, -needSp);
            SingletonMonoBehaviour<SocialContactModel>.Instance.AddRecord(chr.ID, ConstText.EntityWhore, mapName, regionName);
            var socialData = SingletonMonoBehaviour<SocialContactModel>.Instance.GetSocialData(chr.ID);
            // NextInteraction becomes the current total minutes plus InteractionCDTime.
            socialData.SetTime(SocialTimeEnum.NextInteraction, SingletonMonoBehaviour<TimeModel>.Instance.TotalMinutes + SingletonMonoBehaviour<MapEntityAIModel>.Instance.mGameData.InteractionCDTime);
        }
        // The Money arg is removed on both paths.
        ai.RemoveIntArg(AIArgType.Money);
        return BehaviorDesigner.Runtime.Tasks.TaskStatus.Success;
    }
}
