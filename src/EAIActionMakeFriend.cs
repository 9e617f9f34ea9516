/*
 * A behavior-tree action that looks in the entity's region for another AI-driven character it has
 * no relation with yet, and befriends the first one that passes a chance check based on the
 * target's appearance. On success it records the map, region and target, raises impression toward
 * the target and pushes the next interaction time one cooldown ahead. It returns Success either
 * way.
 */
using System;
using UnityEngine;
using BehaviorDesigner.Runtime;
using BehaviorDesigner.Runtime.Tasks;
using Custom;

public class EAIActionMakeFriend : BehaviorDesigner.Runtime.Tasks.Action
{
	public SharedAIData mAIData;

	public override TaskStatus OnUpdate()
	{
		CharacterEntity entity = mAIData.Value.AIEntity;
		Character chr = mAIData.Value.AIChr;

		ChrSocialData socialData = SingletonMonoBehaviour<SocialContactModel>.Instance.GetSocialData(chr.ID);
		if (TryGetInteractEntity(socialData, out CharacterEntity targetEntity))
		{
			MapInfo mapInfo = SingletonMonoBehaviour<MapModel>.Instance.GetMapInfo(entity.LocationID);
			RegionInfo regionInfo = SingletonMonoBehaviour<MapModel>.Instance.GetRegionInfo(entity.LocationID, entity.RegionID);
			socialData.AddRecord("60034", mapInfo.GetName(), regionInfo.GetName(), targetEntity.GetName());

			// Impression and cooldown change only when a target was found, so a failed search
			// leaves the next interaction time as it was.
			socialData.ChangeImpression(targetEntity.TargetID, 20000);
			socialData.SetTime(SocialTimeEnum.NextInteraction, SingletonMonoBehaviour<TimeModel>.Instance.TotalMinutes + SingletonMonoBehaviour<MapEntityAIModel>.Instance.mGameData.InteractionCDTime);
		}
		return TaskStatus.Success;
	}

	private bool TryGetInteractEntity(ChrSocialData socialData, out CharacterEntity targetEntity)
	{
		CharacterEntity entity = mAIData.Value.AIEntity;

		targetEntity = null;
		RegionInfo regionInfo = SingletonMonoBehaviour<MapModel>.Instance.GetRegionInfo(entity.LocationID, entity.RegionID);
		// Entities are tried in list order and the first to pass is taken, so earlier entries are
		// favored.
		foreach (string otherEntityID in regionInfo.EntityIDList)
		{
			if (otherEntityID == entity.ID) continue;

			if (SingletonMonoBehaviour<MapEntityModel>.Instance.GetEntityData(otherEntityID) is CharacterEntity otherEntity && Singleton<MapEntityAIManager>.Instance.HaveAI(otherEntityID))
			{
				if (socialData.RelationMap.ContainsKey(otherEntity.TargetID))
				{
					continue;
				}

				if (CanMakeFriend(otherEntity))
				{
					targetEntity = otherEntity;
					return true;
				}
			}
		}

		return false;
	}

	private bool CanMakeFriend(CharacterEntity targetEntity)
	{
		Character targetChr = targetEntity.GetTarget<Character>();
		int appearance = targetChr.GetCurrentValue(CharacterPropertyType.Appearance);
		// At or below 40 the chance is 0.2 plus 0.015 per point: appearance 20 gives 0.5 and 40
		// gives 0.8. Above 40 it always succeeds.
		if (appearance <= 40)
		{
			return UnityEngine.Random.value <= 0.2f + appearance * 0.015f;
		}
		else
		{
			return true;
		}
	}
}
