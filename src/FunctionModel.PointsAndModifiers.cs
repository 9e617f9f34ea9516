/*
 * Implements script-callable functions for a function-node system: clearing and searching typed
 * lists, accumulate points, alliance favor and relation, map-entity AI checks, character
 * modifiers, injuries, shields, map flags and keyed custom values on modifiers and map entities.
 * Each method receives a CustomFunction and a Context and evaluates its arguments by index with
 * GetArg(i).GetValue(context), or through the GetArg*Value helpers. It copies the typed value out
 * of each FunctionReturnData before handing that wrapper to RecycleReturnData. Queries fill a
 * wrapper from GetReturnData and return it, while actions return null. All game state is reached
 * through Singleton and SingletonMonoBehaviour instances, so these methods keep no state of their
 * own.
 */
using BehaviorDesigner.Runtime;
using DG.Tweening;
using System;
using System.Collections.Generic;
using UnityEngine;

//功能节点模块
public partial class FunctionModel : ModelBase<FunctionModel>, IModel {
    /// <summary>
    /// Empties the List&lt;string&gt; held by argument 0 in place, so every holder of that same
    /// list reference sees it empty afterwards; a null argument or a value of another type leaves
    /// nothing to clear and the call does nothing.
    /// </summary>
    private FunctionReturnData ClearMoveList(CustomFunction function, Context context) {
        // The ObjectValue is cast before the wrapper is recycled, and the code after
        // RecycleReturnData only uses the extracted list, never the wrapper.
        FunctionReturnData moveList = function.GetArg(0).GetValue(context);
        List<string> list = moveList.ObjectValue as List<string>;
        RecycleReturnData(moveList);
        list?.Clear();
        return null;
    }

    /// <summary>
    /// Same in-place clear as ClearMoveList, applied to a List&lt;string&gt; of martial IDs.
    /// </summary>
    private FunctionReturnData ClearMartialIDList(CustomFunction function, Context context) {
        FunctionReturnData martialIDList = function.GetArg(0).GetValue(context);
        List<string> list = martialIDList.ObjectValue as List<string>;
        RecycleReturnData(martialIDList);
        list?.Clear();
        return null;
    }

    /// <summary>
    /// Same in-place clear for a List&lt;string&gt; of knowledge IDs; any other runtime type of the
    /// argument makes the cast yield null and skips the clear.
    /// </summary>
    private FunctionReturnData ClearKnowledgeIDList(CustomFunction function, Context context) {
        FunctionReturnData knowledgeIDList = function.GetArg(0).GetValue(context);
        List<string> list = knowledgeIDList.ObjectValue as List<string>;
        RecycleReturnData(knowledgeIDList);
        list?.Clear();
        return null;
    }

    /// <summary>
    /// Same in-place clear for a List&lt;string&gt; of alliance IDs.
    /// </summary>
    private FunctionReturnData ClearAllianceList(CustomFunction function, Context context) {
        FunctionReturnData allianceList = function.GetArg(0).GetValue(context);
        List<string> list = allianceList.ObjectValue as List<string>;
        RecycleReturnData(allianceList);
        list?.Clear();
        return null;
    }

    /// <summary>
    /// Same in-place clear for a List&lt;string&gt; of character entity IDs.
    /// </summary>
    private FunctionReturnData ClearCharacterEntityList(CustomFunction function, Context context) {
        FunctionReturnData CharacterEntityList = function.GetArg(0).GetValue(context);
        List<string> list = CharacterEntityList.ObjectValue as List<string>;
        RecycleReturnData(CharacterEntityList);
        list?.Clear();
        return null;
    }

    /// <summary>
    /// Same in-place clear for a List&lt;string&gt; of map entity IDs.
    /// </summary>
    private FunctionReturnData ClearMapEntityList(CustomFunction function, Context context) {
        FunctionReturnData mapEntityList = function.GetArg(0).GetValue(context);
        List<string> list = mapEntityList.ObjectValue as List<string>;
        RecycleReturnData(mapEntityList);
        list?.Clear();
        return null;
    }

    /// <summary>
    /// Same in-place clear for a List&lt;string&gt; of item info IDs.
    /// </summary>
    private FunctionReturnData ClearItemInfoList(CustomFunction function, Context context) {
        FunctionReturnData itemInfoList = function.GetArg(0).GetValue(context);
        List<string> list = itemInfoList.ObjectValue as List<string>;
        RecycleReturnData(itemInfoList);
        list?.Clear();
        return null;
    }

    /// <summary>
    /// Same in-place clear for a List&lt;string&gt; of modifier info IDs.
    /// </summary>
    private FunctionReturnData ClearModifierInfoList(CustomFunction function, Context context) {
        FunctionReturnData modifierInfoList = function.GetArg(0).GetValue(context);
        List<string> list = modifierInfoList.ObjectValue as List<string>;
        RecycleReturnData(modifierInfoList);
        list?.Clear();
        return null;
    }

    /// <summary>
    /// Unlike the string-list variants, this expects a List&lt;int&gt;; passing a
    /// List&lt;string&gt; here casts to null and clears nothing.
    /// </summary>
    private FunctionReturnData ClearItemDataList(CustomFunction function, Context context) {
        FunctionReturnData modifierInfoList = function.GetArg(0).GetValue(context);
        List<int> list = modifierInfoList.ObjectValue as List<int>;
        RecycleReturnData(modifierInfoList);
        list?.Clear();
        return null;
    }

    /// <summary>
    /// In-place clear of a List&lt;int&gt; passed as argument 0; a missing or differently typed
    /// list is ignored.
    /// </summary>
    private FunctionReturnData ClearIntValueList(CustomFunction function, Context context) {
        FunctionReturnData intList = function.GetArg(0).GetValue(context);
        List<int> list = intList.ObjectValue as List<int>;
        RecycleReturnData(intList);
        list?.Clear();
        return null;
    }

    /// <summary>
    /// In-place clear of a List&lt;float&gt;; only an exact List&lt;float&gt; matches the cast, so
    /// a List&lt;int&gt; is left untouched.
    /// </summary>
    private FunctionReturnData ClearFloatValueList(CustomFunction function, Context context) {
        FunctionReturnData floatList = function.GetArg(0).GetValue(context);
        List<float> list = floatList.ObjectValue as List<float>;
        RecycleReturnData(floatList);
        list?.Clear();
        return null;
    }

