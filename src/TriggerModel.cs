using Custom;
using Custom.Distribution;
using LitJson;
using System;
using System.Collections.Generic;
using System.Linq;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// 触发器模型。
/// </summary>
/// <remarks>
/// 负责管理触发器及触发器相关功能。
/// </remarks>
public class TriggerModel : ModelBase<TriggerModel>, IModel
{
    /// <summary>
    /// Prefix of every data key used here: the packed file is TriggerPath + "Triggers", one trigger
    /// loads from TriggerPath + ID + "/" + ID, and GetModFileCount lists mod directories under it.
    /// SaveTrigger writes the literal "Trigger/" instead, so the two agree only while this field
    /// keeps its default.
    /// </summary>
    public string TriggerPath = "Trigger/";

    private ILogService mLogService;

    /// <summary>
    /// Built-in game data. Its VariableMap seeds VariableInfoMap, and its
    /// TriggerVariableTypeInfoMap decides which field of a variable the get and set methods use.
    /// </summary>
    public TriggerGameData mGameData;
    /// <summary>
    /// Per-save state, replaced on each LoadUserData and set to null by UnloadUserData; many
    /// methods below dereference it without a null check, so they need loaded user data.
    /// </summary>
    public TriggerUserData mUserData;

    /// <summary>
    /// MOD数据
    /// Key:MOD 的 ID
    /// Value:对应的MOD数据
    /// </summary>
    public Dictionary<ulong, TriggerModGameData> ModGameDataMap;

    /// <summary>
    /// 变量类型信息映射表。
    /// Key：变量id，Value：变量类型信息
    /// </summary>
    public Dictionary<string, TriggerVariableInfo> VariableInfoMap;

    /// <summary>
    /// 将数据包（内置数据以及所有数据包）里读到的触发器数据按照触发器ID作为Key保存在这个map中。
    /// Key：触发器ID，Value：触发器对象。
    /// </summary>
    private Dictionary<string, Trigger> mTriggerMap;

    /// <summary>
    /// 动态触发器对事件的注册数据。
    /// Key: TriggerEventKey
    /// Value: 由 动态触发器在用户数据中的ID 与 对应的 EventKeys 的下标 所组成的Map。
    /// </summary>
    private Dictionary<TriggerEventKey, List<(int, int)>> m_RegisteredDynamicTriggers;

    /// <summary>
    /// 触发器对事件的注册数据。
    /// Key: TriggerEventKey
    /// Value: 由 触发器ID  与 对应的 EventKeys 的下标 所组成的Map。
    /// </summary>
    private Dictionary<TriggerEventKey, List<(string, int)>> m_RegisteredTriggers;

    /// <summary>
    /// 触发器所对应的 TriggerEventKey。
    /// </summary>
    private Dictionary<string, List<TriggerEventKey>> m_TriggerEventKeys;

    /// <summary>
    /// TriggerEvent 评估数据缓存。
    /// </summary>
    private Dictionary<(string,int), EventCacheData> m_TriggerEventCacheMap;

    /// <summary>
    /// 各个 CustomFunctionType 的 TriggerEvent 评估函数。
    /// Key: CustomFunctionType
    /// Value: TriggerEvent评估函数
    /// </summary>
    private Dictionary<int, Func<EventCacheData, bool>> m_EventEvaluationMap;

    /// <summary>
    /// 各个 CustomFunctionType 对应的 TriggerEvent 注册数据生成函数。
    /// Key: CustomFunctionType
    /// Value: TriggerEvent注册数据生成函数
    /// </summary>
    private Dictionary<int, Func<CustomFunction, Context, EventCacheData>> m_EventRegistrationMap;

    /// <summary>
    /// Scratch buffer of three slots reused by TryGenerateRegisterEventKey and cleared at the start
    /// of each call; its three values become the key's parameters, so a registered event can carry
    /// at most three packed values.
    /// </summary>
    private int[] m_TempParams = new int[3];

    /// <summary>
    /// 待切换的触发器。
    /// Key：触发器ID，Value：开关切换的累计值。
    /// </summary>
    private Dictionary<string, int> SwitchedTriggerMap = new Dictionary<string, int>();

    /// <summary>
    /// 缓存值map。
    /// 一般临时性地计算并保存简单值。
    /// </summary>
    private Dictionary<string, System.Object> GlobalCacheMap = new Dictionary<string, System.Object>();


    /// <summary>
    /// Creates the empty lookup maps and subscribes to mod unloading and quarter ticks. The event
    /// evaluation and registration maps are not created here but in InitCustomFunctions.
    /// </summary>
    void IModel.InitModel(ILogService logService)
    {
        mLogService = logService;

        mName = "Trigger";

        mTriggerMap = new Dictionary<string, Trigger>();
        m_RegisteredTriggers = new Dictionary<TriggerEventKey, List<(string, int)>>();
        m_RegisteredDynamicTriggers = new Dictionary<TriggerEventKey, List<(int, int)>>();
        m_TriggerEventKeys = new Dictionary<string, List<TriggerEventKey>>();
        m_TriggerEventCacheMap = new Dictionary<(string,int), EventCacheData>();

        ModGameDataMap = new Dictionary<ulong, TriggerModGameData>();

        VariableInfoMap = new Dictionary<string, TriggerVariableInfo>();

        // The unload handler receives a mod ID; 0 is taken as every mod at once.
        EventDispatcher.AddListener<ulong>("UnloadModGameData", UnloadModGameData);
        EventDispatcher.AddListener("Time.UpdateQuarter", OnQuarterChanged);
    }

    /// <summary>
    /// Copies the built-in variable infos into VariableInfoMap with the indexer, so a later write
    /// with the same variable ID (for example from LoadModGameData) replaces the earlier entry
    /// instead of throwing.
    /// </summary>
    void IModel.LoadGameData()
    {
        // On failure the error is logged, mGameData keeps whatever TryGetGameData left in it, and
        // VariableInfoMap gets no built-in entries.
        if (!GlobalManager.Instance.TryGetGameData(GameDataType.Trigger, out mGameData))
        {
            mLogService.LogError($"{mName}Model 游戏数据加载失败");
            return;
        }

        foreach (var item in mGameData.VariableMap)
        {
            VariableInfoMap[item.Key] = item.Value;
        }
    }

    void IModel.LoadInfo()
    {
        LoadAllInfoFromApplicationPath();
    }

    /// <summary>
    /// Replaces mTriggerMap with the packed map as a whole, so anything stored in the map before
    /// this call is dropped, not merged.
    /// </summary>
    private void LoadAllInfoFromApplicationPath()
    {
        var packData = DataManager.Instance.Load<BuildPackData<Trigger>>(TriggerPath + "Triggers", DataType.Game);
        if (packData == null)
        {
            mLogService.LogError($"{mName}读取游戏数据失败。");
            return;
        }

        mTriggerMap = packData.DataMap;

        // 文本
        foreach (var item in mTriggerMap)
        {
            if (packData.TextMap.TryGetValue(item.Key, out var langData))
            {
                // Each trigger's text is tagged with type 13, the same value CreateTrigger,
                // LoadTriggerByID and SaveTrigger use for trigger text. A trigger with no entry in
                // TextMap keeps whatever text data it came with.
                langData.Type = 13;
                item.Value.SetLanguageData(langData);
            }
        }

        // The text now lives on each trigger, so the pack's own copy is released; PackGameData
        // rebuilds TextMap from GetLanguageData when it writes the pack again.
        packData.TextMap = null;
    }

    void IModel.AfterLoadGameData()
    {

    }

    /// <summary>
    /// Inverse of LoadAllInfoFromApplicationPath: writes every trigger currently in mTriggerMap,
    /// mod triggers included, into one pack, with each trigger's text collected into TextMap under
    /// the same key.
    /// </summary>
    public override void PackGameData()
    {
        var packData = new BuildPackData<Trigger>();
        packData.DataMap = mTriggerMap;
        packData.TextMap = new Dictionary<string, LanguageData>();
        //加文本
        foreach (var item in mTriggerMap)
        {
            // Add would throw on a duplicate key, but the keys come straight from mTriggerMap, so
            // each one appears once.
            packData.TextMap.Add(item.Key, item.Value.GetLanguageData());
        }
        JsonMapper.ToJson(GlobalManager.Instance.GetPackGameDataDir("Trigger"), packData, true, false);
    }

    /// <summary>
    /// Loads a mod's variable infos and then its triggers. The trigger IDs come from
    /// modInfo.GetModPaths(mName), the same list GetModFileCount clears and passes to GetAllDirName
    /// for the directories under TriggerPath; each entry is loaded as a trigger ID.
    /// </summary>
    public void LoadModGameData(ModInfo modInfo)
    {
        ulong modID = modInfo.Id;
        var dataType = modInfo.IsLocal ? DataType.ModProject : DataType.Mod;
        var gameData = DataManager.Instance.Load<TriggerModGameData>(mName, dataType, modID: modID);
        // A mod without a saved variable file still gets an empty entry, so ModGameDataMap has
        // data for it and SaveInfo can later write it.
        if (gameData == null)
        {
            gameData = new TriggerModGameData();
        }

        ModGameDataMap[modID] = gameData;

        foreach (var item in gameData.VariableMap)
        {
            // Mod variables go into the same VariableInfoMap as built-in ones; an ID that is
            // already present is overwritten by this mod's definition.
            VariableInfoMap[item.Key] = item.Value;
        }

        var pathList = modInfo.GetModPaths(mName);
        for (int j = 0; j < pathList.Count; j++)
        {
            string triggerID = pathList[j];
            // A trigger whose stored ModID differs from this mod's ID is rejected by
            // LoadTriggerByID and never reaches the map.
            LoadTriggerByID(triggerID, modInfo);
        }
    }

    /// <summary>
    /// Returns how many trigger directories the mod has under TriggerPath. The list it clears and
    /// hands to GetAllDirName is the mod's path list, which LoadModGameData then reads as trigger
    /// IDs.
    /// </summary>
    int IModel.GetModFileCount(ModInfo modInfo)
    {
        var (dataType, modID) = ModManager.GetDataTypeAndModID(modInfo);
        var pathList = modInfo.GetModPaths(mName);
        pathList.Clear();
        DataManager.Instance.GetAllDirName(ref pathList, TriggerPath, dataType, modID:modID);

        return pathList.Count;
    }

    /// <summary>
    /// Removes mod triggers from the map: only those whose ModID is above 0 are candidates, so
    /// built-in triggers with ModID 0 always stay. With modID 0 every mod trigger goes; otherwise
    /// only the ones of that mod. Example: triggers with ModID 0, 5 and 7 and modID 0 remove the 5
    /// and 7 entries; modID 5 removes only the 5 entry.
    /// </summary>
    private void UnloadModGameData(ulong modID)
    {
        using (ListPool<string>.Block(out var removeKeyList))
        {
            //删除Trigger表中所有相关数据
            foreach (var item in mTriggerMap)
            {
                var trigger = item.Value;
                if (trigger.ModID > 0 && (modID == 0 || modID == trigger.ModID))
                {
                    //内置数据过滤
                    removeKeyList.Add(trigger.ID);
                }
            }
            // Keys are collected first and removed afterwards because a Dictionary cannot be
            // changed while it is being enumerated.
            for (int j = 0; j < removeKeyList.Count; j++)
            {
                string key = removeKeyList[j];
                mTriggerMap.Remove(key);
            }
        }

        // Mod data follows the same rule: 0 clears every mod's entry, any other ID removes just
        // that mod.
        if (modID == 0)
        {
            ModGameDataMap.Clear();
        }
        else
        {
            ModGameDataMap.Remove(modID);
        }
    }

    void IModel.LoadUserData(string path, List<ulong> srcModList, List<ulong> newModList)
    {
        // The object cache is emptied before every load, so cached objects do not carry over from
        // one save to another.
        GlobalCacheMap.Clear();

        // A null path starts a fresh save with empty user data. Otherwise the save is loaded, and
        // a failed load leaves mUserData null and raises GlobalManager.VerificationFailed.
        if (path != null)
        {
            mUserData = DataManager.Instance.Load<TriggerUserData>(mName, DataType.User, path);
            if (mUserData == null)
            {
                GlobalManager.VerificationFailed = true;
            }
        }
        else
        {
            mUserData = new TriggerUserData();
        }
    }

    void IModel.UnloadUserData()
    {
        mUserData = null;
    }

