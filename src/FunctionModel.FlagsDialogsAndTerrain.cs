/*
 * Implements script functions that a trigger interpreter calls with a CustomFunction and a
 * Context. Each one reads its arguments by index, either through GetArg(i).GetValue(context) or
 * through the GetArg*Value helpers, then looks up game objects in singleton models and managers
 * and either changes them or returns a FunctionReturnData from GetReturnData. When CurModID is
 * non-zero, flag, countdown and custom-value names get the mod ID as a prefix, so two mods can use
 * the same name without sharing a key. CreateDialog and CreateDialogWithChrID record the last
 * dialog ID in the context, and CreateDialogButtonForLastDialog reads it back, so those calls must
 * come first. The damage functions scale a raw or percentage value by the defender's resistances
 * before applying it.
 */
using System.Collections.Generic;
using UnityEngine;

public partial class FunctionModel : ModelBase<FunctionModel>
{
    #region 实体参数

    /// <summary>
    /// 使用字符串获取实体当前自定义参数数值
    /// </summary>
    private FunctionReturnData GetEntityCustomValue(CustomFunction function, Context context)
    {
        // Argument 0 is the entity name. Its StringValue is copied into a local before
        // RecycleReturnData, and the recycled object is not touched again.
        FunctionReturnData returnData1 = function.GetArg(0).GetValue(context);
        MapEntityData entity = MapEntityModel.Instance.GetEntityData(returnData1.StringValue);
        RecycleReturnData(returnData1);
        // The result is taken and returned even when the entity is missing or the name is empty.
        // In those cases IntValue stays as GetReturnData supplied it.
        FunctionReturnData returnData = GetReturnData();
        if (null != entity)
        {
            // The value name comes from argument 1's ObjectValue. A non-string object becomes null
            // through the as cast, and then no lookup happens.
            returnData1 = function.GetArg(1).GetValue(context);
            string valueName = returnData1.ObjectValue as string;
            RecycleReturnData(returnData1);
            if (!string.IsNullOrEmpty(valueName))
            {
                // With a non-zero CurModID, the name is rewritten with the pattern "{0}_{1}" (mod
                // ID, then name). With ID zero it is used unchanged. The same prefixing recurs in
                // every flag and countdown function below, and a setter and its getter must apply
                // it identically or they address different keys.
                if(0ul != context.CurModID)
                {
                    valueName = LocalizationManager.Instance.Format("{0}_{1}", context.CurModID.ToString(), valueName);
                }
                // The lookup passes entity.ID, not the name from argument 0.
                returnData.IntValue = TriggerModel.Instance.GetEntityCustomValue(entity.ID, valueName);
            }
        }
        return returnData;
    }
    #endregion

    #region 人物参数

    #region 剧情参数

    /// <summary>
    /// 设置人物对某剧情参数
    /// </summary>
    private FunctionReturnData SetCharacterFlag(CustomFunction function, Context context)
    {
        // Argument 0 is read as an integer character ID. When no character matches, arguments 1
        // and 2 are never evaluated, so any side effects in them are skipped as well.
        FunctionReturnData returnDataChrID = function.GetArg(0).GetValue(context);
        Character chr = CharacterModel.Instance.GetChrByID(returnDataChrID.IntValue);
        RecycleReturnData(returnDataChrID);
        if (null != chr)
        {
            FunctionReturnData returnDataFlag = function.GetArg(1).GetValue(context);
            string valueName = returnDataFlag.ObjectValue as string;
            RecycleReturnData(returnDataFlag);
            // Unlike GetEntityCustomValue, an empty or non-string name does not stop the call. The
            // name is only left unprefixed and still goes to TriggerModel.
            if (!string.IsNullOrEmpty(valueName))
            {
                if (0ul != context.CurModID)
                {
                    valueName = LocalizationManager.Instance.Format("{0}_{1}", context.CurModID.ToString(), valueName);
                }
            }
            // The value is read after the name, from argument 2's IntValue, and stored under the
            // character's ID rather than the raw argument.
            FunctionReturnData returnDataValue = function.GetArg(2).GetValue(context);
            int value = returnDataValue.IntValue;
            RecycleReturnData(returnDataValue);
            TriggerModel.Instance.SetCharacterFlag(chr.ID, valueName, value);
        }
        return null;
    }

    /// <summary>
    /// 获取人物对某剧情参数
    /// </summary>
    private FunctionReturnData GetCharacterFlag(CustomFunction function, Context context)
    {
        // The result is taken before any argument is evaluated, so it is returned whether or not
        // the character exists.
        FunctionReturnData returnData = GetReturnData();
        FunctionReturnData returnDataChrID = function.GetArg(0).GetValue(context);
        Character chr = CharacterModel.Instance.GetChrByID(returnDataChrID.IntValue);
        RecycleReturnData(returnDataChrID);
        if (null != chr)
        {
            FunctionReturnData returnDataFlag = function.GetArg(1).GetValue(context);
            string valueName = returnDataFlag.ObjectValue as string;
            RecycleReturnData(returnDataFlag);
            if (!string.IsNullOrEmpty(valueName))
            {
                if (0ul != context.CurModID)
                {
                    valueName = LocalizationManager.Instance.Format("{0}_{1}", context.CurModID.ToString(), valueName);
                }
            }
            // The prefixing above matches SetCharacterFlag exactly, so this reads the same key
            // that the setter wrote.
            returnData.IntValue = TriggerModel.Instance.GetCharacterFlagValue(chr.ID, valueName);
        }
        return returnData;
    }
    #endregion

    #region 好友能力值

    /// <summary>
    /// 获取指定人物的伴侣ID
    /// </summary>
    private FunctionReturnData GetMate(CustomFunction function, Context context)
    {
        FunctionReturnData returnData = GetReturnData();
        int charID = GetArgIntValue(function, 0, context);
        // A character with no social data gets back the result with IntValue untouched.
        ChrSocialData chrSocialData = SocialContactModel.Instance.GetSocialData(charID);
        if (null != chrSocialData)
        {
            // The bool returned by TryGetFirstMate is not checked, so whatever it writes to mateID
            // is returned as is.
            chrSocialData.TryGetFirstMate(out int mateID);
            returnData.IntValue = mateID;
        }
        return returnData;
    }
    #endregion

