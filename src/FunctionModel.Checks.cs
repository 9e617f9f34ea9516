/*
 * Implements script-callable checks and battle actions as private methods of FunctionModel. Each
 * method takes a CustomFunction and a Context, evaluates its arguments by index through
 * GetArg(i).GetValue(context) or the GetArgIntValue, GetArgBoolValue and GetArgObjectValue
 * helpers, and returns a FunctionReturnData. Argument data that is no longer needed is passed to
 * RecycleReturnData, and several methods reuse argument 0's data as the result instead of calling
 * GetReturnData. Many checks take a bool named reserve and return condition == reserve, so true
 * asks for the condition to hold and false asks for it to fail. Lookups go through singleton
 * models (CharacterModel, ItemModel, QuestModel, TriggerModel, SchoolModel, MapEntityModel,
 * ContextModel) and BattleManager, and the action methods return null.
 */
using Custom;
using System;
using System.Linq;
using UnityEngine;

// 函数
// 如果需要缓存返回值，调用相应的RecycleReturnData方法
public partial class FunctionModel : ModelBase<FunctionModel>, IModel
{
    /// <summary>
    /// 将浮点数限制在指定范围内
    /// </summary>
    private FunctionReturnData ClampFloat(CustomFunction function, Context context)
    {
        // Argument 0's data is reused as the result, so only the bound arguments 1 and 2 are
        // passed to RecycleReturnData; the caller gets back the same instance that argument 0
        // produced.
        FunctionReturnData returnData = function.GetArg(0).GetValue(context);
        FunctionReturnData minData = function.GetArg(1).GetValue(context);
        FunctionReturnData maxData = function.GetArg(2).GetValue(context);
        float value = returnData.FloatValue;
        float min = minData.FloatValue;
        float max = maxData.FloatValue;
        RecycleReturnData(minData);
        RecycleReturnData(maxData);
        // Mathf.Clamp with value 12, min 0 and max 10 yields 10, and with value -3 it yields 0.
        returnData.FloatValue = Mathf.Clamp(value, min, max);
        return returnData;
    }

    /// <summary>
    /// 取指定范围内的随机浮点数
    /// </summary>
    private FunctionReturnData RandFloat(CustomFunction function, Context context)
    {
        // Argument 0 is the lower bound and argument 1 the upper bound, whatever the local names
        // say. Argument 0's data becomes the result, so only argument 1's data is recycled.
        FunctionReturnData returnData = function.GetArg(0).GetValue(context);
        FunctionReturnData minData = function.GetArg(1).GetValue(context);
        float min = returnData.FloatValue;
        float max = minData.FloatValue;
        RecycleReturnData(minData);
        // The float overload of UnityEngine.Random.Range includes both bounds, so Range(2, 5) can
        // return 5.
        returnData.FloatValue = UnityEngine.Random.Range(min, max);
        return returnData;
    }

    /// <summary>
    /// 判断两个布尔值是否相等
    /// </summary>
    private FunctionReturnData BooleanComparison(CustomFunction function, Context context)
    {
        // Each argument is read and recycled before the next one is evaluated, so only one
        // argument's data is held at a time, and the result comes from a fresh GetReturnData call.
        FunctionReturnData returnData = function.GetArg(0).GetValue(context);
        bool boolValue1 = returnData.BoolValue;
        RecycleReturnData(returnData);
        returnData = function.GetArg(1).GetValue(context);
        // Argument 1 is cast to EqualType. Only EqualType.Equal selects ==, and every other value
        // falls through to the != branch.
        EqualType equalType = (EqualType)returnData.IntValue;
        RecycleReturnData(returnData);
        returnData = function.GetArg(2).GetValue(context);
        bool boolValue2 = returnData.BoolValue;
        RecycleReturnData(returnData);
        FunctionReturnData res = GetReturnData();
        if (equalType == EqualType.Equal)
        {
            res.BoolValue = boolValue1 == boolValue2;
        }
        else
        {
            res.BoolValue = boolValue1 != boolValue2;
        }
        return res;
    }

    /// <summary>
    /// 比较两个数值
    /// </summary>
    private FunctionReturnData CompareValue(CustomFunction function, Context context)
    {
        // Argument 0 is the value, argument 1 (a) is an int passed in Util.Compare's third
        // position, and argument 2 (b) is the operand it is compared against.
        FunctionReturnData returnData = function.GetArg(0).GetValue(context);
        FunctionReturnData aData = function.GetArg(1).GetValue(context);
        FunctionReturnData bData = function.GetArg(2).GetValue(context);
        int value = returnData.IntValue;
        int a = aData.IntValue;
        int b = bData.IntValue;
        RecycleReturnData(aData);
        RecycleReturnData(bData);
        // The call order is (arg 0, arg 2, arg 1), which puts argument 1 in the same slot where
        // CompareFloat passes its int type. Swapping a and b here would change which argument
        // fills that slot.
        returnData.BoolValue = Util.Compare(value, b, a);
        return returnData;
    }

    /// <summary>
    /// 比较两个浮点数
    /// </summary>
    private FunctionReturnData CompareFloat(CustomFunction function, Context context)
    {
        // This has the same layout as CompareValue but uses floats: argument 1 is the int
        // comparison type and argument 2 the float operand. Argument 0's data carries the bool
        // result back.
        FunctionReturnData returnData = function.GetArg(0).GetValue(context);
        FunctionReturnData typeData = function.GetArg(1).GetValue(context);
        FunctionReturnData floatData = function.GetArg(2).GetValue(context);
        float value = returnData.FloatValue;
        int type = typeData.IntValue;
        float floatValue = floatData.FloatValue;
        RecycleReturnData(typeData);
        RecycleReturnData(floatData);
        // For example, a value of 7.5 against an operand of 5 is decided by whatever comparison
        // the type integer selects inside Util.Compare.
        returnData.BoolValue = Util.Compare(value, floatValue, type);
        return returnData;
    }

    /// <summary>
    /// 检查当前是否可以反击
    /// </summary>
    private FunctionReturnData CheckCounter(CustomFunction function, Context context)
    {
        // The result comes from GetReturnData rather than from an argument, because all three
        // argument instances are recycled as soon as their values are read.
        FunctionReturnData resData = GetReturnData();
        FunctionReturnData returnData = function.GetArg(0).GetValue(context);
        BattleEntity src = returnData.ObjectValue as BattleEntity;
        RecycleReturnData(returnData);
        returnData = function.GetArg(1).GetValue(context);
        bool reserve = returnData.BoolValue;
        RecycleReturnData(returnData);
        returnData = function.GetArg(2).GetValue(context);
        BattleEntity target = returnData.ObjectValue as BattleEntity;
        RecycleReturnData(returnData);
        bool flag = false;
        // Null source or target entities, and pairs that AllowCounterAttack rejects, skip the
        // random roll entirely and leave flag false.
        if (target != null && src != null && src.AllowCounterAttack(target, false))
        {
            // The CounterAttack property is scaled by 0.01, so a value of 25 gives a rate of 0.25.
            // Random.value below that succeeds about a quarter of the time, and a property of 0 or
            // less can never succeed.
            float rate = src.Chr.GetCurrentValue(CharacterPropertyType.CounterAttack) * 0.01f;
            if (UnityEngine.Random.value < rate)
            {
                flag = true;
            }
        }
        // For example, a failed roll with reserve false returns true, so a script can branch on
        // "did not counter".
        resData.BoolValue = flag == reserve;
        return resData;
    }

