
/*
 * A condition and action for keeping an AI character supplied with medicine. When the backpack
 * holds fewer than three medicine entries, the condition picks an alliance clinic on the family
 * map or a medicine shop in the nearest city and writes it into the AI's MapID and RegionID args.
 * The action fills a pooled list through MapEntityAIModel.BuyMedicine and records each item when
 * the player can see it outside the family map. It then moves one unit of each item into the
 * backpack. The action sets the interaction cooldown and reports Success however many items were
 * bought.
 */
namespace BehaviorDesigner.Runtime.Tasks
{
    [TaskDescription("买药")]
    public class EAIActionBuyMedicine : Action
    {
        public SharedAIData mAIData;

        public override TaskStatus OnUpdate()
        {
            var entity = mAIData.Value.AIEntity;
            var self = mAIData.Value.AIChr;

            var allianceInfo = SingletonMonoBehaviour<AllianceModel>.Instance.GetAllianceInfo(self.Alliance);
            // Computed before the purchase; it only decides whether records are written.
            var isFamilyRegion = entity.LocationID == allianceInfo.FamilyMapID;

            // The list is borrowed from ListPool for the length of this block, so every use of the
            // bought items stays inside it.
            using (ListPool<ItemData>.Block(out var boughtItemDataList))
            {
                SingletonMonoBehaviour<MapEntityAIModel>.Instance.BuyMedicine(entity, ref boughtItemDataList);
                if (boughtItemDataList.Count > 0)
                {
                    // On the family map nothing is recorded, even at the player's position.
                    if (!isFamilyRegion && SingletonMonoBehaviour<MapModel>.Instance.IsPlayerPosition(entity.LocationID, entity.RegionID))
                    {
                        foreach (var itemData in boughtItemDataList)
                        {
                            var text = Singleton<LocalizationManager>.Instance.FormatTextID(ConstText.EntityBuy, entity.GetName(), itemData.GetFullName(1));
                            SingletonMonoBehaviour<RecordModel>.Instance.AddRecord(CustomColor.Normal, text);
                        }
                    }

                    var packageIDList = entity.GetBackpackList();
                    foreach (var itemData in boughtItemDataList)
                    {
                        SingletonMonoBehaviour<ItemModel>.Instance.MoveItem(itemData, 1, null, packageIDList, false);
                    }
                }
            }

            // The cooldown is set even when nothing was bought.
            var socialData = SingletonMonoBehaviour<SocialContactModel>.Instance.GetSocialData(self.ID);
            socialData.SetTime(SocialTimeEnum.NextInteraction, SingletonMonoBehaviour<TimeModel>.Instance.TotalMinutes + SingletonMonoBehaviour<MapEntityAIModel>.Instance.mGameData.InteractionCDTime);
            return TaskStatus.Success;
        }
    }

    [TaskDescription("是否买药")]
    public class EAIConditionBuyMedicine : Conditional
    {
        public SharedAIData mAIData;

        public override TaskStatus OnUpdate()
        {
            var entity = mAIData.Value.AIEntity;
            var self = mAIData.Value.AIChr;
            var aiData = mAIData.Value.AI;

            var medicineCount = 0;
            // A null backpack list leaves the count at zero, which leads into the purchase search.
            var packageIDList = entity.GetBackpackList(true);
            if (packageIDList != null)
            {
                foreach (var itemID in packageIDList)
                {
                    var itemData = SingletonMonoBehaviour<ItemModel>.Instance.GetItemDataByID(itemID);
                    // Each backpack entry counts once: subtype 13 items only if they are Useable,
                    // BattleMedicine items always.
                    if (SingletonMonoBehaviour<ItemModel>.Instance.TryGetItemInfo(itemData?.InfoID, out var itemInfo) &&
                        ((itemInfo.SubType == 13 && itemInfo.CheckAttributes(ItemInfoAttributes.Useable)) || itemInfo.SubType == (int)ItemSubType.BattleMedicine))
                    {
                        medicineCount++;
                    }
                }
            }
            
            // Fewer than three matching entries starts the search. Two entries go on; three return
            // Failure.
            if (medicineCount < 3)
            {
                var allianceInfo = SingletonMonoBehaviour<AllianceModel>.Instance.GetAllianceInfo(self.Alliance);
                // A clinic on the family map is preferred. Without one, the nearest city's
                // Medicine shop is tried.
                if (entity.LocationID == allianceInfo.FamilyMapID)
                {
                    var regions = SingletonMonoBehaviour<MapModel>.Instance.GetMapRegionsByAttribute(entity.LocationID, RegionAttributes.AllianceClinic);
                    if (regions != null && regions.Count > 0)
                    {
                        aiData.SetStringArg(AIArgType.MapID, entity.LocationID);
                        aiData.SetStringArg(AIArgType.RegionID, regions.GetRandomValue());
                        return TaskStatus.Success;
                    }
                }

                var mapID = SingletonMonoBehaviour<MapEntityModel>.Instance.GetNearestCity(entity);
                var buyableRegions = SingletonMonoBehaviour<MapModel>.Instance.GetMapRegionsByShopType(mapID, ShopType.Medicine);
                if (buyableRegions != null && buyableRegions.Count > 0)
                {
                    aiData.SetStringArg(AIArgType.MapID, mapID);
                    aiData.SetStringArg(AIArgType.RegionID, buyableRegions.GetRandomValue());
                    return TaskStatus.Success;
                }
            }
            return TaskStatus.Failure;
        }
    }
}