    #region 实体类型参数

    /// <summary>
    /// 设置角色实体的ActiveAttack属性
    /// </summary>
    private FunctionReturnData SetCharacterEntityActiveAttack(CustomFunction function, Context context)
    {
        // The flag is argument 0 and the entity name is argument 1, the reverse of the ID-first
        // order used by the flag functions.
        FunctionReturnData returnDataActive = function.GetArg(0).GetValue(context);
        bool active = returnDataActive.BoolValue;
        RecycleReturnData(returnDataActive);

        var returnDataName = function.GetArg(1).GetValue(context);
        string entityName = returnDataName.ObjectValue as string;
        RecycleReturnData(returnDataName);

        MapEntityData entity = MapEntityModel.Instance.GetEntityData(entityName);
        // The type pattern narrows the entity to CharacterEntity, so any other kind of map entity
        // is left alone.
        if (null != entity && entity is CharacterEntity charEntity)
        {
            // TargetID is used as a character ID. A character for which IsJoinedSchool is true
            // keeps its current ActiveAttack setting.
            Character chr = CharacterModel.Instance.GetChrByID(entity.TargetID);
            if (null != chr && !chr.IsJoinedSchool())
            {
                charEntity.ActiveAttack = active;
            }
        }
        return null;
    }
    #endregion

    #region 实体自定义范围参数

    /// <summary>
    /// 设置实体值对某剧情参数
    /// </summary>
    private FunctionReturnData SetEntityFlag(CustomFunction function, Context context)
    {
        // Entity flags are keyed by the entity name string itself. No entity is looked up here, so
        // the name is passed on whether or not such an entity exists.
        FunctionReturnData returnDataChrID = function.GetArg(0).GetValue(context);
        string entityName = returnDataChrID.ObjectValue as string;
        RecycleReturnData(returnDataChrID);

        FunctionReturnData returnDataFlag = function.GetArg(1).GetValue(context);
        string valueName = returnDataFlag.ObjectValue as string;
        RecycleReturnData(returnDataFlag);
        if (!string.IsNullOrEmpty(valueName))
        {
            if (0ul != context.CurModID)
            {
                valueName = LocalizationManager.Instance.Format("{0}_{1}", context.CurModID.ToString(), valueName);
            }
        }

        // Only the prefixed name is recorded, with no value. CheckEntityFlag can then test it and
        // RemoveEntityFlag can clear it.
        TriggerModel.Instance.SetEntityFlag(entityName, valueName);
        return null;
    }

    /// <summary>
    /// 移除实体值的剧情参数
    /// </summary>
    private FunctionReturnData RemoveEntityFlag(CustomFunction function, Context context)
    {
        FunctionReturnData returnDataChrID = function.GetArg(0).GetValue(context);
        string entityName = returnDataChrID.ObjectValue as string;
        RecycleReturnData(returnDataChrID);

        FunctionReturnData returnDataFlag = function.GetArg(1).GetValue(context);
        string valueName = returnDataFlag.ObjectValue as string;
        RecycleReturnData(returnDataFlag);
        if (!string.IsNullOrEmpty(valueName))
        {
            if (0ul != context.CurModID)
            {
                valueName = LocalizationManager.Instance.Format("{0}_{1}", context.CurModID.ToString(), valueName);
            }
        }

        // Removal has to use the same prefixed name that SetEntityFlag stored. An empty name skips
        // prefixing and is passed on unchanged.
        TriggerModel.Instance.RemoveEntityFlag(entityName, valueName);
        return null;
    }

    /// <summary>
    /// 检查实体是否存在某剧情参数
    /// </summary>
    private FunctionReturnData CheckEntityFlag(CustomFunction function, Context context)
    {
        FunctionReturnData returnDataChrID = function.GetArg(0).GetValue(context);
        string entityName = returnDataChrID.ObjectValue as string;
        RecycleReturnData(returnDataChrID);

        FunctionReturnData returnDataFlag = function.GetArg(1).GetValue(context);
        string valueName = returnDataFlag.ObjectValue as string;
        RecycleReturnData(returnDataFlag);
        if (!string.IsNullOrEmpty(valueName))
        {
            if (0ul != context.CurModID)
            {
                valueName = LocalizationManager.Instance.Format("{0}_{1}", context.CurModID.ToString(), valueName);
            }
        }

        // Both arguments are consumed before the result is taken, and TriggerModel's bool answer
        // is returned as BoolValue.
        FunctionReturnData returnData = GetReturnData();
        returnData.BoolValue = TriggerModel.Instance.CheckEntityFlag(entityName, valueName);
        return returnData;
    }
    #endregion

    /// <summary>
    /// 移除人物对某剧情参数
    /// </summary>
    private FunctionReturnData RemoveCharacterFlag(CustomFunction function, Context context)
    {
        // As in SetCharacterFlag, argument 1 is not evaluated and nothing is removed when argument
        // 0 names no character.
        FunctionReturnData returnDataChrID = function.GetArg(0).GetValue(context);
        Character chr = CharacterModel.Instance.GetChrByID(returnDataChrID.IntValue);
        RecycleReturnData(returnDataChrID);
        if (null != chr)
        {
            FunctionReturnData returnDataFlag = function.GetArg(1).GetValue(context);
            string valueName = returnDataFlag.ObjectValue as string;
            RecycleReturnData(returnDataFlag);
            if (!string.IsNullOrEmpty(valueName))
            {
                if (0ul != context.CurModID)
                {
                    valueName = LocalizationManager.Instance.Format("{0}_{1}", context.CurModID.ToString(), valueName);
                }
            }
            TriggerModel.Instance.RemoveCharacterFlag(chr.ID, valueName);
        }
        return null;
    }
    #endregion

