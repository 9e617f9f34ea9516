/*
 * Implements trigger-script functions. Each one evaluates its arguments with
 * CustomFunction.GetArg(i).GetValue(context), acts on a shared target and returns null. Most of
 * them edit a caller-supplied List<int>, List<string> or List<float> in place: adding with a
 * Contains check, merging one list into another, removing by value or index, or clearing. A few
 * write to TriggerModel's global cache or trigger variables, and two change the description
 * override of a map region. Most evaluated FunctionReturnData holders are passed to
 * RecycleReturnData once the needed value has been copied out, and the same local then takes the
 * next argument.
 */
using System.Collections.Generic;
using System.Globalization;
using UnityEngine;

public partial class FunctionModel : ModelBase<FunctionModel>, IModel
{
    // 缓存全局单对象变量值
    // 第一个参数：value标签的字符串；value标签的类类型；int 标签的整数；bool 标签的布尔类型
    // 第二个参数：要存入缓存全局变量列表中当前的值
    FunctionReturnData CacheGlobalObj(CustomFunction function, Context context)
    {
        // The key comes from argument 0 through an `as string` cast, so a non-string value gives a
        // null key. The string is copied to a local before the holder is recycled and the local is
        // reused for argument 1.
        var fun = function.GetArg(0).GetValue(context);
        string key = fun.ObjectValue as string;
        RecycleReturnData(fun);
        fun = function.GetArg(1).GetValue(context);
        // The stored type follows the ReturnType of argument 1. For example, an Int result stores
        // fun.IntValue under key. Any return type other than Object, Int, Float or Bool falls
        // through the switch and caches nothing.
        switch (fun.ReturnType)
        {
            case FunctionReturnType.Object:
                // For Object results the reference itself is stored, so a list or other object
                // cached here is the same instance that argument 1 produced.
                TriggerModel.Instance.CacheObj(key, fun.ObjectValue);
                break;
            case FunctionReturnType.Int:
                TriggerModel.Instance.CacheObj(key, fun.IntValue);
                break;
            case FunctionReturnType.Float:
                TriggerModel.Instance.CacheObj(key, fun.FloatValue);
                break;
            case FunctionReturnType.Bool:
                TriggerModel.Instance.CacheObj(key, fun.BoolValue);
                break;
        }
        // Recycled only after the switch, because every case reads its value from fun.
        RecycleReturnData(fun);
        // The script function produces no value, so null is returned, as in every method of this
        // class.
        return null;
    }
    
    // 移除全局缓存变量
    // 第一个参数：value标签的字符串；value标签的类类型；int 标签的整数；bool 标签的布尔类型
    FunctionReturnData RemoveGlobalObj(CustomFunction function, Context context)
    {
        // Same key extraction as CacheGlobalObj. A non-string argument 0 passes a null key on to
        // RemoveCacheObj.
        var fun = function.GetArg(0).GetValue(context);
        string key = fun.ObjectValue as string;
        RecycleReturnData(fun);
        // The key is taken from the holder before recycling, so only the plain string reaches
        // TriggerModel.
        TriggerModel.Instance.RemoveCacheObj(key);
        return null;
    }
    
    // 设置触发器参数
    // 第一个参数key:value标签的字符串;default:"$"
    // 第二个参数vaule:value标签的字符串;int 标签的整数;float 标签的浮点值;true / false 标签的布尔类型；entity
    FunctionReturnData SetTriggerVariable(CustomFunction function, Context context)
    {
        var fun = function.GetArg(0).GetValue(context);
        string key = fun.ObjectValue as string;
        RecycleReturnData(fun);
        // Unlike CacheGlobalObj, no type switch happens here: the whole holder is handed to
        // SetVariableValue and recycled only after that call returns.
        fun = function.GetArg(1).GetValue(context);
        TriggerModel.Instance.SetVariableValue(key, fun);
        RecycleReturnData(fun);
        return null;
    }

    // 设置人物触发器参数
    // 第一个参数key:value标签的字符串;default:"$"
    // 第二个参数vaule:value标签的字符串;int 标签的整数;float 标签的浮点值;true / false 标签的布尔类型；entity
    // 第三个参数id:任意的一个人物ID
    FunctionReturnData SetTriggerVariableForCharacter(CustomFunction function, Context context)
    {
        // Arguments are evaluated in the order 0, 2, 1. The name and the id come through the
        // GetArg helpers, then the value holder is evaluated last, used for the single
        // SetVariableValue call and recycled right after.
        string variableName = GetArgObjectValue<string>(function, 0, context);
        int charId = GetArgIntValue(function, 2, context);
        var fun = function.GetArg(1).GetValue(context);
        // The VariableFlag and the id choose which character's variable is written. The item,
        // modifier and grid-cell versions below differ only in this flag and in what argument 2
        // identifies.
        TriggerModel.Instance.SetVariableValue(VariableFlag.Character, charId, variableName, fun);
        RecycleReturnData(fun);
        return null;
    }

    // 设置物品触发器参数
    // 第一个参数key:value标签的字符串;default:"$"
    // 第二个参数vaule:value标签的字符串;int 标签的整数;float 标签的浮点值;true / false 标签的布尔类型；entity
    // 第三个参数id:任意的一个物品ID
    FunctionReturnData SetTriggerVariableForItem(CustomFunction function, Context context)
    {
        // Same flow as SetTriggerVariableForCharacter, with VariableFlag.Item and an item id taken
        // from argument 2.
        string variableName = GetArgObjectValue<string>(function, 0, context);
        int itemId = GetArgIntValue(function, 2, context);
        var fun = function.GetArg(1).GetValue(context);
        TriggerModel.Instance.SetVariableValue(VariableFlag.Item, itemId, variableName, fun);
        RecycleReturnData(fun);
        return null;
    }