    /// <summary>
    /// In-place clear of a List&lt;string&gt;, identical in behavior to the other string-list
    /// clears.
    /// </summary>
    private FunctionReturnData ClearStringList(CustomFunction function, Context context) {
        FunctionReturnData charList = function.GetArg(0).GetValue(context);
        List<string> list = charList.ObjectValue as List<string>;
        RecycleReturnData(charList);
        list?.Clear();
        return null;
    }

    //金銮殿第一名
    private FunctionReturnData IsWinLunwuFirstPrize(CustomFunction function, Context context) {
        // Reads the flag straight from MartialCompeteModel's user data, so the result reflects
        // whatever that model currently holds and takes no arguments.
        FunctionReturnData returnData = GetReturnData();
        returnData.BoolValue =
            SingletonMonoBehaviour<MartialCompeteModel>.Instance.mUserData.WonFirstPrize;
        return returnData;
    }

    /// <summary>
    /// Changes a named accumulate point: argument 0 is the point ID, 1 the ValueAlterMode as an
    /// int, 2 the amount, 3 whether to notify the player.
    /// </summary>
    private FunctionReturnData SetAccumulatePoint(CustomFunction function, Context context) {
        FunctionReturnData pointID = function.GetArg(0).GetValue(context);
        string _pointID = pointID.ObjectValue as string;
        RecycleReturnData(pointID);

        // The point must be known to PointStoreModel; an unknown ID returns early without
        // evaluating arguments 1 to 3, so any side effects of those argument expressions are
        // skipped as well.
        AccumulatePointInfo pointInfo = 
            SingletonMonoBehaviour<PointStoreModel>.Instance.GetAccumulatePointInfo(_pointID);
        if (pointInfo != null) {
            FunctionReturnData alterMode = function.GetArg(1).GetValue(context);
            int _alterMode = alterMode.IntValue;
            RecycleReturnData(alterMode);
            FunctionReturnData pointValue = function.GetArg(2).GetValue(context);
            int _pointValue = pointValue.IntValue;
            RecycleReturnData(pointValue);
            FunctionReturnData notifyPlayer = function.GetArg(3).GetValue(context);
            bool _notifyPlayer = notifyPlayer.BoolValue;
            RecycleReturnData(notifyPlayer);
            // Argument order to the store is ID, value, mode, notify, and a trailing -1; the int
            // from argument 1 is cast to ValueAlterMode without a range check.
            SingletonMonoBehaviour<PointStoreModel>.Instance.SetAccumulatePoint(
                _pointID, _pointValue, (ValueAlterMode)_alterMode, _notifyPlayer, -1);
        }
        return null;
    }

    /// <summary>
    /// Returns the current value of the accumulate point whose ID is argument 0, as reported by
    /// PointStoreModel.
    /// </summary>
    private FunctionReturnData GetAccumulatePoint(CustomFunction function, Context context) {
        FunctionReturnData pointID = function.GetArg(0).GetValue(context);
        string _pointID = pointID.ObjectValue as string;
        RecycleReturnData(pointID);

        FunctionReturnData returnData = GetReturnData();
        returnData.IntValue = SingletonMonoBehaviour<PointStoreModel>.Instance.GetAccumulatePoint(_pointID);
        return returnData;
    }

    /// <summary>
    /// Reads the point ID placed in the Context under ContextArgType.PointID by whoever started
    /// this evaluation, rather than from saved data.
    /// </summary>
    private FunctionReturnData GetConsumingAccumulatePointID(CustomFunction function, Context context) {
        FunctionReturnData returnData = GetReturnData();
        returnData.ObjectValue = context.GetObjectArg<string>(ContextArgType.PointID);
        return returnData;
    }

    /// <summary>
    /// Unlike GetConsumingAccumulatePointID, this reads the last used point ID from
    /// PointStoreModel's saved user data, so it works outside a consuming context.
    /// </summary>
    private FunctionReturnData GetLastAccumulatePointID(CustomFunction function, Context context) {
        FunctionReturnData returnData = GetReturnData();
        returnData.ObjectValue = 
            SingletonMonoBehaviour<PointStoreModel>.Instance.mUserData.LastUsedPointID;
        return returnData;
    }

    /// <summary>
    /// The out value is written to the result whether or not TryGetIntArg found the
    /// ExchangingItemAmount entry, since its bool return is ignored.
    /// </summary>
    private FunctionReturnData GetExchangingItemAmount(CustomFunction function, Context context) {
        FunctionReturnData returnData = GetReturnData();
        context.TryGetIntArg(ContextArgType.ExchangingItemAmount, out int _amount);
        returnData.IntValue = _amount;
        return returnData;
    }

    /// <summary>
    /// Returns the exchanging item info ID stored in the Context under
    /// ContextArgType.ExchangingItemInfo.
    /// </summary>
    private FunctionReturnData GetExchangingItemInfo(CustomFunction function, Context context) {
        FunctionReturnData returnData = GetReturnData();
        returnData.ObjectValue = context.GetObjectArg<string>(ContextArgType.ExchangingItemInfo);
        return returnData;
    }

    /// <summary>
    /// Same pattern as GetExchangingItemAmount but for ContextArgType.PointValue; the TryGetIntArg
    /// result is not checked.
    /// </summary>
    private FunctionReturnData GetConsumingAccumulatePoint(CustomFunction function, Context context) {
        FunctionReturnData returnData = GetReturnData();
        context.TryGetIntArg(ContextArgType.PointValue, out int _value);
        returnData.IntValue = _value;
        return returnData;
    }

    /// <summary>
    /// Reads the last used point amount from PointStoreModel's user data, the counterpart of
    /// GetLastAccumulatePointID.
    /// </summary>
    private FunctionReturnData GetLastAccumulatePoint(CustomFunction function, Context context) {
        FunctionReturnData returnData = GetReturnData();
        returnData.IntValue = SingletonMonoBehaviour<PointStoreModel>.Instance.mUserData.LastUsedPoint;
        return returnData;
    }

