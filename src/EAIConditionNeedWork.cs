/*
 * Behavior-tree condition for an entity whose money is below WorkMoneyThreshold. It takes the
 * nearest city and a random region there with the CanWork attribute, stores both as the AI's
 * destination arguments and returns Success. It returns Failure when money is high enough or the
 * city has no such region.
 */
using System.Collections.Generic;
using BehaviorDesigner.Runtime.Tasks;

/// <summary>
/// 缺钱，去工作
/// </summary>
public class EAIConditionNeedWork : Conditional
{
    public SharedAIData mAIData;

    public override BehaviorDesigner.Runtime.Tasks.TaskStatus OnUpdate()
    {
        CharacterEntity entity = mAIData.Value.AIEntity;
        MapEntityAI mapEntityAI = mAIData.Value.AI;
        int money = entity.GetMoney();
        if (money < SingletonMonoBehaviour<MapEntityAIModel>.Instance.mGameData.WorkMoneyThreshold)
        {
            string mapID = SingletonMonoBehaviour<MapEntityModel>.Instance.GetNearestCity(entity);
            List<string> regions = SingletonMonoBehaviour<MapModel>.Instance.GetMapRegionsByAttribute(mapID, RegionAttributes.CanWork);
            if (regions != null && regions.Count > 0)
            {
                // EAIActionMoveTo reads these two arguments as its destination.
                mapEntityAI.SetStringArg(AIArgType.MapID, mapID);
                mapEntityAI.SetStringArg(AIArgType.RegionID, regions.GetRandomValue());
                return BehaviorDesigner.Runtime.Tasks.TaskStatus.Success;
            }
        }
        return BehaviorDesigner.Runtime.Tasks.TaskStatus.Failure;
    }
}