    // 设置气运触发器参数
    // 第一个参数key:value标签的字符串;default:"$"
    // 第二个参数vaule:value标签的字符串;int 标签的整数;float 标签的浮点值;true / false 标签的布尔类型；entity
    // 第三个参数id:任意的一个气运ID
    FunctionReturnData SetTriggerVariableForModifier(CustomFunction function, Context context)
    {
        // Same flow again, with VariableFlag.Modifier and a modifier id from argument 2.
        string variableName = GetArgObjectValue<string>(function, 0, context);
        int modifierId = GetArgIntValue(function, 2, context);
        var fun = function.GetArg(1).GetValue(context);
        TriggerModel.Instance.SetVariableValue(VariableFlag.Modifier, modifierId, variableName, fun);
        RecycleReturnData(fun);
        return null;
    }

    // 设置战棋格子触发器参数
    // 第一个参数key:value标签的字符串;default:"$"
    // 第二个参数vaule:value标签的字符串;int 标签的整数;float 标签的浮点值;true / false 标签的布尔类型；entity
    // 第三个参数id:任意的一个战棋格子的ID
    FunctionReturnData SetTriggerVariableForGridCell(CustomFunction function, Context context)
    {
        // Same flow, with VariableFlag.BattleGridCell and a grid cell id from argument 2.
        string variableName = GetArgObjectValue<string>(function, 0, context);
        int gridCell = GetArgIntValue(function, 2, context);
        var fun = function.GetArg(1).GetValue(context);
        TriggerModel.Instance.SetVariableValue(VariableFlag.BattleGridCell, gridCell, variableName, fun);
        RecycleReturnData(fun);
        return null;
    }

    // 往list中增加一个人物
    // 第一个参数int 标签的整数
    // 第二个参数int list 需要存储的list
    FunctionReturnData AddCharacter(CustomFunction function, Context context)
    {
        // Argument 0 is read through IntValue. Argument 1 must be a List<int>; any other object
        // makes the cast yield null and the add is skipped.
        var fun = function.GetArg(0).GetValue(context);
        int charID = fun.IntValue;
        RecycleReturnData(fun);
        fun = function.GetArg(1).GetValue(context);
        List<int> charList = fun.ObjectValue as List<int>;
        RecycleReturnData(fun);
        // The Contains check keeps ids unique: adding 5 to [3, 5] leaves the list unchanged, while
        // adding 7 gives [3, 5, 7]. Contains scans the list linearly, so each add costs time in
        // proportion to the list length.
        if (charList != null && !charList.Contains(charID))
        {
            charList.Add(charID);
        }
        return null;
    }

    // 往list中增加一个战棋网格
    // 第一个参数int 标签的整数
    // 第二个参数int list 需要存储的list
    FunctionReturnData AddBattleGridCell(CustomFunction function, Context context)
    {
        // Same deduplicated append as AddCharacter, applied to battle grid cell ids.
        var fun = function.GetArg(0).GetValue(context);
        int battleGridCellID = fun.IntValue;
        RecycleReturnData(fun);
        fun = function.GetArg(1).GetValue(context);
        List<int> battleGridCellList = fun.ObjectValue as List<int>;
        RecycleReturnData(fun);
        if (battleGridCellList != null && !battleGridCellList.Contains(battleGridCellID))
        {
            battleGridCellList.Add(battleGridCellID);
        }
        return null;
    }

    /// <summary>
    /// Like AddBattleGridCell, but a new id is placed first. Adding 2 to [5, 7] gives [2, 5, 7],
    /// while adding 7 leaves [5, 7] as it is, so an existing id keeps its position instead of
    /// moving to the head.
    /// </summary>
    FunctionReturnData AddBattleGridCellAtHead(CustomFunction function, Context context)
    {
        var fun = function.GetArg(0).GetValue(context);
        int battleGridCellID = fun.IntValue;
        RecycleReturnData(fun);
        fun = function.GetArg(1).GetValue(context);
        List<int> battleGridCellList = fun.ObjectValue as List<int>;
        RecycleReturnData(fun);
        if (battleGridCellList != null && !battleGridCellList.Contains(battleGridCellID))
        {
            // Insert at index 0 shifts every existing element up one slot.
            battleGridCellList.Insert(0, battleGridCellID);
        }
        return null;
    }
    
    // 往list中增加一个region区域
    // 第一个参数 string 标签的字符串
    // 第二个参数 string list 需要存储的list
    FunctionReturnData AddMapRegion(CustomFunction function, Context context)
    {
        // Both values come through GetArgObjectValue. The region string itself is not
        // null-checked, so a null is added once if the list holds no null yet.
        var addMapRegion = GetArgObjectValue<string>(function, 0, context);
        List<string> mapRegionList = GetArgObjectValue<List<string>>(function, 1, context);
        if (mapRegionList != null && !mapRegionList.Contains(addMapRegion))
        {
            mapRegionList.Add(addMapRegion);
        }
        return null;
    }
    
    // 往气运List中增加一个气运ID
    // 第一个参数int 标签的整数
    // 第二个参数int list 需要存储的list
    FunctionReturnData AddModifierToList(CustomFunction function, Context context)
    {
        // Same deduplicated append as AddCharacter, for modifier ids.
        var fun = function.GetArg(0).GetValue(context);
        int modifierID = fun.IntValue;
        RecycleReturnData(fun);
        fun = function.GetArg(1).GetValue(context);
        List<int> modifierList = fun.ObjectValue as List<int>;
        RecycleReturnData(fun);
        if (modifierList != null && !modifierList.Contains(modifierID))
        {
            modifierList.Add(modifierID);
        }
        return null;
    }

