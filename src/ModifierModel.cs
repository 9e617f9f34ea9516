/*
 * Holds modifier definitions (ModifierInfo) and the runtime Modifier instances of the current
 * save. Definitions come from a packed bundle or from per-ID folders, get their localized text
 * attached, and sit in ModifierInfoMap keyed by ID. Mod definitions carry a non-zero ModID and are
 * dropped again on unload. GenerateModifier hands out pooled or new instances with rising IDs held
 * in user data. RemoveModifier only queues an ID, which the late-update listener later resets,
 * pools and unmaps. InitModel has to run first, because it creates the maps and registers the
 * update and unload listeners.
 */
using Custom.Distribution;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Runtime.CompilerServices;
using Custom;
using LitJson;
using UnityEngine;

public class ModifierModel : ModelBase<ModifierModel>, IModel
{
    private ILogService mLogService;

    public static ModifierModel StaticInstance;

    public ModifierUserData mUserData;

    public ModifierGameData mGameData;

    /// <summary>
    /// Pool of reset Modifier objects. GameLateUpdate pushes removed instances here and
    /// GenerateModifier pops them, so removed modifiers are reused rather than reallocated.
    /// </summary>
    public Stack<Modifier> ModifierStack;

    /// <summary>
    /// Game data per mod, keyed by mod ID. Base game data lives in mGameData instead.
    /// GetModifierGroup searches this map after the base groups.
    /// </summary>
    private Dictionary<ulong, ModifierModGameData> ModGameDataMap;

    /// <summary>
    /// Root folder of the definition files. A single definition is read from ModifierInfoPath + id
    /// + "/" + id, so ID abc gives ModifierInfo/abc/abc.
    /// </summary>
    private const string ModifierInfoPath = "ModifierInfo/";

    void IModel.InitModel(ILogService logService)
    {
        this.mLogService = logService;
        ModifierModel.StaticInstance = SingletonMonoBehaviour<ModifierModel>.Instance;
        // mName is also the file name for user data and mod game data, and the key passed to
        // GetModPaths. Changing it changes where that data is read and written.
        this.mName = "Modifier";
        this.ModGameDataMap = new Dictionary<ulong, ModifierModGameData>();
        this.ModifierStack = new Stack<Modifier>();
        // The handlers are registered only here, so unloading and the per-frame updates start
        // working after InitModel has created the maps they touch.
        EventDispatcher.AddListener<ulong>("UnloadModGameData", new Action<ulong>(this.UnloadModGameData));
        EventDispatcher.AddListener("Time.LateUpdate", new Action(this.GameLateUpdate));
        EventDispatcher.AddListener("GameUpdate", new Action(this.GameUpdate));
    }

    void IModel.LoadGameData()
    {
        // A failed load is only logged, and the remaining load steps still run.
        if (!SingletonMonoBehaviour<GlobalManager>.Instance.TryGetGameData<ModifierGameData>(GameDataType.Modifier, out this.mGameData))
        {
            this.mLogService.LogError(this.mName + "Model 游戏数据加载失败");
        }
    }

    void IModel.LoadInfo()
    {
        this.LoadAllInfoFromApplicationPath();
    }

    private void LoadAllInfoFromApplicationPath()
    {
        // The bundle holds every base definition in DataMap and their texts in TextMap, keyed by
        // the same IDs.
        BuildPackData<ModifierInfo> buildPackData = Singleton<DataManager>.Instance.Load<BuildPackData<ModifierInfo>>(ModifierModel.ModifierInfoPath + "ModifierInfo", DataType.Game, null, 0UL, false);
        if (buildPackData == null)
        {
            this.mLogService.LogError(this.mName + "读取游戏数据失败。");
            return;
        }
        // Replaces the map created at field initialization, so entries added before this call are
        // dropped.
        this.ModifierInfoMap = buildPackData.DataMap;
        foreach (KeyValuePair<string, ModifierInfo> keyValuePair in this.ModifierInfoMap)
        {
            ModifierInfo value = keyValuePair.Value;
            LanguageData data;
            if (buildPackData.TextMap.TryGetValue(keyValuePair.Key, out data))
            {
                // The type is stamped so the text is handled as modifier localization. A
                // definition with no entry in TextMap gets no language data here.
                data.Type = (int)LocalizationType.Modifier;
                keyValuePair.Value.SetLanguageData(data);
            }
        }
        // The text map is released once its entries have been handed to the definitions.
        buildPackData.TextMap = null;
    }