    /// <summary>
    /// Looks up the alliance by the string in argument 0; the ID is resolved before the wrapper is
    /// recycled.
    /// </summary>
    private FunctionReturnData GetAllianceFavor(CustomFunction function, Context context) {
        FunctionReturnData allianceID = function.GetArg(0).GetValue(context);
        AllianceData allianceData = SingletonMonoBehaviour<AllianceModel>.Instance.GetAllianceData(allianceID.ObjectValue as string);
        RecycleReturnData(allianceID);
        FunctionReturnData returnData = GetReturnData();
        // For an unknown alliance IntValue is left as GetReturnData supplied it.
        if (allianceData != null) {
            returnData.IntValue = allianceData.OwnFavor;
        }
        return returnData;
    }

    /// <summary>
    /// Produces the school's relation value toward an alliance, or 0 when either the relation or
    /// the alliance data is missing.
    /// </summary>
    private FunctionReturnData GetAllianceRelation(CustomFunction function, Context context) {
        FunctionReturnData allianceID = function.GetArg(0).GetValue(context);
        string _allianceID = allianceID.ObjectValue as string;
        RecycleReturnData(allianceID);
        FunctionReturnData returnData = GetReturnData();
        // Both lookups must succeed: a relation record in SchoolModel and alliance data in
        // AllianceModel; the value returned is relation.GetActualValue(), not a raw stored field.
        if (SingletonMonoBehaviour<SchoolModel>.Instance.TryGetAllianceRelation(_allianceID, out AllianceRelationForSchool relation)) {
            AllianceData allianceData = SingletonMonoBehaviour<AllianceModel>.Instance.GetAllianceData(_allianceID);
            if (allianceData != null) {
                returnData.IntValue = relation.GetActualValue();
            } else {
                returnData.IntValue = 0;
            }
        } else {
            returnData.IntValue = 0;
        }
        return returnData;
    }

    /// <summary>
    /// Argument 0 is the entity ID and argument 1 the list; both are read and recycled before the
    /// membership test.
    /// </summary>
    private FunctionReturnData CharacterEntityIsInCharacterEntityList(CustomFunction function, Context context) {
        FunctionReturnData characterEntity = function.GetArg(0).GetValue(context);
        string _characterEntity = characterEntity.ObjectValue as string;
        RecycleReturnData(characterEntity);
        FunctionReturnData characterEntityList = function.GetArg(1).GetValue(context);
        List<string> _characterEntityList = characterEntityList.ObjectValue as List<string>;
        RecycleReturnData(characterEntityList);

        FunctionReturnData returnData = GetReturnData();
        // With a null list or null ID, BoolValue is left as GetReturnData supplied it instead of
        // being set to false.
        if (_characterEntityList != null && _characterEntity != null) {
            returnData.BoolValue = _characterEntityList.Contains(_characterEntity);
        }
        return returnData;
    }

    /// <summary>
    /// Returns true when the entity's AI presence matches the expected flag in argument 1: for
    /// example, an entity with no AI and an expected value of false yields true.
    /// </summary>
    private FunctionReturnData CheckCharacterEntityAI(CustomFunction function, Context context) {
        string _characterEntity = GetArgObjectValue<string>(function, 0, context);
        bool _haveAI = GetArgBoolValue(function, 1, context);
        FunctionReturnData result = GetReturnData();
        result.BoolValue = Singleton<MapEntityAIManager>.Instance.HaveAI(_characterEntity) == _haveAI;
        return result;
    }

    /// <summary>
    /// Counts the AI as active only when the entity data exists, MapEntityAIManager has an AI for
    /// it, and no PauseAI temp value is set; the result is that state compared with argument 1.
    /// </summary>
    private FunctionReturnData CheckCharacterEntityAIStatus(CustomFunction function, Context context) {
        string _characterEntity = GetArgObjectValue<string>(function, 0, context);
        bool _active = GetArgBoolValue(function, 1, context);
        MapEntityData entityData = SingletonMonoBehaviour<MapEntityModel>.Instance.GetEntityData(_characterEntity);
        bool haveAI = false;
        if (entityData != null && Singleton<MapEntityAIManager>.Instance.HaveAI(_characterEntity)) {
            // The paused value itself is discarded; only the presence of the PauseAI temp value
            // matters.
            haveAI = !entityData.TryGetTempValue(EntityTempValue.PauseAI, out int _value);
        }
        FunctionReturnData result = GetReturnData();
        result.BoolValue = haveAI == _active;
        return result;
    }

    /// <summary>
    /// Same membership test as CharacterEntityIsInCharacterEntityList, over map entity IDs, with
    /// argument 0 as the entity and argument 1 as the list.
    /// </summary>
    private FunctionReturnData MapEntityIsInMapEntityList(CustomFunction function, Context context) {
        FunctionReturnData mapEntity = function.GetArg(0).GetValue(context);
        string _mapEntity = mapEntity.ObjectValue as string;
        RecycleReturnData(mapEntity);
        FunctionReturnData mapEntityList = function.GetArg(1).GetValue(context);
        List<string> _mapEntityList = mapEntityList.ObjectValue as List<string>;
        RecycleReturnData(mapEntityList);

        FunctionReturnData returnData = GetReturnData();
        if (_mapEntityList != null && _mapEntity != null) {
            returnData.BoolValue = _mapEntityList.Contains(_mapEntity);
        }
        return returnData;
    }

    /// <summary>
    /// Argument order is reversed compared with the other list checks: argument 0 is the list and
    /// argument 1 the ID to find.
    /// </summary>
    private FunctionReturnData IsEntityInfoListContain(CustomFunction function, Context context) {
        List<string> _infoIDList = this.GetArgObjectValue<List<string>>(function, 0, context);
        string _infoID = this.GetArgObjectValue<string>(function, 1, context);

        FunctionReturnData result = GetReturnData();
        // List<string>.Contains uses ordinal string equality, so IDs must match exactly, including
        // case.
        if (_infoIDList != null && _infoID != null) {
            result.BoolValue = _infoIDList.Contains(_infoID);
        }
        return result;
    }

