/*
 * Implements script-callable functions of FunctionModel: random-quest field lookups, game-clock
 * reads, integer and float math, conditional picks, delayed triggers, formulas, localized and item
 * texts, and reads from the context's object cache. Each method receives a CustomFunction and a
 * Context and evaluates its arguments through GetArg(i).GetValue(context) or the GetArg*Value
 * helpers. It returns a FunctionReturnData, or null for the delay-trigger actions. The result is
 * either a fresh object from GetReturnData or the first argument's result, reused and overwritten;
 * argument results that are not returned go to RecycleReturnData once their value has been read.
 * Most lookups turn missing data or out-of-range indexes into a default value, such as
 * string.Empty, -1, 0 or 1. DelayTrigger, LastDelayTrigger and DelayTriggerRemove share the
 * LastCreateDelayTriggerID field in TriggerModel user data.
 */
using Custom;
using System;
using System.Collections.Generic;
using UnityEngine;
using BehaviorDesigner.Runtime;

public partial class FunctionModel : ModelBase<FunctionModel>, IModel
{
    /// <summary>
    /// Looks up the random quest by the integer trigger ID in argument 0 and stores whatever
    /// GetQuestDataByTriggerID returns in the same argument result, so no other object is taken or
    /// recycled.
    /// </summary>
    private FunctionReturnData GetRandomQuestByDTrigger(CustomFunction function, Context context)
    {
        FunctionReturnData data = function.GetArg(0).GetValue(context);
        int key = data.IntValue;
        data.ObjectValue = SingletonMonoBehaviour<RandomQuestModel>.Instance.GetQuestDataByTriggerID(key);
        return data;
    }

    /// <summary>
    /// Returns the entity ID at the index in argument 1 of the quest in argument 0, reusing
    /// argument 0's result as the return object. The index must satisfy 0 &lt;= index &lt;
    /// EntityIDList.Count: with three entries, index 2 gives the third ID, while 3 or -1 gives
    /// string.Empty, as does a null or non-quest argument.
    /// </summary>
    private FunctionReturnData GetRandomQuestEntity(CustomFunction function, Context context)
    {
        FunctionReturnData data = function.GetArg(0).GetValue(context);
        RandomQuestData quest = data.ObjectValue as RandomQuestData;
        FunctionReturnData data2 = function.GetArg(1).GetValue(context);
        int num = data2.IntValue;
        RecycleReturnData(data2);
        // The default is set before the bounds check, so every failing case returns an empty
        // string rather than the quest object still held in ObjectValue.
        data.ObjectValue = string.Empty;
        if (quest != null && quest.EntityIDList.Count > num && num >= 0)
        {
            string entityID = quest.EntityIDList[num];
            data.ObjectValue = entityID;
        }
        return data;
    }

    /// <summary>
    /// Unlike GetRandomQuestAddedTrigger, the index here selects from the trigger list of the
    /// quest's info, found through InfoID, and the entry's TriggerID is returned. A null quest
    /// passes a null InfoID. A null info or an out-of-range index gives string.Empty.
    /// </summary>
    private FunctionReturnData GetRandomQuestTrigger(CustomFunction function, Context context)
    {
        FunctionReturnData data = function.GetArg(0).GetValue(context);
        RandomQuestData quest = data.ObjectValue as RandomQuestData;
        FunctionReturnData data2 = function.GetArg(1).GetValue(context);
        int num = data2.IntValue;
        RecycleReturnData(data2);
        data.ObjectValue = string.Empty;
        RandomQuestInfo questInfo = SingletonMonoBehaviour<RandomQuestModel>.Instance.GetQuestInfo(quest != null ? quest.InfoID : null);
        if (questInfo != null && questInfo.TriggerList.Count > num && num >= 0)
        {
            RandomQuestTriggerInfo info2 = questInfo.TriggerList[num];
            data.ObjectValue = info2.TriggerID;
        }
        return data;
    }

    /// <summary>
    /// Same indexed lookup against MapRegionList. The MapRegion value is returned as its ToString()
    /// text, so callers get a string rather than the value itself.
    /// </summary>
    private FunctionReturnData GetRandomQuestMapRegion(CustomFunction function, Context context)
    {
        FunctionReturnData data = function.GetArg(0).GetValue(context);
        RandomQuestData quest = data.ObjectValue as RandomQuestData;
        FunctionReturnData data2 = function.GetArg(1).GetValue(context);
        int num = data2.IntValue;
        RecycleReturnData(data2);
        data.ObjectValue = string.Empty;
        if (quest != null && quest.MapRegionList.Count > num && num >= 0)
        {
            MapRegion region = quest.MapRegionList[num];
            data.ObjectValue = region.ToString();
        }
        return data;
    }

    /// <summary>
    /// Both argument results are recycled once their values are read, and a fresh return object is
    /// taken. A null quest or an index outside 0..Count-1 returns string.Empty.
    /// </summary>
    private FunctionReturnData GetRandomQuestAlliance(CustomFunction function, Context context)
    {
        FunctionReturnData data = function.GetArg(0).GetValue(context);
        RandomQuestData quest = data.ObjectValue as RandomQuestData;
        RecycleReturnData(data);
        // The variable is reassigned to the next argument's result right after recycling, so the
        // recycled object is never touched again.
        data = function.GetArg(1).GetValue(context);
        int num = data.IntValue;
        RecycleReturnData(data);
        FunctionReturnData returnData = GetReturnData();
        returnData.ObjectValue = string.Empty;
        if (quest != null && quest.AllianceIDList.Count > num && num >= 0)
        {
            returnData.ObjectValue = quest.AllianceIDList[num];
        }
        return returnData;
    }