    void IModel.AfterLoadGameData()
    {
    }

    public override void PackGameData()
    {
        // Mirror of LoadAllInfoFromApplicationPath: it builds the same bundle shape from the
        // current map. Every entry in the map is packed, mod ones included, and each definition's
        // language data goes back into the text map.
        BuildPackData<ModifierInfo> buildPackData = new BuildPackData<ModifierInfo>();
        buildPackData.DataMap = this.ModifierInfoMap;
        buildPackData.TextMap = new Dictionary<string, LanguageData>();
        foreach (KeyValuePair<string, ModifierInfo> keyValuePair in this.ModifierInfoMap)
        {
            buildPackData.TextMap.Add(keyValuePair.Key, keyValuePair.Value.GetLanguageData());
        }
        JsonMapper.ToJson(SingletonMonoBehaviour<GlobalManager>.Instance.GetPackGameDataDir("ModifierInfo"), buildPackData, true, false, null);
    }

    public void LoadModGameData(ModInfo modInfo)
    {
        (DataType dataType, ulong modID) = ModManager.GetDataTypeAndModID(modInfo);
        // Each entry of the mod's path list for this model is treated as a definition ID and
        // loaded from its own folder.
        List<string> modPaths = modInfo.GetModPaths(this.mName);
        for (int i = 0; i < modPaths.Count; i++)
        {
            string infoID = modPaths[i];
            this.LoadModifierInfoByID(infoID, dataType, modID);
        }
        // Mod game data is optional: when it is missing nothing is stored. When it loads, it
        // replaces any earlier entry for the same mod.
        ModifierModGameData modGameData = Singleton<DataManager>.Instance.Load<ModifierModGameData>(this.mName, dataType, null, modID, false);
        if (modGameData != null)
        {
            this.ModGameDataMap[modID] = modGameData;
        }
    }

    int IModel.GetModFileCount(ModInfo modInfo)
    {
        (DataType dataType, ulong modID) = ModManager.GetDataTypeAndModID(modInfo);
        List<string> modPaths = modInfo.GetModPaths(this.mName);
        // Clearing first keeps names from an earlier call from being counted again. The list is
        // then refilled with the folder names under ModifierInfo/ for this mod.
        modPaths.Clear();
        Singleton<DataManager>.Instance.GetAllDirName(ref modPaths, ModifierModel.ModifierInfoPath, dataType, -1, modID);
        return modPaths.Count;
    }

    private void UnloadModGameData(ulong modID)
    {
        // Mod ID 0 means every mod: all mod game data is cleared and every definition with a
        // non-zero ModID is removed. Base definitions (ModID 0) are never removed here.
        if (modID == 0UL)
        {
            this.ModGameDataMap.Clear();
        }
        else
        {
            this.ModGameDataMap.Remove(modID);
        }
        if (this.ModifierInfoMap != null)
        {
            // Keys are collected into a pooled list first, because removing from a Dictionary
            // while enumerating it throws.
            using (ListPool<string>.Block(out List<string> block))
            {
                foreach (KeyValuePair<string, ModifierInfo> keyValuePair in this.ModifierInfoMap)
                {
                    // With modID 5 only entries whose ModID is 5 are taken. With modID 0, entries
                    // with ModID 3 and ModID 5 are both taken.
                    if (keyValuePair.Value.ModID > 0UL && (modID == 0UL || keyValuePair.Value.ModID == modID))
                    {
                        block.Add(keyValuePair.Key);
                    }
                }
                foreach (string key in block)
                {
                    this.ModifierInfoMap.Remove(key);
                }
            }
        }
    }

