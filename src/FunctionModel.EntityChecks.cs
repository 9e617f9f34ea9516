/*
 * Implements condition and action functions for a scripted function system, each taking a
 * CustomFunction and a Context and evaluating its arguments by index, either through
 * GetArg(i).GetValue(context) or through the GetArg*Value helpers. Checks query singleton models
 * for entities, items, characters, quests, alliances and the battle grid. Most checks compare
 * their finding with a boolean flag argument, so one function answers both "is" and "is not". Item
 * setters write custom values onto item data and return null instead of a return object. Raw
 * argument return objects are handed back through RecycleReturnData once their value has been
 * copied into a local, unless the method reuses one as its result.
 */
using Custom;
using System.Linq;
using UnityEngine;

public partial class FunctionModel : ModelBase<FunctionModel>
{

    /// <summary>
    /// 检查当前是否有指定消耗品
    /// </summary>
    private FunctionReturnData CheckBackpackItemWithoutPoisoned(CustomFunction function, Context context)
    {
        // Reads three arguments in order: item info ID, compare type and amount. Each value is
        // copied into a local before its return object goes to RecycleReturnData, so no recycled
        // object is read afterwards.
        var result = GetReturnData();

        var returnData = function.GetArg(0).GetValue(context);
        var itemInfoID = returnData.ObjectValue as string;
        RecycleReturnData(returnData);

        returnData = function.GetArg(1).GetValue(context);
        var compareType = (CompareType)returnData.IntValue;
        RecycleReturnData(returnData);

        returnData = function.GetArg(2).GetValue(context);
        var amount = returnData.IntValue;
        RecycleReturnData(returnData);

        // The backpack inventory does the counting. The compare type cast from argument 1 decides
        // how the held amount is measured against argument 2, and the fixed true is passed through
        // unchanged.
        result.BoolValue = ItemModel.Instance.Inventory[InventoryType.Backpack].CompareItemAmount(itemInfoID, true, amount, compareType);
        return result;
    }

    /// <summary>
    /// 检查当前实体数据面板相关
    /// </summary>
    /// <returns></returns>
    private FunctionReturnData CheckEntityData(CustomFunction function, Context context)
    {
        // Compares two entity ID strings, with argument 2 saying whether a match or a mismatch is
        // wanted.
        var result = GetReturnData();

        var returnData = function.GetArg(0).GetValue(context);
        var entityIDA = returnData.ObjectValue as string;
        RecycleReturnData(returnData);

        returnData = function.GetArg(1).GetValue(context);
        var entityIDB = returnData.ObjectValue as string;
        RecycleReturnData(returnData);

        returnData = function.GetArg(2).GetValue(context);
        var equal = returnData.BoolValue;
        RecycleReturnData(returnData);

        // Static string.Equals is ordinal and null-tolerant: two null IDs count as equal, and a
        // null against a set ID counts as different. Example: "A" and "B" with flag false gives
        // (false == false), which is true.
        result.BoolValue = string.Equals(entityIDA, entityIDB) == equal;
        return result;
    }

    private FunctionReturnData CheckEntityDataRandomQuest(CustomFunction function, Context context)
    {
        var result = GetReturnData();

        var returnData = function.GetArg(0).GetValue(context);
        var entityID = returnData.ObjectValue as string;
        RecycleReturnData(returnData);

        returnData = function.GetArg(1).GetValue(context);
        var hasEntityQuest = returnData.BoolValue;
        RecycleReturnData(returnData);

        // True when RandomQuestModel.IsQuestEntity for the entity equals argument 1, so a false
        // flag tests that the entity has no random quest.
        result.BoolValue = RandomQuestModel.Instance.IsQuestEntity(entityID) == hasEntityQuest;
        return result;
    }

    private FunctionReturnData CheckEntityDataQuest(CustomFunction function, Context context)
    {
        var result = GetReturnData();

        var returnData = function.GetArg(0).GetValue(context);
        var entityID = returnData.ObjectValue as string;
        RecycleReturnData(returnData);

        returnData = function.GetArg(1).GetValue(context);
        var hasEntityQuest = returnData.BoolValue;
        RecycleReturnData(returnData);

        // Same shape as the random-quest check, but it asks QuestModel.HasQuest instead.
        result.BoolValue = QuestModel.Instance.HasQuest(entityID) == hasEntityQuest;
        return result;
    }

    /// <summary>
    /// 按照触发者的实体信息判断
    /// </summary>
    /// <returns></returns>
    private FunctionReturnData CheckEntityInfo(CustomFunction function, Context context)
    {
        // Argument 0's return object is kept and reused as the result instead of being recycled.
        // Its BoolValue is forced to false first, so a missing entity yields false whatever
        // argument 2 says.
        var result = function.GetArg(0).GetValue(context);
        result.BoolValue = false;

        var entityID = result.ObjectValue as string;
        var entityData = MapEntityModel.Instance.GetEntityData(entityID);
        if (entityData != null)
        {
            // Arguments 1 and 2 are evaluated only when the entity exists, and both are recycled
            // after their values are copied out.
            var infoID = function.GetArg(1).GetValue(context);
            var equal = function.GetArg(2).GetValue(context);
            var targetInfoID = infoID.ObjectValue as string;
            var eqaulBool = equal.BoolValue;
            RecycleReturnData(infoID);
            RecycleReturnData(equal);
            // Example: entity info ID "x" with target "x" and flag false gives (true == false),
            // which is false.
            result.BoolValue = entityData.InfoID.Equals(targetInfoID) == eqaulBool;
        }
        return result;
    }