    /// <summary>
    /// 反击
    /// </summary>
    private FunctionReturnData CounterAttack(CustomFunction function, Context context)
    {
        // Argument 0 is the entity that would counter, and argument 1 is the entity being
        // countered. Both argument instances are recycled immediately because the method never
        // produces a result value.
        FunctionReturnData returnData = function.GetArg(0).GetValue(context);
        BattleEntity src = returnData.ObjectValue as BattleEntity;
        RecycleReturnData(returnData);
        returnData = function.GetArg(1).GetValue(context);
        BattleEntity target = returnData.ObjectValue as BattleEntity;
        RecycleReturnData(returnData);
        // All conditions must hold: the source is not already flagged BeCounterAttack, the two
        // entities are on different teams, and the target is the entity whose ID BattleManager
        // reports as current.
        if (src != null && src.BeCounterAttack == false && target != null &&
            src.Team != target.Team && target.ID == BattleManager.Instance.CurrentEntityID)
        {
            // When the target's current action is in use, the source must appear in that action's
            // Targets list. When the action is not in use, the counterattack goes ahead without
            // that membership test.
            if (target.CurrentAction.InUse)
            {
                bool flag = false;
                foreach (var item in target.CurrentAction.Targets)
                {
                    if (item.ID == src.ID)
                    {
                        flag = true;
                        break;
                    }
                }
                if (flag == false)
                {
                    // This early exit returns null just like the normal end of the method, so
                    // callers cannot tell a skipped counterattack from a performed one by the
                    // return value.
                    return null;
                }
            }
            src.CounterAttack(target, 1f);
        }
        return null;
    }

    /// <summary>
    /// 生成指定角色ID的战斗实体
    /// </summary>
    private FunctionReturnData CreateBattleEntity(CustomFunction function, Context context)
    {
        // The character ID is in argument 2 and is validated before arguments 0 (team) and 1
        // (amount) are read, so an unknown ID returns before those arguments are evaluated.
        string chrID = GetArgObjectValue<string>(function, 2, context);
        CharacterInfo info = SingletonMonoBehaviour<CharacterModel>.Instance.GetChrInfoByID(chrID);
        if (info == null) return null;
        int team = GetArgIntValue(function, 0, context);
        int amount = GetArgIntValue(function, 1, context);
        // An amount of zero or less spawns nothing. Each iteration generates a separate Character
        // from the same ID.
        for (int i = 0; i < amount; i++)
        {
            Character chr = SingletonMonoBehaviour<CharacterModel>.Instance.GenerateCharacter(chrID);
            // If BattleManager refuses the summon, the just-generated character is removed from
            // CharacterModel again via RemoveChr(chr.ID, false), so refused summons are undone one
            // by one inside the loop.
            if (BattleManager.Instance.AddSummonedEntity(chr, team) == false)
            {
                SingletonMonoBehaviour<CharacterModel>.Instance.RemoveChr(chr.ID, false);
            }
        }
        return null;
    }

    /// <summary>
    /// 在指定网格生成指定战斗实体
    /// </summary>
    private FunctionReturnData CreateBattleEntityInGridCell(CustomFunction function, Context context)
    {
        // Argument 0 is the grid cell ID, argument 1 the team and argument 2 the character ID. An
        // unknown cell ID spawns nothing and leaves arguments 1 and 2 unevaluated.
        int gridID = GetArgIntValue(function, 0, context);
        if (BattleManager.Instance.mGrid.TryGetCell(gridID, out var cell))
        {
            string chrID = GetArgObjectValue<string>(function, 2, context);
            CharacterInfo info = SingletonMonoBehaviour<CharacterModel>.Instance.GetChrInfoByID(chrID);
            if (info == null) return null;
            // An unavailable cell does not abort the summon. It is replaced by null, and placement
            // with a null cell is left to AddSummonedEntity.
            if (cell.IsAvailable() == false) cell = null;
            int team = GetArgIntValue(function, 1, context);
            Character chr = SingletonMonoBehaviour<CharacterModel>.Instance.GenerateCharacter(chrID);
            // This method summons exactly one entity, unlike CreateBattleEntity's amount loop, and
            // it undoes a refused summon the same way.
            if (BattleManager.Instance.AddSummonedEntity(chr, team, cell) == false)
            {
                SingletonMonoBehaviour<CharacterModel>.Instance.RemoveChr(chr.ID, false);
            }
        }
        return null;
    }

    /// <summary>
    /// 移动战斗实体到指定网格
    /// </summary>
    private FunctionReturnData MoveBattleEntity(CustomFunction function, Context context)
    {
        // The destination cell from argument 1 must exist and be available before argument 0's
        // entity is even evaluated. A missing cell, an unavailable cell or a null entity results
        // in no move.
        int gridID = GetArgIntValue(function, 1, context);
        if (BattleManager.Instance.mGrid.TryGetCell(gridID, out var cell) && cell.IsAvailable())
        {
            BattleEntity entity = GetArgObjectValue<BattleEntity>(function, 0, context);
            if (entity != null)
            {
                entity.MoveTo(cell, true);
            }
        }
        return null;
    }

    /// <summary>
    /// 播放指定武功的攻击动作
    /// </summary>
    private FunctionReturnData PlayAtkMartialAnim(CustomFunction function, Context context)
    {
        // A null entity or an unknown martial skill ID each return null early. The method always
        // returns null, since it only drives the view.
        BattleEntity entity = GetArgObjectValue<BattleEntity>(function, 0, context);
        if (entity == null) return null;
        string martialID = GetArgObjectValue<string>(function, 1, context);
        MartialSkillInfo skillInfo = SingletonMonoBehaviour<MartialSkillModel>.Instance.GetSkillInfoByID(martialID);
        if (skillInfo == null) return null;
        // Argument 2 is an index passed to GetAnimInfo to pick one of the skill's animation
        // entries. The view is fetched from BattleManager by the entity's ID.
        int idx = GetArgIntValue(function, 2, context);
        BattleEntityView view = BattleManager.Instance.GetEntityViewByID(entity.ID);
        var animInfo = skillInfo.GetAnimInfo(idx);
        view.PlayAnim(animInfo);
        return null;
    }

