/*
 * Runs one random life event for an AI character whose encounter cooldown has elapsed.
 * CanEncounter both tests and renews that cooldown, so each pass uses up the slot. OnUpdate first
 * checks whether the character has outlived its life span. If so, it notifies the leader when
 * related, logs the death and removes the entity. Otherwise it rolls one of the event kinds, which
 * change items, money, equipment durability, injuries, morality, hatred, martial skills or
 * attributes, and most of them write a line to the character's social log.
 */
using BehaviorDesigner.Runtime.Tasks;
using System;
using System.Collections.Generic;

public class EAIActionEncounter : global::BehaviorDesigner.Runtime.Tasks.Action
{
	public override TaskStatus OnUpdate()
	{
		if (!this.CanEncounter())
		{
			return TaskStatus.Failure;
		}
		CharacterEntity aientity = this.mAIData.Value.AIEntity;
		Character aichr = this.mAIData.Value.AIChr;
		CharacterInfo chrInfoByID = SingletonMonoBehaviour<CharacterModel>.Instance.GetChrInfoByID(aichr.InfoID);
		// Death applies only when the global setting does not ignore life span, the character info
		// exists and is not immortal, and real age has reached LifeSpan; age 80 against a span of
		// 80 already dies.
		if (!GlobalUserSettingManager.Setting.IgnoreLifeSpan && chrInfoByID != null && !chrInfoByID.Immortal && aichr.GetRealAge() >= aichr.LifeSpan)
		{
			ChrSocialData socialData = SingletonMonoBehaviour<SocialContactModel>.Instance.GetSocialData(SingletonMonoBehaviour<CharacterModel>.Instance.mUserData.LeaderChrID);
			// The leader is told only if the dying character is a relative or friend of the
			// leader.
			if (socialData.IsRelative(aichr.ID) || socialData.IsFriend(aichr.ID))
			{
				ChrRelation relation = socialData.GetRelation(aichr.ID, true);
				string arg;
				// The label comes from the first relation entry when there is one, otherwise from
				// a fixed mate label if they are mates, otherwise from a generic fixed label.
				if (relation != null && relation.RelationList != null && relation.RelationList.Count > 0)
				{
					arg = SingletonMonoBehaviour<SocialContactModel>.Instance.GetRelationName(relation.RelationList[0]);
				}
				else if (socialData.IsMate(aichr.ID))
				{
					arg = "伴侣";
				}
				else
				{
					arg = "亲友";
				}
				MapInfo mapInfo = SingletonMonoBehaviour<MapModel>.Instance.GetMapInfo(aientity.LocationID);
				RegionInfo regionInfo = SingletonMonoBehaviour<MapModel>.Instance.GetRegionInfo(aientity.LocationID, aientity.RegionID);
				string arg2;
				// The place name joins the map and region names; if either lookup fails, a fixed
				// fallback text is used.
				if (mapInfo != null && regionInfo != null)
				{
					arg2 = mapInfo.GetName() + regionInfo.GetName();
				}
				else
				{
					arg2 = "未知位置";
				}
				string text = Singleton<LocalizationManager>.Instance.FormatTextID("1503", new object[]
				{
					arg,
					aichr.GetName(),
					arg2
				});
				SingletonMonoBehaviour<UIManager>.Instance.OpenUnique(PanelEnum.Prompt, new object[]
				{
					new PromptData
					{
						Buttons = (PromptButton.Yes),
						Content = text,
						YesText = Singleton<LocalizationManager>.Instance.GetText(ConstText.Confirm)
					}
				});
				SingletonMonoBehaviour<RecordModel>.Instance.AddRecord(RecordType.System, text);
			}
			if (SingletonMonoBehaviour<MapModel>.Instance.IsPlayerPosition(aientity.LocationID, aientity.RegionID))
			{
				string text2 = Singleton<LocalizationManager>.Instance.FormatTextID("1504", new object[]
				{
					aichr.GetName()
				});
				SingletonMonoBehaviour<RecordModel>.Instance.AddRecord(CustomColor.Normal, text2);
			}
			// Death ends the task here, so no random event runs for this character.
			aientity.Die(false);
			return TaskStatus.Success;
		}
		// Range with integer bounds excludes the maximum, giving 0 to 7; a value that matches no
		// case does nothing and still returns Success.
		switch ((EncounterType)UnityEngine.Random.Range(0, 8))
		{
		case EncounterType.GetItem:
		{
			List<RandomItem> randomValue = SingletonMonoBehaviour<MapEntityAIModel>.Instance.mGameData.EncounterItems.GetRandomValue<List<RandomItem>>();
			// Luck is read from the entity's target character, not from aichr directly.
			int currentValue = aientity.GetTarget<Character>().GetCurrentValue(CharacterPropertyType.Lucky);
			// Sets the highest item grade allowed. With luck 50, 50/200 gives a 25% chance of cap
			// 4; otherwise 50/125 gives 40% of the remaining 75%, i.e. 30%, for cap 3, leaving 45%
			// at cap 2.
			int param = 2;
			if (UnityEngine.Random.Range(0, 200) < currentValue)
			{
				param = 4;
			}
			else if (UnityEngine.Random.Range(0, 125) < currentValue)
			{
				param = 3;
			}
			using (ListPool<RandomItem>.Block(out List<RandomItem> gameDatas))
			{
				foreach (RandomItem randomItem in randomValue)
				{
					ItemInfo itemInfo;
					if (SingletonMonoBehaviour<ItemModel>.Instance.TryGetItemInfo(randomItem.InfoID, out itemInfo) && itemInfo.Grade <= param)
					{
						gameDatas.Add(randomItem);
					}
				}
				RandomItem randomValue2 = gameDatas.GetRandomValue<RandomItem>();
				using (ListPool<ItemData>.Block(out List<ItemData> dataList))
				{
					// The new item is moved from no source into the entity's backpack list, and
					// only the first created item is moved and named.
					if (randomValue2.CreateItem(1f, dataList))
					{
						ItemData itemData = dataList[0];
						List<int> backpackList = aientity.GetBackpackList(false);
						SingletonMonoBehaviour<SocialContactModel>.Instance.AddRecord(aichr.ID, ConstText.EntityEncounterGetItem, itemData.GetFullName());
						SingletonMonoBehaviour<ItemModel>.Instance.MoveItem(itemData, itemData.Amount, null, backpackList, false);
					}
				}
			}
			break;
		}
		case EncounterType.LoseItem:
		{
			int money = aientity.GetMoney();
			// Rich characters lose money rather than items. The limit is (Gen + 1) × 1000, so Gen
			// 1 with 3000 exceeds 2000, and a factor of 0.3 costs 900.
			if (money > (aichr.Gen + 1) * 1000)
			{
				float f = UnityEngine.Random.Range(0.2f, 0.5f);
				int num = (int)((float)money * f);
				ItemInfo itemInfo2;
				SingletonMonoBehaviour<ItemModel>.Instance.TryGetItemInfo(SingletonMonoBehaviour<ItemModel>.Instance.mGameData.MoneyID, out itemInfo2);
				string fullName = itemInfo2.GetFullName(num);
				aientity.CostMoney(num);
				SingletonMonoBehaviour<SocialContactModel>.Instance.AddRecord(aichr.ID, ConstText.EntityEncounterLoseItem, fullName);
			}
			else
			{
				List<int> backpackList2 = aientity.GetBackpackList(true);
				// Items are lost only when the backpack holds more than ten entries.
				if (backpackList2 != null && backpackList2.Count > 10)
				{
					ItemData itemDataByID = SingletonMonoBehaviour<ItemModel>.Instance.GetItemDataByID(backpackList2.GetRandomValue<int>());
					if (itemDataByID == null)
					{
						break;
					}
					int num2 = 1;
					if (itemDataByID.Amount > 1)
					{
						// Stacks lose 30% to 100% in steps of 10%, floored and then clamped to [1,
						// Amount]; a stack of 7 at 0.4 gives (int)2.8 = 2. Single items always
						// lose 1.
						float num3 = (float)UnityEngine.Random.Range(3, 11) * 0.1f;
						num2 = (int)((float)itemDataByID.Amount * num3);
						num2 = UnityEngine.Mathf.Clamp(num2, 1, itemDataByID.Amount);
					}
					string fullName2 = itemDataByID.GetFullName(num2);
					// Taking the whole stack removes its ID from the list and deletes the item;
					// otherwise only the amount shrinks.
					if (num2 >= itemDataByID.Amount)
					{
						backpackList2.Remove(itemDataByID.ID);
						SingletonMonoBehaviour<ItemModel>.Instance.DeleteItem(itemDataByID, ItemStorageType.PersonalBackpack);
					}
					else
					{
						itemDataByID.Amount -= num2;
					}
					SingletonMonoBehaviour<SocialContactModel>.Instance.AddRecord(aichr.ID, ConstText.EntityEncounterLoseItem, fullName2);
				}
			}
			break;
		}
		case EncounterType.DamageItem:
			using (ListPool<ItemData>.Block(out List<ItemData> gameDatas2))
			{
				using (ListPool<int>.Block(out List<int> list))
				{
					foreach (KeyValuePair<int, int> keyValuePair in aichr.EquipMap)
					{
						int key = keyValuePair.Key;
						// Slot key 2 is never considered for damage.
						if (key != 2)
						{
							ItemData itemDataByID2 = SingletonMonoBehaviour<ItemModel>.Instance.GetItemDataByID(keyValuePair.Value);
							if (itemDataByID2 != null)
							{
								gameDatas2.Add(itemDataByID2);
							}
							else
							{
								// Slots whose item ID no longer resolves are collected here and
								// removed after the loop, because the dictionary cannot change
								// while it is being enumerated.
								list.Add(key);
							}
						}
					}
					foreach (int key2 in list)
					{
						aichr.EquipMap.Remove(key2);
					}
				}
				if (gameDatas2.Count > 0)
				{
					ItemData randomValue3 = gameDatas2.GetRandomValue<ItemData>();
					ValueTuple<int, int> durability = randomValue3.GetDurability();
					// The loss is 10% to 30% of maximum durability: with a max of 200, a factor of
					// 0.25 removes 50, so 120 becomes 70. The result is clamped to [0, max].
					int num4 = (int)(UnityEngine.Random.Range(0.1f, 0.3f) * (float)durability.Item2);
					int item = durability.Item1;
					item -= num4;
					item = UnityEngine.Mathf.Clamp(item, 0, durability.Item2);
					randomValue3.SetProperty(ItemProperty.Durability, item);
					SingletonMonoBehaviour<SocialContactModel>.Instance.AddRecord(aichr.ID, ConstText.EntityEncounterDamageItem, randomValue3.GetName());
					// Worn-out equipment is unequipped and deleted outright.
					if (item == 0)
					{
						aichr.UnEquipItem(randomValue3);
						SingletonMonoBehaviour<ItemModel>.Instance.DeleteItem(randomValue3, ItemStorageType.None);
					}
				}
			}
			break;
		case EncounterType.Hurt:
		{
			// An even chance of an injury from the injury list or an illness from the illness
			// list; both take their progress from the same configured range.
			if (UnityEngine.Random.value < 0.5f)
			{
				string randomValue4 = SingletonMonoBehaviour<MapEntityAIModel>.Instance.mGameData.EncounterHurtInjuryList.GetRandomValue<string>();
				int value = SingletonMonoBehaviour<MapEntityAIModel>.Instance.mGameData.EncounterHurtInjuryProgress.GetValue();
				aichr.AddInjury(randomValue4, value);
				SingletonMonoBehaviour<SocialContactModel>.Instance.AddRecord(aichr.ID, ConstText.EntityEncounterHurt, true);
			}
			else
			{
				string randomValue5 = SingletonMonoBehaviour<MapEntityAIModel>.Instance.mGameData.EncounterIlllList.GetRandomValue<string>();
				int value2 = SingletonMonoBehaviour<MapEntityAIModel>.Instance.mGameData.EncounterHurtInjuryProgress.GetValue();
				aichr.AddInjury(randomValue5, value2);
				InjuryInfo injuryInfoByID = SingletonMonoBehaviour<InjuryModel>.Instance.GetInjuryInfoByID(randomValue5);
				SingletonMonoBehaviour<SocialContactModel>.Instance.AddRecord(aichr.ID, ConstText.EntityEncounterIll, injuryInfoByID.GetName());
			}
			break;
		}
		case EncounterType.IncreaseMoral:
		{
			// Only characters with negative morality gain morality; others get no effect and no
			// record.
			if (aichr.GetCurrentValue(CharacterPropertyType.Moral) < 0)
			{
				aichr.ChangeStatRawValue(CharacterPropertyType.Moral, SingletonMonoBehaviour<MapEntityAIModel>.Instance.mGameData.EncounterIncreaseMoral.GetValue());
				SingletonMonoBehaviour<SocialContactModel>.Instance.AddRecord(aichr.ID, "60010", true);
			}
			break;
		}
		case EncounterType.ReduceHatred:
			using (ListPool<int>.Block(out List<int> gameDatas3))
			{
				ChrSocialData socialData2 = SingletonMonoBehaviour<SocialContactModel>.Instance.GetSocialData(aichr.ID);
				foreach (KeyValuePair<int, ChrRelation> keyValuePair2 in socialData2.RelationMap)
				{
					// Candidates must still exist as characters and hold positive hatred.
					if (SingletonMonoBehaviour<CharacterModel>.Instance.GetChrByID(keyValuePair2.Key) != null && keyValuePair2.Value.Hatred > 0)
					{
						gameDatas3.Add(keyValuePair2.Key);
					}
				}
				if (gameDatas3.Count > 0)
				{
					int randomValue6 = gameDatas3.GetRandomValue<int>();
					int hatred = socialData2.GetHatred(randomValue6);
					// Hatred of 60 or more is halved, e.g. 80 becomes 40; below 60, the configured
					// EncounterReduceHatred amount is applied through ChangeHatred instead.
					if (hatred >= 60)
					{
						socialData2.SetHatred(randomValue6, hatred / 2);
					}
					else
					{
						socialData2.ChangeHatred(randomValue6, SingletonMonoBehaviour<MapEntityAIModel>.Instance.mGameData.EncounterReduceHatred.GetValue(), 0f);
					}
					SingletonMonoBehaviour<SocialContactModel>.Instance.AddRecord(aichr.ID, "60011", SingletonMonoBehaviour<CharacterModel>.Instance.GetChrByID(randomValue6).GetName());
				}
			}
			break;
		case EncounterType.LearnMartial:
			if (aichr.MartialSkills == null)
			{
				aichr.MartialSkills = new Dictionary<string, MartialSkillData>();
			}
			// RandomSort is called on the shared config list itself and its return value is
			// discarded. The list is then walked in its current order, and the first skill that is
			// not yet known and can be learned is learned before the loop stops.
			SingletonMonoBehaviour<MapEntityAIModel>.Instance.mGameData.EncounterMartialList.RandomSort<string>();
			foreach (string text3 in SingletonMonoBehaviour<MapEntityAIModel>.Instance.mGameData.EncounterMartialList)
			{
				if (!aichr.MartialSkills.ContainsKey(text3) && aichr.CanLearnMartial(text3))
				{
					aichr.LearnMartialSkill(text3, false);
					MartialSkillInfo skillInfoByID = SingletonMonoBehaviour<MartialSkillModel>.Instance.GetSkillInfoByID(text3);
					SingletonMonoBehaviour<SocialContactModel>.Instance.AddRecord(aichr.ID, "60099", skillInfoByID.GetColorName());
					break;
				}
			}
			break;
		case EncounterType.AttributesGrow:
		{
			CharacterPropertyType randomValue7 = SingletonMonoBehaviour<MapEntityAIModel>.Instance.mGameData.EncounterPropertyList.GetRandomValue<CharacterPropertyType>();
			// Integer Range excludes 5, so the gain is 2, 3 or 4.
			int num5 = UnityEngine.Random.Range(2, 5);
			aichr.ChangeAttribute(randomValue7, num5, ValueAlterMode.Increase);
			CharacterProperty propertyInfo = SingletonMonoBehaviour<CharacterModel>.Instance.GetPropertyInfo(randomValue7);
			SingletonMonoBehaviour<SocialContactModel>.Instance.AddRecord(aichr.ID, "60100", propertyInfo.GetName());
			break;
		}
		}
		return TaskStatus.Success;
	}

	private bool CanEncounter()
	{
		Character aichr = this.mAIData.Value.AIChr;
		bool result = false;
		ChrSocialData socialData = SingletonMonoBehaviour<SocialContactModel>.Instance.GetSocialData(aichr.ID);
		// The cooldown is renewed as soon as the check passes, so the next encounter is possible
		// only EncounterCDTime minutes later, even if the event itself has no effect.
		if (SingletonMonoBehaviour<TimeModel>.Instance.TotalMinutes >= socialData.GetTime(SocialTimeEnum.NextEncounter))
		{
			int value = SingletonMonoBehaviour<MapEntityAIModel>.Instance.mGameData.EncounterCDTime.GetValue();
			ChrSocialData socialData2 = SingletonMonoBehaviour<SocialContactModel>.Instance.GetSocialData(aichr.ID);
			socialData2.SetTime(SocialTimeEnum.NextEncounter, SingletonMonoBehaviour<TimeModel>.Instance.TotalMinutes + value);
			result = true;
		}
		return result;
	}

	public SharedAIData mAIData;
}