    private FunctionReturnData CheckEntityProperty(CustomFunction function, Context context)
    {
        var result = GetReturnData();

        // Argument order here is entity ID, then the flag, then the property as an integer that is
        // cast to EntityProperty.
        var entityID = GetArgObjectValue<string>(function, 0, context);
        var entityData = MapEntityModel.Instance.GetEntityData(entityID);
        // A missing entity leaves BoolValue as GetReturnData supplied it and never evaluates
        // arguments 1 and 2.
        if (entityData != null)
        {
            var hasProperty = GetArgBoolValue(function, 1, context);
            var detectingProperty = GetArgIntValue(function, 2, context);
            result.BoolValue = entityData.HasProperty((EntityProperty)detectingProperty) == hasProperty;
        }

        return result;
    }

    /// <summary>
    /// 判断当前实体类型是否相同
    /// </summary>
    /// <returns></returns>
    private FunctionReturnData CheckEntityType(CustomFunction function, Context context)
    {
        // Follows the same reuse-and-preset-false pattern as CheckEntityInfo.
        var result = function.GetArg(0).GetValue(context);
        result.BoolValue = false;

        var entityID = result.ObjectValue as string;
        var entityData = MapEntityModel.Instance.GetEntityData(entityID);
        if (entityData != null)
        {
            var entityType = function.GetArg(1).GetValue(context);
            var equal = function.GetArg(2).GetValue(context);
            var targetEntityType = entityType.IntValue;
            var eqaulBool = equal.BoolValue;
            RecycleReturnData(entityType);
            RecycleReturnData(equal);
            // GetEntityType is cast to int so it can be matched against the raw integer from
            // argument 1. Example: type value 2, target 2 and flag true gives true.
            result.BoolValue = ((int)entityData.GetEntityType() == targetEntityType) == eqaulBool;
        }
        return result;
    }

    private FunctionReturnData HasEntityInfoInRegion(CustomFunction function, Context context)
    {
        var result = GetReturnData();

        var regionID = GetArgObjectValue<string>(function, 0, context);
        // Argument 0 is a combined region ID that TrySplitMapRegion must break into a map ID and a
        // region ID. If the split fails or no region info exists, the method returns at once and
        // arguments 1 and 2 are never evaluated.
        if (!TrySplitMapRegion(regionID, out var mapID, out var id))
        {
            return result;
        }

        var regionInfo = MapModel.Instance.GetRegionInfo(mapID, id);
        if (regionInfo == null)
        {
            return result;
        }

        var containsEntity = GetArgBoolValue(function, 1, context);
        var targetInfoID = GetArgObjectValue<string>(function, 2, context);
        var hasEntity = false;

        // Scans every entity ID in the region and stops at the first one whose entity data carries
        // the target info ID. An ID without entity data yields a null InfoID, which matches only
        // when argument 2 is itself null.
        foreach (var entityID in regionInfo.EntityIDList)
        {
            var entityData = MapEntityModel.Instance.GetEntityData(entityID);
            if (entityData?.InfoID == targetInfoID)
            {
                hasEntity = true;
                break;
            }
        }
        // Argument 1 picks presence or absence. Example: no matching entity and flag false gives
        // true.
        result.BoolValue = hasEntity == containsEntity;
        return result;
    }

    /// <summary>
    /// 判断当前尸体上残留的角色信息ID是否相同
    /// </summary>
    /// <returns></returns>
    private FunctionReturnData CheckCorpseChrInfo(CustomFunction function, Context context)
    {
        // Reuses argument 0's return object as the result, preset to false. The type pattern below
        // fails for a null lookup as well as for a non-corpse entity, and either case yields
        // false.
        var result = function.GetArg(0).GetValue(context);
        result.BoolValue = false;

        var entityID = result.ObjectValue as string;
        if (MapEntityModel.Instance.GetEntityData(entityID) is CorpseEntity corpseEntity)
        {
            var chrInfoID = function.GetArg(1).GetValue(context);
            var equal = function.GetArg(2).GetValue(context);
            var targetChrInfoID = chrInfoID.ObjectValue as string;
            var eqaulBool = equal.BoolValue;
            RecycleReturnData(chrInfoID);
            RecycleReturnData(equal);
            // Compares the character info ID stored on the corpse's CorpseData with argument 1,
            // then matches that outcome against the flag in argument 2.
            result.BoolValue = corpseEntity.GetTarget<CorpseData>().ChrInfoID.Equals(targetChrInfoID) == eqaulBool;
        }
        return result;
    }

    /// <summary>
    /// 获取函数预设尸体实体关联的实体信息ID
    /// </summary>
    /// <returns></returns>
    private FunctionReturnData GetEntityInfoAssociatedWithCorpse(CustomFunction function, Context context)
    {
        // Puts the corpse's EntityInfoID into ObjectValue. When argument 0 is not a corpse, or the
        // corpse has no CorpseData, ObjectValue stays as GetReturnData supplied it.
        var result = GetReturnData();

        var entityID = GetArgObjectValue<string>(function, 0, context);
        if (MapEntityModel.Instance.GetEntityData(entityID) is CorpseEntity corpseEntity)
        {
            var corpseData = corpseEntity.GetTarget<CorpseData>();
            if (corpseData != null)
            {
                result.ObjectValue = corpseData.EntityInfoID;
            }
        }

        return result;
    }

    private FunctionReturnData CheckCorpseGender(CustomFunction function, Context context)
    {
        var result = GetReturnData();

        var entityID = GetArgObjectValue<string>(function, 0, context);
        if (MapEntityModel.Instance.GetEntityData(entityID) is CorpseEntity corpseEntity)
        {
            // A mode of 0 asks for equality and any other value asks for inequality. Example:
            // target gender 1, corpse gender 2 and mode 5 gives true. A non-corpse entity or a
            // missing CorpseData leaves the result untouched.
            var equalType = GetArgIntValue(function, 1, context);
            // 传入目标性别
            var targetGender = GetArgIntValue(function, 2, context);
            var corpseData = corpseEntity.GetTarget<CorpseData>();
            if (corpseData != null)
            {
                if (equalType == 0)
                {
                    result.BoolValue = targetGender == corpseData.Gender;
                }
                else
                {
                    result.BoolValue = targetGender != corpseData.Gender;
                }
            }
        }

        return result;
    }

