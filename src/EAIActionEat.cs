/*
 * Lets an AI character eat a carried food item when its hunger value is below the configured
 * threshold. CanEat picks the item and stores its ID in FoodID. OnUpdate consumes it and writes
 * the use text to the character's social log, and also to the shared record log if the player is
 * in the same region. It then resets FoodID to -1.
 */
using BehaviorDesigner.Runtime.Tasks;
using Custom;
using System;
using System.Collections.Generic;
using System.Text;

public class EAIActionEat : global::BehaviorDesigner.Runtime.Tasks.Action
{
	public override TaskStatus OnUpdate()
	{
		// Failure covers both a hunger value at or above the threshold and the lack of a suitable
		// item.
		if (!this.CanEat())
		{
			return TaskStatus.Failure;
		}
		ItemData itemDataByID = SingletonMonoBehaviour<ItemModel>.Instance.GetItemDataByID(this.FoodID);
		ItemInfo itemInfo;
		// A vanished item or missing info still yields Success, with nothing eaten.
		if (itemDataByID != null && SingletonMonoBehaviour<ItemModel>.Instance.TryGetItemInfo(itemDataByID.InfoID, out itemInfo))
		{
			Character aichr = this.mAIData.Value.AIChr;
			CharacterEntity aientity = this.mAIData.Value.AIEntity;
			StringBuilder stringBuilder = Util.GetStringBuilder();
			string text = itemInfo.GetText("EffectiveUseDesc");
			if (!string.IsNullOrEmpty(text))
			{
				stringBuilder.Append(text);
			}
			if (stringBuilder.Length > 0)
			{
				stringBuilder.ReplaceParam("ITEM", itemDataByID.GetFullName(1));
				stringBuilder.ReplaceParam("PLAYER", aichr.GetName());
				string text2 = stringBuilder.ToString();
				SingletonMonoBehaviour<SocialContactModel>.Instance.AddRecord(aichr.ID, text2, false);
				if (SingletonMonoBehaviour<MapModel>.Instance.IsPlayerPosition(aientity.LocationID, aientity.RegionID))
				{
					SingletonMonoBehaviour<RecordModel>.Instance.AddRecord(CustomColor.Normal, text2);
				}
			}
			Util.RecycleStringBuiler(stringBuilder);
			aientity.UseItemWithoutCheck(itemDataByID);
			this.FoodID = -1;
		}
		return TaskStatus.Success;
	}

	private bool CanEat()
	{
		Character aichr = this.mAIData.Value.AIChr;
		int currentValue = aichr.GetCurrentValue(CharacterPropertyType.Hunger);
		// Lower hunger values count as hungry here: with a threshold of 30, a value of 29 goes on
		// to eat and 30 does not.
		if (currentValue >= SingletonMonoBehaviour<MapEntityAIModel>.Instance.mGameData.HungerThreshold)
		{
			return false;
		}
		List<int> backpackList = this.mAIData.Value.AIEntity.GetBackpackList(true);
		if (backpackList != null)
		{
			// The reverse walk keeps RemoveAt of unresolved entries from skipping the next index.
			for (int i = backpackList.Count - 1; i >= 0; i--)
			{
				int num = backpackList[i];
				ItemData itemDataByID = SingletonMonoBehaviour<ItemModel>.Instance.GetItemDataByID(num);
				ItemInfo itemInfo;
				if (!SingletonMonoBehaviour<ItemModel>.Instance.TryGetItemInfo((itemDataByID != null) ? itemDataByID.InfoID : null, out itemInfo))
				{
					backpackList.RemoveAt(i);
				}
				else
				{
					int type = itemInfo.Type;
					if (type == 4)
					{
						int subType = itemInfo.SubType;
						// Only type 4 items qualify; sub types 21 and 22 are always skipped, and
						// 19 or 20 are skipped only for characters of class 1.
						if (subType != 21 && subType != 22 && !((subType == 19 || subType == 20) && aichr.ChrClass == 1))
						{
							this.FoodID = num;
							return true;
						}
					}
				}
			}
		}
		return false;
	}

	public SharedAIData mAIData;

	private int FoodID;
}