    #region 任务

    /// <summary>
    /// 更新日志
    /// </summary>
    private FunctionReturnData UpdateQuestTraceLog(CustomFunction function, Context context)
    {
        // The quest name comes from argument 0's StringValue. An unknown quest sends no event.
        var returnDataQuestName = function.GetArg(0).GetValue(context);
        string questName = returnDataQuestName.StringValue;
        RecycleReturnData(returnDataQuestName);
        QuestData questData = QuestModel.Instance.GetQuestData(questName);
        if (null != questData)
        {
            // Listeners on TraceLog.UpdateQuestTrace receive the Refresh update type and the quest
            // data. The quest itself is not changed here.
            EventDispatcher.Broadcast("TraceLog.UpdateQuestTrace", PanelTraceLog.UpdateType.Refresh, questData);
        }
        return null;
    }

    /// <summary>
    /// 设置是否显示任务追踪
    /// </summary>
    private FunctionReturnData ShowQuestTracking(CustomFunction function, Context context)
    {
        // The arguments are read out of order. Argument 1 (the quest name) is read first, and
        // argument 0 (the show flag) only once a quest that is not over has been found.
        var returnDataQuestName = function.GetArg(1).GetValue(context);
        string questName = returnDataQuestName.StringValue;
        RecycleReturnData(returnDataQuestName);
        QuestData questData = QuestModel.Instance.GetQuestData(questName);
        if (null != questData && !questData.IsOver)
        {
            bool show = GetArgBoolValue(function, 0, context);
            // HideOnPanel is the inverse of the show flag: true clears it and false sets it. The
            // broadcast afterwards lets TraceLog.UpdateTracking listeners pick up the change.
            questData.HideOnPanel = !show;
            EventDispatcher.Broadcast("TraceLog.UpdateTracking", questData);
        }
        return null;
    }

    #endregion

    #region 倒计时

    /// <summary>
    /// 设置倒计时参数
    /// </summary>
    private FunctionReturnData SetCountdownFlag(CustomFunction function, Context context)
    {
        // The countdown indicator is argument 0 and gets the same mod prefix as the flag names.
        FunctionReturnData returnDataIndicator = function.GetArg(0).GetValue(context);
        string indicator = returnDataIndicator.ObjectValue as string;
        RecycleReturnData(returnDataIndicator);

        if (!string.IsNullOrEmpty(indicator) )
        {
            if (0ul != context.CurModID)
            {
               indicator = LocalizationManager.Instance.Format("{0}_{1}", context.CurModID.ToString(), indicator);
            }
        }

        // The time is argument 1's IntValue and goes to TriggerModel as read, along with the
        // possibly prefixed indicator.
        FunctionReturnData returnDataTime = function.GetArg(1).GetValue(context);
        int time = returnDataTime.IntValue;
        RecycleReturnData(returnDataTime);
        TriggerModel.Instance.SetCountdownFlag(indicator,time);
        return null;
    }

    /// <summary>
    /// 移除倒计时参数
    /// </summary>
    private FunctionReturnData RemoveCountdownFlag(CustomFunction function, Context context)
    {
        FunctionReturnData returnDataIndicator = function.GetArg(0).GetValue(context);
        string indicator = returnDataIndicator.ObjectValue as string;
        RecycleReturnData(returnDataIndicator);

        if (!string.IsNullOrEmpty(indicator))
        {
            if (0ul != context.CurModID)
            {
                indicator = LocalizationManager.Instance.Format("{0}_{1}", context.CurModID.ToString(), indicator);
            }
        }

        // The indicator must match the prefixed one SetCountdownFlag stored, so a mod removes only
        // its own countdowns.
        TriggerModel.Instance.RemoveCountdownFlag(indicator);
        return null;
    }
    #endregion

    #region 修改地图场景时交互动作
    /// <summary>
    /// 发送交互动作
    /// </summary>
    private FunctionReturnData GeneralInteraction(CustomFunction function, Context context)
    {
        // The action type is a bare int from argument 0, passed straight on to
        // MapInteractionModel.
        FunctionReturnData returnData = function.GetArg(0).GetValue(context);
        int actionType = returnData.IntValue;
        RecycleReturnData(returnData);

        MapInteractionModel.Instance.GeneralInteraction(actionType);
        return null;
    }
    #endregion

    #region 战斗镜像

    /// <summary>
    /// 设置镜像原角色
    /// </summary>
    private FunctionReturnData SetBattleMirrorImage(CustomFunction function, Context context)
    {
        // Both characters must resolve, or the function returns before arguments 2 and 3 are read.
        FunctionReturnData returnData0 = function.GetArg(0).GetValue(context);
        Character originalChr = CharacterModel.Instance.GetChrByID(returnData0.IntValue);
        RecycleReturnData(returnData0);
        if (null == originalChr) return null;

        FunctionReturnData returnData1 = function.GetArg(1).GetValue(context);
        Character imageChr = CharacterModel.Instance.GetChrByID(returnData1.IntValue);
        RecycleReturnData(returnData1);
        if (null == imageChr) return null;

        // The reset flag (argument 2) and the int in argument 3 are forwarded with both
        // characters' IDs to BattleManager.SetMirrorImage.
        bool reset = GetArgBoolValue(function, 2, context);
        int lackEff = GetArgIntValue(function, 3, context);

        BattleManager.Instance.SetMirrorImage(originalChr.ID, imageChr.ID, reset, lackEff);
        return null;
    }

    #endregion

