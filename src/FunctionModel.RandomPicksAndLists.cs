/*
 * Implements custom functions that share one calling shape: each takes a CustomFunction, evaluates
 * its arguments against a Context, and returns a FunctionReturnData holding an int, float, bool or
 * object result. The region queries split a map/region string and walk that region's entity IDs
 * through MapEntityModel. They filter those entities by entity type, by info ID, by a trigger
 * flag, or by a condition argument that is re-evaluated with each candidate placed into the
 * context. The random pickers return one element of a list argument, or a fixed fallback when the
 * list is missing or empty. The list builders fill a string list taken from the context with keys
 * from the martial skill, knowledge, item and alliance tables, optionally filtered by mod ID or
 * availability, and the count functions report a list argument's size, with 0 for a missing or
 * mistyped list.
 */
using System.Collections.Generic;
using UnityEngine;

public partial class FunctionModel : ModelBase<FunctionModel>, IModel
{
    #region 空间相关
    /// <summary>
    /// 获取指定区域下符合条件的角色实体ID(CustomFunctionID 19311 需要一个Context 用于引用)
    /// </summary>
    /// <param name="function"></param>
    /// <param name="context"></param>
    /// <returns></returns>
    private FunctionReturnData GetCharacterEntityListMatchConditionInRegion(CustomFunction function, Context context)
    {
        // The result object and output list are taken up front, so every path returns a list,
        // empty if the region cannot be resolved or nothing matches. The list comes from
        // context.GetStringList rather than being newly allocated here.
        var returnData = GetReturnData();
        var resultList = context.GetStringList();
        // The work runs in two phases. First the region is scanned into a pooled temporary list,
        // which is released when the using block ends. Only then is the condition argument
        // evaluated for each candidate.
        using (ListPool<string>.Block(out var characterEntityIDList))
        {
            // Argument 0 is the region string. Its value is copied into regionStrID before the
            // argument result is passed to RecycleReturnData.
            var arg0 = function.GetArg(0).GetValue(context);
            var regionStrID = arg0.ObjectValue as string;
            RecycleReturnData(arg0);
            // If TrySplitMapRegion reports failure, the region is never looked up, no candidates
            // are gathered, and the empty result list is returned.
            if (TrySplitMapRegion(regionStrID, out var mapID, out var regionID))
            {
                var regionInfo = SingletonMonoBehaviour<MapModel>.Instance.GetRegionInfo(mapID, regionID);
                // A map/region pair that MapModel does not know yields a null regionInfo, and the
                // method then returns an empty list.
                if (regionInfo != null)
                {
                    foreach (string entityID in regionInfo.EntityIDList)
                    {
                        var mapEntityData = SingletonMonoBehaviour<MapEntityModel>.Instance.GetEntityData(entityID);
                        // Entity IDs with no data in MapEntityModel are skipped. Of the rest, only
                        // those whose GetEntityType is Character become candidates.
                        if (mapEntityData != null && mapEntityData.GetEntityType() == MapEntityType.Character)
                        {
                            characterEntityIDList.Add(mapEntityData.ID);
                        }
                    }
                }
            }
            // Each candidate's ID is written into the context under EnumCharacterEntity, and
            // argument 1 is then evaluated as a bool condition that can read it. Example:
            // candidates A, B and C with a condition true only for B yield [B]. Each entry in the
            // slot overwrites the previous one, so the condition only ever sees the current
            // candidate.
            foreach (string entityID in characterEntityIDList)
            {
                context.SetObjectArg(ContextArgType.EnumCharacterEntity, entityID);
                arg0 = function.GetArg(1).GetValue(context);
                if (arg0.BoolValue)
                {
                    resultList.Add(entityID);
                }
                // The condition's result is recycled after every evaluation, whether the entity
                // matched or not.
                RecycleReturnData(arg0);
            }
        }
        // The enumeration slot is cleared after the loop so that later evaluations using this
        // context do not see the last candidate. This call runs even when the region was invalid
        // and the slot was never set.
        context.RemoveObjectArg(ContextArgType.EnumCharacterEntity);
        returnData.ObjectValue = resultList;
        return returnData;
    }

    //1.AAAA/ BBBB（表示空间地图下的海区BBBB）2.256（指定空间map区域的信息ID）返回实体的ID列表

    /// <summary>
    /// 获取指定空间地图区块上，根据角色信息ID筛选的角色实体ID列表(CustomFunctionID 19409)
    /// </summary>
    /// <param name="function"></param>
    /// <param name="context"></param>
    /// <returns></returns>
    private FunctionReturnData GetCharacterEntityListInRegion(CustomFunction function, Context context)
    {
        var returnData = GetReturnData();
        var resultList = context.GetStringList();
        // Argument 0 is the region string and argument 1 the info ID to match. Both are read out
        // of their results before those results are recycled.
        var getRegionVal = function.GetArg(0).GetValue(context);
        string regionString = getRegionVal.ObjectValue as string;
        RecycleReturnData(getRegionVal);

        var getArg1Val = function.GetArg(1).GetValue(context);
        string infoId = getArg1Val.ObjectValue as string;
        RecycleReturnData(getArg1Val);
        // No context slot is set in this method. Filtering depends only on the entity type and the
        // info ID, so no argument is evaluated per entity.
        if (TrySplitMapRegion(regionString, out var mapID, out var regionID))
        {
            var regionInfo = SingletonMonoBehaviour<MapModel>.Instance.GetRegionInfo(mapID, regionID);
            if (regionInfo != null)
            {
                foreach (var entityID in regionInfo.EntityIDList)
                {
                    var mapEntityData = SingletonMonoBehaviour<MapEntityModel>.Instance.GetEntityData(entityID);
                    // A character is kept only when its InfoID equals the requested value. Several
                    // entities with the same InfoID can all be returned. A null infoId matches
                    // nothing, because Equals(null) is false for any InfoID value.
                    if (mapEntityData != null && mapEntityData.GetEntityType() == MapEntityType.Character && mapEntityData.InfoID.Equals(infoId))
                    {
                        resultList.Add(mapEntityData.ID);
                    }
                }
            }
        }
        returnData.ObjectValue = resultList;
        return returnData;
    }