    private FunctionReturnData CheckEntityAssistant(CustomFunction function, Context context)
    {
        var result = GetReturnData();

        var entityID = GetArgObjectValue<string>(function, 0, context);
        var equal = GetArgBoolValue(function, 1, context);
        // A null entity ID short-circuits to "not an assistant" before AssistantSet is touched, so
        // null with flag false gives true.
        result.BoolValue = (entityID != null && MapEntityModel.Instance.AssistantSet.Contains(entityID)) == equal;
        return result;
    }

    private FunctionReturnData SetItemCustomName(CustomFunction function, Context context)
    {
        // The item setters below look up the item by the integer ID in argument 0, evaluate
        // argument 1 only when the item exists, and return null, so callers get no value back.
        var returnData = function.GetArg(0).GetValue(context);
        var itemData = ItemModel.Instance.GetItemDataByID(returnData.IntValue);
        RecycleReturnData(returnData);

        if (itemData != null)
        {
            returnData = function.GetArg(1).GetValue(context);
            var customName = returnData.ObjectValue as string;
            RecycleReturnData(returnData);

            // If argument 1 does not hold a string, the as-cast hands null to
            // SetCustomStringValue.
            itemData.SetCustomStringValue(ItemStringValueType.CustomName, customName);
        }
        return null;
    }

    private FunctionReturnData SetItemEquipEffectText(CustomFunction function, Context context)
    {
        var returnData = function.GetArg(0).GetValue(context);
        var itemData = ItemModel.Instance.GetItemDataByID(returnData.IntValue);
        RecycleReturnData(returnData);

        if (itemData != null)
        {
            returnData = function.GetArg(1).GetValue(context);
            var customEquipEffectText = returnData.ObjectValue as string;
            RecycleReturnData(returnData);

            // Same flow as SetItemCustomName, storing the text under EquipEffectText.
            itemData.SetCustomStringValue(ItemStringValueType.EquipEffectText, customEquipEffectText);
        }
        return null;
    }

    private FunctionReturnData SetItemReadableContent(CustomFunction function, Context context)
    {
        var returnData = function.GetArg(0).GetValue(context);
        var itemData = ItemModel.Instance.GetItemDataByID(returnData.IntValue);
        RecycleReturnData(returnData);

        if (itemData != null)
        {
            returnData = function.GetArg(1).GetValue(context);
            var customContentText = returnData.ObjectValue as string;
            RecycleReturnData(returnData);

            // Same flow, storing the text under ReadContent.
            itemData.SetCustomStringValue(ItemStringValueType.ReadContent, customContentText);
        }
        return null;
    }

    private FunctionReturnData RemoveItemEnchase(CustomFunction function, Context context)
    {
        var returnData = function.GetArg(0).GetValue(context);
        var itemData = ItemModel.Instance.GetItemDataByID(returnData.IntValue);
        RecycleReturnData(returnData);

        // Needs both the item and its EnchaseList. Argument 1 is read only then and passed
        // unchanged to RemoveEnchaseItem.
        if (itemData?.EnchaseList != null)
        {
            var reservePosition = GetArgIntValue(function, 1, context);
            itemData.RemoveEnchaseItem(reservePosition);
        }
        return null;
    }

    /// <summary>
    /// 设置物品的自定义描述
    /// </summary>
    /// <returns></returns>
    private FunctionReturnData SetItemCustomDesc(CustomFunction function, Context context)
    {
        var returnData = function.GetArg(0).GetValue(context);
        var itemData = ItemModel.Instance.GetItemDataByID(returnData.IntValue);
        RecycleReturnData(returnData);

        if (itemData != null)
        {
            returnData = function.GetArg(1).GetValue(context);
            var customDesc = returnData.ObjectValue as string;
            RecycleReturnData(returnData);

            // Stored under CustomDesc. A missing item means argument 1 is never evaluated.
            itemData.SetCustomStringValue(ItemStringValueType.CustomDesc, customDesc);
        }
        return null;
    }

    private FunctionReturnData SetItemOwnerID(CustomFunction function, Context context)
    {
        var returnData = function.GetArg(0).GetValue(context);
        var itemData = ItemModel.Instance.GetItemDataByID(returnData.IntValue);
        RecycleReturnData(returnData);

        if (itemData != null)
        {
            returnData = function.GetArg(1).GetValue(context);
            int chrID = returnData.IntValue;
            RecycleReturnData(returnData);

            // The character ID must resolve to a character. Otherwise none of the three owner
            // values are written, so the stored ID, info ID and name are written together or not
            // at all.
            var chr = CharacterModel.Instance.GetChrByID(chrID);
            if (chr != null)
            {
                // These three keys are the ones GetItemOwnerID, GetItemOwnerInfoID and
                // GetItemOwnerName read back.
                itemData.SetCustomIntValue(ItemIntValueType.PartOfChrID, chrID);
                itemData.SetCustomStringValue(ItemStringValueType.PartOfChrInfoID, chr.InfoID);
                itemData.SetCustomStringValue(ItemStringValueType.PartOfChrName, chr.GetName());
            }
        }
        return null;
    }

    private FunctionReturnData ReduceItemDurability(CustomFunction function, Context context)
    {
        var returnData = function.GetArg(0).GetValue(context);
        var itemData = ItemModel.Instance.GetItemDataByID(returnData.IntValue);
        RecycleReturnData(returnData);

        if (itemData != null)
        {
            returnData = function.GetArg(1).GetValue(context);
            int durabilityNumber = returnData.IntValue;
            RecycleReturnData(returnData);

            // Zero or negative amounts return early, so this method can only lower durability,
            // never raise it.
            if (durabilityNumber <= 0)
            {
                return null;
            }

            int durability = itemData.GetProperty(ItemProperty.Durability, true);
            // Clamped at 0 from below: durability 10 reduced by 15 gives -5, which is stored as 0.
            durability = Mathf.Clamp(durability - durabilityNumber, 0, int.MaxValue);
            itemData.SetProperty(ItemProperty.Durability, durability);
        }
        return null;
    }

