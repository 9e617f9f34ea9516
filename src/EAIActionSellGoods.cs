/*
 * A behavior-tree action that sells items from an AI character's backpack once it holds more than
 * ten. Each sale credits a fifth of the item's value, rounded up, and selling stops as soon as ten
 * or fewer items remain.
 */
using BehaviorDesigner.Runtime;
using BehaviorDesigner.Runtime.Tasks;
using UnityEngine;

public class EAIActionSellGoods : Action
{
    public SharedAIData mAIData;

    public override TaskStatus OnUpdate()
    {
        CharacterEntity selfEntity = mAIData.Value.AIEntity;
        Character self = mAIData.Value.AIChr;
        if (self.Backpack != null && self.Backpack.Count > 10)
        {
            int moneyAdded = 0;
            bool bPlayerExist = MapModel.Instance.IsPlayerPosition(selfEntity.LocationID, selfEntity.RegionID);
            // Walks backward so RemoveAt does not shift the indices still to visit; items with no
            // info, items not salable and items of the task subtype are kept.
            for (int i = self.Backpack.Count - 1; i >= 0; i--)
            {
                ItemData itemData = ItemModel.Instance.GetItemDataByID(self.Backpack[i]);
                if (!ItemModel.Instance.TryGetItemInfo(itemData?.InfoID, out ItemInfo info))
                {
                    continue;
                }

                if (!info.CheckAttributes(ItemInfoAttributes.Salable))
                    continue;
                // Mission items are never sold, even when they are marked salable.
                if (info.SubType == (int)ItemSubType.Task)
                    continue;
                // The name is read before the item is deleted. An item of value 12 pays ceil(2.4)
                // = 3.
                string itemName = itemData.GetFullName();
                moneyAdded += Mathf.CeilToInt(itemData.GetProperty(ItemProperty.Value) * 0.2f);
                self.Backpack.RemoveAt(i);
                ItemModel.Instance.DeleteItem(itemData, ItemStorageType.PersonalBackpack);
                //display
                if (bPlayerExist)
                {
                    string msg = Singleton<LocalizationManager>.Instance.FormatTextID("1177", self.GetName(), itemName);
                    RecordModel.Instance.AddRecord(CustomColor.Normal, msg);
                }

                if (self.Backpack.Count <= 10)
                    break;
            }

            // The total is credited once, after the loop, and may be 0.
            selfEntity.AddMoney(moneyAdded);
        }

        return TaskStatus.Success;
    }
}