    #region 仿冒角色
    /// <summary>
    /// 仿冒指定人物
    /// </summary>
    private FunctionReturnData ImitateCharacter(CustomFunction function, Context context)
    {
        // Argument 0 is the character that changes and argument 1 is the source. CopyMartials is
        // called on the first with the second as its argument, and nothing happens if either ID is
        // unknown.
        FunctionReturnData returnData0 = function.GetArg(0).GetValue(context);
        Character originalChr = CharacterModel.Instance.GetChrByID(returnData0.IntValue);
        RecycleReturnData(returnData0);
        if (null == originalChr) return null;

        FunctionReturnData returnData1 = function.GetArg(1).GetValue(context);
        Character imageChr = CharacterModel.Instance.GetChrByID(returnData1.IntValue);
        RecycleReturnData(returnData1);
        if (null == imageChr) return null;

        originalChr.CopyMartials(imageChr);
        return null;
    }

    /// <summary>
    /// 仿冒指定人物的指定武学
    /// </summary>
    private FunctionReturnData ImitateCharacterByIndex(CustomFunction function, Context context)
    {
        FunctionReturnData returnData0 = function.GetArg(0).GetValue(context);
        Character originalChr = CharacterModel.Instance.GetChrByID(returnData0.IntValue);
        RecycleReturnData(returnData0);
        if (null == originalChr) return null;

        FunctionReturnData returnData1 = function.GetArg(1).GetValue(context);
        Character imageChr = CharacterModel.Instance.GetChrByID(returnData1.IntValue);
        RecycleReturnData(returnData1);
        if (null == imageChr) return null;

        // Argument 2 is the index handed to the CopyMartials overload. It is only read once both
        // characters exist.
        int index = GetArgIntValue(function, 2, context);
        originalChr.CopyMartials(imageChr, index);
        return null;
    }
    #endregion

    #region 返回门派

    /// <summary>
    /// 离开地图
    /// </summary>
    private FunctionReturnData BackToSchool(CustomFunction function, Context context)
    {
        // All arguments are ignored. This only asks MapModel to leave the current map.
        MapModel.Instance.LeaveMap();
        return null;
    }
    #endregion

    #region 武功秘籍

    /// <summary>
    /// 收集武功秘籍
    /// </summary>
    private FunctionReturnData CollectMartialID(CustomFunction function, Context context)
    {
        // Argument 0 is read as a string object and handed to MartialSkillModel as is.
        string martialID = GetArgObjectValue<string>(function, 0, context);
        MartialSkillModel.Instance.CollectMartialSkill(martialID);
        return null;
    }

    #endregion
    /// <summary>
    /// 生成对话界面
    /// </summary>
    private FunctionReturnData CreateDialog(CustomFunction function, Context context)
    {
        // An empty or non-string dialog ID makes the call a no-op: no panel opens and
        // LastCreatedDialog keeps its previous value.
        var returnDataDialogId = function.GetArg(0).GetValue(context);
        string dialogId= returnDataDialogId.ObjectValue as string;
        RecycleReturnData(returnDataDialogId);
        if (string.IsNullOrEmpty(dialogId))
            return null;
        
        var returnDataContent = function.GetArg(1).GetValue(context);
        string content = returnDataContent.ObjectValue as string;
        RecycleReturnData(returnDataContent);
        // The panel gets CurModID and the dialog ID along with the text. CreateDialogButton later
        // broadcasts that same pair.
        UIManager.Instance.OpenUnique(PanelEnum.Dialog, new DialogData()
        {
            Content = content, ModId = context.CurModID, DialogID = dialogId, Type = DialogType.Normal,
        });
        // Recording the ID lets CreateDialogButtonForLastDialog add buttons without the script
        // naming the dialog again. The next dialog created in this context overwrites it.
        context.SetObjectArg(ContextArgType.LastCreatedDialog, dialogId);
        return null;
    }
    /// <summary>
    /// 生成与人物相关的对话界面
    /// </summary>
    private FunctionReturnData CreateDialogWithChrID(CustomFunction function, Context context)
    {
        var returnDataDialogId = function.GetArg(0).GetValue(context);
        string dialogId= returnDataDialogId.ObjectValue as string;
        RecycleReturnData(returnDataDialogId);
        if (string.IsNullOrEmpty(dialogId))
            return null;
        
        var returnDataContent = function.GetArg(1).GetValue(context);
        string content = returnDataContent.ObjectValue as string;
        RecycleReturnData(returnDataContent);
        
        // Argument 2 is a character ID. chr may be null when nothing matches, and it is passed to
        // the formatter as is.
        var returnDataChrID = function.GetArg(2).GetValue(context);
        int  chrID= returnDataChrID.IntValue;
        RecycleReturnData(returnDataChrID);
        Character chr = CharacterModel.Instance.GetChrByID(chrID);
        // The content is formatted with that character and the party leader before the panel
        // opens, with -1 as the last argument. The raw ID is also kept on DialogData as ChrID.
        content = TextFormater.FormatDialogueText(content, chr, CharacterModel.Instance.GetLeader(),-1);
        UIManager.Instance.OpenUnique(PanelEnum.Dialog, new DialogData()
        {
            Content = content, ModId = context.CurModID, DialogID = dialogId, ChrID = chrID, Type = DialogType.Normal,
        });
        context.SetObjectArg(ContextArgType.LastCreatedDialog, dialogId);
        return null;
    }
    /// <summary>
    /// 生成对话界面按键，与指定的对话界面挂钩
    /// </summary>
    private FunctionReturnData CreateDialogButton(CustomFunction function, Context context)
    {
        // Unlike the dialog creators, this does not reject an empty dialog ID; all three arguments
        // are read and broadcast.
        var returnDataDialogId = function.GetArg(0).GetValue(context);
        string dialogId= returnDataDialogId.ObjectValue as string;
        RecycleReturnData(returnDataDialogId);
        
        var returnDataButtonID = function.GetArg(1).GetValue(context);
        int buttonID= returnDataButtonID.IntValue;
        RecycleReturnData(returnDataButtonID);
        
        var returnDataButtonContent = function.GetArg(2).GetValue(context);
        string buttonContent = returnDataButtonContent.ObjectValue as string;
        RecycleReturnData(returnDataButtonContent);
        
        // The button is not built here. Listeners on Dialog.CreateNoTooltipButton receive the mod
        // ID, dialog ID, button ID and label, in that order.
        EventDispatcher.Broadcast("Dialog.CreateNoTooltipButton", context.CurModID, dialogId, buttonID, buttonContent);
        return null;
    }
    /// <summary>
    /// 生成对话界面按键，与刚生成的对话界面挂钩
    /// </summary>
    private FunctionReturnData CreateDialogButtonForLastDialog(CustomFunction function, Context context)
    {
        // The dialog ID comes from the context rather than an argument, so CreateDialog or
        // CreateDialogWithChrID must have run first in the same context. Without it, the button
        // arguments are never read.
        var dialogId = context.GetObjectArg<string>(ContextArgType.LastCreatedDialog);
        if(string.IsNullOrEmpty(dialogId))
            return null;

        var returnDataButtonID = function.GetArg(0).GetValue(context);
        int buttonID= returnDataButtonID.IntValue;
        RecycleReturnData(returnDataButtonID);
        
        var returnDataButtonContent = function.GetArg(1).GetValue(context);
        string buttonContent = returnDataButtonContent.ObjectValue as string;
        RecycleReturnData(returnDataButtonContent);
        
        EventDispatcher.Broadcast("Dialog.CreateNoTooltipButton", context.CurModID, dialogId, buttonID, buttonContent);
        return null;
    }
    /// <summary>
    /// 生成输入框界面
    /// </summary>
    private FunctionReturnData CreateInputFiled(CustomFunction function, Context context)
    {
        var returnDataDialogId = function.GetArg(0).GetValue(context);
        string dialogId= returnDataDialogId.ObjectValue as string;
        RecycleReturnData(returnDataDialogId);
        if (string.IsNullOrEmpty(dialogId))
            return null;
        
        var returnDataContent = function.GetArg(1).GetValue(context);
        string content = returnDataContent.ObjectValue as string;
        RecycleReturnData(returnDataContent);
        // SetArgs is called on the panel type before Open, so the mod ID, dialog ID and prompt are
        // already set when the panel opens.
        PanelInputField.SetArgs(context.CurModID, dialogId, content);
        UIManager.Instance.Open(PanelEnum.InputField);
        return null;
    }
    /// <summary>
    /// 生成输入数值框
    /// </summary>
    private FunctionReturnData CreateInputFieldInt(CustomFunction function, Context context)
    {
        var returnDataDialogId = function.GetArg(0).GetValue(context);
        string dialogId= returnDataDialogId.ObjectValue as string;
        RecycleReturnData(returnDataDialogId);
        if (string.IsNullOrEmpty(dialogId))
            return null;
        
        var returnDataContent = function.GetArg(1).GetValue(context);
        string content = returnDataContent.ObjectValue as string;
        RecycleReturnData(returnDataContent);

        // Integer bounds come from arguments 2 and 3 and select the int overload of SetArgs.
        // CreateInputFieldFloat differs only in reading floats.
        int min = GetArgIntValue(function, 2, context);
        int max = GetArgIntValue(function, 3, context);
        PanelInputField.SetArgs(context.CurModID, dialogId, content, min, max);
        UIManager.Instance.Open(PanelEnum.InputField);
        return null;
    }
    