    /// <summary>
    /// Rebuilds all event registrations from the newly loaded user data. Static registrations and
    /// their caches are cleared, then every trigger that is not Ignore is registered when its
    /// switch is on, taking the saved switch or, if none is saved, the trigger's own Enable
    /// default. Switch entries for unknown trigger IDs are dropped, and dynamic triggers whose base
    /// trigger no longer exists are deleted.
    /// </summary>
    void IModel.AfterLoadUserData()
    {
        m_RegisteredTriggers.Clear();
        m_RegisteredDynamicTriggers.Clear();
        m_TriggerEventCacheMap.Clear();
        // Per-trigger key lists are emptied but kept, so the RegisterEvent calls below reuse the
        // same list objects.
        foreach (var kvp in m_TriggerEventKeys)
        {
            kvp.Value.Clear();
        }

        // map starts with every saved switch key; each existing trigger removes its own key, so
        // what is left at the end are switches for trigger IDs that no longer exist. Example:
        // saved switches {A, B} and triggers {A, C} leave B, which is then removed from
        // TriggerSwitchMap.
        using (DictionaryPool<string, bool>.Block(out var map))
        {
            foreach (var kvp in mUserData.TriggerSwitchMap)
            {
                map[kvp.Key] = true;
            }

            foreach (var item in mTriggerMap)
            {
                map.Remove(item.Key);
                if (!item.Value.Ignore)
                {
                    // Only an enabled default is written into the switch map; a trigger that is
                    // off by default gets no entry, and IsTriggerEnabled reads a missing entry as
                    // false anyway.
                    if (!mUserData.TriggerSwitchMap.TryGetValue(item.Key, out var enable))
                    {
                        enable = item.Value.Enable;
                        if (enable)
                        {
                            mUserData.TriggerSwitchMap[item.Key] = true;
                        }
                    }
                    if (enable)
                    {
                        RegisterEvent(item.Value);
                    }
                }
            }

            foreach (var item in map)
            {
                mUserData.TriggerSwitchMap.Remove(item.Key);
            }
        }

        // Dynamic triggers pointing at a deleted trigger are collected first and removed after the
        // loop, because DynamicTriggerMap is being enumerated.
        using (ListPool<int>.Block(out var unregeisteredDynamicTriggerIDList))
        {
            foreach (var kvp in mUserData.DynamicTriggerMap)
            {
                var dynamicTigger = kvp.Value;
                var trigger = GetTrigger(dynamicTigger.TriggerID);
                if (trigger == null)
                {
                    unregeisteredDynamicTriggerIDList.Add(kvp.Key);
                    continue;
                }

                // A surviving dynamic trigger is indexed again from its stored EventKeys; its
                // events are not re-evaluated, so the keys stay as they were when it was created.
                LoadDynamicTrigger(dynamicTigger);
            }

            foreach (var id in unregeisteredDynamicTriggerIDList)
            {
                mUserData.DynamicTriggerMap.Remove(id);
            }
        }
    }

    /// <summary>
    /// Writes every trigger that belongs to modID to its own file, then the mod's variable data, or
    /// the built-in trigger game data when modID is 0.
    /// </summary>
    void IModel.SaveMod(ulong modID)
    {
        SaveByEditor(modID);
        SaveInfo(modID);
    }

    /// <summary>
    /// 缓存自定义方法所需数据。
    /// </summary>
    public void InitCustomFunctions()
    {
        //初始化函数评估Map
        m_EventEvaluationMap = new Dictionary<int, Func<EventCacheData, bool>>();
        // For every function config whose return type is TriggerEvent, looks up a non-public
        // instance method of this class named after the function for evaluation, and one named
        // function + "Registration" for building cache data; TimeEvent with TimeEventRegistration
        // and ElapsedTimeEvent with ElapsedTimeEventRegistration below are such pairs.
        m_EventRegistrationMap = new Dictionary<int, Func<CustomFunction, Context, EventCacheData>>();

        var type = typeof(TriggerModel);
        var funcNames = SingletonMonoBehaviour<FunctionModel>.Instance.GetFuncListByReturnType("TriggerEvent");
        for (int i = 0; i < funcNames.Count; i++)
        {
            string funcName = funcNames[i];
            var funcConfig = SingletonMonoBehaviour<FunctionModel>.Instance.GetFunctionConfig(funcName);
            if (funcConfig == null)
                continue;

            if (funcConfig.UseCustomEventEvaluation)
            {
                var method = type.GetMethod(funcName, System.Reflection.BindingFlags.Instance | System.Reflection.BindingFlags.NonPublic);
                // The map key is the CustomFunctionType parsed from the same name, so the config
                // name, the method name and the enum member name all have to match for a lookup to
                // succeed later.
                Enum.TryParse(funcName, out CustomFunctionType funcType);
                if (method != null)
                {
                    // The delegate is bound to TriggerModel.Instance, not to the object running
                    // this loop, and the method's signature must be exactly (EventCacheData)
                    // returning bool or CreateDelegate throws.
                    m_EventEvaluationMap.Add((int)funcType, (Func<EventCacheData, bool>)Delegate.CreateDelegate(typeof(Func<EventCacheData, bool>), TriggerModel.Instance, method));
                }
            }
            if (funcConfig.UseCustomEventRegistration)
            {
                var method = type.GetMethod(funcName + "Registration", System.Reflection.BindingFlags.Instance | System.Reflection.BindingFlags.NonPublic);
                Enum.TryParse(funcName, out CustomFunctionType funcType);
                if (method != null)
                {
                    // Registration methods must take (CustomFunction, Context) and return
                    // EventCacheData; TryGenerateEventCache calls them while a trigger or dynamic
                    // trigger is being registered.
                    m_EventRegistrationMap.Add((int)funcType, (Func<CustomFunction, Context, EventCacheData>)Delegate.CreateDelegate(typeof(Func<CustomFunction, Context, EventCacheData>), TriggerModel.Instance, method));
                }
            }
        }
    }

    /// <summary>
    /// Stores any object under a string key until the next LoadUserData; null or empty keys are
    /// ignored and a repeated key overwrites the previous object.
    /// </summary>
    public void CacheObj(string key, System.Object obj)
    {
        if (string.IsNullOrEmpty(key))
        {
            return;
        }

        GlobalCacheMap[key] = obj;
    }

    /// <summary>
    /// Returns null for an empty key, for a key that was never stored, and for a key whose stored
    /// object is null; the three cases cannot be told apart.
    /// </summary>
    public System.Object GetCacheObj(string key)
    {
        if (string.IsNullOrEmpty(key))
        {
            return null;
        }

        GlobalCacheMap.TryGetValue(key, out System.Object obj);
        return obj;
    }

    /// <summary>
    /// Only a null key is rejected here; an empty key just finds nothing, because CacheObj never
    /// stores one.
    /// </summary>
    public void RemoveCacheObj(string key)
    {
        if (key == null)
        {
            return;
        }

        GlobalCacheMap.Remove(key);
    }

    /// <summary>
    /// Saves the whole user data object under the model name set in InitModel.
    /// </summary>
    void IModel.SaveGame(string path)
    {
        DataManager.Instance.Save(mName, mUserData, DataType.User, path);
    }

    /// <summary>
    /// Creates the outer map and the per-character map on demand; setting the same flag again
    /// overwrites its value, and a value of 0 is stored like any other.
    /// </summary>
    public void SetCharacterFlag(int chrID, string flag, int value)
    {
        if (string.IsNullOrEmpty(flag))
        {
            return;
        }
        if (mUserData.CharacterFlagValueMap == null)
        {
            mUserData.CharacterFlagValueMap = new Dictionary<int, Dictionary<string, int>>();
        }

        if (!mUserData.CharacterFlagValueMap.TryGetValue(chrID, out var flagMap))
        {
            flagMap = new Dictionary<string, int>();
            mUserData.CharacterFlagValueMap[chrID] = flagMap;
        }

        flagMap[flag] = value;
    }

    /// <summary>
    /// Removes one flag and drops the character's inner map once its last flag is gone, so this
    /// method never leaves an empty map behind.
    /// </summary>
    public void RemoveCharacterFlag(int chrID, string flag)
    {
        if (string.IsNullOrEmpty(flag))
        {
            return;
        }

        if (mUserData.CharacterFlagValueMap == null)
        {
            return;
        }

        if (!mUserData.CharacterFlagValueMap.TryGetValue(chrID, out var flagMap))
        {
            return;
        }

        flagMap.Remove(flag);

        if (flagMap.Count == 0)
        {
            mUserData.CharacterFlagValueMap.Remove(chrID);
        }
    }

    /// <summary>
    /// A missing map, an unknown character, an empty flag and an absent flag all read as 0, so a
    /// flag stored with value 0 looks the same as one that was never set.
    /// </summary>
    public int GetCharacterFlagValue(int chrID, string flag)
    {
        if (mUserData.CharacterFlagValueMap == null)
        {
            return 0;
        }
        if (!mUserData.CharacterFlagValueMap.TryGetValue(chrID, out var flagMap))
        {
            return 0;
        }

        if (string.IsNullOrEmpty(flag))
        {
            return 0;
        }

        flagMap.TryGetValue(flag, out int value);
        return value;
    }


    /// <summary>
    /// Same layout as the character flags but keyed by an entity's string ID; both the entity ID
    /// and the flag must be non-empty or nothing is stored.
    /// </summary>
    public void SetEntityCustomValue(string entityID, string flag, int value)
    {
        if (string.IsNullOrEmpty(flag) || string.IsNullOrEmpty(entityID))
        {
            return;
        }
        if (mUserData.EntityCustomValueMap == null)
        {
            mUserData.EntityCustomValueMap = new Dictionary<string, Dictionary<string, int>>();
        }

        if (!mUserData.EntityCustomValueMap.TryGetValue(entityID, out var flagMap))
        {
            flagMap = new Dictionary<string, int>();
            mUserData.EntityCustomValueMap[entityID] = flagMap;
        }

        flagMap[flag] = value;
    }

    /// <summary>
    /// Removes one value and drops the entity's inner map when it becomes empty.
    /// </summary>
    public void RemoveEntityCustomValue(string entityID, string flag)
    {
        if (string.IsNullOrEmpty(entityID) || string.IsNullOrEmpty(flag))
        {
            return;
        }

        if (mUserData.EntityCustomValueMap == null)
        {
            return;
        }

        if (!mUserData.EntityCustomValueMap.TryGetValue(entityID, out var flagMap))
        {
            return;
        }

        flagMap.Remove(flag);

        if (flagMap.Count == 0)
        {
            mUserData.EntityCustomValueMap.Remove(entityID);
        }
    }

    /// <summary>
    /// Missing data at any level reads as 0, as with GetCharacterFlagValue.
    /// </summary>
    public int GetEntityCustomValue(string entityID, string flag)
    {
        if (string.IsNullOrEmpty(entityID) || string.IsNullOrEmpty(flag))
        {
            return 0;
        }

        if (mUserData.EntityCustomValueMap == null)
        {
            return 0;
        }

        if (!mUserData.EntityCustomValueMap.TryGetValue(entityID, out var flagMap))
        {
            return 0;
        }

        flagMap.TryGetValue(flag, out int value);
        return value;
    }

    /// <summary>
    /// Removes every custom value of one entity in a single step, leaving its flags in
    /// EntityFlagMap untouched.
    /// </summary>
    public void RemoveEntityCustomValues(string entityID)
    {
        if (string.IsNullOrEmpty(entityID))
        {
            return;
        }

        if (mUserData.EntityCustomValueMap == null)
        {
            return;
        }

        mUserData.EntityCustomValueMap.Remove(entityID);
    }

    /// <summary>
    /// Entity flags are stored as key presence; the bool is always true and CheckEntityFlag tests
    /// only ContainsKey, so there is no way to store a false flag.
    /// </summary>
    public void SetEntityFlag(string entityID, string flag)
    {
        if (string.IsNullOrEmpty(flag) || string.IsNullOrEmpty(entityID))
        {
            return;
        }
        if (mUserData.EntityFlagMap == null)
        {
            mUserData.EntityFlagMap = new Dictionary<string, Dictionary<string, bool>>();
        }

        if (!mUserData.EntityFlagMap.TryGetValue(entityID, out var flagMap))
        {
            flagMap = new Dictionary<string, bool>();
            mUserData.EntityFlagMap[entityID] = flagMap;
        }

        flagMap[flag] = true;
    }

    /// <summary>
    /// Removes every flag of one entity at once; its custom values are kept.
    /// </summary>
    public void RemoveEntityFlags(string entityID)
    {
        if (string.IsNullOrEmpty(entityID))
        {
            return;
        }

        if (mUserData.EntityFlagMap == null)
        {
            return;
        }

        mUserData.EntityFlagMap.Remove(entityID);
    }