    /// <summary>
    /// 获取物品的拥有者ID
    /// </summary>
    /// <param name="function"></param>
    /// <param name="context"></param>
    /// <returns></returns>
    private FunctionReturnData GetItemOwnerID(CustomFunction function, Context context)
    {
        var resultData = GetReturnData();

        var returnData = function.GetArg(0).GetValue(context);
        var itemData = ItemModel.Instance.GetItemDataByID(returnData.IntValue);
        RecycleReturnData(returnData);

        // A missing item and a missing PartOfChrID value both give -1.
        if (itemData != null && itemData.TryGetCustomIntValue(ItemIntValueType.PartOfChrID, out var ownerID))
        {
            resultData.IntValue = ownerID;
        }
        else
        {
            resultData.IntValue = -1;
        }

        return resultData;
    }

    /// <summary>
    /// 获取物品的拥有者角色信息ID
    /// </summary>
    /// <param name="function"></param>
    /// <param name="context"></param>
    /// <returns></returns>
    private FunctionReturnData GetItemOwnerInfoID(CustomFunction function, Context context)
    {
        var resultData = GetReturnData();

        var returnData = function.GetArg(0).GetValue(context);
        var itemData = ItemModel.Instance.GetItemDataByID(returnData.IntValue);
        RecycleReturnData(returnData);

        // A missing item or missing stored info ID gives string.Empty rather than null.
        if (itemData != null && itemData.TryGetCustomStringValue(ItemStringValueType.PartOfChrInfoID, out var infoID))
        {
            resultData.ObjectValue = infoID;
        }
        else
        {
            resultData.ObjectValue = string.Empty;
        }

        return resultData;
    }

    /// <summary>
    /// 获取物品的拥有者名字
    /// </summary>
    /// <param name="function"></param>
    /// <param name="context"></param>
    /// <returns></returns>
    private FunctionReturnData GetItemOwnerName(CustomFunction function, Context context)
    {
        var resultData = GetReturnData();

        var returnData = function.GetArg(0).GetValue(context);
        var itemData = ItemModel.Instance.GetItemDataByID(returnData.IntValue);
        RecycleReturnData(returnData);

        // A missing item or missing stored name gives string.Empty rather than null.
        if (itemData != null && itemData.TryGetCustomStringValue(ItemStringValueType.PartOfChrName, out var name))
        {
            resultData.ObjectValue = name;
        }
        else
        {
            resultData.ObjectValue = string.Empty;
        }

        return resultData;
    }

    /// <summary>
    /// 两个条件满足 AND
    /// </summary>
    private FunctionReturnData AndCondition(CustomFunction function, Context context)
    {
        // Starts true and evaluates arguments 0 and 1 in order. Argument 1 is never evaluated when
        // argument 0 is false, so any side effects of its function are skipped.
        var result = GetReturnData();
        result.BoolValue = true;
        for (int i = 0; i < 2; i++)
        {
            var returnData = function.GetArg(i).GetValue(context);
            var pass = returnData.BoolValue;
            RecycleReturnData(returnData);
            if (!pass)
            {
                result.BoolValue = false;
                break;
            }
        }
        return result;
    }

    /// <summary>
    /// 检查节日是否开始
    /// </summary>
    private FunctionReturnData CheckFestival(CustomFunction function, Context context)
    {
        // The festival ID is read and its return object recycled before a fresh result is taken.
        var returnData = function.GetArg(0).GetValue(context);
        var festivalID = returnData.IntValue;
        RecycleReturnData(returnData);

        var result = GetReturnData();
        result.BoolValue = FestivalModel.Instance.IsFestivalStarted(festivalID);
        return result;
    }

    /// <summary>
    /// 两个条件其一满足 OR
    /// </summary>
    private FunctionReturnData OrCondition(CustomFunction function, Context context)
    {
        // Starts false. Argument 1 is evaluated only when argument 0 fails, mirroring
        // AndCondition.
        var result = GetReturnData();
        result.BoolValue = false;
        for (int i = 0; i < 2; i++)
        {
            var returnData = function.GetArg(i).GetValue(context);
            var pass = returnData.BoolValue;
            RecycleReturnData(returnData);
            if (pass)
            {
                result.BoolValue = true;
                break;
            }
        }
        return result;
    }


    /// <summary>
    /// 多个条件同时满足 AND
    /// </summary>
    private FunctionReturnData MultipleAndCondition(CustomFunction function, Context context)
    {
        var result = GetReturnData();
        result.BoolValue = true;

        // Every argument bound to parameter 0 is gathered into a list borrowed from ListPool. The
        // list is returned after the loop, and a break still falls through to the Recycle call.
        var argList = ListPool<FunctionArg>.Get();
        function.GetArgListByParamIndex(0, argList);

        // An empty list leaves the result true. Evaluation stops at the first false condition, so
        // later conditions are not run.
        for (int i = 0; i < argList.Count; i++)
        {
            var functionArg = argList[i];
            var returnData = functionArg.GetValue(context);
            var pass = returnData.BoolValue;
            RecycleReturnData(returnData);
            if (!pass)
            {
                result.BoolValue = false;
                break;
            }
        }

        ListPool<FunctionArg>.Recycle(argList);

        return result;
    }

    /// <summary>
    /// 多个条件 其一满足 OR
    /// </summary>
    private FunctionReturnData MultipleOrCondition(CustomFunction function, Context context)
    {
        var result = GetReturnData();
        result.BoolValue = false;

        var argList = ListPool<FunctionArg>.Get();
        function.GetArgListByParamIndex(0, argList);

        // An empty list leaves the result false. Evaluation stops at the first true condition.
        for (int i = 0; i < argList.Count; i++)
        {
            var functionArg = argList[i];
            var returnData = functionArg.GetValue(context);
            var pass = returnData.BoolValue;
            RecycleReturnData(returnData);
            if (pass)
            {
                result.BoolValue = true;
                break;
            }
        }
        ListPool<FunctionArg>.Recycle(argList);
        return result;
    }

