/*
 * Succeeds when the AI character has a martial skill that can still be upgraded, and stores what
 * the training action needs: MartialID, plus MapID and RegionID for where to train. Fails when no
 * skill qualifies.
 */
using System.Collections.Generic;
using BehaviorDesigner.Runtime.Tasks;
using Custom;

public class EAIConditionTrain : Conditional
{
	public SharedAIData mAIData;

	public override TaskStatus OnUpdate()
	{
		CharacterEntity aIEntity = mAIData.Value.AIEntity;
		MapEntityAI aI = mAIData.Value.AI;
		Character aIChr = mAIData.Value.AIChr;
		TaskStatus taskStatus = TaskStatus.Failure;
		using (ListPool<MartialSkillData>.Block(out List<MartialSkillData> list))
		{
			foreach (KeyValuePair<string, MartialSkillData> martialSkill in aIChr.MartialSkills)
			{
				list.Add(martialSkill.Value);
			}
			// Sorting by ascending level makes the lowest-level upgradable skill the one chosen.
			list.Sort((MartialSkillData item1, MartialSkillData item2) => item1.Lvl.CompareTo(item2.Lvl));
			foreach (MartialSkillData item in list)
			{
				string id = item.ID;
				if (aIChr.GetMartialPotentialUpgrades(id, false, out var _) <= 0)
				{
					continue;
				}
				// A random CanTrain region on the current map is chosen; if there is none, the
				// character trains in its current region.
				List<string> list2 = MapModel.Instance.GetMapRegionsByAttribute(aIEntity.LocationID, RegionAttributes.CanTrain);
				if (list2 != null && list2.Count > 0)
				{
					aI.SetStringArg(AIArgType.MartialID, id);
					aI.SetStringArg(AIArgType.MapID, aIEntity.LocationID);
					aI.SetStringArg(AIArgType.RegionID, list2.GetRandomValue());
				}
				else
				{
					aI.SetStringArg(AIArgType.MartialID, id);
					aI.SetStringArg(AIArgType.MapID, aIEntity.LocationID);
					aI.SetStringArg(AIArgType.RegionID, aIEntity.RegionID);
				}
				taskStatus = TaskStatus.Success;
				break;
			}
		}
		return taskStatus;
	}
}