    // 将第一个列表中人物添加到人物列表中
    // 第一个int list ，要存入的的列表
    // 第二个int list 需要存储结果的 list
    FunctionReturnData AddCharacterList(CustomFunction function, Context context)
    {
        // If argument 0 is not a List<int>, the method returns before argument 1 is even
        // evaluated.
        var fun = function.GetArg(0).GetValue(context);
        List<int> objSourceList = fun.ObjectValue as List<int>;
        RecycleReturnData(fun);
        if (objSourceList == null)
        {
            return null;
        }
        fun =  function.GetArg(1).GetValue(context);
        List<int> objDestList = fun.ObjectValue as List<int>;
        RecycleReturnData(fun);
        if (objDestList == null)
        {
            return null;
        }
        // Merges the source into the destination in source order, skipping ids already present.
        // Because the destination grows during the loop, repeats inside the source collapse too:
        // source [1, 2, 2, 3] into destination [3] ends as [3, 1, 2]. If both arguments are the
        // same list, every id is already present and nothing is added. The source is never
        // modified.
        foreach (int objString in objSourceList)
        {
            if (!objDestList.Contains(objString))
            {
                objDestList.Add(objString);
            }
        }
        return null;
    }
    
    // 将第一个列表中气运添加到气运列表中
    // 第一个int list ，要存入的的列表
    // 第二个int list 需要存储结果的 list
    FunctionReturnData AddModifierList(CustomFunction function, Context context)
    {
        // Same merge as AddCharacterList, for modifier id lists.
        var fun = function.GetArg(0).GetValue(context);
        List<int> objSourceList = fun.ObjectValue as List<int>;
        RecycleReturnData(fun);
        if (objSourceList == null)
        {
            return null;
        }
        fun =  function.GetArg(1).GetValue(context);
        List<int> objDestList = fun.ObjectValue as List<int>;
        RecycleReturnData(fun);
        if (objDestList == null)
        {
            return null;
        }
        foreach (int objString in objSourceList)
        {
            if (!objDestList.Contains(objString))
            {
                objDestList.Add(objString);
            }
        }
        return null;
    }

    // 清空存储人物ID的列表
    // 第一个int list 存储人物ID的列表
    FunctionReturnData ClearCharacterList(CustomFunction function, Context context)
    {
        // Clear empties the list object in place, so every other holder of the same reference,
        // such as a cached global, sees it empty too.
        var fun = function.GetArg(0).GetValue(context);
        List<int> objSourceList = fun.ObjectValue as List<int>;
        RecycleReturnData(fun);
        // A non-List<int> argument gives null and the ?. skips the call.
        objSourceList?.Clear();
        return null;
    }
    
    // 清空存储战棋格子的列表
    // 第一个int list 存储战棋格子的列表
    FunctionReturnData ClearBattleGridCellList(CustomFunction function, Context context)
    {
        // Same in-place clear as ClearCharacterList, for grid cell lists.
        var fun = function.GetArg(0).GetValue(context);
        List<int> objSourceList = fun.ObjectValue as List<int>;
        RecycleReturnData(fun);
        objSourceList?.Clear();
        return null;
    }

    /// <summary>
    /// Same as the int-list clears, but the cast is to List&lt;string&gt;, so passing a
    /// List&lt;int&gt; here clears nothing.
    /// </summary>
    FunctionReturnData ClearMapRegionList(CustomFunction function, Context context)
    {
        var fun = function.GetArg(0).GetValue(context);
        List<string> objSourceList = fun.ObjectValue as List<string>;
        RecycleReturnData(fun);
        objSourceList?.Clear();
        return null;
    }
    
    // 清空存储气运ID的列表
    // 第一个int list 存储气运ID的列表
    FunctionReturnData ClearModifierList(CustomFunction function, Context context)
    {
        // Same in-place clear, for modifier id lists.
        var fun = function.GetArg(0).GetValue(context);
        List<int> objSourceList = fun.ObjectValue as List<int>;
        RecycleReturnData(fun);
        objSourceList?.Clear();
        return null;
    }

    // 删除列表中指定人物
    // 第一个参数 int 标签的整数 需要删除的人物ID
    // 第二个参数 int list 记录列表
    FunctionReturnData RemoveCharacter(CustomFunction function, Context context)
    {
        // List.Remove drops only the first match, so an id stored twice needs two calls. A missing
        // id or a null list changes nothing.
        var fun = function.GetArg(0).GetValue(context);
        int removeChar = fun.IntValue;
        RecycleReturnData(fun);
        fun = function.GetArg(1).GetValue(context);
        List<int> charList = fun.ObjectValue as List<int>;
        RecycleReturnData(fun);
        charList?.Remove(removeChar);
        return null;
    }
    
    // 删除列表中指定战棋格子
    // 第一个参数 int 标签的整数 需要删除的战棋格子ID
    // 第二个参数 int list 记录列表
    FunctionReturnData RemoveBattleGridCell(CustomFunction function, Context context)
    {
        // Same first-match removal as RemoveCharacter, for grid cell ids.
        var fun = function.GetArg(0).GetValue(context);
        int removeBattleGridCell = fun.IntValue;
        RecycleReturnData(fun);
        fun = function.GetArg(1).GetValue(context);
        List<int> battleGridCellList = fun.ObjectValue as List<int>;
        RecycleReturnData(fun);
        battleGridCellList?.Remove(removeBattleGridCell);
        return null;
    }
    
    /// <summary>
    /// Removal uses the string's content equality. A null region string removes the first null
    /// entry, if there is one.
    /// </summary>
    FunctionReturnData RemoveMapRegion(CustomFunction function, Context context)
    {
        var fun = function.GetArg(0).GetValue(context);
        string removeMapRegion = fun.ObjectValue as string;
        RecycleReturnData(fun);
        fun = function.GetArg(1).GetValue(context);
        List<string> mapRegionList = fun.ObjectValue as List<string>;
        RecycleReturnData(fun);
        mapRegionList?.Remove(removeMapRegion);
        return null;
    }

