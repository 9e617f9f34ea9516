/*
 * Defines the data behind terrain effects on battle grid cells and related battle records. A
 * TerrainEffectTemplate holds one Trigger per event, a team filter and a trigger limit, and its
 * name and description live in language data that BattleModel keeps per template ID. A
 * TerrainEffectInstance places a template on a cell for an owner. When an event reaches it, the
 * instance looks up its template, chooses the trigger for that event, checks the team filter and
 * runs the trigger through TriggerModel. It counts the runs that succeed and asks BattleManager to
 * remove it once the limit is reached. DelayedEffectSpawnData plays a native or editor effect
 * either on an entity or at a cell.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// 地格效果模板
/// </summary>
public class TerrainEffectTemplate
{
    /// <summary>
    /// 地格效果ID
    /// </summary>
    public CompoundKey ID;

    /// <summary>
    /// 分类
    /// </summary>
    public string Catalog;

    /// <summary>
    /// 允许通过触发器创建
    /// </summary>
    public bool AllowExternalCreation;

    /// <summary>
    /// 是否是原生的模型
    /// </summary>
    public bool IsNativeFX;

    /// <summary>
    /// 表现名
    /// </summary>
    public string VisualEffectName;

    /// <summary>
    /// 最大触发数量
    /// </summary>
    public int MaxTriggerCount;

    /// <summary>
    /// 作用于的队伍类型
    /// </summary>
    public BattleTeamFilter EffectedTeamType;

    /// <summary>
    /// 触发器
    /// </summary>
    public Dictionary<int, Trigger> TriggerMap;

    /// <summary>
    /// For each trigger, finds the child language entry keyed by the trigger's ID, or creates an
    /// empty one with Type 13, and passes it to that trigger. TriggerMap must not be null here,
    /// because a foreach over null throws.
    /// </summary>
    public void SetLanguageData(LanguageData languageData)
    {
        foreach (KeyValuePair<int, Trigger> item in TriggerMap)
        {
            LanguageData triggerLanguageData;
            if (!languageData.ChildMap.TryGetValue(item.Value.ID, out triggerLanguageData))
            {
                triggerLanguageData = new LanguageData()
                {
                    ID = item.Value.ID,
                    Type = 13,
                    Map = new Dictionary<string, string>()
                };
                // Storing the new entry in the parent's ChildMap keeps it, so later calls and
                // saves reuse the same object instead of building a fresh one.
                languageData.ChildMap[item.Value.ID] = triggerLanguageData;
            }
            item.Value.SetLanguageData(triggerLanguageData);
        }
    }

    public void SetName(string name)
    {
        // The name is not kept on the template. It is read from and written to the language data
        // that BattleModel returns for this ID, under the key "Name"; the description uses the
        // same entry under "Desc".
        LanguageData data = SingletonMonoBehaviour<BattleModel>.Instance.GetTerrainEffectLanguageData(ID);
        data.SetText("Name", name);
    }

    public string GetName()
    {
        LanguageData data = SingletonMonoBehaviour<BattleModel>.Instance.GetTerrainEffectLanguageData(ID);
        return data.GetText("Name");
    }

    public void SetDesc(string desc)
    {
        LanguageData data = SingletonMonoBehaviour<BattleModel>.Instance.GetTerrainEffectLanguageData(ID);
        data.SetText("Desc", desc);
    }

    public string GetDesc()
    {
        LanguageData data = SingletonMonoBehaviour<BattleModel>.Instance.GetTerrainEffectLanguageData(ID);
        return data.GetText("Desc");
    }

    /// <summary>
    /// 获取格式化后的描述
    /// </summary>
    public string GetFormatDesc(TerrainEffectInstance effectInstance)
    {
        string desc = GetDesc();
        // The raw description from GetDesc goes to the formatter together with this template and
        // the given instance.
        return TextFormater.FormatText(TextFormater.InputTextType.TerrainEffect, desc, this, effectInstance, null);
    }

    /// <summary>
    /// Only ValidateTriggers sets this flag, and it always reflects the result of the most recent
    /// validation.
    /// </summary>
    [NonSerializedProperty]
    public bool NeedFix { get; private set; }

    public bool ValidateTriggers()
    {
        // A missing or empty trigger map counts as valid and clears the flag.
        if (TriggerMap == null || TriggerMap.Count == 0)
        {
            NeedFix = false;
            return true;
        }

        // Checking stops at the first trigger that fails, so the triggers after it are not
        // validated on that call.
        foreach (var item in TriggerMap)
        {
            if (!item.Value.Validate())
            {
                NeedFix = true;
                return false;
            }
        }

        NeedFix = false;
        return true;
    }
}

/// <summary>
/// 地格效果实例(需要序列化)
/// </summary>
public class TerrainEffectInstance
{
    /// <summary>
    /// 实例ID
    /// </summary>
    public int ID;

    /// <summary>
    /// 基础数据ID
    /// </summary>
    public CompoundKey TemplateID;

    /// <summary>
    /// 施加对象ID
    /// </summary>
    public int OwnerID;

    /// <summary>
    /// 坐标
    /// </summary>
    public int CellID;

    /// <summary>
    /// 已经触发的次数
    /// </summary>
    public int TriggeredCount;

    /// <summary>
    /// 特效显示时长
    /// </summary>
    public int Duration;

    /// <summary>
    /// 生效到第几回合结束
    /// </summary>
    public int EndTurn;

    /// <summary>
    /// 存在时间受回合限制(目前用于施加在军师身上的地格效果而已)
    /// </summary>
    public bool IsTimeLimited;

    /// <summary>
    /// 原生的特效实例
    /// </summary>
    public GameObject NativeEffectObj;

    /// <summary>
    /// 编辑器资产的特效实例
    /// </summary>
    public EditableFXPlayer CustomEffectPlayer;

    /// <summary>
    /// 按Mod ID分类存储的自定义数值
    /// </summary>
    public Dictionary<ulong, Dictionary<string, float>> CustomValues;

    /// <summary>
    /// 地格效果触发事件
    /// </summary>
    public void TriggerEvent(TerrainEffectEvent effectEvent, BattleEntity entity, Context context)
    {
        TerrainEffectTemplate template;
        // If the template can no longer be found, the event is ignored and TriggeredCount does not
        // change.
        if (!SingletonMonoBehaviour<BattleModel>.Instance.TryGetTerrainEffectTemplate(TemplateID, out template))
        {
            return;
        }

        Trigger trigger;
        // TriggerMap is keyed by the event enum cast to int. An event with no trigger does nothing
        // and is not counted.
        if (template.TriggerMap == null || !template.TriggerMap.TryGetValue((int)effectEvent, out trigger))
        {
            return;
        }

        // The owner is looked up again on every event, and the affected entity's team is compared
        // with the owner's team. Enemy skips entities on the owner's team and Teammate skips all
        // others. Any other filter value has no case here, so it lets every entity through.
        BattleEntity owner = BattleManager.Instance.GetEntityByID(OwnerID);
        switch (template.EffectedTeamType)
        {
            case BattleTeamFilter.Enemy:
                if (entity.Team == owner.Team)
                    return;
                break;
            case BattleTeamFilter.Teammate:
                if (entity.Team != owner.Team)
                    return;
                break;
        }

        // Only a run that reports success is counted. For example, with MaxTriggerCount 3, the
        // third success makes TriggeredCount 3, which is at least 3, so the instance is removed. A
        // limit of 0 or less never removes it.
        if (SingletonMonoBehaviour<TriggerModel>.Instance.ExecuteIgnoreEvent(trigger, context))
        {
            TriggeredCount++;
            if (template.MaxTriggerCount > 0 && TriggeredCount >= template.MaxTriggerCount)
            {
                BattleManager.Instance.RemoveTerrainEffectInstanceById(ID);
            }
        }
    }

    /// <summary>
    /// 设置自定义数值
    /// </summary>
    public void SetCustomValue(ulong modId, string key, int value)
    {
        // The int value is widened to float, so both overloads write to the same per-mod store.
        SetCustomValue(modId, key, (float)value);
    }

    public void SetCustomValue(ulong modId, string key, float value)
    {
        // Null or empty keys are dropped without storing anything.
        if (string.IsNullOrEmpty(key))
            return;

        // Both dictionary levels are created only when first needed, so an instance with no custom
        // values keeps CustomValues null.
        if (CustomValues == null)
        {
            CustomValues = new Dictionary<ulong, Dictionary<string, float>>();
        }

        Dictionary<string, float> modValues;
        if (!CustomValues.TryGetValue(modId, out modValues))
        {
            modValues = new Dictionary<string, float>();
            CustomValues[modId] = modValues;
        }
        // Setting an existing key overwrites its earlier value.
        modValues[key] = value;
    }

    /// <summary>
    /// 获取自定义数值
    /// </summary>
    public int GetCustomValue(ulong modId, string key)
    {
        // Returns 0 for a null key, a missing mod or a missing key, so an unset value cannot be
        // told apart from a stored 0.
        if (string.IsNullOrEmpty(key))
            return 0;

        if (CustomValues == null)
            return 0;

        Dictionary<string, float> modValues;
        if (CustomValues.TryGetValue(modId, out modValues))
        {
            float value;
            if (modValues.TryGetValue(key, out value))
            {
                // The cast truncates toward zero: 2.9 becomes 2 and -2.9 becomes -2. Use
                // GetCustomFloatValue to read the exact value.
                return (int)value;
            }
        }
        return 0;
    }

    public float GetCustomFloatValue(ulong modId, string key)
    {
        if (string.IsNullOrEmpty(key))
            return 0f;

        if (CustomValues == null)
            return 0f;

        Dictionary<string, float> modValues;
        if (CustomValues.TryGetValue(modId, out modValues))
        {
            float value;
            if (modValues.TryGetValue(key, out value))
            {
                return value;
            }
        }
        return 0f;
    }
}

/// <summary>
/// 用于延后表现时使用的类
/// </summary>
public class DelayedEffectSpawnData
{

    /// <summary>
    /// This ID is passed as the first argument to whichever BattleManager play method Spawn calls.
    /// </summary>
    public int ID;

    public bool IsNativeEffect;

    public float Delay;

    public float Duration;

    public bool SpawnOnEntity;

    public int SpawnTargetID;

    public string EffectName;

    public BattleEffectPosition Position;

    /// <summary>
    /// 生成
    /// </summary>
    public void Spawn()
    {
        // Takes one of four paths: native or editor effect, each either following an entity or
        // fixed at a cell. Only the native calls receive Duration.
        if (IsNativeEffect)
        {
            if (SpawnOnEntity)
            {
                // 跟随角色 要求是存活
                BattleEntity entity = BattleManager.Instance.GetEntityByID(SpawnTargetID);
                // Both entity-following paths stop here when no entity with that ID is found.
                if (entity == null)
                    return;

                NativeFX nativeFX;
                EditableAssetsManager.GetNativeFX(EffectName, out nativeFX);
                BattleEntityView entityView = BattleManager.Instance.GetEntityViewByID(entity.ID);
                // The effect is attached to the entity view's AnimPlayer at the given Position, so
                // it moves with the entity.
                BattleManager.Instance.PlayNativeEffectOnEntityByTrigger(ID, entityView.AnimPlayer, nativeFX, Position, Duration);
            }
            else
            {
                // 不跟随角色 SpawnTargetID是坐标
                NativeFX nativeFX;
                EditableAssetsManager.GetNativeFX(EffectName, out nativeFX);
                BattleGridCell cell;
                // In the cell paths SpawnTargetID is a grid cell ID, and the effect is placed at
                // that cell's transform position.
                BattleManager.Instance.mGrid.TryGetCell(SpawnTargetID, out cell);
                BattleManager.Instance.PlayNativeEffectAtPointByTrigger(ID, nativeFX, cell.transform.position, Duration);
            }
        }
        else
        {
            if (SpawnOnEntity)
            {
                // 跟随角色 要求是存活
                BattleEntity entity = BattleManager.Instance.GetEntityByID(SpawnTargetID);
                if (entity == null)
                    return;

                FXData fx;
                EditableAssetsManager.GetFX(EffectName, out fx);
                BattleEntityView entityView = BattleManager.Instance.GetEntityViewByID(entity.ID);
                BattleManager.Instance.PlayCustomEffectOnEntityByTrigger(ID, entityView.AnimPlayer, fx, Position);
            }
            else
            {
                // 不跟随角色 SpawnTargetID是坐标
                FXData fx;
                EditableAssetsManager.GetFX(EffectName, out fx);
                BattleGridCell cell;
                BattleManager.Instance.mGrid.TryGetCell(SpawnTargetID, out cell);
                BattleManager.Instance.PlayCustomEffectAtPointByTrigger(ID, fx, cell.transform.position);
            }
        }
    }
}

/// <summary>
/// 阵法信息
/// </summary>
public class ZhenFaData
{
    /// <summary>
    /// 阵法ID
    /// </summary>
    public string ID;

    /// <summary>
    /// 队伍
    /// </summary>
    public int Team;

    /// <summary>
    /// 武将ID列表
    /// </summary>
    public List<int> EntityIDList;

    /// <summary>
    /// 阵法更新标记，每回合开始时设为检测、激活和失效修改阵法效果后清空
    /// </summary>
    public bool UpdateMark;

}

/// <summary>
/// 幻象信息
/// </summary>
public class MirrorImageData
{
    /// <summary>
    /// 操控者id
    /// </summary>
    public int TargetID;

    /// <summary>
    /// 复制操控者知识
    /// </summary>
    public bool CopyKnowledge;

    /// <summary>
    /// 标记（是否连同装备）
    /// </summary>
    public int EquipFlag;

    /// <summary>
    /// 自动创建空位活动
    /// </summary>
    public bool AutoSet;

}
