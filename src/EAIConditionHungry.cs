/*
 * Succeeds when the character's hunger value is below the configured HungerThreshold, the same
 * test EAIActionEat.CanEat uses before eating.
 */
using BehaviorDesigner.Runtime.Tasks;

public class EAIConditionHungry : global::BehaviorDesigner.Runtime.Tasks.Conditional
{
	public override TaskStatus OnUpdate()
	{
		int currentValue = this.mAIData.Value.AIChr.GetCurrentValue(CharacterPropertyType.Hunger);
		if (currentValue < SingletonMonoBehaviour<MapEntityAIModel>.Instance.mGameData.HungerThreshold)
		{
			return TaskStatus.Success;
		}
		return TaskStatus.Failure;
	}

	public SharedAIData mAIData;
}