    /// <summary>
    /// 获取某个区域内符合某个meta条件的角色列表(CustomFunctionID 19453)
    /// </summary>
    /// <param name="function"></param>
    /// <param name="context"></param>
    /// <returns></returns>
    private FunctionReturnData GetCharacterEntityListWithFlagInRegion(CustomFunction function, Context context)
    {
        var returnData = GetReturnData();
        var resultList = context.GetStringList();

        // Argument 0 is the region and argument 1 the flag (meta) name. Both are read before their
        // results are recycled.
        var getArg0Val = function.GetArg(0).GetValue(context);
        var regionString = getArg0Val.ObjectValue as string;
        RecycleReturnData(getArg0Val);

        var getArg1Val = function.GetArg(1).GetValue(context);
        var metaString = getArg1Val.ObjectValue as string;
        RecycleReturnData(getArg1Val);
        // When a mod is active and a flag name was given, the flag is namespaced by the mod ID.
        // Example: CurModID 42 with flag "Hero" gives "42_Hero". When CurModID is 0, or the flag
        // is null or empty, the name passes through unchanged.
        if (!string.IsNullOrEmpty(metaString) && context.CurModID != 0ul)
        {
            metaString = Singleton<LocalizationManager>.Instance.Format("{0}_{1}", context.CurModID.ToString(), metaString);
        }
        if (TrySplitMapRegion(regionString, out var mapID, out var regionID))
        {
            var regionInfo = SingletonMonoBehaviour<MapModel>.Instance.GetRegionInfo(mapID, regionID);
            if (regionInfo != null)
            {
                foreach (var entityID in regionInfo.EntityIDList)
                {
                    var mapEntityData = SingletonMonoBehaviour<MapEntityModel>.Instance.GetEntityData(entityID);
                    // The flag test is delegated to TriggerModel.CheckEntityFlag, which receives
                    // the raw entity ID and the possibly prefixed flag name. The type check runs
                    // first, so non-character entities never reach that call.
                    if (mapEntityData != null && mapEntityData.GetEntityType() == MapEntityType.Character && SingletonMonoBehaviour<TriggerModel>.Instance.CheckEntityFlag(entityID, metaString))
                    {
                        resultList.Add(mapEntityData.ID);
                    }
                }
            }
        }
        returnData.ObjectValue = resultList;
        return returnData;
    }

    /// <summary>
    /// 获取某个势力的首领(CustomFunctionID 19473)
    /// </summary>
    /// <param name="function"></param>
    /// <param name="context"></param>
    /// <returns></returns>
    private FunctionReturnData GetAllianceLeader(CustomFunction function, Context context)
    {
        // Argument 0 is an alliance ID string. When AllianceModel has no info for it, the object
        // value is null rather than an empty string.
        var allianceID = GetArgObjectValue<string>(function, 0, context);
        var allianceInfo = SingletonMonoBehaviour<AllianceModel>.Instance.GetAllianceInfo(allianceID);
        var returnData = GetReturnData();
        returnData.ObjectValue = allianceInfo != null ? allianceInfo.LeaderID : null;
        return returnData;
    }

    /// <summary>
    /// 通过地图实体ID获取对应ID(CustomFunctionID 19475)
    /// </summary>
    /// <param name="function"></param>
    /// <param name="context"></param>
    /// <returns></returns>
    private FunctionReturnData GetEntityInfoID(CustomFunction function, Context context)
    {
        // For a map entity ID known to MapEntityModel this returns the entity's InfoID. For an
        // unknown ID it returns null.
        var mapEntityID = GetArgObjectValue<string>(function, 0, context);
        var mapEntityData = SingletonMonoBehaviour<MapEntityModel>.Instance.GetEntityData(mapEntityID);
        var returnData = GetReturnData();
        returnData.ObjectValue = mapEntityData != null ? mapEntityData.InfoID : null;
        return returnData;
    }

    /// <summary>
    /// 获取指定区域下符合条件的地图实体ID(CustomFunctionID 19499)
    /// </summary>
    /// <param name="function"></param>
    /// <param name="context"></param>
    /// <returns></returns>
    private FunctionReturnData GetRegionEntityListMatching(CustomFunction function, Context context)
    {
        var returnData = GetReturnData();
        var resultList = context.GetStringList();
        // This uses the same two-phase scan as the character version above. It differs in two
        // ways: entities of any type are collected, and each candidate goes into the EnumMapEntity
        // slot.
        using (ListPool<MapEntityData>.Block(out var mapEntityDataList))
        {
            var arg0 = function.GetArg(0).GetValue(context);
            var regionStringID = arg0.ObjectValue as string;
            RecycleReturnData(arg0);
            if (TrySplitMapRegion(regionStringID, out var mapID, out var regionID))
            {
                var regionInfo = SingletonMonoBehaviour<MapModel>.Instance.GetRegionInfo(mapID, regionID);
                if (regionInfo != null)
                {
                    foreach (var entityID in regionInfo.EntityIDList)
                    {
                        var mapEntityData = SingletonMonoBehaviour<MapEntityModel>.Instance.GetEntityData(entityID);
                        // The only exclusion here is a failed data lookup. No entity-type check is
                        // applied.
                        if (mapEntityData != null)
                        {
                            mapEntityDataList.Add(mapEntityData);
                        }
                    }
                }
            }
            foreach (var mapEntityData in mapEntityDataList)
            {
                // Argument 1 is re-evaluated for every entity with that entity's ID in the
                // context, and a true BoolValue keeps the ID. Example: in a region holding a
                // character, a building and a missing ID, the condition runs twice.
                context.SetObjectArg(ContextArgType.EnumMapEntity, mapEntityData.ID);
                arg0 = function.GetArg(1).GetValue(context);
                if (arg0.BoolValue)
                {
                    resultList.Add(mapEntityData.ID);
                }
                RecycleReturnData(arg0);
            }
        }
        // EnumMapEntity is removed so that the last candidate does not remain visible to later
        // evaluations of this context. Like the character version, this call runs unconditionally.
        context.RemoveObjectArg(ContextArgType.EnumMapEntity);
        returnData.ObjectValue = resultList;
        return returnData;
    }

    #endregion
    #region 随机
    /// <summary>
    /// 从数值集合中随机取值(CustomFunction 710)
    /// </summary>
    /// <param name="function"></param>
    /// <param name="context"></param>
    /// <returns></returns>
    private FunctionReturnData GetRandomValueFromList(CustomFunction function, Context context)
    {
        // GetRandomValue is only called on a non-empty list. For a null or empty list there is no
        // sentinel: IntValue stays as GetReturnData supplied it.
        var returnData = GetReturnData();
        var intList = GetArgObjectValue<List<int>>(function, 0, context);
        if (intList != null && intList.Count > 0)
        {
            returnData.IntValue = intList.GetRandomValue();
        }
        return returnData;
    }

    /// <summary>
    /// 从浮点数集合中随机取值(CustomFunction 823)
    /// </summary>
    /// <param name="function"></param>
    /// <param name="context"></param>
    /// <returns></returns>
    private FunctionReturnData GetRandomFloatValueFromList(CustomFunction function, Context context)
    {
        // The float variant behaves like the int picker. A null or empty list leaves FloatValue as
        // GetReturnData supplied it.
        var returnData = GetReturnData();
        var floatList = GetArgObjectValue<List<float>>(function, 0, context);
        if (floatList != null && floatList.Count > 0)
        {
            returnData.FloatValue = floatList.GetRandomValue();
        }
        return returnData;
    }

