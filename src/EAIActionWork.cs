/*
 * Behavior-tree action that keeps the AI character working for at most 120 in-game minutes.
 * OnStart records the time window and switches status to Working. OnUpdate ends the task early if
 * stamina falls below the rest threshold. On finishing it pays part-time work for the elapsed
 * minutes and starts the interaction cooldown. OnEnd restores Normal status unless the AI is
 * releasing.
 */
using System;
using BehaviorDesigner.Runtime.Tasks;
using UnityEngine;

public class EAIActionWork : BehaviorDesigner.Runtime.Tasks.Action
{
	public SharedAIData mAIData;

	private int StartTime;

	private int EndTime;

	public override void OnStart()
	{
		this.StartTime = SingletonMonoBehaviour<TimeModel>.Instance.TotalMinutes;
		this.EndTime = SingletonMonoBehaviour<TimeModel>.Instance.TotalMinutes + 120;
		this.mAIData.Value.AI.SwitchStatus(AIStatus.Working);
	}

	public override void OnEnd()
	{
		if (this.mAIData.Value.AI.Releasing)
		{
			return;
		}
		this.mAIData.Value.AI.SwitchStatus(AIStatus.Normal);
	}

	public override TaskStatus OnUpdate()
	{
		CharacterEntity entity = this.mAIData.Value.AIEntity;
		Character chr = this.mAIData.Value.AIChr;
		if (chr.GetCurrentValue(CharacterPropertyType.Stamina) < (float)SingletonMonoBehaviour<MapEntityAIModel>.Instance.mGameData.RestStaminaThreshold || SingletonMonoBehaviour<TimeModel>.Instance.TotalMinutes >= this.EndTime)
		{
			// Elapsed minutes are clamped to 1..120, so finishing in the starting minute still
			// credits 1 and a late update credits at most 120. For example, a start of 600 and a
			// current time of 735 give 120.
			SingletonMonoBehaviour<MapEntityAIModel>.Instance.EntityDoPartTimeWork(entity, Mathf.Clamp(SingletonMonoBehaviour<TimeModel>.Instance.TotalMinutes - this.StartTime, 1, 120));
			ChrSocialData socialData = SingletonMonoBehaviour<SocialContactModel>.Instance.GetSocialData(chr.ID);
			socialData.SetTime(SocialTimeEnum.NextInteraction, SingletonMonoBehaviour<TimeModel>.Instance.TotalMinutes + SingletonMonoBehaviour<MapEntityAIModel>.Instance.mGameData.InteractionCDTime);
			return TaskStatus.Success;
		}
		return TaskStatus.Running;
	}
}
