/*
 * Lets an AI character drink a carried item as a behaviour-tree action. OnUpdate first runs
 * CanDrink, which scans the backpack and stores the chosen item ID in WineID. OnUpdate then reads
 * that field and writes the use text to the character's social log, and also to the shared record
 * log when the player stands in the same region. It then consumes the item and pushes back the
 * next-interaction time. CanDrink must run before WineID is read, because OnUpdate resets it to -1
 * after use.
 */
using BehaviorDesigner.Runtime.Tasks;
using Custom;
using System;
using System.Collections.Generic;
using System.Text;

public class EAIActionDrink : global::BehaviorDesigner.Runtime.Tasks.Action
{
	public override TaskStatus OnUpdate()
	{
		// A failed check returns Failure; a pass leaves WineID set for the lines below.
		if (!this.CanDrink())
		{
			return TaskStatus.Failure;
		}
		CharacterEntity aientity = this.mAIData.Value.AIEntity;
		Character aichr = this.mAIData.Value.AIChr;
		MapEntityAI ai = this.mAIData.Value.AI;
		ItemData itemDataByID = SingletonMonoBehaviour<ItemModel>.Instance.GetItemDataByID(this.WineID);
		ItemInfo itemInfo;
		// If the item or its info can no longer be found, the task still returns Success without
		// consuming anything or setting the cooldown.
		if (itemDataByID != null && SingletonMonoBehaviour<ItemModel>.Instance.TryGetItemInfo(itemDataByID.InfoID, out itemInfo))
		{
			StringBuilder stringBuilder = Util.GetStringBuilder();
			string text = itemInfo.GetText("EffectiveUseDesc");
			if (!string.IsNullOrEmpty(text))
			{
				stringBuilder.Append(text);
			}
			// Text is built and logged only when the info has a non-empty EffectiveUseDesc entry;
			// the item is consumed either way.
			if (stringBuilder.Length > 0)
			{
				stringBuilder.ReplaceParam("ITEM", itemDataByID.GetFullName(1));
				stringBuilder.ReplaceParam("PLAYER", aichr.GetName());
				string text2 = stringBuilder.ToString();
				SingletonMonoBehaviour<SocialContactModel>.Instance.AddRecord(aichr.ID, text2, false);
				if (SingletonMonoBehaviour<MapModel>.Instance.IsPlayerPosition(aientity.LocationID, aientity.RegionID))
				{
					SingletonMonoBehaviour<RecordModel>.Instance.AddRecord(CustomColor.Normal, text2);
					SingletonMonoBehaviour<RecordModel>.Instance.AddRecord(CustomColor.Teal, Singleton<LocalizationManager>.Instance.FormatTextID("1956", new object[]
					{
						aichr.GetName()
					}));
				}
			}
			// The pooled builder is handed back only after ToString has copied its content.
			Util.RecycleStringBuiler(stringBuilder);
			aientity.UseItemWithoutCheck(itemDataByID);
			this.WineID = -1;
			ChrSocialData socialData = SingletonMonoBehaviour<SocialContactModel>.Instance.GetSocialData(aichr.ID);
			// The next interaction is allowed InteractionCDTime minutes from now, e.g.
			// TotalMinutes 1000 with a cooldown of 120 gives 1120.
			socialData.SetTime(SocialTimeEnum.NextInteraction, SingletonMonoBehaviour<TimeModel>.Instance.TotalMinutes + SingletonMonoBehaviour<MapEntityAIModel>.Instance.mGameData.InteractionCDTime);
		}
		return TaskStatus.Success;
	}

	private bool CanDrink()
	{
		CharacterEntity aientity = this.mAIData.Value.AIEntity;
		Character aichr = this.mAIData.Value.AIChr;
		MapEntityAI ai = this.mAIData.Value.AI;
		// Characters of class 1 and characters whose wine preference flag is 0 never drink.
		if (aichr.ChrClass == 1)
		{
			return false;
		}
		if (aichr.GetItemPreferenceFlag((int)ItemSubType.Wine) == 0)
		{
			return false;
		}
		List<int> backpackList = aientity.GetBackpackList(true);
		if (backpackList != null)
		{
			// Walks from the end so that RemoveAt on an entry without item info does not shift
			// entries still to be visited; the first match found from the back wins.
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
					int subType = itemInfo.SubType;
					if (subType == 21)
					{
						this.WineID = num;
						return true;
					}
				}
			}
		}
		return false;
	}

	public SharedAIData mAIData;

	private int WineID;
}