    /// <summary>
    /// 根据比较方式判断两个字符串是否相等
    /// </summary>
    private FunctionReturnData CheckString(CustomFunction function, Context context)
    {
        // Argument 0's data is reused as the result, which is why only arguments 1 and 2 are
        // recycled below.
        FunctionReturnData strData1 = function.GetArg(0).GetValue(context); // 字符串1
        FunctionReturnData strData2 = function.GetArg(1).GetValue(context); // 字符串2
        FunctionReturnData isEqualData = function.GetArg(2).GetValue(context); // 是否完全相等
        string str1 = strData1.ObjectValue as string;
        string str2 = strData2.ObjectValue as string;
        bool isEqual = isEqualData.BoolValue;
        RecycleReturnData(strData2);
        RecycleReturnData(isEqualData);
        if (isEqual)
        {
            // The static string.Equals compares by value and also accepts nulls, so two null
            // strings count as equal.
            strData1.BoolValue = string.Equals(str1, str2);
        }
        else
        {
            // In non-exact mode argument 2 is ignored in favour of a substring test. For example,
            // "sword of fire" with "fire" gives true here, but false in exact mode.
            strData1.BoolValue = str1.Contains(str2);
        }
        return strData1;
    }

    /// <summary>
    /// 检查角色是否安排到指定课程
    /// </summary>
    private FunctionReturnData CheckCharacterDispatch(CustomFunction function, Context context)
    {
        // The character is looked up by argument 0's IntValue. If it is missing, the result is
        // false regardless of reserve, and arguments 1 and 2 are never evaluated.
        FunctionReturnData chrData = function.GetArg(0).GetValue(context);
        Character chr = SingletonMonoBehaviour<CharacterModel>.Instance.GetChrByID(chrData.IntValue);
        if (chr == null)
        {
            chrData.BoolValue = false;
            return chrData;
        }
        WorkData work = SingletonMonoBehaviour<SchoolModel>.Instance.GetWorkData(chr.ID);
        if (work != null)
        {
            FunctionReturnData dispatchData = function.GetArg(1).GetValue(context);
            FunctionReturnData reserveData = function.GetArg(2).GetValue(context);
            int dispatch = dispatchData.IntValue;
            bool reserve = reserveData.BoolValue;
            RecycleReturnData(dispatchData);
            RecycleReturnData(reserveData);
            // Because == is left-associative, this reads ((int)work.Dispatch == dispatch) ==
            // reserve. For example, Dispatch 2 with dispatch 2 and reserve false gives false,
            // while dispatch 3 gives true.
            chrData.BoolValue = (int)work.Dispatch == dispatch == reserve;
        }
        else
        {
            // A character with no WorkData fails the check even when reserve is false.
            chrData.BoolValue = false;
        }
        return chrData;
    }

    /// <summary>
    /// 检查角色当前课程安排
    /// </summary>
    private FunctionReturnData CheckCharacterSchedule(CustomFunction function, Context context)
    {
        FunctionReturnData chrData = function.GetArg(0).GetValue(context);
        Character chr = SingletonMonoBehaviour<CharacterModel>.Instance.GetChrByID(chrData.IntValue);
        // A missing character and a missing WorkData fall into the same false path, unlike
        // CheckCharacterDispatch, which handles them separately.
        WorkData work = chr != null ? SingletonMonoBehaviour<SchoolModel>.Instance.GetWorkData(chr.ID) : null;
        if (work != null)
        {
            FunctionReturnData scheduleData = function.GetArg(1).GetValue(context);
            FunctionReturnData reserveData = function.GetArg(2).GetValue(context);
            int schedule = scheduleData.IntValue;
            bool reserve = reserveData.BoolValue;
            RecycleReturnData(scheduleData);
            RecycleReturnData(reserveData);
            // This parses like the Dispatch check: the Schedule enum is compared as an int with
            // argument 1, and that bool is then compared with reserve.
            chrData.BoolValue = (int)work.Schedule == schedule == reserve;
        }
        else
        {
            chrData.BoolValue = false;
        }
        return chrData;
    }

    /// <summary>
    /// 检查角色是否在校内
    /// </summary>
    private FunctionReturnData CheckCharacterInSchool(CustomFunction function, Context context)
    {
        FunctionReturnData chrData = function.GetArg(0).GetValue(context);
        Character chr = SingletonMonoBehaviour<CharacterModel>.Instance.GetChrByID(chrData.IntValue);
        // Unlike the two methods above, reserve is read before the character check, so argument 1
        // is always evaluated.
        FunctionReturnData reserveData = function.GetArg(1).GetValue(context);
        bool reserve = reserveData.BoolValue;
        RecycleReturnData(reserveData);
        if (chr != null)
        {
            chrData.BoolValue = chr.IsInSchool() == reserve;
        }
        else
        {
            // A missing character gives false even when reserve asks for "not in school".
            chrData.BoolValue = false;
        }
        return chrData;
    }

    /// <summary>
    /// 判断角色是否是指定角色
    /// </summary>
    private FunctionReturnData CheckCharacter(CustomFunction function, Context context)
    {
        // This is a pure ID comparison with no CharacterModel lookup, so IDs of characters that do
        // not exist still compare. Argument 0 is one ID, argument 1 is reserve and argument 2 is
        // the other ID.
        FunctionReturnData data = function.GetArg(0).GetValue(context);
        int chrID = data.IntValue;
        RecycleReturnData(data);
        data = function.GetArg(1).GetValue(context);
        bool reserve = data.BoolValue;
        RecycleReturnData(data);
        data = function.GetArg(2).GetValue(context);
        int targetID = data.IntValue;
        RecycleReturnData(data);
        FunctionReturnData resData = GetReturnData();
        // For example, chrID 5 and targetID 7 with reserve false gives (false) == false, which is
        // true.
        resData.BoolValue = (chrID == targetID) == reserve;
        return resData;
    }

    /// <summary>
    /// 判断角色InfoID是否相同
    /// </summary>
    private FunctionReturnData CheckCharacterInfo(CustomFunction function, Context context)
    {
        // Here reserve is argument 2, not argument 1 as in CheckCharacter. Argument 0's data is
        // reused as the result.
        FunctionReturnData resData = function.GetArg(0).GetValue(context);
        FunctionReturnData returnData = function.GetArg(1).GetValue(context);
        FunctionReturnData reserveData = function.GetArg(2).GetValue(context);
        string infoID = resData.ObjectValue as string;
        string infoID2 = returnData.ObjectValue as string;
        bool reserve = reserveData.BoolValue;
        RecycleReturnData(returnData);
        RecycleReturnData(reserveData);
        // The if/else amounts to string.Equals(infoID, infoID2) == reserve. Two null info IDs
        // count as equal.
        if (reserve)
        {
            resData.BoolValue = string.Equals(infoID, infoID2);
        }
        else
        {
            resData.BoolValue = string.Equals(infoID, infoID2) == false;
        }
        return resData;
    }