    /// <summary>
    /// Overrides the description of one map region. Argument 0 is a combined region string that
    /// TrySplitMapRegion breaks into a map template id and a region name. The method stops without
    /// effect if the split fails, if GetRegionInfo finds no such region, or if the new description
    /// is null or empty.
    /// </summary>
    FunctionReturnData SetRegionDesc(CustomFunction function, Context context)
    {
        string mapRegion = GetArgObjectValue<string>(function, 0, context);
        if (!TrySplitMapRegion(mapRegion, out string mapTemplateId, out string regionName))
            return null;

        RegionInfo regionInfo = MapModel.Instance.GetRegionInfo(mapTemplateId, regionName);
        if (regionInfo == null)
            return null;

        // The description is evaluated only after the region is confirmed, so argument 1 is never
        // evaluated for an unknown region. An empty string is rejected here; SetRegionDescNull is
        // the way to drop the description override.
        string desc = GetArgObjectValue<string>(function, 1, context);
        if (string.IsNullOrEmpty(desc))
            return null;

        // The text goes into the RegionOverride kept in the map's MapData, not into RegionInfo.
        // Without MapData for that template nothing is stored, yet the broadcast below can still
        // fire.
        if (MapModel.Instance.TryGetMapData(mapTemplateId, out MapData mapData))
        {
            RegionOverride regionOverride = mapData.AddRegionOverride(regionName);
            regionOverride.SetStringValue(RegionOverrideStringValue.Desc, desc);
        }

        // Map.UpdateCenterRegion is broadcast only when the player's position is this region, so
        // its listeners hear about changes to the player's own region alone.
        if (MapModel.Instance.IsPlayerPosition(mapTemplateId, regionName))
        {
            EventDispatcher.Broadcast("Map.UpdateCenterRegion");
        }
        return null;
    }

    /// <summary>
    /// Counterpart of SetRegionDesc. It takes only the region argument, runs the same split and
    /// region checks, and removes the Desc string instead of setting it.
    /// </summary>
    FunctionReturnData SetRegionDescNull(CustomFunction function, Context context)
    {
        string mapRegion = GetArgObjectValue<string>(function, 0, context);
        if (!TrySplitMapRegion(mapRegion, out string mapTemplateId, out string regionName))
            return null;

        RegionInfo regionInfo = MapModel.Instance.GetRegionInfo(mapTemplateId, regionName);
        if (regionInfo == null)
            return null;

        if (MapModel.Instance.TryGetMapData(mapTemplateId, out MapData mapData))
        {
            // The override is obtained through AddRegionOverride, the same call used for setting,
            // and Desc is then removed from it.
            RegionOverride regionOverride = mapData.AddRegionOverride(regionName);
            regionOverride.RemoveStringValue(RegionOverrideStringValue.Desc);
        }

        if (MapModel.Instance.IsPlayerPosition(mapTemplateId, regionName))
        {
            EventDispatcher.Broadcast("Map.UpdateCenterRegion");
        }
        return null;
    }

    // 删除列表中指定气运
    // 第一个参数 int 标签的整数 需要删除的气运ID
    // 第二个参数 int list 记录列表
    FunctionReturnData RemoveModifierFromList(CustomFunction function, Context context)
    {
        // Same first-match removal as RemoveCharacter, for modifier ids.
        var fun = function.GetArg(0).GetValue(context);
        int removeModifier = fun.IntValue;
        RecycleReturnData(fun);
        fun = function.GetArg(1).GetValue(context);
        List<int> modifierList = fun.ObjectValue as List<int>;
        RecycleReturnData(fun);
        modifierList?.Remove(removeModifier);
        return null;
    }
    // 往 string List上增加一个值
    FunctionReturnData AddCharacterEntity(CustomFunction function, Context context)
    {
        // Only a null name is rejected here, before argument 1 is evaluated. An empty string
        // passes this check and can be added.
        var fun = function.GetArg(0).GetValue(context);
        string entityName = fun.ObjectValue as string;
        RecycleReturnData(fun);
        if (entityName == null)
        {
            return null;
        }
        fun = function.GetArg(1).GetValue(context);
        List<string> entityNameList = fun.ObjectValue as List<string>;
        RecycleReturnData(fun);
        if (entityNameList == null)
        {
            return null;
        }
        // Same Contains guard as the int adders, so each entity name appears at most once.
        if (!entityNameList.Contains(entityName))
        {
            entityNameList.Add(entityName);
        }
        return null;
    }

    // 往string List上增加一个ItemInfo
    FunctionReturnData AddItemInfo(CustomFunction function, Context context)
    {
        // Same null-guarded, deduplicated string add as AddCharacterEntity, for item info names.
        var fun = function.GetArg(0).GetValue(context);
        string itemInfoName = fun.ObjectValue as string;
        RecycleReturnData(fun);
        if (itemInfoName == null)
        {
            return null;
        }
        fun = function.GetArg(1).GetValue(context);
        List<string> itemInfoNameList = fun.ObjectValue as List<string>;
        RecycleReturnData(fun);
        if (itemInfoNameList == null)
        {
            return null;
        }
        if (!itemInfoNameList.Contains(itemInfoName))
        {
            itemInfoNameList.Add(itemInfoName);
        }
        return null;
    }
    