    /// <summary>
    /// 生成输入数值框
    /// </summary>
    private FunctionReturnData CreateInputFieldFloat(CustomFunction function, Context context)
    {
        var returnDataDialogId = function.GetArg(0).GetValue(context);
        string dialogId= returnDataDialogId.ObjectValue as string;
        RecycleReturnData(returnDataDialogId);
        if (string.IsNullOrEmpty(dialogId))
            return null;
        
        var returnDataContent = function.GetArg(1).GetValue(context);
        string content = returnDataContent.ObjectValue as string;
        RecycleReturnData(returnDataContent);

        // Float bounds from arguments 2 and 3 select the float overload of SetArgs.
        float min = GetArgFloatValue(function, 2, context);
        float max = GetArgFloatValue(function, 3, context);
        PanelInputField.SetArgs(context.CurModID, dialogId, content, min, max);
        UIManager.Instance.Open(PanelEnum.InputField);
        return null;
    }

    #region 战斗
    private FunctionReturnData GameOver(CustomFunction function, Context context)
    {
        // If the battle panel exists and is open, the battle is force-exited first and then
        // EndGame(false) runs. Otherwise EndGame(true) runs with no battle step.
        PanelBase panelBase = UIManager.Instance.GetUniquePanel(PanelEnum.Battle);
        if (null != panelBase && panelBase.isOpen)
        {
            BattleManager.Instance.ForceToExit();
            GlobalManager.Instance.EndGame(false);
        }
        else
        {
            GlobalManager.Instance.EndGame(true);
        }
        return null;
    }

    #region 战斗地形效果
    private FunctionReturnData AddTerrainEffect(CustomFunction function, Context context)
    {
        // Argument 0 must be a BattleEntity. The arguments are read in the order 0, 2, 1, so the
        // cell is only read once the effect is accepted.
        BattleEntity owner = GetArgObjectValue<BattleEntity>(function, 0, context);
        if (owner == null)
            return null;

        CompoundKey effect = GetArgCompoundValue(function, 2, context);
        // The template must exist. A template without AllowExternalCreation may only be placed by
        // its own mod, meaning its ID's ModID must equal CurModID. For example, a template from
        // mod 5 with AllowExternalCreation false is rejected when CurModID is 7.
        if (!BattleModel.Instance.TryGetTerrainEffectTemplate(effect, out var template)
            || (!template.AllowExternalCreation && template.ID.ModID != context.CurModID))
            return null;

        int cellid = GetArgIntValue(function, 1, context);
        // -1 is passed as the turn count, whereas AddTurnLimitedTerrainEffect always passes 1 or
        // more.
        BattleManager.Instance.CreateTerrainEffectInCell(owner, cellid, effect, -1);
        return null;
    }