    /// <summary>
    /// 检查物品ID是否相同
    /// </summary>
    private FunctionReturnData CheckItemData(CustomFunction function, Context context)
    {
        // The IDs come from arguments 0 and 2, with reserve in the middle position as argument 1,
        // the same layout as CheckCharacter.
        FunctionReturnData resData = GetReturnData();
        int id = GetArgIntValue(function, 0, context);
        int id2 = GetArgIntValue(function, 2, context);
        bool reserve = GetArgBoolValue(function, 1, context);
        // For example, ids 12 and 12 with reserve true give true, and the same ids with reserve
        // false give false.
        resData.BoolValue = (id == id2) == reserve;
        return resData;
    }

    /// <summary>
    /// 检查物品InfoID是否相同
    /// </summary>
    private FunctionReturnData CheckItemInfo(CustomFunction function, Context context)
    {
        // This mirrors CheckCharacterInfo: string info IDs are in arguments 0 and 1, and reserve
        // is in argument 2, which differs from CheckItemData's middle-position reserve.
        FunctionReturnData resData = function.GetArg(0).GetValue(context);
        FunctionReturnData returnData = function.GetArg(1).GetValue(context);
        FunctionReturnData reserveData = function.GetArg(2).GetValue(context);
        string infoID = resData.ObjectValue as string;
        string infoID2 = returnData.ObjectValue as string;
        bool reserve = reserveData.BoolValue;
        RecycleReturnData(returnData);
        RecycleReturnData(reserveData);
        if (reserve)
        {
            resData.BoolValue = string.Equals(infoID, infoID2);
        }
        else
        {
            resData.BoolValue = string.Equals(infoID, infoID2) == false;
        }
        return resData;
    }

    /// <summary>
    /// 检查物品info属性值是否包含属性
    /// </summary>
    private FunctionReturnData CheckItemInfoAttributes(CustomFunction function, Context context)
    {
        // If the info ID is unknown, BoolValue is never assigned, so the result is whatever
        // GetReturnData supplies, and arguments 1 and 2 are not evaluated.
        FunctionReturnData resData = GetReturnData();
        string infoID = GetArgObjectValue<string>(function, 0, context);
        if (SingletonMonoBehaviour<ItemModel>.Instance.TryGetItemInfo(infoID, out var info))
        {
            bool reserve = GetArgBoolValue(function, 1, context);
            int attributes = GetArgIntValue(function, 2, context);
            // The int in argument 2 is cast to ItemInfoAttributes, and CheckAttributes decides how
            // it is matched against the info.
            resData.BoolValue = (info.CheckAttributes((ItemInfoAttributes)attributes)) == reserve;
        }
        return resData;
    }

    /// <summary>
    /// 检查物品是否已收集
    /// </summary>
    private FunctionReturnData CheckItemCollected(CustomFunction function, Context context)
    {
        // There is no reserve argument, so the result is CheckCollected's value directly. An
        // unknown info ID leaves BoolValue unassigned.
        FunctionReturnData resData = GetReturnData();
        FunctionReturnData infoIDData = function.GetArg(0).GetValue(context);
        if (SingletonMonoBehaviour<ItemModel>.Instance.TryGetItemInfo(infoIDData.ObjectValue as string, out var info))
        {
            resData.BoolValue = info.CheckCollected();
        }
        // The info ID data is recycled only after the lookup because its ObjectValue is read
        // inline in the TryGetItemInfo call.
        RecycleReturnData(infoIDData);
        return resData;
    }

    /// <summary>
    /// 检查物品info主角性别需求
    /// </summary>
    private FunctionReturnData CheckItemGenderRequirement(CustomFunction function, Context context)
    {
        FunctionReturnData resData = GetReturnData();
        // Reserve is read before the lookup because both branches need it. The gender integer in
        // argument 2 is evaluated only when the info exists.
        string infoID = GetArgObjectValue<string>(function, 0, context);
        bool reserve = GetArgBoolValue(function, 1, context);
        if (SingletonMonoBehaviour<ItemModel>.Instance.TryGetItemInfo(infoID, out var info))
        {
            int gender = GetArgIntValue(function, 2, context);
            resData.BoolValue = info.GenderFlag.IsMatchGender(gender) == reserve;
        }
        else
        {
            // An unknown info ID counts as not meeting the requirement: reserve true gives false,
            // and reserve false gives true.
            resData.BoolValue = reserve == false;
        }
        return resData;
    }

    /// <summary>
    /// 检查触发器启用状态
    /// </summary>
    private FunctionReturnData CheckTrigger(CustomFunction function, Context context)
    {
        FunctionReturnData resData = GetReturnData();
        // Both arguments are read and recycled one after the other before the model is queried,
        // and the result comes from GetReturnData.
        FunctionReturnData triggerIDData = function.GetArg(0).GetValue(context); // 触发器ID
        string triggerID = triggerIDData.ObjectValue as string;
        RecycleReturnData(triggerIDData);
        FunctionReturnData isEnabledData = function.GetArg(1).GetValue(context); // 是否启用
        bool isEnabled = isEnabledData.BoolValue;
        RecycleReturnData(isEnabledData);
        // Argument 1 is compared directly with the enabled state, so passing true asks "is it
        // enabled" and false asks "is it disabled".
        resData.BoolValue = (SingletonMonoBehaviour<TriggerModel>.Instance.IsTriggerEnabled(triggerID) == isEnabled);
        return resData;
    }

    /// <summary>
    /// 检查触发器条件是否满足
    /// </summary>
    private FunctionReturnData CheckTriggerCondition(CustomFunction function, Context context)
    {
        string triggerID = GetArgObjectValue<string>(function, 0, context);
        bool reserve = GetArgBoolValue(function, 1, context);
        FunctionReturnData resData = GetReturnData();
        // A temporary context is obtained from ContextModel based on the caller's context and
        // passed to CheckCondition instead of the caller's own context.
        Context tmpContext = SingletonMonoBehaviour<ContextModel>.Instance.GetContext(context, false);
        resData.BoolValue = SingletonMonoBehaviour<TriggerModel>.Instance.CheckCondition(triggerID, false, tmpContext) == reserve;
        // The temporary context is recycled only after CheckCondition has finished with it.
        // Recycling it earlier would hand CheckCondition a context that had already been given
        // back to ContextModel.
        SingletonMonoBehaviour<ContextModel>.Instance.Recycle(tmpContext);
        return resData;
    }