    // 往string List上增加一个ModifierID
    FunctionReturnData AddModifierInfo(CustomFunction function, Context context)
    {
        // Here the modifier id is a string and the list is a List<string>, unlike
        // AddModifierToList, which works on int ids.
        var fun = function.GetArg(0).GetValue(context);
        string modifierID = fun.ObjectValue as string;
        RecycleReturnData(fun);
        if (modifierID == null)
        {
            return null;
        }
        fun = function.GetArg(1).GetValue(context);
        List<string> modifierIDList = fun.ObjectValue as List<string>;
        RecycleReturnData(fun);
        if (modifierIDList == null)
        {
            return null;
        }
        if (!modifierIDList.Contains(modifierID))
        {
            modifierIDList.Add(modifierID);
        }
        return null;
    }
    // 往int List上增加一个ItemData的ID
    FunctionReturnData AddItemData(CustomFunction function, Context context)
    {
        // The id must resolve to an ItemData through ItemModel before anything is added. For an
        // unknown id, argument 1 is never evaluated and the list stays as it was: id 12 with no
        // item data leaves [4] unchanged.
        var fun = function.GetArg(0).GetValue(context);
        int id = fun.IntValue;
        RecycleReturnData(fun);
        ItemData item = ItemModel.Instance.GetItemDataByID(id);
        if (item != null)
        {
            fun = function.GetArg(1).GetValue(context);
            List<int> itemIDList = fun.ObjectValue as List<int>;
            RecycleReturnData(fun);
            if (itemIDList != null)
            {
                if (!itemIDList.Contains(id))
                {
                    itemIDList.Add(id);
                }
            }
            
        }
        return null;
    }

    /// <summary>
    /// Unlike the id adders, this appends without a Contains check, so adding 2 to [2] gives [2,
    /// 2].
    /// </summary>
    FunctionReturnData AddIntValue(CustomFunction function, Context context)
    {
        var fun = function.GetArg(0).GetValue(context);
        int param = fun.IntValue;
        RecycleReturnData(fun);
        fun = function.GetArg(1).GetValue(context);
        List<int> paramList = fun.ObjectValue as List<int>;
        RecycleReturnData(fun);
        paramList?.Add(param);
        
        return null;
    }
    
    /// <summary>
    /// Float append with no deduplication. RemoveFloatValue matches by exact equality, so it
    /// removes only a value exactly equal to the one added.
    /// </summary>
    FunctionReturnData AddFloatValue(CustomFunction function, Context context)
    {
        var fun = function.GetArg(0).GetValue(context);
        float param = fun.FloatValue;
        RecycleReturnData(fun);
        fun = function.GetArg(1).GetValue(context);
        List<float> paramList = fun.ObjectValue as List<float>;
        RecycleReturnData(fun);
        paramList?.Add(param);
        
        return null;
    }
    
    /// <summary>
    /// Reads StringValue rather than ObjectValue as string, as the other string adders do. It
    /// neither null-checks nor deduplicates the value.
    /// </summary>
    FunctionReturnData AddStringValue(CustomFunction function, Context context)
    {
        var fun = function.GetArg(0).GetValue(context);
        string param = fun.StringValue;
        RecycleReturnData(fun);
        fun = function.GetArg(1).GetValue(context);
        List<string> paramList = fun.ObjectValue as List<string>;
        RecycleReturnData(fun);
        paramList?.Add(param);
        return null;
    }

    // 将一个功法ID加入到list中
    FunctionReturnData AddMartialID(CustomFunction function, Context context)
    {
        // Null-guarded, deduplicated add for martial ids, with the same flow as
        // AddCharacterEntity.
        var fun = function.GetArg(0).GetValue(context);
        string martialId = fun.ObjectValue as string;
        RecycleReturnData(fun);
        if (martialId == null)
        {
            return null;
        }
        fun = function.GetArg(1).GetValue(context);
        List<string> martialIdList = fun.ObjectValue as List<string>;
        RecycleReturnData(fun);
        if (martialIdList == null)
        {
            return null;
        }
        if (!martialIdList.Contains(martialId))
        {
            martialIdList.Add(martialId);
        }
        return null;
    }
    // 将一个功法的动作加入到list中
    FunctionReturnData AddMartialMoveToList(CustomFunction function, Context context)
    {
        // Same flow again, for martial move strings.
        var fun = function.GetArg(0).GetValue(context);
        string martialMove = fun.ObjectValue as string;
        RecycleReturnData(fun);
        if (martialMove == null)
        {
            return null;
        }
        fun = function.GetArg(1).GetValue(context);
        List<string> martialMoveList = fun.ObjectValue as List<string>;
        RecycleReturnData(fun);
        if (martialMoveList == null)
        {
            return null;
        }
        if (!martialMoveList.Contains(martialMove))
        {
            martialMoveList.Add(martialMove);
        }
        return null;
    }
    // 将一个知识ID加入到list中
    FunctionReturnData AddKnowledgeID(CustomFunction function, Context context)
    {
        // Same flow, for knowledge ids.
        var fun = function.GetArg(0).GetValue(context);
        string knowledgeID = fun.ObjectValue as string;
        RecycleReturnData(fun);
        if (knowledgeID == null)
        {
            return null;
        }
        fun = function.GetArg(1).GetValue(context);
        List<string> knowledgeIDList = fun.ObjectValue as List<string>;
        RecycleReturnData(fun);
        if (knowledgeIDList == null)
        {
            return null;
        }
        if (!knowledgeIDList.Contains(knowledgeID))
        {
            knowledgeIDList.Add(knowledgeID);
        }
        return null;
    }
    // 将一个势力ID加入到list中
    FunctionReturnData AddAlliance(CustomFunction function, Context context)
    {
        // Same flow, for alliance ids.
        var fun = function.GetArg(0).GetValue(context);
        string alliance = fun.ObjectValue as string ;
        RecycleReturnData(fun);
        if (alliance == null)
        {
            return null;
        }
        fun = function.GetArg(1).GetValue(context);
        List<string> allianceIDList = fun.ObjectValue as List<string>;
        RecycleReturnData(fun);
        if (allianceIDList == null)
        {
            return null;
        }
        if (!allianceIDList.Contains(alliance))
        {
            allianceIDList.Add(alliance);
        }
        return null;
    }
    /// <summary>
    /// Null-guarded, deduplicated string add for map entity names. The local funArg1 holds both
    /// arguments in turn.
    /// </summary>
    FunctionReturnData AddMapEntity(CustomFunction function, Context context)
    {
        var funArg1 = function.GetArg(0).GetValue(context);
        string entityName = funArg1.ObjectValue as string;
        RecycleReturnData(funArg1);
        if (entityName == null)
        {
            return null;
        }
        funArg1 = function.GetArg(1).GetValue(context);
        List<string> EntityNameList = funArg1.ObjectValue as List<string>;
        RecycleReturnData(funArg1);
        if (EntityNameList == null)
        {
            return null;
        }
        if (!EntityNameList.Contains(entityName))
        {
            EntityNameList.Add(entityName);
        }
        return null;
    }
    