    private FunctionReturnData AddTurnLimitedTerrainEffect(CustomFunction function, Context context)
    {
        BattleEntity owner = GetArgObjectValue<BattleEntity>(function, 0, context);
        if (owner == null)
            return null;

        CompoundKey effect = GetArgCompoundValue(function, 2, context);
        if (!BattleModel.Instance.TryGetTerrainEffectTemplate(effect, out var template)
            || (!template.AllowExternalCreation && template.ID.ModID != context.CurModID))
            return null;

        int cellid = GetArgIntValue(function, 1, context);
        int turn = GetArgIntValue(function, 3, context);
        // Turn counts below 1 are raised to 1, so 0 and -3 both give a one-turn effect, and the -1
        // that AddTerrainEffect passes cannot occur here.
        if (turn < 1)
            turn = 1;
        BattleManager.Instance.CreateTerrainEffectInCell(owner, cellid, effect,turn);
        return null;
    }
    private FunctionReturnData RemoveTerrainEffectAtCell(CustomFunction function, Context context)
    {
        int cellID = GetArgIntValue(function, 0, context);
        // This removes by cell; RemoveTerrainEffectById removes by instance ID.
        BattleManager.Instance.RemoveTerrainEffectInstanceByCellId(cellID);
        return null;
    }

    private FunctionReturnData RemoveTerrainEffectById(CustomFunction function, Context context)
    {
        int terrainEffectID = GetArgIntValue(function, 0, context);
        BattleManager.Instance.RemoveTerrainEffectInstanceById(terrainEffectID);
        return null;
    }

    private FunctionReturnData SetTerrainEffectCustomValue(CustomFunction function, Context context)
    {
        int id = GetArgIntValue(function, 0, context);
        // An unknown instance ID is ignored, and the key and value arguments are only read when
        // the instance exists.
        if(BattleManager.Instance.TryGetTerrainEffectInstance(id, out var instance))
        {
            string key = GetArgObjectValue<string>(function, 1, context);
            int value = GetArgIntValue(function, 2, context);
            // Values are stored per mod ID as well as per key, so each mod writes its own slot on
            // the same instance.
            instance.SetCustomValue(context.CurModID, key, value);
        }
        return null;
    }

    private FunctionReturnData SetTerrainEffectCustomValue_Calculation(CustomFunction function, Context context)
    {
        int id = GetArgIntValue(function, 0, context);
        if (BattleManager.Instance.TryGetTerrainEffectInstance(id, out var instance))
        {
            string key = GetArgObjectValue<string>(function, 1, context);
            int op = GetArgIntValue(function, 2, context);
            int value = GetArgIntValue(function, 3, context);
            // The current value is read first, then combined with argument 3 according to the
            // operator in argument 2. For example, prev 7 with Minus and 10 gives -3, and prev 7
            // with Division and 2 gives 3 because int division truncates toward zero.
            var prev = instance.GetCustomValue(context.CurModID, key);
            switch ((ArithmeticOperator)op)
            {
                case ArithmeticOperator.Plus:
                    instance.SetCustomValue(context.CurModID, key, prev + value);
                    break;
                case ArithmeticOperator.Minus:
                    instance.SetCustomValue(context.CurModID, key, prev - value);
                    break;
                case ArithmeticOperator.Times:
                    instance.SetCustomValue(context.CurModID, key, prev * value);
                    break;
                case ArithmeticOperator.Division:
                    // A zero divisor stores 0 instead of dividing; dividing an int by zero would
                    // throw DivideByZeroException.
                    if(value == 0)
                        instance.SetCustomValue(context.CurModID, key, 0);
                    else
                        instance.SetCustomValue(context.CurModID, key, prev / value);
                    break;
                // Operator values outside the four cases leave the stored value unchanged.
                default:
                    break;
            }
        }
        return null;
    }

    private FunctionReturnData ForTerrainEffectInstanceListDoAction(CustomFunction function, Context context)
    {
        // Argument 0 must be a List<int> of instance IDs. Any other object, or an empty list,
        // skips everything, including collecting the action arguments.
        var returnData = function.GetArg(0).GetValue(context);
        var list = returnData.ObjectValue as List<int>;
        RecycleReturnData(returnData);

        if (list != null && list.Count > 0)
        {
            // The IDs are copied into a pooled list before looping, so actions that change the
            // source list cannot alter which IDs are visited.
            var tempList = ListPool<int>.Get();
            tempList.AddRange(list);
            var actionList = ListPool<FunctionArg>.Get();
            // The actions are the arguments at parameter index 1, gathered into a second pooled
            // list.
            function.GetArgListByParamIndex(1, actionList);

            // Any FilterTerrainEffect value already present, such as one set by an outer call of
            // this function, is saved for restoring afterwards.
            bool contains = context.TryGetIntArg(ContextArgType.FilterTerrainEffect, out int saveInstanceID);

            foreach (var instanceID in tempList)
            {
                // Each ID is placed in the context as FilterTerrainEffect, which is how the
                // actions see the current instance. A false result from LoopAction ends the loop
                // early.
                context.SetIntArg(ContextArgType.FilterTerrainEffect, instanceID);
                if (!LoopAction(actionList, context))
                {
                    break;
                }
            }

            // Restoring the saved value, or removing the arg if there was none, leaves the context
            // as it was. Both pooled lists are then recycled.
            if (contains)
                context.SetIntArg(ContextArgType.FilterTerrainEffect, saveInstanceID);
            else
                context.RemoveIntArg(ContextArgType.FilterTerrainEffect);
            ListPool<int>.Recycle(tempList);
            ListPool<FunctionArg>.Recycle(actionList);
        }
        return null;
    }



    private FunctionReturnData GetOwnerOfTerrainEffect(CustomFunction function, Context context)
    {
        // A missing instance leaves ObjectValue as GetReturnData gave it. Otherwise ObjectValue is
        // the entity BattleManager finds for OwnerID.
        var returnData = GetReturnData();
        int instanceID = GetArgIntValue(function, 0, context);
        if(BattleManager.Instance.TryGetTerrainEffectInstance(instanceID, out var instance))
        {
            returnData.ObjectValue = BattleManager.Instance.GetEntityByID(instance.OwnerID);
        }
        return returnData;
    }

