/*
 * Decides whether the AI character should go buy wine. Monks and characters without a wine
 * preference flag are excluded, and money must reach the HungerBuyFoodMoney threshold. The
 * destination is a random food-shop region in the nearest city, stored in the AI's map and region
 * arguments.
 */
using BehaviorDesigner.Runtime.Tasks;
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// 是否进行购买酒行为
/// </summary>
public class EAIConditionBuyWine : Conditional
{
    public SharedAIData mAIData;

    public override TaskStatus OnUpdate()
    {
        CharacterEntity entity = mAIData.Value.AIEntity;
        Character chr = mAIData.Value.AIChr;
        MapEntityAI ai = mAIData.Value.AI;
        if (chr.ChrClass == (int)CharacterClass.Bonze)
        {
            return TaskStatus.Failure;
        }
        if (chr.GetItemPreferenceFlag((int)ItemSubType.Wine) == 0)
        {
            return TaskStatus.Failure;
        }
        // Stays Failure unless every check passes and a food-shop region exists.
        TaskStatus result = TaskStatus.Failure;

        //如果钱不够就不买酒
        int money = entity.GetMoney();
        if (money >= SingletonMonoBehaviour<MapEntityAIModel>.Instance.mGameData.HungerBuyFoodMoney)
        {
            //选择最近的城市
            string mapID = SingletonMonoBehaviour<MapEntityModel>.Instance.GetNearestCity(entity);
            List<string> list = SingletonMonoBehaviour<MapModel>.Instance.GetMapRegionsByShopType(mapID, ShopType.Food);
            if (list != null && list.Count > 0)
            {
                //随机选择一个地图位置前往
                ai.SetStringArg(AIArgType.MapID, mapID);
                ai.SetStringArg(AIArgType.RegionID, list.GetRandomValue());
                result = TaskStatus.Success;
            }
        }
        return result;
    }
}
