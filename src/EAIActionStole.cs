/*
 * Runs one stealing attempt for an AI character as a behaviour-tree action. GetStoleTarget picks a
 * random eligible character in the thief's region. OnUpdate gathers the target's stealable item
 * IDs and rolls against a success rate. On success it moves the taken amount into the thief's
 * backpack; on failure it records the attempt and raises the target's hatred. Both outcomes write
 * social records for thief and target and may post a message the player sees, and the thief's
 * cooldown is set whenever a target was found.
 */
using System.Collections.Generic;
using BehaviorDesigner.Runtime.Tasks;
using Custom;
using Debug = UnityEngine.Debug;
using Random = UnityEngine.Random;

public class EAIActionStole : Action
{
	public SharedAIData mAIData;

	public override TaskStatus OnUpdate()
	{
		// Failure is returned only when no candidate exists; every later exit returns Success, so
		// an attempt that takes nothing still counts as done for the tree.
		string targetEntityID = GetStoleTarget();
		if (targetEntityID == null)
		{
			return TaskStatus.Failure;
		}
		CharacterEntity selfEntity = mAIData.Value.AIEntity;
		MapEntityAI ai = mAIData.Value.AI;
		Character selfChr = mAIData.Value.AIChr;
		ChrSocialData socialData = SocialContactModel.Instance.GetSocialData(selfChr.ID);
		// The cooldown is set before the entity lookup and the item roll, so the thief waits
		// InteractionCDTime minutes after any attempt, even one that finds nothing to take.
		socialData.SetTime(SocialTimeEnum.NextInteraction, TimeModel.Instance.TotalMinutes + MapEntityAIModel.Instance.mGameData.InteractionCDTime);
		CharacterEntity targetEntity = MapEntityModel.Instance.GetEntityData(targetEntityID) as CharacterEntity;
		if (targetEntity == null)
		{
			return TaskStatus.Success;
		}
		using (ListPool<int>.Block(out List<int> list))
		{
			Character targetChr = targetEntity.GetTarget<Character>();
			bool joinedSchool = targetChr.IsJoinedSchool();
			// A target that has joined the school has its items drawn from the backpack inventory
			// held by ItemModel, not from the entity's own backpack list. Category key 5 and items
			// of sub type 5 are left out of that pool.
			if (joinedSchool)
			{
				InventoryCategoryData info = ItemModel.Instance.Inventory[InventoryType.Backpack];
				foreach (KeyValuePair<int, InventoryList> item2 in info)
				{
					if (item2.Key == 5)
					{
						continue;
					}
					foreach (int item3 in item2.Value)
					{
						ItemData item = ItemModel.Instance.GetItemDataByID(item3);
						if (item != null && ItemModel.Instance.TryGetItemInfo(item.InfoID, out var itemInfo) && itemInfo.SubType != 5)
						{
							list.Add(item3);
						}
					}
				}
			}
			else
			{
				List<int> backpackList = targetEntity.GetBackpackList(true);
				if (backpackList != null)
				{
					list.AddRange(backpackList);
				}
			}
			if (list.Count > 0)
			{
				// The moral penalty of 5 is paid before the roll, so failed attempts cost it too.
				// With an empty pool nothing happens beyond the cooldown.
				selfChr.ChangeStatRawValue(CharacterPropertyType.Moral, -5);
				ItemData itemData = ItemModel.Instance.GetItemDataByID(list.GetRandomValue());
				// Money is taken as the whole stack and anything else as one unit: a money stack
				// of 250 gives num2 = 250, while a stack of 3 potions gives 1.
				int num2 = ((itemData.InfoID == ItemModel.Instance.mGameData.MoneyID) ? itemData.Amount : 1);
				// A comatose target is always robbed. Otherwise Random.value, in 0..1, must not
				// exceed the computed rate, so a rate of 0.3 succeeds about three times in ten.
				float num3 = ((targetEntity.State == EntityState.Comatose) ? 1f : MapEntityModel.Instance.CalcStealingSuccessRate(selfChr, itemData, num2));
				if (Random.value <= num3)
				{
					// The clone carries the stolen amount and is what reaches the thief. The
					// original either shrinks in place (a stack of 3 minus 1 leaves 2) or, when
					// the whole stack goes, is removed from whichever inventory it came from.
					ItemData itemData2 = ItemModel.Instance.CloneItemData(itemData);
					itemData2.Amount = num2;
					if (itemData.Amount > num2)
					{
						itemData.Amount -= num2;
					}
					else if (joinedSchool)
					{
						ItemModel.Instance.Inventory.ConsumeItemByDataID(InventoryType.Backpack, itemData.ID, num2, MsgShowType.None);
					}
					else
					{
						targetChr.DeleteItemFromBackpack(itemData.ID);
					}
					MapInfo mapInfo = MapModel.Instance.GetMapInfo(selfEntity.LocationID);
					RegionInfo regionInfo = MapModel.Instance.GetRegionInfo(selfEntity.LocationID, selfEntity.RegionID);
					SocialContactModel.Instance.AddRecord(selfChr.ID, ConstText.EntityStole, mapInfo.GetName(), regionInfo.GetName(), targetChr.GetName(), itemData2.GetFullName());
					SocialContactModel.Instance.AddRecord(targetChr.ID, ConstText.EntityStolen, mapInfo.GetName(), regionInfo.GetName(), selfChr.GetName(), itemData2.GetFullName());
					// School members on travel dispatch get a prompt panel, worded with the You
					// text when the target is the leader. For other targets a record line appears
					// only when the thief is at the player's position.
					if (joinedSchool)
					{
						WorkData workData = SchoolModel.Instance.GetWorkData(targetChr.ID);
						if (workData.Dispatch == DispatchType.Travel)
						{
							string content = ((targetChr.ID == CharacterModel.Instance.mUserData.LeaderChrID) ? Singleton<LocalizationManager>.Instance.FormatTextID("1109", Singleton<LocalizationManager>.Instance.GetText(ConstText.You)) : Singleton<LocalizationManager>.Instance.FormatTextID("1109", targetChr.GetName()));
							UIManager.Instance.OpenUnique(PanelEnum.Prompt, new PromptData
							{
								Buttons = PromptButton.Yes,
								Content = content,
								YesText = Singleton<LocalizationManager>.Instance.GetText(ConstText.Confirm)
							});
						}
					}
					else if (MapModel.Instance.IsPlayerPosition(selfEntity.LocationID, selfEntity.RegionID))
					{
						string content2 = Singleton<LocalizationManager>.Instance.FormatTextID("1107", selfChr.GetName(), targetChr.GetName(), itemData2.GetFullName());
						RecordModel.Instance.AddRecord(CustomColor.Normal, content2);
					}
					List<int> backpackList2 = selfEntity.GetBackpackList(false);
					// No source list is passed because the original was already reduced or removed
					// above; only the clone is moved into the thief's backpack.
					ItemModel.Instance.MoveItem(itemData2, itemData2.Amount, null, backpackList2, false);
				}
				else
				{
					MapInfo mapInfo2 = MapModel.Instance.GetMapInfo(selfEntity.LocationID);
					RegionInfo regionInfo2 = MapModel.Instance.GetRegionInfo(selfEntity.LocationID, selfEntity.RegionID);
					SocialContactModel.Instance.AddRecord(selfChr.ID, ConstText.EntityStoleFail, mapInfo2.GetName(), regionInfo2.GetName(), targetChr.GetName(), itemData.GetName());
					SocialContactModel.Instance.AddRecord(targetChr.ID, ConstText.EntityStolenFail, mapInfo2.GetName(), regionInfo2.GetName(), selfChr.GetName(), itemData.GetName());
					if (MapModel.Instance.IsPlayerPosition(selfEntity.LocationID, selfEntity.RegionID))
					{
						if (targetChr.ID == CharacterModel.Instance.mUserData.LeaderChrID)
						{
							string content3 = Singleton<LocalizationManager>.Instance.FormatTextID("1108", Singleton<LocalizationManager>.Instance.GetText(ConstText.You), selfChr.GetName());
							RecordModel.Instance.AddRecord(CustomColor.Red, content3);
						}
						else
						{
							string content4 = Singleton<LocalizationManager>.Instance.FormatTextID("1108", targetChr.GetName(), selfChr.GetName());
							RecordModel.Instance.AddRecord(CustomColor.Normal, content4);
						}
					}
					// Only a failed attempt changes hatred: the target's hatred toward the thief
					// grows by HatredForStealing.
					ChrSocialData socialData2 = SocialContactModel.Instance.GetSocialData(targetChr.ID);
					socialData2.ChangeHatred(selfChr.ID, MapEntityModel.Instance.mGameData.HatredForStealing);
				}
			}
		}
		return TaskStatus.Success;
	}