    /// <summary>
    /// 从字符串集合中随机取值(CustomFunction 817)
    /// </summary>
    /// <param name="function"></param>
    /// <param name="context"></param>
    /// <returns></returns>
    private FunctionReturnData GetRandomStringValueFromList(CustomFunction function, Context context)
    {
        // A missing or empty list yields string.Empty rather than null, so callers can test the
        // result against an empty string.
        var returnData = GetReturnData();
        var strList = GetArgObjectValue<List<string>>(function, 0, context);
        if (strList != null && strList.Count > 0)
        {
            returnData.ObjectValue = strList.GetRandomValue();
        }
        else
        {
            returnData.ObjectValue = string.Empty;
        }
        return returnData;
    }

    /// <summary>
    /// 获取武学品阶的名称(CustomFunction 19456)
    /// </summary>
    /// <param name="function"></param>
    /// <param name="context"></param>
    /// <returns></returns>
    private FunctionReturnData GetMartialRankName(CustomFunction function, Context context)
    {
        var returnData = GetReturnData();
        var levelIndex = GetArgIntValue(function, 0, context);
        // The level is clamped to the range 0..500 before the rank lookup. Example: -3 becomes 0
        // and 900 becomes 500.
        levelIndex = Mathf.Clamp(levelIndex, 0, 500);
        // The static GetSkillRankByLevel converts the clamped level to a rank. The singleton
        // instance then supplies that rank's data, and GetName on that data gives the returned
        // name.
        var skillRank = MartialSkillModel.GetSkillRankByLevel(levelIndex);
        var skillRankData = SingletonMonoBehaviour<MartialSkillModel>.Instance.GetSkillRankData(skillRank);
        returnData.ObjectValue = skillRankData.GetName();
        return returnData;
    }

    /// <summary>
    /// 获取技艺品阶的名称(CustomFunction 19465)
    /// </summary>
    /// <param name="function"></param>
    /// <param name="context"></param>
    /// <returns></returns>
    private FunctionReturnData GetKnowledgeRankName(CustomFunction function, Context context)
    {
        var returnData = GetReturnData();
        var levelIndex = GetArgIntValue(function, 0, context);
        // The same 0..500 clamp as the martial version applies. Example: 612 becomes 500.
        levelIndex = Mathf.Clamp(levelIndex, 0, 500);
        // The rank comes from the static KnowledgeModel.GetKnowledgeRankByLevel, and its name
        // comes from the instance's rank data.
        var skillRank = KnowledgeModel.GetKnowledgeRankByLevel(levelIndex);
        var skillRankData = SingletonMonoBehaviour<KnowledgeModel>.Instance.GetKnowledgeRankData(skillRank);
        returnData.ObjectValue = skillRankData.GetName();
        return returnData;
    }

    /// <summary>
    /// 从物品Id列表中随机返回一个物品信息id(Custom 817)
    /// </summary>
    /// <param name="function"></param>
    /// <param name="context"></param>
    /// <returns></returns>
    private FunctionReturnData GetRandomItemInfoFromList(CustomFunction function, Context context)
    {
        // The logic matches the generic string picker: a random info ID from the list, or
        // string.Empty when the list is missing or empty.
        var returnData = GetReturnData();
        var infoIDList = GetArgObjectValue<List<string>>(function, 0, context);
        if (infoIDList != null && infoIDList.Count > 0)
        {
            returnData.ObjectValue = infoIDList.GetRandomValue();
        }
        else
        {
            returnData.ObjectValue = string.Empty;
        }
        return returnData;
    }

    /// <summary>
    /// 从物品实例id列表中随机返回一个物品实例id(Custom 19501)
    /// </summary>
    /// <param name="function"></param>
    /// <param name="context"></param>
    /// <returns></returns>
    private FunctionReturnData GetRandomItemDataFromList(CustomFunction function, Context context)
    {
        // Item instance IDs are ints here. -1 is returned when the list is missing or empty, so
        // callers can distinguish "no pick" from a real ID.
        var returnData = GetReturnData();
        var idlist = GetArgObjectValue<List<int>>(function, 0, context);
        if (idlist != null && idlist.Count > 0)
        {
            returnData.IntValue = idlist.GetRandomValue();
        }
        else
        {
            returnData.IntValue = -1;
        }
        return returnData;
    }

    /// <summary>
    /// 从词缀id列表中随机返回一个词缀信息ID(Custom 19510)
    /// </summary>
    /// <param name="function"></param>
    /// <param name="context"></param>
    /// <returns></returns>
    private FunctionReturnData GetRandomModifierInfoFromList(CustomFunction function, Context context)
    {
        // A missing or empty modifier info ID list gives string.Empty.
        var returnData = GetReturnData();
        var infoIDList = GetArgObjectValue<List<string>>(function, 0, context);
        if (infoIDList != null && infoIDList.Count > 0)
        {
            returnData.ObjectValue = infoIDList.GetRandomValue();
        }
        else
        {
            returnData.ObjectValue = string.Empty;
        }
        return returnData;
    }

    /// <summary>
    /// 从词缀id列表中随机返回一个实例ID(Custom 19506)
    /// </summary>
    /// <param name="function"></param>
    /// <param name="context"></param>
    /// <returns></returns>
    private FunctionReturnData GetRandomModifierFromList(CustomFunction function, Context context)
    {
        // Modifier instance IDs are ints. As with item instances, -1 marks a missing or empty
        // list.
        var returnData = GetReturnData();
        var idlist = GetArgObjectValue<List<int>>(function, 0, context);
        if (idlist != null && idlist.Count > 0)
        {
            returnData.IntValue = idlist.GetRandomValue();
        }
        else
        {
            returnData.IntValue = -1;
        }
        return returnData;
    }

    /// <summary>
    /// 从实例ID列表中随机返回一个区域实体ID(CustomFunction 2101)
    /// </summary>
    /// <param name="function"></param>
    /// <param name="context"></param>
    /// <returns></returns>
    private FunctionReturnData GetRandomMapEntityFromList(CustomFunction function, Context context)
    {
        // Map entity IDs are strings, and string.Empty marks that nothing was picked.
        var returnData = GetReturnData();
        var idList = GetArgObjectValue<List<string>>(function, 0, context);
        if (idList != null && idList.Count > 0)
        {
            returnData.ObjectValue = idList.GetRandomValue();
        }
        else
        {
            returnData.ObjectValue = string.Empty;
        }
        return returnData;
    }