    private FunctionReturnData CompareAlliance(CustomFunction function, Context context)
    {
        var returnData = function.GetArg(0).GetValue(context);
        var contactAlliance = returnData.ObjectValue as string;
        RecycleReturnData(returnData);

        returnData = function.GetArg(1).GetValue(context);
        var equal = (EqualType)returnData.IntValue;
        RecycleReturnData(returnData);

        returnData = function.GetArg(2).GetValue(context);
        var targetAlliance = returnData.ObjectValue as string;
        RecycleReturnData(returnData);

        var result = GetReturnData();
        // Any EqualType other than Equal is treated as not-equal. The == operator on strings
        // compares ordinally and treats two nulls as equal, so both arguments null with Equal
        // gives true.
        if (equal == EqualType.Equal)
        {
            result.BoolValue = contactAlliance == targetAlliance;
        }
        else
        {
            result.BoolValue = contactAlliance != targetAlliance;
        }
        return result;
    }

    /// <summary>
    /// 检查伤害来源类型
    /// </summary>
    private FunctionReturnData CheckRecieveDamageSourceType(CustomFunction function, Context context)
    {
        var result = GetReturnData();

        // The battle entity comes from the context's TriggerBattleEntity slot, not from an
        // argument. With no entity or no current damage data, arguments 0 and 1 are never
        // evaluated and the result stays untouched.
        var be = context.GetObjectArg<BattleEntity>(ContextArgType.TriggerBattleEntity);
        if (be != null)
        {
            if (be.TryGetCurrentDamageData(out var data))
            {
                // 等于 或者 是不等于
                var equalType = GetArgBoolValue(function, 0, context);

                // 伤害来源类型
                var attackSourceType = GetArgIntValue(function, 1, context);
                // Here argument 0 carries the flag and argument 1 the source type, which is
                // compared with the damage's SourceType as an int.
                result.BoolValue = (attackSourceType == (int)data.SourceType) == equalType;
            }
        }

        return result;
    }


    /// <summary>
    /// 检查是否在反击范围内
    /// </summary>
    /// <param name="function"></param>
    /// <param name="context"></param>
    /// <returns></returns>
    private FunctionReturnData CheckWithinCounterRange(CustomFunction function, Context context)
    {
        var result = GetReturnData();

        var battleEntity1 = GetArgObjectValue<BattleEntity>(function, 0, context);
        var equal = GetArgBoolValue(function, 1, context);
        var battleEntity2 = GetArgObjectValue<BattleEntity>(function, 2, context);
        // Both entities need a character. The range comes from entity 2's attack martial skill,
        // while entity 1 supplies only the target position.
        if (battleEntity1?.Chr != null && battleEntity2?.Chr != null)
        {
            var martialSkill = battleEntity2.Chr.GetAtkMartialSkill();
            var martialSkillType = battleEntity2.Chr.GetAtkMartialSkillType();
            var info = MartialSkillModel.Instance.GetSkillInfoByID(martialSkill.ID);
            // Only the first normal move listed for the attack skill type is used. Its
            // CounterDistanceMin and CounterDistanceMax bound the axial grid distance inclusively.
            // Example: min 1, max 2, distance 2 and flag true gives true. An empty or absent move
            // list leaves the result untouched.
            if (info.NormalMovesListMap.TryGetValue(martialSkillType, out var moveIDList) &&
                moveIDList.Count > 0)
            {
                var moveID = moveIDList[0];
                var moveInfo = info.GetMoveInfo(moveID);
                var min = moveInfo.GetProperty(MartialMoveProperty.CounterDistanceMin);
                var max = moveInfo.GetProperty(MartialMoveProperty.CounterDistanceMax);
                var distance = BattleGrid.GetAxialLength(battleEntity2.GridPos, battleEntity1.GridPos);
                result.BoolValue = (distance >= min && distance <= max) == equal;
            }
        }

        return result;
    }


    /// <summary>
    /// 选择伤害类型
    /// </summary>
    private FunctionReturnData CompareBattleDamageType(CustomFunction function, Context context)
    {
        var returnData = function.GetArg(0).GetValue(context);
        var isHit = returnData.IntValue;
        RecycleReturnData(returnData);

        returnData = function.GetArg(1).GetValue(context);
        var equal = (EqualType)returnData.IntValue;
        RecycleReturnData(returnData);

        returnData = function.GetArg(2).GetValue(context);
        var comparedIsHit = returnData.IntValue;
        RecycleReturnData(returnData);

        // Arguments 0 and 2 are compared as integers, with argument 1 choosing equal or not-equal
        // in the same way as CompareAlliance.
        var result = GetReturnData();
        if (equal == EqualType.Equal)
        {
            result.BoolValue = isHit == comparedIsHit;
        }
        else
        {
            result.BoolValue = isHit != comparedIsHit;
        }
        return result;
    }

