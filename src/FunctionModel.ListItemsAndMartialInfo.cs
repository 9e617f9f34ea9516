/*
 * Script-callable functions that turn evaluated arguments into FunctionReturnData results: list
 * counts and bounds-checked index lookups, name and text lookups for martial skills, moves,
 * knowledge, maps and regions, property queries, filtered ID lists, and modifier queries. Each
 * method evaluates its arguments through CustomFunction.GetArg(i).GetValue(context) or through the
 * GetArgIntValue and GetArgObjectValue helpers. It then either writes into a result taken from
 * GetReturnData or reuses the first argument's result object as its return. Argument results that
 * are not returned go to RecycleReturnData once their value has been read. Lookups go through the
 * singleton models, and list-building methods fill a list taken from context.GetStringList().
 * Missing or out-of-range input mostly yields a fallback such as 0, -1, an empty string or an
 * empty list.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

public partial class FunctionModel : ModelBase<FunctionModel>, IModel
{
    #region Int Functions
    /// <summary>
    /// Returns the Count of the list held in argument 0, or 0 when that value is null or is not a
    /// List&lt;string&gt;; for example, a List&lt;int&gt; fails the as-cast and gives 0.
    /// </summary>
    private FunctionReturnData GetCharacterEntityListAmount(CustomFunction function, Context context)
    {
        var arg = function.GetArg(0).GetValue(context);
        var entityList = arg.ObjectValue as List<string>;
        // The list reference is taken out before the argument result is recycled, so only the
        // local reference is used afterwards.
        RecycleReturnData(arg);

        var obj = GetReturnData();
        obj.IntValue = entityList != null ? entityList.Count : 0;
        return obj;

    }
    /// <summary>
    /// Same counting rule as GetCharacterEntityListAmount: argument 0 must be a List&lt;string&gt;,
    /// otherwise the result is 0.
    /// </summary>
    private FunctionReturnData GetMapEntityListAmount(CustomFunction function, Context context)
    {
        var arg = function.GetArg(0).GetValue(context);
        var entityList = arg.ObjectValue as List<string>;
        RecycleReturnData(arg);

        var obj = GetReturnData();
        obj.IntValue = entityList != null ? entityList.Count : 0;
        return obj;

    }
    /// <summary>
    /// Reads the element at the index in argument 1 from the List&lt;int&gt; in argument 0 and
    /// returns it in the first argument's own result object, so only the index argument is
    /// recycled; a null list or an index outside 0..Count-1 gives -1.
    /// </summary>
    private FunctionReturnData GetCharacterFromListByIndex(CustomFunction function, Context context)
    {
        var arg = function.GetArg(0).GetValue(context);
        var chrList = arg.ObjectValue as List<int>;

        var arg1 = function.GetArg(1).GetValue(context);
        var index = arg1.IntValue;
        RecycleReturnData(arg1);

        // Both bounds are checked: with three elements, index 2 reads the last one, while 3 or -1
        // fall to the else branch.
        if (chrList != null && index >= 0 && chrList.Count > index)
        {
            // Only IntValue is overwritten; ObjectValue of this reused result still refers to the
            // list.
            arg.IntValue = chrList[index];
        }
        else
        {
            arg.IntValue = -1;
        }

        return arg;
    }
    /// <summary>
    /// Same lookup shape as GetCharacterFromListByIndex, but the fallback for a null list or bad
    /// index is 1024 rather than -1, so callers must test against that value.
    /// </summary>
    private FunctionReturnData GetBattleGridCellFromListByIndex(CustomFunction function, Context context)
    {
        var arg = function.GetArg(0).GetValue(context);
        var list = arg.ObjectValue as List<int>;

        var arg1 = function.GetArg(1).GetValue(context);
        var index = arg1.IntValue;
        RecycleReturnData(arg1);

        if (list != null && index >= 0 && list.Count > index)
        {
            arg.IntValue = list[index];
        }
        else
        {
            arg.IntValue = 1024;
        }

        return arg;
    }
    /// <summary>
    /// String-list variant that reuses the first argument's result, storing the element in
    /// ObjectValue, or an empty string when the list is null or the index is out of range.
    /// </summary>
    private FunctionReturnData GetMapRegionFromListByIndex(CustomFunction function, Context context)
    {
        var arg = function.GetArg(0).GetValue(context);
        var list = arg.ObjectValue as List<string>;

        var arg1 = function.GetArg(1).GetValue(context);
        var index = arg1.IntValue;
        RecycleReturnData(arg1);

        if (list != null && index >= 0 && list.Count > index)
        {
            arg.ObjectValue = list[index];
        }
        else
        {
            arg.ObjectValue = string.Empty;
        }

        return arg;
    }
    /// <summary>
    /// Int-list lookup with -1 as the out-of-range result, reusing argument 0's result object as
    /// the return.
    /// </summary>
    private FunctionReturnData GetModifierFromListByIndex(CustomFunction function, Context context)
    {
        var arg = function.GetArg(0).GetValue(context);
        var modList = arg.ObjectValue as List<int>;

        var arg1 = function.GetArg(1).GetValue(context);
        var index = arg1.IntValue;
        RecycleReturnData(arg1);

        if (modList != null && index >= 0 && modList.Count > index)
        {
            arg.IntValue = modList[index];
        }
        else
        {
            arg.IntValue = -1;
        }

        return arg;
    }
    /// <summary>
    /// Takes a fresh result from GetReturnData and reads both arguments through the GetArg helpers,
    /// returning the string at the index or an empty string.
    /// </summary>
    private FunctionReturnData GetMartialIDFromListByIndex(CustomFunction function, Context context)
    {
        var obj = GetReturnData();

        var martialIDList = GetArgObjectValue<List<string>>(function, 0, context);
        var index = GetArgIntValue(function, 1, context);

        // The null test comes first so Count is never read on a null list.
        if (martialIDList != null && index >= 0 && martialIDList.Count > index)
        {
            obj.ObjectValue = martialIDList[index];
        }
        else
        {
            obj.ObjectValue = string.Empty;
        }

        return obj;
    }
    /// <summary>
    /// Same rule as GetMartialIDFromListByIndex: the string at the index, or an empty string on a
    /// null list or bad index.
    /// </summary>
    private FunctionReturnData GetMoveFromListByIndex(CustomFunction function, Context context)
    {
        var obj = GetReturnData();

        var moveList = GetArgObjectValue<List<string>>(function, 0, context);
        var index = GetArgIntValue(function, 1, context);

        if (moveList != null && index >= 0 && moveList.Count > index)
        {
            obj.ObjectValue = moveList[index];
        }
        else
        {
            obj.ObjectValue = string.Empty;
        }

        return obj;
    }
    /// <summary>
    /// Same string-list lookup with an empty-string fallback.
    /// </summary>
    private FunctionReturnData GetKnowledgeIDFromListByIndex(CustomFunction function, Context context)
    {
        var obj = GetReturnData();

        var knowledgeIDList = GetArgObjectValue<List<string>>(function, 0, context);
        var index = GetArgIntValue(function, 1, context);

        if (knowledgeIDList != null && index >= 0 && knowledgeIDList.Count > index)
        {
            obj.ObjectValue = knowledgeIDList[index];
        }
        else
        {
            obj.ObjectValue = string.Empty;
        }

        return obj;
    }
    /// <summary>
    /// Same string-list lookup with an empty-string fallback.
    /// </summary>
    private FunctionReturnData GetAllianceFromListByIndex(CustomFunction function, Context context)
    {
        var obj = GetReturnData();

        var list = GetArgObjectValue<List<string>>(function, 0, context);
        var index = GetArgIntValue(function, 1, context);

        if (list != null && index >= 0 && list.Count > index)
        {
            obj.ObjectValue = list[index];
        }
        else
        {
            obj.ObjectValue = string.Empty;
        }

        return obj;
    }
    /// <summary>
    /// Unlike the other string lookups, this has no else branch: when the list is null or the index
    /// is out of range, ObjectValue is not assigned here and keeps whatever GetReturnData supplied.
    /// </summary>
    private FunctionReturnData GetCharacterEntityFromListByIndex(CustomFunction function, Context context)
    {
        var obj = GetReturnData();

        var arg = function.GetArg(0).GetValue(context);
        var chrEntityList = arg.ObjectValue as List<string>;
        RecycleReturnData(arg);

        // The arg variable is reused for the second argument after the first result has been
        // recycled.
        arg = function.GetArg(1).GetValue(context);
        var index = arg.IntValue;
        RecycleReturnData(arg);

        if (chrEntityList != null && index >= 0 && chrEntityList.Count > index)
        {
            obj.ObjectValue = chrEntityList[index];
        }

        return obj;
    }
    /// <summary>
    /// Same as GetCharacterEntityFromListByIndex, including the missing fallback assignment when
    /// the index is out of range.
    /// </summary>
    private FunctionReturnData GetMapEntityFromListByIndex(CustomFunction function, Context context)
    {
        var obj = GetReturnData();

        var arg = function.GetArg(0).GetValue(context);
        var mapEntityList = arg.ObjectValue as List<string>;
        RecycleReturnData(arg);

        arg = function.GetArg(1).GetValue(context);
        var index = arg.IntValue;
        RecycleReturnData(arg);

        if (mapEntityList != null && index >= 0 && mapEntityList.Count > index)
        {
            obj.ObjectValue = mapEntityList[index];
        }

        return obj;
    }
    /// <summary>
    /// String-list lookup that recycles both argument results and falls back to an empty string.
    /// </summary>
    private FunctionReturnData GetItemInfoFromListByIndex(CustomFunction function, Context context)
    {
        var obj = GetReturnData();

        var arg = function.GetArg(0).GetValue(context);
        var itemInfoList = arg.ObjectValue as List<string>;
        RecycleReturnData(arg);

        arg = function.GetArg(1).GetValue(context);
        var index = arg.IntValue;
        RecycleReturnData(arg);

        if (itemInfoList != null && index >= 0 && itemInfoList.Count > index)
        {
            obj.ObjectValue = itemInfoList[index];
        }
        else
        {
            obj.ObjectValue = string.Empty;
        }

        return obj;
    }
    /// <summary>
    /// String-list lookup that recycles both argument results and falls back to an empty string.
    /// </summary>
    private FunctionReturnData GetModifierInfoFromListByIndex(CustomFunction function, Context context)
    {
        var obj = GetReturnData();

        var arg = function.GetArg(0).GetValue(context);
        var modifierIDList = arg.ObjectValue as List<string>;
        RecycleReturnData(arg);

        arg = function.GetArg(1).GetValue(context);
        var index = arg.IntValue;
        RecycleReturnData(arg);

        if (modifierIDList != null && index >= 0 && modifierIDList.Count > index)
        {
            obj.ObjectValue = modifierIDList[index];
        }
        else
        {
            obj.ObjectValue = string.Empty;
        }

        return obj;
    }
    /// <summary>
    /// Int-list lookup that recycles both argument results and returns -1 on a null list or bad
    /// index.
    /// </summary>
    private FunctionReturnData GetItemDataFromListByIndex(CustomFunction function, Context context)
    {
        var arg = function.GetArg(0).GetValue(context);
        var itemDataList = arg.ObjectValue as List<int>;
        RecycleReturnData(arg);

        arg = function.GetArg(1).GetValue(context);
        var index = arg.IntValue;
        RecycleReturnData(arg);

        var obj = GetReturnData();
        if (itemDataList != null && index >= 0 && itemDataList.Count > index)
        {
            obj.IntValue = itemDataList[index];
        }
        else
        {
            obj.IntValue = -1;
        }

        return obj;
    }
    /// <summary>
    /// Generic int-list lookup whose fallback is 0, which a caller cannot tell apart from a stored
    /// 0.
    /// </summary>
    private FunctionReturnData GetValueFromListByIndex(CustomFunction function, Context context)
    {
        var arg = function.GetArg(0).GetValue(context);
        var arrayData = arg.ObjectValue as List<int>;
        RecycleReturnData(arg);

        arg = function.GetArg(1).GetValue(context);
        var index = arg.IntValue;
        RecycleReturnData(arg);

        var obj = GetReturnData();
        if (arrayData != null && index >= 0 && arrayData.Count > index)
        {
            obj.IntValue = arrayData[index];
        }
        else
        {
            obj.IntValue = 0;
        }

        return obj;
    }
    #endregion

    #region Float Functions
    /// <summary>
    /// Float variant of GetValueFromListByIndex; argument 0 must be a List&lt;float&gt;, and the
    /// fallback is 0.0f.
    /// </summary>
    private FunctionReturnData GetFloatValueFromListByIndex(CustomFunction function, Context context)
    {
        var arg = function.GetArg(0).GetValue(context);
        var arrayData = arg.ObjectValue as List<float>;
        RecycleReturnData(arg);

        arg = function.GetArg(1).GetValue(context);
        var index = arg.IntValue;
        RecycleReturnData(arg);

        var obj = GetReturnData();
        if (arrayData != null && index >= 0 && arrayData.Count > index)
        {
            obj.FloatValue = arrayData[index];
        }
        else
        {
            obj.FloatValue = 0.0f;
        }

        return obj;
    }
    #endregion

    #region String Functions
    /// <summary>
    /// Generic string-list lookup with an empty-string fallback.
    /// </summary>
    private FunctionReturnData GetStringValueFromListByIndex(CustomFunction function, Context context)
    {
        var arg = function.GetArg(0).GetValue(context);
        var arrayData = arg.ObjectValue as List<string>;
        RecycleReturnData(arg);

        arg = function.GetArg(1).GetValue(context);
        var index = arg.IntValue;
        RecycleReturnData(arg);

        var obj = GetReturnData();
        if (arrayData != null && index >= 0 && arrayData.Count > index)
        {
            obj.ObjectValue = arrayData[index];
        }
        else
        {
            obj.ObjectValue = string.Empty;
        }

        return obj;
    }

    /// <summary>
    /// 得到对应武学实例的ID
    /// </summary>
    private FunctionReturnData GetMartialID(CustomFunction function, Context context)
    {
        // Argument 0's result is reused as the return; its ObjectValue is replaced by the
        // instance's ID, or by an empty string when the value is not a MartialSkillData.
        var arg = function.GetArg(0).GetValue(context);
        var martialData = arg.ObjectValue as MartialSkillData;
        if (martialData != null)
        {
            arg.ObjectValue = martialData.ID;
        }
        else
        {
            arg.ObjectValue = string.Empty;
        }

        return arg;
    }

    /// <summary>
    /// Argument 0 is an item data ID; the item's InfoID leads to its ItemInfo, and that info's
    /// ContainMartial string field becomes the result.
    /// </summary>
    private FunctionReturnData GetMartialIDFromBook(CustomFunction function, Context context)
    {
        var obj = GetReturnData();

        var itemDataID = GetArgIntValue(function, 0, context);
        var itemData = ItemModel.Instance.GetItemDataByID(itemDataID);
        // The null-conditional passes a null InfoID when no item data exists; if no ItemInfo is
        // found, ObjectValue is not assigned here.
        if (ItemModel.Instance.TryGetItemInfo(itemData?.InfoID, out ItemInfo itemInfo))
        {
            // The bool returned by TryGetStringField is not checked, so the result is whatever the
            // out variable holds after the call.
            itemInfo.TryGetStringField(ItemInfoStringField.ContainMartial, out var martialInfoID);
            obj.ObjectValue = martialInfoID;
        }

        return obj;
    }

    /// <summary>
    /// Resolves the static skill info for a MartialSkillData instance and returns its name; the
    /// empty-string default stands when either the instance or its info is missing.
    /// </summary>
    private FunctionReturnData GetMartialName(CustomFunction function, Context context)
    {
        var obj = GetReturnData();
        obj.ObjectValue = string.Empty;

        var arg = function.GetArg(0).GetValue(context);
        var martialData = arg.ObjectValue as MartialSkillData;
        RecycleReturnData(arg);

        if (martialData != null)
        {
            var martialInfo = MartialSkillModel.Instance.GetSkillInfoByID(martialData.ID);
            if (martialInfo != null)
            {
                obj.ObjectValue = martialInfo.GetName();
            }
        }

        return obj;
    }

    /// <summary>
    /// Takes a martial info ID string directly instead of a MartialSkillData instance, returning
    /// the info's name or an empty string.
    /// </summary>
    private FunctionReturnData GetMartialInfoName(CustomFunction function, Context context)
    {
        var obj = GetReturnData();

        var martialInfoID = GetArgObjectValue<string>(function, 0, context);

        var martialInfo = MartialSkillModel.Instance.GetSkillInfoByID(martialInfoID);
        if (martialInfo != null)
        {
            obj.ObjectValue = martialInfo.GetName();
        }
        else
        {
            obj.ObjectValue = string.Empty;
        }

        return obj;
    }

    /// <summary>
    /// Argument 0 is a key of the form "infoID/moveIndex"; for "X/2" the info X is looked up and
    /// GetMovesText(2, "Name") supplies the result.
    /// </summary>
    private FunctionReturnData GetMartialMoveName(CustomFunction function, Context context)
    {
        var obj = GetReturnData();

        var martialMoveID = GetArgObjectValue<string>(function, 0, context);
        if (!string.IsNullOrEmpty(martialMoveID))
        {
            var idArray = martialMoveID.Split('/');
            // Keys without exactly one slash are ignored and ObjectValue is not assigned here.
            if (idArray.Length == 2)
            {
                var martialInfoID = idArray[0];
                // The part after the slash goes through int.Parse, so it must be an integer
                // string.
                var moveIndex = int.Parse(idArray[1]);

                var martialInfo = MartialSkillModel.Instance.GetSkillInfoByID(martialInfoID);
                if (martialInfo != null)
                {
                    obj.ObjectValue = martialInfo.GetMovesText(moveIndex, "Name");
                }
            }
        }

        return obj;
    }

    /// <summary>
    /// Knowledge name lookup by info ID, giving an empty string when the ID is unknown.
    /// </summary>
    private FunctionReturnData GetKnowledgeInfoName(CustomFunction function, Context context)
    {
        var obj = GetReturnData();
        obj.ObjectValue = string.Empty;

        var knowledgeInfoID = GetArgObjectValue<string>(function, 0, context);

        var knowledgeInfo = KnowledgeModel.Instance.GetKnowledgeInfoByID(knowledgeInfoID);
        if (knowledgeInfo != null)
        {
            obj.ObjectValue = knowledgeInfo.GetName();
        }

        return obj;
    }
    /// <summary>
    /// Looks up the accumulate point info by ID in PointStoreModel and returns its name, or an
    /// empty string.
    /// </summary>
    private FunctionReturnData GetAccumulatePointName(CustomFunction function, Context context)
    {
        var obj = GetReturnData();
        obj.ObjectValue = string.Empty;

        var accumulatePointId = GetArgObjectValue<string>(function, 0, context);
        var accumulatePointInfo = PointStoreModel.Instance.GetAccumulatePointInfo(accumulatePointId);
        if (accumulatePointInfo != null)
        {
            obj.ObjectValue = accumulatePointInfo.GetName();
        }

        return obj;
    }

    /// <summary>
    /// 得到对应地图的名称
    /// </summary>
    /// <param name="function"></param>
    /// <param name="context"></param>
    /// <returns></returns>
    private FunctionReturnData GetMapName(CustomFunction function, Context context)
    {
        // The map ID is read before its argument result is recycled; an unknown map gives an empty
        // string.
        var arg = function.GetArg(0).GetValue(context);
        var mapID = arg.ObjectValue as string;
        RecycleReturnData(arg);

        var obj = GetReturnData();
        var mapInfo = MapModel.Instance.GetMapInfo(mapID);
        if (mapInfo != null)
        {
            obj.ObjectValue = mapInfo.GetName();
        }
        else
        {
            obj.ObjectValue = string.Empty;
        }

        return obj;
    }

    /// <summary>
    /// 获取一个地图格的名字。区域ID格式为,"MapID/RegionID"。
    /// </summary>
    private FunctionReturnData GetMapRegionName(CustomFunction function, Context context)
    {
        var arg = function.GetArg(0).GetValue(context);
        var mapRegionID = arg.ObjectValue as string;
        RecycleReturnData(arg);

        var obj = GetReturnData();
        obj.ObjectValue = string.Empty;

        // When the ID cannot be split into map and region parts, the empty default is returned.
        if (TrySplitMapRegion(mapRegionID, out var mapID, out var regionID))
        {
            var mapInfo = MapModel.Instance.GetMapInfo(mapID);
            var regionInfo = MapModel.Instance.GetRegionInfo(mapID, regionID);
            // Both the map and the region must resolve; the text is the map name directly followed
            // by the region name through the "{0}{1}" format, with no separator.
            if (mapInfo != null && regionInfo != null)
            {
                obj.ObjectValue = LocalizationManager.Instance.Format("{0}{1}", mapInfo.GetName(), regionInfo.GetName()); // MapName RegionName
            }
        }

        return obj;
    }

    /// <summary>
    /// 获取一个地图格的描述文本。区域ID格式为,"MapID/RegionID"。
    /// </summary>
    private FunctionReturnData GetMapRegionDesc(CustomFunction function, Context context)
    {
        var arg = function.GetArg(0).GetValue(context);
        var mapRegionID = arg.ObjectValue as string;
        RecycleReturnData(arg);

        var obj = GetReturnData();
        obj.ObjectValue = string.Empty;

        // Uses the same split and existence checks as GetMapRegionName, though only the region's
        // description ends up in the result.
        if (TrySplitMapRegion(mapRegionID, out var mapID, out var regionID))
        {
            var mapInfo = MapModel.Instance.GetMapInfo(mapID);
            var regionInfo = MapModel.Instance.GetRegionInfo(mapID, regionID);
            if (mapInfo != null && regionInfo != null)
            {
                obj.ObjectValue = regionInfo.GetDesc();
            }
        }

        return obj;
    }
    /// <summary>
    /// Returns the note of a map mark at the given map/region position, or an empty string when no
    /// mark exists or its note is empty.
    /// </summary>
    private FunctionReturnData GetRegionNote(CustomFunction function, Context context)
    {
        var arg = function.GetArg(0).GetValue(context);
        var mapRegionID = arg.ObjectValue as string;
        RecycleReturnData(arg);

        var obj = GetReturnData();
        obj.ObjectValue = string.Empty;

        if (TrySplitMapRegion(mapRegionID, out var mapID, out var regionID))
        {
            //在地图上查找该位置对应的标记点
            if (MapModel.Instance.TryGetMapMark(mapID, regionID, out var mapMark))
            {
                if (!string.IsNullOrEmpty(mapMark.Note))
                {
                    obj.ObjectValue = mapMark.Note;
                }
            }
        }

        return obj;
    }

    #endregion

    #region Bool Functions
    /// <summary>
    /// Argument 0's result is reused as the return; argument 1 is only evaluated when argument 0
    /// holds a MartialSkillData.
    /// </summary>
    private FunctionReturnData GetMartialProperty(CustomFunction function, Context context)
    {
        var arg = function.GetArg(0).GetValue(context);
        var martialData = arg.ObjectValue as MartialSkillData;
        if (martialData != null)
        {
            var propArg = function.GetArg(1).GetValue(context);
            var propIndex = propArg.IntValue;
            RecycleReturnData(propArg);

            // Level comes from the instance's Lvl rather than from the static skill info, so it is
            // answered before the info lookup.
            if (propIndex == (int)MartialProperty.Level)
            {
                arg.IntValue = martialData.Lvl;
                return arg;
            }

            // Every other property index is delegated to the skill info's GetProperty, giving 0 if
            // the info is missing.
            var martialInfo = MartialSkillModel.Instance.GetSkillInfoByID(martialData.ID);
            arg.IntValue = martialInfo != null ? martialInfo.GetProperty(propIndex) : 0;
        }
        else
        {
            arg.IntValue = 0;
        }

        return arg;
    }

    /// <summary>
    /// Arguments are a martial info ID, a skill type and a counter type; the result is a counter
    /// distance of the first normal move listed for that skill type.
    /// </summary>
    private FunctionReturnData GetMartialCounterDistance(CustomFunction function, Context context)
    {
        var obj = GetReturnData();

        var martialInfoID = GetArgObjectValue<string>(function, 0, context);
        var martialInfo = MartialSkillModel.Instance.GetSkillInfoByID(martialInfoID);
        if (martialInfo != null)
        {
            var skillType = GetArgIntValue(function, 1, context);
            var skillTypeInfo = MartialSkillModel.Instance.GetSkillTypeInfo(skillType);
            // Only attack skill types are handled; for other types IntValue is left untouched and
            // argument 2 is never evaluated.
            if (skillTypeInfo.IsAttackType)
            {
                var counterType = GetArgIntValue(function, 2, context);
                //基于武学名称查询MoveInfo，需要从普通招式列表里面找
                if (martialInfo.NormalMovesListMap != null
                    && martialInfo.NormalMovesListMap.TryGetValue(skillType, out var moveIndexArray)
                    && moveIndexArray.Count > 0)
                {
                    var moveInfo = martialInfo.GetMoveInfo(moveIndexArray[0]);
                    if (moveInfo != null)
                    {
                        // Counter type 0 selects CounterDistanceMin and 1 selects
                        // CounterDistanceMax; any other value leaves IntValue unassigned here.
                        switch (counterType)
                        {
                            case 0:
                                {
                                    obj.IntValue = moveInfo.GetProperty(MartialMoveProperty.CounterDistanceMin);
                                }
                                break;
                            case 1:
                                {
                                    obj.IntValue = moveInfo.GetProperty(MartialMoveProperty.CounterDistanceMax);
                                }
                                break;
                        }

                    }
                }
            }

        }

        return obj;
    }

    /// <summary>
    /// Reads a BattleEntity from argument 0 and a "martialID/moveID" key from argument 1, and
    /// returns the entity's GetMartialMoveCDTime value for that move.
    /// </summary>
    private FunctionReturnData GetMoveCooldown(CustomFunction function, Context context)
    {
        var obj = GetReturnData();

        var chrEntity = GetArgObjectValue<BattleEntity>(function, 0, context);
        if (chrEntity == null)
        {
            // Each early return hands back the fresh result without setting IntValue.
            return obj;
        }

        string movesIndex = GetArgObjectValue<string>(function, 1, context);
        if (string.IsNullOrEmpty(movesIndex))
        {
            return obj;
        }

        var arr = movesIndex.Split('/');
        if (arr.Length == 2)
        {
            var martialID = arr[0];
            var moveInfoIDstr = arr[1];
            // The move part must parse as an integer; for "X/3" the call is
            // GetMartialMoveCDTime("X", 3).
            var moveInfoID = int.Parse(moveInfoIDstr);
            obj.IntValue = chrEntity.GetMartialMoveCDTime(martialID, moveInfoID);
        }

        return obj;

    }

    /// <summary>
    /// Returns the Grade of the martial info named by argument 0; IntValue is not set when the ID
    /// is unknown.
    /// </summary>
    private FunctionReturnData GetMartialInfoGrade(CustomFunction function, Context context)
    {
        var obj = GetReturnData();

        var martialInfoID = GetArgObjectValue<string>(function, 0, context);
        var martialInfo = MartialSkillModel.Instance.GetSkillInfoByID(martialInfoID);
        if (martialInfo != null)
        {
            obj.IntValue = martialInfo.Grade;
        }

        return obj;
    }
    /// <summary>
    /// Splits an "infoID/moveID" key, finds the move through MartialSkillModel.GetMoves, and
    /// returns the property whose index is argument 1.
    /// </summary>
    private FunctionReturnData GetMoveProperty(CustomFunction function, Context context)
    {
        var key = GetArgObjectValue<string>(function, 0, context);
        var obj = GetReturnData();
        if (!string.IsNullOrEmpty(key))
        {
            var strArray = key.Split('/');
            if (strArray.Length == 2)
            {
                var martialInfoID = strArray[0];
                var martialMoveInfoIDStr = strArray[1];
                var martialMoveInfoID = int.Parse(martialMoveInfoIDStr);
                var moveInfo = MartialSkillModel.Instance.GetMoves(martialInfoID, martialMoveInfoID);
                if (moveInfo != null)
                {
                    // The property index argument is evaluated only after the move has been found.
                    var moveIndexArg = GetArgIntValue(function, 1, context);
                    obj.IntValue = moveInfo.GetProperty(moveIndexArg);
                }
            }
        }
        return obj;
    }
    /// <summary>
    /// Same key parsing as GetMoveProperty, but returns the move's SkillType.
    /// </summary>
    private FunctionReturnData GetMoveMartialType(CustomFunction function, Context context)
    {
        var key = GetArgObjectValue<string>(function, 0, context);
        var obj = GetReturnData();
        if (!string.IsNullOrEmpty(key))
        {
            var strArray = key.Split('/');
            if (strArray.Length == 2)
            {
                var martialInfoID = strArray[0];
                var martialMoveInfoIDStr = strArray[1];
                var martialMoveInfoID = int.Parse(martialMoveInfoIDStr);
                var moveInfo = MartialSkillModel.Instance.GetMoves(martialInfoID, martialMoveInfoID);
                if (moveInfo != null)
                {
                    obj.IntValue = moveInfo.SkillType;
                }
            }
        }
        return obj;
    }

    /// <summary>
    /// Looks up a character by the ID in argument 0 and returns GetMartialSkillByType(type, true)
    /// as ObjectValue for the type in argument 1; a missing character leaves the result unset and
    /// argument 1 unevaluated.
    /// </summary>
    private FunctionReturnData GetSpecificTypeMartial(CustomFunction function, Context context)
    {
        var obj = GetReturnData();

        var characterID = GetArgIntValue(function, 0, context);
        var character = CharacterModel.Instance.GetChrByID(characterID);
        if (character == null)
        {
            return obj;
        }

        var typeArg = GetArgIntValue(function, 1, context);
        obj.ObjectValue = character.GetMartialSkillByType(typeArg, true);

        return obj;

    }
    /// <summary>
    /// Same flow as GetSpecificTypeMartial, but asks the character for GetSecondMartialSkillByType.
    /// </summary>
    private FunctionReturnData GetSpecificTypeSecondMartial(CustomFunction function, Context context)
    {
        var obj = GetReturnData();

        var characterID = GetArgIntValue(function, 0, context);
        var character = CharacterModel.Instance.GetChrByID(characterID);
        if (character == null)
        {
            return obj;
        }

        var typeArg = GetArgIntValue(function, 1, context);

        obj.ObjectValue = character.GetSecondMartialSkillByType(typeArg);

        return obj;

    }

    /// <summary>
    /// Collects the keys of the character's MartialSkills into a list from context.GetStringList();
    /// the list is returned even when the character or its map is missing, with nothing added.
    /// </summary>
    private FunctionReturnData GetCharacterAllMartialIDList(CustomFunction function, Context context)
    {
        var obj = GetReturnData();

        var martialIDList = context.GetStringList();

        var character = CharacterModel.Instance.GetChrByID(GetArgIntValue(function, 0, context));
        if (character != null && character.MartialSkills != null)
        {
            foreach (var martialPair in character.MartialSkills)
            {
                martialIDList.Add(martialPair.Key);
            }
        }

        obj.ObjectValue = martialIDList;
        return obj;
    }

    /// <summary>
    /// Builds one list of the martial IDs held as values in EquipMartials followed by
    /// SecondEquipMartials, skipping IDs that have no skill info.
    /// </summary>
    private FunctionReturnData GetCharacterAllEquipedMartialIDList(CustomFunction function, Context context)
    {
        var obj = GetReturnData();

        var martialIDList = context.GetStringList();
        var character = CharacterModel.Instance.GetChrByID(GetArgIntValue(function, 0, context));
        if (character != null)
        {
            if (character.EquipMartials != null)
            {
                foreach (var pair in character.EquipMartials)
                {
                    var martialInfo = MartialSkillModel.Instance.GetSkillInfoByID(pair.Value);
                    if (martialInfo == null)
                        continue;

                    // The Contains check keeps each ID once: if both maps hold "A", it appears
                    // only at its first position from EquipMartials.
                    if (!martialIDList.Contains(pair.Value))
                    {
                        martialIDList.Add(pair.Value);
                    }
                }
            }
            if (character.SecondEquipMartials != null)
            {
                foreach (var pair in character.SecondEquipMartials)
                {
                    var martialInfo = MartialSkillModel.Instance.GetSkillInfoByID(pair.Value);
                    if (martialInfo == null)
                        continue;


                    if (!martialIDList.Contains(pair.Value))
                    {
                        martialIDList.Add(pair.Value);
                    }
                }
            }

        }

        obj.ObjectValue = martialIDList;
        return obj;
    }

    /// <summary>
    /// Gathers modifier info IDs whose Catalog equals argument 0 and whose ModID matches the
    /// context's CurModID; a null or empty catalog gives an empty list.
    /// </summary>
    private FunctionReturnData GetModifierInfoListByCatalog(CustomFunction function, Context context)
    {
        var obj = GetReturnData();

        var modifierInfoIdList = context.GetStringList();

        var catalog = GetArgObjectValue<string>(function, 0, context);
        if (!string.IsNullOrEmpty(catalog))
        {
            var modifierInfoMap = ModifierModel.Instance.ModifierInfoMap;
            foreach (var pair in modifierInfoMap)
            {
                if (pair.Value.ModID == context.CurModID && pair.Value.Catalog == catalog)
                {
                    modifierInfoIdList.Add(pair.Key);
                }
            }
        }

        obj.ObjectValue = modifierInfoIdList;
        return obj;
    }
    /// <summary>
    /// Same scan as GetModifierInfoListByCatalog, but matching entries whose ModID is 0 instead of
    /// the current mod.
    /// </summary>
    private FunctionReturnData GetSystemModifierInfoListByCatalog(CustomFunction function, Context context)
    {
        var obj = GetReturnData();

        var modifierInfoIdList = context.GetStringList();

        var catalog = GetArgObjectValue<string>(function, 0, context);
        if (!string.IsNullOrEmpty(catalog))
        {
            var modifierInfoMap = ModifierModel.Instance.ModifierInfoMap;
            foreach (var pair in modifierInfoMap)
            {
                if (pair.Value.ModID == 0ul && pair.Value.Catalog == catalog)
                {
                    modifierInfoIdList.Add(pair.Key);
                }
            }
        }

        obj.ObjectValue = modifierInfoIdList;
        return obj;
    }
    /// <summary>
    /// Martial info counterpart of GetModifierInfoListByCatalog, scanning the map from
    /// GetAllMartialSkillInfos with the same mod and catalog test.
    /// </summary>
    private FunctionReturnData GetMartialInfoListByCatalog(CustomFunction function, Context context)
    {
        var obj = GetReturnData();

        var martialInfoIdList = context.GetStringList();

        var catalog = GetArgObjectValue<string>(function, 0, context);
        if (!string.IsNullOrEmpty(catalog))
        {
            var allMartialInfoMap = MartialSkillModel.Instance.GetAllMartialSkillInfos();
            foreach (var pair in allMartialInfoMap)
            {
                if (pair.Value.ModID == context.CurModID && pair.Value.Catalog == catalog)
                {
                    martialInfoIdList.Add(pair.Key);
                }
            }
        }

        obj.ObjectValue = martialInfoIdList;
        return obj;
    }
    /// <summary>
    /// Variant of GetMartialInfoListByCatalog that matches entries whose ModID is 0.
    /// </summary>
    private FunctionReturnData GetSystemMartialInfoListByCatalog(CustomFunction function, Context context)
    {
        var obj = GetReturnData();

        var martialInfoIdList = context.GetStringList();

        var catalog = GetArgObjectValue<string>(function, 0, context);
        if (!string.IsNullOrEmpty(catalog))
        {
            var allMartialInfoMap = MartialSkillModel.Instance.GetAllMartialSkillInfos();
            foreach (var pair in allMartialInfoMap)
            {
                if (pair.Value.ModID == 0ul && pair.Value.Catalog == catalog)
                {
                    martialInfoIdList.Add(pair.Key);
                }
            }
        }

        obj.ObjectValue = martialInfoIdList;
        return obj;
    }
    /// <summary>
    /// Takes no arguments; returns the keys of CollectedSkillMap in MartialSkillModel's user data.
    /// </summary>
    private FunctionReturnData GetCollectedMartialIDList(CustomFunction function, Context context)
    {
        var obj = GetReturnData();

        var martialInfoIdList = context.GetStringList();

        foreach (var pair in MartialSkillModel.Instance.mUserData.CollectedSkillMap)
        {
            martialInfoIdList.Add(pair.Key);
        }

        obj.ObjectValue = martialInfoIdList;
        return obj;
    }

    /// <summary>
    /// The catalog comes from argument 1 and the entity type from argument 0; the type is only
    /// evaluated when the catalog is non-empty.
    /// </summary>
    private FunctionReturnData GetEntityInfoListByCatalog(CustomFunction function, Context context)
    {
        var obj = GetReturnData();

        var entityInfoIdList = context.GetStringList();

        var catalog = GetArgObjectValue<string>(function, 1, context);
        if (!string.IsNullOrEmpty(catalog))
        {
            var entityType = (MapEntityType)GetArgIntValue(function, 0, context);
            var entitiInfoMap = MapEntityModel.Instance.GetALLMapEntityInfoMap();
            foreach (var pair in entitiInfoMap)
            {
                // An entry is kept only if its mod, type and catalog all match, tested in that
                // order.
                if (pair.Value.ModID != context.CurModID)
                    continue;

                if (pair.Value.Type != entityType)
                    continue;

                if (pair.Value.GetCatalog() == catalog)
                {
                    entityInfoIdList.Add(pair.Key);
                }

            }
        }

        obj.ObjectValue = entityInfoIdList;
        return obj;
    }
    /// <summary>
    /// Variant of GetEntityInfoListByCatalog that matches entries whose ModID is 0 rather than the
    /// context's current mod.
    /// </summary>
    private FunctionReturnData GetSystemEntityInfoListByCatalog(CustomFunction function, Context context)
    {
        var obj = GetReturnData();

        var entityInfoIdList = context.GetStringList();

        var catalog = GetArgObjectValue<string>(function, 1, context);
        if (!string.IsNullOrEmpty(catalog))
        {
            var entityType = (MapEntityType)GetArgIntValue(function, 0, context);
            var entitiInfoMap = MapEntityModel.Instance.GetALLMapEntityInfoMap();
            foreach (var pair in entitiInfoMap)
            {
                if (pair.Value.ModID != 0ul)
                    continue;

                if (pair.Value.Type != entityType)
                    continue;

                if (pair.Value.GetCatalog() == catalog)
                {
                    entityInfoIdList.Add(pair.Key);
                }
            }
        }

        obj.ObjectValue = entityInfoIdList;
        return obj;
    }

    /// <summary>
    /// Returns the keys of the character's KnowledgeSkills in a context-provided list, which stays
    /// empty when the character or its map is missing.
    /// </summary>
    private FunctionReturnData GetCharacterAllKnowledgeIDList(CustomFunction function, Context context)
    {
        var obj = GetReturnData();

        var characterID = GetArgIntValue(function, 0, context);

        var character = CharacterModel.Instance.GetChrByID(characterID);

        var knowledgeIDList = context.GetStringList();

        if (character != null && character.KnowledgeSkills != null)
        {
            foreach (var knowledgePair in character.KnowledgeSkills)
            {
                knowledgeIDList.Add(knowledgePair.Key);
            }
        }

        obj.ObjectValue = knowledgeIDList;

        return obj;
    }

    /// <summary>
    /// Returns the character's MartialSkillData for the info ID in argument 1 as ObjectValue;
    /// argument 1 is evaluated only when the character exists.
    /// </summary>
    private FunctionReturnData GetChrSpecificMartial(CustomFunction function, Context context)
    {
        var obj = GetReturnData();

        var characterID = GetArgIntValue(function, 0, context);
        Character character = CharacterModel.Instance.GetChrByID(characterID);
        if (character != null)
        {
            var infoID = GetArgObjectValue<string>(function, 1, context);
            obj.ObjectValue = character.GetMartialSkillDataByID(infoID);
        }

        return obj;
    }
    /// <summary>
    /// Both arguments are evaluated up front; the character ID is read from the first result before
    /// that result is reused as the return, and the equip-type result is recycled.
    /// </summary>
    private FunctionReturnData GetChrEquipment(CustomFunction function, Context context)
    {
        var charIDArg = function.GetArg(0).GetValue(context);
        var equipTypeArg = function.GetArg(1).GetValue(context);
        var character = CharacterModel.Instance.GetChrByID(charIDArg.IntValue);
        var equipType = equipTypeArg.IntValue;
        RecycleReturnData(equipTypeArg);

        // The result is the ID of the item equipped for that equip type, or -1 when the character
        // or the item is missing.
        if (character != null && character.TryGetEquipItem(equipType, out var itemData))
        {
            charIDArg.IntValue = itemData.ID;
        }
        else
        {
            charIDArg.IntValue = -1;
        }

        return charIDArg;
    }
    #endregion

    #region Modifier
    /// <summary>
    /// Returns the InfoID of the modifier with the ID in argument 0; the null-conditional yields
    /// null, not an empty string, when no modifier is found.
    /// </summary>
    private FunctionReturnData InfoIDOfModifier(CustomFunction function, Context context)
    {
        var modIDArg = function.GetArg(0).GetValue(context);
        var modifier = ModifierModel.Instance.GetModifier(modIDArg.IntValue);
        RecycleReturnData(modIDArg);

        var obj = GetReturnData();
        obj.ObjectValue = modifier?.InfoID;

        return obj;
    }

    /// <summary>
    /// 获取武学的被动ModifierInfo
    /// </summary>
    private FunctionReturnData GetMartialPassiveModifierInfoID(CustomFunction function, Context context)
    {
        // The empty string stays as the result for each failed step below.
        var obj = GetReturnData();
        obj.ObjectValue = string.Empty;

        var martialData = GetArgObjectValue<MartialSkillData>(function, 0, context);
        if (martialData == null)
        {
            return obj;
        }

        var martialInfo = MartialSkillModel.Instance.GetSkillInfoByID(martialData.ID);
        if (martialInfo == null)
        {
            return obj;
        }

        var passiveSkillIndex = GetArgIntValue(function, 1, context);

        // Only the first move index listed for this passive slot is used, and the modifier ID it
        // gives depends on the instance's Chokepoint value.
        if (martialInfo.PassiveMovesListMap.TryGetValue(passiveSkillIndex, out var passiveMoveIndexArray))
        {
            if (passiveMoveIndexArray.Count > 0)
            {
                var chokepoint = martialData.Chokepoint;
                var moveInfo = martialInfo.GetMoveInfo(passiveMoveIndexArray[0]);
                var modifierInfoID = moveInfo.GetPassiveModifierID(chokepoint);
                obj.ObjectValue = modifierInfoID;
            }
        }

        return obj;
    }
    /// <summary>
    /// Reuses argument 0's result: once the modifier has been looked up, Reset is called on it
    /// before IntValue is set to the modifier's Stack, or 0 if none exists.
    /// </summary>
    private FunctionReturnData ModifierStack(CustomFunction function, Context context)
    {
        var modArg = function.GetArg(0).GetValue(context);
        var modifier = ModifierModel.Instance.GetModifier(modArg.IntValue);

        modArg.Reset();
        if (modifier == null)
        {
            modArg.IntValue = 0;
        }
        else
        {
            modArg.IntValue = modifier.Stack;
        }

        return modArg;

    }
    #endregion
}
