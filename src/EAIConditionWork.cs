/*
 * Condition task that sends a character to work only if its alliance exists, is neither a family
 * nor Jiazu, and its entity holds under 10000 money. On success it stores the nearest city and a
 * random CanWork region in that city in the AI's string arguments for a later step to read.
 */
using System.Collections.Generic;
using BehaviorDesigner.Runtime.Tasks;

public class EAIConditionWork : Conditional
{
	public SharedAIData mAIData;

	public override TaskStatus OnUpdate()
	{
		CharacterEntity entity = this.mAIData.Value.AIEntity;
		MapEntityAI ai = this.mAIData.Value.AI;
		Character chr = this.mAIData.Value.AIChr;
		AllianceInfo allianceInfo = SingletonMonoBehaviour<AllianceModel>.Instance.GetAllianceInfo(chr.Alliance);
		if (allianceInfo == null || allianceInfo.IsFamily || allianceInfo.IsJiazu)
		{
			return TaskStatus.Failure;
		}
		int money = entity.GetMoney();
		if (money < 10000)
		{
			string nearestCity = SingletonMonoBehaviour<MapEntityModel>.Instance.GetNearestCity(entity);
			List<string> regions = SingletonMonoBehaviour<MapModel>.Instance.GetMapRegionsByAttribute(nearestCity, RegionAttributes.CanWork);
			// A city with no CanWork region fails the condition and leaves the arguments
			// unchanged.
			if (regions != null && regions.Count > 0)
			{
				ai.SetStringArg(AIArgType.MapID, nearestCity);
				ai.SetStringArg(AIArgType.RegionID, regions.GetRandomValue<string>());
				return TaskStatus.Success;
			}
		}
		return TaskStatus.Failure;
	}
}
