/*
 * Succeeds only when the AI's current interaction type is DoGood, and fails for every other type.
 */
using BehaviorDesigner.Runtime.Tasks;

public class EAIConditionDoGood : Conditional
{
    public SharedAIData mAIData;
    public override TaskStatus OnUpdate()
    {
        TaskStatus result = TaskStatus.Failure;
        if (mAIData.Value.AI.InteractionType == (int)AIInteractionType.DoGood)
        {
            result = TaskStatus.Success;
        }
        return result;
    }
}
