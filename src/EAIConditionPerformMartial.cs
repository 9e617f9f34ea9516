/*
 * Decides whether a school disciple should go and put on a martial display for money. On success
 * it stores the destination in the AI's MapID and RegionID arguments. It fails when the character
 * has no alliance info or the alliance is a family or Jiazu. It also fails when the character
 * holds 10000 or more cash, or when the nearest city has no region marked for performing.
 */
using System.Collections.Generic;
using UnityEngine;
using BehaviorDesigner.Runtime.Tasks;


// 门派弟子演武条件任务。
public class EAIConditionPerformMartial : Conditional
{
    public SharedAIData mAIData = null;


    public override TaskStatus OnUpdate()
    {
        CharacterEntity entity = mAIData.Value.AIEntity;
        MapEntityAI entityAI = mAIData.Value.AI;
        Character chr = mAIData.Value.AIChr;

        AllianceInfo allianceInfo = SingletonMonoBehaviour<AllianceModel>.Instance.GetAllianceInfo(chr.Alliance);
        if (allianceInfo == null || allianceInfo.IsFamily || allianceInfo.IsJiazu)
        {
            return TaskStatus.Failure;
        }

        // 现金
        int money = entity.GetMoney();
        if (money < 10000)
        {
            string mapID = SingletonMonoBehaviour<MapEntityModel>.Instance.GetNearestCity(entity);
            List<string> idList = SingletonMonoBehaviour<MapModel>.Instance.GetMapRegionsByAttribute(mapID, RegionAttributes.CanPerformMartial);
            if (idList != null && idList.Count > 0)
            {
                entityAI.SetStringArg(AIArgType.MapID, mapID);
                // Any region with the performing attribute may be chosen, and the pick is random.
                entityAI.SetStringArg(AIArgType.RegionID, idList.GetRandomValue());
                return TaskStatus.Success;
            }
        }

        return TaskStatus.Failure;
    }

}