    /// <summary>
    /// 检查角色性别
    /// </summary>
    private FunctionReturnData CheckGender(CustomFunction function, Context context)
    {
        FunctionReturnData res = GetReturnData();
        // Arguments 1 (gender) and 2 (reserve) are evaluated only when a character with argument
        // 0's ID exists, reusing the idData variable for each.
        FunctionReturnData idData = function.GetArg(0).GetValue(context); // 角色ID
        int id = idData.IntValue;
        RecycleReturnData(idData);
        Character chr = SingletonMonoBehaviour<CharacterModel>.Instance.GetChrByID(id);
        if (chr != null)
        {
            idData = function.GetArg(1).GetValue(context); // 性别
            int gender = idData.IntValue;
            RecycleReturnData(idData);
            idData = function.GetArg(2).GetValue(context);
            bool reserve = idData.BoolValue;
            RecycleReturnData(idData);
            // The character's Gender is compared as an int with argument 1, and that bool is then
            // compared with reserve.
            res.BoolValue = (chr.Gender == gender) == reserve;
        }
        else
        {
            // A missing character gives false regardless of reserve, whereas CheckCharacterNature
            // returns reserve == false in that case.
            res.BoolValue = false;
        }
        return res;
    }

    /// <summary>
    /// 检查角色某个属性值
    /// </summary>
    private FunctionReturnData CheckSpecificCharacterAttribute(CustomFunction function, Context context)
    {
        FunctionReturnData res = GetReturnData();
        FunctionReturnData idData = function.GetArg(0).GetValue(context); // 角色ID
        int id = idData.IntValue;
        RecycleReturnData(idData);
        Character chr = SingletonMonoBehaviour<CharacterModel>.Instance.GetChrByID(id);
        if (chr != null)
        {
            // This takes four arguments: character ID, property type (cast to
            // CharacterPropertyType), comparison type and int value, each recycled right after it
            // is read.
            idData = function.GetArg(1).GetValue(context); // 属性类型
            CharacterPropertyType attribute = (CharacterPropertyType)idData.IntValue;
            RecycleReturnData(idData);
            idData = function.GetArg(2).GetValue(context); // 比较方式
            int type = idData.IntValue;
            RecycleReturnData(idData);
            idData = function.GetArg(3).GetValue(context);
            int value = idData.IntValue;
            RecycleReturnData(idData);
            // The current property value goes first and the expected value second, with the
            // comparison type last, the same order CompareFloat uses.
            res.BoolValue = Util.Compare(chr.GetCurrentValue(attribute), value, type);
        }
        else
        {
            res.BoolValue = false;
        }
        return res;
    }

    /// <summary>
    /// 检查角色指定武功
    /// </summary>
    private FunctionReturnData CheckSpecificCharacterMartialSkill(CustomFunction function, Context context)
    {
        FunctionReturnData resData = GetReturnData();
        FunctionReturnData idData = function.GetArg(0).GetValue(context); // 角色ID
        Character chr = SingletonMonoBehaviour<CharacterModel>.Instance.GetChrByID(idData.IntValue);
        if (chr != null)
        {
            FunctionReturnData martialIDData = function.GetArg(1).GetValue(context);
            FunctionReturnData typeData = function.GetArg(2).GetValue(context);
            FunctionReturnData valueData = function.GetArg(3).GetValue(context);
            string martialID = martialIDData.ObjectValue as string;
            int type = typeData.IntValue;
            int value = valueData.IntValue;
            int tmp = 0;
            // A skill the character does not have leaves tmp at 0, so it compares as level 0. For
            // example, checking a level against 0 can pass for an unlearned skill depending on the
            // comparison type.
            MartialSkillData data = chr.GetMartialSkillDataByID(martialID);
            if (data != null)
            {
                tmp = data.Lvl;
            }
            // The three argument instances are recycled only after the comparison. A missing
            // character leaves BoolValue unassigned and arguments 1 to 3 unevaluated.
            resData.BoolValue = Util.Compare(tmp, value, type);
            RecycleReturnData(martialIDData);
            RecycleReturnData(typeData);
            RecycleReturnData(valueData);
        }
        RecycleReturnData(idData);
        return resData;
    }

    /// <summary>
    /// 检查角色性格
    /// </summary>
    private FunctionReturnData CheckCharacterNature(CustomFunction function, Context context)
    {
        FunctionReturnData resData = GetReturnData();
        FunctionReturnData idData = function.GetArg(0).GetValue(context); // 角色ID
        Character chr = SingletonMonoBehaviour<CharacterModel>.Instance.GetChrByID(idData.IntValue);
        // Reserve is read before the character check because the missing-character branch also
        // needs it.
        FunctionReturnData reserveData = function.GetArg(1).GetValue(context);
        bool reserve = reserveData.BoolValue;
        if (chr != null)
        {
            FunctionReturnData data = function.GetArg(2).GetValue(context);
            int nature = data.IntValue;
            resData.BoolValue = (chr.Nature == nature) == reserve;
            RecycleReturnData(reserveData);
            RecycleReturnData(data);
        }
        else
        {
            // A missing character gives reserve == false, so it passes exactly when the caller
            // asked for "not this nature".
            resData.BoolValue = reserve == false;
        }
        RecycleReturnData(idData);
        return resData;
    }

    /// <summary>
    /// 获取角色性格
    /// </summary>
    private FunctionReturnData GetCharacterNature(CustomFunction function, Context context)
    {
        // IntValue is set only when the character exists. Otherwise the result is whatever
        // GetReturnData supplies.
        FunctionReturnData resData = GetReturnData();
        int chrID = GetArgIntValue(function, 0, context);
        Character chr = SingletonMonoBehaviour<CharacterModel>.Instance.GetChrByID(chrID);
        if (chr != null)
        {
            resData.IntValue = (int)chr.Nature;
        }
        return resData;
    }

    /// <summary>
    /// 获取角色性别
    /// </summary>
    private FunctionReturnData GetCharacterGender(CustomFunction function, Context context)
    {
        FunctionReturnData resData = GetReturnData();
        int chrID = GetArgIntValue(function, 0, context);
        Character chr = SingletonMonoBehaviour<CharacterModel>.Instance.GetChrByID(chrID);
        if (chr != null)
        {
            // This reads GetGender(), whereas CheckGender compares the Gender member directly.
            resData.IntValue = chr.GetGender();
        }
        return resData;
    }