    /// <summary>
    /// Same guarded add, for map entity info names.
    /// </summary>
    FunctionReturnData AddMapEntityInfo(CustomFunction function, Context context)
    {
        var funArg1 = function.GetArg(0).GetValue(context);
        string entityInfoName = funArg1.ObjectValue as string;
        RecycleReturnData(funArg1);
        if (entityInfoName == null)
        {
            return null;
        }
        funArg1 = function.GetArg(1).GetValue(context);
        List<string> mapEntitysInfoName = funArg1.ObjectValue as List<string>;
        RecycleReturnData(funArg1);
        if (mapEntitysInfoName == null)
        {
            return null;
        }
        if (!mapEntitysInfoName.Contains(entityInfoName))
        {
            mapEntitysInfoName.Add(entityInfoName);
        }
        return null;
    }

    /// <summary>
    /// A null id returns before argument 1 is evaluated. Otherwise the first equal string is
    /// removed, if there is one.
    /// </summary>
    FunctionReturnData RemoveMartialID(CustomFunction function, Context context)
    {
        var funArg1 = function.GetArg(0).GetValue(context);
        string martialId = funArg1.ObjectValue as string;
        RecycleReturnData(funArg1);
        if (martialId == null)
        {
            return null;
        }
        funArg1 = function.GetArg(1).GetValue(context);
        List<string> martialIdList = funArg1.ObjectValue as List<string>;
        RecycleReturnData(funArg1);
        // A list argument of any other type casts to null and nothing is removed.
        martialIdList?.Remove(martialId);
        return null;
    }

    /// <summary>
    /// Same null-guarded first-match removal, for knowledge ids.
    /// </summary>
    FunctionReturnData RemoveKnowledgeID(CustomFunction function, Context context)
    {
        var funArg1 = function.GetArg(0).GetValue(context);
        string knowledgeId = funArg1.ObjectValue as string;
        RecycleReturnData(funArg1);
        if (knowledgeId == null)
        {
            return null;
        }
        funArg1 = function.GetArg(1).GetValue(context);
        List<string> knowledgeIdList = funArg1.ObjectValue as List<string>;
        RecycleReturnData(funArg1);
        knowledgeIdList?.Remove(knowledgeId);
        return null;
    }

    /// <summary>
    /// Same removal flow, for alliance ids.
    /// </summary>
    FunctionReturnData RemoveAlliance(CustomFunction function, Context context)
    {
        var funArg1 = function.GetArg(0).GetValue(context);
        string alliance = funArg1.ObjectValue as string;
        RecycleReturnData(funArg1);
        if (alliance == null)
        {
            return null;
        }
        funArg1 = function.GetArg(1).GetValue(context);
        List<string> allianceList = funArg1.ObjectValue as List<string>;
        RecycleReturnData(funArg1);
        allianceList?.Remove(alliance);
        return null;
    }

    /// <summary>
    /// Same removal flow, for character entity names.
    /// </summary>
    FunctionReturnData RemoveCharacterEntity(CustomFunction function, Context context)
    {
        var funArg1 = function.GetArg(0).GetValue(context);
        string entityName = funArg1.ObjectValue as string;
        RecycleReturnData(funArg1);
        if (entityName == null)
        {
            return null;
        }
        funArg1 = function.GetArg(1).GetValue(context);
        List<string> entityNameList = funArg1.ObjectValue as List<string>;
        RecycleReturnData(funArg1);
        entityNameList?.Remove(entityName);
        return null;
    }

    /// <summary>
    /// Same removal flow, for item info names.
    /// </summary>
    FunctionReturnData RemoveItemInfo(CustomFunction function, Context context)
    {
        var funArg1 = function.GetArg(0).GetValue(context);
        string itemInfoName = funArg1.ObjectValue as string;
        RecycleReturnData(funArg1);
        if (itemInfoName == null)
        {
            return null;
        }
        funArg1 = function.GetArg(1).GetValue(context);
        List<string> itemInfoNameList = funArg1.ObjectValue as List<string>;
        RecycleReturnData(funArg1);
        itemInfoNameList?.Remove(itemInfoName);
        return null;
    }

    /// <summary>
    /// Same removal flow, for string modifier ids.
    /// </summary>
    FunctionReturnData RemoveModifierInfo(CustomFunction function, Context context)
    {
        var funArg1 = function.GetArg(0).GetValue(context);
        string modifierIDName = funArg1.ObjectValue as string;
        RecycleReturnData(funArg1);
        if (modifierIDName == null)
        {
            return null;
        }
        funArg1 = function.GetArg(1).GetValue(context);
        List<string> modifierIDNameList = funArg1.ObjectValue as List<string>;
        RecycleReturnData(funArg1);
        modifierIDNameList?.Remove(modifierIDName);
        return null;
    }
    
