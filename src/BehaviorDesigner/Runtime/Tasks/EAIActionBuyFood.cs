
/*
 * A condition and action for feeding an AI character. On the alliance's family map the action
 * passes the maximum Hunger value to ChangeStatRawValue instead of buying. Elsewhere it buys food
 * through MapEntityAIModel and moves one unit into the entity's backpack. The condition chooses a
 * kitchen region on the family map or a food shop in the nearest city and writes it into the AI's
 * MapID and RegionID args. The action always reports Success; the condition fails when money is
 * short or no place is found.
 */
namespace BehaviorDesigner.Runtime.Tasks
{
    [TaskDescription("买食物")]
    public class EAIActionBuyFood : Action
    {
        public SharedAIData mAIData;

        public override TaskStatus OnUpdate()
        {
            var entity = mAIData.Value.AIEntity;
            var self = mAIData.Value.AIChr;

            var allianceInfo = SingletonMonoBehaviour<AllianceModel>.Instance.GetAllianceInfo(self.Alliance);
            // The family-map branch spends no money and returns before the purchase path.
            if (allianceInfo.FamilyMapID == entity.LocationID)
            {
                //在家族
                self.ChangeStatRawValue(CharacterPropertyType.Hunger, self.GetMaxValue(CharacterPropertyType.Hunger));
                // The record is added only when the AI shares the player's position.
                if (SingletonMonoBehaviour<MapModel>.Instance.IsPlayerPosition(entity.LocationID, entity.RegionID))
                {
                    var text = Singleton<LocalizationManager>.Instance.FormatTextID("1100", self.GetName());
                    SingletonMonoBehaviour<RecordModel>.Instance.AddRecord(CustomColor.Normal, text);
                }
                return TaskStatus.Success;
            }

            var itemData = SingletonMonoBehaviour<MapEntityAIModel>.Instance.BuyFood(entity);
            // BuyFood can return null, and then nothing is recorded or moved.
            if (itemData != null)
            {
                if (SingletonMonoBehaviour<MapModel>.Instance.IsPlayerPosition(entity.LocationID, entity.RegionID))
                {
                    var text = Singleton<LocalizationManager>.Instance.FormatTextID(ConstText.EntityBuy, entity.GetName(), itemData.GetFullName());
                    SingletonMonoBehaviour<RecordModel>.Instance.AddRecord(CustomColor.Normal, text);
                }
                var packageIDList = entity.GetBackpackList();
                // Moves a quantity of 1 of the bought item into the entity's backpack list.
                SingletonMonoBehaviour<ItemModel>.Instance.MoveItem(itemData, 1, null, packageIDList, false);
            }
            return TaskStatus.Success;
        }
    }

    [TaskDescription("是否买食物")]
    public class EAIConditionBuyFood : Conditional
    {
        public SharedAIData mAIData;

        public override TaskStatus OnUpdate()
        {
            var self = mAIData.Value.AIChr;
            var entity = mAIData.Value.AIEntity;
            var aiData = mAIData.Value.AI;

            var allianceInfo = SingletonMonoBehaviour<AllianceModel>.Instance.GetAllianceInfo(self.Alliance);
            // A kitchen on the family map is chosen without a money check. If there is none, the
            // search continues as on any other map.
            if (entity.LocationID == allianceInfo.FamilyMapID)
            {
                // 直接回家吃
                var restRegionIDList = SingletonMonoBehaviour<MapModel>.Instance.GetMapRegionsByAttribute(entity.LocationID, RegionAttributes.AllianceKitchen);
                if (restRegionIDList != null && restRegionIDList.Count > 0)
                {
                    aiData.SetStringArg(AIArgType.MapID, entity.LocationID);
                    aiData.SetStringArg(AIArgType.RegionID, restRegionIDList.GetRandomValue());
                    return TaskStatus.Success;
                }
            }

            var moneyCount = entity.GetMoney();
            // Below HungerBuyFoodMoney the condition fails even if a food shop exists. With a
            // limit of 20, holding 19 money fails.
            if (moneyCount < SingletonMonoBehaviour<MapEntityAIModel>.Instance.mGameData.HungerBuyFoodMoney)
            {
                return TaskStatus.Failure;
            }

            var mapID = SingletonMonoBehaviour<MapEntityModel>.Instance.GetNearestCity(entity);
            var regions = SingletonMonoBehaviour<MapModel>.Instance.GetMapRegionsByShopType(mapID, ShopType.Food);
            if (regions != null && regions.Count > 0)
            {
                aiData.SetStringArg(AIArgType.MapID, mapID);
                aiData.SetStringArg(AIArgType.RegionID, regions.GetRandomValue());
                return TaskStatus.Success;
            }
            return TaskStatus.Failure;
        }
    }
}