    /// <summary>
    /// Removes one flag and drops the entity's inner map when its last flag goes.
    /// </summary>
    public void RemoveEntityFlag(string entityID, string flag)
    {
        if (string.IsNullOrEmpty(entityID) || string.IsNullOrEmpty(flag))
        {
            return;
        }

        if (mUserData.EntityFlagMap == null)
        {
            return;
        }

        if (!mUserData.EntityFlagMap.TryGetValue(entityID, out var flagMap))
        {
            return;
        }

        flagMap.Remove(flag);

        if (flagMap.Count == 0)
        {
            mUserData.EntityFlagMap.Remove(entityID);
        }
    }

    /// <summary>
    /// True only when both IDs are non-empty and the flag key exists for that entity.
    /// </summary>
    public bool CheckEntityFlag(string entityID, string flag)
    {
        if (mUserData.EntityFlagMap == null)
        {
            return false;
        }

        if (string.IsNullOrEmpty(flag) || string.IsNullOrEmpty(entityID))
        {
            return false;
        }

        if (!mUserData.EntityFlagMap.TryGetValue(entityID, out var flagMap))
        {
            return false;
        }

        return flagMap.ContainsKey(flag);
    }

    /// <summary>
    /// Stores the absolute quarter at which the flag expires rather than the remaining count.
    /// Example: set at quarter 100 with countdown 4, the entry holds 104; setting the same flag
    /// again restarts it from the current quarter.
    /// </summary>
    public void SetCountdownFlag(string flag, int countdown)
    {
        if (string.IsNullOrEmpty(flag))
        {
            return;
        }
        if (mUserData.CountdownFlagMap == null)
        {
            mUserData.CountdownFlagMap = new Dictionary<string, int>();
        }
        mUserData.CountdownFlagMap[flag] = TimeModel.Instance.TotalQuarters + countdown;
    }

    public void RemoveCountdownFlag(string flag)
    {
        if (string.IsNullOrEmpty(flag))
        {
            return;
        }

        mUserData.CountdownFlagMap?.Remove(flag);
    }

    /// <summary>
    /// Tests presence only; an entry whose expiry quarter has arrived still counts until
    /// OnQuarterChanged removes it.
    /// </summary>
    public bool HasCountdownFlag(string flag)
    {
        if (string.IsNullOrEmpty(flag))
        {
            return false;
        }
        if (mUserData.CountdownFlagMap == null)
        {
            return false;
        }
        return mUserData.CountdownFlagMap.ContainsKey(flag);
    }


    /// <summary>
    /// Returns the quarters left. Example: expiry 104 read at quarter 101 gives 3; at quarter 104
    /// or later it gives 0 even if the entry has not been removed yet.
    /// </summary>
    public int GetCountdownValue(string flag)
    {
        if (string.IsNullOrEmpty(flag))
        {
            return 0;
        }
        if (mUserData.CountdownFlagMap == null)
        {
            return 0;
        }
        if (mUserData.CountdownFlagMap.TryGetValue(flag, out var v) && v > TimeModel.Instance.TotalQuarters)
        {
            v -= TimeModel.Instance.TotalQuarters;
            return v;
        }
        return 0;
    }

    /// <summary>
    /// Runs on each "Time.UpdateQuarter" event: first drops expired countdown flags, then fires
    /// delayed triggers whose quarter has come, and finally applies the switch changes those
    /// produced.
    /// </summary>
    private void OnQuarterChanged()
    {
        if (mUserData.CountdownFlagMap != null)
        {
            // Keys are copied to a pooled list so entries can be removed without changing the
            // dictionary during enumeration. A flag expires when its stored quarter is at or below
            // TotalQuarters: an entry holding 104 goes at quarter 104.
            using (ListPool<string>.Block(out var removeKeyList))
            {
                foreach (var item in mUserData.CountdownFlagMap)
                {
                    removeKeyList.Add(item.Key);
                }
                foreach (var key in removeKeyList)
                {
                    if (mUserData.CountdownFlagMap[key] <= TimeModel.Instance.TotalQuarters)
                    {
                        mUserData.CountdownFlagMap.Remove(key);
                    }
                }
            }
        }


        if (mUserData.DelayTriggers != null)
        {
            // Walking backwards lets RemoveAt(i) drop a fired entry without shifting the entries
            // still to visit; entries appended by actions run here land after index i and wait for
            // the next quarter.
            for (int i = mUserData.DelayTriggers.Count - 1; i >= 0; i--)
            {
                var delayTrigger = mUserData.DelayTriggers[i];
                // A delay fires once TotalQuarters reaches its QuarterTime; later entries are
                // skipped and stay for a following quarter.
                if (delayTrigger.QuarterTime > TimeModel.Instance.TotalQuarters)
                {
                    continue;
                }

                // Type 0 runs the trigger's conditions and actions directly, with no event
                // matching; any other type only changes the trigger's switch, and does so
                // deferred, so the registration changes in CheckTriggerSwitch below.
                if (delayTrigger.Type == 0)
                {
                    var context = ContextModel.Instance.GetContext();
                    context.TriggerByEvent = true;
                    ExecuteIgnoreEvent(delayTrigger.TriggerID, false, context);
                    // The context comes from ContextModel's pool and is returned once the actions
                    // have run.
                    ContextModel.Instance.Recycle(context);
                }
                else
                {
                    SetTriggerState(delayTrigger.TriggerID, delayTrigger.SetEnabled, false);
                }

                mUserData.DelayTriggers.RemoveAt(i);
            }

            // Applies the net switch changes from deferred entries and from actions run above,
            // after every due entry has been handled; it sits inside the DelayTriggers check, so
            // it runs only when that list exists.
            CheckTriggerSwitch();
        }
    }

    /// <summary>
    /// 添加延时
    /// </summary>
    /// <param name="type">添加延时的类型，0为触发器，1为开关触发器</param>
    /// <param name="delay">延时时间，以季度为单位</param>
    /// <param name="triggerID">触发器ID</param>
    /// <param name="enableFlag">开关触发器类型：开启/关闭</param>
    public DelayTrigger AddDelayTrigger(int type, int delay, string triggerID, bool enableFlag)
    {
        // Creates the list on first use. IDs come from NextDelayTriggerID, which is stored in the
        // user data and increases with each call, so IDs keep rising across saves. QuarterTime is
        // absolute: delay 3 added at quarter 50 fires at quarter 53.
        if (mUserData.DelayTriggers == null)
        {
            mUserData.DelayTriggers = new List<DelayTrigger>();
        }
        var trigger = new DelayTrigger()
        {
            Type = type,
            ID = mUserData.NextDelayTriggerID++,
            QuarterTime = delay + TimeModel.Instance.TotalQuarters,
            TriggerID = triggerID,
            SetEnabled = enableFlag,
        };
        mUserData.DelayTriggers.Add(trigger);
        return trigger;
    }

    public void RemoveDelayTrigger(int id)
    {
        // IDs of 0 or below are ignored; otherwise the first type-0 entry with this ID is removed
        // and the search stops, and switch-type entries are left alone.
        if (id <= 0)
        {
            return;
        }
        if (mUserData.DelayTriggers != null)
        {
            for (int i = 0; i < mUserData.DelayTriggers.Count; i++)
            {
                var trigger = mUserData.DelayTriggers[i];
                if (trigger.Type == 0 && trigger.ID == id)
                {
                    mUserData.DelayTriggers.RemoveAt(i);
                    return;
                }
            }
        }
    }

    /// <summary>
    /// 通过触发器ID判断触发器是否存在。
    /// </summary>
    /// <param name="triggerID">触发器的ID。</param>
    /// <returns>触发器是否存在。</returns>
    public bool IsTriggerExist(string triggerID)
    {
        // False for an empty ID or an ID not in the map; loaded user data is not needed.
        if (string.IsNullOrEmpty(triggerID))
        {
            return false;
        }

        return mTriggerMap.ContainsKey(triggerID);
    }

    /// <summary>
    /// 通过触发器ID获取触发器
    /// </summary>
    /// <param name="triggerID">触发器的ID</param>
    /// <returns>返回指定的触发器实例</returns>
    public Trigger GetTrigger(string triggerID)
    {
        // Returns null for an empty ID or an unknown ID; callers that pass the result on to
        // CheckCondition get a pass for null and ExecuteAction does nothing for it.
        if (string.IsNullOrEmpty(triggerID))
        {
            return null;
        }

        mTriggerMap.TryGetValue(triggerID, out Trigger trigger);

        return trigger;
    }

    /// <summary>
    /// 创建一个新的触发器
    /// </summary>
    /// <param name="triggerID">新触发器的ID</param>
    /// <returns>返回新创建的触发器实例</returns>
    public Trigger CreateTrigger(string triggerID, ulong modID)
    {
        // Returns null when the ID is already taken. A new trigger starts enabled, belongs to
        // modID, and has empty event, condition and action lists.
        int counter = 0;
        if (mTriggerMap.ContainsKey(triggerID))
        {
            return null;
        }
        while (mTriggerMap.ContainsKey(triggerID))
        {
            counter++;
            triggerID = "New" + counter;
        }
        string key = "未命名触发器" + counter;
        Trigger trigger = new Trigger
        {
            ID = triggerID,
            Enable = true,
            ModID = modID,
            mEvents = new List<CustomFunction>(),
            mConditions = new List<CustomFunction>(),
            mActions = new List<CustomFunction>(),
            TriggerName = key,
            Comment = string.Empty,
        };

        // The trigger's text gets the same ID, the type 13 used for all trigger text here, and an
        // empty string map.
        LanguageData langData = new LanguageData();
        langData.ID = triggerID;
        langData.Type = 13;
        langData.Map = new Dictionary<string, string>();

        trigger.SetLanguageData(langData);

        // The trigger only enters the map; nothing is written to disk until SaveTrigger,
        // SaveByEditor or SaveMod runs.
        mTriggerMap[triggerID] = trigger;

        return trigger;
    }

    /// <summary>
    /// 复制一个新的触发器
    /// </summary>
    /// <param name="triggerID">被复制的触发器的ID</param>
    /// <returns>返回新创建的触发器实例</returns>
    public Trigger CopyTrigger(string triggerID, string targetID, ulong modID, bool copyText)
    {
        // Copies only when targetID is free, and the source must exist, because the indexer throws
        // KeyNotFoundException for an unknown triggerID. The clone takes targetID and the given
        // mod, gets its text renamed to match, and is saved to disk at once.
        if (!mTriggerMap.ContainsKey(targetID))
        {
            Trigger srcTrigger = mTriggerMap[triggerID];
            Trigger newTrigger = srcTrigger.CloneObject(copyText);
            int counter = 0;
            string key = targetID;
            while (mTriggerMap.ContainsKey(key))
            {
                counter++;
                key = "New" + counter;
            }
            newTrigger.ID = key;
            newTrigger.ModID = modID;

            // The clone's text ID follows the new key, so SaveTrigger writes the text under the
            // new trigger and not over the source's text.
            var newText = newTrigger.GetLanguageData();
            newText.ID = key;

            mTriggerMap[key] = newTrigger;

            SaveTrigger(newTrigger);

            return newTrigger;
        }

        return null;
    }

    /// <summary>
    /// Loads one trigger from TriggerPath + ID + "/" + ID: from game data when modInfo is null,
    /// otherwise from the mod's local project or its installed data, chosen by IsLocal.
    /// </summary>
    public bool LoadTriggerByID(string ID, ModInfo modInfo = null)
    {
        DataType dataType;
        ulong modID = 0;

        if (modInfo == null)
        {
            dataType = DataType.Game;
        }
        else
        {
            dataType = modInfo.IsLocal ? DataType.ModProject : DataType.Mod;
            modID = modInfo.Id;
        }

        var dataKey = TriggerPath + ID + "/" + ID;
        var trigger = DataManager.Instance.Load<Trigger>(dataKey, dataType, modID: modID);

        // The file is accepted only if its stored ModID equals the loading mod's ID, 0 for game
        // data; an accepted trigger gets its text loaded with type 13 and replaces any map entry
        // with the same ID.
        if (trigger != null && trigger.ModID == modID)
        {
            var langData = LocalizationManager.Instance.LoadLanguageData(13, ID, dataType, modID);
            trigger.SetLanguageData(langData);
            mTriggerMap[ID] = trigger;
            return true;
        }
        
        return false;
    }

    /// <summary>
    /// 从数据包中返回所有触发器
    /// </summary>
    /// <returns>返回触发器Map</returns>
    public Dictionary<string, Trigger> GetAllTriggers()
    {
        // Returns the live dictionary, not a copy, so changes made through it affect every lookup
        // in this model.
        return mTriggerMap;
    }