    /// <summary>
    /// Returns the integer trigger ID at the given index of the quest's own TriggerList. -1 marks a
    /// null quest or an out-of-range index, so callers test for -1 rather than for an empty string.
    /// </summary>
    private FunctionReturnData GetRandomQuestAddedTrigger(CustomFunction function, Context context)
    {
        FunctionReturnData data = function.GetArg(0).GetValue(context);
        RandomQuestData quest = data.ObjectValue as RandomQuestData;
        FunctionReturnData data2 = function.GetArg(1).GetValue(context);
        int num = data2.IntValue;
        RecycleReturnData(data2);
        data.IntValue = -1;
        if (quest != null && quest.TriggerList.Count > num && num >= 0)
        {
            data.IntValue = quest.TriggerList[num];
        }
        return data;
    }

    /// <summary>
    /// Fetches the item entry keyed by argument 1 through TryGetQuestItem. Argument 1 is evaluated
    /// only when argument 0 holds a quest. A missing quest or key returns the fresh object as
    /// GetReturnData supplied it.
    /// </summary>
    private FunctionReturnData GetRandomQuestItem(CustomFunction function, Context context)
    {
        FunctionReturnData returnData = GetReturnData();
        FunctionReturnData data = function.GetArg(0).GetValue(context);
        RandomQuestData quest = data.ObjectValue as RandomQuestData;
        RecycleReturnData(data);
        if (quest != null)
        {
            data = function.GetArg(1).GetValue(context);
            int key = data.IntValue;
            RecycleReturnData(data);
            RandomQuestItemData data3;
            if (quest.TryGetQuestItem(key, out data3))
            {
                returnData.ObjectValue = data3;
            }
        }
        return returnData;
    }

    /// <summary>
    /// Reads ItemInfoID from a RandomQuestItemData in argument 0 into ObjectValue. Any other
    /// argument leaves the fresh return object untouched.
    /// </summary>
    private FunctionReturnData GetRandomQuestItemInfoID(CustomFunction function, Context context)
    {
        FunctionReturnData returnData = GetReturnData();
        FunctionReturnData data = function.GetArg(0).GetValue(context);
        RandomQuestItemData itemData = data.ObjectValue as RandomQuestItemData;
        RecycleReturnData(data);
        if (itemData != null)
        {
            returnData.ObjectValue = itemData.ItemInfoID;
        }
        return returnData;
    }

    /// <summary>
    /// Same pattern as above, but the numeric ItemDataID goes into IntValue.
    /// </summary>
    private FunctionReturnData GetRandomQuestItemData(CustomFunction function, Context context)
    {
        FunctionReturnData returnData = GetReturnData();
        FunctionReturnData data = function.GetArg(0).GetValue(context);
        RandomQuestItemData itemData = data.ObjectValue as RandomQuestItemData;
        RecycleReturnData(data);
        if (itemData != null)
        {
            returnData.IntValue = itemData.ItemDataID;
        }
        return returnData;
    }

    /// <summary>
    /// Returns the item's Amount in IntValue. ObjectValue is set to string.Empty for every input,
    /// and a null item leaves IntValue as GetReturnData supplied it.
    /// </summary>
    private FunctionReturnData GetRandomQuestItemAmount(CustomFunction function, Context context)
    {
        FunctionReturnData returnData = GetReturnData();
        FunctionReturnData data = function.GetArg(0).GetValue(context);
        RandomQuestItemData itemData = data.ObjectValue as RandomQuestItemData;
        RecycleReturnData(data);
        returnData.ObjectValue = string.Empty;
        if (itemData != null)
        {
            returnData.IntValue = itemData.Amount;
        }
        return returnData;
    }

    /// <summary>
    /// Reports TimeModel.TotalQuarters, whereas the readers below each return a single field of the
    /// current GameDateTime.
    /// </summary>
    private FunctionReturnData NowTimeTotalQuarter(CustomFunction function, Context context)
    {
        FunctionReturnData returnData = GetReturnData();
        returnData.IntValue = SingletonMonoBehaviour<TimeModel>.Instance.TotalQuarters;
        return returnData;
    }

    private FunctionReturnData NowTimeHours(CustomFunction function, Context context)
    {
        FunctionReturnData returnData = GetReturnData();
        returnData.IntValue = SingletonMonoBehaviour<TimeModel>.Instance.mUserData.GameDateTime.Hours;
        return returnData;
    }

    private FunctionReturnData NowTimeQuarters(CustomFunction function, Context context)
    {
        FunctionReturnData returnData = GetReturnData();
        returnData.IntValue = SingletonMonoBehaviour<TimeModel>.Instance.mUserData.GameDateTime.Quarters;
        return returnData;
    }

    private FunctionReturnData NowTimeDay(CustomFunction function, Context context)
    {
        FunctionReturnData returnData = GetReturnData();
        returnData.IntValue = SingletonMonoBehaviour<TimeModel>.Instance.mUserData.GameDateTime.Days;
        return returnData;
    }

    private FunctionReturnData NowTimeSeason(CustomFunction function, Context context)
    {
        FunctionReturnData returnData = GetReturnData();
        // The value returned here is the Months field of GameDateTime.
        returnData.IntValue = SingletonMonoBehaviour<TimeModel>.Instance.mUserData.GameDateTime.Months;
        return returnData;
    }

    private FunctionReturnData NowTimeYear(CustomFunction function, Context context)
    {
        FunctionReturnData returnData = GetReturnData();
        returnData.IntValue = SingletonMonoBehaviour<TimeModel>.Instance.mUserData.GameDateTime.Years;
        return returnData;
    }

    /// <summary>
    /// Reuses the first argument's result object to carry Mathf.Min of the two integers, so only
    /// the second result is recycled; for example, 7 and -2 give -2. MaxInt, SumInt, MultiplyInt
    /// and TimeSumQuarter follow the same reuse pattern.
    /// </summary>
    private FunctionReturnData MinInt(CustomFunction function, Context context)
    {
        FunctionReturnData data = function.GetArg(0).GetValue(context);
        FunctionReturnData data2 = function.GetArg(1).GetValue(context);
        int a = data.IntValue;
        int b = data2.IntValue;
        RecycleReturnData(data2);
        data.IntValue = Mathf.Min(a, b);
        return data;
    }

