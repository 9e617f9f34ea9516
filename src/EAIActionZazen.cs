/*
 * Behavior-tree action that puts the AI character in Zazen status and adds Zhenqi over time.
 * OnStart picks a random duration from the TrainTime range. Each OnUpdate credits Zhenqi for the
 * minutes since the previous update, then ends the task on full Zhenqi, low stamina or the end
 * time. OnEnd restores Normal status, writes a Zazen record naming the map and region, and starts
 * the interaction cooldown. All of OnEnd is skipped while the AI is releasing.
 */
using System;
using BehaviorDesigner.Runtime.Tasks;
using UnityEngine;

public class EAIActionZazen : BehaviorDesigner.Runtime.Tasks.Action
{
	public SharedAIData mAIData;

	private int StartTime;

	private int EndTime;

	public override void OnStart()
	{
		MapEntityAI ai = this.mAIData.Value.AI;
		base.OnStart();
		ai.SwitchStatus(AIStatus.Zazen);
		// The int overload of Random.Range excludes Max, so the duration falls in Min..Max-1, or
		// equals Min when the two are equal.
		int duration = UnityEngine.Random.Range(SingletonMonoBehaviour<MapEntityAIModel>.Instance.mGameData.TrainTime.Min, SingletonMonoBehaviour<MapEntityAIModel>.Instance.mGameData.TrainTime.Max);
		this.StartTime = SingletonMonoBehaviour<TimeModel>.Instance.TotalMinutes;
		this.EndTime = SingletonMonoBehaviour<TimeModel>.Instance.TotalMinutes + duration;
	}

	public override TaskStatus OnUpdate()
	{
		Character chr = this.mAIData.Value.AIChr;
		int elapsed = SingletonMonoBehaviour<TimeModel>.Instance.TotalMinutes - this.StartTime;
		// StartTime is reused as the last-update mark, so each update counts only the minutes
		// since the previous one and no minute is credited twice.
		this.StartTime = SingletonMonoBehaviour<TimeModel>.Instance.TotalMinutes;
		ChrChannelRootData channelRootData = SingletonMonoBehaviour<ChannelModel>.Instance.GetChannelRootData(chr.ID);
		if (channelRootData.Zhenqi < (float)SingletonMonoBehaviour<CharacterModel>.Instance.mGameData.MaxZhenqi)
		{
			DispatchInfo dispatchInfo = SingletonMonoBehaviour<CharacterModel>.Instance.GetDispatchInfo(30);
			float zhenqiFactor = dispatchInfo.ZhenqiFactor;
			int zhenqiSpeed = chr.GetCurrentValue(CharacterPropertyType.ZhenqiSpeed);
			// Gain is DefaultZhenqiGain times factor times ZhenqiSpeed as a percentage times
			// elapsed minutes. For example, 2 × 1.5 × (80 × 0.01) × 10 = 24. An update within the
			// same minute adds 0.
			float gain = (float)SingletonMonoBehaviour<CharacterModel>.Instance.mGameData.DefaultZhenqiGain * zhenqiFactor * ((float)zhenqiSpeed * 0.01f) * (float)elapsed;
			SingletonMonoBehaviour<ChannelModel>.Instance.AddZhenqi(chr.ID, gain);
		}
		else
		{
			// Zhenqi is checked before the gain is added, so the update that crosses MaxZhenqi can
			// still return Running, and the next update ends the task.
			return TaskStatus.Success;
		}
		if (chr.GetCurrentValue(CharacterPropertyType.Stamina) < (float)SingletonMonoBehaviour<MapEntityAIModel>.Instance.mGameData.RestStaminaThreshold)
		{
			return TaskStatus.Success;
		}
		if (SingletonMonoBehaviour<TimeModel>.Instance.TotalMinutes >= this.EndTime)
		{
			return TaskStatus.Success;
		}
		return TaskStatus.Running;
	}

	public override void OnEnd()
	{
		CharacterEntity entity = this.mAIData.Value.AIEntity;
		Character chr = this.mAIData.Value.AIChr;
		MapEntityAI ai = this.mAIData.Value.AI;
		// A releasing AI skips the status reset, the record and the cooldown.
		if (ai.Releasing)
		{
			return;
		}
		base.OnEnd();
		ai.SwitchStatus(AIStatus.Normal);
		MapInfo mapInfo = SingletonMonoBehaviour<MapModel>.Instance.GetMapInfo(entity.LocationID);
		RegionInfo regionInfo = SingletonMonoBehaviour<MapModel>.Instance.GetRegionInfo(entity.LocationID, entity.RegionID);
		SingletonMonoBehaviour<SocialContactModel>.Instance.AddRecord(chr.ID, ConstText.EntityZazen,
			mapInfo.GetName(),
			regionInfo.GetName());
		ChrSocialData socialData = SingletonMonoBehaviour<SocialContactModel>.Instance.GetSocialData(chr.ID);
		socialData.SetTime(SocialTimeEnum.NextInteraction, SingletonMonoBehaviour<TimeModel>.Instance.TotalMinutes + SingletonMonoBehaviour<MapEntityAIModel>.Instance.mGameData.InteractionCDTime);
	}
}