    /// <summary>
    /// Takes the list as argument 0 and the index as argument 1, the reverse of the value-based
    /// removers. A null list returns before the index is evaluated.
    /// </summary>
    FunctionReturnData RemoveModifierInfoByIndex(CustomFunction function, Context context)
    {
        var funArg1 = function.GetArg(0).GetValue(context);
        List<string> modifierIDNameList = funArg1.ObjectValue as List<string>;
        RecycleReturnData(funArg1);
        if (modifierIDNameList == null)
        {
            return null;
        }

        funArg1 = function.GetArg(1).GetValue(context);
        int findIndex = funArg1.IntValue;
        RecycleReturnData(funArg1);

        // Out-of-range indices are ignored: with three entries, indices 0 to 2 remove an entry,
        // while 3 or -1 change nothing. After RemoveAt, the later entries move down one index.
        if (findIndex >= 0 && findIndex < modifierIDNameList.Count)
        {
            modifierIDNameList.RemoveAt(findIndex);
        }
        return null;
    }

    /// <summary>
    /// Removes by id alone, without asking ItemModel, unlike AddItemData, which checks that the id
    /// resolves first.
    /// </summary>
    FunctionReturnData RemoveItemData(CustomFunction function, Context context)
    {
        var funArg1 = function.GetArg(0).GetValue(context);
        int itemdataID = funArg1.IntValue;
        RecycleReturnData(funArg1);
        funArg1 = function.GetArg(1).GetValue(context);
        List<int> itemDataIDList = funArg1.ObjectValue as List<int>;
        RecycleReturnData(funArg1);
        itemDataIDList?.Remove(itemdataID);
        return null;
    }

    /// <summary>
    /// Removes only the first occurrence. Since AddIntValue allows duplicates, [2, 2] becomes [2]
    /// after one call.
    /// </summary>
    FunctionReturnData RemoveIntValue(CustomFunction function, Context context)
    {
        var funArg1 = function.GetArg(0).GetValue(context);
        int param = funArg1.IntValue;
        RecycleReturnData(funArg1);
        funArg1 = function.GetArg(1).GetValue(context);
        List<int> paramList = funArg1.ObjectValue as List<int>;
        RecycleReturnData(funArg1);
        paramList?.Remove(param);

        return null;
    }
    
    /// <summary>
    /// Float matching is exact equality, so 0.1f is removed only by a value exactly equal to it,
    /// and a NaN entry never matches.
    /// </summary>
    FunctionReturnData RemoveFloatValue(CustomFunction function, Context context)
    {
        var funArg1 = function.GetArg(0).GetValue(context);
        float param = funArg1.FloatValue;
        RecycleReturnData(funArg1);
        funArg1 = function.GetArg(1).GetValue(context);
        List<float> paramList = funArg1.ObjectValue as List<float>;
        RecycleReturnData(funArg1);
        paramList?.Remove(param);

        return null;
    }
    
    /// <summary>
    /// Reads StringValue, the same field AddStringValue uses, so the two pair up. A null value
    /// removes the first null entry.
    /// </summary>
    FunctionReturnData RemoveStringValue(CustomFunction function, Context context)
    {
        var funArg1 = function.GetArg(0).GetValue(context);
        string param = funArg1.StringValue;
        RecycleReturnData(funArg1);
        funArg1 = function.GetArg(1).GetValue(context);
        List<string> paramList = funArg1.ObjectValue as List<string>;
        RecycleReturnData(funArg1);
        paramList?.Remove(param);
        return null;
    }

    /// <summary>
    /// Null-guarded first-match removal for map entity names.
    /// </summary>
    FunctionReturnData RemoveMapEntityFromList(CustomFunction function, Context context)
    {
        var funArg1 = function.GetArg(0).GetValue(context);
        string entityName = funArg1.ObjectValue as string;
        RecycleReturnData(funArg1);
        if (entityName == null)
        {
            return null;
        }
        funArg1 = function.GetArg(1).GetValue(context);
        List<string> mapEntityNameList = funArg1.ObjectValue as List<string>;
        RecycleReturnData(funArg1);
        mapEntityNameList?.Remove(entityName);
        return null;
    }
    
    /// <summary>
    /// Same removal flow, for map entity info names.
    /// </summary>
    FunctionReturnData RemoveMapEntityInfoFromList(CustomFunction function, Context context)
    {
        var funarg1 = function.GetArg(0).GetValue(context);
        string infoName = funarg1.ObjectValue as string;
        RecycleReturnData(funarg1);
        if (infoName == null)
        {
            return null;
        }
        funarg1 = function.GetArg(1).GetValue(context);
        List<string> mapEntityInfoNameList = funarg1.ObjectValue as List<string>;
        RecycleReturnData(funarg1);
        mapEntityInfoNameList?.Remove(infoName);
        return null;
    }

    // 将第一个列表中人物添加到人物列表中
    // 第一个string list 标签的字符串 ，要存入的的列表
    // 第二个string list 需要存储结果的 list
    FunctionReturnData AddCharacterEntityList(CustomFunction function, Context context)
    {
        // Merges string lists the same way AddCharacterList merges ids, but skips null entries in
        // the source. Empty strings are still copied.
        var fun = function.GetArg(0).GetValue(context);
        var sourceList = fun.ObjectValue as List<string>;
        RecycleReturnData(fun);
        if (sourceList == null)
        {
            return null;
        }
        fun =  function.GetArg(1).GetValue(context);
        var destList = fun.ObjectValue as List<string>;
        RecycleReturnData(fun);
        if (destList == null)
        {
            return null;
        }
        foreach (string str in sourceList)
        {
            // Checking Contains against the growing destination also collapses repeats within the
            // source: ["a", "a"] into [] gives ["a"].
            if (str != null && !destList.Contains(str))
            {
                destList.Add(str);
            }
        }
        return null;
    }
    
