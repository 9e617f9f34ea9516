/*
 * A behavior-tree condition that succeeds when the character has under 100 money or more than ten
 * items, and its nearest city has a pawn shop. On success it stores that city and a random
 * pawn-shop region in the AI's MapID and RegionID arguments.
 */
using BehaviorDesigner.Runtime;
using BehaviorDesigner.Runtime.Tasks;
using System.Collections.Generic;
using UnityEngine;

public class EAIConditionSellGoods : Conditional
{
    public SharedAIData mAIData;

    public override TaskStatus OnUpdate()
    {
        CharacterEntity entity = mAIData.Value.AIEntity;
        Character character = mAIData.Value.AIChr;
        MapEntityAI ai = mAIData.Value.AI;
        if (entity.GetMoney() < 100 || (character.Backpack != null && character.Backpack.Count > 10))
        {
            string cityMapID = MapEntityModel.Instance.GetNearestCity(entity);
            List<string> pawnList = MapModel.Instance.GetMapRegionsByShopType(cityMapID, ShopType.Pawn);
            if (pawnList != null && pawnList.Count > 0)
            {
                ai.SetStringArg(AIArgType.MapID, cityMapID);
                ai.SetStringArg(AIArgType.RegionID, pawnList.GetRandomValue());
                return TaskStatus.Success;
            }
        }

        return TaskStatus.Failure;
    }
}