    void IModel.LoadUserData(string path, List<ulong> srcModList, List<ulong> newModList)
    {
        // A null path starts a fresh save with an empty ModifierMap. Otherwise the save's file is
        // read.
        if (path != null)
        {
            this.mUserData = Singleton<DataManager>.Instance.Load<ModifierUserData>(this.mName, DataType.User, path, 0UL, false);
            if (this.mUserData == null)
            {
                // A failed read sets the global verification flag and returns before GuTimeMap is
                // checked.
                GlobalManager.VerificationFailed = true;
                return;
            }
        }
        else
        {
            this.mUserData = new ModifierUserData();
            this.mUserData.ModifierMap = new Dictionary<int, Modifier>();
        }
        // A loaded save may carry no GuTimeMap. Creating one here lets GameUpdate read and write
        // it without null checks.
        if (this.mUserData.GuTimeMap == null)
        {
            this.mUserData.GuTimeMap = new Dictionary<string, float>();
        }
    }

    void IModel.UnloadUserData()
    {
        // Pending removals are dropped together with the user data, since their IDs refer to that
        // save's ModifierMap.
        this.RemovingModifiers.Clear();
        this.mUserData = null;
    }

    void IModel.AfterLoadUserData()
    {
    }

    void IModel.SaveGame(string path)
    {
        Singleton<DataManager>.Instance.Save(this.mName, this.mUserData, DataType.User, path, 0UL, false);
    }

    public ModifierInfo GetModifierInfoByID(string ID)
    {
        // A null ID returns null, because Dictionary.TryGetValue throws on a null key.
        if (ID == null)
        {
            return null;
        }
        ModifierInfo result;
        this.ModifierInfoMap.TryGetValue(ID, out result);
        return result;
    }

    /// <summary>
    /// Loads one definition from its own folder and attaches its localized text. It is stored only
    /// when the file's ModID equals modID and its text loads. If the text is missing, a warning is
    /// logged and nothing is stored. A file whose ModID differs from modID is skipped without a log
    /// entry.
    /// </summary>
    public void LoadModifierInfoByID(string key, DataType dataType = DataType.Game, ulong modID = 0UL)
    {
        string path = ModifierModel.ModifierInfoPath + key + "/" + key;
        ModifierInfo modifierInfo = Singleton<DataManager>.Instance.Load<ModifierInfo>(path, dataType, null, modID, false);
        if (modifierInfo != null && modifierInfo.ModID == modID)
        {
            LanguageData languageData = Singleton<LocalizationManager>.Instance.LoadLanguageData((int)LocalizationType.Modifier, key, dataType, modID);
            if (languageData != null)
            {
                // The text takes the definition's own ID rather than the folder key.
                languageData.ID = modifierInfo.ID;
                modifierInfo.SetLanguageData(languageData);
                // An indexer assignment rather than Add, so loading the same key again replaces
                // the earlier definition.
                this.ModifierInfoMap[key] = modifierInfo;
                // A definition that names its own texture is marked as using a custom icon.
                if (modifierInfo.TextureName != null)
                {
                    modifierInfo.CustomIcon = true;
                }
            }
            else
            {
                Debug.LogWarning(string.Format("状态信息文本丢失:{0} {1}", modID, key));
            }
            return;
        }
        if (modifierInfo == null)
        {
            Debug.LogWarning(string.Format("状态信息丢失:{0} {1}", modID, key));
        }
    }

    /// <summary>
    /// Pops a pooled instance when one is available and allocates otherwise. The ID comes from the
    /// save's counter, and the instance is registered in the save's ModifierMap, so user data must
    /// be loaded before this is called.
    /// </summary>
    public Modifier GenerateModifier()
    {
        Modifier modifier;
        if (this.ModifierStack.Count > 0)
        {
            modifier = this.ModifierStack.Pop();
        }
        else
        {
            modifier = new Modifier();
        }
        modifier.ID = this.GetNextModifierID();
        this.mUserData.ModifierMap[modifier.ID] = modifier;
        return modifier;
    }

