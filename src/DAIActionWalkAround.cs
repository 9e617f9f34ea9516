/*
 * Each update moves the AI's entity with RandomMove(true) and reports Success.
 */
using BehaviorDesigner.Runtime.Tasks;

public class DAIActionWalkAround : Action
{
    public SharedAIData mAIData;

    public override TaskStatus OnUpdate()
    {
        CharacterEntity entity = mAIData.Value.AIEntity;
        entity.RandomMove(true);
        return TaskStatus.Success;
    }
}
