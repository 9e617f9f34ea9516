/*
 * Behavior-tree action in which an AI-controlled character pursues one of the player's dispatched
 * characters while the player is traveling on the same map. OnUpdate first checks the common woo
 * condition, the shared location and chase permission. GetWooCharacter then picks the eligible
 * dispatched character with the highest impression in the AI character's social data. Once a
 * target is found, the AI's next interaction is pushed back by the cooldown and its entity moves
 * to the player's location and region. A non-leader target gets record messages chosen by gender
 * and pursuit outcome, while the leader gets a separate leader cooldown.
 */
using System;
using BehaviorDesigner.Runtime.Tasks;

public class EAIActionWooPlayer : BehaviorDesigner.Runtime.Tasks.Action
{
	public SharedAIData mAIData;

	public override TaskStatus OnUpdate()
	{
		CharacterEntity entity = this.mAIData.Value.AIEntity;
		Character chr = this.mAIData.Value.AIChr;
		if (!SingletonMonoBehaviour<SocialContactModel>.Instance.CheckWooCommonCondition(chr))
		{
			return TaskStatus.Failure;
		}
		// Fails unless the AI entity is at the same map location as the player.
		if (entity.LocationID != SingletonMonoBehaviour<MapModel>.Instance.mUserData.LocationID)
		{
			return TaskStatus.Failure;
		}
		if (!MapEntityAIManager.CanChasePlayer())
		{
			return TaskStatus.Failure;
		}
		ChrSocialData socialData = SingletonMonoBehaviour<SocialContactModel>.Instance.GetSocialData(chr.ID);
		Character wooCharacter = this.GetWooCharacter(socialData);
		if (wooCharacter == null)
		{
			return TaskStatus.Failure;
		}
		// The interaction cooldown starts as soon as a target exists, whatever the pursuit outcome
		// below.
		socialData.SetTime(SocialTimeEnum.NextInteraction, SingletonMonoBehaviour<TimeModel>.Instance.TotalMinutes + SingletonMonoBehaviour<MapEntityAIModel>.Instance.mGameData.InteractionCDTime);
		entity.MoveTo(-1, SingletonMonoBehaviour<MapModel>.Instance.mUserData.LocationID, SingletonMonoBehaviour<MapModel>.Instance.mUserData.RegionID, false);
		if (wooCharacter.ID != SingletonMonoBehaviour<CharacterModel>.Instance.mUserData.LeaderChrID)
		{
			// Gender value 1 selects the first message text, and any other value selects the
			// second.
			if (chr.GetGender() == 1)
			{
				string message = Singleton<LocalizationManager>.Instance.FormatTextID("1123", new string[]
				{
					chr.GetName(),
					wooCharacter.GetName()
				});
				SingletonMonoBehaviour<RecordModel>.Instance.AddRecord(CustomColor.Teal, message);
			}
			else
			{
				string message = Singleton<LocalizationManager>.Instance.FormatTextID("1124", new string[]
				{
					chr.GetName(),
					wooCharacter.GetName()
				});
				SingletonMonoBehaviour<RecordModel>.Instance.AddRecord(CustomColor.Teal, message);
			}
			// Both pursuit outcomes log a message worded from the target's side, in Normal colour
			// rather than Teal.
			if (SingletonMonoBehaviour<SocialContactModel>.Instance.CanNpcPursueSuccessfully(chr, wooCharacter))
			{
				if (wooCharacter.GetGender() == 1)
				{
					string message = Singleton<LocalizationManager>.Instance.FormatTextID("1126", new string[]
					{
						wooCharacter.GetName(),
						chr.GetName()
					});
					SingletonMonoBehaviour<RecordModel>.Instance.AddRecord(CustomColor.Normal, message);
				}
				else
				{
					string message = Singleton<LocalizationManager>.Instance.FormatTextID("1127", new string[]
					{
						wooCharacter.GetName(),
						chr.GetName()
					});
					SingletonMonoBehaviour<RecordModel>.Instance.AddRecord(CustomColor.Normal, message);
				}
			}
			else
			{
				string message = Singleton<LocalizationManager>.Instance.FormatTextID("1125", new string[]
				{
					wooCharacter.GetName(),
					chr.GetName()
				});
				SingletonMonoBehaviour<RecordModel>.Instance.AddRecord(CustomColor.Normal, message);
			}
		}
		else
		{
			// For the leader the pursuit check still runs, but its result is not used here and
			// nothing is logged. The NextWooLeader time set next is what gates the leader in
			// GetWooCharacter.
			SingletonMonoBehaviour<SocialContactModel>.Instance.CanNpcPursueSuccessfully(chr, wooCharacter);
			socialData.SetTime(SocialTimeEnum.NextWooLeader, SingletonMonoBehaviour<TimeModel>.Instance.TotalMinutes + SingletonMonoBehaviour<MapEntityAIModel>.Instance.mGameData.WooLeaderTime.GetValue());
		}
		return TaskStatus.Success;
	}

	/// <summary>
	/// Returns null when the player is not traveling or no dispatched character qualifies. Only a
	/// strictly greater impression replaces the pick, so with impressions 5, 8, 8 the first 8 in
	/// DispatchedChrIDList wins. Because the start value is -1, a candidate with impression -1 or
	/// lower is never chosen.
	/// </summary>
	private Character GetWooCharacter(ChrSocialData socialData)
	{
		Character aiChr = this.mAIData.Value.AIChr;
		if (!MapModel.IsTraveling)
		{
			return null;
		}
		Character character = null;
		int bestImpression = -1;
		foreach (int chrID in SingletonMonoBehaviour<MapModel>.Instance.mUserData.DispatchedChrIDList)
		{
			Character chr = SingletonMonoBehaviour<CharacterModel>.Instance.GetChrByID(chrID);
			if (chr != null)
			{
				ChrSocialData otherSocialData = SingletonMonoBehaviour<SocialContactModel>.Instance.GetSocialData(chrID);
				// The leader qualifies only when the HaveRevenger flag is absent and the AI's
				// NextWooLeader time has passed. For example, at TotalMinutes 500 a stored time of
				// 480 passes and 520 does not.
				if (chrID != SingletonMonoBehaviour<CharacterModel>.Instance.mUserData.LeaderChrID || (!Singleton<MapEntityAIManager>.Instance.HaveFlag(AIFlag.HaveRevenger) && socialData.GetTime(SocialTimeEnum.NextWooLeader) <= SingletonMonoBehaviour<TimeModel>.Instance.TotalMinutes))
				{
					if (otherSocialData.LoversCount < 10)
					{
						if (SingletonMonoBehaviour<SocialContactModel>.Instance.WantRelationshipWithOthers(chr, otherSocialData))
						{
							// The 'as' cast gives null for an entity that is not a
							// CharacterEntity, so such candidates are skipped.
							CharacterEntity characterEntity = SingletonMonoBehaviour<MapEntityModel>.Instance.GetEntityByChrID(chrID) as CharacterEntity;
							if (characterEntity != null)
							{
								if (characterEntity.CanBeWooed(aiChr))
								{
									int impression = socialData.GetImpression(chrID);
									if (impression > bestImpression)
									{
										character = chr;
										bestImpression = impression;
									}
								}
							}
						}
					}
				}
			}
		}
		return character;
	}
}