    /// <summary>
    /// Resolves a key through game data. A null or empty key returns null, and so does a key that
    /// is not found.
    /// </summary>
    public string GetStaticModifierID(string key)
    {
        if (string.IsNullOrEmpty(key))
        {
            return null;
        }
        string result;
        this.mGameData.StaticModifierIDMap.TryGetValue(key, out result);
        return result;
    }

    /// <summary>
    /// Removal is deferred: the ID is only queued, and the instance stays in ModifierMap, still
    /// returned by GetModifier, until the next late update. Because the queue is a HashSet, queuing
    /// one ID twice removes it once.
    /// </summary>
    public void RemoveModifier(int modifierID)
    {
        this.RemovingModifiers.Add(modifierID);
    }

    /// <summary>
    /// Pre-increments the save's counter, so a counter of 0 yields ID 1. IDs keep rising within a
    /// save even after instances return to the pool.
    /// </summary>
    private int GetNextModifierID()
    {
        ModifierUserData modifierUserData = this.mUserData;
        int curModifierID = modifierUserData.CurModifierID + 1;
        modifierUserData.CurModifierID = curModifierID;
        return curModifierID;
    }

    public Modifier GetModifier(int modifierID)
    {
        // Returns null when no save is loaded or the ID is unknown.
        if (this.mUserData == null)
        {
            return null;
        }
        Modifier result;
        if (this.mUserData.ModifierMap.TryGetValue(modifierID, out result))
        {
            return result;
        }
        return null;
    }

    /// <summary>
    /// Base groups are searched first, then each mod's groups in map order, so a base group hides a
    /// mod group with the same ID. Every call walks the lists linearly.
    /// </summary>
    public ModifierGroup GetModifierGroup(string id)
    {
        foreach (ModifierGroup modifierGroup in this.mGameData.ModifierGroups)
        {
            if (modifierGroup.ID.Equals(id))
            {
                return modifierGroup;
            }
        }
        foreach (KeyValuePair<ulong, ModifierModGameData> keyValuePair in this.ModGameDataMap)
        {
            if (keyValuePair.Value.ModifierGroups != null)
            {
                foreach (ModifierGroup modifierGroup2 in keyValuePair.Value.ModifierGroups)
                {
                    if (modifierGroup2.ID.Equals(id))
                    {
                        return modifierGroup2;
                    }
                }
            }
        }
        return null;
    }

    public string GetModifierStateDesc(ModifierState state)
    {
        ModifierStateInfo modifierStateInfo;
        if (this.mGameData.ModifierStateInfoMap.TryGetValue((int)state, out modifierStateInfo))
        {
            return Singleton<LocalizationManager>.Instance.GetText(modifierStateInfo.NameID);
        }
        // A state missing from the info map falls back to the shared unknown text.
        return Singleton<LocalizationManager>.Instance.GetText(ConstText.Unknown);
    }

