/*
 * Decides whether an unarmed AI character should go shopping for a weapon, and on success stores
 * the destination map and region in the AI's string arguments. A member whose alliance family map
 * is the current location targets a random CanRest region there, or stays in place when none
 * exists. Otherwise the nearest city's weapon-shop regions are tried, then its smith regions.
 * Failure means the character is already armed or no destination was found.
 */
using BehaviorDesigner.Runtime.Tasks;
using System.Collections.Generic;

/// <summary>
/// 是否进行购买装备行为
/// </summary>
public class EAIConditionBuyWeapon : Conditional
{
    public SharedAIData mAIData;

    public override TaskStatus OnUpdate()
    {
        CharacterEntity entity = mAIData.Value.AIEntity;
        Character chr = mAIData.Value.AIChr;
        MapEntityAI ai = mAIData.Value.AI;

        //已经装备武器，则不购买
        if (chr.EquipMap.ContainsKey((int)EquipmentPosition.Weapon))
        {
            return TaskStatus.Failure;
        }

        //如果是门派弟子，且门派在城里，就去门派里找武器看
        AllianceInfo allianceInfo = SingletonMonoBehaviour<AllianceModel>.Instance.GetAllianceInfo(chr.Alliance);
        if (allianceInfo != null && allianceInfo.FamilyMapID == entity.LocationID)
        {
            List<string> regionList = SingletonMonoBehaviour<MapModel>.Instance.GetMapRegionsByAttribute(entity.LocationID, RegionAttributes.CanRest);
            if (regionList != null && regionList.Count > 0)
            {
                //随机选择一个地图位置前往
                ai.SetStringArg(AIArgType.MapID, entity.LocationID);
                // The family-map branch always succeeds, even when no suitable region exists.
                ai.SetStringArg(AIArgType.RegionID, regionList.GetRandomValue());
            }
            else //如果门派没有查看武器的地方，就在门派原地查看
            {
                ai.SetStringArg(AIArgType.MapID, entity.LocationID);
                ai.SetStringArg(AIArgType.RegionID, entity.RegionID);
            }
            return TaskStatus.Success;
        }


        //否则去城里买装备
        //找到离自己最近的一个武器店
        string mapID = SingletonMonoBehaviour<MapEntityModel>.Instance.GetNearestCity(entity);
        List<string> list = SingletonMonoBehaviour<MapModel>.Instance.GetMapRegionsByShopType(mapID, ShopType.Weapon);
        if (list != null && list.Count > 0)
        {
            //随机选择一个地图位置前往
            ai.SetStringArg(AIArgType.MapID, mapID);
            ai.SetStringArg(AIArgType.RegionID, list.GetRandomValue());
            return TaskStatus.Success;
        }

        //没有武器店则去锻造店买武器
        list = SingletonMonoBehaviour<MapModel>.Instance.GetMapRegionsByShopType(mapID, ShopType.Smith);
        if (list != null && list.Count > 0)
        {
            //随机选择一个地图位置前往
            ai.SetStringArg(AIArgType.MapID, mapID);
            ai.SetStringArg(AIArgType.RegionID, list.GetRandomValue());
            return TaskStatus.Success;
        }
        return TaskStatus.Failure;
    }
}
