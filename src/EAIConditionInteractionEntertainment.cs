/*
 * A behavior-tree condition that succeeds only when the AI's chosen interaction type is
 * Entertainment, as set by the interaction condition.
 */
using UnityEngine;
using BehaviorDesigner.Runtime;
using BehaviorDesigner.Runtime.Tasks;

public class EAIConditionInteractionEntertainment : Conditional
{
	public SharedAIData mAIData;

	public override TaskStatus OnUpdate()
	{
		TaskStatus status = TaskStatus.Failure;
		if (mAIData.Value.AI.InteractionType == (int)AIInteractionType.Entertainment)
		{
			status = TaskStatus.Success;
		}
		return status;
	}
}
