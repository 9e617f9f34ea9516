/*
 * Condition task that passes while the character's Zhenqi is below MaxZhenqi and sets the Zazen
 * destination in the AI's string arguments. The map is always the entity's current location. The
 * region is a random CanZazen region there, or the current region when none exists, so the task
 * fails only on full Zhenqi.
 */
using System.Collections.Generic;
using BehaviorDesigner.Runtime.Tasks;

public class EAIConditionZazen : Conditional
{
	public SharedAIData mAIData;

	public override TaskStatus OnUpdate()
	{
		CharacterEntity entity = this.mAIData.Value.AIEntity;
		MapEntityAI ai = this.mAIData.Value.AI;
		Character chr = this.mAIData.Value.AIChr;
		ChrChannelRootData channelRootData = SingletonMonoBehaviour<ChannelModel>.Instance.GetChannelRootData(chr.ID);
		if (channelRootData.Zhenqi >= (float)SingletonMonoBehaviour<CharacterModel>.Instance.mGameData.MaxZhenqi)
		{
			return TaskStatus.Failure;
		}
		List<string> regions = SingletonMonoBehaviour<MapModel>.Instance.GetMapRegionsByAttribute(entity.LocationID, RegionAttributes.CanZazen);
		if (regions != null && regions.Count > 0)
		{
			ai.SetStringArg(AIArgType.MapID, entity.LocationID);
			ai.SetStringArg(AIArgType.RegionID, regions.GetRandomValue<string>());
		}
		else
		{
			ai.SetStringArg(AIArgType.MapID, entity.LocationID);
			ai.SetStringArg(AIArgType.RegionID, entity.RegionID);
		}
		return TaskStatus.Success;
	}
}
