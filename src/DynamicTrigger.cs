/*
 * Rebuilds a trigger's dynamic event bindings and per-event cache values from JSON, accepting both
 * the current field layout and older save layouts. Convert reads each field on its own, so a
 * missing field keeps its default, and the older "mRegistedEventKey" and "mEvents" fields take
 * precedence over EventKeys and EventCacheMap when present. Legacy event keys arrive as strings of
 * bracketed tokens, which the class regex splits and TryGenerateEventKey turns into typed
 * TriggerEventKey values, resolving text and numeric ids through the supplied TriggerUserData.
 * After loading, TryGetCacheData and SetCacheData read and write the cache map, which stays null
 * until a load or the first write fills it.
 */
using System;
using System.Collections;
using System.Text.RegularExpressions;
using UnityEngine;
using System.Collections.Generic;
using LitJson;

public class DynamicTrigger
{
    /// <summary>
    /// Each match is one bracketed token whose inner text, captured in group 1, may hold CJK
    /// ideographs, ASCII letters, digits, '/', '_' or '-'; an empty pair of brackets also matches
    /// and gives an empty token.
    /// </summary>
    static Regex regex = new Regex(@"\[([\u4e00-\u9fa5a-zA-Z0-9/_-]*)\]", RegexOptions.Compiled); //正则表达式，用于匹配出配置的动态触发的序列化数据
    public ulong ModID; //目前只有MOD中的触发器支持动态触发，用于触发器id的序列化
    public int ID;
    public string TriggerID; //静态触发器ID，Mod本地触发的时候，需要把ID->TriggerID对应保存一下
    /// <summary>
    /// Left null when the source has no non-empty key list; legacy string keys that fail to parse
    /// are dropped, so this can hold fewer entries than the source list.
    /// </summary>
    public List<TriggerEventKey> EventKeys;
    /// <summary>
    /// Keyed by event index; null until Convert finds non-empty cache data or SetCacheData is first
    /// called.
    /// </summary>
    public Dictionary<int, EventCacheData> EventCacheMap;

    /// <summary>
    /// Every field is optional and is read only when TryGetData finds it; userData is consulted
    /// only while decoding legacy key strings.
    /// </summary>
    public static DynamicTrigger Convert(IJsonWrapper input, TriggerUserData userData)
    {
        var ret = new DynamicTrigger();
        if (input.TryGetData(nameof(ModID), out var data))
        {
            // ModID may be stored as either a JSON int or a JSON long, so the reader is picked by
            // JSON type before widening to ulong.
            if (data.GetJsonType() == JsonType.Int)
                ret.ModID = (ulong)data.GetInt();
            else
                ret.ModID = (ulong)data.GetLong();
        }
        if (input.TryGetData(nameof(ID), out data))
            ret.ID = data.GetInt();
        if (input.TryGetData(nameof(TriggerID), out data)) //动态触发的，优先级次于EventKeys,EventKeys为空的情况下才会生效
            ret.TriggerID = data?.GetString();
        // Because this is an if/else-if, the legacy field wins: when mRegistedEventKey exists,
        // EventKeys in the same input is ignored, even if the legacy list turns out empty.
        if (input.TryGetData("mRegistedEventKey", out data)) //旧存档的EventKeys序列化字段
        {
            if (data is IList list && list.Count > 0)
            {
                ret.EventKeys = new List<TriggerEventKey>();
                foreach (IJsonWrapper value in list)
                {
                    // Each legacy entry is a string such as "[DialogClickEvent][12_abc]"; the
                    // first token must name a CustomFunctionType and the remaining tokens are its
                    // arguments.
                    var str = value.GetString();
                    var matches = regex.Matches(str);
                    if (matches.Count == 0)
                        break; //string类非法，直接返回
                    var match = matches[0];
                    // Enum.TryParse matches member names and also accepts a numeric string as the
                    // raw value; an entry whose type token fails here, or whose arguments
                    // TryGenerateEventKey rejects, is skipped without error.
                    if (Enum.TryParse<CustomFunctionType>(match.Groups[1].Value, out var eventType))
                    {
                        if (TryGenerateEventKey(eventType, matches, userData, out var tmpEvtKey))
                        {
                            ret.EventKeys.Add(tmpEvtKey);
                        }
                    }
                }
            }
        }
        else if (input.TryGetData(nameof(EventKeys), out data))
        {
            if (data is IList list && list.Count > 0)
            {
                ret.EventKeys = new List<TriggerEventKey>();
                foreach (IJsonWrapper value in list)
                {
                    // Current saves store structured key objects, so each one is converted
                    // directly and none is filtered out.
                    var evtKey = TriggerEventKey.Convert(value);
                    ret.EventKeys.Add(evtKey);
                }
            }
        }
        // Same precedence as the keys: a legacy mEvents field, when present, suppresses
        // EventCacheMap.
        if (input.TryGetData("mEvents", out data)) //兼容老存档
        {
            if (data is IList eventList && eventList.Count > 0)
            {
                // idx advances for every list entry, including those without IntCacheValues, so
                // each cache key is that entry's position in the old event list.
                var idx = 0;
                ret.EventCacheMap = new Dictionary<int, EventCacheData>();
                foreach (IJsonWrapper value in eventList)
                {
                    if (value.TryGetData("IntCacheValues", out var intCacheList))
                    {
                        // The cache entry pairs the event's own int value, taken from its
                        // CustomFunction, with the stored cache integer.
                        var function = CustomFunction.Convert(value);
                        foreach (DictionaryEntry entry in (IDictionary)intCacheList)
                        {
                            var v = (int)(entry.Value as IJsonWrapper).GetInt();
                            ret.EventCacheMap[idx] = new EventCacheData(function.GetIntValue(), v);
                        }
                    }

                    idx++;
                }
            }
        }
        else if (input.TryGetData(nameof(EventCacheMap), out data))
        {
            if (data is IDictionary dict && dict.Count > 0)
            {
                ret.EventCacheMap = new Dictionary<int, EventCacheData>();
                foreach (DictionaryEntry entry in dict)
                {
                    // JSON object names arrive as strings; a key that is not an integer parses to
                    // 0 and is stored under event index 0.
                    int.TryParse(entry.Key as string, out var eventIndex);
                    var cache = EventCacheData.Convert(entry.Value as IJsonWrapper);
                    ret.EventCacheMap[eventIndex] = cache;
                }
            }
        }
        return ret;
    }

