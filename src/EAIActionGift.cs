/*
 * Has an AI character with at least 500 money give a gift to an acquaintance in the same map.
 * TryGetGiftGivingChrID picks a random eligible acquaintance once the gift cooldown has passed.
 * OnUpdate then lists the affordable gift items and moves the giver to the recipient's location.
 * It takes a matching item from the giver's own backpack or buys a new one, moves it into the
 * recipient's backpack and raises the recipient's impression of the giver. Finally it logs both
 * sides and sets the interaction and gift cooldowns. The task returns Success whether or not a
 * gift was given.
 */
using System;
using System.Collections.Generic;
using BehaviorDesigner.Runtime.Tasks;

public class EAIActionGift : global::BehaviorDesigner.Runtime.Tasks.Action
{
	public override TaskStatus OnUpdate()
	{
		CharacterEntity aientity = this.mAIData.Value.AIEntity;
		Character aichr = this.mAIData.Value.AIChr;
		ChrSocialData socialData = SingletonMonoBehaviour<SocialContactModel>.Instance.GetSocialData(aichr.ID);
		CharacterEntity characterEntity;
		if (this.TryGetGiftGivingChrID(socialData, out characterEntity))
		{
			int money = aientity.GetMoney();
			// Rank decides how many gift tiers are open: rank 7 gives 7 / 3 + 1 = 3, so tiers 0 to
			// 2 of GiftList.
			int num = aichr.GetRank() / 3 + 1;
			using (ListPool<ItemInfo>.Block(out List<ItemInfo> gameDatas))
			{
				for (int i = 0; i < num; i++)
				{
					List<string> list = SingletonMonoBehaviour<MapEntityAIModel>.Instance.mGameData.GiftList[i];
					foreach (string text in list)
					{
						ItemInfo itemInfo;
						if (SingletonMonoBehaviour<ItemModel>.Instance.TryGetItemInfo(text, out itemInfo))
						{
							int property = itemInfo.GetProperty(ItemProperty.Value);
							// The first item in a tier priced above the money held stops that
							// tier's scan, so later items in the same tier are skipped even if
							// cheaper; the other tiers are still scanned.
							if (money < property)
							{
								break;
							}
							gameDatas.Add(itemInfo);
						}
					}
				}
				if (gameDatas.Count > 0)
				{
					// This branch runs only when at least one item is affordable; otherwise no
					// cooldown is set.
					aientity.MoveTo(-1, characterEntity.LocationID, characterEntity.RegionID, true);
					ItemInfo randomValue = gameDatas.GetRandomValue<ItemInfo>();
					using (ListPool<ItemData>.Block(out List<ItemData> dataList))
					{
						bool flag = false;
						if (aichr.Backpack != null)
						{
							foreach (int id in aichr.Backpack)
							{
								ItemData itemDataByID = SingletonMonoBehaviour<ItemModel>.Instance.GetItemDataByID(id);
								// Every backpack stack of the chosen kind is added. Single items
								// go in whole, while larger stacks are split into a clone of
								// amount 1, and the original is reduced by one.
								if (((itemDataByID != null) ? itemDataByID.InfoID : null) == randomValue.ID)
								{
									flag = true;
									if (itemDataByID.Amount == 1)
									{
										dataList.Add(itemDataByID);
									}
									else
									{
										ItemData item = SingletonMonoBehaviour<ItemModel>.Instance.CloneItemData(itemDataByID, false);
										itemDataByID.Amount -= 1;
										item.Amount = 1;
										dataList.Add(item);
									}
								}
							}
						}
						List<int> backpackList = characterEntity.GetBackpackList(false);
						// Money is spent only when no owned copy was found; type 2 items are
						// generated with a different last argument than other items.
						if (!flag)
						{
							if (randomValue.Type != 2)
							{
								SingletonMonoBehaviour<ItemModel>.Instance.GenerateItemDataFromInfo(randomValue.ID, dataList, 1, 0);
							}
							else
							{
								SingletonMonoBehaviour<ItemModel>.Instance.GenerateItemDataFromInfo(randomValue.ID, dataList, 1, 2);
							}
							aientity.CostMoney(randomValue.GetProperty(ItemProperty.Value));
						}
						string fullName = dataList[0].GetFullName();
						// Only dataList[0] is moved to the recipient, with the giver's backpack
						// passed as the source.
						SingletonMonoBehaviour<ItemModel>.Instance.MoveItem(dataList[0], 1, aichr.Backpack, backpackList, false);
						MapInfo mapInfo = SingletonMonoBehaviour<MapModel>.Instance.GetMapInfo(aientity.LocationID);
						RegionInfo regionInfo = SingletonMonoBehaviour<MapModel>.Instance.GetRegionInfo(aientity.LocationID, aientity.RegionID);
						// The recipient's social data is looked up by the entity's TargetID.
						ChrSocialData socialData2 = SingletonMonoBehaviour<SocialContactModel>.Instance.GetSocialData(characterEntity.TargetID);
						socialData2.ChangeImpression(aichr.ID, 10000);
						socialData.AddRecord(ConstText.EntityGift,
							mapInfo.GetName(),
							regionInfo.GetName(),
							characterEntity.GetName(),
							fullName);
						socialData2.AddRecord(ConstText.EntityGainGift,
							mapInfo.GetName(),
							regionInfo.GetName(),
							aichr.GetName(),
							fullName);
						if (SingletonMonoBehaviour<MapModel>.Instance.IsPlayerPosition(aientity.LocationID, aientity.RegionID))
						{
							string s = Singleton<LocalizationManager>.Instance.FormatTextID("1168", new object[]
							{
								aichr.GetName(),
								characterEntity.GetName(),
								fullName
							});
							SingletonMonoBehaviour<RecordModel>.Instance.AddRecord(CustomColor.Normal, s);
						}
						socialData.SetTime(SocialTimeEnum.NextInteraction, SingletonMonoBehaviour<TimeModel>.Instance.TotalMinutes + SingletonMonoBehaviour<MapEntityAIModel>.Instance.mGameData.InteractionCDTime);
						socialData.SetTime(SocialTimeEnum.NextGift, SingletonMonoBehaviour<TimeModel>.Instance.TotalMinutes + SingletonMonoBehaviour<MapEntityAIModel>.Instance.mGameData.GiftTime.GetValue());
					}
				}
			}
		}
		return TaskStatus.Success;
	}

