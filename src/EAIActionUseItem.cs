/*
 * Lets an NPC consume at most one piece of food or medicine per cooldown: a cooldown gate, a
 * backwards scan of the backpack, the first successful use, then a log line and a stack update.
 * The cooldown lives in the character's social data, so it persists across runs of the tree, and
 * Failure is returned only while it is still running.
 */
using UnityEngine;
using Custom;

/// <summary>
/// Once per game day (1440 minutes) uses at most one usable consumable or remedy from the backpack
/// and logs its effect text.
/// </summary>
public class EAIActionUseItem : BehaviorDesigner.Runtime.Tasks.Action
{
    public SharedAIData mAIData;

    //-----------------------------------------------------------
    public override BehaviorDesigner.Runtime.Tasks.TaskStatus OnUpdate()
    {
        var entity = mAIData.Value.AIEntity;
        var chr = mAIData.Value.AIChr;
        var socialData = SingletonMonoBehaviour<SocialContactModel>.Instance.GetSocialData(chr.ID);
        // Fails while NextUseItem lies in the future; at TotalMinutes 10000 with NextUseItem 10500
        // the task fails, and at 10500 it proceeds.
        if(socialData.GetTime(SocialTimeEnum.NextUseItem) > SingletonMonoBehaviour<TimeModel>.Instance.TotalMinutes)
        {
            return BehaviorDesigner.Runtime.Tasks.TaskStatus.Failure;
        }

        // The cooldown is set before the search, so a day is used up even when nothing could be
        // used.
        socialData.SetTime(SocialTimeEnum.NextUseItem, SingletonMonoBehaviour<TimeModel>.Instance.TotalMinutes + 1440);
        var backpackItemIDList = entity.GetBackpackList(true);
        if (backpackItemIDList != null)
        {
            // The builder is borrowed from Util and handed back after the loop; it is only taken
            // when a backpack list exists.
            var strBuilder = Util.GetStringBuilder();
            // Scanning from the end means the eligible item nearest the end of the list is tried
            // first; removing at i stays in range because the loop breaks right after.
            for (int i = backpackItemIDList.Count - 1; i >= 0; i--)
            {
                var itemData = SingletonMonoBehaviour<ItemModel>.Instance.GetItemDataByID(backpackItemIDList[i]);
                ItemInfo itemInfo;
                // A missing item data passes a null InfoID here instead of throwing on this line.
                if (SingletonMonoBehaviour<ItemModel>.Instance.TryGetItemInfo(itemData?.InfoID, out itemInfo))
                {
                    if (!itemInfo.CheckAttributes(ItemInfoAttributes.Useable))
                    {
                        continue;
                    }
                    // Useable alone is not enough: only cooked food and medicine pass.
                    if (itemInfo.Type != (int)ItemType.CookedFood && itemInfo.Type != (int)ItemType.Medicine)
                    {
                        continue;
                    }
                    // When NPCUseItem refuses, the scan moves on to the next item, so one refusal
                    // does not end the attempt.
                    if (chr.NPCUseItem(itemData))
                    {
                        var desc = itemInfo.GetText("EffectiveUseDesc");
                        if (!string.IsNullOrEmpty(desc))
                        {
                            strBuilder.Append(desc);
                        }

                        // Nothing is logged when the item has no effect text.
                        if (strBuilder.Length > 0)
                        {
                            strBuilder.ReplaceParam("ITEM", itemData.GetFullName(1));
                            strBuilder.ReplaceParam("PLAYER", chr.GetName());
                            var str = strBuilder.ToString();
                            // The text always goes to the character's own social log, and to the
                            // on-screen record only when the player stands in the same region.
                            SingletonMonoBehaviour<SocialContactModel>.Instance.AddRecord(chr.ID, str, false);
                            if (SingletonMonoBehaviour<MapModel>.Instance.IsPlayerPosition(entity.LocationID, entity.RegionID))
                            {
                                SingletonMonoBehaviour<RecordModel>.Instance.AddRecord(CustomColor.Normal, str);
                            }
                            strBuilder.Clear();
                        }
                        // A stack of one is removed from the backpack list and deleted; larger stacks
                        // are decremented by one.
                        if (itemData.Amount <= 1)
                        {
                            backpackItemIDList.RemoveAt(i);
                            SingletonMonoBehaviour<ItemModel>.Instance.DeleteItem(itemData, ItemStorageType.PersonalBackpack);
                        }
                        else
                        {
                            itemData.Amount -= 1;
                        }
                        break;
                    }
                }
            }
            Util.RecycleStringBuiler(strBuilder);
        }
        return BehaviorDesigner.Runtime.Tasks.TaskStatus.Success;
    }
}
