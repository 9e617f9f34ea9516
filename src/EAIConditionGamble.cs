/*
 * Succeeds when the AI entity has money and its current map has at least one region marked
 * CanGamble. It stores that map and a randomly chosen such region as string arguments on the AI.
 */
using System.Collections.Generic;
using BehaviorDesigner.Runtime.Tasks;

public class EAIConditionGamble : global::BehaviorDesigner.Runtime.Tasks.Conditional
{
	public override TaskStatus OnUpdate()
	{
		CharacterEntity aientity = this.mAIData.Value.AIEntity;
		MapEntityAI ai = this.mAIData.Value.AI;
		if (aientity.GetMoney() <= 0)
		{
			return TaskStatus.Failure;
		}
		List<string> mapRegionsByAttribute = SingletonMonoBehaviour<MapModel>.Instance.GetMapRegionsByAttribute(aientity.LocationID, RegionAttributes.CanGamble);
		if (mapRegionsByAttribute != null && mapRegionsByAttribute.Count > 0)
		{
			ai.SetStringArg(AIArgType.MapID, aientity.LocationID);
			ai.SetStringArg(AIArgType.RegionID, mapRegionsByAttribute.GetRandomValue<string>());
			return TaskStatus.Success;
		}
		return TaskStatus.Failure;
	}

	public SharedAIData mAIData;
}