    /// <summary>
    /// Computes the integer remainder of argument 0 by argument 1 with C#'s %, whose sign follows
    /// the dividend: 7 % 3 is 1 and -7 % 3 is -1. A zero divisor skips the operation and leaves
    /// IntValue as GetReturnData supplied it.
    /// </summary>
    private FunctionReturnData ModuloOperationValue(CustomFunction function, Context context)
    {
        FunctionReturnData returnData = GetReturnData();
        int num = GetArgIntValue(function, 0, context);
        int num2 = GetArgIntValue(function, 1, context);
        if (num2 != 0)
        {
            returnData.IntValue = num % num2;
        }
        return returnData;
    }

    private FunctionReturnData MaxInt(CustomFunction function, Context context)
    {
        FunctionReturnData data = function.GetArg(0).GetValue(context);
        FunctionReturnData data2 = function.GetArg(1).GetValue(context);
        int a = data.IntValue;
        int b = data2.IntValue;
        RecycleReturnData(data2);
        data.IntValue = Mathf.Max(a, b);
        return data;
    }

    private FunctionReturnData SumInt(CustomFunction function, Context context)
    {
        FunctionReturnData data = function.GetArg(0).GetValue(context);
        FunctionReturnData data2 = function.GetArg(1).GetValue(context);
        int a = data.IntValue;
        int b = data2.IntValue;
        RecycleReturnData(data2);
        data.IntValue = a + b;
        return data;
    }

    private FunctionReturnData MultiplyInt(CustomFunction function, Context context)
    {
        FunctionReturnData data = function.GetArg(0).GetValue(context);
        FunctionReturnData data2 = function.GetArg(1).GetValue(context);
        int a = data.IntValue;
        int b = data2.IntValue;
        RecycleReturnData(data2);
        data.IntValue = a * b;
        return data;
    }

    /// <summary>
    /// Applies the ArithmeticOperator cast from argument 1 to arguments 0 and 2, evaluating all
    /// three arguments before the switch.
    /// </summary>
    private FunctionReturnData CalculateInt(CustomFunction function, Context context)
    {
        FunctionReturnData returnData = GetReturnData();
        FunctionReturnData data = function.GetArg(0).GetValue(context);//A
        int Value1 = data.IntValue;
        RecycleReturnData(data);
        data = function.GetArg(1).GetValue(context);//操作类型
        int Operator = data.IntValue;
        RecycleReturnData(data);
        data = function.GetArg(2).GetValue(context);//B
        int Value2 = data.IntValue;
        RecycleReturnData(data);
        switch ((ArithmeticOperator)Operator)
        {
            case ArithmeticOperator.Plus:
                returnData.IntValue = Value1 + Value2;
                break;
            case ArithmeticOperator.Minus:
                returnData.IntValue = Value1 - Value2;
                break;
            case ArithmeticOperator.Times:
                returnData.IntValue = Value1 * Value2;
                break;
            // Integer division truncates toward zero, so 7 / 2 is 3 and -7 / 2 is -3. A zero
            // divisor yields 0, as does any operator value outside the four cases.
            case ArithmeticOperator.Division:
                if (Value2 == 0)
                {
                    returnData.IntValue = 0;
                }
                else
                {
                    returnData.IntValue = Value1 / Value2;
                }
                break;
            default:
                returnData.IntValue = 0;
                break;
        }
        return returnData;
    }

    /// <summary>
    /// UnityEngine.Random.Range with int bounds excludes max: bounds 1 and 4 give 1, 2 or 3, and
    /// equal bounds return min. The first argument's result is reused as the return object.
    /// </summary>
    private FunctionReturnData Random(CustomFunction function, Context context)
    {
        FunctionReturnData data = function.GetArg(0).GetValue(context);
        FunctionReturnData data2 = function.GetArg(1).GetValue(context);
        int min = data.IntValue;
        int max = data2.IntValue;
        RecycleReturnData(data2);
        data.IntValue = UnityEngine.Random.Range(min, max);
        return data;
    }

    /// <summary>
    /// Returns argument 2 when argument 0 is strictly greater than argument 1, and argument 3
    /// otherwise; 5 and 5 pick argument 3. Only the chosen branch argument is evaluated, so the
    /// other one's side effects never run.
    /// </summary>
    private FunctionReturnData ConditionInt(CustomFunction function, Context context)
    {
        FunctionReturnData returnData = GetReturnData();
        FunctionReturnData data = function.GetArg(0).GetValue(context);//Value1
        int Value1 = data.IntValue;
        RecycleReturnData(data);
        data = function.GetArg(1).GetValue(context);//Value2
        int Value2 = data.IntValue;
        RecycleReturnData(data);
        if (Value1 > Value2)
        {
            data = function.GetArg(2).GetValue(context);//ReturnValue1
            returnData.IntValue = data.IntValue;
            RecycleReturnData(data);
        }
        else
        {
            data = function.GetArg(3).GetValue(context);//ReturnValue2
            returnData.IntValue = data.IntValue;
            RecycleReturnData(data);
        }
        return returnData;
    }

    /// <summary>
    /// Float version of the comparison, still returning the chosen branch as an int. Any comparison
    /// involving NaN is false, so NaN inputs select argument 3.
    /// </summary>
    private FunctionReturnData FloatConditionInt(CustomFunction function, Context context)
    {
        FunctionReturnData returnData = GetReturnData();
        FunctionReturnData data = function.GetArg(0).GetValue(context);//Value1
        float Value1 = data.FloatValue;
        RecycleReturnData(data);
        data = function.GetArg(1).GetValue(context);//Value2
        float Value2 = data.FloatValue;
        RecycleReturnData(data);
        if (Value1 > Value2)
        {
            data = function.GetArg(2).GetValue(context);//ReturnValue1
            returnData.IntValue = data.IntValue;
            RecycleReturnData(data);
        }
        else
        {
            data = function.GetArg(3).GetValue(context);//ReturnValue2
            returnData.IntValue = data.IntValue;
            RecycleReturnData(data);
        }
        return returnData;
    }