    /// <summary>
    /// Argument 0 is the item info ID and argument 1 the list; a null on either side leaves the
    /// result as GetReturnData supplied it.
    /// </summary>
    private FunctionReturnData ItemInfoIsInItemInfoList(CustomFunction function, Context context) {
        FunctionReturnData itemInfo = function.GetArg(0).GetValue(context);
        string _itemInfo = itemInfo.ObjectValue as string;
        RecycleReturnData(itemInfo);
        FunctionReturnData itemInfoIDList = function.GetArg(1).GetValue(context);
        List<string> _itemInfoIDList = itemInfoIDList.ObjectValue as List<string>;
        RecycleReturnData(itemInfoIDList);

        FunctionReturnData returnData = GetReturnData();
        if (_itemInfoIDList != null && _itemInfo != null) {
            returnData.BoolValue = _itemInfoIDList.Contains(_itemInfo);
        }
        return returnData;
    }

    /// <summary>
    /// Membership test for a modifier info ID (argument 0) in a List&lt;string&gt; of modifier info
    /// IDs (argument 1).
    /// </summary>
    private FunctionReturnData ModifierInfoIsInModifierInfoList(CustomFunction function, Context context) {
        FunctionReturnData modifierInfo = function.GetArg(0).GetValue(context);
        string _ModifierInfo = modifierInfo.ObjectValue as string;
        RecycleReturnData(modifierInfo);
        FunctionReturnData modifierInfoList = function.GetArg(1).GetValue(context);
        List<string> _modifierInfoList = modifierInfoList.ObjectValue as List<string>;
        RecycleReturnData(modifierInfoList);

        FunctionReturnData returnData = GetReturnData();
        if (_modifierInfoList != null && _ModifierInfo != null) {
            returnData.BoolValue = _modifierInfoList.Contains(_ModifierInfo);
        }
        return returnData;
    }

    /// <summary>
    /// Argument 0 is read as an int and argument 1 must be a List&lt;int&gt;; only a null list
    /// skips the test, because an int cannot be null.
    /// </summary>
    private FunctionReturnData ItemDataIsInItemDataList(CustomFunction function, Context context) {
        FunctionReturnData itemData = function.GetArg(0).GetValue(context);
        int _itemData = itemData.IntValue;
        RecycleReturnData(itemData);
        FunctionReturnData itemDataList = function.GetArg(1).GetValue(context);
        List<int> _itemDataList = itemDataList.ObjectValue as List<int>;
        RecycleReturnData(itemDataList);

        FunctionReturnData returnData = GetReturnData();
        if (_itemDataList != null) {
            returnData.BoolValue = _itemDataList.Contains(_itemData);
        }
        return returnData;
    }

    /// <summary>
    /// The local names are swapped relative to their contents: argument 0 is read as the
    /// List&lt;int&gt; and argument 1 as the int to look for, so callers must pass the list first.
    /// </summary>
    private FunctionReturnData ValueIsInValueList(CustomFunction function, Context context) {
        FunctionReturnData value = function.GetArg(0).GetValue(context);
        List<int> _valueList = value.ObjectValue as List<int>;
        RecycleReturnData(value);
        FunctionReturnData valueList = function.GetArg(1).GetValue(context);
        int _value = valueList.IntValue;
        RecycleReturnData(valueList);

        FunctionReturnData returnData = GetReturnData();
        if (_valueList != null) {
            returnData.BoolValue = _valueList.Contains(_value);
        }
        return returnData;
    }

    /// <summary>
    /// As in ValueIsInValueList, argument 0 supplies the List&lt;float&gt; and argument 1 the float
    /// to find.
    /// </summary>
    private FunctionReturnData FloatValueIsInFloatValueList(CustomFunction function, Context context) {
        FunctionReturnData value = function.GetArg(0).GetValue(context);
        List<float> _valueList = value.ObjectValue as List<float>;
        RecycleReturnData(value);
        FunctionReturnData valueList = function.GetArg(1).GetValue(context);
        float _value = valueList.FloatValue;
        RecycleReturnData(valueList);

        FunctionReturnData returnData = GetReturnData();
        if (_valueList != null) {
            // Contains on floats compares exactly, so a computed value such as 0.1f + 0.2f only
            // matches an entry with exactly the same bits.
            returnData.BoolValue = _valueList.Contains(_value);
        }
        return returnData;
    }

    /// <summary>
    /// Argument 0 is the list and argument 1 is read through StringValue rather than ObjectValue,
    /// unlike the ID lookups above.
    /// </summary>
    private FunctionReturnData StringIsInStringList(CustomFunction function, Context context) {
        FunctionReturnData stringList = function.GetArg(0).GetValue(context);
        List<string> _stringList = stringList.ObjectValue as List<string>;
        RecycleReturnData(stringList);
        FunctionReturnData value = function.GetArg(1).GetValue(context);
        string _string = value.StringValue;
        RecycleReturnData(value);

        FunctionReturnData returnData = GetReturnData();
        // A null search string still reaches Contains, which returns true only if the list holds a
        // null entry.
        if (_stringList != null) {
            returnData.BoolValue = _stringList.Contains(_string);
        }
        return returnData;
    }

