/*
 * A behavior-tree action that keeps the AI in the Sleeping status until stamina reaches its
 * maximum; it does not restore stamina itself.
 */
using BehaviorDesigner.Runtime;
using BehaviorDesigner.Runtime.Tasks;
using UnityEngine;

public class EAIActionSleep : Action
{
    public SharedAIData mAIData;

    public override void OnStart()
    {
        base.OnStart();
        mAIData.Value.AI.SwitchStatus(AIStatus.Sleeping);
    }

    public override TaskStatus OnUpdate()
    {
        TaskStatus result = TaskStatus.Running;
        int stamina = mAIData.Value.AIChr.GetCurrentValue(CharacterPropertyType.Stamina);
        if (stamina >= mAIData.Value.AIChr.GetMaxValue(CharacterPropertyType.Stamina))
        {
            result = TaskStatus.Success;
        }

        return result;
    }

    public override void OnEnd()
    {
        // While the AI is being released, its status is left as it is.
        if (mAIData.Value.AI.Releasing)
            return;
        base.OnEnd();
        mAIData.Value.AI.SwitchStatus(AIStatus.Normal);
    }
}