    /// <summary>
    /// Chooses argument 1 or 2 by the boolean in argument 0 and evaluates only the chosen one.
    /// ConditionalFloat below does the same with FloatValue.
    /// </summary>
    private FunctionReturnData ConditionalInt(CustomFunction function, Context context)
    {
        FunctionReturnData returnData = GetReturnData();
        FunctionReturnData data = function.GetArg(0).GetValue(context);//BoolValue
        bool BoolValue = data.BoolValue;
        RecycleReturnData(data);
        if (BoolValue)
        {
            data = function.GetArg(1).GetValue(context);//ReturnValue1
            returnData.IntValue = data.IntValue;
            RecycleReturnData(data);
        }
        else
        {
            data = function.GetArg(2).GetValue(context);//ReturnValue2
            returnData.IntValue = data.IntValue;
            RecycleReturnData(data);
        }
        return returnData;
    }

    private FunctionReturnData ConditionalFloat(CustomFunction function, Context context)
    {
        FunctionReturnData returnData = GetReturnData();
        FunctionReturnData data = function.GetArg(0).GetValue(context);//BoolValue
        bool BoolValue = data.BoolValue;
        RecycleReturnData(data);
        if (BoolValue)
        {
            data = function.GetArg(1).GetValue(context);//ReturnValue1
            returnData.FloatValue = data.FloatValue;
            RecycleReturnData(data);
        }
        else
        {
            data = function.GetArg(2).GetValue(context);//ReturnValue2
            returnData.FloatValue = data.FloatValue;
            RecycleReturnData(data);
        }
        return returnData;
    }

    /// <summary>
    /// Reads a temporary value of the map entity whose ID is the string in argument 0, for the
    /// EntityTempValue cast from argument 1. Argument 1 is evaluated only when the entity exists;
    /// otherwise 0 is returned.
    /// </summary>
    private FunctionReturnData GetEntityTempValue(CustomFunction function, Context context)
    {
        FunctionReturnData returnData = GetReturnData();
        FunctionReturnData data = function.GetArg(0).GetValue(context);//EntityID
        MapEntityData entityData = SingletonMonoBehaviour<MapEntityModel>.Instance.GetEntityData(data.ObjectValue as string);
        RecycleReturnData(data);
        if (entityData != null)
        {
            data = function.GetArg(1).GetValue(context);//ValueType
            int valueeType = data.IntValue;
            RecycleReturnData(data);
            int returnValue = 0;
            // The bool from TryGetTempValue is ignored: whatever it writes to the out parameter is
            // returned, even when the lookup fails.
            entityData.TryGetTempValue((EntityTempValue)valueeType, out returnValue);
            returnData.IntValue = returnValue;
        }
        else
        {
            returnData.IntValue = 0;
        }
        return returnData;
    }

    /// <summary>
    /// Reuses the argument result to hold the floored float: 2.7 gives 2 and -1.5 gives -2.
    /// CeilValue rounds the other way, so -1.5 gives -1.
    /// </summary>
    private FunctionReturnData FloorValue(CustomFunction function, Context context)
    {
        FunctionReturnData data = function.GetArg(0).GetValue(context);
        float value = data.FloatValue;
        data.IntValue = Mathf.FloorToInt(value);
        return data;
    }

    private FunctionReturnData CeilValue(CustomFunction function, Context context)
    {
        FunctionReturnData data = function.GetArg(0).GetValue(context);
        float value = data.FloatValue;
        data.IntValue = Mathf.CeilToInt(value);
        return data;
    }

    /// <summary>
    /// Returns the absolute value of argument 0, and zero passes through without calling Mathf.Abs.
    /// AbsValueFloat does the same for floats.
    /// </summary>
    private FunctionReturnData AbsValue(CustomFunction function, Context context)
    {
        FunctionReturnData returnData = GetReturnData();
        int num = GetArgIntValue(function, 0, context);
        if (num != 0)
        {
            num = Mathf.Abs(num);
        }
        returnData.IntValue = num;
        return returnData;
    }

    private FunctionReturnData AbsValueFloat(CustomFunction function, Context context)
    {
        FunctionReturnData returnData = GetReturnData();
        float num = GetArgFloatValue(function, 0, context);
        if (num != 0)
        {
            num = Mathf.Abs(num);
        }
        returnData.FloatValue = num;
        return returnData;
    }

    /// <summary>
    /// Mathf.RoundToInt sends halfway values to the even neighbour, so 2.5 gives 2 and 3.5 gives 4.
    /// </summary>
    private FunctionReturnData RoundValue(CustomFunction function, Context context)
    {
        FunctionReturnData data = function.GetArg(0).GetValue(context);
        float value = data.FloatValue;
        data.IntValue = Mathf.RoundToInt(value);
        return data;
    }

    /// <summary>
    /// Clamps argument 0 between arguments 1 and 2, reusing argument 0's result: with bounds 0 and
    /// 10, 15 gives 10 and -3 gives 0.
    /// </summary>
    private FunctionReturnData ClampInt(CustomFunction function, Context context)
    {
        FunctionReturnData data = function.GetArg(0).GetValue(context);//Value
        FunctionReturnData data2 = function.GetArg(1).GetValue(context);//MinValue
        FunctionReturnData data3 = function.GetArg(2).GetValue(context);//MaxValue
        int Value = data.IntValue;
        int MinValue = data2.IntValue;
        int MaxValue = data3.IntValue;
        RecycleReturnData(data2);
        RecycleReturnData(data3);
        data.IntValue = Mathf.Clamp(Value, MinValue, MaxValue);
        return data;
    }

    /// <summary>
    /// Returns the HP stat's CurrentValueNormalized for the BattleEntity in argument 0. It returns
    /// 0 when the argument is not a BattleEntity or has no Chr. The MP version below differs only
    /// in the stat it reads.
    /// </summary>
    private FunctionReturnData BattleEntityHPRatio(CustomFunction function, Context context)
    {
        FunctionReturnData returnData = GetReturnData();
        FunctionReturnData data = function.GetArg(0).GetValue(context);
        BattleEntity entity = data.ObjectValue as BattleEntity;
        if (entity?.Chr != null)
        {
            returnData.FloatValue = entity.Chr.GetStat(CharacterPropertyType.HP).CurrentValueNormalized;
        }
        else
        {
            returnData.FloatValue = 0;
        }
        return returnData;
    }

