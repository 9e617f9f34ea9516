/*
 * Succeeds only when the AI's current interaction type is DoEvil, and fails for every other type.
 */
using BehaviorDesigner.Runtime.Tasks;

public class EAIConditionDoEvil : Conditional
{
    public SharedAIData mAIData;
    public override TaskStatus OnUpdate()
    {
        TaskStatus result = TaskStatus.Failure;
        if (mAIData.Value.AI.InteractionType == (int)AIInteractionType.DoEvil)
        {
            result = TaskStatus.Success;
        }
        return result;
    }
}