    /// <summary>
    /// 从ID列表中随机选取角色ID(CustomFunction 新增019192)
    /// </summary>
    /// <param name="function"></param>
    /// <param name="context"></param>
    /// <returns></returns>
    private FunctionReturnData GetRandomCharacterEntityFromList(CustomFunction function, Context context)
    {
        // This picks from a string ID list and returns string.Empty on an empty list.
        // GetRandomCharacterFromList below instead works on int IDs and returns -1.
        var returnData = GetReturnData();
        var idList = GetArgObjectValue<List<string>>(function, 0, context);
        if (idList != null && idList.Count > 0)
        {
            returnData.ObjectValue = idList.GetRandomValue();
        }
        else
        {
            returnData.ObjectValue = string.Empty;
        }
        return returnData;
    }

    /// <summary>
    /// 从无惧列表中随机返回一个无惧(CustomFunction 906)
    /// </summary>
    /// <param name="function"></param>
    /// <param name="context"></param>
    /// <returns></returns>
    private FunctionReturnData GetRandomMartialIDFromList(CustomFunction function, Context context)
    {
        // A missing or empty martial ID list yields string.Empty.
        var returnData = GetReturnData();
        var infoIDList = GetArgObjectValue<List<string>>(function, 0, context);
        if (infoIDList != null && infoIDList.Count > 0)
        {
            returnData.ObjectValue = infoIDList.GetRandomValue();
        }
        else
        {
            returnData.ObjectValue = string.Empty;
        }
        return returnData;
    }

    /// <summary>
    /// 从身法列表中随机返回一个身法(CustomFunction 872)
    /// </summary>
    /// <param name="function"></param>
    /// <param name="context"></param>
    /// <returns></returns>
    private FunctionReturnData GetRandomMoveFromList(CustomFunction function, Context context)
    {
        // A missing or empty move list yields string.Empty.
        var returnData = GetReturnData();
        var infoIDList = GetArgObjectValue<List<string>>(function, 0, context);
        if (infoIDList != null && infoIDList.Count > 0)
        {
            returnData.ObjectValue = infoIDList.GetRandomValue();
        }
        else
        {
            returnData.ObjectValue = string.Empty;
        }
        return returnData;
    }

    /// <summary>
    /// 从技艺列表中随机返回一个技艺(CustomFunction 995)
    /// </summary>
    /// <param name="function"></param>
    /// <param name="context"></param>
    /// <returns></returns>
    private FunctionReturnData GetRandomKnowledgeIDFromList(CustomFunction function, Context context)
    {
        // A missing or empty knowledge list yields string.Empty.
        var returnData = GetReturnData();
        var infoIDList = GetArgObjectValue<List<string>>(function, 0, context);
        if (infoIDList != null && infoIDList.Count > 0)
        {
            returnData.ObjectValue = infoIDList.GetRandomValue();
        }
        else
        {
            returnData.ObjectValue = string.Empty;
        }
        return returnData;
    }

    /// <summary>
    /// 从字符串集合中随机返回一个势力ID(CustomFunction 新增019157)
    /// </summary>
    /// <param name="function"></param>
    /// <param name="context"></param>
    /// <returns></returns>
    private FunctionReturnData GetRandomAllianceFromList(CustomFunction function, Context context)
    {
        // A missing or empty alliance ID list yields string.Empty.
        var returnData = GetReturnData();
        var allianceIDList = GetArgObjectValue<List<string>>(function, 0, context);
        if (allianceIDList != null && allianceIDList.Count > 0)
        {
            returnData.ObjectValue = allianceIDList.GetRandomValue();
        }
        else
        {
            returnData.ObjectValue = string.Empty;
        }
        return returnData;
    }

    /// <summary>
    /// 从角色ID列表中随机取角色ID(CustomFunction 新增 019191)
    /// </summary>
    /// <param name="function"></param>
    /// <param name="context"></param>
    /// <returns></returns>
    private FunctionReturnData GetRandomCharacterFromList(CustomFunction function, Context context)
    {
        // The evaluated argument's own result object is reused as the return value instead of a
        // fresh one from GetReturnData. Its ObjectValue still refers to the input list, while
        // IntValue receives the picked ID.
        var returnData = function.GetArg(0).GetValue(context);
        // The pattern match also rejects a value that is not a List<int>, for example a
        // List<string>. Such a value gets the same -1 as a null or empty list.
        if (returnData.ObjectValue is List<int> idList && idList.Count > 0)
        {
            returnData.IntValue = idList.GetRandomValue();
        }
        else
        {
            returnData.IntValue = -1;
        }
        return returnData;
    }

    /// <summary>
    /// 从CellIndex列表中随机取值(CustomFunction 新增 19293)
    /// </summary>
    /// <param name="function"></param>
    /// <param name="context"></param>
    /// <returns></returns>
    private FunctionReturnData GetRandomBattleGridCellFromList(CustomFunction function, Context context)
    {
        // The argument result is reused here, as in the character picker. When the value is
        // missing, is not a List<int>, or is empty, IntValue is set to 1024 instead of a picked
        // cell index.
        var returnData = function.GetArg(0).GetValue(context);
        if (returnData.ObjectValue is List<int> cellIndexList && cellIndexList.Count > 0)
        {
            returnData.IntValue = cellIndexList.GetRandomValue();
        }
        else
        {
            returnData.IntValue = 1024;
        }
        return returnData;
    }

    /// <summary>
    /// 从列表中随机取区域信息(CustomFunction 新增 21012)
    /// </summary>
    /// <param name="function"></param>
    /// <param name="context"></param>
    /// <returns></returns>
    private FunctionReturnData GetRandomMapRegionFromList(CustomFunction function, Context context)
    {
        // Here ObjectValue is overwritten, so the returned object no longer refers to the input
        // list. It holds either the picked region string or string.Empty.
        var returnData = function.GetArg(0).GetValue(context);
        if (returnData.ObjectValue is List<string> mapList && mapList.Count > 0)
        {
            returnData.ObjectValue = mapList.GetRandomValue();
        }
        else
        {
            returnData.ObjectValue = string.Empty;
        }
        return returnData;
    }
    #endregion

