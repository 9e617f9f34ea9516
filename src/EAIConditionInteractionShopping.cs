/*
 * A behavior-tree condition that succeeds only when the AI's chosen interaction type is Shopping,
 * and fails otherwise.
 */
using UnityEngine;
using BehaviorDesigner.Runtime;
using BehaviorDesigner.Runtime.Tasks;

public class EAIConditionInteractionShopping : Conditional
{
	public SharedAIData mAIData;

	public override TaskStatus OnUpdate()
	{
		TaskStatus status = TaskStatus.Failure;
		if (mAIData.Value.AI.InteractionType == (int)AIInteractionType.Shopping)
		{
			status = TaskStatus.Success;
		}
		return status;
	}
}