    /// <summary>
    /// Adds one stack of a modifier to the character whose numeric ID is argument 0; argument 1 is
    /// the modifier info ID and 2 the option flags as an int.
    /// </summary>
    private FunctionReturnData AddModifier(CustomFunction function, Context context) {
        FunctionReturnData chrID = function.GetArg(0).GetValue(context);
        Character chr = SingletonMonoBehaviour<CharacterModel>.Instance.GetChrByID(chrID.IntValue);
        RecycleReturnData(chrID);
        // The info ID and options are evaluated only when the character exists, so their
        // expressions do not run for an unknown ID.
        if (chr != null) {
            FunctionReturnData modifierInfoID = function.GetArg(1).GetValue(context);
            string _modifierInfoID = modifierInfoID.ObjectValue as string;
            RecycleReturnData(modifierInfoID);
            FunctionReturnData modifierOptions = function.GetArg(2).GetValue(context);
            int _modifierOptions = modifierOptions.IntValue;
            RecycleReturnData(modifierOptions);
            chr.AddModifier(_modifierInfoID, _modifierOptions, 1);
        }
        return null;
    }
    /// <summary>
    /// Like AddModifier but with the stack count inserted as argument 1, which shifts the info ID
    /// to argument 2 and the options to argument 3.
    /// </summary>
    private FunctionReturnData AddModifierWithStack(CustomFunction function, Context context) {
        FunctionReturnData chrID = function.GetArg(0).GetValue(context);
        Character chr = SingletonMonoBehaviour<CharacterModel>.Instance.GetChrByID(chrID.IntValue);
        RecycleReturnData(chrID);
        if (chr != null) {
            FunctionReturnData stack = function.GetArg(1).GetValue(context);
            int _stack = stack.IntValue;
            RecycleReturnData(stack);
            FunctionReturnData modifierInfoID = function.GetArg(2).GetValue(context);
            string _modifierInfoID = modifierInfoID.ObjectValue as string;
            RecycleReturnData(modifierInfoID);
            FunctionReturnData modifierOptions = function.GetArg(3).GetValue(context);
            int _modifierOptions = modifierOptions.IntValue;
            RecycleReturnData(modifierOptions);
            chr.AddModifier(_modifierInfoID, _modifierOptions, _stack);
        }
        return null;
    }
    /// <summary>
    /// Battle variant working on BattleEntity objects: argument 0 is the source (may be null), 1
    /// the target, then stack, info ID and options.
    /// </summary>
    private FunctionReturnData AddModifierInBattle(CustomFunction function, Context context) {
        FunctionReturnData sourceChr = function.GetArg(0).GetValue(context);
        BattleEntity source = sourceChr.ObjectValue as BattleEntity;
        RecycleReturnData(sourceChr);
        FunctionReturnData battlerChr = function.GetArg(1).GetValue(context);
        BattleEntity battler = battlerChr.ObjectValue as BattleEntity;
        RecycleReturnData(battlerChr);
        // Only a living target receives the modifier; a null or dead battler causes arguments 2 to
        // 4 to be skipped entirely.
        if (battler != null && battler.IsAlive) {
            FunctionReturnData stack = function.GetArg(2).GetValue(context);
            int _stack = stack.IntValue;
            RecycleReturnData(stack);
            FunctionReturnData modifierInfoID = function.GetArg(3).GetValue(context);
            string _modifierInfoID = modifierInfoID.ObjectValue as string;
            RecycleReturnData(modifierInfoID);
            FunctionReturnData modifierOptions = function.GetArg(4).GetValue(context);
            int _modifierOptions = modifierOptions.IntValue;
            RecycleReturnData(modifierOptions);
            // A missing source is passed as owner -1, and the target's CurrentTurn is passed so
            // the modifier is tied to that battler's turn count.
            battler.Chr.AddModifier(source != null ? source.Chr.ID : -1, _modifierInfoID, battler.CurrentTurn, _modifierOptions, _stack);
        }
        return null;
    }

    /// <summary>
    /// Both arguments are evaluated before the null check, so a missing character still consumes
    /// both argument evaluations; the removal itself is skipped through the null-conditional call.
    /// </summary>
    private FunctionReturnData RemoveModifier(CustomFunction function, Context context) {
        FunctionReturnData chrID = function.GetArg(0).GetValue(context);
        Character chr = SingletonMonoBehaviour<CharacterModel>.Instance.GetChrByID(chrID.IntValue);
        RecycleReturnData(chrID);
        FunctionReturnData modifierInfoID = function.GetArg(1).GetValue(context);
        string _modifierInfoID = modifierInfoID.ObjectValue as string;
        RecycleReturnData(modifierInfoID);

        chr?.RemoveModifier(_modifierInfoID, true);
        return null;
    }

    /// <summary>
    /// Removes one concrete modifier instance, looked up by its numeric ID in argument 1, rather
    /// than all modifiers of an info type.
    /// </summary>
    private FunctionReturnData RemoveModifierByID(CustomFunction function, Context context) {
        FunctionReturnData chrID = function.GetArg(0).GetValue(context);
        Character chr = SingletonMonoBehaviour<CharacterModel>.Instance.GetChrByID(chrID.IntValue);
        RecycleReturnData(chrID);
        if (chr == null) return null;
        FunctionReturnData modifierID = function.GetArg(1).GetValue(context);
        Modifier modifier = SingletonMonoBehaviour<ModifierModel>.Instance.GetModifier(modifierID.IntValue);
        RecycleReturnData(modifierID);
        if (modifier == null) return null;
        // The info is fetched by the instance's InfoID so the character's RemoveModifier overload
        // receives both the instance and its definition.
        var info = SingletonMonoBehaviour<ModifierModel>.Instance.GetModifierInfoByID(modifier.InfoID);

        chr.RemoveModifier(modifier, info, true);
        return null;
    }

    /// <summary>
    /// Removes up to the given number of stacks of a modifier identified by its string info ID; the
    /// character must exist before arguments 1 and 2 are read.
    /// </summary>
    private FunctionReturnData RemoveModifierWithCount(CustomFunction function, Context context) {
        FunctionReturnData chrID = function.GetArg(0).GetValue(context);
        Character chr = SingletonMonoBehaviour<CharacterModel>.Instance.GetChrByID(chrID.IntValue);
        RecycleReturnData(chrID);
        if (chr == null) return null;
        FunctionReturnData modifierInfoID = function.GetArg(1).GetValue(context);
        string _modifierInfoID = modifierInfoID.ObjectValue as string;
        RecycleReturnData(modifierInfoID);
        FunctionReturnData stack = function.GetArg(2).GetValue(context);
        int _stack = stack.IntValue;
        RecycleReturnData(stack);

        // A stack count of zero or less removes nothing, for example a count of -2 returns
        // immediately.
        if (_stack <= 0) return null;
        chr.RemoveModifier(_modifierInfoID, _stack, true);
        return null;
    }

    /// <summary>
    /// Same as RemoveModifierWithCount, except argument 1 is read as an int and routed to the int
    /// overload of RemoveModifier.
    /// </summary>
    private FunctionReturnData RemoveModifierByIDWithCount(CustomFunction function, Context context) {
        FunctionReturnData chrID = function.GetArg(0).GetValue(context);
        Character chr = SingletonMonoBehaviour<CharacterModel>.Instance.GetChrByID(chrID.IntValue);
        RecycleReturnData(chrID);
        if (chr == null) return null;
        FunctionReturnData modifierInfoID = function.GetArg(1).GetValue(context);
        int _modifierInfoID = modifierInfoID.IntValue;
        RecycleReturnData(modifierInfoID);
        FunctionReturnData stack = function.GetArg(2).GetValue(context);
        int _stack = stack.IntValue;
        RecycleReturnData(stack);

        if (_stack <= 0) return null;
        chr.RemoveModifier(_modifierInfoID, _stack, true);
        return null;
    }

