/*
 * Has an AI character chat with a random eligible AI character in its region. TryGetTalkEntity
 * filters the region's entities. OnUpdate then sets the interaction cooldown, grants contact
 * knowledge exp, and computes an impression gain that it applies to both characters. It writes a
 * talk record for each side, and when the player is in that region it posts one line on a randomly
 * chosen topic. Finding no partner still returns Success.
 */
using System.Collections.Generic;
using BehaviorDesigner.Runtime.Tasks;
using Custom;
using UnityEngine;

public class EAIActionTalk : Action
{
	public SharedAIData mAIData;

	public override TaskStatus OnUpdate()
	{
		CharacterEntity aIEntity = mAIData.Value.AIEntity;
		Character aIChr = mAIData.Value.AIChr;
		ChrSocialData socialData = SocialContactModel.Instance.GetSocialData(aIChr.ID);
		CharacterEntity targetEntity;
		if (TryGetTalkEntity(socialData, out targetEntity))
		{
			socialData.SetTime(SocialTimeEnum.NextInteraction, TimeModel.Instance.TotalMinutes + MapEntityAIModel.Instance.mGameData.InteractionCDTime);
			Character target = targetEntity.GetTarget<Character>();
			aIChr.UpdateSchoolKnowledgeExp("contact", 0.5f);
			EnrollAction enrollAction = SchoolModel.Instance.mGameData.EnrollActionList[0];
			int knowledgeLevel = aIChr.GetKnowledgeLevel("contact");
			int currentValue = aIChr.GetCurrentValue(CharacterPropertyType.Appearance);
			CharacterNature characterNature = CharacterModel.Instance.mGameData.CharacterNatureTable[aIChr.Nature];
			int num = characterNature.FactorMap[target.Nature];
			int num2 = 100;
			CharacteristicFlags characteristicFlags = target.GetCharacteristicFlags();
			// The target's liking for talk scales the base: 150 if it likes talking, 50 if it
			// hates it, and 100 otherwise. LikeTalking is checked first.
			num2 = ((characteristicFlags & CharacteristicFlags.LikeTalking) == CharacteristicFlags.LikeTalking) ? 150 : (((characteristicFlags & CharacteristicFlags.HateTalking) == CharacteristicFlags.HateTalking) ? 50 : 100);
			// Worked case: with BaseFavor 10, Factor 0.5, num2 150 and knowledge level 100, the
			// middle term is ceil(150*0.5*1.2) = 90. Appearance 20 adds 80, so (10+90+80) times a
			// nature factor of 2, times 5, gives 1800.
			int num3 = ((enrollAction.BaseFavor + Mathf.CeilToInt((float)num2 * enrollAction.Factor * (1f + (float)knowledgeLevel * 0.002f)) + currentValue * 4) * num) * 5;
			AllianceInfo allianceInfo = AllianceModel.Instance.GetAllianceInfo(target.Alliance);
			// When the two moral values have opposite signs the product is negative and the gain
			// is halved by integer division. A zero moral on either side keeps the gain whole.
			if (aIChr.GetCurrentValue(CharacterPropertyType.Moral) * allianceInfo.Moral < 0)
			{
				num3 /= 2;
			}
			MapInfo mapInfo = MapModel.Instance.GetMapInfo(aIEntity.LocationID);
			string name = mapInfo.GetName();
			RegionInfo regionInfo = MapModel.Instance.GetRegionInfo(aIEntity.LocationID, aIEntity.RegionID);
			string name2 = regionInfo.GetName();
			if (num3 != 0)
			{
				// The same amount is applied in both directions, so this exchange changes each
				// side's impression equally.
				SocialContactModel.Instance.ChangeImpression(aIChr.ID, target.ID, num3);
				SocialContactModel.Instance.ChangeImpression(target.ID, aIChr.ID, num3);
			}
			socialData.AddRecord(ConstText.EntityTalk, name, name2, targetEntity.GetName());
			SocialContactModel.Instance.AddRecord(target.ID, ConstText.EntityTalk, name, name2, aIEntity.GetName());
			if (MapModel.Instance.IsPlayerPosition(aIEntity.LocationID, aIEntity.RegionID))
			{
				// Range with int bounds excludes the upper bound, so the topic value is 0, 1 or 2.
				ActionTalkType actionTalkType = (ActionTalkType)Random.Range(0, 3);
				string empty = string.Empty;
				string content;
				switch (actionTalkType)
				{
				case ActionTalkType.Family:
				{
					using (ListPool<AllianceInfo>.Block(out var list))
					{
						foreach (KeyValuePair<string, AllianceInfo> pair in AllianceModel.Instance.AllianceInfoMap)
						{
							AllianceInfo allianceInfo2 = pair.Value;
							if (allianceInfo2.IsFamily)
							{
								list.Add(allianceInfo2);
							}
						}
						empty = Singleton<LocalizationManager>.Instance.FormatTextID("1120", list.GetRandomValue().GetName());
						break;
					}
				}
				case ActionTalkType.Information:
					empty = Singleton<LocalizationManager>.Instance.GetText("1119");
					break;
				case ActionTalkType.Knowledge:
				{
					string randomValue = KnowledgeModel.Instance.mGameData.SchoolKnowledgeIDList.GetRandomValue();
					empty = Singleton<LocalizationManager>.Instance.FormatTextID("1138", KnowledgeModel.Instance.GetKnowledgeInfoByID(randomValue).GetName());
					break;
				}
				}
				content = Singleton<LocalizationManager>.Instance.FormatTextID("1118", aIChr.GetName(), target.GetName(), empty);
				RecordModel.Instance.AddRecord(CustomColor.Normal, content);
			}
		}
		return TaskStatus.Success;
	}

	private bool TryGetTalkEntity(ChrSocialData socialData, out CharacterEntity targetEntity)
	{
		CharacterEntity entity = mAIData.Value.AIEntity;
		targetEntity = null;
		RegionInfo regionInfo = MapModel.Instance.GetRegionInfo(entity.LocationID, entity.RegionID);
		using (ListPool<CharacterEntity>.Block(out var list))
		{
			bool flag = MapModel.Instance.IsMoving || MapModel.Instance.IsUpdating || MapModel.Instance.IsTeleporting;
			foreach (string entityID in regionInfo.EntityIDList)
			{
				if (entityID == entity.ID || !(MapEntityModel.Instance.GetEntityData(entityID) is CharacterEntity characterEntity) || !Singleton<MapEntityAIManager>.Instance.HaveAI(entityID) || characterEntity.State != EntityState.Normal)
				{
					continue;
				}
				MapEntityAI mapEntityAI = Singleton<MapEntityAIManager>.Instance.GetMapEntityAI(entityID);
				// A partner must have AI status 0 and be held in hatred below 15 by the speaker,
				// and must not be the leader. Characters on travel dispatch are also skipped while
				// the map is moving, updating or teleporting.
				if (mapEntityAI.Status != 0 || !(socialData.GetHatred(characterEntity.TargetID) < 15) || characterEntity.TargetID == CharacterModel.Instance.mUserData.LeaderChrID)
				{
					continue;
				}
				WorkData workData = SchoolModel.Instance.GetWorkData(characterEntity.TargetID);
				if (workData != null && workData.Dispatch == DispatchType.Travel && flag)
				{
					continue;
				}
				list.Add(characterEntity);
			}
			if (list.Count > 0)
			{
				targetEntity = list.GetRandomValue();
				return true;
			}
		}
		return false;
	}
}