    public DynamicTrigger GetDynamicTrigger(int ID)
    {
        // Returns null when no dynamic trigger has this ID.
        mUserData.DynamicTriggerMap.TryGetValue(ID, out var dynamicTrigger);
        return dynamicTrigger;
    }

    //切换触发器状态
    public void SetTriggerState(string key, bool enable, bool immediate)
    {
        // A missing switch entry reads as false, so enabling an unlisted trigger counts as a
        // change. The new state is written before the comparison, so a call that repeats the
        // current state stops at the early return without touching registrations.
        mUserData.TriggerSwitchMap.TryGetValue(key, out var originalEnable);
        mUserData.TriggerSwitchMap[key] = enable;
        if (originalEnable == enable)
        {
            return;
        }

        // Deferred switches are netted per ID: enabling and then disabling the same trigger within
        // one pass leaves 0, which CheckTriggerSwitch skips, so the registration stays as it was.
        if (!immediate)
        {
            //当前开关状态与原来状态不同时，把开关进行备份，下一次时间更新时待所有条件检查完成后再同时对命令逐个切换
            SwitchedTriggerMap.TryGetValue(key, out var value);
            if (enable)
            {
                value++;
            }
            else
            {
                value--;
            }
            SwitchedTriggerMap[key] = value;

        }
        else
        {
            //当前开关状态与原来状态不同时，直接进行切换
            var trigger = GetTrigger(key);
            if (trigger == null)
            {
                return;
            }
            if (enable)
            {
                RegisterEvent(trigger);
            }
            else
            {
                UnRegisterEvent(trigger);
            }
        }
    }

    /// <summary>
    /// 获取触发器开关状态
    /// </summary>
    /// <param name="key">指定的开关ID</param>
    /// <returns></returns>
    public bool IsTriggerEnabled(string key)
    {
        // Unlisted IDs read as false, which is also what a trigger that is off by default looks
        // like after AfterLoadUserData.
        mUserData.TriggerSwitchMap.TryGetValue(key, out var originalEnable);
        return originalEnable;
    }

    #region 变量
    public bool TryGetVariableMap(VariableFlag flag, int targetID, out Dictionary<string, TriggerVariableData> map)
    {
        // InnerVariableMaps is indexed by flag - 1, so a flag value of 1 uses index 0; each entry
        // maps a target ID to that target's own variable map.
        var maps = mUserData.InnerVariableMaps[(int)flag - 1];

        return maps.TryGetValue(targetID, out map);
    }

    public void SetVariableMap(VariableFlag flag, int targetID, Dictionary<string, TriggerVariableData> map)
    {
        // A null map is ignored; otherwise the target's whole variable map is replaced, not merged
        // with the old one.
        if (map == null)
        {
            return;
        }

        var maps = mUserData.InnerVariableMaps[(int)flag - 1];
        maps[targetID] = map;
    }

    public TriggerVariableData GetVariable(string variableID)
    {
        // Creates and stores an empty variable on first access, so even reading an unknown ID adds
        // an entry to the save. Returns null only for an empty ID or when no user data is loaded.
        if (string.IsNullOrEmpty(variableID))
        {
            return null;
        }
        if (mUserData == null)
        {
            return null;
        }
        if (!mUserData.TriggerVariableMap.TryGetValue(variableID, out var variable))
        {
            variable = new TriggerVariableData()
            {
                ID = variableID,
            };

            mUserData.TriggerVariableMap[variableID] = variable;
        }

        return variable;
    }

    public void SetVariableValue(string id, FunctionReturnData returnData)
    {
        // The variable must be declared in VariableInfoMap; its Type selects an entry in
        // mGameData.TriggerVariableTypeInfoMap, whose VariableValueType decides which field of
        // returnData is copied into the variable.
        var variableInfo = GetVariableInfo(id);
        if (variableInfo == null)
        {
            return;
        }

        var variable = GetVariable(id);
        if (variable == null)
        {
            return;
        }

        // The indexer throws KeyNotFoundException if the variable's Type has no entry in
        // TriggerVariableTypeInfoMap.
        switch ((TriggerVariableValueType)mGameData.TriggerVariableTypeInfoMap[variableInfo.Type].VariableValueType)
        {
            case TriggerVariableValueType.Int:
                variable.IntValue = returnData.IntValue;
                break;
            case TriggerVariableValueType.Float:
                variable.FloatValue = returnData.FloatValue;
                break;
            case TriggerVariableValueType.Bool:
                variable.BoolValue = returnData.BoolValue;
                break;
            case TriggerVariableValueType.String:
                // The string case uses "as", so an ObjectValue that is not a string stores null.
                variable.StringValue = returnData.ObjectValue as string;
                break;
            case TriggerVariableValueType.IntList:
                // A list variable keeps its own list object: it is cleared and then refilled with
                // the elements, so later changes to returnData's list do not reach the variable. A
                // value that is not a List<int> leaves the variable empty.
                if (variable.IntList == null)
                {
                    variable.IntList = new List<int>();
                }
                else
                {
                    variable.IntList.Clear();
                }

                if (returnData.ObjectValue is List<int> intList)
                {
                    variable.IntList.AddRange(intList);
                }
                break;
            case TriggerVariableValueType.FloatList:
                if (variable.FloatList == null)
                {
                    variable.FloatList = new List<float>();
                }
                else
                {
                    variable.FloatList.Clear();
                }

                if (returnData.ObjectValue is List<float> floatList)
                {
                    variable.FloatList.AddRange(floatList);
                }
                break;
            case TriggerVariableValueType.StringList:
                if (variable.StringList == null)
                {
                    variable.StringList = new List<string>();
                }
                else
                {
                    variable.StringList.Clear();
                }

                if (returnData.ObjectValue is List<string> valueList)
                {
                    variable.StringList.AddRange(valueList);
                }
                break;
        }
    }

    /// <summary>
    /// Scoped form of GetVariable: the variable belongs to targetID under the given flag, and both
    /// the target's map and the variable are created on first access, so reads add entries too.
    /// </summary>
    public TriggerVariableData GetVariable(VariableFlag flag, int targetID, string variableID)
    {
        if (string.IsNullOrEmpty(variableID))
        {
            return null;
        }

        var maps = mUserData.InnerVariableMaps[(int)flag - 1];
        if (!maps.TryGetValue(targetID, out var map))
        {
            map = new Dictionary<string, TriggerVariableData>();
            maps[targetID] = map;
        }

        if (!map.TryGetValue(variableID, out var variable))
        {
            variable = new TriggerVariableData()
            {
                ID = variableID,
            };

            map[variableID] = variable;
        }

        return variable;
    }

    /// <summary>
    /// Same type dispatch as the global SetVariableValue, applied to the variable owned by
    /// targetID; list values are copied into the variable's own list in the same way.
    /// </summary>
    public void SetVariableValue(VariableFlag flag, int targetID, string id, FunctionReturnData returnData)
    {
        var variableInfo = GetVariableInfo(id);
        if (variableInfo == null)
        {
            return;
        }

        var variable = GetVariable(flag, targetID, id);
        if (variable == null)
        {
            return;
        }

        switch ((TriggerVariableValueType)mGameData.TriggerVariableTypeInfoMap[variableInfo.Type].VariableValueType)
        {
            case TriggerVariableValueType.Int:
                variable.IntValue = returnData.IntValue;
                break;
            case TriggerVariableValueType.Float:
                variable.FloatValue = returnData.FloatValue;
                break;
            case TriggerVariableValueType.Bool:
                variable.BoolValue = returnData.BoolValue;
                break;
            case TriggerVariableValueType.String:
                variable.StringValue = returnData.ObjectValue as string;
                break;
            case TriggerVariableValueType.IntList:
                if (variable.IntList == null)
                {
                    variable.IntList = new List<int>();
                }
                else
                {
                    variable.IntList.Clear();
                }

                if (returnData.ObjectValue is List<int> intList)
                {
                    variable.IntList.AddRange(intList);
                }
                break;
            case TriggerVariableValueType.FloatList:
                if (variable.FloatList == null)
                {
                    variable.FloatList = new List<float>();
                }
                else
                {
                    variable.FloatList.Clear();
                }

                if (returnData.ObjectValue is List<float> floatList)
                {
                    variable.FloatList.AddRange(floatList);
                }
                break;
            case TriggerVariableValueType.StringList:
                if (variable.StringList == null)
                {
                    variable.StringList = new List<string>();
                }
                else
                {
                    variable.StringList.Clear();
                }

                if (returnData.ObjectValue is List<string> valueList)
                {
                    variable.StringList.AddRange(valueList);
                }
                break;
        }
    }

    /// <summary>
    /// Writes the variable's value into the field of returnData that matches its type; an
    /// undeclared variable leaves returnData untouched.
    /// </summary>
    public void GetVariableValue(string id, FunctionReturnData returnData)
    {
        var variableInfo = GetVariableInfo(id);
        if (variableInfo == null)
        {
            return;
        }

        var variable = GetVariable(id);
        if (variable == null)
        {
            return;
        }

        switch ((TriggerVariableValueType)mGameData.TriggerVariableTypeInfoMap[variableInfo.Type].VariableValueType)
        {
            case TriggerVariableValueType.Int:
                returnData.IntValue = variable.IntValue;
                break;
            case TriggerVariableValueType.Float:
                returnData.FloatValue = variable.FloatValue;
                break;
            case TriggerVariableValueType.Bool:
                returnData.BoolValue = variable.BoolValue;
                break;
            case TriggerVariableValueType.String:
                returnData.ObjectValue = variable.StringValue;
                break;
            case TriggerVariableValueType.IntList:
                // For list types the variable's own list is handed out, not a copy, so a caller
                // that changes it changes the stored variable; a missing list is created and kept,
                // so this method never hands out null for a list type.
                if (variable.IntList == null)
                {
                    variable.IntList = new List<int>();
                }

                returnData.ObjectValue = variable.IntList;
                break;
            case TriggerVariableValueType.FloatList:
                if (variable.FloatList == null)
                {
                    variable.FloatList = new List<float>();
                }

                returnData.ObjectValue = variable.FloatList;
                break;
            case TriggerVariableValueType.StringList:
                if (variable.StringList == null)
                {
                    variable.StringList = new List<string>();
                }

                returnData.ObjectValue = variable.StringList;
                break;
        }
    }

    /// <summary>
    /// Scoped form of GetVariableValue, with the same sharing of list objects with the caller.
    /// </summary>
    public void GetVariableValue(VariableFlag flag, int targetID, string id, FunctionReturnData returnData)
    {
        var variableInfo = GetVariableInfo(id);
        if (variableInfo == null)
        {
            return;
        }

        var variable = GetVariable(flag, targetID, id);
        if (variable == null)
        {
            return;
        }

        switch ((TriggerVariableValueType)mGameData.TriggerVariableTypeInfoMap[variableInfo.Type].VariableValueType)
        {
            case TriggerVariableValueType.Int:
                returnData.IntValue = variable.IntValue;
                break;
            case TriggerVariableValueType.Float:
                returnData.FloatValue = variable.FloatValue;
                break;
            case TriggerVariableValueType.Bool:
                returnData.BoolValue = variable.BoolValue;
                break;
            case TriggerVariableValueType.String:
                returnData.ObjectValue = variable.StringValue;
                break;
            case TriggerVariableValueType.IntList:
                if (variable.IntList == null)
                {
                    variable.IntList = new List<int>();
                }

                returnData.ObjectValue = variable.IntList;
                break;
            case TriggerVariableValueType.FloatList:
                if (variable.FloatList == null)
                {
                    variable.FloatList = new List<float>();
                }

                returnData.ObjectValue = variable.FloatList;
                break;
            case TriggerVariableValueType.StringList:
                if (variable.StringList == null)
                {
                    variable.StringList = new List<string>();
                }

                returnData.ObjectValue = variable.StringList;
                break;
        }
    }

    /// <summary>
    /// Returns an empty string, not null, for an empty or undeclared ID.
    /// </summary>
    public string GetVariableName(string variableID)
    {
        if (string.IsNullOrEmpty(variableID))
        {
            return string.Empty;
        }

        if (VariableInfoMap.TryGetValue(variableID, out var variableInfo))
        {
            return variableInfo.Name;
        }

        return string.Empty;
    }

    /// <summary>
    /// Returns null for an empty or undeclared ID; the get and set methods above use this as their
    /// test for a declared variable.
    /// </summary>
    public TriggerVariableInfo GetVariableInfo(string variableID)
    {
        if (string.IsNullOrEmpty(variableID))
        {
            return null;
        }

        VariableInfoMap.TryGetValue(variableID, out TriggerVariableInfo variableInfo);

        return variableInfo;
    }
    #endregion 变量

