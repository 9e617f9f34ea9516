/*
 * Walks the AI entity to the MapID and RegionID string arguments stored on its MapEntityAI, one
 * navigation step per update. OnStart fills the AI's NavigationList through
 * MapEntityModel.Navigation and resets CurNavigationStep when the entity is not already at the
 * target. OnUpdate consumes that list. OnEnd returns the steps to MapModel and clears the list,
 * unless the AI is releasing.
 */
using BehaviorDesigner.Runtime.Tasks;

public class EAIActionMoveTo : Action
{
    public SharedAIData mAIData;

    public override void OnStart()
    {
        CharacterEntity entity = mAIData.Value.AIEntity;
        MapEntityAI mapEntityAI = mAIData.Value.AI;

        //如果和最终地点不同，尝试寻路
        if (entity.LocationID != mapEntityAI.GetStringArgValue(AIArgType.MapID) || entity.RegionID != mapEntityAI.GetStringArgValue(AIArgType.RegionID))
        {
            // The list is emptied before it is handed to Navigation to fill.
            mapEntityAI.NavigationList.Clear();
            SingletonMonoBehaviour<MapEntityModel>.Instance.Navigation(entity.ID, mapEntityAI.GetStringArgValue(AIArgType.MapID),
              mapEntityAI.GetStringArgValue(AIArgType.RegionID), mapEntityAI.NavigationList, true);
            // The fresh route starts at index 0. If the entity is already at the target, the list
            // and index are left untouched.
            mapEntityAI.CurNavigationStep = 0;
        }
    }

    public override BehaviorDesigner.Runtime.Tasks.TaskStatus OnUpdate()
    {
        CharacterEntity entity = mAIData.Value.AIEntity;
        MapEntityAI mapEntityAI = mAIData.Value.AI;
        if (entity.LocationID == mapEntityAI.GetStringArgValue(AIArgType.MapID) && entity.RegionID == mapEntityAI.GetStringArgValue(AIArgType.RegionID))
        {
            return BehaviorDesigner.Runtime.Tasks.TaskStatus.Success;
        }
        // Not at the target and holding an empty route is reported as Failure.
        if (mapEntityAI.NavigationList.Count == 0)
        {
            return BehaviorDesigner.Runtime.Tasks.TaskStatus.Failure;
        }
        // Each update takes one step and advances the index. After the last step the action
        // returns Success without rechecking the position, so a 3-step route returns Running,
        // Running, Success.
        if (mapEntityAI.NavigationList.Count > mapEntityAI.CurNavigationStep)
        {
            NavigationStep navigationStep = mapEntityAI.NavigationList[mapEntityAI.CurNavigationStep];
            entity.MoveTo(navigationStep.Direction, navigationStep.MapID, navigationStep.RegionID, true);
            mapEntityAI.CurNavigationStep++;
            if (mapEntityAI.NavigationList.Count <= mapEntityAI.CurNavigationStep)
            {
                return BehaviorDesigner.Runtime.Tasks.TaskStatus.Success;
            }
            return BehaviorDesigner.Runtime.Tasks.TaskStatus.Running;
        }
        else
        {
            // If the index is already at or past the end of the list, the action reports Success.
            return BehaviorDesigner.Runtime.Tasks.TaskStatus.Success;
        }
    }

    public override void OnEnd()
    {
        // While the AI is releasing, neither base.OnEnd nor the recycling runs.
        if (mAIData.Value.AI.Releasing)
        {
            return;
        }
        base.OnEnd();
        RecycleNavigationList();
    }

    /// <summary>
    /// Hands every step back to MapModel.RecycleStep, then empties the list so the recycled steps
    /// are not read from it again.
    /// </summary>
    private void RecycleNavigationList()
    {
        foreach (NavigationStep step in mAIData.Value.AI.NavigationList)
        {
            SingletonMonoBehaviour<MapModel>.Instance.RecycleStep(step);
        }
        mAIData.Value.AI.NavigationList.Clear();
    }
}