    private FunctionReturnData BattleEntityMPRatio(CustomFunction function, Context context)
    {
        FunctionReturnData returnData = GetReturnData();
        FunctionReturnData data = function.GetArg(0).GetValue(context);
        BattleEntity entity = data.ObjectValue as BattleEntity;
        if (entity?.Chr != null)
        {
            returnData.FloatValue = entity.Chr.GetStat(CharacterPropertyType.MP).CurrentValueNormalized;
        }
        else
        {
            returnData.FloatValue = 0;
        }
        return returnData;
    }

    /// <summary>
    /// Looks the character up in CharacterModel by the integer ID in argument 0 instead of taking a
    /// battle entity. A missing character gives 0.
    /// </summary>
    private FunctionReturnData CharacterHPRatio(CustomFunction function, Context context)
    {
        FunctionReturnData returnData = GetReturnData();
        FunctionReturnData data = function.GetArg(0).GetValue(context);
        Character chr = SingletonMonoBehaviour<CharacterModel>.Instance.GetChrByID(data.IntValue);
        if (chr != null)
        {
            returnData.FloatValue = chr.GetStat(CharacterPropertyType.HP).CurrentValueNormalized;
        }
        else
        {
            returnData.FloatValue = 0;
        }
        return returnData;
    }

    private FunctionReturnData CharacterMPRatio(CustomFunction function, Context context)
    {
        FunctionReturnData returnData = GetReturnData();
        FunctionReturnData data = function.GetArg(0).GetValue(context);
        Character chr = SingletonMonoBehaviour<CharacterModel>.Instance.GetChrByID(data.IntValue);
        if (chr != null)
        {
            returnData.FloatValue = chr.GetStat(CharacterPropertyType.MP).CurrentValueNormalized;
        }
        else
        {
            returnData.FloatValue = 0;
        }
        return returnData;
    }

    /// <summary>
    /// Returns the martial skill's knowledge factor for the character. It returns 1 when the
    /// character ID in argument 0 or the skill info ID in argument 1 resolves to nothing. Argument
    /// 1 is evaluated only once the character is found.
    /// </summary>
    private FunctionReturnData GetKnowledgeFactorOfMartial(CustomFunction function, Context context)
    {
        FunctionReturnData returnData = GetReturnData();
        int chrID = GetArgIntValue(function, 0, context);
        Character chr = SingletonMonoBehaviour<CharacterModel>.Instance.GetChrByID(chrID);
        if (chr != null)
        {
            string skillInfoID = GetArgObjectValue<string>(function, 1, context);
            MartialSkillInfo info = SingletonMonoBehaviour<MartialSkillModel>.Instance.GetSkillInfoByID(skillInfoID);
            if (info != null)
            {
                returnData.FloatValue = info.GetKnowledgeFactor(chr);
            }
            else
            {
                returnData.FloatValue = 1;
            }
        }
        else
        {
            returnData.FloatValue = 1;
        }
        return returnData;
    }

    /// <summary>
    /// Produces a roll margin: the base chance (argument 0), plus the effect chance (argument 1)
    /// only when the caster's current attack chokepoint exceeds the base point (argument 2), minus
    /// UnityEngine.Random.value in 0..1. With base 0.3, effect 0.2, chokepoint 5 and base point 3,
    /// the result is 0.5 minus the roll, so it is above zero when the roll is under 0.5.
    /// </summary>
    private FunctionReturnData CalcChanceByChokePoint(CustomFunction function, Context context)
    {
        BattleEntity sourceEntity = context.GetObjectArg<BattleEntity>(ContextArgType.CasterBattleEntity);
        // Without a caster battle entity in the context the chokepoint stays 0, so the effect
        // chance then applies only when the base point is negative.
        int currentChokePoint = 0;
        if (sourceEntity != null)
        {
            currentChokePoint = sourceEntity.CurrentAction.AtkMartialData.Chokepoint;
        }
        FunctionReturnData ret = GetReturnData();
        FunctionReturnData data = function.GetArg(0).GetValue(context);//BaseChance
        float baseChance = data.FloatValue;
        RecycleReturnData(data);
        // Arguments are read in the order 0, 2, 1, and argument 1 is read only when the chokepoint
        // test passes.
        data = function.GetArg(2).GetValue(context);//BasePoint
        int basePoint = data.IntValue;
        RecycleReturnData(data);
        if (currentChokePoint > basePoint)
        {
            data = function.GetArg(1).GetValue(context);//EffectChance
            float effectChance = data.FloatValue;
            RecycleReturnData(data);
            ret.FloatValue = baseChance + effectChance - UnityEngine.Random.value;
        }
        else
        {
            ret.FloatValue = baseChance - UnityEngine.Random.value;
        }
        return ret;
    }

    //时间相加
    private FunctionReturnData TimeSumQuarter(CustomFunction function, Context context)
    {
        // Adds two quarter counts exactly as SumInt does, reusing the first argument's result.
        FunctionReturnData data = function.GetArg(0).GetValue(context);
        FunctionReturnData data2 = function.GetArg(1).GetValue(context);
        int a = data.IntValue;
        int b = data2.IntValue;
        RecycleReturnData(data2);
        data.IntValue = a + b;
        return data;
    }

    /// <summary>
    /// Same as Random, but on a fresh return object with both argument results recycled; the upper
    /// bound is again exclusive.
    /// </summary>
    private FunctionReturnData RandomQuarter(CustomFunction function, Context context)
    {
        FunctionReturnData returnData = GetReturnData();
        FunctionReturnData data = function.GetArg(0).GetValue(context);
        int min = data.IntValue;
        RecycleReturnData(data);
        data = function.GetArg(1).GetValue(context);
        int max = data.IntValue;
        RecycleReturnData(data);
        returnData.IntValue = UnityEngine.Random.Range(min, max);
        return returnData;
    }