    #region 列表
    /// <summary>
    /// 获取某张空间地图下所有区域列表(CustomFunction 21049)
    /// </summary>
    /// <param name="function"></param>
    /// <param name="context"></param>
    /// <returns></returns>
    private FunctionReturnData GetRegionListOfMap(CustomFunction function, Context context)
    {
        // Every entry is built with the form mapID/regionKey. Argument 0 supplies the map ID.
        var returnData = GetReturnData();
        var resultList = context.GetStringList();
        var mapID = GetArgObjectValue<string>(function, 0, context);
        // Region keys from the map data returned by TryGetMapData are added first. If that call
        // fails, nothing is added in this step.
        if (SingletonMonoBehaviour<MapModel>.Instance.TryGetMapData(mapID, out MapData mapData))
        {
            //以地图数据为主
            foreach (var kvPair in mapData.RegionDataDict)
            {
                // Example: map "M1" with region key "R3" gives "M1/R3", the same slash-separated
                // form that the region functions above accept.
                resultList.Add(Singleton<LocalizationManager>.Instance.Format("{0}/{1}", mapID, kvPair.Key));
            }
        }
        //加上未解锁的地图数据
        var mapInfo = SingletonMonoBehaviour<MapModel>.Instance.GetMapInfo(mapID);
        // Keys from the map info are appended next, skipping any key already taken from the map
        // data, so no region appears twice. Example: data keys R1, R2 and info keys R1, R2, R3
        // give three entries, with M1/R3 added after the data keys.
        if (mapInfo != null)
        {
            foreach (var kvPair in mapInfo.RegionDataDict)
            {
                // A null mapData means every key in the map info is added.
                if (mapData == null || !mapData.RegionDataDict.ContainsKey(kvPair.Key))
                {
                    resultList.Add(Singleton<LocalizationManager>.Instance.Format("{0}/{1}", mapID, kvPair.Key));
                }
            }
        }
        returnData.ObjectValue = resultList;
        return returnData;
    }

    /// <summary>
    /// 获取当前地图中存在地图标记的所有区域列表(CustomFunction 新增021122)
    /// </summary>
    /// <param name="function"></param>
    /// <param name="context"></param>
    /// <returns></returns>
    private FunctionReturnData GetMarkedRegionList(CustomFunction function, Context context)
    {
        var returnData = GetReturnData();
        var resultList = context.GetStringList();
        // Filling is delegated to MapModel.GetMarkedRregionList, which receives the list taken
        // from the context. No argument of the function is read.
        SingletonMonoBehaviour<MapModel>.Instance.GetMarkedRregionList(resultList);
        returnData.ObjectValue = resultList;
        return returnData;
    }

    /// <summary>
    /// 获取所有无惧id列表(CustomFunction 新增20011)
    /// </summary>
    /// <param name="function"></param>
    /// <param name="context"></param>
    /// <returns></returns>
    private FunctionReturnData GetAllMartialIDList(CustomFunction function, Context context)
    {
        var returnData = GetReturnData();
        var resultList = context.GetStringList();
        // Every key of the martial skill table is listed, with no filter.
        var martialSkillDict = SingletonMonoBehaviour<MartialSkillModel>.Instance.GetAllMartialSkillInfos();
        foreach (var martialSkillKV in martialSkillDict)
        {
            resultList.Add(martialSkillKV.Key);
        }
        returnData.ObjectValue = resultList;
        return returnData;
    }

    /// <summary>
    /// 获取所有接受的MOD的无惧id列表(CustomFunction 新增20009)
    /// </summary>
    /// <param name="function"></param>
    /// <param name="context"></param>
    /// <returns></returns>
    private FunctionReturnData GetAllModMartialIDList(CustomFunction function, Context context)
    {
        var returnData = GetReturnData();
        var resultList = context.GetStringList();
        var martialSkillDict = SingletonMonoBehaviour<MartialSkillModel>.Instance.GetAllMartialSkillInfos();
        foreach (var martialSkillKV in martialSkillDict)
        {
            // Only skills whose ModID equals the context's current mod ID are kept. When CurModID
            // is 0, this gives the same set as the system list below.
            if (martialSkillKV.Value.ModID == context.CurModID)
            {
                resultList.Add(martialSkillKV.Key);
            }
        }
        returnData.ObjectValue = resultList;
        return returnData;
    }

    /// <summary>
    /// 获取所有系统无惧id列表(CustomFunction 新增20010)
    /// </summary>
    /// <param name="function"></param>
    /// <param name="context"></param>
    /// <returns></returns>
    private FunctionReturnData GetAllSystemMartialIDList(CustomFunction function, Context context)
    {
        var returnData = GetReturnData();
        var resultList = context.GetStringList();
        var martialSkillDict = SingletonMonoBehaviour<MartialSkillModel>.Instance.GetAllMartialSkillInfos();
        foreach (var martialSkillKV in martialSkillDict)
        {
            // ModID 0 marks the entries kept here. This filter does not depend on the current mod.
            if (martialSkillKV.Value.ModID == 0ul)
            {
                resultList.Add(martialSkillKV.Key);
            }
        }
        returnData.ObjectValue = resultList;
        return returnData;
    }

    /// <summary>
    /// 获取所有已经实现的无惧id列表(CustomFunction 新增20026)
    /// </summary>
    /// <param name="function"></param>
    /// <param name="context"></param>
    /// <returns></returns>
    private FunctionReturnData GetAllAvailableMartialIDList(CustomFunction function, Context context)
    {
        var returnData = GetReturnData();
        var resultList = context.GetStringList();
        var martialSkillDict = SingletonMonoBehaviour<MartialSkillModel>.Instance.GetAllMartialSkillInfos();
        foreach (var martialSkillKV in martialSkillDict)
        {
            // Skills flagged Unavailable are skipped. All others are listed, whatever their mod.
            if (martialSkillKV.Value.Unavailable)
            {
                continue;
            }
            resultList.Add(martialSkillKV.Key);
        }
        returnData.ObjectValue = resultList;
        return returnData;
    }

    /// <summary>
    /// 获取所有已经实现并且接受MOD的无惧id列表(CustomFunction 新增20029)
    /// </summary>
    /// <param name="function"></param>
    /// <param name="context"></param>
    /// <returns></returns>
    private FunctionReturnData GetAllAvailableModMartialIDList(CustomFunction function, Context context)
    {
        var returnData = GetReturnData();
        var resultList = context.GetStringList();
        var martialSkillDict = SingletonMonoBehaviour<MartialSkillModel>.Instance.GetAllMartialSkillInfos();
        foreach (var martialSkillKV in martialSkillDict)
        {
            // Both filters apply together: an entry is listed only if its ModID equals CurModID
            // and it is not Unavailable.
            if (martialSkillKV.Value.ModID != context.CurModID || martialSkillKV.Value.Unavailable)
            {
                continue;
            }
            resultList.Add(martialSkillKV.Key);
        }
        returnData.ObjectValue = resultList;
        return returnData;
    }

