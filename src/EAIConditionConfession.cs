/*
 * Succeeds only for characters with negative moral, choosing where they should confess and storing
 * it in the AI's map and region arguments. A non-betrayed member of a family alliance who stands
 * in its family map picks a random Confessional region there. Otherwise, any current map that is
 * not of Alliance type is searched for Confessional regions. If no such region is found, the task
 * fails.
 */
using BehaviorDesigner.Runtime.Tasks;

/// <summary>
/// 进行忏悔的条件
/// </summary>
public class EAIConditionConfession : Conditional
{
    public SharedAIData mAIData;

    public override TaskStatus OnUpdate()
    {
        CharacterEntity entity = mAIData.Value.AIEntity;
        MapEntityAI ai = mAIData.Value.AI;
        Character chr = mAIData.Value.AIChr;
        if (chr.GetCurrentValue(CharacterPropertyType.Moral) >= 0)
        {
            return TaskStatus.Failure;
        }

        //如果自己有门派，就去门派里面忏悔
        AllianceInfo allianceInfo = SingletonMonoBehaviour<AllianceModel>.Instance.GetAllianceInfo(chr.Alliance);
        if (allianceInfo != null && allianceInfo.IsFamily && !chr.Betrayed)
        {
            if (entity.LocationID == allianceInfo.FamilyMapID)
            {
                var list = SingletonMonoBehaviour<MapModel>.Instance.GetMapRegionsByAttribute(entity.LocationID, RegionAttributes.Confessional);
                if (list != null && list.Count > 0)
                {
                    //随机选择一个地图位置前往
                    ai.SetStringArg(AIArgType.MapID, entity.LocationID);
                    ai.SetStringArg(AIArgType.RegionID, list.GetRandomValue());
                    return TaskStatus.Success;
                }
            }
        }

        //其他非门派地图，找寺庙
        MapInfo currentMapInfo = SingletonMonoBehaviour<MapModel>.Instance.GetMapInfo(entity.LocationID);
        if (currentMapInfo.MapType != MapInfoType.Alliance)
        {
            var list = SingletonMonoBehaviour<MapModel>.Instance.GetMapRegionsByAttribute(entity.LocationID, RegionAttributes.Confessional);
            if (list != null && list.Count > 0)
            {
                //随机选择一个地图位置前往
                ai.SetStringArg(AIArgType.MapID, entity.LocationID);
                ai.SetStringArg(AIArgType.RegionID, list.GetRandomValue());
                return TaskStatus.Success;
            }
        }

        return TaskStatus.Failure;
    }
}