    /// <summary>
    /// 注册对应触发器的动作
    /// </summary>
    /// <param name="trigger">对应的触发器</param>
    public void RegisterEvent(Trigger trigger)
    {
        // Triggers with no events are skipped and get no entries in m_TriggerEventKeys.
        if (trigger.mEvents == null || trigger.mEvents.Count == 0)
        {
            return;
        }

        // Registering again first removes this trigger's entries from every key it was stored
        // under, so calling RegisterEvent twice does not leave duplicate entries.
        if (!m_TriggerEventKeys.TryGetValue(trigger.ID, out var eventKeyList))
        {
            eventKeyList = new List<TriggerEventKey>();
            m_TriggerEventKeys[trigger.ID] = eventKeyList;
        }
        else
        {
            // 移除注册数据
            foreach (var eventKey in eventKeyList)
            {
                if (m_RegisteredTriggers.TryGetValue(eventKey, out var list))
                {
                    list.RemoveAll(trigger.ID);

                    if (list.Count == 0)
                        m_RegisteredTriggers.Remove(eventKey);
                }
            }

            eventKeyList.Clear();
        }

        // 增加注册数据
        var context = ContextModel.Instance.GetContext();
        // Each event that yields a key is stored as (trigger ID, index), where the index is the
        // position in eventKeyList, not in mEvents, so events that fail to form a key are not
        // counted. Example: events [E0 fails, E1 succeeds] store E1 under index 0 and its cache
        // under (ID, 0).
        for (int i = 0; i < trigger.mEvents.Count; i++)
        {
            var triggerEvent = trigger.mEvents[i];
            if (TryGenerateRegisterEventKey(trigger.ModID, triggerEvent, context, out var eventKey))
            {
                if (!m_RegisteredTriggers.TryGetValue(eventKey, out var list))
                {
                    list = new List<(string, int)>();
                    m_RegisteredTriggers[eventKey] = list;
                }

                list.Add((trigger.ID, eventKeyList.Count));

                // 生成事件缓存数据
                if (TryGenerateEventCache(eventKey.Type, triggerEvent, context, out var cacheData))
                {
                    // Cache data is built only for event types with a registration method and is
                    // stored under the same (trigger ID, index) pair that TriggerEvent reads back.
                    SetEventCache(trigger.ID, eventKeyList.Count, cacheData);
                }

                eventKeyList.Add(eventKey);
            }
        }
        // One pooled context serves every event of the trigger and is returned after the loop.
        ContextModel.Instance.Recycle(context);
    }

    public void UnRegisterEvent(Trigger trigger)
    {
        // Removes the trigger's key registrations only; the switch state and the event cache
        // entries are left as they are, and the emptied key list stays in m_TriggerEventKeys for
        // the next RegisterEvent.
        if (trigger.mEvents == null || trigger.mEvents.Count == 0)
        {
            return;
        }

        if (!m_TriggerEventKeys.TryGetValue(trigger.ID, out var eventKeyList))
        {
            return;
        }

        // 移除注册数据
        foreach (var eventKey in eventKeyList)
        {
            if (m_RegisteredTriggers.TryGetValue(eventKey, out var list))
            {
                list.RemoveAll(trigger.ID);

                if (list.Count == 0)
                    m_RegisteredTriggers.Remove(eventKey);
            }
        }

        eventKeyList.Clear();
    }

    private bool TryGetEventEvaluation(CustomFunctionType type, out Func<EventCacheData, bool> func)
    {
        // Finds the custom evaluator for an event type; types without one match on the key alone.
        return m_EventEvaluationMap.TryGetValue((int)type, out func);
    }

    private bool TryGenerateEventCache(CustomFunctionType type, CustomFunction triggerEvent, Context context, out EventCacheData cacheData)
    {
        // Only event types with a "...Registration" method get cache data. A type that has an
        // evaluator also needs this method, because TriggerEvent skips any registration whose
        // evaluator finds no cache.
        if(m_EventRegistrationMap.TryGetValue((int)type, out var func))
        {
            cacheData = func.Invoke(triggerEvent, context);
            return true;
        }

        cacheData = default;
        return false;
    }

    private void SetEventCache(string triggerId, int eventIdx, EventCacheData cacheData)
    {
        // Keyed by trigger ID and registration index, the same pair stored in
        // m_RegisteredTriggers.
        m_TriggerEventCacheMap[(triggerId, eventIdx)] = cacheData;
    }

    private bool TryGetEventCache(string triggerId, int eventIdx, out EventCacheData cacheData)
    {
        return m_TriggerEventCacheMap.TryGetValue((triggerId, eventIdx), out cacheData);
    }

    public int GetStringId(string value)
    {
        // Turns a string into an int ID through the table held in the user data; registration and
        // lookup both go through it, so equal strings give equal slots in a key.
        return mUserData.GetStringId(value);
    }

    public int GetULongId(ulong value)
    {
        return mUserData.GetULongId(value);
    }

    public bool TryGenerateRegisterEventKey(ulong modID, CustomFunction triggerEvent, Context context, out TriggerEventKey eventKey)
    {
        // Builds the key a trigger's event is stored under. GenerateTriggerEventKey has to build
        // the same key from the runtime context for the trigger to be found, so both must pack the
        // same values in the same order.
        if (!SingletonMonoBehaviour<FunctionModel>.Instance.TryParseFunctionType(triggerEvent.FuncType, out CustomFunctionType eventType))
        {
            eventKey = TriggerEventKey.Default;
            return false;
        }

        var functionConfig = SingletonMonoBehaviour<FunctionModel>.Instance.GetFunctionConfig(triggerEvent.FuncType);
        if (functionConfig == null)
        {
            eventKey = TriggerEventKey.Default;
            return false;
        }

        // Parameters are packed in order into at most three int slots; slots that nothing fills
        // stay 0.
        Array.Clear(m_TempParams, 0, m_TempParams.Length);
        int j = 0;
        for (int i = 0; i < functionConfig.ParamList.Count; i++)
        {
            var paramConfig = functionConfig.ParamList[i];
            var argConfig = SingletonMonoBehaviour<FunctionModel>.Instance.GetFunctionArgConfig(paramConfig.ArgType);
            if (argConfig == null)
            {
                eventKey = TriggerEventKey.Default;
                return false;
            }
            // A parameter marked IgnoreOnRegister adds no slot, so the key does not depend on it;
            // its arg config is still checked above, and a missing one fails the whole key.
            if (paramConfig.Attributes.Contains(ParamConfigAttributes.IgnoreOnRegister))
            {
                continue;
            }
            if (paramConfig.Attributes.Contains(ParamConfigAttributes.RegisterWithModId))
            {
                // RegisterWithModId puts the mod's ID in a slot of its own before the parameter's
                // own value.
                m_TempParams[j++] = (int)GetULongId(modID);
            }
            // ValueType 1 is read through GetIntValue and stored as it is; ValueType 3 is read
            // through GetStringValue and turned into a string ID; any other ValueType adds no
            // slot.
            if (argConfig.ValueType == 1)
            {
                m_TempParams[j++] = triggerEvent.GetIntValue(i, context);
            }
            else if (argConfig.ValueType == 3)
            {
                string value = triggerEvent.GetStringValue(i, context);
                // An empty string fails the whole key, so the event is not registered at all.
                if (string.IsNullOrEmpty(value))
                {
                    eventKey = TriggerEventKey.Default;
                    return false;
                }
                if (paramConfig.Attributes.Contains(ParamConfigAttributes.SplitOnRegister))
                {
                    // SplitOnRegister puts each '/'-separated part in its own slot: "x/y" fills
                    // two slots with GetStringId("x") and GetStringId("y").
                    if(paramConfig.ArgType != "MartialMove")
                    {
                        var values = value.Split('/');
                        foreach (var str in values)
                        {
                            m_TempParams[j++] = (int)GetStringId(str);
                        }
                    }
                    else
                    {
                        // For MartialMove the value must split into exactly two parts: the first
                        // becomes a string ID and the second an int parsed from text, 0 when it
                        // does not parse. Example: "abc/3" fills GetStringId("abc") and 3; a value
                        // with any other number of parts adds no slots.
                        var values = value.Split('/');
                        // 只有之前是用strid储存武学id的情况下才会有两级分割
                        // 目前没有注册武学招式事件是用int储存的 所以是支持的
                        if (values.Length == 2)
                        {
                            m_TempParams[j++] = (int)GetStringId(values[0]);
                            int.TryParse(values[1], out var moveID);
                            m_TempParams[j++] = moveID;
                        }
                    }
                }
                else
                {
                    m_TempParams[j++] = (int)GetStringId(value);
                }
            }
        }

        // The key is the parsed event type plus the three slots as filled.
        eventKey = new TriggerEventKey(eventType, m_TempParams[0], m_TempParams[1], m_TempParams[2]);
        return true;
    }


