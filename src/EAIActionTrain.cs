/*
 * Runs a timed training session for the AI character's martial skill named by the MartialID
 * argument. OnStart switches the AI to Training and draws a duration and a level to reach.
 * OnUpdate practises for the minutes elapsed since its previous call and finishes on reaching that
 * level, on low stamina or at the end time. OnEnd restores Normal status, records the session and
 * sets the interaction cooldown.
 */
using BehaviorDesigner.Runtime.Tasks;
using Custom;
using UnityEngine;

public class EAIActionTrain : Action
{
	public SharedAIData mAIData;

	private int StartTime;

	private int EndTime;

	private int TargetLevel;

	public override void OnStart()
	{
		MapEntityAI aI = mAIData.Value.AI;
		base.OnStart();
		aI.SwitchStatus(AIStatus.Training);
		// Unity's int Range excludes Max, so the duration runs from Min up to Max minus one
		// minutes.
		int num = Random.Range(MapEntityAIModel.Instance.mGameData.TrainTime.Min, MapEntityAIModel.Instance.mGameData.TrainTime.Max);
		StartTime = TimeModel.Instance.TotalMinutes;
		EndTime = TimeModel.Instance.TotalMinutes + num;
		Character aIChr = mAIData.Value.AIChr;
		int potentialUpgrades = mAIData.Value.AIChr.GetMartialPotentialUpgrades(aI.GetStringArgValue(AIArgType.MartialID), false, out var _);
		if (potentialUpgrades > 0)
		{
			MartialSkillData martialSkillDataByID = aIChr.GetMartialSkillDataByID(aI.GetStringArgValue(AIArgType.MartialID));
			// The target is the current level plus the available upgrades; for example, level 3
			// with 2 upgrades trains toward level 5.
			TargetLevel = martialSkillDataByID.Lvl + potentialUpgrades;
		}
	}

	public override TaskStatus OnUpdate()
	{
		MapEntityAI aI = mAIData.Value.AI;
		Character aIChr = mAIData.Value.AIChr;
		MartialSkillData martialSkillDataByID = aIChr.GetMartialSkillDataByID(aI.GetStringArgValue(AIArgType.MartialID));
		if (martialSkillDataByID == null)
		{
			return TaskStatus.Success;
		}
		int num = TimeModel.Instance.TotalMinutes - StartTime;
		// StartTime advances on each call so every elapsed minute is practised exactly once. With
		// a start of 100, calls at 130 and 160 practise 30 minutes each.
		StartTime = TimeModel.Instance.TotalMinutes;
		aIChr.Practice(aI.GetStringArgValue(AIArgType.MartialID), num);
		if (martialSkillDataByID.Lvl >= TargetLevel)
		{
			return TaskStatus.Success;
		}
		if (aIChr.GetCurrentValue(CharacterPropertyType.Stamina) < MapEntityAIModel.Instance.mGameData.RestStaminaThreshold)
		{
			return TaskStatus.Success;
		}
		if (StartTime >= EndTime)
		{
			return TaskStatus.Success;
		}
		return TaskStatus.Running;
	}

	public override void OnEnd()
	{
		CharacterEntity aIEntity = mAIData.Value.AIEntity;
		MapEntityAI aI = mAIData.Value.AI;
		Character aIChr = mAIData.Value.AIChr;
		// A releasing AI skips all cleanup, including the status switch, the record and the
		// cooldown.
		if (aI.Releasing)
		{
			return;
		}
		base.OnEnd();
		aI.SwitchStatus(AIStatus.Normal);
		MartialSkillInfo skillInfoByID = MartialSkillModel.Instance.GetSkillInfoByID(aI.GetStringArgValue(AIArgType.MartialID));
		if (skillInfoByID != null)
		{
			MapInfo mapInfo = MapModel.Instance.GetMapInfo(aIEntity.LocationID);
			RegionInfo regionInfo = MapModel.Instance.GetRegionInfo(aIEntity.LocationID, aIEntity.RegionID);
			SocialContactModel.Instance.AddRecord(aIChr.ID, ConstText.EntityTrain, mapInfo.GetName(), regionInfo.GetName(), skillInfoByID.GetColorName());
		}
		ChrSocialData socialData = SocialContactModel.Instance.GetSocialData(aIChr.ID);
		socialData.SetTime(SocialTimeEnum.NextInteraction, TimeModel.Instance.TotalMinutes + MapEntityAIModel.Instance.mGameData.InteractionCDTime);
	}
}