    private FunctionReturnData GetCellOfTerrainEffect(CustomFunction function, Context context)
    {
        var returnData = GetReturnData();

        int instanceID = GetArgIntValue(function, 0, context);
        if (BattleManager.Instance.TryGetTerrainEffectInstance(instanceID, out var instance))
        {
            returnData.IntValue = instance.CellID;
        }
        else
        {
            // A missing instance yields the fixed value 1024 instead of a cell read from an
            // instance.
            returnData.IntValue = 1024;
        }

        return returnData;
    }

    private FunctionReturnData HasTerrainEffectAtCell(CustomFunction function, Context context)
    {
        var returnData = GetReturnData();
        int cellID = GetArgIntValue(function, 0, context);
        bool expect = GetArgBoolValue(function, 1, context);

        // The result is true when the presence of an effect at the cell matches expect. With
        // expect false, an empty cell gives true.
        returnData.BoolValue = BattleManager.Instance.TryGetTerrainEffectIdByCellId(cellID, out var _) == expect;

        return returnData;
    }

    private FunctionReturnData GetTerrainEffectCustomValue(CustomFunction function, Context context)
    {
        var returnData = GetReturnData();
        int id = GetArgIntValue(function, 0, context);
        if (BattleManager.Instance.TryGetTerrainEffectInstance(id, out var instance))
        {
            string key = GetArgObjectValue<string>(function, 1, context);
            // The value is read with the current mod ID, so only values that the same mod wrote
            // through the SetTerrainEffectCustomValue functions are visible.
            returnData.IntValue = instance.GetCustomValue(context.CurModID, key);
        }
        return returnData;
    }

    private FunctionReturnData GetTriggeredCountOfTerrainEffect(CustomFunction function, Context context)
    {
        var returnData = GetReturnData();
        int id = GetArgIntValue(function, 0, context);
        if (BattleManager.Instance.TryGetTerrainEffectInstance(id, out var instance))
        {
            // A missing instance leaves IntValue as GetReturnData supplied it.
            returnData.IntValue = instance.TriggeredCount;
        }
        return returnData;
    }

    private FunctionReturnData CompareTerrainEffectTemplate(CustomFunction function, Context context)
    {
        var returnData = GetReturnData();

        // The template keys come from arguments 0 and 2, and the expected outcome from argument 1.
        var first = GetArgCompoundValue(function, 0, context);
        var second = GetArgCompoundValue(function, 2, context);
        bool expect = GetArgBoolValue(function, 1, context);

        // == is left-associative, so this is (first == second) == expect. For example, two
        // different keys with expect false give true.
        returnData.BoolValue = first == second == expect;

        return returnData;
    }
    #endregion
    #endregion
    #region 实体操作
    /// <summary>
    /// 执行取出操作
    /// </summary>
    private FunctionReturnData ExecuteTakeOut(CustomFunction function, Context context)
    {
        // The entity named by argument 0 is set as MapModel's InteractingEntity before the
        // container panel opens. An unknown name opens nothing.
        var returnData = function.GetArg(0).GetValue(context);
        MapEntityData entity = MapEntityModel.Instance.GetEntityData(returnData.ObjectValue as string);
        RecycleReturnData(returnData);
        if (null != entity)
        {
            MapModel.Instance.InteractingEntity = entity;
            UIManager.Instance.OpenUnique(PanelEnum.Container, false);
        }
        return null;
    }

    /// <summary>
    ///更新队友武学
    /// </summary>
    private FunctionReturnData UpdateEntityEquipedMartials(CustomFunction function, Context context)
    {
        string entityName = GetArgObjectValue<string>(function, 0, context);
        // The as cast turns unknown names and non-character entities into null, and the
        // null-conditional call then skips them.
        var entity = MapEntityModel.Instance.GetEntityData(entityName) as CharacterEntity;
        entity?.AutoEquipMartials();
        return null;
    }

    /// <summary>
    /// 设置强制显示实体开关
    /// </summary>
    private FunctionReturnData ForceShowEntity(CustomFunction function, Context context)
    {
        // The on/off flag is argument 0 and the entity name is argument 1. A missing entity is
        // skipped by the null-conditional call.
        FunctionReturnData returnDataOpen = function.GetArg(0).GetValue(context);
        bool isOpen = returnDataOpen.BoolValue;
        RecycleReturnData(returnDataOpen);

        FunctionReturnData returnDataName = function.GetArg(1).GetValue(context);
        MapEntityData entity = MapEntityModel.Instance.GetEntityData(returnDataName.StringValue);
        RecycleReturnData(returnDataName);
        entity?.ForceShow(isOpen);
        return null;
    }

    /// <summary>
    /// 取消强制显示实体开关
    /// </summary>
    private FunctionReturnData ForceShowEntityCancel(CustomFunction function, Context context)
    {
        FunctionReturnData returnDataName = function.GetArg(0).GetValue(context);
        MapEntityData entity = MapEntityModel.Instance.GetEntityData(returnDataName.StringValue);
        RecycleReturnData(returnDataName);
        // This clears the override set by ForceShowEntity; a missing entity is skipped.
        entity?.CancelForceShow();
        return null;
    }
    #endregion

    #region 减血