    /// <summary>
    /// 通过当前上述参数生成一个用于触发器注册的TriggerEventKey。
    /// </summary>
    /// <param name="eventType">事件类型。</param>
    /// <param name="context">当前参数。</param>
    /// <returns></returns>
    public TriggerEventKey GenerateTriggerEventKey(CustomFunctionType eventType, Context context)
    {
        // Runtime side of TryGenerateRegisterEventKey: for each event type it reads from the
        // context the values that registration packed, in the same order. Types not listed produce
        // a key holding only the type, so they match registrations whose slots stayed 0.
        switch (eventType)
        {
            case CustomFunctionType.PlayerEvent:
                {
                    context.TryGetIntArg(ContextArgType.TriggerPlayerEvent, out var playerEvent);
                    return new TriggerEventKey(eventType, playerEvent);
                }
            case CustomFunctionType.EnterMapnEvent:
                {
                    var locationID = GetStringId(context.GetObjectArg<string>(ContextArgType.LocationID));
                    return new TriggerEventKey(eventType, locationID);
                }
            case CustomFunctionType.LeaveMapnEvent:
                {
                    var lastLocationID = GetStringId(context.GetObjectArg<string>(ContextArgType.LastLocationID));
                    return new TriggerEventKey(eventType, lastLocationID);
                }
            case CustomFunctionType.PlayerLeaveEvent:
                {
                    var lastLocationID = GetStringId(context.GetObjectArg<string>(ContextArgType.LastLocationID));
                    var lastRegionID = GetStringId(context.GetObjectArg<string>(ContextArgType.LastRegionID));
                    return new TriggerEventKey(eventType, lastLocationID, lastRegionID);
                }
            case CustomFunctionType.PlayerMoveEvent:
                {
                    var locationID = GetStringId(context.GetObjectArg<string>(ContextArgType.LocationID));
                    var regionID = GetStringId(context.GetObjectArg<string>(ContextArgType.RegionID));
                    return new TriggerEventKey(eventType, locationID, regionID);
                }
            case CustomFunctionType.AnyEntityEvent:
                {
                    context.TryGetIntArg(ContextArgType.TriggerMapEntityEvent, out var type);
                    return new TriggerEventKey(eventType, type);
                }
            case CustomFunctionType.MapActionEvent:
                {
                    context.TryGetIntArg(ContextArgType.TriggerMapAction, out var action);
                    return new TriggerEventKey(eventType, action);
                }
            case CustomFunctionType.MapActionWithPositionEvent:
                {
                    var locationID = GetStringId(context.GetObjectArg<string>(ContextArgType.LocationID));
                    var regionID = GetStringId(context.GetObjectArg<string>(ContextArgType.RegionID));
                    context.TryGetIntArg(ContextArgType.TriggerMapAction, out var action);
                    return new TriggerEventKey(eventType, locationID, regionID, action);
                }
            case CustomFunctionType.SpecificEntityClicked:
                {
                    // The entity's string ID is converted with GetStringId, so it matches a
                    // registration that stored the same string.
                    int id = GetStringId(context.GetObjectArg<MapEntityData>(ContextArgType.TriggerMapEntity).ID);
                    return new TriggerEventKey(eventType, id);
                }
            case CustomFunctionType.SpecificEntityEvent:
                {
                    int id = GetStringId(context.GetObjectArg<MapEntityData>(ContextArgType.TriggerMapEntity).ID);
                    context.TryGetIntArg(ContextArgType.TriggerMapEntityEvent, out var type);
                    return new TriggerEventKey(eventType, id, type);
                }
            case CustomFunctionType.EquipmentEvent_0:
            case CustomFunctionType.EquipmentEvent_1:
            case CustomFunctionType.ItemReadEvent:
            case CustomFunctionType.ItemUsedEvent:
            case CustomFunctionType.ItemWashEvent:
                {
                    // Items are keyed by their InfoID, not by the instance ID held in the context,
                    // so every copy of the same item type matches one registration.
                    context.TryGetIntArg(ContextArgType.ManipulatedItem, out var itemId);
                    var item = ItemModel.Instance.GetItemDataByID(itemId);
                    var id = GetStringId(item?.InfoID);
                    return new TriggerEventKey(eventType, (int)id);
                }
            case CustomFunctionType.SpecificBuildingDone:
            case CustomFunctionType.SpecificBuildingStart:
                {
                    var building = context.GetObjectArg<BuildingData>(ContextArgType.TriggerBuilding);
                    // The building's InfoID is cast to int directly here, without GetStringId.
                    return new TriggerEventKey(eventType, (int)building.InfoID);
                }
            case CustomFunctionType.BattleEvent:
                {
                    var battleData = context.GetObjectArg<BattleData>(ContextArgType.BattleData);
                    // Mod ID first, then battle ID, then result, the slot order a
                    // RegisterWithModId parameter produces, with the mod ID ahead of its own
                    // value.
                    int modId = (int)GetULongId(battleData.ModId);
                    int battleId = (int)GetStringId(battleData.BattleID);
                    int result = (int)battleData.Result;
                    return new TriggerEventKey(eventType, modId, battleId, result);
                }
            case CustomFunctionType.BattleStartEventWithID:
                {
                    var battleData = context.GetObjectArg<BattleData>(ContextArgType.BattleData);
                    int modId = (int)GetULongId(battleData.ModId);
                    int battleId = (int)GetStringId(battleData.BattleID);
                    return new TriggerEventKey(eventType, modId, battleId);
                }
            case CustomFunctionType.BattleEventWithoutID:
                {
                    var battleData = context.GetObjectArg<BattleData>(ContextArgType.BattleData);
                    int result = (int)battleData.Result;
                    return new TriggerEventKey(eventType, result);
                }
            case CustomFunctionType.QueueMessageEnd:
                {
                    var data = context.GetObjectArg<QuestMessageData>(ContextArgType.QuestMessageData);
                    int modid = (int)GetULongId(data.ModId);
                    int eventid = (int)GetStringId(data.EventId);
                    return new TriggerEventKey(eventType, modid, eventid);
                }
            case CustomFunctionType.DialogClickEvent:
                {
                    var data = context.GetObjectArg<DialogData>(ContextArgType.ClickedDialogData);
                    int modid = (int)GetULongId(data.ModId);
                    int eventid = (int)GetStringId(data.DialogID);
                    return new TriggerEventKey(eventType, modid, eventid);
                }

            case CustomFunctionType.GenericEntityStartBattle:
            case CustomFunctionType.GenericEntityTurnStart:
            case CustomFunctionType.GenericEntityDamaged:
            case CustomFunctionType.GenericEntityFall:
            case CustomFunctionType.GenericEntityTurnEnd:
            case CustomFunctionType.GenericEntityRevive:
            case CustomFunctionType.BattleOver:
                {
                    // These battle events carry no parameters, so every trigger registered for the
                    // type shares one key.
                    return new TriggerEventKey(eventType);
                }

            // with identifier
            case CustomFunctionType.GenericEntitySpecificMovesCasted:
            case CustomFunctionType.GenericEntitySpecificMovesDamage:
            case CustomFunctionType.GenericEntitySpecificMovesKill:
            case CustomFunctionType.GenericEntitySpecificMovesPerformed:
            case CustomFunctionType.GenericEntitySpecificMovesStart:
            case CustomFunctionType.GenericEnttiySpecificMovesCommand:
                {
                    // The entity's current action supplies the martial ID as a string ID and the
                    // move ID as it is, the same two slots the MartialMove split fills at
                    // registration.
                    var entity = context.GetObjectArg<BattleEntity>(ContextArgType.TriggerBattleEntity);
                    int martialId = GetStringId(entity.CurrentAction.AtkMartialInfo.ID);
                    return new TriggerEventKey(eventType, martialId, entity.CurrentAction.AtkMoveInfo.ID);
                }
            case CustomFunctionType.GenericEntitySpecificMartialStart:
                {
                    var entity = context.GetObjectArg<BattleEntity>(ContextArgType.TriggerBattleEntity);
                    int martialId = GetStringId(entity.CurrentAction.AtkMartialInfo.ID);
                    return new TriggerEventKey(eventType, martialId);
                }
            case CustomFunctionType.MartialBattleStart:
            case CustomFunctionType.MartialTurnStart:
            case CustomFunctionType.MartialBeforeDeath:
            case CustomFunctionType.MartialDeath:
            case CustomFunctionType.MartialTurnEnd:
            case CustomFunctionType.SecondMartialBattleStart:
            case CustomFunctionType.SecondMartialTurnStart:
            case CustomFunctionType.SecondMartialBeforeDeath:
            case CustomFunctionType.SecondMartialDeath:
            case CustomFunctionType.SecondMartialTurnEnd:
                {
                    var entity = context.GetObjectArg<BattleEntity>(ContextArgType.TriggerBattleEntity);
                    context.TryGetIntArg(ContextArgType.TriggerMartialType, out var martialType);
                    var martial = context.GetObjectArg<MartialSkillData>(ContextArgType.TriggerMartial);
                    // The key is the martial type from the context followed by the martial's
                    // string ID.
                    return new TriggerEventKey(eventType, martialType, GetStringId(martial.ID));
                }
            case CustomFunctionType.ItemBattleBegin:
            case CustomFunctionType.ItemTurnBegin:
            case CustomFunctionType.ItemTurnEnd:
            case CustomFunctionType.ItemBattleEnd:
                {
                    context.TryGetIntArg(ContextArgType.TriggerItem, out var itemId);
                    var item = ItemModel.Instance.GetItemDataByID(itemId);
                    var id = GetStringId(item?.InfoID);
                    return new TriggerEventKey(eventType, id);
                }
            case CustomFunctionType.ModifierAdded:
            case CustomFunctionType.ModifierBattleOver:
            case CustomFunctionType.ModifierBattleStart:
            case CustomFunctionType.ModifierTurnStart:
            case CustomFunctionType.ModifierCostMP:
            case CustomFunctionType.ModifierBeforeDeath:
            case CustomFunctionType.ModifierDeath:
            case CustomFunctionType.ModifierOver:
            case CustomFunctionType.ModifierRecoverHP:
            case CustomFunctionType.ModifierRecoverMP:
            case CustomFunctionType.ModifierRemoved:
            case CustomFunctionType.ModifierRefresh:
            case CustomFunctionType.ModifierTurnEnd:
                {
                    // Modifiers are keyed by InfoID like items, so every instance of a modifier
                    // type shares the same registrations.
                    context.TryGetIntArg(ContextArgType.Modifier, out var modifierId);
                    var modifier = ModifierModel.Instance.GetModifier(modifierId);
                    int infoId = GetStringId(modifier?.InfoID);
                    return new TriggerEventKey(eventType, infoId);
                }
            case CustomFunctionType.BattleGridCellClickedEvent:
                {
                    if (!context.TryGetIntArg(ContextArgType.ClickedCellID, out var cellId))
                    {
                        // When the context has no clicked cell, the key uses 1024 in place of a
                        // cell ID.
                        cellId = 1024;
                    }

                    return new TriggerEventKey(eventType, cellId);
                }
            case CustomFunctionType.QuestEvent:
                {
                    var quest = context.GetObjectArg<string>(ContextArgType.TriggerQuest);
                    int id = GetStringId(quest);
                    context.TryGetIntArg(ContextArgType.TriggerQuestStage, out var stage);
                    return new TriggerEventKey(eventType, id, stage);
                }
            case CustomFunctionType.InputConfirmEvent:
            case CustomFunctionType.InputCancelEvent:
                {
                    // The pair's first item is converted with GetULongId and the second with
                    // GetStringId, giving a two-slot key.
                    var data = context.GetObjectArg<CompoundData<ulong, string>>(ContextArgType.TriggerInputID);
                    int modid = (int)GetULongId(data.Item1);
                    int valueid = (int)GetStringId(data.Item2);
                    return new TriggerEventKey(eventType, modid, valueid);
                }

            default:
                return new TriggerEventKey(eventType);
        }
    }

    public void LoadDynamicTrigger(DynamicTrigger dynamicTrigger)
    {
        // Indexes a dynamic trigger under each of its stored EventKeys with that key's position in
        // the list. The position counts every event, including ones stored as
        // TriggerEventKey.Default, unlike the index used for static triggers.
        if (dynamicTrigger.EventKeys == null)
            return;

        for (int i = 0; i < dynamicTrigger.EventKeys.Count; i++)
        {
            var eventKey = dynamicTrigger.EventKeys[i];
            if (!m_RegisteredDynamicTriggers.TryGetValue(eventKey, out var list))
            {
                list = new List<(int, int)>();
                m_RegisteredDynamicTriggers[eventKey] = list;
            }

            list.Add((dynamicTrigger.ID, i));
        }
    }

    public bool TryAddDynamicTrigger(ulong modID, string triggerID, Context context, List<CustomFunction> extraEvents, out DynamicTrigger dynamicTrigger)
    {
        // Creates a per-save instance of an existing trigger with its own registrations:
        // extraEvents first, then the trigger's own events, all evaluated with the given context
        // at this moment. It fails only when the trigger is unknown or neither list has any
        // events.
        var trigger = GetTrigger(triggerID);
        if (trigger == null)
        {
            dynamicTrigger = null;
            return false;
        }

        if ((extraEvents == null || extraEvents.Count == 0) && (trigger.mEvents == null || trigger.mEvents.Count == 0))
        {
            dynamicTrigger = null;
            return false;
        }

        // IDs come from NextDynamicTriggerID, which is stored in the user data and increases with
        // each call.
        var id = mUserData.NextDynamicTriggerID++;
        dynamicTrigger = new DynamicTrigger() 
        { 
            ModID = modID,
            ID = id, 
            TriggerID = triggerID 
        };
        mUserData.DynamicTriggerMap[id] = dynamicTrigger;

        // The combined event list is pooled and returned when the method leaves scope.
        using var _ = ListPool<CustomFunction>.Block(out var events);
        if(extraEvents != null)
            events.AddRange(extraEvents);
        if (trigger.mEvents != null)
            events.AddRange(trigger.mEvents);

        if (events.Count > 0)
        {
            dynamicTrigger.EventKeys = new List<TriggerEventKey>();
        }

        for (int i = 0; i < events.Count; i++)
        {
            var triggerEvent = events[i];
            // An event that cannot form a key is still kept, under TriggerEventKey.Default, so
            // indexes stay aligned with the combined list. Example: extra [X] and base [A, B] give
            // index 0 for X, 1 for A and 2 for B.
            if (!TryGenerateRegisterEventKey(dynamicTrigger.ModID, triggerEvent, context, out var eventKey))
            {
                eventKey = TriggerEventKey.Default;
            }
            dynamicTrigger.EventKeys.Add(eventKey);

            if (!m_RegisteredDynamicTriggers.TryGetValue(eventKey, out var list))
            {
                list = new List<(int, int)>();
                m_RegisteredDynamicTriggers[eventKey] = list;
            }

            list.Add((dynamicTrigger.ID, i));

            // 生成事件缓存数据
            if (TryGenerateEventCache(eventKey.Type, triggerEvent, context, out var cacheData))
            {
                // Cache data is stored on the dynamic trigger itself, by event index, not in
                // m_TriggerEventCacheMap.
                dynamicTrigger.SetCacheData(i, cacheData);
            }
        }

        return true;
    }

    public void RemoveDynamicTrigger(int dynamicTriggerID)
    {
        // Removes every key registration and then deletes the instance from the save; an unknown
        // ID, or an instance whose EventKeys is null, is left as it is.
        if (mUserData.DynamicTriggerMap.TryGetValue(dynamicTriggerID, out var dynamicTrigger) && dynamicTrigger.EventKeys != null)
        {
            for (int i = 0; i < dynamicTrigger.EventKeys.Count; i++)
            {
                var eventKey = dynamicTrigger.EventKeys[i];

                if (m_RegisteredDynamicTriggers.TryGetValue(eventKey, out var list))
                {
                    list.RemoveAll(dynamicTriggerID);

                    if (list.Count == 0)
                        m_RegisteredDynamicTriggers.Remove(eventKey);
                }
            }

            mUserData.DynamicTriggerMap.Remove(dynamicTriggerID);
        }
    }

