/*
 * Script-callable actions that read their arguments from a CustomFunction and apply changes to
 * shared singleton models: characters, school prestige, alliances, weather, battle auras,
 * triggers, quests, record and message output, map environment entities and UI panels. Each
 * argument is evaluated against the calling Context. Most values arrive as a pooled
 * FunctionReturnData whose field is copied into a local before the holder goes back through
 * RecycleReturnData. Others come through the GetArg*Value helpers. The Context supplies CurModID
 * to scope triggers and auras, TriggerByEvent to pass on to trigger state changes, and an optional
 * TriggerPlayer for text formatting. Every action returns null except GetQuestRequirement and
 * GetQuestRequirementMaxValue, which return pooled data.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

public partial class FunctionModel : ModelBase<FunctionModel>, IModel
{
    #region Character

    /// <summary>
    /// 修改全部旅者的属性
    /// </summary>
    private FunctionReturnData ModifyAllTravelerAttribute(CustomFunction function, Context context)
    {
        // Each argument is taken by position: 0 is the property, 1 is the alter mode, 2 is the
        // amount. The wanted field is copied out before the holder is recycled, so nothing reads
        // the holder after RecycleReturnData.
        FunctionReturnData tmp = function.GetArg(0).GetValue(context);
        int propertyType = tmp.IntValue;
        RecycleReturnData(tmp);

        tmp = function.GetArg(1).GetValue(context);
        int modType = tmp.IntValue;
        RecycleReturnData(tmp);

        tmp = function.GetArg(2).GetValue(context);
        int value = tmp.IntValue;
        RecycleReturnData(tmp);

        // Only characters whose IDs are in DispatchedChrIDList change; an empty list leaves every
        // character untouched.
        foreach (int chrId in MapModel.Instance.mUserData.DispatchedChrIDList)
        {
            Character chr = CharacterModel.Instance.GetChrByID(chrId);
            // Both ints are cast to their enums without a range check, and ChangeAttribute decides
            // how the mode applies the value.
            chr.ChangeAttribute((CharacterPropertyType)propertyType, value, (ValueAlterMode)modType);
        }

        return null;
    }

    /// <summary>
    /// 修改全部旅者的武学技能等级
    /// </summary>
    private FunctionReturnData ModifyAllTravelerMartialSkillLevel(CustomFunction function, Context context)
    {
        FunctionReturnData tmp = function.GetArg(0).GetValue(context);
        // A non-string argument becomes null through the as cast, and that null is passed on as
        // the skill key.
        string skillKey = tmp.ObjectValue as string;
        RecycleReturnData(tmp);

        tmp = function.GetArg(1).GetValue(context);
        int modType = tmp.IntValue;
        RecycleReturnData(tmp);

        tmp = function.GetArg(2).GetValue(context);
        int value = tmp.IntValue;
        RecycleReturnData(tmp);

        // This uses the same dispatched-ID loop as ModifyAllTravelerAttribute, changing only the
        // named skill level on each character.
        foreach (int chrId in MapModel.Instance.mUserData.DispatchedChrIDList)
        {
            Character chr = CharacterModel.Instance.GetChrByID(chrId);
            chr.ChangeMartialSkillLevel(skillKey, value, (ValueAlterMode)modType);
        }

        return null;
    }
    #endregion


    #region School
    /// <summary>
    /// 修改学堂声望
    /// </summary>
    private FunctionReturnData ModifySchoolPrestige(CustomFunction function, Context context)
    {
        // The argument order here is mode, amount, then the message flag. Alliance actions add an
        // alliance ID in front.
        FunctionReturnData tmp = function.GetArg(0).GetValue(context);
        int modType = tmp.IntValue;
        RecycleReturnData(tmp);

        tmp = function.GetArg(1).GetValue(context);
        int value = tmp.IntValue;
        RecycleReturnData(tmp);

        tmp = function.GetArg(2).GetValue(context);
        bool showMsg = tmp.BoolValue;
        RecycleReturnData(tmp);

        // A mode outside Increase, Decrease and Set matches no case, so prestige is left
        // unchanged.
        switch ((ValueAlterMode)modType)
        {
        case ValueAlterMode.Increase:
            // The bool becomes MsgShowType value 1 when true and 0 when false.
            SchoolModel.Instance.ChangePrestige(value, (MsgShowType)(showMsg ? 1 : 0));
            break;
        case ValueAlterMode.Decrease:
            // Decrease reuses ChangePrestige with the amount negated, so a value of 5 becomes
            // ChangePrestige(-5).
            SchoolModel.Instance.ChangePrestige(-value, (MsgShowType)(showMsg ? 1 : 0));
            break;
        case ValueAlterMode.Set:
            // Set writes the stored prestige directly, so the showMsg flag is ignored. The value
            // is clamped to PrestigeInterval[0]..[1]. With an interval of 0..1000, a value of 1200
            // stores 1000 and -50 stores 0.
            SchoolModel.Instance.mUserData.Prestige = Mathf.Clamp(value, SchoolModel.Instance.mGameData.PrestigeInterval[0], SchoolModel.Instance.mGameData.PrestigeInterval[1]);
            break;
        }

        return null;
    }
    #endregion


    #region Alliance

    /// <summary>
    /// 修改派系好感度
    /// </summary>
    private FunctionReturnData ModifyAllianceRelation(CustomFunction function, Context context)
    {
        // Four arguments are read: alliance ID, mode, amount and message flag.
        FunctionReturnData tmp = function.GetArg(0).GetValue(context);
        string allianceId = tmp.ObjectValue as string;
        RecycleReturnData(tmp);

        tmp = function.GetArg(1).GetValue(context);
        int modType = tmp.IntValue;
        RecycleReturnData(tmp);

        tmp = function.GetArg(2).GetValue(context);
        int value = tmp.IntValue;
        RecycleReturnData(tmp);

        tmp = function.GetArg(3).GetValue(context);
        bool showMsg = tmp.BoolValue;
        RecycleReturnData(tmp);

        // Unlike prestige, mode handling and any clamping are left to
        // SchoolModel.ChangeAllianceRelationValue.
        SchoolModel.Instance.ChangeAllianceRelationValue(allianceId, value, (ValueAlterMode)modType, (MsgShowType)(showMsg ? 1 : 0));
        return null;
    }

    /// <summary>
    /// 修改派系自身好感度
    /// </summary>
    private FunctionReturnData ModifyAllianceFavor(CustomFunction function, Context context)
    {
        FunctionReturnData tmp = function.GetArg(0).GetValue(context);
        string allianceId = tmp.ObjectValue as string;
        RecycleReturnData(tmp);

        tmp = function.GetArg(1).GetValue(context);
        int modType = tmp.IntValue;
        RecycleReturnData(tmp);

        tmp = function.GetArg(2).GetValue(context);
        int value = tmp.IntValue;
        RecycleReturnData(tmp);

        tmp = function.GetArg(3).GetValue(context);
        bool showMsg = tmp.BoolValue;
        RecycleReturnData(tmp);

        // This differs from ModifyAllianceRelation only in routing to
        // AllianceModel.ChangeAllianceOwnFavor.
        AllianceModel.Instance.ChangeAllianceOwnFavor(allianceId, value, (ValueAlterMode)modType, (MsgShowType)(showMsg ? 1 : 0));
        return null;
    }

    #endregion


    #region Map
    /// <summary>
    /// 设置当前天气效果
    /// </summary>
    private FunctionReturnData SetWeather(CustomFunction function, Context context)
    {
        FunctionReturnData tmp = function.GetArg(0).GetValue(context);
        int weatherId = tmp.IntValue;
        RecycleReturnData(tmp);

        // The weather ID is passed unchecked to TimeModel.
        TimeModel.Instance.SetWeather(weatherId);
        return null;
    }
    #endregion


    #region Battle

    /// <summary>
    /// 添加光环
    /// </summary>
    private FunctionReturnData AddAura(CustomFunction function, Context context)
    {
        // A null target returns before argument 1 is evaluated, so the aura index expression never
        // runs in that case.
        BattleEntity target = GetArgObjectValue<BattleEntity>(function, 0, context);
        if(target == null)
        {
            return null;
        }
        int auraIdx = GetArgIntValue(function, 1, context);
        // The aura index is paired with the calling mod's ID, so the same index in two mods names
        // different auras.
        CompoundKey key = new CompoundKey(context.CurModID, auraIdx);
        // The aura is applied by the entity's ID rather than by the entity object.
        BattleManager.Instance.ApplyAura(target.ID, key);
        return null;
    }

    /// <summary>
    /// 移除光环
    /// </summary>
    private FunctionReturnData RemoveAura(CustomFunction function, Context context)
    {
        BattleEntity target = GetArgObjectValue<BattleEntity>(function, 0, context);
        if (target == null)
        {
            return null;
        }
        // The key is built the same way as in AddAura, so removal matches only an aura that the
        // same mod added with the same index.
        int auraIdx = GetArgIntValue(function, 1, context);
        CompoundKey key = new CompoundKey(context.CurModID, auraIdx);
        BattleManager.Instance.RemoveAura(target.ID, key);
        return null;
    }
    #endregion


    #region Trigger
    /// <summary>
    /// 设置触发器状态
    /// </summary>
    private FunctionReturnData SetTriggerState(CustomFunction function, Context context)
    {
        FunctionReturnData tmp = function.GetArg(0).GetValue(context);
        // A missing or non-string argument yields a null trigger ID, which is passed to
        // TriggerModel as is.
        string triggerId = tmp.ObjectValue as string;
        RecycleReturnData(tmp);

        tmp = function.GetArg(1).GetValue(context);
        bool isOn = tmp.BoolValue;
        RecycleReturnData(tmp);

        // The third argument is true only when the current context was not started by an event.
        TriggerModel.Instance.SetTriggerState(triggerId, isOn, !context.TriggerByEvent);
        return null;
    }

    /// <summary>
    /// 执行指定触发器
    /// </summary>
    private FunctionReturnData ExecuteTrigger(CustomFunction function, Context context)
    {
        FunctionReturnData tmp = function.GetArg(0).GetValue(context);
        string triggerId = tmp.ObjectValue as string;
        RecycleReturnData(tmp);

        // An unknown trigger ID returns null from GetTrigger, and then nothing runs.
        Trigger trigger = TriggerModel.Instance.GetTrigger(triggerId);
        if(trigger != null)
        {
            // A child context derived from the current one is used for the run and recycled right
            // after ExecuteIgnoreEvent returns. The child must not be kept beyond this call.
            Context newContext = ContextModel.Instance.GetContext(context);
            TriggerModel.Instance.ExecuteIgnoreEvent(trigger, newContext);
            ContextModel.Instance.Recycle(newContext);
        }
        return null;
    }

    /// <summary>
    /// 仅执行指定触发器的Action
    /// </summary>
    private FunctionReturnData ExecuteTriggerAction(CustomFunction function, Context context)
    {
        FunctionReturnData tmp = function.GetArg(0).GetValue(context);
        string triggerId = tmp.ObjectValue as string;
        RecycleReturnData(tmp);

        Trigger trigger = TriggerModel.Instance.GetTrigger(triggerId);
        if (trigger != null)
        {
            Context newContext = ContextModel.Instance.GetContext(context);
            // This follows the same context lifecycle as ExecuteTrigger but calls ExecuteAction
            // instead of ExecuteIgnoreEvent.
            TriggerModel.Instance.ExecuteAction(trigger, newContext);
            ContextModel.Instance.Recycle(newContext);
        }
        return null;
    }

    /// <summary>
    /// 根据目录设置触发器状态
    /// </summary>
    private FunctionReturnData SetTriggersState(CustomFunction function, Context context)
    {
        // The catalog comes from argument 1 and is checked before argument 0 is read. A null or
        // empty catalog ends the call with no trigger touched.
        string catalog = GetArgObjectValue<string>(function, 1, context);
        if(string.IsNullOrEmpty(catalog))
        {
            return null;
        }
        bool isOn = GetArgBoolValue(function, 0, context);
        Dictionary<string, Trigger> triggerDict = TriggerModel.Instance.GetAllTriggers();
        foreach (var kv in triggerDict)
        {
            // Only triggers owned by the calling mod whose Catalog equals the given string,
            // compared case-sensitively, are changed.
            if(kv.Value.ModID != context.CurModID || !kv.Value.Catalog.Equals(catalog))
            {
                continue;
            }
            // Each matching trigger is set through its dictionary key, with the same event flag as
            // SetTriggerState.
            TriggerModel.Instance.SetTriggerState(kv.Key, isOn, !context.TriggerByEvent);
        }
        return null;
    }

    /// <summary>
    /// 根据目录设置system触发器状态
    /// </summary>
    private FunctionReturnData SetSystemTriggersState(CustomFunction function, Context context)
    {
        string catalog = GetArgObjectValue<string>(function, 1, context);
        if (string.IsNullOrEmpty(catalog))
        {
            return null;
        }
        bool isOn = GetArgBoolValue(function, 0, context);
        Dictionary<string, Trigger> triggerDict = TriggerModel.Instance.GetAllTriggers();
        foreach (var kv in triggerDict)
        {
            // A ModID of 0 selects the system triggers no matter which mod is calling. This is the
            // only difference from SetTriggersState.
            if (kv.Value.ModID != 0 || !kv.Value.Catalog.Equals(catalog))
            {
                continue;
            }
            TriggerModel.Instance.SetTriggerState(kv.Key, isOn, !context.TriggerByEvent);
        }
        return null;
    }

    /// <summary>
    /// 添加动态触发器
    /// </summary>
    private FunctionReturnData AddDynamicTrigger(CustomFunction function, Context context)
    {
        FunctionReturnData tmp = function.GetArg(0).GetValue(context);
        string triggerId = tmp.ObjectValue as string;
        RecycleReturnData(tmp);

        // Both lists come from pools and are returned at the end, on success and failure alike.
        List<CustomFunction> extraFuncList = ListPool<CustomFunction>.Get();
        List<FunctionArg> extraArgList = ListPool<FunctionArg>.Get();
        // Parameter 1 can hold several arguments. Each one contributes its FunctionValue to the
        // list handed to the new trigger.
        function.GetArgListByParamIndex(1, extraArgList);
        for (int i = 0; i < extraArgList.Count; i++)
        {
            FunctionArg arg = extraArgList[i];
            extraFuncList.Add(arg.FunctionValue);
        }
        // The new trigger's ID is stored only on success. A failed add keeps the previous
        // LastDynamicTriggerID, so scripts that read it may see an older trigger.
        if(TriggerModel.Instance.TryAddDynamicTrigger(context.CurModID, triggerId, context, extraFuncList, out DynamicTrigger newTrigger))
        {
            TriggerModel.Instance.mUserData.LastDynamicTriggerID = newTrigger.ID;
        }
        ListPool<CustomFunction>.Recycle(extraFuncList);
        ListPool<FunctionArg>.Recycle(extraArgList);
        return null;
    }

    /// <summary>
    /// 移除动态触发器
    /// </summary>
    private FunctionReturnData RemoveDynamicTrigger(CustomFunction function, Context context)
    {
        FunctionReturnData tmp = function.GetArg(0).GetValue(context);
        int id = tmp.IntValue;
        RecycleReturnData(tmp);

        // The ID is an int, such as the value stored in LastDynamicTriggerID by AddDynamicTrigger.
        TriggerModel.Instance.RemoveDynamicTrigger(id);
        return null;
    }
    #endregion


    #region Quest
    /// <summary>
    /// 设置任务阶段
    /// </summary>
    private FunctionReturnData SetQuestStage(CustomFunction function, Context context)
    {
        FunctionReturnData tmp = function.GetArg(0).GetValue(context);
        string questId = tmp.ObjectValue as string;
        RecycleReturnData(tmp);

        tmp = function.GetArg(1).GetValue(context);
        int stage = tmp.IntValue;
        RecycleReturnData(tmp);

        // A failed stage change removes the quest entirely. For example, a stage the quest cannot
        // take drops it from QuestModel.
        if (!QuestModel.Instance.SetQuestStage(questId, stage))
        {
            QuestModel.Instance.RemoveQuest(questId);
        }
        return null;
    }

    /// <summary>
    /// 设置任务阶段，不弹窗
    /// </summary>
    private FunctionReturnData SetQuestStageWithoutMessage(CustomFunction function, Context context)
    {
        FunctionReturnData tmp = function.GetArg(0).GetValue(context);
        string questId = tmp.ObjectValue as string;
        RecycleReturnData(tmp);

        tmp = function.GetArg(1).GetValue(context);
        int stage = tmp.IntValue;
        RecycleReturnData(tmp);

        // This uses the same failure rule as SetQuestStage, calling the non-message variant on the
        // model.
        if (!QuestModel.Instance.SetQuestStageWithoutMessage(questId, stage))
        {
            QuestModel.Instance.RemoveQuest(questId);
        }
        return null;
    }

    /// <summary>
    /// 设置任务倒计时
    /// </summary>
    private FunctionReturnData SetQuestCountdown(CustomFunction function, Context context)
    {
        FunctionReturnData tmp = function.GetArg(0).GetValue(context);
        string questId = tmp.ObjectValue as string;
        RecycleReturnData(tmp);
        // The countdown argument is evaluated only when runtime data exists for the quest ID.
        QuestData questData = QuestModel.Instance.GetQuestData(questId);
        if(questData != null)
        {
            int countdown = GetArgIntValue(function, 1, context);
            questData.SetCountdown(countdown);
        }
        return null;
    }

    /// <summary>
    /// 设置任务需求值
    /// </summary>
    private FunctionReturnData SetQuestRequirement(CustomFunction function, Context context)
    {
        // Three lookups must all succeed before any change: the static QuestInfo with a
        // RequirementMap, the runtime QuestData, and the requirement at the index. A miss at any
        // step returns without a change or a broadcast.
        string questId = GetArgObjectValue<string>(function, 0, context);
        QuestInfo info = QuestModel.Instance.GetQuestInfo(questId);
        if(info == null || info.RequirementMap == null)
        {
            return null;
        }
        QuestData data = QuestModel.Instance.GetQuestData(questId);
        if(data == null)
        {
            return null;
        }
        int index = GetArgIntValue(function, 1, context);
        if(!info.TryGetRequirenment(index, out QuestRequirement requirement))
        {
            return null;
        }
        // Mode and amount are read only after every lookup has passed.
        ValueAlterMode mode = (ValueAlterMode)GetArgIntValue(function, 2, context);
        int value = GetArgIntValue(function, 3, context);
        // The stored value is always kept within 0..MaxValue. With MaxValue 10 and a current value
        // of 8: Increase 5 gives 13, clamped to 10. Decrease 12 gives -4, clamped to 0. Set 15
        // gives 10.
        int curValue = data.GetRequirementValue(index);
        switch (mode)
        {
        case ValueAlterMode.Increase:
            curValue = Mathf.Clamp(curValue + value, 0, requirement.MaxValue);
            break;
        case ValueAlterMode.Decrease:
            curValue = Mathf.Clamp(curValue - value, 0, requirement.MaxValue);
            break;
        case ValueAlterMode.Set:
            curValue = Mathf.Clamp(value, 0, requirement.MaxValue);
            break;
        }
        // An unrecognised mode leaves curValue as read, which is still written back and broadcast
        // unchanged.
        data.SetRequirementValue(index, curValue);
        // The trace log is told to refresh this quest after every successful write.
        EventDispatcher.Broadcast<PanelTraceLog.UpdateType, QuestData>(EventString.TraceLog_UpdateQuestTrace, PanelTraceLog.UpdateType.Refresh, data);
        return null;
    }

    /// <summary>
    /// 获取任务需求值
    /// </summary>
    private FunctionReturnData GetQuestRequirement(CustomFunction function, Context context)
    {
        // The return holder is taken first. When the quest has no runtime data, it is returned
        // with whatever IntValue GetReturnData left in it.
        FunctionReturnData retData = GetReturnData();
        string questId = GetArgObjectValue<string>(function, 0, context);
        QuestData data = QuestModel.Instance.GetQuestData(questId);
        if (data == null)
        {
            return retData;
        }
        int index = GetArgIntValue(function, 1, context);
        // The index is passed straight to QuestData with no check against QuestInfo, unlike
        // SetQuestRequirement.
        int curValue = data.GetRequirementValue(index);
        retData.IntValue = curValue;
        return retData;
    }

    /// <summary>
    /// 获取任务需求最大值
    /// </summary>
    private FunctionReturnData GetQuestRequirementMaxValue(CustomFunction function, Context context)
    {
        // A missing QuestInfo or an index without a requirement both return the holder with
        // IntValue unchanged.
        FunctionReturnData retData = GetReturnData();
        string questId = GetArgObjectValue<string>(function, 0, context);
        QuestInfo info = QuestModel.Instance.GetQuestInfo(questId);
        if (info == null)
        {
            return retData;
        }
        int index = GetArgIntValue(function, 1, context);
        if (info.TryGetRequirenment(index, out QuestRequirement requirement))
        {
            retData.IntValue = requirement.MaxValue;
        }
        return retData;
    }

    /// <summary>
    /// 设置任务目标实体
    /// </summary>
    private FunctionReturnData SetQuestTraceEntity(CustomFunction function, Context context)
    {
        // The quest ID is argument 2 and is read first. Argument 0 decides add or remove, and
        // argument 1 is the entity ID.
        string questId = GetArgObjectValue<string>(function, 2, context);
        QuestData data = QuestModel.Instance.GetQuestData(questId);
        if (data != null)
        {
            bool isAdd = GetArgBoolValue(function, 0, context);
            string entityId = GetArgObjectValue<string>(function, 1, context);
            // An empty entity ID makes the call a no-op for both adding and removing.
            if(!string.IsNullOrEmpty(entityId))
            {
                if(isAdd)
                {
                    // The extra entity list is created lazily on the first add.
                    if(data.ExtraTraceEntityIDList == null)
                    {
                        data.ExtraTraceEntityIDList = new List<string>();
                    }
                    // Duplicates are skipped. The refresh broadcast happens only when an ID is
                    // really added.
                    if(!data.ExtraTraceEntityIDList.Contains(entityId))
                    {
                        data.ExtraTraceEntityIDList.Add(entityId);
                        EventDispatcher.Broadcast<PanelTraceLog.UpdateType, QuestData>(EventString.TraceLog_UpdateQuestTrace, PanelTraceLog.UpdateType.Refresh, data);
                    }
                }
                else
                {
                    // On removal a null list is tolerated, and the refresh is broadcast even if
                    // the ID was not present.
                    data.ExtraTraceEntityIDList?.Remove(entityId);
                    EventDispatcher.Broadcast<PanelTraceLog.UpdateType, QuestData>(EventString.TraceLog_UpdateQuestTrace, PanelTraceLog.UpdateType.Refresh, data);
                }
            }
        }
        return null;
    }

    /// <summary>
    /// 设置任务目标地点
    /// </summary>
    private FunctionReturnData SetQuestTracePos(CustomFunction function, Context context)
    {
        string questId = GetArgObjectValue<string>(function, 2, context);
        QuestData data = QuestModel.Instance.GetQuestData(questId);
        if (data != null)
        {
            bool isAdd = GetArgBoolValue(function, 0, context);
            string mapRegion = GetArgObjectValue<string>(function, 1, context);
            // The region string must split into a map ID and a region ID. Otherwise nothing
            // changes.
            if(TrySplitMapRegion(mapRegion, out string mapId, out string regionId))
            {
                if(isAdd)
                {
                    if(data.ExtraTracePosList == null)
                    {
                        data.ExtraTracePosList = new List<QuestData.MapRegion>();
                    }
                    // A position counts as already present only when both the map ID and the
                    // region ID match an entry.
                    bool hasAdd = false;
                    foreach (var item in data.ExtraTracePosList)
                    {
                        if(item.MapID == mapId && item.RegionID == regionId)
                        {
                            hasAdd = true;
                            break;
                        }
                    }
                    if (!hasAdd)
                    {
                        data.ExtraTracePosList.Add(new QuestData.MapRegion()
                        {
                            MapID = mapId,
                            RegionID = regionId,
                        });
                        EventDispatcher.Broadcast<PanelTraceLog.UpdateType, QuestData>(EventString.TraceLog_UpdateQuestTrace, PanelTraceLog.UpdateType.Refresh, data);
                    }
                }
                else
                {
                    if (data.ExtraTracePosList != null)
                    {
                        // The loop runs backwards so that RemoveAt does not shift unvisited
                        // entries. Every matching entry is removed, with one broadcast per
                        // removal.
                        for (int i = data.ExtraTracePosList.Count - 1; i >= 0; i--)
                        {
                            QuestData.MapRegion target = data.ExtraTracePosList[i];
                            if (target.MapID == mapId && target.RegionID == regionId)
                            {
                                data.ExtraTracePosList.RemoveAt(i);
                                EventDispatcher.Broadcast<PanelTraceLog.UpdateType, QuestData>(EventString.TraceLog_UpdateQuestTrace, PanelTraceLog.UpdateType.Refresh, data);
                            }
                        }
                    }
                }
            }
        }
        return null;
    }


    /// <summary>
    /// 删除Random任务
    /// </summary>
    private FunctionReturnData RemoveRandomQuest(CustomFunction function, Context context)
    {
        FunctionReturnData tmp = function.GetArg(0).GetValue(context);
        // The argument must hold a RandomQuestData object. Any other value becomes null and is
        // ignored.
        RandomQuestData questData = tmp.ObjectValue as RandomQuestData;
        RecycleReturnData(tmp);
        if(questData != null)
        {
            RandomQuestModel.Instance.RemoveQuest(questData.ID);
        }
        return null;
    }

    /// <summary>
    /// 设置Random任务指定区域隐藏
    /// </summary>
    private FunctionReturnData SetRandomQuestRegionHide(CustomFunction function, Context context)
    {
        FunctionReturnData tmp = function.GetArg(0).GetValue(context);
        RandomQuestData questData = tmp.ObjectValue as RandomQuestData;
        RecycleReturnData(tmp);

        tmp = function.GetArg(1).GetValue(context);
        int index = tmp.IntValue;
        RecycleReturnData(tmp);

        // The index must be below the region count; with three regions, indexes 0 to 2 are
        // accepted.
        if (questData != null && questData.MapRegionList != null && questData.MapRegionList.Count > index)
        {
            questData.MapRegionList[index].Hide = true;
            // Random quests use their own trace-log event instead of the one used for regular
            // quests.
            EventDispatcher.Broadcast<PanelTraceLog.UpdateType, RandomQuestData>(EventString.TraceLog_UpdateRandomQuest, PanelTraceLog.UpdateType.Refresh, questData);
        }
        return null;
    }

    /// <summary>
    /// 设置Random任务阶段
    /// </summary>
    private FunctionReturnData SetRandomQuestStage(CustomFunction function, Context context)
    {
        FunctionReturnData tmp = function.GetArg(0).GetValue(context);
        RandomQuestData questData = tmp.ObjectValue as RandomQuestData;
        RecycleReturnData(tmp);

        tmp = function.GetArg(1).GetValue(context);
        int stage = tmp.IntValue;
        RecycleReturnData(tmp);

        // The quest object is passed through without a null check here, unlike the neighbouring
        // random-quest actions.
        RandomQuestModel.Instance.SetQuestStage(questData, stage);
        return null;
    }

    /// <summary>
    /// 设置Random任务追踪状态
    /// </summary>
    private FunctionReturnData SetRandomQuestTrace(CustomFunction function, Context context)
    {
        FunctionReturnData tmp = function.GetArg(0).GetValue(context);
        RandomQuestData questData = tmp.ObjectValue as RandomQuestData;
        RecycleReturnData(tmp);

        // The tracing flag is evaluated only when the quest object is present.
        if (questData != null)
        {
            tmp = function.GetArg(1).GetValue(context);
            bool isTracing = tmp.BoolValue;
            RecycleReturnData(tmp);
            questData.Tracing = isTracing;
        }
        return null;
    }
    #endregion


    #region Record

    /// <summary>
    /// 添加剧情Masker消息
    /// </summary>
    private FunctionReturnData AddMaskerMessage(CustomFunction function, Context context)
    {
        FunctionReturnData tmp = function.GetArg(0).GetValue(context);
        string header = tmp.ObjectValue as string;
        RecycleReturnData(tmp);

        tmp = function.GetArg(1).GetValue(context);
        string script = tmp.ObjectValue as string;
        RecycleReturnData(tmp);
        // An empty script skips everything, including opening the message panel.
        if (!string.IsNullOrEmpty(script))
        {
            // When the context has no TriggerPlayer, -1 is passed to the text formatter.
            if(!context.TryGetIntArg(ContextArgType.TriggerPlayer, out int triggerPlayer))
            {
                triggerPlayer = -1;
            }
            // The panel is opened before the message is broadcast to it.
            UIManager.Instance.OpenUnique(PanelEnum.QuestMessage);
            script = TextFormater.FormatDialogueText(script, null, null, triggerPlayer);
            // An empty string fills the entity slot that AddMaskerMessageWithEntity fills with the
            // character entity's ID.
            EventDispatcher.Broadcast<ulong, string, string, string>(EventString.AddCommonMessage, context.CurModID, header, string.Empty, script);
        }
        return null;
    }

    /// <summary>
    /// 添加剧情Masker消息（附带实体）
    /// </summary>
    private FunctionReturnData AddMaskerMessageWithEntity(CustomFunction function, Context context)
    {
        FunctionReturnData tmp = function.GetArg(0).GetValue(context);
        string header = tmp.ObjectValue as string;
        RecycleReturnData(tmp);

        tmp = function.GetArg(1).GetValue(context);
        string script = tmp.ObjectValue as string;
        RecycleReturnData(tmp);

        tmp = function.GetArg(2).GetValue(context);
        string entityId = tmp.ObjectValue as string;
        RecycleReturnData(tmp);

        // The entity must resolve to a CharacterEntity. Any other entity, or none, produces no
        // message.
        if (MapEntityModel.Instance.GetEntityData(entityId) is CharacterEntity chrEntity)
        {
            if(!string.IsNullOrEmpty(script))
            {
                if (!context.TryGetIntArg(ContextArgType.TriggerPlayer, out int triggerPlayer))
                {
                    triggerPlayer = -1;
                }
                // If no character is found for the trigger player ID, the leader is used as the
                // player for text formatting.
                Character player = CharacterModel.Instance.GetChrByID(triggerPlayer);
                if(player == null)
                {
                    player = CharacterModel.Instance.GetLeader();
                }
                UIManager.Instance.OpenUnique(PanelEnum.QuestMessage);
                script = TextFormater.FormatDialogueText(script, chrEntity.GetTarget<Character>(), player, triggerPlayer);
                // The entity's ID goes in the slot left empty by AddMaskerMessage.
                EventDispatcher.Broadcast<ulong, string, string, string>(EventString.AddCommonMessage, context.CurModID, header, chrEntity.ID, script);
            }
        }

        return null;
    }

    /// <summary>
    /// 添加剧情Masker消息（附带名字）
    /// </summary>
    private FunctionReturnData AddMaskerMessageWithName(CustomFunction function, Context context)
    {
        // All four arguments are read up front, and there is no empty-script check, so the panel
        // opens and the broadcast fires even for an empty script.
        string header = GetArgObjectValue<string>(function, 0, context);
        string script = GetArgObjectValue<string>(function, 1, context);
        string name = GetArgObjectValue<string>(function, 2, context);
        bool isItalic = GetArgBoolValue(function, 3, context);
        if (!context.TryGetIntArg(ContextArgType.TriggerPlayer, out int triggerPlayer))
        {
            triggerPlayer = -1;
        }
        UIManager.Instance.OpenUnique(PanelEnum.QuestMessage);
        script = TextFormater.FormatDialogueText(script, null, null, triggerPlayer);
        // This uses a separate event that carries a display name and an italic flag in place of an
        // entity ID.
        EventDispatcher.Broadcast<ulong, string, string, string, bool>(EventString.AddCommonMessageWithName, context.CurModID, header, name, script, isItalic);
        return null;
    }

    /// <summary>
    /// 添加通用消息
    /// </summary>
    private FunctionReturnData DisplayMessage(CustomFunction function, Context context)
    {
        FunctionReturnData tmp = function.GetArg(0).GetValue(context);
        // Argument 0 is a colour string, and argument 1 is the message text.
        string hexStr = tmp.ObjectValue as string;
        RecycleReturnData(tmp);
        tmp = function.GetArg(1).GetValue(context);
        string content = tmp.ObjectValue as string;
        RecycleReturnData(tmp);

        // An empty message produces no record.
        if (!string.IsNullOrEmpty(content))
        {
            if (!context.TryGetIntArg(ContextArgType.TriggerPlayer, out int triggerPlayer))
            {
                triggerPlayer = -1;
            }
            content = TextFormater.FormatDialogueText(content, null, null, triggerPlayer);
            // The colour string is parsed as an HTML colour such as #RRGGBB. When parsing fails,
            // the record falls back to CustomColor.Normal.
            if (ColorUtility.TryParseHtmlString(hexStr, out Color color))
            {
                RecordModel.Instance.AddRecord(color, content);
            }
            else
            {
                RecordModel.Instance.AddRecord(CustomColor.Normal, content);
            }
        }
        return null;
    }

    /// <summary>
    /// 添加通用消息（附带实体）
    /// </summary>
    private FunctionReturnData DisplayMessageFromEntity(CustomFunction function, Context context)
    {
        FunctionReturnData tmp = function.GetArg(0).GetValue(context);
        // The arguments are entity, colour, content, but they are read in that order only as
        // needed. Content is read only for a character entity, and the colour only for non-empty
        // content.
        string entityId = tmp.ObjectValue as string;
        RecycleReturnData(tmp);
        if (MapEntityModel.Instance.GetEntityData(entityId) is CharacterEntity chrEntity)
        {
            tmp = function.GetArg(2).GetValue(context);
            string content = tmp.ObjectValue as string;
            RecycleReturnData(tmp);
            if (!string.IsNullOrEmpty(content))
            {
                tmp = function.GetArg(1).GetValue(context);
                string hexStr = tmp.ObjectValue as string;
                RecycleReturnData(tmp);
                if (!context.TryGetIntArg(ContextArgType.TriggerPlayer, out int triggerPlayer))
                {
                    triggerPlayer = -1;
                }
                // As in AddMaskerMessageWithEntity, the leader stands in when the trigger player
                // cannot be resolved.
                Character player = CharacterModel.Instance.GetChrByID(triggerPlayer);
                if(player == null)
                {
                    player = CharacterModel.Instance.GetLeader();
                }
                content = TextFormater.FormatDialogueText(content, chrEntity.GetTarget<Character>(), player, triggerPlayer);
                if (ColorUtility.TryParseHtmlString(hexStr, out Color color))
                {
                    RecordModel.Instance.AddRecord(color, content);
                }
                else
                {
                    RecordModel.Instance.AddRecord(CustomColor.Normal, content);
                }
            }
        }
        return null;
    }

    /// <summary>
    /// 添加通用消息（指定记录类型）
    /// </summary>
    private FunctionReturnData DisplayMessageWithRecordType(CustomFunction function, Context context)
    {
        FunctionReturnData tmp = function.GetArg(0).GetValue(context);
        string hexStr = tmp.ObjectValue as string;
        RecycleReturnData(tmp);
        tmp = function.GetArg(1).GetValue(context);
        // The record type is an int cast to RecordType without a range check.
        RecordType type = (RecordType)tmp.IntValue;
        RecycleReturnData(tmp);
        tmp = function.GetArg(2).GetValue(context);
        string content = tmp.ObjectValue as string;
        RecycleReturnData(tmp);

        if (!string.IsNullOrEmpty(content))
        {
            if (!context.TryGetIntArg(ContextArgType.TriggerPlayer, out int triggerPlayer))
            {
                triggerPlayer = -1;
            }
            content = TextFormater.FormatDialogueText(content, null, null, triggerPlayer);
            if (ColorUtility.TryParseHtmlString(hexStr, out Color color))
            {
                RecordModel.Instance.AddRecord(type, color, content);
            }
            else
            {
                // When colour parsing fails, the record is added by type alone, without a colour,
                // instead of falling back to CustomColor.Normal.
                RecordModel.Instance.AddRecord(type, content);
            }
        }
        return null;
    }
    #endregion


    #region Map

    /// <summary>
    /// 改变环境物状态
    /// </summary>
    private FunctionReturnData SwitchEnvObjState(CustomFunction function, Context context)
    {
        FunctionReturnData tmp = function.GetArg(0).GetValue(context);
        string entityId = tmp.ObjectValue as string;
        RecycleReturnData(tmp);

        tmp = function.GetArg(1).GetValue(context);
        bool isOn = tmp.BoolValue;
        RecycleReturnData(tmp);

        // The ID must resolve to an EnvironmentEntity. Other entity kinds are ignored.
        if (MapEntityModel.Instance.GetEntityData(entityId) is EnvironmentEntity target)
        {
            // The bool argument is passed to Switch.
            target.Switch(isOn);
        }
        return null;
    }

    /// <summary>
    /// 设置环境物状态
    /// </summary>
    private FunctionReturnData SetEnvObjState(CustomFunction function, Context context)
    {
        FunctionReturnData tmp = function.GetArg(0).GetValue(context);
        string entityId = tmp.ObjectValue as string;
        RecycleReturnData(tmp);

        if (MapEntityModel.Instance.GetEntityData(entityId) is EnvironmentEntity target)
        {
            // Only the entity ID is read, and the parameterless Switch overload is called.
            target.Switch();
        }
        return null;
    }

    /// <summary>
    /// 设置环境物加锁
    /// </summary>
    private FunctionReturnData SetEnvEntityLocked(CustomFunction function, Context context)
    {
        FunctionReturnData tmp = function.GetArg(0).GetValue(context);
        string entityId = tmp.ObjectValue as string;
        RecycleReturnData(tmp);

        tmp = function.GetArg(1).GetValue(context);
        bool isLock = tmp.BoolValue;
        RecycleReturnData(tmp);

        MapEntityData entity = MapEntityModel.Instance.GetEntityData(entityId);
        if (entity is EnvironmentEntity target)
        {
            // The lock flag is applied only to environment entities.
            target.SetLockState(isLock);
        }
        return null;
    }
    #endregion


    #region UI

    /// <summary>
    /// 显示飘字
    /// </summary>
    private FunctionReturnData ShowFloatText(CustomFunction function, Context context)
    {
        FunctionReturnData tmp = function.GetArg(0).GetValue(context);
        string content = tmp.ObjectValue as string;
        RecycleReturnData(tmp);

        // Empty content shows no float text.
        if (!string.IsNullOrEmpty(content))
        {
            EventDispatcher.Broadcast<string>(EventString.Record_AddFloatText, content);
        }
        return null;
    }

    /// <summary>
    /// 显示提示对话框
    /// </summary>
    private FunctionReturnData ShowPrompt(CustomFunction function, Context context)
    {
        FunctionReturnData tmp = function.GetArg(0).GetValue(context);
        string content = tmp.ObjectValue as string;
        RecycleReturnData(tmp);

        // A prompt with a single confirm button labelled from localisation is opened. The content
        // is not checked for empty.
        UIManager.Instance.OpenUnique(PanelEnum.Prompt, new PromptData()
        {
            Content = content,
            YesText = Singleton<LocalizationManager>.Instance.GetText(ConstText.Confirm),
            Buttons = PromptButton.Yes
        });
        return null;
    }
    #endregion


    #region  Other
    /// <summary>
    /// 添加社交记录
    /// </summary>
    private FunctionReturnData AddSocialRecord(CustomFunction function, Context context)
    {
        int id = GetArgIntValue(function, 0, context);
        string content = GetArgObjectValue<string>(function, 1, context);
        // The int ID and text are forwarded unchecked to SocialContactModel.
        SocialContactModel.Instance.AddRecord(id, content);
        return null;
    }

    /// <summary>
    /// 选择背包物品并打开回调
    /// </summary>
    private FunctionReturnData SelectBackpackItemWithCallback(CustomFunction function, Context context)
    {
        // A child context is created now, and the call returns before the player picks anything.
        // It is later recycled by either the selection callback or the cancel callback.
        Context newContext = ContextModel.Instance.GetContext(context, true);
        Action<ItemData, int, bool> callback = (ItemData item, int amount, bool isMoney) =>
        {
            if(!isMoney)
            {
                // For an item, its ID and the chosen amount are stored in the context. For money,
                // only the amount is stored.
                newContext.SetIntArg(ContextArgType.ManipulatedItem, item.ID);
                newContext.SetIntArg(ContextArgType.ManipulatedItemAmount, amount);
            }
            else
            {
                newContext.SetIntArg(ContextArgType.ManipulatedMoney, amount);
            }
            List<FunctionArg> extraArgList = ListPool<FunctionArg>.Get();
            // The arguments of parameter 0 are evaluated in order against the child context when
            // the selection is made, not when this action runs.
            function.GetArgListByParamIndex(0, extraArgList);
            for (int i = 0; i < extraArgList.Count; i++)
            {
                FunctionArg arg = extraArgList[i];
                arg.GetValue(newContext);
                // Evaluation stops at the first argument that sets Returned on the context, and
                // later arguments are skipped.
                if (newContext.Returned)
                {
                    break;
                }
            }
            ListPool<FunctionArg>.Recycle(extraArgList);
            // The context is recycled only after all arguments have run. Anything the arguments
            // scheduled must not hold on to it.
            ContextModel.Instance.Recycle(newContext);
        };
        Action cancel = () =>
        {
            // Cancelling recycles the same child context, so exactly one of the two callbacks is
            // expected to fire.
            ContextModel.Instance.Recycle(newContext);
        };

        // Both callbacks capture function and newContext, and the panel invokes them later.
        UIManager.Instance.OpenUnique(PanelEnum.SelectBackpack, callback, cancel);
        return null;
    }
    #endregion
}