    /// <summary>
    /// Returns false with a default cacheData both when no map exists yet and when the index has no
    /// entry.
    /// </summary>
    public bool TryGetCacheData(int eventIdx, out EventCacheData cacheData)
    {
        if (EventCacheMap != null)
            return EventCacheMap.TryGetValue(eventIdx, out cacheData);

        cacheData = default;
        return false;
    }

    /// <summary>
    /// Creates the map on first write and overwrites any earlier value for the same index.
    /// </summary>
    public void SetCacheData(int eventIdx, EventCacheData cacheData)
    {
        if (EventCacheMap == null)
            EventCacheMap = new Dictionary<int, EventCacheData>();
        EventCacheMap[eventIdx] = cacheData;
    }

    /// <summary>
    /// matches[0] is the event type token, so matches.Count is one more than the argument count;
    /// each case accepts only its exact count, reads arguments from group 1 of matches[1] onward,
    /// and breaks out to return TriggerEventKey.Default with false when the count, a parse or the
    /// prefix split fails. Text ids go through userData.GetStringId and the numeric mod prefix
    /// through userData.GetULongId.
    /// </summary>
    private static bool TryGenerateEventKey(CustomFunctionType eventType, MatchCollection matches, TriggerUserData userData, out TriggerEventKey eventKey)
    {
        switch (eventType)
        {
            case CustomFunctionType.PlayerEvent:
                //0,1,2,3,4
                if (matches.Count == 2)
                {
                    var val0 = matches[1].Groups[1].Value;

                    // The key stores the enum's integer value rather than its name.
                    if (Enum.TryParse<PlayerEvent>(val0, out var playerEvent))
                    {
                        eventKey = new TriggerEventKey(eventType, (int)playerEvent);
                        return true;
                    }
                }
                break;
            case CustomFunctionType.BattleEvent:
                //0,1,2,3
                if (matches.Count == 3)
                {
                    var val0 = matches[1].Groups[1].Value;
                    var val1 = matches[2].Groups[1].Value;
                    // The battle result is checked before the first argument is split, so a bad
                    // result rejects the entry whatever its id looks like.
                    if (!Enum.TryParse<BattleResult>(val1, out var result))
                        break;
                    // Example: val0 "12_abc_d" splits into ["12","abc","d"]; strs0[0].Length + 1 =
                    // 3 characters are removed, leaving "abc_d", so only the text before the first
                    // underscore becomes modID and the rest keeps its underscores. A value with no
                    // underscore fails the Length check and the case returns false.
                    string[] strs0 = val0.Split('_'); //此处需要兼容老存档的序列化，第一个全局ID没有拼接MOD ID
                    if (strs0.Length > 1)
                    {
                        // A prefix that is not a valid ulong leaves modID at 0, which is still
                        // passed to GetULongId.
                        ulong.TryParse(strs0[0], out var modID);
                        val0 = val0.Remove(0, strs0[0].Length + 1);
                        var id0 = userData.GetULongId(modID);
                        var id1 = userData.GetStringId(val0);
                        var id2 = (int)result;
                        eventKey = new TriggerEventKey(eventType, id0, id1, id2);
                        return true;
                    }
                }
                break;
            // Same prefix split as BattleEvent but with no result argument, giving a key of the
            // mod id and the text id.
            case CustomFunctionType.BattleStartEventWithID:
                //1
                if (matches.Count == 2)
                {
                    var val0 = matches[1].Groups[1].Value;
                    string[] strs0 = val0.Split('_'); //此处需要兼容老存档的序列化，第一个全局ID没有拼接MOD ID
                    if (strs0.Length > 1)
                    {
                        ulong.TryParse(strs0[0], out var modID);
                        val0 = val0.Remove(0, strs0[0].Length + 1);
                        var id0 = userData.GetULongId(modID);
                        var id1 = userData.GetStringId(val0);
                        eventKey = new TriggerEventKey(eventType, id0, id1);
                        return true;
                    }
                }
                break;
            // The single argument must parse as BattleResult.
            case CustomFunctionType.BattleEventWithoutID:
                //0,1
                if (matches.Count == 2)
                {
                    var val0 = matches[1].Groups[1].Value;
                    if (!Enum.TryParse<BattleResult>(val0, out var result))
                        break;
                    var id0 = (int)result;
                    eventKey = new TriggerEventKey(eventType, id0);
                    return true;
                }
                break;
            // One argument with the same prefix split as BattleStartEventWithID.
            case CustomFunctionType.QueueMessageEnd: //不要求兼容老存档
                if (matches.Count == 2)
                {
                    var val0 = matches[1].Groups[1].Value;
                    string[] strs0 = val0.Split('_'); //此处需要兼容老存档的序列化，第一个全局ID没有拼接MOD ID
                    if (strs0.Length > 1)
                    {
                        ulong.TryParse(strs0[0], out var modID);
                        val0 = val0.Remove(0, strs0[0].Length + 1);
                        var id0 = userData.GetULongId(modID);
                        var id1 = userData.GetStringId(val0);
                        eventKey = new TriggerEventKey(eventType, id0, id1);
                        return true;
                    }
                }
                break;
            case CustomFunctionType.AnyEntityEvent:
                //0,1,2,3
                if (matches.Count == 2)
                {
                    var val0 = matches[1].Groups[1].Value;
                    if (!Enum.TryParse<EntityEvent>(val0, out var entityEvent))
                        break;
                    var id0 = (int)entityEvent;
                    eventKey = new TriggerEventKey(eventType, id0);
                    return true;
                }
                break;
            case CustomFunctionType.MapActionEvent:
                //0,1
                if (matches.Count == 2)
                {
                    var val0 = matches[1].Groups[1].Value;
                    if (!Enum.TryParse<MapActionType>(val0, out var mapActionType))
                        break;
                    var id0 = (int)mapActionType;
                    eventKey = new TriggerEventKey(eventType, id0);
                    return true;
                }
                break;
            // Three arguments: the first two become string ids and the third must parse as
            // MapActionType, so the string holds four tokens in all.
            case CustomFunctionType.MapActionWithPositionEvent:
                //0,1
                if (matches.Count == 4)
                {
                    var val0 = matches[1].Groups[1].Value;
                    var val1 = matches[2].Groups[1].Value;
                    var val2 = matches[3].Groups[1].Value;
                    if (!Enum.TryParse<MapActionType>(val2, out var mapActionType))
                        break;
                    var id0 = userData.GetStringId(val0);
                    var id1 = userData.GetStringId(val1);
                    var id2 = (int)mapActionType;
                    eventKey = new TriggerEventKey(eventType, id0, id1, id2);
                    return true;
                }
                break;
            // One argument, resolved as a string id.
            case CustomFunctionType.SpecificEntityClicked: //干脆别让别人知道我有这个触发，四个全写
                //2
                if (matches.Count == 2)
                {
                    var val0 = matches[1].Groups[1].Value;
                    var id0 = userData.GetStringId(val0);
                    eventKey = new TriggerEventKey(eventType, id0);
                    return true;
                }
                break;
            // Entity id first, then an EntityEvent; the key holds the resolved id and the event's
            // integer value.
            case CustomFunctionType.SpecificEntityEvent: //干脆别让别人知道我有这个触发，四个全写
                //2
                if (matches.Count == 3)
                {
                    var val0 = matches[1].Groups[1].Value;
                    var val1 = matches[2].Groups[1].Value;
                    if (!Enum.TryParse<EntityEvent>(val1, out var entityEvent))
                        break;
                    var id0 = userData.GetStringId(val0);
                    var id2 = (int)entityEvent;
                    eventKey = new TriggerEventKey(eventType, id0, id2);
                    return true;
                }
                break;
            // Each of these takes one argument, resolved as a string id.
            case CustomFunctionType.EquipmentEvent_0: //0 or 3
            case CustomFunctionType.EquipmentEvent_1: //1 or 4
            case CustomFunctionType.ItemBattleBegin:
            case CustomFunctionType.ItemBattleEnd:
            case CustomFunctionType.ItemTurnBegin:
            case CustomFunctionType.ItemTurnEnd:
            case CustomFunctionType.ItemReadEvent:
            case CustomFunctionType.ItemUsedEvent:
            case CustomFunctionType.ItemWashEvent:
                //0
                if (matches.Count == 2)
                {
                    var val0 = matches[1].Groups[1].Value;
                    var id0 = userData.GetStringId(val0);
                    eventKey = new TriggerEventKey(eventType, id0);
                    return true;
                }
                break;
            // These types, and any type without its own case, always succeed with an argument-less
            // key; extra tokens in the string are ignored.
            case CustomFunctionType.GenericEntityDamaged://障眼法
            case CustomFunctionType.GenericEntityFall://障眼法
            case CustomFunctionType.GenericEntityRevive://障眼法
            case CustomFunctionType.GenericEntityStartBattle://障眼法
            case CustomFunctionType.GenericEntityTurnEnd://障眼法
            case CustomFunctionType.GenericEntityTurnStart://障眼法
            case CustomFunctionType.BattleOver: //不需要参数
            case CustomFunctionType.BattleStartEvent:
            default:
                eventKey = new TriggerEventKey(eventType);
                return true;
            // Although listed after default, these labels still apply, because a switch matches
            // explicit cases before default regardless of their order.
            case CustomFunctionType.MartialBattleStart:
            case CustomFunctionType.MartialBeforeDeath:
            case CustomFunctionType.MartialDeath:
            case CustomFunctionType.MartialTurnEnd:
            case CustomFunctionType.MartialTurnStart:
            case CustomFunctionType.SecondMartialBattleStart:
            case CustomFunctionType.SecondMartialBeforeDeath:
            case CustomFunctionType.SecondMartialDeath:
            case CustomFunctionType.SecondMartialTurnEnd:
            case CustomFunctionType.SecondMartialTurnStart:
                //1 or 2
                if (matches.Count == 3)
                {
                    var val0 = matches[1].Groups[1].Value;
                    var val1 = matches[2].Groups[1].Value;
                    // A non-numeric first argument leaves martialID at 0 instead of rejecting the
                    // entry; the second argument becomes a string id.
                    int.TryParse(val0, out var martialID);
                    var id1 = userData.GetStringId(val1);
                    eventKey = new TriggerEventKey(eventType, martialID, id1);
                    return true;
                }
                break;
            // One argument, resolved as a string id.
            case CustomFunctionType.ModifierAdded:
            case CustomFunctionType.ModifierBattleOver:
            case CustomFunctionType.ModifierBattleStart:
            case CustomFunctionType.ModifierBeforeDeath:
            case CustomFunctionType.ModifierCostMP:
            case CustomFunctionType.ModifierDeath:
            case CustomFunctionType.ModifierOver:
            case CustomFunctionType.ModifierRecoverHP:
            case CustomFunctionType.ModifierRecoverMP:
            case CustomFunctionType.ModifierRefresh:
            case CustomFunctionType.ModifierRemoved:
            case CustomFunctionType.ModifierTurnEnd:
            case CustomFunctionType.ModifierTurnStart:
                //1
                if (matches.Count == 2)
                {
                    var val0 = matches[1].Groups[1].Value;
                    var id0 = userData.GetStringId(val0);
                    eventKey = new TriggerEventKey(eventType, id0);
                    return true;
                }
                break;
            case CustomFunctionType.BattleGridCellClickedEvent://障眼法
                if (matches.Count == 2)
                {
                    var val0 = matches[1].Groups[1].Value;
                    // The argument is read as an int; non-numeric text gives 0 and the key is
                    // still produced.
                    int.TryParse(val0, out var id0);
                    eventKey = new TriggerEventKey(eventType, id0);
                    return true;
                }
                break;
            case CustomFunctionType.EnterMapnEvent:
            case CustomFunctionType.LeaveMapnEvent:
                //0
                if (matches.Count == 2)
                {
                    var val0 = matches[1].Groups[1].Value;
                    var id0 = userData.GetStringId(val0);
                    eventKey = new TriggerEventKey(eventType, id0);
                    return true;
                }
                break;
            // Two arguments, both resolved as string ids.
            case CustomFunctionType.PlayerLeaveEvent:
            case CustomFunctionType.PlayerMoveEvent:
                //0
                if (matches.Count == 3)
                {
                    var val0 = matches[1].Groups[1].Value;
                    var val1 = matches[2].Groups[1].Value;
                    var id0 = userData.GetStringId(val0);
                    var id1 = userData.GetStringId(val1);
                    eventKey = new TriggerEventKey(eventType, id0, id1);
                    return true;
                }
                break;
            // One argument with the same mod-prefix split as BattleStartEventWithID.
            case CustomFunctionType.DialogClickEvent:
                //1
                if (matches.Count == 2)
                {
                    var val0 = matches[1].Groups[1].Value;
                    string[] strs0 = val0.Split('_'); //此处需要兼容老存档的序列化，第一个全局ID没有拼接MOD ID
                    if (strs0.Length > 1)
                    {
                        ulong.TryParse(strs0[0], out var modID);
                        val0 = val0.Remove(0, strs0[0].Length + 1);
                        var id0 = userData.GetULongId(modID);
                        var id1 = userData.GetStringId(val0);
                        eventKey = new TriggerEventKey(eventType, id0, id1);
                        return true;
                    }
                }
                break;
            // A string id followed by an int; a non-numeric second argument becomes 0.
            case CustomFunctionType.QuestEvent:
                //0,1
                if (matches.Count == 3)
                {
                    var val0 = matches[1].Groups[1].Value;
                    var id0 = userData.GetStringId(val0);
                    var val1 = matches[2].Groups[1].Value;
                    int.TryParse(val1, out var id1);
                    eventKey = new TriggerEventKey(eventType, id0, id1);
                    return true;
                }
                break;
            case CustomFunctionType.GenericEntitySpecificMartialStart:
                //1
                if (matches.Count == 2)
                {
                    var val0 = matches[1].Groups[1].Value;
                    var id0 = userData.GetStringId(val0);
                    eventKey = new TriggerEventKey(eventType, id0);
                    return true;
                }
                break;
            // A string id followed by an int, as in QuestEvent; a non-numeric second argument
            // becomes 0.
            case CustomFunctionType.GenericEntitySpecificMovesCasted:
            case CustomFunctionType.GenericEntitySpecificMovesDamage:
            case CustomFunctionType.GenericEntitySpecificMovesKill:
            case CustomFunctionType.GenericEntitySpecificMovesPerformed:
            case CustomFunctionType.GenericEntitySpecificMovesStart:
            case CustomFunctionType.GenericEnttiySpecificMovesCommand://障眼法
                //2
                if (matches.Count == 3)
                {
                    var val0 = matches[1].Groups[1].Value;
                    var val1 = matches[2].Groups[1].Value;
                    var id0 = userData.GetStringId(val0);
                    int.TryParse(val1, out var id1);
                    eventKey = new TriggerEventKey(eventType, id0, id1);
                    return true;
                }
                break;
        }

        // Reached only through a break: the argument count did not match, or an enum parse or
        // prefix split failed.
        eventKey = TriggerEventKey.Default;
        return false;
    }
}