    /// <summary>
    /// Schedules a delayed trigger by passing 0 as AddDelayTrigger's first argument and false as
    /// its last, with the delay from argument 0 and the trigger ID from argument 1. It returns null
    /// instead of a return object.
    /// </summary>
    private FunctionReturnData DelayTrigger(CustomFunction function, Context context)
    {
        //检查触发器，需要同步的目标，延迟时间
        FunctionReturnData data = function.GetArg(0).GetValue(context);
        int delayTime = data.IntValue;
        RecycleReturnData(data);
        data = function.GetArg(1).GetValue(context);
        string triggerID = data.ObjectValue as string;
        RecycleReturnData(data);
        DelayTrigger trigger = SingletonMonoBehaviour<TriggerModel>.Instance.AddDelayTrigger(0, delayTime, triggerID, false);
        // Stores the new entry's ID so LastDelayTrigger can read it and hand it to
        // DelayTriggerRemove. DelayActiveTrigger never writes this field, so the stored ID always
        // belongs to an entry made here.
        SingletonMonoBehaviour<TriggerModel>.Instance.mUserData.LastCreateDelayTriggerID = trigger.ID;
        return null;
    }

    /// <summary>
    /// Schedules a delayed active-state change by passing 1 as AddDelayTrigger's first argument,
    /// with the delay from argument 0, the boolean state from argument 1 and the trigger ID from
    /// argument 2. The created entry's ID is not kept.
    /// </summary>
    private FunctionReturnData DelayActiveTrigger(CustomFunction function, Context context)
    {
        //检查触发器，需要开启关闭的目标，延迟时间，开启或关闭
        FunctionReturnData data = function.GetArg(0).GetValue(context);
        int delayTime = data.IntValue;
        RecycleReturnData(data);
        data = function.GetArg(1).GetValue(context);
        bool DelayTriggerActiveState = data.BoolValue;
        RecycleReturnData(data);
        data = function.GetArg(2).GetValue(context);
        string triggerID = data.ObjectValue as string;
        RecycleReturnData(data);
        SingletonMonoBehaviour<TriggerModel>.Instance.AddDelayTrigger(1, delayTime, triggerID, DelayTriggerActiveState);
        return null;
    }

    /// <summary>
    /// Removes the delay trigger whose integer ID is in argument 0, such as the value
    /// LastDelayTrigger returns.
    /// </summary>
    private FunctionReturnData DelayTriggerRemove(CustomFunction function, Context context)
    {
        FunctionReturnData data = function.GetArg(0).GetValue(context);
        int delTriggerID = data.IntValue;
        RecycleReturnData(data);
        SingletonMonoBehaviour<TriggerModel>.Instance.RemoveDelayTrigger(delTriggerID);
        return null;
    }

    /// <summary>
    /// Reads the ID saved by the most recent DelayTrigger call.
    /// </summary>
    private FunctionReturnData LastDelayTrigger(CustomFunction function, Context context)
    {
        FunctionReturnData returnData = GetReturnData();
        returnData.IntValue = SingletonMonoBehaviour<TriggerModel>.Instance.mUserData.LastCreateDelayTriggerID;
        return returnData;
    }

    private FunctionReturnData Formular(CustomFunction function, Context context)
    {
        //公式
        FunctionReturnData data = function.GetArg(0).GetValue(context);
        string formularName = data.ObjectValue as string;
        // The sub-context comes from ContextModel for the current context and is recycled only
        // after Calculate returns, because the formula reads from it while it runs. The float
        // result is written into argument 0's result object.
        Context subContext = SingletonMonoBehaviour<ContextModel>.Instance.GetContext(context, false);
        data.FloatValue = SingletonMonoBehaviour<FormularModel>.Instance.GetFormula(formularName).Calculate(subContext);
        SingletonMonoBehaviour<ContextModel>.Instance.Recycle(subContext);
        return data;
    }

    private FunctionReturnData GetGameText(CustomFunction function, Context context)
    {
        //游戏内文本
        FunctionReturnData data = function.GetArg(0).GetValue(context);
        string textID = data.ObjectValue as string;
        // Null or empty IDs return string.Empty without a LocalizationManager lookup.
        if (!string.IsNullOrEmpty(textID))
        {
            data.ObjectValue = Singleton<LocalizationManager>.Instance.GetText(textID);
        }
        else
        {
            data.ObjectValue = string.Empty;
        }
        return data;
    }

    private FunctionReturnData TriggerStableAlliance(CustomFunction function, Context context)
    {
        FunctionReturnData returnData = GetReturnData();
        //当前触发器所属势力
        string stabelAlliance = context.GetObjectArg<string>(ContextArgType.TriggerStableAlliance);
        // A null alliance is replaced with string.Empty, so callers always receive a string.
        if (stabelAlliance == null)
        {
            stabelAlliance = string.Empty;
        }
        returnData.ObjectValue = stabelAlliance;
        return returnData;
    }

    private FunctionReturnData GetTriggerText(CustomFunction function, Context context)
    {
        //得到TriggerText文本
        FunctionReturnData data = function.GetArg(0).GetValue(context);
        string textID = data.ObjectValue as string;
        // CurTrigger must be set in the context, because it is dereferenced without a check.
        Trigger curTrigger = context.GetObjectArg<Trigger>(ContextArgType.CurTrigger);
        data.ObjectValue = curTrigger.GetText(textID);
        return data;
    }

    /// <summary>
    /// Joins two strings, reusing the first argument's result. C# concatenation treats null as
    /// empty, so a null or non-string argument adds nothing, and two nulls give string.Empty.
    /// </summary>
    private FunctionReturnData Concat(CustomFunction function, Context context)
    {
        FunctionReturnData data = function.GetArg(0).GetValue(context);
        FunctionReturnData data2 = function.GetArg(1).GetValue(context);
        string str1 = data.ObjectValue as string;
        string str2 = data2.ObjectValue as string;
        RecycleReturnData(data2);
        data.ObjectValue = str1 + str2;
        return data;
    }