    /// <summary>
    /// Decides whether battle entity 0 lies inside the cast area of a move used by the caster in
    /// argument 2; the move is named by the text in argument 3 and argument 1 is the flag. Any
    /// missing entity, skill or move returns early, before the flag is read.
    /// </summary>
    private FunctionReturnData IsBattleEntityInMoveRange(CustomFunction function, Context context)
    {
        var result = GetReturnData();
        var be = GetArgObjectValue<BattleEntity>(function, 0, context);
        if (be == null)
        {
            return result;
        }
        var caster = GetArgObjectValue<BattleEntity>(function, 2, context);
        if (caster == null)
        {
            return result;
        }

        var text = GetArgObjectValue<string>(function, 3, context);
        // ParseMartialMoveText yields a pair: Item1 is looked up as a skill ID, and Item2 as a
        // move ID on that skill.
        var parsedText = Util.ParseMartialMoveText(text);
        var skillInfo = MartialSkillModel.Instance.GetSkillInfoByID(parsedText.Item1);
        if (skillInfo == null)
        {
            return result;
        }
        var moveInfo = skillInfo.GetMoveInfo(parsedText.Item2);
        if (moveInfo == null)
        {
            return result;
        }
        var equal = GetArgBoolValue(function, 1, context);

        var skillType = moveInfo.GetProperty(MartialMoveProperty.CastAreaType);
        // Distance is the axial length on the battle grid from caster to target. Each shape below
        // tests it against properties of the move, and a cast area type that matches no case
        // leaves the result untouched.
        var distance = BattleGrid.GetAxialLength(caster.GridPos, be.GridPos);
        switch ((BattleCastAreaType)skillType)
        {
            // Point uses the inclusive band CastDistanceMin..CastDistanceMax. Example: min 2, max
            // 4 and distance 3 is inside.
            case BattleCastAreaType.Point:
                var min = moveInfo.GetProperty(MartialMoveProperty.CastDistanceMin);
                var max = moveInfo.GetProperty(MartialMoveProperty.CastDistanceMax);
                result.BoolValue = (distance <= max && distance >= min) == equal;
                break;
            // Line needs the target between 1 and CastAreaRadius away and IsInALine with the
            // caster. Outside that band the result is the negated flag, meaning "not in range".
            case BattleCastAreaType.Line:
                var range = moveInfo.GetProperty(MartialMoveProperty.CastAreaRadius);
                if (distance <= range && distance >= 1)
                {
                    result.BoolValue = BattleGrid.IsInALine(be.GridPos, caster.GridPos) == equal;
                }
                else
                {
                    result.BoolValue = equal == false;
                }
                break;
            // Circle widens the cast band by the radius on both sides, with the lower bound
            // floored at 0. Min 2, max 4, radius 1 gives 1..5. Min 0, max 4, radius 2 gives 0..6
            // rather than -2..6.
            case BattleCastAreaType.Circle:
                var circleMin = moveInfo.GetProperty(MartialMoveProperty.CastDistanceMin) - moveInfo.GetProperty(MartialMoveProperty.CastAreaRadius);
                if (circleMin < 0)
                {
                    circleMin = 0;
                }

                var circleMax = moveInfo.GetProperty(MartialMoveProperty.CastDistanceMax) + moveInfo.GetProperty(MartialMoveProperty.CastAreaRadius);
                result.BoolValue = (distance <= circleMax && distance >= circleMin) == equal;
                break;
            // Ring accepts only the exact distances i + radius and i - radius for each cast
            // distance i in min..max, dropping non-positive differences. Radius 1, min 2, max 3
            // collects 3, 1, 4 and 2, so distance 5 fails. The list is borrowed from ListPool for
            // the using block.
            case BattleCastAreaType.Ring:
                using (ListPool<int>.Block(out var axialLengthList))
                {
                    var axialLength = moveInfo.GetProperty(MartialMoveProperty.CastAreaRadius);
                    var startDistance = moveInfo.GetProperty(MartialMoveProperty.CastDistanceMin);
                    var endDistance = moveInfo.GetProperty(MartialMoveProperty.CastDistanceMax);
                    for (int i = startDistance; i <= endDistance; i++)
                    {
                        axialLengthList.Add(i + axialLength);
                        var subtractDistance = i - axialLength;
                        if (subtractDistance > 0)
                        {
                            axialLengthList.Add(subtractDistance);
                        }
                    }

                    result.BoolValue = axialLengthList.Contains(distance) == equal;
                }
                break;
            // Sector checks only the distance band 1..CastAreaRadius; no direction is tested here.
            case BattleCastAreaType.Sector:
                result.BoolValue = (distance <= moveInfo.GetProperty(MartialMoveProperty.CastAreaRadius) && distance >= 1) == equal;
                break;
        }

        return result;
    }

    /// <summary>
    /// 选择的单元格上是否有角色
    /// </summary>
    private FunctionReturnData IsEntityInGridCell(CustomFunction function, Context context)
    {
        var result = GetReturnData();

        var index = GetArgIntValue(function, 0, context);
        // Uses the battle grid held by BattleManager, and an index with no cell leaves the result
        // untouched. A cell that is not IsAvailable counts as occupied, so flag true asks for an
        // occupied cell.
        var currentValue = BattleManager.Instance.mGrid.TryGetCell(index, out var cell);
        if (currentValue)
        {
            var equal = GetArgBoolValue(function, 1, context);
            result.BoolValue = (!cell.IsAvailable()) == equal;
        }

        return result;
    }

    private FunctionReturnData CompareBattleGridCell(CustomFunction function, Context context)
    {
        var result = GetReturnData();

        var index = GetArgIntValue(function, 0, context);
        var value2 = GetArgIntValue(function, 2, context);
        // Both indexes must name existing cells in the battle grid before anything is compared.
        // After that, the check only compares the two index numbers, not cell contents.
        var currentValue = BattleManager.Instance.mGrid.TryGetCell(index, out var cell);
        var targetValue = BattleManager.Instance.mGrid.TryGetCell(value2, out cell);
        if (currentValue && targetValue)
        {
            var equal = GetArgBoolValue(function, 1, context);
            result.BoolValue = (index == value2) == equal;
        }
        return result;
    }


    private FunctionReturnData CompareBattleGridDirection(CustomFunction function, Context context)
    {
        var result = GetReturnData();
        var value1 = GetArgIntValue(function, 0, context);
        var value2 = GetArgIntValue(function, 2, context);
        var equal = GetArgBoolValue(function, 1, context);
        // Compares the raw integers from arguments 0 and 2 using the flag in argument 1. No grid
        // lookup or range check is made.
        result.BoolValue = (value1 == value2) == equal;
        return result;
    }

