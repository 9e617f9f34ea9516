
/*
 * A condition and action pair for AI characters with no armor equipped. The condition picks a
 * place and writes it into the AI's MapID and RegionID string args. The action buys through
 * MapEntityAIModel and sets the interaction cooldown. Neither task changes anything while the
 * armor slot is filled.
 */
namespace BehaviorDesigner.Runtime.Tasks
{
    [TaskDescription("买铠甲")]
    public class EAIActionBuyArmor : Action
    {
        public SharedAIData mAIData;

        public override TaskStatus OnUpdate()
        {
            var entity = mAIData.Value.AIEntity;
            var self = mAIData.Value.AIChr;
            // Buys only when the armor slot is empty. The task reports Success either way, and the
            // cooldown is set only after a purchase attempt.
            if (!self.EquipMap.ContainsKey((int)EquipmentPosition.Armor))
            {
                SingletonMonoBehaviour<MapEntityAIModel>.Instance.BuyArmor(entity);

                var socialData = SingletonMonoBehaviour<SocialContactModel>.Instance.GetSocialData(self.ID);
                socialData.SetTime(SocialTimeEnum.NextInteraction, SingletonMonoBehaviour<TimeModel>.Instance.TotalMinutes + SingletonMonoBehaviour<MapEntityAIModel>.Instance.mGameData.InteractionCDTime);
            }
            return TaskStatus.Success;
        }
    }

    [TaskDescription("是否买铠甲")]
    public class EAIConditionBuyArmor : Conditional
    {
        public SharedAIData mAIData;

        public override TaskStatus OnUpdate()
        {
            var entity = mAIData.Value.AIEntity;
            var self = mAIData.Value.AIChr;
            var aiData = mAIData.Value.AI;

            // Fails when armor is already equipped, so no args are written.
            if (self.EquipMap.ContainsKey((int)EquipmentPosition.Armor))
            {
                return TaskStatus.Failure;
            }

            var allianceInfo = SingletonMonoBehaviour<AllianceModel>.Instance.GetAllianceInfo(self.Alliance);
            // On the alliance's family map the condition always succeeds, with a random CanRest
            // region or, if there is none, the current region.
            if (allianceInfo.FamilyMapID == entity.LocationID)
            {
                //在家族地区
                var restRegionIDList = SingletonMonoBehaviour<MapModel>.Instance.GetMapRegionsByAttribute(entity.LocationID, RegionAttributes.CanRest);
                if (restRegionIDList != null && restRegionIDList.Count > 0)
                {
                    aiData.SetStringArg(AIArgType.MapID, entity.LocationID);
                    aiData.SetStringArg(AIArgType.RegionID, restRegionIDList.GetRandomValue());
                }
                else
                {
                    aiData.SetStringArg(AIArgType.MapID, entity.LocationID);
                    aiData.SetStringArg(AIArgType.RegionID, entity.RegionID);
                }
                return TaskStatus.Success;
            }
            // Elsewhere the nearest city is tried for an Armor shop first and then a Smith shop.
            // If neither exists, the condition fails without writing args.
            var mapID = SingletonMonoBehaviour<MapEntityModel>.Instance.GetNearestCity(entity);
            var regionIDList = SingletonMonoBehaviour<MapModel>.Instance.GetMapRegionsByShopType(mapID, ShopType.Armor);
            if (regionIDList != null && regionIDList.Count > 0)
            {
                aiData.SetStringArg(AIArgType.MapID, mapID);
                aiData.SetStringArg(AIArgType.RegionID, regionIDList.GetRandomValue());
                return TaskStatus.Success;
            }
            regionIDList = SingletonMonoBehaviour<MapModel>.Instance.GetMapRegionsByShopType(mapID, ShopType.Smith);
            if (regionIDList != null && regionIDList.Count > 0)
            {
                aiData.SetStringArg(AIArgType.MapID, mapID);
                aiData.SetStringArg(AIArgType.RegionID, regionIDList.GetRandomValue());
                return TaskStatus.Success;
            }
            return TaskStatus.Failure;
        }
    }
}