	private string GetStoleTarget()
	{
		CharacterEntity entity = mAIData.Value.AIEntity;
		Character character = mAIData.Value.AIChr;
		ChrSocialData socialData = SocialContactModel.Instance.GetSocialData(character.ID);
		RegionInfo regionInfo = MapModel.Instance.GetRegionInfo(entity.LocationID, entity.RegionID);
		using (ListPool<string>.Block(out List<string> list))
		{
			// While the map is moving, updating or teleporting, characters on travel dispatch are
			// not eligible targets.
			bool flag = MapModel.Instance.IsMoving || MapModel.Instance.IsUpdating || MapModel.Instance.IsTeleporting;
			foreach (string entityID in regionInfo.EntityIDList)
			{
				if (entityID == entity.ID)
				{
					continue;
				}
				CharacterEntity characterEntity = MapEntityModel.Instance.GetEntityData(entityID) as CharacterEntity;
				// Only AI-driven characters in Normal or Comatose state qualify. A character the
				// thief holds zero hatred for and has an impression above 30000 of is spared, and
				// the leader is skipped while the HaveRevenger flag is set.
				if (characterEntity != null && Singleton<MapEntityAIManager>.Instance.HaveAI(entityID) && (characterEntity.State == EntityState.Normal || characterEntity.State == EntityState.Comatose))
				{
					if (socialData.GetHatred(characterEntity.TargetID) == 0 && socialData.GetImpression(characterEntity.TargetID) > 30000)
					{
						continue;
					}
					if (characterEntity.TargetID == CharacterModel.Instance.mUserData.LeaderChrID && Singleton<MapEntityAIManager>.Instance.HaveFlag(AIFlag.HaveRevenger))
					{
						continue;
					}
					Character target = characterEntity.GetTarget<Character>();
					WorkData workData = SchoolModel.Instance.GetWorkData(characterEntity.TargetID);
					if (workData != null && workData.Dispatch == DispatchType.Travel && flag)
					{
						continue;
					}
					List<int> backpackList = characterEntity.GetBackpackList(true);
					// School members always qualify because their pool is the shared backpack;
					// others need a non-empty backpack list.
					if (target.IsJoinedSchool() || (backpackList != null && backpackList.Count > 0))
					{
						list.Add(entityID);
					}
				}
			}
			if (list.Count > 0)
			{
				return list.GetRandomValue();
			}
		}
		return null;
	}
}