    /// <summary>
    /// Runs every game update for each key in the game data's list. While the leader lacks that
    /// modifier, the key's timer entry is removed. Otherwise the frame's game time is added. For
    /// the two keys handled below, an effect fires once a threshold is reached and the timer
    /// restarts at 0. All other listed keys only accumulate time.
    /// </summary>
    private void GameUpdate()
    {
        Character leader = SingletonMonoBehaviour<CharacterModel>.Instance.Leader;
        foreach (string text in this.mGameData.GuList)
        {
            if (!leader.HasModifier(text))
            {
                // Removing the entry rather than zeroing it still restarts the timer at 0 later,
                // because TryGetValue yields 0 for a missing key.
                this.mUserData.GuTimeMap.Remove(text);
            }
            else
            {
                float num;
                this.mUserData.GuTimeMap.TryGetValue(text, out num);
                num += SingletonMonoBehaviour<TimeModel>.Instance.DeltaGameTime;
                switch (text)
                {
                    case "325":
                        {
                            // With 119.9 stored and a step of 0.2, num becomes 120.1, the effect
                            // plays and 0 is stored, so the surplus 0.1 is discarded.
                            if (num >= 120f)
                            {
                                num = 0f;
                                SingletonMonoBehaviour<AudioManager>.Instance.PlayAudio(SingletonMonoBehaviour<AudioModel>.Instance.GetRandomHallucinateSound());
                                string text2 = Singleton<LocalizationManager>.Instance.GetText("1978");
                                SingletonMonoBehaviour<RecordModel>.Instance.AddRecord(CustomColor.Normal, text2);
                            }
                            break;
                        }
                    case "326":
                        {
                            // Below the 240 threshold the case ends at once, and the updated timer
                            // is still stored after the switch.
                            if (num < 240f)
                            {
                                break;
                            }
                            num = 0f;
                            SingletonMonoBehaviour<AudioManager>.Instance.PlayAudio(SingletonMonoBehaviour<AudioModel>.Instance.GetRandomFartSound());
                            RegionInfo curRegionInfo = SingletonMonoBehaviour<MapModel>.Instance.GetCurRegionInfo();
                            // Pooled list, returned by the Recycle call at the end of this case,
                            // which every branch below reaches.
                            List<CharacterEntity> list = ListPool<CharacterEntity>.Get();
                            // Counts eligible characters that have joined a school. They make the
                            // region count as non-empty but are never picked as targets below.
                            int num2 = 0;
                            foreach (string id in curRegionInfo.EntityIDList)
                            {
                                CharacterEntity characterEntity2 = SingletonMonoBehaviour<MapEntityModel>.Instance.GetEntityData(id) as CharacterEntity;
                                // Only character entities in the current region that are in the
                                // normal state qualify. Entities whose target is the leader, and
                                // targets that are not human, are skipped as well.
                                if (characterEntity2 == null || characterEntity2.State != EntityState.Normal)
                                {
                                    continue;
                                }
                                if (characterEntity2.TargetID == leader.ID)
                                {
                                    continue;
                                }
                                Character chrByID = SingletonMonoBehaviour<CharacterModel>.Instance.GetChrByID(characterEntity2.TargetID);
                                if (chrByID == null || !chrByID.IsHuman())
                                {
                                    continue;
                                }
                                if (chrByID.IsJoinedSchool())
                                {
                                    num2++;
                                }
                                else
                                {
                                    list.Add(characterEntity2);
                                }
                            }
                            // The outcome is tried in order: nobody eligible gives one message,
                            // otherwise a 30% roll gives another, and otherwise one of three cases
                            // is picked.
                            if (list.Count == 0 && num2 == 0)
                            {
                                string text3 = Singleton<LocalizationManager>.Instance.GetText("1980");
                                SingletonMonoBehaviour<RecordModel>.Instance.AddRecord(CustomColor.Normal, text3);
                            }
                            else if (UnityEngine.Random.value < 0.3f)
                            {
                                string text4 = Singleton<LocalizationManager>.Instance.GetText("1981");
                                SingletonMonoBehaviour<RecordModel>.Instance.AddRecord(CustomColor.Normal, text4);
                            }
                            else
                            {
                                int num3;
                                // When only school members are present the list is empty, so case
                                // 0, which affects the leader alone, is forced. Otherwise the int
                                // overload of Range has an exclusive upper bound, so it picks 0, 1
                                // or 2.
                                if (list.Count == 0)
                                {
                                    num3 = 0;
                                }
                                else
                                {
                                    num3 = UnityEngine.Random.Range(0, 3);
                                }
                                switch (num3)
                                {
                                    case 0:
                                        {
                                            string text5 = Singleton<LocalizationManager>.Instance.GetText("1982");
                                            SingletonMonoBehaviour<RecordModel>.Instance.AddRecord(CustomColor.Normal, text5);
                                            leader.AddModifier("327", 720, 1);
                                            break;
                                        }
                                    case 1:
                                        {
                                            string text6 = Singleton<LocalizationManager>.Instance.GetText("1983");
                                            SingletonMonoBehaviour<RecordModel>.Instance.AddRecord(CustomColor.Normal, text6);
                                            // Picks from 1 up to min(count, 4) targets, because
                                            // Range's int upper bound is exclusive. With 2
                                            // candidates it yields 0 or 1, plus 1 gives 1 or 2.
                                            // With 10 candidates it gives 1 to 4. Shuffling first
                                            // makes the first num4 entries a random subset, and
                                            // num4 never exceeds the list count.
                                            int num4 = UnityEngine.Random.Range(0, Mathf.Min(list.Count, 4)) + 1;
                                            list.RandomSort<CharacterEntity>();
                                            for (int i = 0; i < num4; i++)
                                            {
                                                CharacterEntity characterEntity = list[i];
                                                Character target = characterEntity.GetTarget<Character>();
                                                target.AddModifier("328", 720, 1);
                                                text6 = Singleton<LocalizationManager>.Instance.FormatTextID("1984", target.GetName());
                                                SingletonMonoBehaviour<RecordModel>.Instance.AddRecord(CustomColor.Normal, text6);
                                            }
                                            break;
                                        }
                                    case 2:
                                        {
                                            // Case 2 is only reachable when the list is non-empty,
                                            // so there is always an entity to pick.
                                            CharacterEntity randomValue = list.GetRandomValue<CharacterEntity>();
                                            Character target2 = randomValue.GetTarget<Character>();
                                            string text7 = Singleton<LocalizationManager>.Instance.FormatTextID("1985", target2.GetName());
                                            SingletonMonoBehaviour<RecordModel>.Instance.AddRecord(CustomColor.Normal, text7);
                                            // Lowers that character's impression of the leader by
                                            // 3000, reported through the record log.
                                            randomValue.ChangeImpressionOfLeader(-3000, true, MsgShowType.Record);
                                            break;
                                        }
                                }
                            }
                            ListPool<CharacterEntity>.Recycle(list);
                            break;
                        }
                }
                // Stored after the switch, so both ordinary increments and the resets to 0 are
                // kept in the save.
                this.mUserData.GuTimeMap[text] = num;
            }
        }
    }