    /// <summary>
    /// Argument 1 is a group key: every modifier info ID the character reports for that group is
    /// removed.
    /// </summary>
    private FunctionReturnData RemoveGroupModifier(CustomFunction function, Context context) {
        FunctionReturnData chrID = function.GetArg(0).GetValue(context);
        Character chr = SingletonMonoBehaviour<CharacterModel>.Instance.GetChrByID(chrID.IntValue);
        RecycleReturnData(chrID);
        FunctionReturnData modifierInfoID = function.GetArg(1).GetValue(context);
        string _modifierInfoID = modifierInfoID.ObjectValue as string;
        RecycleReturnData(modifierInfoID);
        if (chr == null) return null;
        // The IDs are first gathered into a pooled list and removed afterwards, so the loop walks
        // a separate list rather than the character's own modifier collection; the using block
        // returns the list to the pool when the loop ends.
        using (ListPool<string>.Block(out var infoList)) {
            chr.GetModifierInfoIDListByGroup(_modifierInfoID, infoList);
            foreach (var item in infoList) {
                chr.RemoveModifier(item, true);
            }
        }
        return null;
    }

    /// <summary>
    /// Adds injuries to a named body part of the character in argument 0; argument 1 is the part
    /// name and argument 2 the count.
    /// </summary>
    private FunctionReturnData AddInjury(CustomFunction function, Context context) {
        FunctionReturnData chrID = function.GetArg(0).GetValue(context);
        Character chr = SingletonMonoBehaviour<CharacterModel>.Instance.GetChrByID(chrID.IntValue);
        RecycleReturnData(chrID);
        if (chr != null) {
            FunctionReturnData partName = function.GetArg(1).GetValue(context);
            string _partName = partName.ObjectValue as string;
            RecycleReturnData(partName);
            FunctionReturnData count = function.GetArg(2).GetValue(context);
            int _count = count.IntValue;
            RecycleReturnData(count);

            // Only a positive count is applied; 0 or a negative value leaves the character
            // unchanged.
            if (_count > 0) {
                chr.AddInjury(_partName, _count);
            }
        }
        return null;
    }

    /// <summary>
    /// Adds the flag ID from argument 0 to MapModel; no check is made on the string before passing
    /// it on.
    /// </summary>
    private FunctionReturnData AddMapFlag(CustomFunction function, Context context) {
        FunctionReturnData id = function.GetArg(0).GetValue(context);
        string _id = id.ObjectValue as string;
        RecycleReturnData(id);

        SingletonMonoBehaviour<MapModel>.Instance.AddFlag(_id);
        return null;
    }

    /// <summary>
    /// Removes the flag ID from argument 0 through MapModel, the inverse of AddMapFlag.
    /// </summary>
    private FunctionReturnData RemoveMapFlag(CustomFunction function, Context context) {
        FunctionReturnData id = function.GetArg(0).GetValue(context);
        string _id = id.ObjectValue as string;
        RecycleReturnData(id);

        SingletonMonoBehaviour<MapModel>.Instance.RemoveFlag(_id);
        return null;
    }

    /// <summary>
    /// Stores an int under a string key on the modifier instance in argument 0; an empty or null
    /// key skips the write and argument 2 is never evaluated.
    /// </summary>
    private FunctionReturnData SetModifierCustomValue(CustomFunction function, Context context) {
        FunctionReturnData modifierID = function.GetArg(0).GetValue(context);
        Modifier modifier = SingletonMonoBehaviour<ModifierModel>.Instance.GetModifier(modifierID.IntValue);
        RecycleReturnData(modifierID);
        if (modifier != null) {
            FunctionReturnData key = function.GetArg(1).GetValue(context);
            var _key = key.ObjectValue as string;
            RecycleReturnData(key);
            if (!string.IsNullOrEmpty(_key)) {
                // When a mod is running (CurModID nonzero) the key is scoped as "{0}_{1}" with the
                // mod ID and the key, for example mod 12 and key "hit" form "12_hit". The same
                // scoping is repeated in every custom-value getter, setter and remover so they all
                // address the same entry.
                if (context.CurModID != 0) {
                    _key = Singleton<LocalizationManager>.Instance.Format(
                        "{0}_{1}", context.CurModID.ToString(), _key);
                }
                FunctionReturnData value = function.GetArg(2).GetValue(context);
                var _value = value.IntValue;
                RecycleReturnData(value);
                modifier.SetCustomValue(_key, _value);
            }
        }
        return null;
    }

    /// <summary>
    /// Applies an arithmetic update to a stored custom value: argument 2 selects the
    /// ArithmeticOperator and argument 3 the operand, combined with the current value read by
    /// GetCustomValue.
    /// </summary>
    private FunctionReturnData SetModifierCustomValue_Calculation(CustomFunction function, Context context) {
        FunctionReturnData modifierID = function.GetArg(0).GetValue(context);
        Modifier modifier = SingletonMonoBehaviour<ModifierModel>.Instance.GetModifier(modifierID.IntValue);
        RecycleReturnData(modifierID);
        if (modifier != null) {
            FunctionReturnData key = function.GetArg(1).GetValue(context);
            var _key = key.ObjectValue as string;
            RecycleReturnData(key);
            if (!string.IsNullOrEmpty(_key)) {
                if (context.CurModID != 0) {
                    _key = Singleton<LocalizationManager>.Instance.Format(
                        "{0}_{1}", context.CurModID.ToString(), _key);
                }
                int operatorEnum = GetArgIntValue(function, 2, context);
                int _value = GetArgIntValue(function, 3, context);
                int value = modifier.GetCustomValue(_key);
                // An operator value outside the four handled cases matches no branch and leaves
                // the stored value unchanged.
                switch((ArithmeticOperator)operatorEnum) {
                    case ArithmeticOperator.Plus:
                        modifier.SetCustomValue(_key, value + _value);
                        break;
                    case ArithmeticOperator.Minus:
                        modifier.SetCustomValue(_key, value - _value);
                        break;
                    case ArithmeticOperator.Times:
                        modifier.SetCustomValue(_key, value * _value);
                        break;
                    // Integer division truncates toward zero, for example 7 / 2 stores 3 and -7 /
                    // 2 stores -3, and a zero divisor stores 0 instead of throwing.
                    case ArithmeticOperator.Division:
                        if (_value == 0) {
                            modifier.SetCustomValue(_key, 0);
                        } else {
                            modifier.SetCustomValue(_key, value / _value);
                        }
                        break;
                }
            }
        }
        return null;
    }