    private FunctionReturnData ValidateBattleCell(CustomFunction function, Context context)
    {
        var result = GetReturnData();
        var cellIndex = GetArgIntValue(function, 0, context);
        var validated = GetArgBoolValue(function, 1, context);
        // True when the cell's existence matches the flag. Example: an index with no cell and flag
        // false gives true.
        result.BoolValue = BattleManager.Instance.mGrid.TryGetCell(cellIndex, out var cell) == validated;
        return result;
    }

    private FunctionReturnData IsMoveActive(CustomFunction function, Context context)
    {
        var result = GetReturnData();

        var be = GetArgObjectValue<BattleEntity>(function, 0, context);
        // A missing battle entity returns before any other argument is read.
        if (be == null)
        {
            return result;
        }

        var text = GetArgObjectValue<string>(function, 1, context);
        var parsedText = Util.ParseMartialMoveText(text);

        var equal = GetArgBoolValue(function, 2, context);
        // The result is true when the negated IsMoveDeactive result for the parsed skill and move
        // matches the flag.
        result.BoolValue = (!be.IsMoveDeactive(parsedText.Item1, parsedText.Item2)) == equal;
        return result;
    }

    /// <summary>
    /// 对比角色的同盟 AllianceID
    /// </summary>
    private FunctionReturnData CompareCharacterFamily(CustomFunction function, Context context)
    {
        var result = GetReturnData();
        // BoolValue is set to false explicitly so a missing character yields false, and in that
        // case arguments 1 and 2 are never evaluated.
        result.BoolValue = false;

        var returnData = function.GetArg(0).GetValue(context);
        var chr = CharacterModel.Instance.GetChrByID(returnData.IntValue);
        RecycleReturnData(returnData);

        if (chr != null)
        {
            returnData = function.GetArg(1).GetValue(context);
            var targetAllianceID = returnData.ObjectValue as string;
            RecycleReturnData(returnData);

            returnData = function.GetArg(2).GetValue(context);
            var equal = returnData.BoolValue;
            RecycleReturnData(returnData);

            // Compares the character's Alliance string with argument 1 using string equality, then
            // matches the outcome against the flag. A null alliance and a null target count as
            // equal.
            result.BoolValue = (chr.Alliance == targetAllianceID) == equal;
        }
        return result;
    }

    /// <summary>
    /// 检查角色背叛状态 Character::Betrayed
    /// </summary>
    private FunctionReturnData CheckCharacterBetray(CustomFunction function, Context context)
    {
        // Argument 0's return object doubles as the result. Its BoolValue is reset to false before
        // IntValue is read as the character ID, and a found character's Betrayed flag replaces it.
        var returnData = function.GetArg(0).GetValue(context);
        returnData.BoolValue = false;
        var chr = CharacterModel.Instance.GetChrByID(returnData.IntValue);
        if (chr != null)
        {
            returnData.BoolValue = chr.Betrayed;
        }

        return returnData;
    }

    private FunctionReturnData CheckLover(CustomFunction function, Context context)
    {
        var result = GetReturnData();

        var chrID = GetArgIntValue(function, 0, context);
        var chrSocialData = SocialContactModel.Instance.GetSocialData(chrID);
        // No social data, or no mate at all, returns early and skips argument 1. Otherwise IsLover
        // decides for the ID in argument 1.
        if (chrSocialData == null || !chrSocialData.HasMate())
        {
            return result;
        }
        var mateID = GetArgIntValue(function, 1, context);
        result.BoolValue = chrSocialData.IsLover(mateID);

        return result;
    }

    private FunctionReturnData CheckMate(CustomFunction function, Context context)
    {
        var result = GetReturnData();

        var chrID = GetArgIntValue(function, 0, context);
        var chrSocialData = SocialContactModel.Instance.GetSocialData(chrID);
        // Same gate as CheckLover: HasMate must hold before IsMate is asked about argument 1.
        if (chrSocialData == null || !chrSocialData.HasMate())
        {
            return result;
        }
        var mateID = GetArgIntValue(function, 1, context);
        result.BoolValue = chrSocialData.IsMate(mateID);

        return result;
    }

    private FunctionReturnData CheckMaxFourProperty(CustomFunction function, Context context)
    {
        var result = GetReturnData();

        var chrID = GetArgIntValue(function, 0, context);
        var targetPropertyType = GetArgIntValue(function, 1, context);

        var chr = CharacterModel.Instance.GetChrByID(chrID);
        if (chr == null)
        {
            result.BoolValue = false;
            return result;
        }

        using (HashSetPool<int>.Block(out var propertySet))
        {
            // Makes two passes over the property types from LvLi while their integer value is at
            // most 3. The first pass finds the highest current value, and the second collects
            // every type sharing it, so all tied types count. Example: values 5, 8, 8, 3 put the
            // second and third types in the set.
            var maxValue = 0;
            for (var propertyType = CharacterPropertyType.LvLi; (int)propertyType <= 3; propertyType++)
            {
                var value = chr.GetCurrentValue(propertyType);
                if (value > maxValue)
                {
                    maxValue = value;
                }
            }
            // Because maxValue starts at 0, all-negative values leave the set empty and give
            // false, while all-zero values put every type in the set.
            for (var propertyType = CharacterPropertyType.LvLi; (int)propertyType <= 3; propertyType++)
            {
                var value = chr.GetCurrentValue(propertyType);
                if (value == maxValue)
                {
                    propertySet.Add((int)propertyType);
                }
            }

            result.BoolValue = propertySet.Contains(targetPropertyType);
        }

        return result;
    }

