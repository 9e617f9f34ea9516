/*
 * Lets an AI character use a medicine from its own backpack when it is injured or poisoned.
 * CanTakeMedicine picks the item and stores its ID in MedicineID, which OnUpdate then reads, so
 * the check must run first. OnUpdate writes the item's use text to the character's social record,
 * repeats it in the player's record when the player is nearby, and then uses the item.
 */
using System.Collections.Generic;
using System.Text;
using BehaviorDesigner.Runtime.Tasks;
using Custom;

public class EAIActionTakeMedicine : Action
{
	public SharedAIData mAIData;

	/// <summary>
	/// Set only by CanTakeMedicine and reset to -1 after the item is used.
	/// </summary>
	private int MedicineID;

	public override TaskStatus OnUpdate()
	{
		if (!CanTakeMedicine())
		{
			return TaskStatus.Failure;
		}
		ItemData itemData = ItemModel.Instance.GetItemDataByID(MedicineID);
		if (itemData != null && ItemModel.Instance.TryGetItemInfo(itemData.InfoID, out var itemInfo))
		{
			Character aIChr = mAIData.Value.AIChr;
			CharacterEntity aIEntity = mAIData.Value.AIEntity;
			StringBuilder stringBuilder = Util.GetStringBuilder();
			string text = itemInfo.GetText("EffectiveUseDesc");
			if (!string.IsNullOrEmpty(text))
			{
				stringBuilder.Append(text);
			}
			// The record is written only when the item has EffectiveUseDesc text, with ITEM and
			// PLAYER filled in; the item is used either way.
			if (stringBuilder.Length > 0)
			{
				stringBuilder.ReplaceParam("ITEM", itemData.GetFullName(1));
				stringBuilder.ReplaceParam("PLAYER", aIChr.GetName());
				string text2 = stringBuilder.ToString();
				SocialContactModel.Instance.AddRecord(aIChr.ID, text2, false);
				if (MapModel.Instance.IsPlayerPosition(aIEntity.LocationID, aIEntity.RegionID))
				{
					RecordModel.Instance.AddRecord(CustomColor.Normal, text2);
				}
			}
			Util.RecycleStringBuiler(stringBuilder);
			aIEntity.UseItemWithoutCheck(itemData);
			MedicineID = -1;
		}
		return TaskStatus.Success;
	}

	private bool CanTakeMedicine()
	{
		Character aIChr = mAIData.Value.AIChr;
		if ((aIChr.InjuryMap == null || aIChr.InjuryMap.Count == 0) && (aIChr.PoisonList == null || aIChr.PoisonList.Count == 0))
		{
			return false;
		}
		List<int> backpackList = mAIData.Value.AIEntity.GetBackpackList(true);
		if (backpackList != null)
		{
			foreach (int item in backpackList)
			{
				ItemData itemData = ItemModel.Instance.GetItemDataByID(item);
				if (!ItemModel.Instance.TryGetItemInfo(itemData?.InfoID, out var itemInfo))
				{
					continue;
				}
				// The first backpack item that matches wins. That is either an item treating any
				// injury the character has, or any poison-treating item while a poison is present.
				if (itemInfo.TreatableInjuries != null && aIChr.InjuryMap != null)
				{
					foreach (TreatableInjury injury in itemInfo.TreatableInjuries.InjuryList)
					{
						if (aIChr.InjuryMap.TryGetValue(injury.InjuryID, out var _))
						{
							MedicineID = item;
							return true;
						}
					}
				}
				if (itemInfo.TreatablePoison != null && aIChr.PoisonList != null && aIChr.PoisonList.Count > 0)
				{
					MedicineID = item;
					return true;
				}
			}
		}
		return false;
	}
}