    /// <summary>
    /// Applies the removals queued by RemoveModifier once per late update. Each instance found is
    /// reset, pushed onto the pool and removed from ModifierMap, unknown IDs are ignored, and the
    /// queue is emptied. Removals requested during the update leave ModifierMap unchanged until
    /// this point.
    /// </summary>
    private void GameLateUpdate()
    {
        if (this.RemovingModifiers.Count > 0)
        {
            foreach (int key in this.RemovingModifiers)
            {
                Modifier modifier;
                if (this.mUserData.ModifierMap.TryGetValue(key, out modifier))
                {
                    modifier.Reset();
                    this.ModifierStack.Push(modifier);
                    this.mUserData.ModifierMap.Remove(key);
                }
            }
            this.RemovingModifiers.Clear();
        }
    }

    /// <summary>
    /// Creates a blank definition whose name and description are placeholders: ID 42 gets "name 42"
    /// and "desc 42", with empty effect and removal text. Add throws when the ID already exists,
    /// unlike CloneModifierInfo, which returns null. Nothing is written to disk until
    /// SaveModifierInfo runs.
    /// </summary>
    public ModifierInfo AddModifierInfo(string newID, ulong modID)
    {
        ModifierInfo modifierInfo = new ModifierInfo();
        modifierInfo.GroupID = null;
        modifierInfo.ID = newID;
        modifierInfo.ModID = modID;
        LanguageData languageData = new LanguageData();
        languageData.ID = modifierInfo.ID;
        languageData.Type = (int)LocalizationType.Modifier;
        languageData.Map = new Dictionary<string, string>();
        languageData.SetText("Name", "name " + modifierInfo.ID);
        languageData.SetText("Desc", "desc " + modifierInfo.ID);
        languageData.SetText("EffectDesc", string.Empty);
        languageData.SetText("RemoveDesc", string.Empty);
        modifierInfo.SetLanguageData(languageData);
        this.ModifierInfoMap.Add(modifierInfo.ID, modifierInfo);
        return modifierInfo;
    }