    /// <summary>
    /// The item-data lookups here and below take an integer item data ID from argument 0. When no
    /// item is found, the fresh return object is returned unchanged.
    /// </summary>
    private FunctionReturnData GetItemDesc(CustomFunction function, Context context)
    {
        FunctionReturnData returnData = GetReturnData();
        int itemDataID = GetArgIntValue(function, 0, context);
        ItemData itemData = SingletonMonoBehaviour<ItemModel>.Instance.GetItemDataByID(itemDataID);
        if (itemData != null)
        {
            returnData.ObjectValue = itemData.GetDesc();
        }
        return returnData;
    }

    private FunctionReturnData GetItemDataEquipEffectText(CustomFunction function, Context context)
    {
        FunctionReturnData returnData = GetReturnData();
        int itemDataID = GetArgIntValue(function, 0, context);
        ItemData itemData = SingletonMonoBehaviour<ItemModel>.Instance.GetItemDataByID(itemDataID);
        if (itemData != null)
        {
            string value;
            // The bool from TryGetEquipEffectText is ignored and its out string is returned as is;
            // GetItemDataReadableContent does the same with TryGetReadableContent.
            itemData.TryGetEquipEffectText(out value);
            returnData.ObjectValue = value;
        }
        return returnData;
    }

    private FunctionReturnData GetItemDataReadableContent(CustomFunction function, Context context)
    {
        FunctionReturnData returnData = GetReturnData();
        int itemDataID = GetArgIntValue(function, 0, context);
        ItemData itemData = SingletonMonoBehaviour<ItemModel>.Instance.GetItemDataByID(itemDataID);
        if (itemData != null)
        {
            string value;
            itemData.TryGetReadableContent(out value);
            returnData.ObjectValue = value;
        }
        return returnData;
    }

    /// <summary>
    /// The item-info lookups take a string info ID and read a text by a fixed key;
    /// GetItemInfoQuantifier returns GetUnitName instead. An unknown ID leaves the fresh object
    /// unchanged.
    /// </summary>
    private FunctionReturnData GetItemInfoEquipEffectText(CustomFunction function, Context context)
    {
        FunctionReturnData returnData = GetReturnData();
        string infoID = GetArgObjectValue<string>(function, 0, context);
        ItemInfo itemInfo;
        if (SingletonMonoBehaviour<ItemModel>.Instance.TryGetItemInfo(infoID, out itemInfo))
        {
            returnData.ObjectValue = itemInfo.GetText("EquipEffectText");
        }
        return returnData;
    }

    private FunctionReturnData GetItemInfoReadableContent(CustomFunction function, Context context)
    {
        FunctionReturnData returnData = GetReturnData();
        string infoID = GetArgObjectValue<string>(function, 0, context);
        ItemInfo itemInfo;
        if (SingletonMonoBehaviour<ItemModel>.Instance.TryGetItemInfo(infoID, out itemInfo))
        {
            returnData.ObjectValue = itemInfo.GetText("ReadableContent");
        }
        return returnData;
    }

    private FunctionReturnData GetItemInfoDesc(CustomFunction function, Context context)
    {
        FunctionReturnData returnData = GetReturnData();
        string infoID = GetArgObjectValue<string>(function, 0, context);
        ItemInfo itemInfo;
        if (SingletonMonoBehaviour<ItemModel>.Instance.TryGetItemInfo(infoID, out itemInfo))
        {
            returnData.ObjectValue = itemInfo.GetText("Desc");
        }
        return returnData;
    }

    private FunctionReturnData GetItemInfoQuantifier(CustomFunction function, Context context)
    {
        FunctionReturnData returnData = GetReturnData();
        string infoID = GetArgObjectValue<string>(function, 0, context);
        ItemInfo itemInfo;
        if (SingletonMonoBehaviour<ItemModel>.Instance.TryGetItemInfo(infoID, out itemInfo))
        {
            returnData.ObjectValue = itemInfo.GetUnitName();
        }
        return returnData;
    }

    private FunctionReturnData ConvertNumberToChinese(CustomFunction function, Context context)
    {
        FunctionReturnData returnData = GetReturnData();
        int intValue = GetArgIntValue(function, 0, context);
        returnData.ObjectValue = Singleton<LocalizationManager>.Instance.GetChineseNumber(intValue);
        return returnData;
    }

    /// <summary>
    /// Replaces every occurrence of argument 1 with argument 2 in argument 0, reusing argument 0's
    /// result. string.Replace needs a non-null source and a non-null, non-empty old value. A null
    /// new value removes the matches, so "a-b-c" with "-" and null gives "abc".
    /// </summary>
    private FunctionReturnData GetReplaceText(CustomFunction function, Context context)
    {
        FunctionReturnData data = function.GetArg(0).GetValue(context);
        FunctionReturnData data2 = function.GetArg(1).GetValue(context);
        FunctionReturnData data3 = function.GetArg(2).GetValue(context);
        string toBeReplacedValue = data.ObjectValue as string;
        string oldValue = data2.ObjectValue as string;
        string newValue = data3.ObjectValue as string;
        RecycleReturnData(data2);
        RecycleReturnData(data3);
        data.ObjectValue = toBeReplacedValue.Replace(oldValue, newValue);
        return data;
    }

    /// <summary>
    /// Splits argument 1 on a single-character separator from argument 0 and appends the parts to a
    /// string list obtained from the context, which is returned in ObjectValue. A separator of any
    /// other length, or an empty source, leaves the list unchanged, and argument 1 is evaluated
    /// only when the separator has length one.
    /// </summary>
    private FunctionReturnData SplitText(CustomFunction function, Context context)
    {
        FunctionReturnData returnData = GetReturnData();
        List<string> stringList = context.GetStringList();
        string separator = GetArgObjectValue<string>(function, 0, context);
        if (!string.IsNullOrEmpty(separator))
        {
            char[] chars = separator.ToCharArray();
            if (chars.Length == 1)
            {
                string originValue = GetArgObjectValue<string>(function, 1, context);
                if (!string.IsNullOrEmpty(originValue))
                {
                    // Empty parts are kept, so "a,,b" split on ',' adds "a", "", "b".
                    string[] parms = originValue.Split(chars[0]);
                    foreach (var item in parms)
                    {
                        stringList.Add(item);
                    }
                }
            }
        }
        returnData.ObjectValue = stringList;
        return returnData;
    }