    public bool ExecuteIgnoreEvent(string triggerID, bool showFailedMsg, Context context, bool ignoreCondition = false)
    {
        // Runs a trigger by ID with no event matching: conditions unless ignoreCondition, then
        // actions. An unknown ID yields a null trigger, which CheckCondition treats as passing, so
        // the call returns true while ExecuteAction does nothing.
        bool result = false;
        var trigger = GetTrigger(triggerID);
        if (ignoreCondition || CheckCondition(trigger, showFailedMsg, context))
        {
            result = true;
            ExecuteAction(trigger, context);
        }
        return result;
    }

    public bool ExecuteIgnoreEvent(Trigger trigger, Context context)
    {
        // Same as above for a trigger object, always checking conditions and never showing failure
        // messages.
        bool result = false;
        if (CheckCondition(trigger, false, context))
        {
            result = true;
            ExecuteAction(trigger, context);
        }
        return result;
    }

    /// <summary>
    /// 事件触发，执行已注册了此事件的触发器们。
    /// </summary>
    /// <param name="eventType">事件类型。</param>
    /// <param name="globalContext">事件相关参数。</param>
    /// <returns>是否有触发器成功执行。</returns>
    public bool TriggerEvent(CustomFunctionType eventType, Context globalContext)
    {
        // Works in two phases: every matching trigger's conditions are checked first, and only
        // afterwards are actions run, so one trigger's actions cannot change whether another
        // trigger on the same event passes.
        bool result = false;

        // Each considered trigger gets its own pooled copy of the global context; the maps keep
        // them until all actions are done so every copy can be recycled at the end.
        var triggerContextMap = DictionaryPool<string, Context>.Get();
        var dynamicTriggerContextMap = DictionaryPool<int, Context>.Get();
        var enabledTriggerList = ListPool<Trigger>.Get();
        var enabledDynamicTriggerList = ListPool<DynamicTrigger>.Get();

        //判断事件对应的触发器，满足条件就直接执行动作
        var eventKey = GenerateTriggerEventKey(eventType, globalContext);
        if (m_RegisteredTriggers.TryGetValue(eventKey, out var triggerList))
        {
            foreach (var (triggerID, eventIdx) in triggerList)
            {
                // Deferred switching can leave a registration in place after the switch was turned
                // off, so the switch is checked again here.
                if (!IsTriggerEnabled(triggerID))
                {
                    continue;
                }
                // Event types with a custom evaluator also need their cached data to pass; a
                // missing cache skips the trigger.
                if (TryGetEventEvaluation(eventType, out var eval))
                {
                    if (!TryGetEventCache(triggerID, eventIdx, out var cacheData) || !eval(cacheData))
                    {
                        continue;
                    }
                }

                var trigger = GetTrigger(triggerID);
                var context = ContextModel.Instance.GetContext(globalContext, false);
                context.CurModID = trigger.ModID;
                context.TriggerByEvent = true;
                // The context is stored even when the conditions fail, so it is recycled together
                // with the others.
                triggerContextMap[triggerID] = context;
                if (CheckCondition(trigger, false, context))
                {
                    result = true;
                    enabledTriggerList.Add(trigger);
                }
            }
        }

        // Dynamic triggers go through the same checks, but their switch is their presence in
        // DynamicTriggerMap, and their base trigger must still exist.
        if (m_RegisteredDynamicTriggers.TryGetValue(eventKey, out var dynamicTriggerList))
        {
            m_EventEvaluationMap.TryGetValue((int)eventType, out var eval);

            foreach (var (dynamicTriggerID, eventIdx) in dynamicTriggerList)
            {
                if (!mUserData.DynamicTriggerMap.TryGetValue(dynamicTriggerID, out var dynamicTrigger))
                {
                    continue;
                }

                if (TryGetEventEvaluation(eventType, out var eval1))
                {
                    if (!dynamicTrigger.TryGetCacheData(eventIdx, out var cacheData) || !eval1(cacheData))
                    {
                        continue;
                    }
                }

                var trigger = GetTrigger(dynamicTrigger.TriggerID);
                if (trigger == null)
                {
                    continue;
                }
                var context = ContextModel.Instance.GetContext(globalContext, false);
                context.CurModID = dynamicTrigger.ModID;
                context.TriggerByEvent = true;
                dynamicTriggerContextMap[dynamicTriggerID] = context;

                if (CheckCondition(trigger, false, context))
                {
                    result = true;
                    enabledDynamicTriggerList.Add(dynamicTrigger);
                }
            }
        }



        // Actions run in registration order. An AutoDisable switch-off is deferred and only
        // applied by CheckTriggerSwitch after all actions here have run.
        foreach (var trigger in enabledTriggerList)
        {
            var context = triggerContextMap[trigger.ID];
            //动作执行
            ExecuteAction(trigger, context);

            if (trigger.AutoDisable)
            {
                SetTriggerState(trigger.ID, false, false);
            }
        }

        foreach (var dynamicTrigger in enabledDynamicTriggerList)
        {
            var trigger = GetTrigger(dynamicTrigger.TriggerID);
            var context = dynamicTriggerContextMap[dynamicTrigger.ID];
            // Actions can read which dynamic instance fired through CurDynamicTrigger.
            context.SetIntArg(ContextArgType.CurDynamicTrigger, dynamicTrigger.ID);
            ExecuteAction(trigger, context);

            if (trigger.AutoDisable)
            {
                // AutoDisable on a dynamic trigger deletes that instance outright instead of
                // switching the base trigger off.
                RemoveDynamicTrigger(dynamicTrigger.ID);
            }
        }

        // Applies the deferred switch changes from this event before the contexts are returned to
        // the pool.
        CheckTriggerSwitch();

        foreach (var kvp in triggerContextMap)
        {
            ContextModel.Instance.Recycle(kvp.Value);
        }
        foreach (var kvp in dynamicTriggerContextMap)
        {
            ContextModel.Instance.Recycle(kvp.Value);
        }

        DictionaryPool<string, Context>.Recycle(triggerContextMap);
        DictionaryPool<int, Context>.Recycle(dynamicTriggerContextMap);
        ListPool<Trigger>.Recycle(enabledTriggerList);
        ListPool<DynamicTrigger>.Recycle(enabledDynamicTriggerList);

        return result;
    }

    private void CheckTriggerSwitch()
    {
        // Applies the net switch counts: a positive count registers, a negative one unregisters,
        // zero leaves the registration untouched, and an unknown trigger is skipped; the map is
        // cleared afterwards.
        if (SwitchedTriggerMap.Count > 0)
        {
            //统一对发生过切换的触发器进行切换
            foreach (var kvp in SwitchedTriggerMap)
            {
                if (kvp.Value == 0)
                {
                    continue;
                }
                var trigger = GetTrigger(kvp.Key);
                if (trigger == null)
                {
                    continue;
                }
                if (kvp.Value > 0)
                {
                    RegisterEvent(trigger);
                }
                else
                {
                    UnRegisterEvent(trigger);
                }
            }
            SwitchedTriggerMap.Clear();//切换清单清空
        }
    }

    private bool TimeEvent(EventCacheData cacheData)
    {
        // Value1 and Value2 come from TimeEventRegistration; Value2 is passed to
        // CalcTotalQuarters, and Util.Compare then decides using the current quarter, that result
        // and the target quarter.
        int targetQuarter = cacheData.Value1;
        int CompareType = cacheData.Value2;
        int totalQuarter = TimeModel.Instance.TotalQuarters;
        int nowTotalQuarter = TimeModel.Instance.CalcTotalQuarters(CompareType);

        return Util.Compare(totalQuarter, nowTotalQuarter, targetQuarter);
    }

    private bool ElapsedTimeEvent(EventCacheData cacheData)
    {
        // Value1 and Value2 come from ElapsedTimeEventRegistration; the current TotalQuarters, the
        // value stored at registration and the stored amount are handed to Util.Compare.
        int days = cacheData.Value1;
        int startTotaldays = cacheData.Value2;
        int nowTotaldays = TimeModel.Instance.TotalQuarters;

        return Util.Compare(nowTotaldays, startTotaldays, days);
    }

    private EventCacheData TimeEventRegistration(CustomFunction triggerEvent, Context context)
    {
        // Reads the event's first two int parameters once, when the trigger registers, so later
        // changes to what they evaluate to are not seen until the trigger registers again.
        int targetQuarter = triggerEvent.GetIntValue(0, context);
        int CompareType = triggerEvent.GetIntValue(1, context);

        return new EventCacheData(targetQuarter, CompareType);
    }

    private EventCacheData ElapsedTimeEventRegistration(CustomFunction triggerEvent, Context context)
    {
        // Parameter 1 is evaluated against the registration context, so a value that depends on
        // the context is fixed at that moment.
        int days = triggerEvent.GetIntValue(0, context);
        int startTotaldays = triggerEvent.GetIntValue(1, context);

        return new EventCacheData(days, startTotaldays);
    }

    /// <summary>
    /// 通过触发器ID判断条件是否满足。
    /// </summary>
    /// <returns></returns>
    public bool CheckCondition(string triggerID, bool showFailedMsg, Context context)
    {
        // An unknown ID passes, because a null trigger counts as true.
        return CheckCondition(GetTrigger(triggerID), showFailedMsg, context);
    }

    /// <summary>
    /// 判断条件是否满足。
    /// </summary>
    /// <returns></returns>
    public bool CheckCondition(Trigger trigger, bool showFailedMsg, Context context)
    {
        // Conditions are combined with AND in order and stop at the first false; a null or empty
        // condition list passes.
        if (trigger == null)
        {
            return true;
        }
        bool result = true;

        // Sets the current mod and trigger on the context so conditions can read them; both stay
        // set after the call.
        context.CurModID = trigger.ModID;
        context.SetObjectArg(ContextArgType.CurTrigger, trigger);

        if (trigger.mConditions != null)
        {
            for (int i = 0; i < trigger.mConditions.Count; i++)
            {
                var condition = trigger.mConditions[i];
                var returnData = condition.Execute(context);
                result = returnData.BoolValue;

                // Each condition's return data goes back to FunctionModel's pool right after its
                // bool is read.
                SingletonMonoBehaviour<FunctionModel>.Instance.RecycleReturnData(returnData);

                if (!result)//条件判断是否为假
                {
                    if (showFailedMsg)
                    {
                        // With showFailedMsg the first failing condition shows its failure text,
                        // using the trigger's own text data.
                        trigger.mConditions[i].ShowFailedDesc(trigger.GetLanguageData(), context);
                    }
                    break;
                }
            }
        }
        return result;
    }

    /// <summary>
    /// 执行触发器的动作。
    /// </summary>
    public void ExecuteAction(Trigger trigger, Context context)
    {
        // Runs the actions in order until one sets context.Returned. The flag is reset afterwards
        // even for a null trigger, so a return inside one trigger does not stop the next trigger
        // that shares the same context.
        if (trigger != null)
        {
            context.CurModID = trigger.ModID;
            context.SetObjectArg(ContextArgType.CurTrigger, trigger);
            for (int i = 0; i < trigger.mActions.Count; i++)
            {
                trigger.mActions[i].Execute(context);

                if (context.Returned)
                    break;
            }
        }

        context.Returned = false;
    }

    public void SaveTrigger(Trigger trigger)
    {
        // No mod info means game data with mod ID 0; otherwise the mod's local project or
        // installed data is chosen by IsLocal. The file key "Trigger/ID/ID" is the layout
        // LoadTriggerByID reads.
        var modInfo = ModManager.GetModInfo(trigger.ModID);

        string key = "Trigger/" + trigger.ID + "/" + trigger.ID;
        DataType dataType;
        ulong modID = 0;

        if (modInfo == null)
        {
            dataType = DataType.Game;
        }
        else
        {
            modID = trigger.ModID;
            dataType = modInfo.IsLocal ? DataType.ModProject : DataType.Mod;
        }

        DataManager.Instance.Save(key, trigger, dataType, modID: modID);

        // ChildMap is cleared on the trigger's own text object before the text is saved, so it is
        // gone in memory as well as in the file.
        trigger.GetLanguageData().ChildMap = null;
        LocalizationManager.Instance.SaveLanguageData(13, trigger.ID, trigger.GetLanguageData(), trigger.ModID);
    }

    public void SaveByEditor(ulong modID = 0)
    {
        // Saves only triggers whose ModID equals modID; the default 0 saves the built-in triggers.
        foreach (var item in mTriggerMap)
        {
            if (item.Value.ModID == modID)
            {
                var trigger = item.Value;
                SaveTrigger(trigger);
            }
        }
    }