    /// <summary>
    /// Deletes the definition's folder from the storage chosen by its ModID, then drops it from the
    /// map. An unknown ID does nothing.
    /// </summary>
    public void DeleteModifierInfo(string id)
    {
        ModifierInfo modifierInfoByID = this.GetModifierInfoByID(id);
        if (modifierInfoByID != null)
        {
            DataType dataTypeByModID = ModManager.GetDataTypeByModID(modifierInfoByID.ModID);
            Singleton<DataManager>.Instance.DeleteDir(ModifierModel.ModifierInfoPath + id, dataTypeByModID, null, modifierInfoByID.ModID);
            this.ModifierInfoMap.Remove(id);
        }
    }

    public ModifierModGameData GetModGameData(ulong modID)
    {
        ModifierModGameData result;
        // Returns null when the mod has no game data.
        this.ModGameDataMap.TryGetValue(modID, out result);
        return result;
    }

    /// <summary>
    /// Replaces any existing data for the mod with an entry holding an empty group list.
    /// </summary>
    public ModifierModGameData AddModGameData(ulong modID)
    {
        ModifierModGameData modifierModGameData = new ModifierModGameData();
        modifierModGameData.ModifierGroups = new List<ModifierGroup>();
        this.ModGameDataMap[modID] = modifierModGameData;
        return modifierModGameData;
    }

    /// <summary>
    /// Mod ID 0 saves the base game data through the global manager. Any other ID writes that mod's
    /// game data file, and does nothing if the mod has no entry in the map.
    /// </summary>
    public void SaveInfo(ulong modID)
    {
        if (modID != 0UL)
        {
            DataType dataTypeByModID = ModManager.GetDataTypeByModID(modID);
            ModifierModGameData data;
            if (this.ModGameDataMap.TryGetValue(modID, out data))
            {
                Singleton<DataManager>.Instance.Save(this.mName, data, dataTypeByModID, null, modID, false);
                return;
            }
        }
        else
        {
            SingletonMonoBehaviour<GlobalManager>.Instance.SaveGameData(GameDataType.Modifier);
        }
    }

    public void SaveModifierInfo(string ID)
    {
        ModifierInfo modifierInfoByID = this.GetModifierInfoByID(ID);
        this.SaveModifierInfo(modifierInfoByID);
    }

    /// <summary>
    /// A null definition is ignored. Trigger ModIDs are overwritten with the definition's ModID
    /// before writing, so triggers are saved under the same mod as their definition. The definition
    /// and its text are saved separately, the text only when it is present.
    /// </summary>
    public void SaveModifierInfo(ModifierInfo modifierInfo)
    {
        if (modifierInfo == null)
        {
            return;
        }
        if (modifierInfo.TriggerMap != null)
        {
            foreach (KeyValuePair<string, Trigger> keyValuePair in modifierInfo.TriggerMap)
            {
                keyValuePair.Value.ModID = modifierInfo.ModID;
            }
        }
        DataType dataTypeByModID = ModManager.GetDataTypeByModID(modifierInfo.ModID);
        Singleton<DataManager>.Instance.Save(ModifierModel.ModifierInfoPath + modifierInfo.ID + "/" + modifierInfo.ID, modifierInfo, dataTypeByModID, null, modifierInfo.ModID, false);
        if (modifierInfo.GetLanguageData() != null)
        {
            Singleton<LocalizationManager>.Instance.SaveLanguageData((int)LocalizationType.Modifier, modifierInfo.ID, modifierInfo.GetLanguageData(), modifierInfo.ModID);
        }
    }

    /// <summary>
    /// Saves every definition whose ModID equals modID. With 0, these are the base definitions.
    /// </summary>
    public void SaveAllModifierInfo(ulong modID)
    {
        foreach (ModifierInfo modifierInfo in this.ModifierInfoMap.Values)
        {
            if (modifierInfo.ModID == modID)
            {
                this.SaveModifierInfo(modifierInfo);
            }
        }
    }