    /// <summary>
    /// Collects every text of the trigger named by argument 0 into a context string list. A missing
    /// trigger or language map leaves that list unchanged.
    /// </summary>
    private FunctionReturnData GetTriggerTexts(CustomFunction function, Context context)
    {
        List<string> stringList = context.GetStringList();
        string triggerID = GetArgObjectValue<string>(function, 0, context);
        Trigger curTrigger = SingletonMonoBehaviour<TriggerModel>.Instance.GetTrigger(triggerID);
        FunctionReturnData returnData = GetReturnData();
        returnData.ObjectValue = stringList;
        if (curTrigger != null)
        {
            LanguageData languageData = curTrigger.GetLanguageData();
            if (languageData?.Map != null)
            {
                // Keys are copied into a pooled list and sorted with Util.numericComparer, so
                // texts are appended in that comparer's key order rather than the map's
                // enumeration order. The pooled list is scoped to this using block and must not
                // escape it.
                using (ListPool<string>.Block(out var list))
                {
                    foreach (var item in languageData.Map)
                    {
                        list.Add(item.Key);
                    }
                    list.Sort(Util.numericComparer);
                    foreach (var item in list)
                    {
                        stringList.Add(languageData.Map[item]);
                    }
                }
            }
        }
        return returnData;
    }

    /// <summary>
    /// Formats argument 1 into the format string in argument 0 through LocalizationManager. An
    /// empty format skips evaluating argument 1 and returns the fresh object. FormatText2 and
    /// FormatText3 take two and three values in the same way.
    /// </summary>
    private FunctionReturnData FormatText1(CustomFunction function, Context context)
    {
        FunctionReturnData data = function.GetArg(0).GetValue(context);
        string format = data.ObjectValue as string;
        RecycleReturnData(data);
        FunctionReturnData returnData = GetReturnData();
        if (!string.IsNullOrEmpty(format))
        {
            data = function.GetArg(1).GetValue(context);
            string value = data.ObjectValue as string;
            RecycleReturnData(data);
            returnData.ObjectValue = Singleton<LocalizationManager>.Instance.Format(format, value);
        }
        return returnData;
    }

    private FunctionReturnData FormatText2(CustomFunction function, Context context)
    {
        FunctionReturnData data = function.GetArg(0).GetValue(context);
        string format = data.ObjectValue as string;
        RecycleReturnData(data);
        FunctionReturnData returnData = GetReturnData();
        if (!string.IsNullOrEmpty(format))
        {
            data = function.GetArg(1).GetValue(context);
            string value = data.ObjectValue as string;
            RecycleReturnData(data);
            data = function.GetArg(2).GetValue(context);
            string value2 = data.ObjectValue as string;
            RecycleReturnData(data);
            returnData.ObjectValue = Singleton<LocalizationManager>.Instance.Format(format, value, value2);
        }
        return returnData;
    }

    private FunctionReturnData FormatText3(CustomFunction function, Context context)
    {
        FunctionReturnData data = function.GetArg(0).GetValue(context);
        string format = data.ObjectValue as string;
        RecycleReturnData(data);
        FunctionReturnData returnData = GetReturnData();
        if (!string.IsNullOrEmpty(format))
        {
            data = function.GetArg(1).GetValue(context);
            string value1 = data.ObjectValue as string;
            RecycleReturnData(data);
            data = function.GetArg(2).GetValue(context);
            string value2 = data.ObjectValue as string;
            RecycleReturnData(data);
            data = function.GetArg(3).GetValue(context);
            string value3 = data.ObjectValue as string;
            RecycleReturnData(data);
            returnData.ObjectValue = Singleton<LocalizationManager>.Instance.Format(format, value1, value2, value3);
        }
        return returnData;
    }

    /// <summary>
    /// Fetches the object cached in the context under the integer key in argument 0 and unpacks it
    /// into the matching slot. A null entry leaves the fresh object unchanged.
    /// </summary>
    private FunctionReturnData GetCacheObj(CustomFunction function, Context context)
    {
        FunctionReturnData data = function.GetArg(0).GetValue(context);
        int id = data.IntValue;
        RecycleReturnData(data);
        FunctionReturnData returnData = GetReturnData();
        object obj = context.GetObjCache(id);
        if (obj != null)
        {
            // The type test is exact rather than an is-check: a boxed int goes to IntValue, a
            // float to FloatValue and a bool to BoolValue. Anything else, including enums, long or
            // double, goes to ObjectValue.
            Type type = obj.GetType();
            if (type == typeof(System.Int32))
            {
                returnData.IntValue = (int)obj;
            }
            else if (type == typeof(System.Single))
            {
                returnData.FloatValue = (float)obj;
            }
            else if (type == typeof(System.Boolean))
            {
                returnData.BoolValue = (bool)obj;
            }
            else
            {
                returnData.ObjectValue = obj;
            }
        }
        return returnData;
    }

    private FunctionReturnData GetCacheObjWithStringKey(CustomFunction function, Context context)
    {
        FunctionReturnData data = function.GetArg(0).GetValue(context);
        // The key is read from StringValue of argument 0 and passed to the string-keyed
        // GetObjCache. Unpacking then follows GetCacheObj.
        string stringKey = data.StringValue;
        RecycleReturnData(data);
        FunctionReturnData returnData = GetReturnData();
        object obj = context.GetObjCache(stringKey);
        if (obj != null)
        {
            Type type = obj.GetType();
            if (type == typeof(System.Int32))
            {
                returnData.IntValue = (int)obj;
            }
            else if (type == typeof(System.Single))
            {
                returnData.FloatValue = (float)obj;
            }
            else if (type == typeof(System.Boolean))
            {
                returnData.BoolValue = (bool)obj;
            }
            else
            {
                returnData.ObjectValue = obj;
            }
        }
        return returnData;
    }
}