    /// <summary>
    /// 检查角色是否剃度
    /// </summary>
    private FunctionReturnData CheckCharacterTonsure(CustomFunction function, Context context)
    {
        // Reserve in argument 1 is read only when the character exists. A missing character gives
        // false regardless of reserve.
        FunctionReturnData resData = GetReturnData();
        int chrID = GetArgIntValue(function, 0, context);
        Character chr = SingletonMonoBehaviour<CharacterModel>.Instance.GetChrByID(chrID);
        if (chr != null)
        {
            bool reserve = GetArgBoolValue(function, 1, context);
            // The tested condition is ChrClass equal to 1, compared with reserve.
            resData.BoolValue = (chr.ChrClass == 1) == reserve;
        }
        else
        {
            resData.BoolValue = false;
        }
        return resData;
    }

    /// <summary>
    /// 检查任务当前阶段
    /// </summary>
    private FunctionReturnData CheckQuestStage(CustomFunction function, Context context)
    {
        FunctionReturnData idData = function.GetArg(0).GetValue(context); // 任务ID
        FunctionReturnData stageData = function.GetArg(1).GetValue(context); // 阶段
        string id = idData.ObjectValue as string;
        int stage = stageData.IntValue;
        RecycleReturnData(stageData);
        // s starts at -1 and keeps that value when no QuestData exists, so a missing quest matches
        // only a stage argument of -1.
        int s = -1;
        QuestData data = SingletonMonoBehaviour<QuestModel>.Instance.GetQuestData(id);
        if (data != null)
        {
            s = data.Stage;
        }
        // For example, a quest at stage 2 with a stage argument of 2 gives true. There is no
        // reserve flag here, and argument 0's data carries the result.
        idData.BoolValue = s == stage;
        return idData;
    }

    /// <summary>
    /// 检查任务是否完成
    /// </summary>
    private FunctionReturnData CheckQuestOver(CustomFunction function, Context context)
    {
        // There is no reserve argument, and an unknown quest ID gives false.
        FunctionReturnData resData = GetReturnData();
        FunctionReturnData idData = function.GetArg(0).GetValue(context); // 任务ID
        string id = idData.ObjectValue as string;
        RecycleReturnData(idData);
        QuestData data = SingletonMonoBehaviour<QuestModel>.Instance.GetQuestData(id);
        if (data != null)
        {
            resData.BoolValue = data.IsOver;
        }
        else
        {
            resData.BoolValue = false;
        }
        return resData;
    }

    /// <summary>
    /// 检查任务是否进行中
    /// </summary>
    private FunctionReturnData CheckQuestProcessing(CustomFunction function, Context context)
    {
        FunctionReturnData resData = GetReturnData();
        FunctionReturnData idData = function.GetArg(0).GetValue(context); // 任务ID
        string id = idData.ObjectValue as string;
        RecycleReturnData(idData);
        // The processing test is delegated entirely to QuestModel.IsQuestProcessing with argument
        // 0's string ID.
        resData.BoolValue = SingletonMonoBehaviour<QuestModel>.Instance.IsQuestProcessing(id);
        return resData;
    }

    /// <summary>
    /// 检查开关状态
    /// </summary>
    private FunctionReturnData CheckSwitchStatus(CustomFunction function, Context context)
    {
        // Argument 0's data is reused as the result, and argument 1 is the expected on-or-off
        // state.
        FunctionReturnData idData = function.GetArg(0).GetValue(context);
        FunctionReturnData onData = function.GetArg(1).GetValue(context);
        string id = idData.ObjectValue as string;
        bool isOpen = onData.BoolValue;
        RecycleReturnData(onData);
        // 根据ID获取实体数据
        MapEntityData entityData = SingletonMonoBehaviour<MapEntityModel>.Instance.GetEntityData(id);
        if (entityData != null)
        {
            // 获取是否开启
            EnvironmentObjData data = entityData.GetTarget<EnvironmentObjData>();
            // IsOn is compared with argument 1, so true asks "is it on" and false asks "is it
            // off".
            idData.BoolValue = data.IsOn == isOpen;
        }
        else
        {
            // An unknown entity ID gives false regardless of the requested state.
            idData.BoolValue = false;
        }
        return idData;
    }

    /// <summary>
    /// 检查赠送的物品
    /// </summary>
    private FunctionReturnData CheckGivenItem(CustomFunction function, Context context)
    {
        FunctionReturnData resData = GetReturnData();
        // The item comes from the context's ManipulatedItem argument, not from the function's
        // arguments. If it is absent or its ID is unknown, no argument is evaluated and BoolValue
        // stays unassigned.
        if (context.TryGetIntArg(ContextArgType.ManipulatedItem, out int itemID))
        {
            ItemData data = SingletonMonoBehaviour<ItemModel>.Instance.GetItemDataByID(itemID);
            if (data != null)
            {
                FunctionReturnData infoIDData = function.GetArg(0).GetValue(context);
                string infoID = infoIDData.ObjectValue as string;
                RecycleReturnData(infoIDData);
                FunctionReturnData typeData = function.GetArg(1).GetValue(context);
                int type = typeData.IntValue;
                RecycleReturnData(typeData);
                FunctionReturnData amountData = function.GetArg(2).GetValue(context);
                int amounmt = amountData.IntValue;
                RecycleReturnData(amountData);
                // The bool returned by TryGetIntArg is ignored, and eventArgAmount holds whatever
                // the out parameter receives.
                context.TryGetIntArg(ContextArgType.ManipulatedItemAmount, out int eventArgAmount);
                // Both parts must hold, and && skips the amount comparison when the info ID
                // differs. For example, giving 3 of the matching info with an amount argument of 2
                // calls Compare(3, 2, type).
                resData.BoolValue = string.Equals(data.InfoID, infoID) && Util.Compare(eventArgAmount, amounmt, type);
            }
        }
        return resData;
    }

    /// <summary>
    /// 检查物品类型
    /// </summary>
    private FunctionReturnData CheckItemType(CustomFunction function, Context context)
    {
        FunctionReturnData idData = function.GetArg(0).GetValue(context);
        FunctionReturnData reserveData = function.GetArg(1).GetValue(context);
        FunctionReturnData typeData = function.GetArg(2).GetValue(context);
        // Argument 0 is an item instance ID looked up in ItemModel, and its data is reused as the
        // result.
        ItemData data = SingletonMonoBehaviour<ItemModel>.Instance.GetItemDataByID(idData.IntValue);
        bool reserve = reserveData.BoolValue;
        int type = typeData.IntValue;
        RecycleReturnData(reserveData);
        RecycleReturnData(typeData);
        if (data != null)
        {
            if (SingletonMonoBehaviour<ItemModel>.Instance.TryGetItemInfo(data.InfoID, out var itemInfo))
            {
                idData.BoolValue = (itemInfo.Type == type) == reserve;
            }
            else
            {
                // A missing item info and a missing item (below) both return reserve == false, so
                // they pass only for "not this type".
                idData.BoolValue = reserve == false;
            }
        }
        else
        {
            idData.BoolValue = reserve == false;
        }
        return idData;
    }