    /// <summary>
    /// 获取所有已经实现的系统无惧id列表(CustomFunction 新增20030)
    /// </summary>
    /// <param name="function"></param>
    /// <param name="context"></param>
    /// <returns></returns>
    private FunctionReturnData GetAllAvailableSystemMartialIDList(CustomFunction function, Context context)
    {
        var returnData = GetReturnData();
        var resultList = context.GetStringList();
        var martialSkillDict = SingletonMonoBehaviour<MartialSkillModel>.Instance.GetAllMartialSkillInfos();
        foreach (var martialSkillKV in martialSkillDict)
        {
            // An entry is listed only if its ModID is 0 and it is not flagged Unavailable.
            if (martialSkillKV.Value.ModID != 0ul || martialSkillKV.Value.Unavailable)
            {
                continue;
            }
            resultList.Add(martialSkillKV.Key);
        }
        returnData.ObjectValue = resultList;
        return returnData;
    }

    /// <summary>
    /// 获取所有技艺id列表(CustomFunction 新增20012)
    /// </summary>
    /// <param name="function"></param>
    /// <param name="context"></param>
    /// <returns></returns>
    private FunctionReturnData GetAllKnoledgeIDList(CustomFunction function, Context context)
    {
        var returnData = GetReturnData();
        var resultList = context.GetStringList();
        // Every key of the knowledge table is listed, with no filter.
        var knoledgeSkillDict = SingletonMonoBehaviour<KnowledgeModel>.Instance.GetAllKnowledgeSkillInfos();
        foreach (var knoledgeSkillKV in knoledgeSkillDict)
        {
            resultList.Add(knoledgeSkillKV.Key);
        }
        returnData.ObjectValue = resultList;
        return returnData;
    }

    /// <summary>
    /// 获取所有物品ID(CustomFunction 新增20007)
    /// </summary>
    /// <param name="function"></param>
    /// <param name="context"></param>
    /// <returns></returns>
    private FunctionReturnData GetAllItemInfoIDList(CustomFunction function, Context context)
    {
        var returnData = GetReturnData();
        var resultList = context.GetStringList();
        // Every key of the item info map is listed, with no filter.
        var itemInfoDict = SingletonMonoBehaviour<ItemModel>.Instance.GetAllItemInfoMap();
        foreach (var kvPair in itemInfoDict)
        {
            resultList.Add(kvPair.Key);
        }
        returnData.ObjectValue = resultList;
        return returnData;
    }

    /// <summary>
    /// 获取所有势力列表(CustomFunction 新增020013)
    /// </summary>
    /// <param name="function"></param>
    /// <param name="context"></param>
    /// <returns></returns>
    private FunctionReturnData GetAllAllianceList(CustomFunction function, Context context)
    {
        var returnData = GetReturnData();
        var resultList = context.GetStringList();
        // Every key of the alliance info table is listed, with no filter.
        var allianceInfoDict = SingletonMonoBehaviour<AllianceModel>.Instance.GetAllAllianceInfo();
        foreach (var kvPair in allianceInfoDict)
        {
            resultList.Add(kvPair.Key);
        }
        returnData.ObjectValue = resultList;
        return returnData;
    }

    /// <summary>
    /// 获取所有MOD技艺id列表(CustomFunction 新增20021)
    /// </summary>
    /// <param name="function"></param>
    /// <param name="context"></param>
    /// <returns></returns>
    private FunctionReturnData GetAllModKnowledgeIDList(CustomFunction function, Context context)
    {
        var returnData = GetReturnData();
        var resultList = context.GetStringList();
        var knoledgeSkillDict = SingletonMonoBehaviour<KnowledgeModel>.Instance.GetAllKnowledgeSkillInfos();
        foreach (var knoledgeSkillKV in knoledgeSkillDict)
        {
            // Only knowledge entries whose ModID matches the current mod are kept. With CurModID
            // 0, this equals the system knowledge list.
            if (knoledgeSkillKV.Value.ModID == context.CurModID)
            {
                resultList.Add(knoledgeSkillKV.Key);
            }
        }
        returnData.ObjectValue = resultList;
        return returnData;
    }

    /// <summary>
    /// 获取所有MOD物品ID列表(CustomFunction 新增20024)
    /// </summary>
    /// <param name="function"></param>
    /// <param name="context"></param>
    /// <returns></returns>
    private FunctionReturnData GetAllModItemInfoIDList(CustomFunction function, Context context)
    {
        var returnData = GetReturnData();
        var resultList = context.GetStringList();
        var itemInfoDict = SingletonMonoBehaviour<ItemModel>.Instance.GetAllItemInfoMap();
        foreach (var kvPair in itemInfoDict)
        {
            // Only items whose ModID matches the current mod are kept.
            if (kvPair.Value.ModID == context.CurModID)
            {
                resultList.Add(kvPair.Key);
            }
        }
        returnData.ObjectValue = resultList;
        return returnData;
    }

    /// <summary>
    /// 获取所有MOD势力列表(CustomFunction 新增020017)
    /// </summary>
    /// <param name="function"></param>
    /// <param name="context"></param>
    /// <returns></returns>
    private FunctionReturnData GetAllModAllianceList(CustomFunction function, Context context)
    {
        var returnData = GetReturnData();
        var resultList = context.GetStringList();
        var allianceInfoDict = SingletonMonoBehaviour<AllianceModel>.Instance.GetAllAllianceInfo();
        foreach (var kvPair in allianceInfoDict)
        {
            // Only alliances whose ModID matches the current mod are kept.
            if (kvPair.Value.ModID == context.CurModID)
            {
                resultList.Add(kvPair.Key);
            }
        }
        returnData.ObjectValue = resultList;
        return returnData;
    }

    /// <summary>
    /// 获取所有系统技艺id列表(CustomFunction 新增20022)
    /// </summary>
    /// <param name="function"></param>
    /// <param name="context"></param>
    /// <returns></returns>
    private FunctionReturnData GetAllSystemKnowledgeIDList(CustomFunction function, Context context)
    {
        var returnData = GetReturnData();
        var resultList = context.GetStringList();
        var knoledgeSkillDict = SingletonMonoBehaviour<KnowledgeModel>.Instance.GetAllKnowledgeSkillInfos();
        foreach (var knoledgeSkillKV in knoledgeSkillDict)
        {
            // Only knowledge entries with ModID 0 are kept.
            if (knoledgeSkillKV.Value.ModID == 0ul)
            {
                resultList.Add(knoledgeSkillKV.Key);
            }
        }
        returnData.ObjectValue = resultList;
        return returnData;
    }

    /// <summary>
    /// 获取所有系统物品ID列表(CustomFunction 新增20023)
    /// </summary>
    /// <param name="function"></param>
    /// <param name="context"></param>
    /// <returns></returns>
    private FunctionReturnData GetAllSystemItemInfoIDList(CustomFunction function, Context context)
    {
        var returnData = GetReturnData();
        var resultList = context.GetStringList();
        var itemInfoDict = SingletonMonoBehaviour<ItemModel>.Instance.GetAllItemInfoMap();
        foreach (var kvPair in itemInfoDict)
        {
            // Only items with ModID 0 are kept.
            if (kvPair.Value.ModID == 0ul)
            {
                resultList.Add(kvPair.Key);
            }
        }
        returnData.ObjectValue = resultList;
        return returnData;
    }

