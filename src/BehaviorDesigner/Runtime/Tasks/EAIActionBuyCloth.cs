
/*
 * A condition and action for buying clothes for an AI character whose Body slot is empty. The
 * condition excludes non-humans and characters that LikeNaked, then writes a MapID and RegionID
 * pair into the AI args. The action calls MapEntityAIModel.BuyCloth. Unlike the armor and weapon
 * actions, it sets no interaction cooldown.
 */
namespace BehaviorDesigner.Runtime.Tasks
{
    [TaskDescription("买衣服")]
    public class EAIActionBuyCloth : Action
    {
        public SharedAIData mAIData;

        public override TaskStatus OnUpdate()
        {
            // Reports Success whether or not a purchase happens.
            if (!mAIData.Value.AIChr.EquipMap.ContainsKey((int)EquipmentPosition.Body))
            {
                SingletonMonoBehaviour<MapEntityAIModel>.Instance.BuyCloth(mAIData.Value.AIEntity);
            }
            return TaskStatus.Success;
        }
    }

    [TaskDescription("是否买衣服")]
    public class EAIConditionBuyCloth : Conditional
    {
        public SharedAIData mAIData;

        public override TaskStatus OnUpdate()
        {
            var self = mAIData.Value.AIChr;
            // Failing any of these three checks returns Failure with no args written.
            if (self.EquipMap.ContainsKey((int)EquipmentPosition.Body))
            {
                return TaskStatus.Failure;
            }
            if (!self.IsHuman())
            {
                return TaskStatus.Failure;
            }
            if (self.LikeNaked())
            {
                return TaskStatus.Failure;
            }
            var entity = mAIData.Value.AIEntity;
            var aiData = mAIData.Value.AI;

            var allianceInfo = SingletonMonoBehaviour<AllianceModel>.Instance.GetAllianceInfo(self.Alliance);
            // On the family map the condition succeeds with a random CanRest region, falling back
            // to the current region.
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
            // Elsewhere only a Cloth shop in the nearest city qualifies; there is no second shop
            // type to fall back on.
            var mapID = SingletonMonoBehaviour<MapEntityModel>.Instance.GetNearestCity(entity);
            var regionIDList = SingletonMonoBehaviour<MapModel>.Instance.GetMapRegionsByShopType(mapID, ShopType.Cloth);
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