    //扣血
    private FunctionReturnData DoHPDamageToEntity(CustomFunction function, Context context)
    {
        // 1.获取施术人
        FunctionReturnData argAttacker = function.GetArg(0).GetValue(context);
        // The attacker may be null or not a BattleEntity. It is only passed through to
        // ReceiveDamage.
        BattleEntity attacker = argAttacker.ObjectValue as BattleEntity;
        RecycleReturnData(argAttacker);
        
        // 2.获取承术人
        FunctionReturnData arg = function.GetArg(1).GetValue(context);
        BattleEntity defender = arg.ObjectValue as BattleEntity;
        RecycleReturnData(arg);
        // The defender must be a BattleEntity with a character and still alive. Otherwise no
        // further arguments are read.
        if (defender?.Chr == null ||!defender.IsAlive)
            return null;

        // 3.伤害值
        arg = function.GetArg(2).GetValue(context);
        float value = arg.FloatValue;
        RecycleReturnData(arg);

        // 4.是否百分比
        arg = function.GetArg(3).GetValue(context);
        bool isPercent = arg.BoolValue;
        RecycleReturnData(arg);

        // 5.伤害类型
        arg = function.GetArg(4).GetValue(context);
        int damageType = arg.IntValue;
        RecycleReturnData(arg);

        // 6.伤势ID
        arg = function.GetArg(5).GetValue(context);
        string injuryID = arg.ObjectValue as string;
        RecycleReturnData(arg);
        if(string.IsNullOrEmpty(injuryID))
        {
            // An empty or non-string injury ID falls back to NeishangID from InjuryModel's game
            // data.
            injuryID = InjuryModel.Instance.mGameData.NeishangID;
        }

        // Values of zero or less do nothing. With isPercent set, the value is a percentage of the
        // defender's max HP, so 10 against 1000 max HP gives 100.
        if (value > 0)
        {
            if (isPercent)
            {
                value = defender.Chr.GetMaxValue(CharacterPropertyType.HP) * value * 0.01f;
            }
            // Each damage type is reduced by its matching defense. WaiGong uses Def and NeiGong
            // uses ForceDef, both through CalcDefDamageReduction. Poison loses 0.1% per
            // PoisonResist point, so resist 200 turns 100 into 80. Other types are applied
            // unreduced.
            switch ((BattleDamageType)damageType)
            {
                case BattleDamageType.WaiGong:
                    int def = defender.Chr.GetCurrentValue(CharacterPropertyType.Def);
                    float ratio = MartialSkillModel.Instance.CalcDefDamageReduction(def);
                    value *= 1f - ratio;
                    break;
                case BattleDamageType.NeiGong:
                    int forceDef = defender.Chr.GetCurrentValue(CharacterPropertyType.ForceDef);
                    float ratio2 = MartialSkillModel.Instance.CalcDefDamageReduction(forceDef);
                    value *= 1f - ratio2;
                    break;
                case BattleDamageType.Poison:
                    int resist = defender.Chr.GetCurrentValue(CharacterPropertyType.PoisonResist);
                    value *= 1f - resist * 0.001f;
                    break;
            }
            // Mathf.CeilToInt rounds any fraction up, so 80.2 becomes 81 and any positive value
            // deals at least 1. The damage is tagged with DamageSourceType.Trigger.
            defender.ReceiveDamage(attacker, Mathf.CeilToInt(value), (BattleDamageType)damageType, injuryID, DamageSourceType.Trigger);
        }
        return null;
    }
    //扣血 无施术人
    private FunctionReturnData DoHPDamageToEntityWithoutAttacker(CustomFunction function, Context context)
    {

        // 2.获取承术人
        FunctionReturnData arg = function.GetArg(0).GetValue(context);
        // The steps match DoHPDamageToEntity with every argument index shifted down by one and no
        // attacker argument.
        BattleEntity defender = arg.ObjectValue as BattleEntity;
        RecycleReturnData(arg);
        if (defender?.Chr == null || !defender.IsAlive)
            return null;

        // 3.伤害值
        arg = function.GetArg(1).GetValue(context);
        float value = arg.FloatValue;
        RecycleReturnData(arg);

        // 4.是否百分比
        arg = function.GetArg(2).GetValue(context);
        bool isPercent = arg.BoolValue;
        RecycleReturnData(arg);

        // 5.伤害类型
        arg = function.GetArg(3).GetValue(context);
        int damageType = arg.IntValue;
        RecycleReturnData(arg);

        // 6.伤势ID
        arg = function.GetArg(4).GetValue(context);
        string injuryID = arg.ObjectValue as string;
        RecycleReturnData(arg);
        if (string.IsNullOrEmpty(injuryID))
        {
            injuryID = InjuryModel.Instance.mGameData.NeishangID;
        }

        if (value > 0)
        {
            if (isPercent)
            {
                value = defender.Chr.GetMaxValue(CharacterPropertyType.HP) * value * 0.01f;
            }
            switch ((BattleDamageType)damageType)
            {
                case BattleDamageType.WaiGong:
                    int def = defender.Chr.GetCurrentValue(CharacterPropertyType.Def);
                    float ratio = MartialSkillModel.Instance.CalcDefDamageReduction(def);
                    value *= 1f - ratio;
                    break;
                case BattleDamageType.NeiGong:
                    int forceDef = defender.Chr.GetCurrentValue(CharacterPropertyType.ForceDef);
                    float ratio2 = MartialSkillModel.Instance.CalcDefDamageReduction(forceDef);
                    value *= 1f - ratio2;
                    break;
                case BattleDamageType.Poison:
                    int resist = defender.Chr.GetCurrentValue(CharacterPropertyType.PoisonResist);
                    value *= 1f - resist * 0.001f;
                    break;
            }
            // null is passed as the attacker, with the same Trigger source tag.
            defender.ReceiveDamage(null, Mathf.CeilToInt(value), (BattleDamageType)damageType, injuryID, DamageSourceType.Trigger);
        }
        return null;
    }
    #endregion

    #region 结束战斗

    private FunctionReturnData EndBattle(CustomFunction function, Context context)
    {
        // Argument 0 picks the forced result: true gives PlayerWin and false gives PlayerLose.
        bool bIsWin = GetArgBoolValue(function, 0, context);
        if(bIsWin)
        {
            BattleManager.Instance.ForceBattleOver(BattleResult.PlayerWin);

        }
        else
        {
            BattleManager.Instance.ForceBattleOver(BattleResult.PlayerLose);
        }
        return null;
    }
    #endregion

}