    /// <summary>
    /// Returns the modifier instance's ShieldValue; for an unknown modifier ID the value from
    /// GetReturnData is left as it is.
    /// </summary>
    private FunctionReturnData GetModifierShieldValue(CustomFunction function, Context context) {
        FunctionReturnData modifierID = function.GetArg(0).GetValue(context);
        Modifier modifier = SingletonMonoBehaviour<ModifierModel>.Instance.GetModifier(modifierID.IntValue);
        RecycleReturnData(modifierID);
        FunctionReturnData returnData = GetReturnData();
        if (modifier != null) {
            returnData.IntValue = modifier.ShieldValue;
        }
        return returnData;
    }

    /// <summary>
    /// Sets the shield value on the modifier instance in argument 0; argument 1 is evaluated only
    /// when the modifier exists.
    /// </summary>
    private FunctionReturnData SetModifierShieldValue(CustomFunction function, Context context) {
        FunctionReturnData modifierID = function.GetArg(0).GetValue(context);
        Modifier modifier = SingletonMonoBehaviour<ModifierModel>.Instance.GetModifier(modifierID.IntValue);
        RecycleReturnData(modifierID);
        if (modifier != null) {
            FunctionReturnData value = function.GetArg(1).GetValue(context);
            var _value = value.IntValue;
            RecycleReturnData(value);
            modifier.SetShieldValue(_value);
        }
        return null;
    }

    /// <summary>
    /// Clears the character's shield through RemoveShiled and also zeroes DisplayShieldValue on the
    /// battle entity, so the displayed number matches the removed shield.
    /// </summary>
    private FunctionReturnData RemoveShield(CustomFunction function, Context context) {
        BattleEntity source = GetArgObjectValue<BattleEntity>(function, 0, context);
        if (source?.Chr != null) {
            source.Chr.RemoveShiled();
            source.DisplayShieldValue = 0;
        }
        return null;
    }

    /// <summary>
    /// Reads the total shield from the battle entity's character via GetShieldValue; a null entity
    /// or character leaves the result as GetReturnData supplied it.
    /// </summary>
    private FunctionReturnData GetEntityShiledValue(CustomFunction function, Context context) {
        FunctionReturnData returnData = GetReturnData();
        BattleEntity entity = GetArgObjectValue<BattleEntity>(function, 0, context);
        if (entity?.Chr != null) {
            returnData.IntValue = entity.Chr.GetShieldValue();
        }
        return returnData;
    }

    /// <summary>
    /// Passes argument 1 to SetCustomDesc as a string; a non-string value becomes null and is
    /// passed through unchanged.
    /// </summary>
    private FunctionReturnData SetModifierCustomDesc(CustomFunction function, Context context) {
        FunctionReturnData modifierID = function.GetArg(0).GetValue(context);
        Modifier modifier = SingletonMonoBehaviour<ModifierModel>.Instance.GetModifier(modifierID.IntValue);
        RecycleReturnData(modifierID);
        if (modifier != null) {
            FunctionReturnData value = function.GetArg(1).GetValue(context);
            var _value = value.ObjectValue as string;
            RecycleReturnData(value);
            modifier.SetCustomDesc(_value);
        }
        return null;
    }

    /// <summary>
    /// Recomputes a modifier's property values and applies them to its owner, found through
    /// modifier.OwnerID rather than through an argument.
    /// </summary>
    private FunctionReturnData UpdateModifierValue(CustomFunction function, Context context) {
        FunctionReturnData modifierID = function.GetArg(0).GetValue(context);
        Modifier modifier = SingletonMonoBehaviour<ModifierModel>.Instance.GetModifier(modifierID.IntValue);
        RecycleReturnData(modifierID);
        if (modifier != null) {
            var chr = SingletonMonoBehaviour<CharacterModel>.Instance.GetChrByID(modifier.OwnerID);
            if (chr != null) {
                ModifierInfo info = SingletonMonoBehaviour<ModifierModel>.Instance.GetModifierInfoByID(modifier.InfoID);
                // UpdateProperties fills the pooled float list, which is handed with
                // info.Properties to CharacterStatUtility as a Use action from
                // StatSource.Modifier; the list goes back to the pool when the using block ends.
                using (ListPool<float>.Block(out var values)) {
                    modifier.UpdateProperties(values);
                    SingletonMonoBehaviour<CharacterStatUtility>.Instance.SetProperties(
                        chr,
                        info.Properties,
                        values,
                        CharacterStatUtility.StatAction.Use, StatSource.Modifier, true
                    );
                }
            }
        }
        return null;
    }

    /// <summary>
    /// Removes a keyed custom value from the modifier, applying the same mod-ID key scoping as
    /// SetModifierCustomValue so the removal targets the entry that was set.
    /// </summary>
    private FunctionReturnData RemoveModifierCustomValue(CustomFunction function, Context context) {
        FunctionReturnData modifierID = function.GetArg(0).GetValue(context);
        Modifier modifier = SingletonMonoBehaviour<ModifierModel>.Instance.GetModifier(modifierID.IntValue);
        RecycleReturnData(modifierID);
        if (modifier != null) {
            FunctionReturnData key = function.GetArg(1).GetValue(context);
            var _key = key.ObjectValue as string;
            RecycleReturnData(key);
            if (!string.IsNullOrEmpty(_key)) {
                if (context.CurModID != 0) {
                    _key = Singleton<LocalizationManager>.Instance.Format(
                        "{0}_{1}", context.CurModID.ToString(), _key);
                }
                modifier.RemoveCustomValue(_key);
            }
        }
        return null;
    }