    /// <summary>
    /// 检查物品类型
    /// </summary>
    private FunctionReturnData CheckItemInfoType(CustomFunction function, Context context)
    {
        FunctionReturnData resData = GetReturnData();
        // Unlike CheckItemType, this takes a string info ID instead of an item instance ID. An
        // unknown info ID gives false regardless of reserve, and arguments 1 and 2 are not
        // evaluated.
        string infoID = GetArgObjectValue<string>(function, 0, context);
        if (SingletonMonoBehaviour<ItemModel>.Instance.TryGetItemInfo(infoID, out var info) == false)
        {
            resData.BoolValue = false;
            return resData;
        }
        bool reserve = GetArgBoolValue(function, 1, context);
        int type = GetArgIntValue(function, 2, context);
        resData.BoolValue = (info.Type == type) == reserve;
        return resData;
    }

    /// <summary>
    /// 检查使用的物品来源
    /// </summary>
    private FunctionReturnData CheckItemUsedPlace(CustomFunction function, Context context)
    {
        FunctionReturnData resData = GetReturnData();
        bool reserve = GetArgBoolValue(function, 0, context);
        // 物品使用位置
        context.TryGetIntArg(ContextArgType.UsedItemPlace, out int type);
        // The bool returned by TryGetIntArg is ignored, and the condition is the UsedItemPlace
        // value being 1, compared with reserve.
        resData.BoolValue = (type == 1) == reserve;
        return resData;
    }

    /// <summary>
    /// 检查道具是否被锁定
    /// </summary>
    private FunctionReturnData IsItemLocked(CustomFunction function, Context context)
    {
        FunctionReturnData resData = GetReturnData();
        int itemID = GetArgIntValue(function, 0, context);
        bool isLocked = GetArgBoolValue(function, 1, context);
        // Argument 1 is the expected lock state, so true asks "is locked" and false asks "is
        // unlocked".
        resData.BoolValue = (SingletonMonoBehaviour<ItemModel>.Instance.IsItemLocked(itemID)) == isLocked;
        return resData;
    }

    /// <summary>
    /// 检查物品MOD
    /// </summary>
    private FunctionReturnData IsModItemInfo(CustomFunction function, Context context)
    {
        FunctionReturnData resData = GetReturnData();
        string infoID = GetArgObjectValue<string>(function, 0, context);
        if (SingletonMonoBehaviour<ItemModel>.Instance.TryGetItemInfo(infoID, out var info))
        {
            bool reserve = GetArgBoolValue(function, 1, context);
            // Any nonzero ModID counts as a mod item. An unknown info ID leaves BoolValue
            // unassigned.
            resData.BoolValue = (info.ModID != 0) == reserve;
        }
        return resData;
    }

    /// <summary>
    /// 检查装备栏位装备状态
    /// </summary>
    /// <param name="function"></param>
    /// <param name="context"></param>
    /// <returns></returns>
    private FunctionReturnData IsSlotEquped(CustomFunction function, Context context)
    {
        FunctionReturnData resData = GetReturnData();
        int chrID = GetArgIntValue(function, 0, context);
        // A missing character leaves BoolValue unassigned. Argument 2 is the slot type and
        // argument 1 is reserve.
        if (SingletonMonoBehaviour<CharacterModel>.Instance.TryGetCharacter(chrID, out var chr))
        {
            int type = GetArgIntValue(function, 2, context);
            bool reserve = GetArgBoolValue(function, 1, context);
            // Only whether TryGetEquipItem succeeds matters; the equipped item itself is
            // discarded.
            resData.BoolValue = (chr.TryGetEquipItem(type, out _)) == reserve;
        }
        return resData;
    }

    /// <summary>
    /// 检查物品子类型
    /// </summary>
    private FunctionReturnData CheckItemSubType(CustomFunction function, Context context)
    {
        // This mirrors CheckItemType but compares the info's SubType instead of Type, with the
        // same reserve == false fallbacks.
        FunctionReturnData idData = function.GetArg(0).GetValue(context);
        FunctionReturnData reserveData = function.GetArg(1).GetValue(context);
        FunctionReturnData typeData = function.GetArg(2).GetValue(context);
        ItemData data = SingletonMonoBehaviour<ItemModel>.Instance.GetItemDataByID(idData.IntValue);
        bool reserve = reserveData.BoolValue;
        int type = typeData.IntValue;
        RecycleReturnData(reserveData);
        RecycleReturnData(typeData);
        if (data != null)
        {
            if (SingletonMonoBehaviour<ItemModel>.Instance.TryGetItemInfo(data.InfoID, out var itemInfo))
            {
                idData.BoolValue = (itemInfo.SubType == type) == reserve;
            }
            else
            {
                idData.BoolValue = reserve == false;
            }
        }
        else
        {
            idData.BoolValue = reserve == false;
        }
        return idData;
    }

    /// <summary>
    /// 检查物品子类型值
    /// </summary>
    private FunctionReturnData CompareItemSubtype(CustomFunction function, Context context)
    {
        // No lookup happens here. The two ints in arguments 0 and 2 are compared for equality, and
        // reserve is in argument 1.
        FunctionReturnData resData = GetReturnData();
        int value1 = GetArgIntValue(function, 0, context);
        int value2 = GetArgIntValue(function, 2, context);
        bool reserve = GetArgBoolValue(function, 1, context);
        resData.BoolValue = (value1 == value2) == reserve;
        return resData;
    }

    /// <summary>
    /// 检查角色是否喜欢物品
    /// </summary>
    private FunctionReturnData CheckCharacterFavorItem(CustomFunction function, Context context)
    {
        FunctionReturnData resData = GetReturnData();
        // Argument 0 is an item instance ID, argument 1 is reserve and argument 2 is the character
        // ID. Each is recycled as soon as it is resolved.
        FunctionReturnData idData = function.GetArg(0).GetValue(context);
        ItemData item = SingletonMonoBehaviour<ItemModel>.Instance.GetItemDataByID(idData.IntValue);
        RecycleReturnData(idData);
        idData = function.GetArg(1).GetValue(context); // 比较方式(等于/不等于)
        bool reserve = idData.BoolValue;
        RecycleReturnData(idData);
        idData = function.GetArg(2).GetValue(context);
        Character chr = SingletonMonoBehaviour<CharacterModel>.Instance.GetChrByID(idData.IntValue);
        RecycleReturnData(idData);
        if (item != null && chr != null)
        {
            if (SingletonMonoBehaviour<ItemModel>.Instance.TryGetItemInfo(item.InfoID, out var itemInfo))
            {
                // The preference is looked up by the item info's SubType, and a flag of 2 is the
                // value this check tests for.
                int flag = chr.GetItemPreferenceFlag(itemInfo.SubType);
                resData.BoolValue = (flag == 2) == reserve;
            }
            else
            {
                resData.BoolValue = reserve == false;
            }
        }
        else
        {
            // A missing item or character returns reserve == false, the same as a missing item
            // info.
            resData.BoolValue = reserve == false;
        }
        return resData;
    }