    /// <summary>
    /// Returns null if newID is already taken. The copy receives newID and modID, and its triggers
    /// are moved to modID. Its text comes from a separate clone of the original's language data,
    /// with the ID set to newID. The original must have language data.
    /// </summary>
    public ModifierInfo CloneModifierInfo(ModifierInfo originModifierInfo, string newID, ulong modID)
    {
        if (this.ModifierInfoMap.ContainsKey(newID))
        {
            return null;
        }
        ModifierInfo modifierInfo = originModifierInfo.CloneObject(false);
        if (modifierInfo.TriggerMap != null)
        {
            foreach (KeyValuePair<string, Trigger> keyValuePair in modifierInfo.TriggerMap)
            {
                keyValuePair.Value.ModID = modID;
            }
        }
        modifierInfo.ID = newID;
        modifierInfo.ModID = modID;
        this.ModifierInfoMap.Add(modifierInfo.ID, modifierInfo);
        LanguageData languageData = originModifierInfo.GetLanguageData().CloneObject(true);
        languageData.ID = newID;
        modifierInfo.SetLanguageData(languageData);
        return modifierInfo;
    }
    
    /// <summary>
    /// Comparison for sorting definition IDs. Buffs come first, then MartialActive entries. Two
    /// MartialActive entries fall straight to Util.numericComparer on their IDs. Other pairs
    /// compare poison first, then entries with over-time effects, then the ID comparer. So a buff
    /// with ID 10 sorts before a non-buff with ID 2. Both IDs must resolve to definitions.
    /// </summary>
    public int SortModifierList(string id1, string id2)
    {
        ModifierInfo modifierInfoByID = this.GetModifierInfoByID(id1);
        ModifierInfo modifierInfoByID2 = this.GetModifierInfoByID(id2);
        bool flag = modifierInfoByID.HasFlag(ModifierFlags.IsBuff);
        bool flag2 = modifierInfoByID2.HasFlag(ModifierFlags.IsBuff);
        if (flag != flag2)
        {
            if (flag)
            {
                return -1;
            }
            return 1;
        }
        else
        {
            bool flag3 = modifierInfoByID.HasFlag(ModifierFlags.MartialActive);
            bool flag4 = modifierInfoByID2.HasFlag(ModifierFlags.MartialActive);
            if (flag3 != flag4)
            {
                if (flag3)
                {
                    return -1;
                }
                return 1;
            }
            else if(!flag3)
            {
                bool flag5 = modifierInfoByID.HasFlag(ModifierFlags.Poison);
                bool flag6 = modifierInfoByID2.HasFlag(ModifierFlags.Poison);
                if (flag5 != flag6)
                {
                    if (flag5)
                    {
                        return -1;
                    }
                    return 1;
                }
                else
                {
                    bool flag7 = modifierInfoByID.EffectOverTimes != null;
                    bool flag8 = modifierInfoByID2.EffectOverTimes != null;
                    if (flag7 != flag8)
                    {
                        if (flag7)
                        {
                            return -1;
                        }
                        return 1;
                    }
                    else
                    {
                        return Util.numericComparer.Compare(modifierInfoByID.ID, modifierInfoByID2.ID);
                    }
                }
            }
            else
            {
                return Util.numericComparer.Compare(modifierInfoByID.ID, modifierInfoByID2.ID);
            }
        }
    }
    
    /// <summary>
    /// Saves the mod's definitions first and then its game data. With modID 0, the base data is
    /// saved instead.
    /// </summary>
    void IModel.SaveMod(ulong modID)
    {
        this.SaveAllModifierInfo(modID);
        this.SaveInfo(modID);
    }

    /// <summary>
    /// Starts empty so that lookups and AddModifierInfo work before loading.
    /// LoadAllInfoFromApplicationPath swaps in the loaded map, and the private setter keeps
    /// replacement inside this model.
    /// </summary>
    public Dictionary<string, ModifierInfo> ModifierInfoMap { get; private set; } = new Dictionary<string, ModifierInfo>();
    
    /// <summary>
    /// Modifier IDs queued by RemoveModifier. GameLateUpdate drains them, and UnloadUserData clears
    /// them.
    /// </summary>
    private HashSet<int> RemovingModifiers = new HashSet<int>();
}