    /// <summary>
    /// Reads a keyed custom value; an unknown modifier or an empty key leaves IntValue as
    /// GetReturnData supplied it.
    /// </summary>
    private FunctionReturnData GetModifierCustomValue(CustomFunction function, Context context) {
        FunctionReturnData modifierID = function.GetArg(0).GetValue(context);
        Modifier modifier = SingletonMonoBehaviour<ModifierModel>.Instance.GetModifier(modifierID.IntValue);
        RecycleReturnData(modifierID);
        FunctionReturnData returnData = GetReturnData();
        if (modifier != null) {
            FunctionReturnData key = function.GetArg(1).GetValue(context);
            var _key = key.ObjectValue as string;
            RecycleReturnData(key);
            if (!string.IsNullOrEmpty(_key)) {
                if (context.CurModID != 0) {
                    _key = Singleton<LocalizationManager>.Instance.Format(
                        "{0}_{1}", context.CurModID.ToString(), _key);
                }
                returnData.IntValue = modifier.GetCustomValue(_key);
            }
        }
        return returnData;
    }

    /// <summary>
    /// Returns the duration only for turn-based modifiers; other timer modes leave the result as
    /// GetReturnData supplied it.
    /// </summary>
    private FunctionReturnData GetModifierDuration(CustomFunction function, Context context) {
        FunctionReturnData modifierID = function.GetArg(0).GetValue(context);
        Modifier modifier = SingletonMonoBehaviour<ModifierModel>.Instance.GetModifier(modifierID.IntValue);
        RecycleReturnData(modifierID);
        FunctionReturnData returnData = GetReturnData();
        if (modifier != null && modifier.TimerMode == ModifierTimerMode.Turn) {
            returnData.IntValue = modifier.Duration;
        }
        return returnData;
    }

    /// <summary>
    /// The real-time counterpart of GetModifierDuration: Duration is returned only when TimerMode
    /// is RealTime.
    /// </summary>
    private FunctionReturnData GetModifierDurationMinutes(CustomFunction function, Context context) {
        FunctionReturnData modifierID = function.GetArg(0).GetValue(context);
        Modifier modifier = SingletonMonoBehaviour<ModifierModel>.Instance.GetModifier(modifierID.IntValue);
        RecycleReturnData(modifierID);
        FunctionReturnData returnData = GetReturnData();
        if (modifier != null && modifier.TimerMode == ModifierTimerMode.RealTime) {
            returnData.IntValue = modifier.Duration;
        }
        return returnData;
    }

    /// <summary>
    /// Resolves the modifier info by its string ID and returns its "Name" text, or an empty string
    /// when the info is unknown.
    /// </summary>
    private FunctionReturnData GetModifierInfoName(CustomFunction function, Context context) {
        var info = GetArgObjectValue<string>(function, 0, context);
        ModifierInfo modifierInfo = SingletonMonoBehaviour<ModifierModel>.Instance.GetModifierInfoByID(info);
        FunctionReturnData returnData = GetReturnData();
        returnData.ObjectValue = modifierInfo != null ? modifierInfo.GetText("Name") : string.Empty;
        return returnData;
    }

    /// <summary>
    /// Returns argument 0 unchanged as ObjectValue, with no lookup or validation.
    /// </summary>
    private FunctionReturnData GetModifierInfoID(CustomFunction function, Context context) {
        var info = GetArgObjectValue<string>(function, 0, context);
        FunctionReturnData returnData = GetReturnData();
        returnData.ObjectValue = info;
        return returnData;
    }

    // 去除color标签的文本
    private FunctionReturnData GetNoColorCodeText(CustomFunction function, Context context) {
        // Null or empty input yields an empty string, so callers always receive a non-null string.
        FunctionReturnData returnData = GetReturnData();
        string text = GetArgObjectValue<string>(function, 0, context);
        if (!string.IsNullOrEmpty(text)) {
            returnData.ObjectValue = TextFormater.StripColorTags(text);
        } else {
            returnData.ObjectValue = string.Empty;
        }
        return returnData;
    }

    /// <summary>
    /// Entity custom values live in TriggerModel and are keyed by the resolved entity's ID; the
    /// entity is looked up through StringValue, not ObjectValue.
    /// </summary>
    private FunctionReturnData SetEntityCustomValue(CustomFunction function, Context context) {
        FunctionReturnData entityID = function.GetArg(0).GetValue(context);
        MapEntityData entityData = SingletonMonoBehaviour<MapEntityModel>.Instance.GetEntityData(entityID.StringValue);
        RecycleReturnData(entityID);
        if (entityData != null) {
            FunctionReturnData key = function.GetArg(1).GetValue(context);
            string _key = key.ObjectValue as string;
            RecycleReturnData(key);
            // The key is scoped by mod ID exactly as for modifier custom values; argument 2 is
            // read only after the entity and key have passed their checks.
            if (!string.IsNullOrEmpty(_key)) {
                if (context.CurModID != 0) {
                    _key = Singleton<LocalizationManager>.Instance.Format(
                        "{0}_{1}", context.CurModID.ToString(), _key);
                }
                FunctionReturnData value = function.GetArg(2).GetValue(context);
                int _value = value.IntValue;
                RecycleReturnData(value);
                SingletonMonoBehaviour<TriggerModel>.Instance.SetEntityCustomValue(entityData.ID, _key, _value);
            }
        }
        return null;
    }

    /// <summary>
    /// Removes an entity custom value using the same lookup and key scoping as
    /// SetEntityCustomValue, so a key set inside a mod is removed only when CurModID is the same.
    /// </summary>
    private FunctionReturnData RemoveEntityCustomValue(CustomFunction function, Context context) {
        FunctionReturnData entityID = function.GetArg(0).GetValue(context);
        MapEntityData entityData = SingletonMonoBehaviour<MapEntityModel>.Instance.GetEntityData(entityID.StringValue);
        RecycleReturnData(entityID);
        if (entityData != null) {
            FunctionReturnData key = function.GetArg(1).GetValue(context);
            string _key = key.ObjectValue as string;
            RecycleReturnData(key);
            if (!string.IsNullOrEmpty(_key)) {
                if (context.CurModID != 0) {
                    _key = Singleton<LocalizationManager>.Instance.Format(
                        "{0}_{1}", context.CurModID.ToString(), _key);
                }
                SingletonMonoBehaviour<TriggerModel>.Instance.RemoveEntityCustomValue(entityData.ID, _key);
            }
        }
        return null;
    }
}
