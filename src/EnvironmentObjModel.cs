/*
 * Keeps the environment object definitions (infos keyed by string ID, each carrying localized
 * text) and the per-save instances (data records keyed by an increasing int ID), and moves both to
 * and from storage. Base infos come from one packed file at LoadInfo, which PackGameData writes in
 * the same DataMap/TextMap shape. Mod infos are loaded one at a time through GetEnvObjInfo, which
 * also caches them, and the UnloadModGameData event drops them again. Each info is saved to its
 * own folder with its language data, and renaming an info also updates MapEntityModel.
 * LoadUserData must load or create the user data before GenerateEnvObjData, RemoveEnvObjData or
 * SaveGame are used.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using Custom.Distribution;


public class EnvironmentObjModel : ModelBase<EnvironmentObjModel>, IModel
{
    private ILogService mLogService;
    public EnvironmentObjUserData mUserData;
    /// <summary>
    /// Cache of infos by info ID, holding base, mod and newly created infos together; LoadInfo
    /// replaces the whole instance with the packed map.
    /// </summary>
    public Dictionary<string, EnvironmentObjInfo> mEnvObjInfoDict;

    private const string mSaveDir = "EnvironmentObj/";
    /// <summary>
    /// Both placeholders take the info ID, so ID "tree" gives "EnvironmentObj/tree/tree" and each
    /// info sits in a folder named after it, which RemoveEnvObjInfo deletes via mSaveDir.
    /// </summary>
    private const string mSavePath = "EnvironmentObj/{0}/{0}";


    void IModel.InitModel(ILogService logService)
    {
        mLogService = logService;
        mName = "EnvironmentObj";
        mEnvObjInfoDict = new Dictionary<string, EnvironmentObjInfo>();
        // Registered once here; a mod ID of 0 on this event unloads every mod-owned info.
        EventDispatcher.AddListener<ulong>("UnloadModGameData", UnloadModGameData);
    }

    void IModel.LoadUserData(string path, List<ulong> srcModList, List<ulong> newModList)
    {
        if (path != null)
        {
            // Read from the user area of the given save path under the same key that SaveGame
            // writes.
            mUserData = Singleton<DataManager>.Instance.Load<EnvironmentObjUserData>(mName + "/" + mName, DataType.User, path);
            if (mUserData == null)
            {
                // A failed load flags the save as unverified and leaves mUserData null;
                // GetEnvObjData then returns null, and the methods that dereference mUserData need
                // a loaded record.
                GlobalManager.VerificationFailed = true;
                return;
            }
        }
        else
        {
            // New game: a MaxID of -1 makes the first generated data ID 0.
            mUserData = new EnvironmentObjUserData { MaxID = -1, mEnvObjDataDict = new Dictionary<int, EnvironmentObjData>() };
        }
    }

    void IModel.UnloadUserData()
    {
        mUserData = null;
    }

    void IModel.AfterLoadUserData()
    {
    }

    void IModel.LoadGameData()
    {
    }

    void IModel.LoadInfo()
    {
        LoadAllEnvObjInfoFromApplicationPath();
    }

    void IModel.AfterLoadGameData()
    {
    }

    public override void PackGameData()
    {
        BuildPackData<EnvironmentObjInfo> buildPackData = new BuildPackData<EnvironmentObjInfo>
        {
            DataMap = mEnvObjInfoDict,
            TextMap = new Dictionary<string, LanguageData>(),
        };
        // Text is stored beside the data under the same info ID key, which
        // LoadAllEnvObjInfoFromApplicationPath uses to reattach it.
        foreach (KeyValuePair<string, EnvironmentObjInfo> item in mEnvObjInfoDict)
        {
            buildPackData.TextMap.Add(item.Key, item.Value.GetLanguageData());
        }
        string path = SingletonMonoBehaviour<GlobalManager>.Instance.GetPackGameDataDir("EnvironmentObj");
        LitJson.JsonMapper.ToJson(path, buildPackData, true);
    }

    void IModel.SaveMod(ulong modID)
    {
        SaveAllEnvObjInfo(modID);
    }

    void IModel.LoadModGameData(ModInfo modInfo)
    {
        var tuple = ModManager.GetDataTypeAndModID(modInfo);
        DataType dataType = tuple.Item1;
        ulong modID = tuple.Item2;
        List<string> modPaths = modInfo.GetModPaths(mName);
        for (int i = 0; i < modPaths.Count; i++)
        {
            // Each mod path is passed as the info ID; GetEnvObjInfo caches the result only if its
            // stored ModID matches this mod.
            GetEnvObjInfo(modPaths[i], dataType, modID);
        }
    }

    int IModel.GetModFileCount(ModInfo modInfo)
    {
        var tuple = ModManager.GetDataTypeAndModID(modInfo);
        DataType dataType = tuple.Item1;
        ulong modID = tuple.Item2;
        List<string> modPaths = modInfo.GetModPaths(mName);
        // The list from GetModPaths is emptied and refilled with the folder names found under
        // EnvironmentObj/ for this mod, so the count is of info folders in storage.
        modPaths.Clear();
        Singleton<DataManager>.Instance.GetAllDirName(ref modPaths, EnvironmentObjModel.mSaveDir, dataType, -1, modID);
        return modPaths.Count;
    }

    private void UnloadModGameData(ulong modID)
    {
        // IDs are gathered first because removing from a Dictionary while enumerating it throws;
        // the pooled list is returned when the using block ends.
        using (ListPool<string>.Block(out List<string> infoIDList))
        {
            foreach (KeyValuePair<string, EnvironmentObjInfo> item in mEnvObjInfoDict)
            {
                EnvironmentObjInfo envObjInfo = item.Value;
                // Base infos have ModID 0 and are kept; modID 0 means every mod. E.g. modID 7
                // removes infos with ModID 7 and keeps those with 0 or 9.
                if (envObjInfo.ModID > 0 && (modID == 0 || modID == envObjInfo.ModID))
                {
                    infoIDList.Add(envObjInfo.ID);
                }
            }
            for (int i = 0; i < infoIDList.Count; i++)
            {
                string infoID = infoIDList[i];
                mEnvObjInfoDict.Remove(infoID);
            }
        }
    }

    void IModel.SaveGame(string path)
    {
        Singleton<DataManager>.Instance.Save(mName + "/" + mName, mUserData, DataType.User, path);
    }

    public EnvironmentObjData GenerateEnvObjData(string infoID)
    {
        EnvironmentObjData envObjData = new EnvironmentObjData();
        // Pre-increment: MaxID 4 gives the new record ID 5 and leaves MaxID at 5, so IDs are not
        // reused after RemoveEnvObjData.
        envObjData.ID = ++mUserData.MaxID;
        envObjData.InfoID = infoID;
        envObjData.IsOn = false;
        mUserData.mEnvObjDataDict.Add(mUserData.MaxID, envObjData);
        return envObjData;
    }

    public EnvironmentObjData GetEnvObjData(int dataID)
    {
        if (mUserData == null)
        {
            return null;
        }
        mUserData.mEnvObjDataDict.TryGetValue(dataID, out var envObjData);
        return envObjData;
    }

    public EnvironmentObjInfo GetEnvObjInfo(string infoID, DataType dataType = DataType.Game, ulong modID = 0)
    {
        if (string.IsNullOrEmpty(infoID))
        {
            return null;
        }
        // Cache miss: try storage at EnvironmentObj/{id}/{id} in the requested data area.
        if (!(mEnvObjInfoDict.TryGetValue(infoID, out var value)))
        {
            value = Singleton<DataManager>.Instance.Load<EnvironmentObjInfo>(string.Format(mSavePath, infoID), dataType, null, modID);
            // An info whose stored ModID differs from the requested one is returned but neither
            // cached nor given language data.
            if (value != null && value.ModID == modID)
            {
                mEnvObjInfoDict.Add(infoID, value);
                LanguageData languageData = Singleton<LocalizationManager>.Instance.LoadLanguageData((int)LocalizationType.EnvironmentObj, infoID, dataType, modID);
                // Without saved text, a fresh map holding a placeholder default name is attached,
                // so every cached info has language data.
                if (languageData == null)
                {
                    languageData = new LanguageData()
                    {
                        Type = (int)LocalizationType.EnvironmentObj,
                        ID = value.ID,
                        Map = new Dictionary<string, string>()
                    };
                    languageData.SetText(nameof(EnvironmentObjText.DefaultName), "未命名");
                }
                value.SetLanguageData(languageData);
            }
        }
        return value;
    }

    private void LoadAllEnvObjInfoFromApplicationPath()
    {
        // On failure the error is logged and the dictionary keeps what it had, which is empty
        // after InitModel.
        BuildPackData<EnvironmentObjInfo> buildPackData = Singleton<DataManager>.Instance.Load<BuildPackData<EnvironmentObjInfo>>("EnvironmentObj/EnvironmentObjInfo", DataType.Game);
        if (buildPackData == null)
        {
            mLogService.LogError(mName + "读取游戏数据失败。");
            return;
        }
        // Replaces the dictionary instance, so a map obtained earlier from GetAllEnvObjInfoMap
        // still points at the old one.
        mEnvObjInfoDict = buildPackData.DataMap;
        foreach (KeyValuePair<string, EnvironmentObjInfo> item in mEnvObjInfoDict)
        {
            if (buildPackData.TextMap.TryGetValue(item.Key, out var value))
            {
                // Type is set on load rather than taken from the packed text.
                value.Type = (int)LocalizationType.EnvironmentObj;
                item.Value.SetLanguageData(value);
            }
        }
        // Text now lives on each info, so the packed text map is dropped.
        buildPackData.TextMap = null;
    }

    public Dictionary<string, EnvironmentObjInfo> GetAllEnvObjInfoMap()
    {
        // Returns the live dictionary; changes by callers affect the model.
        return mEnvObjInfoDict;
    }

    public void RemoveEnvObjData(int dataID)
    {
        mUserData.mEnvObjDataDict.Remove(dataID);
    }

    public void SaveAllEnvObjInfo(ulong modID)
    {
        foreach (KeyValuePair<string, EnvironmentObjInfo> item in mEnvObjInfoDict)
        {
            string envObjID = item.Key;
            EnvironmentObjInfo envObjInfo = item.Value;
            // ModID 0 saves base infos; the same ID is passed to MapEntityModel so the matching
            // entity info is saved too.
            if (envObjInfo.ModID == modID)
            {
                SaveEnvObjInfo(envObjInfo);
                SingletonMonoBehaviour<MapEntityModel>.Instance.SaveEntityInfo(envObjID);
            }
        }
    }

    public void SaveEnvObjInfo(string envObjID)
    {
        // Goes through GetEnvObjInfo, so an ID not yet cached may first be loaded from the game
        // area with mod ID 0.
        EnvironmentObjInfo envObjInfo = GetEnvObjInfo(envObjID);
        if (envObjInfo != null)
        {
            SaveEnvObjInfo(envObjInfo);
        }
    }

    public void SaveEnvObjInfo(EnvironmentObjInfo info)
    {
        // The storage area follows the info's own ModID.
        DataType dataType = ModManager.GetDataTypeByModID(info.ModID);
        Singleton<DataManager>.Instance.Save(string.Format(mSavePath, info.ID), info, dataType, null, info.ModID);
        LanguageData languageData = info.GetLanguageData();
        // Empty strings are removed from the live map before saving, for each text type from
        // DefaultName up to but not including Count.
        for (EnvironmentObjText textType = EnvironmentObjText.DefaultName; textType < EnvironmentObjText.Count; textType++)
        {
            string key = textType.FastToString((int)textType);
            if (languageData.Map.TryGetValue(key, out var value) && value.Length == 0)
            {
                languageData.Map.Remove(key);
            }
        }
        Singleton<LocalizationManager>.Instance.SaveLanguageData((int)LocalizationType.EnvironmentObj, info.ID, languageData, info.ModID);
    }

    public EnvironmentObjInfo AddEnvObjInfo(string ID, ulong modID)
    {
        // Returns null when the ID is taken, leaving the existing info untouched.
        if (!mEnvObjInfoDict.ContainsKey(ID))
        {
            EnvironmentObjInfo environmentObjInfo = new EnvironmentObjInfo
            {
                ID = ID,
                ModID = modID
            };
            LanguageData languageData = new LanguageData
            {
                Type = (int)LocalizationType.EnvironmentObj,
                ID = ID,
                Map = new Dictionary<string, string>()
            };
            languageData.SetText(nameof(EnvironmentObjText.DefaultName), "未命名");
            environmentObjInfo.SetLanguageData(languageData);
            mEnvObjInfoDict.Add(environmentObjInfo.ID, environmentObjInfo);
            return environmentObjInfo;
        }
        return null;
    }

    public EnvironmentObjInfo CopyEnvObjInfo(string ID, ulong modID, EnvironmentObjInfo srcInfo)
    {
        if (!mEnvObjInfoDict.ContainsKey(ID))
        {
            EnvironmentObjInfo environmentObjInfo = srcInfo.CloneObject(false);
            environmentObjInfo.ID = ID;
            environmentObjInfo.ModID = modID;
            // The copy gets its own language data object with its ID set to the new ID, so the
            // source keeps its text record.
            LanguageData languageData = srcInfo.GetLanguageData().CloneObject(true);
            languageData.ID = ID;
            environmentObjInfo.SetLanguageData(languageData);
            mEnvObjInfoDict.Add(environmentObjInfo.ID, environmentObjInfo);
            return environmentObjInfo;
        }
        return null;
    }

    public void RemoveEnvObjInfo(string infoID)
    {
        if (mEnvObjInfoDict.TryGetValue(infoID, out var value))
        {
            DataType dataType = ModManager.GetDataTypeByModID(value.ModID);
            Singleton<DataManager>.Instance.DeleteDir(mSaveDir + infoID, dataType, null, value.ModID);
            mEnvObjInfoDict.Remove(infoID);
        }
    }

    /// <summary>
    /// Renames an info, or removes it when targetID is null; returns false for identical IDs, a
    /// target ID already in use, or an unknown srcID.
    /// </summary>
    public bool SetEnvObjID(string srcID, string targetID)
    {
        bool result = false;
        if (srcID != targetID)
        {
            if (targetID != null && mEnvObjInfoDict.ContainsKey(targetID))
            {
                return false;
            }
            if (mEnvObjInfoDict.TryGetValue(srcID, out var value))
            {
                if (targetID != null)
                {
                    value.ID = targetID;
                    LanguageData languageData = value.GetLanguageData();
                    languageData.ID = targetID;
                }
                // The map entity keyed by the old ID is retargeted and re-keyed through
                // MapEntityModel.
                var aLLMapEntityInfoMap = SingletonMonoBehaviour<MapEntityModel>.Instance.GetALLMapEntityInfoMap();
                if (aLLMapEntityInfoMap.TryGetValue(srcID, out var value2))
                {
                    if (targetID != null)
                    {
                        value2.TargetID = targetID;
                    }
                    SingletonMonoBehaviour<MapEntityModel>.Instance.SetEntityInfoID(value2.ID, targetID);
                }
                if (targetID != null)
                {
                    // Saved under the new ID before RemoveEnvObjInfo deletes the old folder and
                    // key; the same info object stays reachable under targetID.
                    mEnvObjInfoDict[targetID] = value;
                    SaveEnvObjInfo(targetID);
                }
                RemoveEnvObjInfo(srcID);
                result = true;
            }
        }
        return result;
    }
}