    private FunctionReturnData CheckInBattle(CustomFunction function, Context context)
    {
        var result = GetReturnData();

        var returnData = function.GetArg(0).GetValue(context);
        var chrID = returnData.IntValue;
        RecycleReturnData(returnData);

        // The character ID from argument 0 goes straight to BattleManager.IsBattleEntity. There is
        // no flag argument, so this only tests presence.
        result.BoolValue = BattleManager.Instance.IsBattleEntity(chrID);

        return result;
    }

    private FunctionReturnData CheckCharacterFamilyRelation(CustomFunction function, Context context)
    {
        // Argument 0's return object becomes the result, preset to false. Arguments 2 and 3 are
        // read only on a branch that reaches a level, so a failed lookup leaves them unevaluated.
        var result = function.GetArg(0).GetValue(context);
        result.BoolValue = false;

        var chr = CharacterModel.Instance.GetChrByID(result.IntValue);
        if (chr != null)
        {
            var returnData = function.GetArg(1).GetValue(context);
            var targetAllianceID = returnData.ObjectValue as string;
            RecycleReturnData(returnData);

            // A character outside a school is judged through its static info's AllianceID unless
            // Betrayed. A character in a school is judged through SchoolModel's relation to the
            // target alliance.
            if (!chr.IsJoinedSchool())
            {
                if (!chr.Betrayed)
                {
                    var chrInfo = CharacterModel.Instance.GetChrInfoByID(chr.InfoID);
                    returnData = function.GetArg(2).GetValue(context);
                    var currentLevel = returnData.IntValue;
                    RecycleReturnData(returnData);

                    returnData = function.GetArg(3).GetValue(context);
                    var targetLevel = returnData.IntValue;
                    RecycleReturnData(returnData);

                    // When the character's alliance is the target alliance, the fixed level 3 is
                    // passed to Util.Compare together with argument 3 and then argument 2.
                    if (chrInfo.AllianceID == targetAllianceID)
                    {
                        result.BoolValue = Util.Compare(3, targetLevel, currentLevel);
                    }
                    else
                    {
                        var allianceData = AllianceModel.Instance.GetAllianceData(chrInfo.AllianceID);
                        // Other alliances use the relation level stored in the character
                        // alliance's RelationMap. No entry for the target leaves the result false.
                        if (allianceData.RelationMap.TryGetValue(targetAllianceID, out var relation))
                        {
                            result.BoolValue = Util.Compare((int)relation.Level, targetLevel, currentLevel);
                        }
                    }
                }
                else
                {
                    returnData = function.GetArg(2).GetValue(context);
                    var currentLevel = returnData.IntValue;
                    RecycleReturnData(returnData);

                    returnData = function.GetArg(3).GetValue(context);
                    var targetLevel = returnData.IntValue;
                    RecycleReturnData(returnData);

                    // A betrayed character is compared at AllianceRelationLevel.Neutral, whatever
                    // the target alliance.
                    result.BoolValue = Util.Compare((int)AllianceRelationLevel.Neutral, targetLevel, currentLevel);
                }
            }
            else
            {
                // In a school, the level comes from the relation's GetActualLevel. No known
                // relation leaves the result false.
                if (SchoolModel.Instance.TryGetAllianceRelation(targetAllianceID, out var source))
                {
                    returnData = function.GetArg(2).GetValue(context);
                    var currentLevel = returnData.IntValue;
                    RecycleReturnData(returnData);

                    returnData = function.GetArg(3).GetValue(context);
                    var targetLevel = returnData.IntValue;
                    RecycleReturnData(returnData);
                    result.BoolValue = Util.Compare((int)source.GetActualLevel(), targetLevel, currentLevel);
                }
            }
        }

        return result;
    }

    private FunctionReturnData CheckPlayerFamilyRelation(CustomFunction function, Context context)
    {
        // Argument 0's object is reused as the result and still holds the target alliance ID in
        // ObjectValue. Arguments 1 and 2 are read only if SchoolModel knows a relation to that
        // alliance; Util.Compare then gets the actual level, argument 2 and argument 1, in that
        // order.
        var returnData = function.GetArg(0).GetValue(context);
        var targetAllianceID = returnData.ObjectValue as string;
        returnData.BoolValue = false;

        if (SchoolModel.Instance.TryGetAllianceRelation(targetAllianceID, out var source))
        {
            var argData = function.GetArg(1).GetValue(context);
            var currentLevel = argData.IntValue;
            RecycleReturnData(argData);

            argData = function.GetArg(2).GetValue(context);
            var targetLevel = argData.IntValue;
            RecycleReturnData(argData);

            returnData.BoolValue = Util.Compare((int)source.GetActualLevel(), targetLevel, currentLevel);
        }

        return returnData;
    }

    private FunctionReturnData CheckAllianceLeader(CustomFunction function, Context context)
    {
        FunctionReturnData result = GetReturnData();

        var entityID = GetArgIntValue(function, 0, context);
        var isNotLeaderValue = GetArgBoolValue(function, 1, context);

        // The integer in argument 0 is looked up as a character ID through GetEntityByChrID. A
        // result that is not a CharacterEntity becomes null through the as-cast.
        var entity = MapEntityModel.Instance.GetEntityByChrID(entityID) as CharacterEntity;
        // The result starts as the negated flag and becomes the flag itself only when the entity's
        // InfoID equals the LeaderID of some alliance in AllianceInfoMap. A missing entity keeps
        // the negated flag. Example: flag true and an entity that leads an alliance gives true.
        result.BoolValue = !isNotLeaderValue;
        if (entity != null)
        {
            foreach (var pair in AllianceModel.Instance.AllianceInfoMap)
            {
                // Alliances with a null or empty LeaderID are skipped, so an empty leader ID can
                // never produce a match.
                if (string.IsNullOrEmpty(pair.Value.LeaderID))
                {
                    continue;
                }

                if (pair.Value.LeaderID == entity.InfoID)
                {
                    result.BoolValue = isNotLeaderValue;
                    break;
                }
            }
        }

        return result;
    }
}
