/*
 * A behavior-tree condition that, for a character needing treatment, picks a healing destination
 * and stores it in the AI's MapID and RegionID string args. On its alliance's family map it
 * prefers a random clinic region there. Otherwise, if the entity's money covers the doctor cost,
 * it picks a random healing region in the nearest city. It fails when no treatment is needed or
 * neither choice is available.
 */
using System.Collections.Generic;
using UnityEngine;
using BehaviorDesigner.Runtime;
using BehaviorDesigner.Runtime.Tasks;

public class EAIConditionHeal : Conditional
{
	public SharedAIData mAIData;

	public override TaskStatus OnUpdate()
	{
		CharacterEntity entity = mAIData.Value.AIEntity;
		MapEntityAI ai = mAIData.Value.AI;
		Character chr = mAIData.Value.AIChr;

		if (chr.NeedTreat())
		{
			AllianceInfo allianceInfo = SingletonMonoBehaviour<AllianceModel>.Instance.GetAllianceInfo(chr.Alliance);
			if (allianceInfo != null && entity.LocationID == allianceInfo.FamilyMapID)
			{
				List<string> regionList = SingletonMonoBehaviour<MapModel>.Instance.GetMapRegionsByAttribute(entity.LocationID, RegionAttributes.AllianceClinic);
				if (regionList != null && regionList.Count > 0)
				{
					ai.SetStringArg(AIArgType.MapID, entity.LocationID);
					ai.SetStringArg(AIArgType.RegionID, regionList.GetRandomValue());
					return TaskStatus.Success;
				}
			}

			int money = entity.GetMoney();
			if (money >= SingletonMonoBehaviour<InjuryModel>.Instance.mGameData.SeeDoctorCost)
			{
				string cityID = SingletonMonoBehaviour<MapEntityModel>.Instance.GetNearestCity(entity);
				List<string> regionList = SingletonMonoBehaviour<MapModel>.Instance.GetMapRegionsByAttribute(cityID, RegionAttributes.CanHeal);
				if (regionList != null && regionList.Count > 0)
				{
					ai.SetStringArg(AIArgType.MapID, cityID);
					ai.SetStringArg(AIArgType.RegionID, regionList.GetRandomValue());
					return TaskStatus.Success;
				}
			}
		}
		
		return TaskStatus.Failure;
	}
}