    /// <summary>
    /// 获取所有系统势力列表(CustomFunction 新增020018)
    /// </summary>
    /// <param name="function"></param>
    /// <param name="context"></param>
    /// <returns></returns>
    private FunctionReturnData GetAllSystemAllianceList(CustomFunction function, Context context)
    {
        var returnData = GetReturnData();
        var resultList = context.GetStringList();
        var allianceInfoDict = SingletonMonoBehaviour<AllianceModel>.Instance.GetAllAllianceInfo();
        foreach (var kvPair in allianceInfoDict)
        {
            // Only alliances with ModID 0 are kept.
            if (kvPair.Value.ModID == 0ul)
            {
                resultList.Add(kvPair.Key);
            }
        }
        returnData.ObjectValue = resultList;
        return returnData;
    }

    /// <summary>
    /// 从BattleEntity列表中随机取值(CustomFunction 新增 021142)
    /// </summary>
    /// <param name="function"></param>
    /// <param name="context"></param>
    /// <returns></returns>
    private FunctionReturnData GetRandomBattleEntityFromList(CustomFunction function, Context context)
    {
        // Battle entities are held as a List<object>. One element is returned, or null when the
        // value is missing, of another type, or empty. The argument's result object is reused as
        // the return value.
        var returnData = function.GetArg(0).GetValue(context);
        if (returnData.ObjectValue is List<object> battleEntityList && battleEntityList.Count > 0)
        {
            returnData.ObjectValue = battleEntityList.GetRandomValue();
        }
        else
        {
            returnData.ObjectValue = null;
        }
        return returnData;
    }

    /// <summary>
    /// 获取某个角色列表的个数(CustomFunction 新增 019190)
    /// </summary>
    /// <param name="function"></param>
    /// <param name="context"></param>
    /// <returns></returns>
    private FunctionReturnData GetCharacterListAmount(CustomFunction function, Context context)
    {
        // Count functions of this shape reuse the argument's result object and write the count
        // into IntValue. A null value, or a list of a different element type, counts as 0.
        var returnData = function.GetArg(0).GetValue(context);
        var idList = returnData.ObjectValue as List<int>;
        returnData.IntValue = idList != null ? idList.Count : 0;
        return returnData;
    }

    /// <summary>
    /// This applies the same count logic to a List&lt;int&gt; of battle grid cells.
    /// </summary>
    private FunctionReturnData GetBattleGridCellListAmount(CustomFunction function, Context context)
    {
        var returnData = function.GetArg(0).GetValue(context);
        var idList = returnData.ObjectValue as List<int>;
        returnData.IntValue = idList != null ? idList.Count : 0;
        return returnData;
    }

    /// <summary>
    /// 获取某个Map区域列表的个数(CustomFunction 新增 21013)
    /// </summary>
    /// <param name="function"></param>
    /// <param name="context"></param>
    /// <returns></returns>
    private FunctionReturnData GetMapRegionListAmount(CustomFunction function, Context context)
    {
        // Region lists are List<string>. Any other value counts as 0.
        var returnData = function.GetArg(0).GetValue(context);
        var idList = returnData.ObjectValue as List<string>;
        returnData.IntValue = idList != null ? idList.Count : 0;
        return returnData;
    }

    /// <summary>
    /// 获取势力列表的个数(CustomFunction 新增19158)
    /// </summary>
    /// <param name="function"></param>
    /// <param name="context"></param>
    /// <returns></returns>
    private FunctionReturnData GetAllianceListAmount(CustomFunction function, Context context)
    {
        // Alliance ID lists are List<string>. Any other value counts as 0.
        var returnData = function.GetArg(0).GetValue(context);
        var allianceIDList = returnData.ObjectValue as List<string>;
        returnData.IntValue = allianceIDList != null ? allianceIDList.Count : 0;
        return returnData;
    }

    /// <summary>
    /// 获取词缀实例列表的个数(CustomFunction 新增19511)
    /// </summary>
    /// <param name="function"></param>
    /// <param name="context"></param>
    /// <returns></returns>
    private FunctionReturnData GetModifierListAmount(CustomFunction function, Context context)
    {
        // Modifier instance lists are List<int>. A List<string> of modifier info IDs here would
        // count as 0.
        var returnData = function.GetArg(0).GetValue(context);
        var idList = returnData.ObjectValue as List<int>;
        returnData.IntValue = idList != null ? idList.Count : 0;
        return returnData;
    }

    /// <summary>
    /// 获取物品实例列表的个数(CustomFunction 19508)
    /// </summary>
    /// <param name="function"></param>
    /// <param name="context"></param>
    /// <returns></returns>
    private FunctionReturnData GetItemInfoListAmount(CustomFunction function, Context context)
    {
        // Unlike the reuse pattern, this variant reads the list, recycles the argument's result,
        // and returns a fresh object from GetReturnData that carries only the count.
        var getArgValue = function.GetArg(0).GetValue(context);
        var infoIDList = getArgValue.ObjectValue as List<string>;
        RecycleReturnData(getArgValue);
        var returnData = GetReturnData();
        returnData.IntValue = infoIDList != null ? infoIDList.Count : 0;
        return returnData;
    }

    /// <summary>
    /// 获取物品镶嵌list(CustomFunction 810)
    /// </summary>
    /// <param name="function"></param>
    /// <param name="context"></param>
    /// <returns></returns>
    private FunctionReturnData GetEnchaseList(CustomFunction function, Context context)
    {
        FunctionReturnData returnData = GetReturnData();
        List<string> resultList = context.GetStringList();
        // Argument 0 is an item instance ID. A missing item, or one with a null EnchaseList,
        // yields an empty list.
        var item = SingletonMonoBehaviour<ItemModel>.Instance.GetItemDataByID(GetArgIntValue(function, 0, context));
        if (item?.EnchaseList != null)
        {
            // Entries are copied one by one into the list taken from the context, so the returned
            // list is a different object from the item's own EnchaseList.
            foreach (var modifierInfo in item.EnchaseList)
                resultList.Add(modifierInfo);
        }

        returnData.ObjectValue = resultList;
        return returnData;
    }