	private bool TryGetGiftGivingChrID(ChrSocialData socialData, out CharacterEntity targetEntity)
	{
		CharacterEntity aientity = this.mAIData.Value.AIEntity;
		targetEntity = null;
		int money = aientity.GetMoney();
		// Givers with less than 500 money never give.
		if (money < 500)
		{
			return false;
		}
		if (SingletonMonoBehaviour<TimeModel>.Instance.TotalMinutes >= socialData.GetTime(SocialTimeEnum.NextGift))
		{
			using (ListPool<CharacterEntity>.Block(out List<CharacterEntity> gameDatas))
			{
				foreach (KeyValuePair<int, ChrRelation> keyValuePair in socialData.RelationMap)
				{
					Character chrByID = SingletonMonoBehaviour<CharacterModel>.Instance.GetChrByID(keyValuePair.Key);
					// Candidates come from the giver's relation map. Each must exist, must not
					// have joined a school, must have an entity in Normal state with an AI, and
					// must share the giver's map.
					if (chrByID != null && !chrByID.IsJoinedSchool())
					{
						CharacterEntity characterEntity = SingletonMonoBehaviour<MapEntityModel>.Instance.GetEntityByChrID(chrByID.ID) as CharacterEntity;
						if (characterEntity != null && characterEntity.State == EntityState.Normal && Singleton<MapEntityAIManager>.Instance.HaveAI(characterEntity.ID))
						{
							if (aientity.LocationID == characterEntity.LocationID)
							{
								RegionInfo regionInfo = SingletonMonoBehaviour<MapModel>.Instance.GetRegionInfo(characterEntity.LocationID, characterEntity.RegionID);
								if (regionInfo != null)
								{
									// A region flagged ForbidAIChase, any positive hatred or a
									// zero impression excludes the candidate.
									if (!regionInfo.CheckAttributes(RegionAttributes.ForbidAIChase))
									{
										if (keyValuePair.Value.Hatred <= 0)
										{
											if (keyValuePair.Value.Impression != 0)
											{
												gameDatas.Add(characterEntity);
											}
										}
									}
								}
							}
						}
					}
				}
				if (gameDatas.Count > 0)
				{
					targetEntity = gameDatas.GetRandomValue<CharacterEntity>();
					return true;
				}
			}
		}
		return false;
	}

	public SharedAIData mAIData;
}