    /// <summary>
    /// Same null-skipping merge, for item info names.
    /// </summary>
    FunctionReturnData AddItemInfoList(CustomFunction function, Context context)
    {
        var fun = function.GetArg(0).GetValue(context);
        var sourceList = fun.ObjectValue as List<string>;
        RecycleReturnData(fun);
        if (sourceList == null)
        {
            return null;
        }
        fun =  function.GetArg(1).GetValue(context);
        var destList = fun.ObjectValue as List<string>;
        RecycleReturnData(fun);
        if (destList == null)
        {
            return null;
        }
        foreach (string str in sourceList)
        {
            if (str != null && !destList.Contains(str))
            {
                destList.Add(str);
            }
        }
        return null;
    }
    
    /// <summary>
    /// Same null-skipping merge, for string modifier ids.
    /// </summary>
    FunctionReturnData AddModifierInfoList(CustomFunction function, Context context)
    {
        var fun = function.GetArg(0).GetValue(context);
        var sourceList = fun.ObjectValue as List<string>;
        RecycleReturnData(fun);
        if (sourceList == null)
        {
            return null;
        }
        fun =  function.GetArg(1).GetValue(context);
        var destList = fun.ObjectValue as List<string>;
        RecycleReturnData(fun);
        if (destList == null)
        {
            return null;
        }
        foreach (string str in sourceList)
        {
            if (str != null && !destList.Contains(str))
            {
                destList.Add(str);
            }
        }
        return null;
    }

    // 将第一个列表中NPC添加到NPC列表中
    // 第一个string list 标签的字符串 ，要存入的的列表
    // 第二个string list 需要存储结果的 list
    FunctionReturnData AddMapEntityList(CustomFunction function, Context context)
    {
        var fun = function.GetArg(0).GetValue(context);
        var sourceList = fun.ObjectValue as List<string>;
        RecycleReturnData(fun);
        if (sourceList == null)
        {
            return null;
        }
        fun =  function.GetArg(1).GetValue(context);
        var destList = fun.ObjectValue as List<string>;
        RecycleReturnData(fun);
        if (destList == null)
        {
            return null;
        }
        foreach (string str in sourceList)
        {
            // Stricter than the other string merges: both null and empty names are skipped. Source
            // ["a", "", null, "a"] into [] gives ["a"].
            if (!string.IsNullOrEmpty(str) && !destList.Contains(str))
            {
                destList.Add(str);
            }
        }
        return null;
    }
    
    FunctionReturnData AddMapEntityInfoList(CustomFunction function, Context context)
    {
        // Same filter as AddMapEntityList, so empty info names are also left out.
        var fun = function.GetArg(0).GetValue(context);
        var sourceList = fun.ObjectValue as List<string>;
        RecycleReturnData(fun);
        if (sourceList == null)
        {
            return null;
        }
        fun =  function.GetArg(1).GetValue(context);
        var destList = fun.ObjectValue as List<string>;
        RecycleReturnData(fun);
        if (destList == null)
        {
            return null;
        }
        foreach (string str in sourceList)
        {
            if (!string.IsNullOrEmpty(str) && !destList.Contains(str))
            {
                destList.Add(str);
            }
        }
        return null;
    }
    
    /// <summary>
    /// Back to the null-only filter of AddCharacterEntityList, here for martial ids; empty strings
    /// are copied.
    /// </summary>
    FunctionReturnData AddMartialIDList(CustomFunction function, Context context)
    {
        var fun = function.GetArg(0).GetValue(context);
        var sourceList = fun.ObjectValue as List<string>;
        RecycleReturnData(fun);
        if (sourceList == null)
        {
            return null;
        }
        fun =  function.GetArg(1).GetValue(context);
        var destList = fun.ObjectValue as List<string>;
        RecycleReturnData(fun);
        if (destList == null)
        {
            return null;
        }
        foreach (string str in sourceList)
        {
            if (str != null && !destList.Contains(str))
            {
                destList.Add(str);
            }
        }
        return null;
    }
    
    /// <summary>
    /// Same null-only merge, for knowledge ids.
    /// </summary>
    FunctionReturnData AddKnowledgeIDList(CustomFunction function, Context context)
    {
        var fun = function.GetArg(0).GetValue(context);
        var sourceList = fun.ObjectValue as List<string>;
        RecycleReturnData(fun);
        if (sourceList == null)
        {
            return null;
        }
        fun =  function.GetArg(1).GetValue(context);
        var destList = fun.ObjectValue as List<string>;
        RecycleReturnData(fun);
        if (destList == null)
        {
            return null;
        }
        foreach (string str in sourceList)
        {
            if (str != null && !destList.Contains(str))
            {
                destList.Add(str);
            }
        }
        return null;
    }
    
    /// <summary>
    /// Same null-only merge, for alliance ids. A null source or destination ends the call before
    /// any entry is copied.
    /// </summary>
    FunctionReturnData AddAllianceList(CustomFunction function, Context context)
    {
        var fun = function.GetArg(0).GetValue(context);
        var sourceList = fun.ObjectValue as List<string>;
        RecycleReturnData(fun);
        if (sourceList == null)
        {
            return null;
        }
        fun =  function.GetArg(1).GetValue(context);
        var destList = fun.ObjectValue as List<string>;
        RecycleReturnData(fun);
        if (destList == null)
        {
            return null;
        }
        foreach (string str in sourceList)
        {
            if (str != null && !destList.Contains(str))
            {
                destList.Add(str);
            }
        }
        return null;
    }
}
