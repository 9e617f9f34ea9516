/*
 * A behavior-tree condition that succeeds when stamina is below RestStaminaThreshold and stores a
 * destination in the AI's MapID and RegionID arguments. It prefers a random CanRest region of the
 * current map and falls back to the current region, so a tired AI always gets a place and Success.
 */
using BehaviorDesigner.Runtime;
using BehaviorDesigner.Runtime.Tasks;
using System.Collections.Generic;
using UnityEngine;

public class EAIConditionSleep : Conditional
{
    public SharedAIData mAIData;

    public override TaskStatus OnUpdate()
    {
        CharacterEntity entity = mAIData.Value.AIEntity;
        MapEntityAI ai = mAIData.Value.AI;
        int stamina = mAIData.Value.AIChr.GetCurrentValue(CharacterPropertyType.Stamina);
        //can sleep
        if (stamina < MapEntityAIModel.Instance.mGameData.RestStaminaThreshold)
        {
            List<string> placeList = MapModel.Instance.GetMapRegionsByAttribute(entity.LocationID, RegionAttributes.CanRest);
            if (placeList != null && placeList.Count > 0)
            {
                ai.SetStringArg(AIArgType.MapID, entity.LocationID);
                ai.SetStringArg(AIArgType.RegionID, placeList.GetRandomValue());
                return TaskStatus.Success;
            }
            else
            {
                // With no rest region in the map, the AI rests where it stands.
                ai.SetStringArg(AIArgType.MapID, entity.LocationID);
                ai.SetStringArg(AIArgType.RegionID, entity.RegionID);
                return TaskStatus.Success;
            }
        }
        else
            return TaskStatus.Failure;
    }
}
