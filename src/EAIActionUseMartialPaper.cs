
/// <summary>
/// Has the NPC use the first usable martial paper found from the end of its backpack, logging it to
/// the character's social record and, when the player shares the region, to the on-screen record.
/// There is no cooldown, and Success is returned whether or not a paper was used.
/// </summary>
[System.Serializable]
public class EAIActionUseMartialPaper : BehaviorDesigner.Runtime.Tasks.Action
{
    public SharedAIData mAIData;

    //-----------------------------------------------------------
    public override BehaviorDesigner.Runtime.Tasks.TaskStatus OnUpdate()
    {
        var entity = mAIData.Value.AIEntity;
        var chr = mAIData.Value.AIChr;
        if (chr.Backpack != null)
        {
            // Reads chr.Backpack directly; removing at i stays in range because the loop stops
            // after the first use.
            for (int i = chr.Backpack.Count - 1; i >= 0; i--)
            {
                var itemData = SingletonMonoBehaviour<ItemModel>.Instance.GetItemDataByID(chr.Backpack[i]);
                ItemInfo itemInfo;
                if (SingletonMonoBehaviour<ItemModel>.Instance.TryGetItemInfo(itemData?.InfoID, out itemInfo))
                {
                    // The subtype is checked before the Useable attribute, and both must pass.
                    if (itemInfo.SubType != (int)ItemSubType.MartialPaper)
                    {
                        continue;
                    }
                    if (!itemInfo.CheckAttributes(ItemInfoAttributes.Useable))
                    {
                        continue;
                    }
                    // A refused use leaves the item as it is and tries the next one.
                    if (chr.NPCUseItem(itemData))
                    {
                        SingletonMonoBehaviour<SocialContactModel>.Instance.AddRecord(chr.ID, "624", chr.GetName(), itemData.GetName());
                        if (SingletonMonoBehaviour<MapModel>.Instance.IsPlayerPosition(entity.LocationID, entity.RegionID))
                        {
                            var text = Singleton<LocalizationManager>.Instance.FormatTextID("613", chr.GetName(), itemData.GetName());
                            SingletonMonoBehaviour<RecordModel>.Instance.AddRecord(CustomColor.Normal, text);
                        }
                        // The last copy is removed from the backpack; otherwise the stack is
                        // decremented by one.
                        if (itemData.Amount <= 1)
                        {
                            chr.Backpack.RemoveAt(i);
                        }
                        else
                        {
                            itemData.Amount -= 1;
                        }
                        break;
                    }
                }
            }
        }
        return BehaviorDesigner.Runtime.Tasks.TaskStatus.Success;
    }
}
