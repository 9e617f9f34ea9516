/*
 * Sends an AI character gambling for one in-game hour. OnStart sets EndTime 60 minutes ahead and
 * switches the AI to the gamble status. OnUpdate keeps returning Running until that time, then
 * resolves one win or loss and logs it. OnEnd puts the AI back to normal status unless the AI is
 * being released.
 */
using System;
using BehaviorDesigner.Runtime.Tasks;

public class EAIActionGamble : global::BehaviorDesigner.Runtime.Tasks.Action
{
	public override void OnStart()
	{
		this.EndTime = SingletonMonoBehaviour<TimeModel>.Instance.TotalMinutes + 60;
		this.mAIData.Value.AI.SwitchStatus(AIStatus.Gamble);
	}

	public override void OnEnd()
	{
		// While the AI is releasing, the status switch back to normal is skipped.
		if (this.mAIData.Value.AI.Releasing)
		{
			return;
		}
		base.OnEnd();
		this.mAIData.Value.AI.SwitchStatus(AIStatus.Normal);
	}

	public override TaskStatus OnUpdate()
	{
		CharacterEntity aientity = this.mAIData.Value.AIEntity;
		Character aichr = this.mAIData.Value.AIChr;
		MapEntityAI ai = this.mAIData.Value.AI;
		// An entity with no money ends at once with Success, no cooldown and no record.
		if (aientity.GetMoney() == 0)
		{
			return TaskStatus.Success;
		}
		if (SingletonMonoBehaviour<TimeModel>.Instance.TotalMinutes < this.EndTime)
		{
			return TaskStatus.Running;
		}
		ChrSocialData socialData = SingletonMonoBehaviour<SocialContactModel>.Instance.GetSocialData(aichr.ID);
		// The interaction cooldown starts when the session resolves, not when it begins.
		socialData.SetTime(SocialTimeEnum.NextInteraction, SingletonMonoBehaviour<TimeModel>.Instance.TotalMinutes + SingletonMonoBehaviour<MapEntityAIModel>.Instance.mGameData.InteractionCDTime);
		MapInfo mapInfo = SingletonMonoBehaviour<MapModel>.Instance.GetMapInfo(aientity.LocationID);
		RegionInfo regionInfo = SingletonMonoBehaviour<MapModel>.Instance.GetRegionInfo(aientity.LocationID, aientity.RegionID);
		float value = UnityEngine.Random.value;
		// Random.value lies in [0, 1]. Values up to 0.1 give a big win, values above 0.1 up to 0.4
		// give a small win, and the rest, about 60%, give a loss.
		if (value <= 0.1f)
		{
			if (SingletonMonoBehaviour<MapModel>.Instance.IsPlayerPosition(aientity.LocationID, aientity.RegionID))
			{
				string s = Singleton<LocalizationManager>.Instance.FormatTextID("1102", new object[]
				{
					aichr.GetName()
				});
				SingletonMonoBehaviour<RecordModel>.Instance.AddRecord(CustomColor.Teal, s);
			}
			// Integer Range excludes the maximum, so the big win is 800 to 999; the small win
			// below is 300 to 499.
			int num = UnityEngine.Random.Range(800, 1000);
			aientity.AddMoney(num);
			socialData.AddRecord(ConstText.EntityGambleWin,
				mapInfo.GetName(),
				regionInfo.GetName(),
				num.ToString());
		}
		else if (value <= 0.4f)
		{
			if (SingletonMonoBehaviour<MapModel>.Instance.IsPlayerPosition(aientity.LocationID, aientity.RegionID))
			{
				string s2 = Singleton<LocalizationManager>.Instance.FormatTextID("1103", new object[]
				{
					aichr.GetName()
				});
				SingletonMonoBehaviour<RecordModel>.Instance.AddRecord(CustomColor.Teal, s2);
			}
			int num2 = UnityEngine.Random.Range(300, 500);
			aientity.AddMoney(num2);
			socialData.AddRecord(ConstText.EntityGambleWin,
				mapInfo.GetName(),
				regionInfo.GetName(),
				num2.ToString());
		}
		else
		{
			if (SingletonMonoBehaviour<MapModel>.Instance.IsPlayerPosition(aientity.LocationID, aientity.RegionID))
			{
				string s3 = Singleton<LocalizationManager>.Instance.FormatTextID("1104", new object[]
				{
					aichr.GetName()
				});
				SingletonMonoBehaviour<RecordModel>.Instance.AddRecord(CustomColor.Teal, s3);
			}
			int money = aientity.GetMoney();
			// The loss is capped at the money held: a roll of 900 with 600 in hand costs 600. A
			// zero loss writes no social record.
			int num3 = UnityEngine.Mathf.Clamp(UnityEngine.Random.Range(800, 1000), 0, money);
			if (num3 > 0)
			{
				aientity.CostMoney(num3);
				socialData.AddRecord(ConstText.EntityGambleLose,
					mapInfo.GetName(),
					regionInfo.GetName(),
					num3.ToString());
			}
		}
		return TaskStatus.Success;
	}

	public SharedAIData mAIData;

	private int EndTime;
}