    public void SaveInfo(ulong modID)
    {
        // A positive mod ID writes that mod's variable data if it is loaded; 0 saves the built-in
        // trigger game data through GlobalManager.
        var dataType = ModManager.GetDataTypeByModID(modID);
        if(modID > 0)
        {
            if (ModGameDataMap.TryGetValue(modID, out var gameData))
            {
                DataManager.Instance.Save(mName, gameData, dataType, modID: modID);
            }
        }
        else
        {
            GlobalManager.Instance.SaveGameData(GameDataType.Trigger);
        }
    }

    public void ReplaceTriggerProperty(string propertyKey, string srcValue, string targetValue, ulong modID)
    {
        // Replaces a property value in the mod's triggers and in the triggers embedded in the
        // mod's modifiers and martial skill moves, saving each owner that changed.
        var triggerMap = GetAllTriggers();
        foreach (var item in triggerMap)
        {
            if (item.Value.ModID == modID && item.Value.ReplaceProperty(propertyKey, srcValue, targetValue))
            {
                SaveTrigger(item.Value);
            }
        }

        var modifierMap = SingletonMonoBehaviour<ModifierModel>.Instance.ModifierInfoMap;
        foreach (var item in modifierMap)
        {
            if (item.Value.ModID == modID && item.Value.TriggerMap != null)
            {
                foreach (var trigger in item.Value.TriggerMap)
                {
                    if (trigger.Value.ReplaceProperty(propertyKey, srcValue, targetValue))
                    {
                        SingletonMonoBehaviour<ModifierModel>.Instance.SaveModifierInfo(item.Value);
                    }
                }
            }
        }

        var martialSkillMap = SingletonMonoBehaviour<MartialSkillModel>.Instance.GetAllMartialSkillInfos();
        foreach (var item in martialSkillMap)
        {
            if (item.Value.ModID == modID)
            {
                // A martial skill collects changes over all its moves and is saved once at the
                // end.
                var bSave = false;
                foreach (var movePair in item.Value.MovesInfoMap)
                {
                    var info = movePair.Value;
                    if (info.TriggerMap != null)
                    {
                        foreach (var trigger in info.TriggerMap)
                        {
                            if (trigger.Value.ReplaceProperty(propertyKey, srcValue, targetValue))
                            {
                                bSave = true;
                            }
                        }
                    }
                }
                if (bSave)
                {
                    SingletonMonoBehaviour<MartialSkillModel>.Instance.SaveMartialInfo(item.Value);
                }
            }
        }
    }

    public bool SetTriggerID(string oldID, string targetID)
    {
        // Renames a trigger and rewrites every reference to the old ID across other editor data.
        // It proceeds when targetID is free or null; with null the trigger leaves the map, its
        // directory is deleted and references are set to null. oldID must exist, since the trigger
        // is used without a null check.
        var trigger = GetTrigger(oldID);
        if (targetID == null || !mTriggerMap.ContainsKey(targetID))
        {
            // The old directory is deleted from the local mod project for mod triggers and from
            // game data otherwise.
            DataType dataType = trigger.ModID > 0 ? DataType.ModProject : DataType.Game;

            trigger.ID = targetID;
            //原key移除
            mTriggerMap.Remove(oldID);
            //key是否存在标志保存检查
            if (targetID != null)
            {
                //文本部分
                var langData = trigger.GetLanguageData();
                langData.ID = targetID;

                //新key添加并保存新的
                mTriggerMap.Add(targetID, trigger);
                // The trigger is saved under the new ID before the old directory is deleted, so
                // its data stays on disk throughout the rename.
                SaveTrigger(trigger);
            }

            //删除原来数据
            {
                var path = TriggerPath + oldID;
                DataManager.Instance.DeleteDir(path, dataType, modID: trigger.ModID);
            }


            //引用更新
            {
                //更新其他地方包含本Trigger信息的替换
                var mapInfoDict = SingletonMonoBehaviour<MapModel>.Instance.GetAllMapInfos();
                // Map IDs are collected so that each map with a changed exit is saved once, not
                // once per exit.
                var needUpdateMapInfo = ListPool<string>.Get();
                foreach (KeyValuePair<string, MapInfo> mapInfoNode in mapInfoDict)
                {
                    MapInfo mapInfo = mapInfoNode.Value;
                    foreach (var regionInfoNode in mapInfo.RegionDataDict)
                    {
                        var regionInfo = regionInfoNode.Value;
                        foreach (var exitInfoNode in regionInfo.ExitInfoList)
                        {
                            if (exitInfoNode.TriggerID == oldID)
                            {
                                exitInfoNode.TriggerID = targetID;
                                if (!needUpdateMapInfo.Contains(mapInfo.ID))
                                {
                                    needUpdateMapInfo.Add(mapInfo.ID);
                                }
                            }
                        }
                    }
                }

                foreach (var mapID in needUpdateMapInfo)
                {
                    SingletonMonoBehaviour<MapModel>.Instance.SaveMapByEditor(mapID, true);
                }
                ListPool<string>.Recycle(needUpdateMapInfo);

                // Covers only the renamed trigger's own mod; the scans below walk every loaded
                // interaction, school, item, modifier, martial skill and quest.
                ReplaceTriggerProperty("Trigger", oldID, targetID, trigger.ModID);

                var hasMapInteractionChanged = false;
                var specialInteractionInfoMap = SingletonMonoBehaviour<MapInteractionModel>.Instance.GetAllSpecialInteractions();
                foreach (var nodeItem in specialInteractionInfoMap)
                {
                    var info = nodeItem.Value;
                    if (info.TriggerID == oldID)
                    {
                        info.TriggerID = targetID;
                        hasMapInteractionChanged = true;
                    }
                    if (info.ConditionTrigger == oldID)
                    {
                        info.ConditionTrigger = targetID;
                        hasMapInteractionChanged = true;
                    }
                    if (info.ShowTrigger == oldID)
                    {
                        info.ShowTrigger = targetID;
                        hasMapInteractionChanged = true;
                    }
                }
                if (hasMapInteractionChanged)
                {
                    // Special interactions are saved as a whole for the trigger's mod once any of
                    // them changed.
                    SingletonMonoBehaviour<MapInteractionModel>.Instance.SaveAllSpecialInteracion(trigger.ModID);
                }
                // school
                var hasSchoolChanged = false;
                foreach (var item in SingletonMonoBehaviour<SchoolModel>.Instance.mGameData.SchoolEvents)
                {
                    foreach (var ss in item.Value)
                    {
                        if (ss.TriggerID == oldID)
                        {
                            ss.TriggerID = targetID;
                            hasSchoolChanged = true;
                        }
                    }
                }
                if (hasSchoolChanged)
                {
                    // School events are saved together once any of them changed.
                    SingletonMonoBehaviour<SchoolModel>.Instance.SaveByEditor();
                }

                // item
                var itemMap = SingletonMonoBehaviour<ItemModel>.Instance.GetAllItemInfoMap();
                foreach (var nodeInfo in itemMap)
                {
                    var info = nodeInfo.Value;
                    bool changed = false;
                    if (info.AttackEffectList != null)
                    {
                        for (int i = 0; i < info.AttackEffectList.Count; i++)
                        {
                            var node = info.AttackEffectList[i];
                            if (node.ConditionTrigger == oldID)
                            {
                                node.ConditionTrigger = targetID;
                                changed = true;
                            }
                        }
                    }
                    if (info.DefenceEffectList != null)
                    {
                        for (int i = 0; i < info.DefenceEffectList.Count; i++)
                        {
                            var node = info.DefenceEffectList[i];
                            if (node.ConditionTrigger == oldID)
                            {
                                node.ConditionTrigger = targetID;
                                changed = true;
                            }
                        }
                    }
                    if (changed)
                    {
                        // Each item with a changed attack or defence entry is saved by its own ID.
                        SingletonMonoBehaviour<ItemModel>.Instance.SaveItemInfo(info.ID);
                    }
                }

                //modifier
                foreach (var item in SingletonMonoBehaviour<ModifierModel>.Instance.ModifierInfoMap)
                {
                    var info = item.Value;
                    bool bSave = false;
                    if (info.AttackEffectList != null)
                    {
                        for (int i = 0; i < info.AttackEffectList.Count; i++)
                        {
                            var node = info.AttackEffectList[i];
                            if (node.ConditionTrigger == oldID)
                            {
                                node.ConditionTrigger = targetID;
                                bSave = true;
                            }
                        }
                    }
                    if (info.DefenceEffectList != null)
                    {
                        for (int i = 0; i < info.DefenceEffectList.Count; i++)
                        {
                            var node = info.DefenceEffectList[i];
                            if (node.ConditionTrigger == oldID)
                            {
                                node.ConditionTrigger = targetID;
                                bSave = true;
                            }
                        }
                    }
                    if (bSave)
                    {
                        // Each modifier with a changed entry is saved by its own ID.
                        SingletonMonoBehaviour<ModifierModel>.Instance.SaveModifierInfo(info.ID);
                    }
                }

                //martial
                var hasMartialChanged = false;
                var martialInfoMap = SingletonMonoBehaviour<MartialSkillModel>.Instance.GetAllMartialSkillInfos();
                foreach (var item in martialInfoMap)
                {
                    MartialSkillInfo info = item.Value;
                    foreach (var movePair in info.MovesInfoMap)
                    {
                        MartialMoveInfo move = movePair.Value;
                        if (move.PerformInfo != null)
                        {
                            if (move.PerformInfo.TriggerID == oldID)
                            {
                                hasMartialChanged = true;
                                move.PerformInfo.TriggerID = targetID;
                            }
                            if (move.PerformInfo.PerformModifiers != null)
                            {
                                foreach (var node in move.PerformInfo.PerformModifiers)
                                {
                                    if (node.TriggerID == oldID)
                                    {
                                        hasMartialChanged = true;
                                        node.TriggerID = targetID;
                                    }
                                }
                            }
                            if (move.PerformInfo.PerformEffects != null)
                            {
                                foreach (var node in move.PerformInfo.PerformEffects)
                                {
                                    if (node.TriggerID == oldID)
                                    {
                                        hasMartialChanged = true;
                                        node.TriggerID = targetID;
                                    }
                                }
                            }

                        }
                    }
                    // 武学的攻击时、防御时触发器
                    if (info.AttackEffectList != null)
                    {
                        foreach (var node in info.AttackEffectList)
                        {
                            if (node.ConditionTrigger == oldID)
                            {
                                hasMartialChanged = true;
                                node.ConditionTrigger = targetID;
                            }
                        }
                    }
                    if (info.DefenceEffectList != null)
                    {
                        foreach (var node in info.DefenceEffectList)
                        {
                            if (node.ConditionTrigger == oldID)
                            {
                                hasMartialChanged = true;
                                node.ConditionTrigger = targetID;
                            }
                        }
                    }
                }

                if (hasMartialChanged)
                {
                    // Martial infos are saved together for the trigger's mod once anything in them
                    // changed.
                    SingletonMonoBehaviour<MartialSkillModel>.Instance.SaveAllMartialInfos(trigger.ModID);
                }
                // random quest
                foreach (var item in SingletonMonoBehaviour<RandomQuestModel>.Instance.mQuestInfoMap)
                {
                    var questInfo = item.Value;
                    var has = false;
                    for (int i = 0; i < questInfo.TriggerList.Count; i++)
                    {
                        var node = questInfo.TriggerList[i];
                        if (node.TriggerID == oldID)
                        {
                            node.TriggerID = targetID;
                            has = true;
                        }
                    }
                    if (has)
                    {
                        // Each random quest that changed is saved by its key.
                        SingletonMonoBehaviour<RandomQuestModel>.Instance.SaveQuestInfo(item.Key);
                    }
                }
                // quest
                foreach (var item in SingletonMonoBehaviour<QuestModel>.Instance.mQuestInfoMap)
                {
                    QuestInfo info = item.Value;
                    bool bQuestChanged = false;
                    if (info.QuestStageMap != null)
                    {
                        foreach (var nodeVal in info.QuestStageMap)
                        {
                            if (nodeVal.Value.MessageList != null)
                            {
                                foreach (var nodeMsg in nodeVal.Value.MessageList)
                                {
                                    if (nodeMsg.TriggerID == oldID)
                                    {
                                        nodeMsg.TriggerID = targetID;
                                        bQuestChanged = true;
                                    }
                                }
                            }
                        }
                    }
                    if (bQuestChanged)
                    {
                        // Each quest whose stage messages changed is saved by its key.
                        SingletonMonoBehaviour<QuestModel>.Instance.SaveQuestInfo(item.Key);
                    }
                }
            }
            // The call returns false only when targetID is already in the map; renaming a trigger
            // to its own ID therefore returns false, because the ID is taken by the trigger
            // itself.
            return true;
        }
        return false;
    }
}