    /// <summary>
    /// 获取词缀信息列表的个数(CustomFunction 19515)
    /// </summary>
    /// <param name="function"></param>
    /// <param name="context"></param>
    /// <returns></returns>
    private FunctionReturnData GetModifierInfoListAmount(CustomFunction function, Context context)
    {
        // The count is taken from a List<string> of modifier info IDs, and a fresh result object
        // is returned.
        var getArgValue = function.GetArg(0).GetValue(context);
        var infoIDList = getArgValue.ObjectValue as List<string>;
        RecycleReturnData(getArgValue);
        var returnData = GetReturnData();
        returnData.IntValue = infoIDList != null ? infoIDList.Count : 0;
        return returnData;
    }

    /// <summary>
    /// 获取身法列表的个数(CustomFunction 新增19517)
    /// </summary>
    /// <param name="function"></param>
    /// <param name="context"></param>
    /// <returns></returns>
    private FunctionReturnData GetMoveListAmount(CustomFunction function, Context context)
    {
        // The count is taken from a List<string> of move IDs, and a fresh result object is
        // returned.
        var getArgValue = function.GetArg(0).GetValue(context);
        var infoIDList = getArgValue.ObjectValue as List<string>;
        RecycleReturnData(getArgValue);
        var returnData = GetReturnData();
        returnData.IntValue = infoIDList != null ? infoIDList.Count : 0;
        return returnData;
    }

    /// <summary>
    /// 获取无惧列表的个数(CustomFunction 新增20014)
    /// </summary>
    /// <param name="function"></param>
    /// <param name="context"></param>
    /// <returns></returns>
    private FunctionReturnData GetMartialListAmount(CustomFunction function, Context context)
    {
        // The count is taken from a List<string> of martial IDs, and a fresh result object is
        // returned.
        var getArgValue = function.GetArg(0).GetValue(context);
        var infoIDList = getArgValue.ObjectValue as List<string>;
        RecycleReturnData(getArgValue);
        var returnData = GetReturnData();
        returnData.IntValue = infoIDList != null ? infoIDList.Count : 0;
        return returnData;
    }

    /// <summary>
    /// 获取技艺列表的个数(CustomFunction 新增20015)
    /// </summary>
    /// <param name="function"></param>
    /// <param name="context"></param>
    /// <returns></returns>
    private FunctionReturnData GetKnowledgeListAmount(CustomFunction function, Context context)
    {
        // The count is taken from a List<string> of knowledge IDs, and a fresh result object is
        // returned.
        var getArgValue = function.GetArg(0).GetValue(context);
        var infoIDList = getArgValue.ObjectValue as List<string>;
        RecycleReturnData(getArgValue);
        var returnData = GetReturnData();
        returnData.IntValue = infoIDList != null ? infoIDList.Count : 0;
        return returnData;
    }

    /// <summary>
    /// 获取物品实例ID列表元素个数(CustomFunction 669)
    /// </summary>
    /// <param name="function"></param>
    /// <param name="context"></param>
    /// <returns></returns>
    private FunctionReturnData GetItemDataListAmount(CustomFunction function, Context context)
    {
        // Item instance lists are List<int>. Any other value counts as 0.
        var returnData = function.GetArg(0).GetValue(context);
        var idList = returnData.ObjectValue as List<int>;
        returnData.IntValue = idList != null ? idList.Count : 0;
        return returnData;
    }

    /// <summary>
    /// This counts a List&lt;int&gt; value argument and reuses that argument's result object for
    /// the return.
    /// </summary>
    private FunctionReturnData GetValueListAmount(CustomFunction function, Context context)
    {
        var returnData = function.GetArg(0).GetValue(context);
        var idList = returnData.ObjectValue as List<int>;
        returnData.IntValue = idList != null ? idList.Count : 0;
        return returnData;
    }

    /// <summary>
    /// This counts a List&lt;float&gt;. An int list passed here counts as 0, because the cast to
    /// List&lt;float&gt; fails.
    /// </summary>
    private FunctionReturnData GetFloatValueListAmount(CustomFunction function, Context context)
    {
        var returnData = function.GetArg(0).GetValue(context);
        var idList = returnData.ObjectValue as List<float>;
        returnData.IntValue = idList != null ? idList.Count : 0;
        return returnData;
    }

    /// <summary>
    /// This counts a List&lt;string&gt; argument. A null value or a list of another type gives 0.
    /// </summary>
    private FunctionReturnData GetStringListAmount(CustomFunction function, Context context)
    {
        var returnData = function.GetArg(0).GetValue(context);
        var idList = returnData.ObjectValue as List<string>;
        returnData.IntValue = idList != null ? idList.Count : 0;
        return returnData;
    }

    /// <summary>
    /// 获取战斗实体ID列表元素个数(CustomFunction 557)
    /// </summary>
    /// <param name="function"></param>
    /// <param name="context"></param>
    /// <returns></returns>
    private FunctionReturnData GetBattleEntityListAmount(CustomFunction function, Context context)
    {
        // Battle entity lists are List<object>, matching the random battle entity picker above.
        var returnData = function.GetArg(0).GetValue(context);
        var idList = returnData.ObjectValue as List<object>;
        returnData.IntValue = idList != null ? idList.Count : 0;
        return returnData;
    }

    /// <summary>
    /// 获取物品的词条数(CustomFunction 19323)
    /// </summary>
    /// <param name="function"></param>
    /// <param name="context"></param>
    /// <returns></returns>
    private FunctionReturnData GetItemRandomPropertyCount(CustomFunction function, Context context)
    {
        var returnData = GetReturnData();
        // Argument 0 is an item instance ID. For an unknown item, or a null RandomPropertyList,
        // IntValue stays as GetReturnData supplied it.
        var itemInstanceID = GetArgIntValue(function, 0, context);
        var itemData = SingletonMonoBehaviour<ItemModel>.Instance.GetItemDataByID(itemInstanceID);
        if (itemData?.RandomPropertyList != null)
        {
            returnData.IntValue = itemData.RandomPropertyList.Count;
        }
        return returnData;
    }

    /// <summary>
    /// 获取无惧的防御词条数量(CustomFunction 新增19514)
    /// </summary>
    /// <param name="function"></param>
    /// <param name="context"></param>
    /// <returns></returns>
    private FunctionReturnData GetMartialDefenceEffectCount(CustomFunction function, Context context)
    {
        var returnData = GetReturnData();
        // The martial skill is looked up by its info ID string. A missing skill, or a null
        // DefenceEffectList, leaves IntValue as GetReturnData supplied it.
        var martialInfoID = GetArgObjectValue<string>(function, 0, context);
        var martialInfo = SingletonMonoBehaviour<MartialSkillModel>.Instance.GetSkillInfoByID(martialInfoID);
        if (martialInfo?.DefenceEffectList != null)
        {
            returnData.IntValue = martialInfo.DefenceEffectList.Count;
        }
        return returnData;
    }
    #endregion
}