    /// <summary>
    /// 检查物品中毒状态
    /// </summary>
    private FunctionReturnData CheckItemPoisoned(CustomFunction function, Context context)
    {
        // Argument 0 is the item instance ID and argument 1 is reserve. A missing item leaves
        // BoolValue unassigned.
        FunctionReturnData resData = GetReturnData();
        FunctionReturnData idData = function.GetArg(0).GetValue(context);
        ItemData item = SingletonMonoBehaviour<ItemModel>.Instance.GetItemDataByID(idData.IntValue);
        RecycleReturnData(idData);
        idData = function.GetArg(1).GetValue(context); // 选项（是/否）
        bool reserve = idData.BoolValue;
        RecycleReturnData(idData);
        if (item != null)
        {
            resData.BoolValue = item.IsPoisoned() == reserve;
        }
        return resData;
    }

    /// <summary>
    /// 检查角色是否讨厌物品
    /// </summary>
    private FunctionReturnData CheckCharacterHateItem(CustomFunction function, Context context)
    {
        FunctionReturnData resData = GetReturnData();
        FunctionReturnData idData = function.GetArg(0).GetValue(context);
        ItemData item = SingletonMonoBehaviour<ItemModel>.Instance.GetItemDataByID(idData.IntValue);
        RecycleReturnData(idData);
        idData = function.GetArg(1).GetValue(context); // 比较方式(等于/不等于)
        bool reserve = idData.BoolValue;
        RecycleReturnData(idData);
        idData = function.GetArg(2).GetValue(context);
        Character chr = SingletonMonoBehaviour<CharacterModel>.Instance.GetChrByID(idData.IntValue);
        RecycleReturnData(idData);
        if (item != null && chr != null)
        {
            if (SingletonMonoBehaviour<ItemModel>.Instance.TryGetItemInfo(item.InfoID, out var itemInfo))
            {
                int flag = chr.GetItemPreferenceFlag(itemInfo.SubType);
                // This has the same structure as CheckCharacterFavorItem, but tests for a
                // preference flag of 0.
                resData.BoolValue = (flag == 0) == reserve;
            }
            else
            {
                resData.BoolValue = reserve == false;
            }
        }
        else
        {
            resData.BoolValue = reserve == false;
        }
        return resData;
    }

    /// <summary>
    /// 检查角色是否喜欢或讨厌物品子类型
    /// </summary>
    private FunctionReturnData CheckCharacterFavorOrHateItemSubtype(CustomFunction function, Context context)
    {
        FunctionReturnData resData = GetReturnData();
        // The character comes from argument 2, argument 0 is the subtype itself rather than an
        // item ID, and argument 3 (favor) chooses whether the check is about favour or dislike. A
        // missing character leaves BoolValue unassigned.
        int chrID = GetArgIntValue(function, 2, context);
        Character chr = SingletonMonoBehaviour<CharacterModel>.Instance.GetChrByID(chrID);
        if (chr != null)
        {
            int itemType = GetArgIntValue(function, 0, context);
            bool reserve = GetArgBoolValue(function, 1, context);
            bool favor = GetArgBoolValue(function, 3, context);
            int flag = chr.GetItemPreferenceFlag(itemType);
            // Flag 0 matches the dislike side. For example, favor false with reserve true gives
            // true, and favor true with reserve true gives false.
            if (flag == 0)
            {
                resData.BoolValue = (favor == false) == reserve;
            }
            else if (flag == 1)
            {
                // Flag 1 matches neither side, so the result is true only when reserve is false,
                // whatever favor says.
                resData.BoolValue = reserve == false;
            }
            else
            {
                // Any other flag, including the 2 that CheckCharacterFavorItem tests, matches the
                // favour side when favor is true.
                resData.BoolValue = (favor == true) == reserve;
            }
        }
        return resData;
    }

    /// <summary>
    /// 检查背包物品
    /// </summary>
    private FunctionReturnData CheckBackpackItem(CustomFunction function, Context context)
    {
        FunctionReturnData resData = GetReturnData();
        // The arguments are read in order: string info ID, CompareType cast from argument 1, and
        // amount. Each instance is recycled as soon as it is read.
        FunctionReturnData infoData = function.GetArg(0).GetValue(context);
        string infoID = infoData.ObjectValue as string;
        RecycleReturnData(infoData);
        infoData = function.GetArg(1).GetValue(context);
        CompareType compareType = (CompareType)infoData.IntValue;
        RecycleReturnData(infoData);
        infoData = function.GetArg(2).GetValue(context);
        int amount = infoData.IntValue;
        RecycleReturnData(infoData);
        // Only the Backpack inventory is consulted, and CompareItemAmount applies compareType to
        // the held amount of that info ID against the requested amount.
        resData.BoolValue = SingletonMonoBehaviour<ItemModel>.Instance.Inventory[InventoryType.Backpack]
            .CompareItemAmount(infoID, false, amount, compareType); // 背包中指定道具的数量比较
        return resData;
    }

    /// <summary>
    /// 检查背包物品数据
    /// </summary>
    private FunctionReturnData CheckBackpackItemData(CustomFunction function, Context context)
    {
        FunctionReturnData resData = GetReturnData();
        FunctionReturnData dataData = function.GetArg(0).GetValue(context);
        int itemID = dataData.IntValue;
        RecycleReturnData(dataData);
        ItemData data = SingletonMonoBehaviour<ItemModel>.Instance.GetItemDataByID(itemID);
        // The null-conditional passes null as the info ID when no item has the given ID, leaving
        // the outcome to TryGetItemInfo. A failed lookup gives false.
        if (SingletonMonoBehaviour<ItemModel>.Instance.TryGetItemInfo(data?.InfoID, out var info))
        {
            // The backpack is asked about this specific item ID under its info's Type, not about
            // the info ID in general.
            resData.BoolValue = SingletonMonoBehaviour<ItemModel>.Instance.Inventory[InventoryType.Backpack].IsContainsItem(info.Type, itemID); // 是否拥有背包中的道具数据（指定id）
        }
        else
        {
            resData.BoolValue = false;
        }
        return resData;
    }
}
