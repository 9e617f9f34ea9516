/*
 * Manages knowledge definitions and the player's collected knowledge. Definitions live in
 * mKnowledgeInfoMap. LoadInfo fills it from a packed bundle, LoadModGameData adds entries from
 * per-directory files, and UnloadModGameData removes entries by mod. Lookups fall back to the
 * built-in entries in mGameData. User data records which book items and knowledge IDs were
 * collected, and AfterLoadUserData prunes entries that no longer resolve, so definitions and item
 * data must already be loaded. Editor methods add, clone, rename, delete and save definitions, and
 * a rename rewrites every stored reference to the old ID.
 */
using System;
using System.Collections.Generic;
using Custom.Distribution;
using DG.Tweening;
using LitJson;
using UnityEngine;
using UnityEngine.UI;

public class KnowledgeModel : ModelBase<KnowledgeModel>, IModel
{
    private ILogService mLogService;

    // key为知识ID，value为知识数据
    private Dictionary<string, KnowledgeSkillInfo> mKnowledgeInfoMap = new Dictionary<string, KnowledgeSkillInfo>();

    /// <summary>
    /// Base term of KnowledgeSkillData.GetRequireExp; at level 0 the tier term there is negative,
    /// so the first level needs 2860 exp rather than 6160.
    /// </summary>
    public const int MinExp = 6160;
    /// <summary>
    /// The Lvl setter clamps to 0..500, and GetKnowledgeRankByLevel maps 500 to rank 10.
    /// </summary>
    public const int MaxLevel = 500; // 知识最大等级

    /// <summary>
    /// Set by LoadGameData and read directly by lookups, rank queries, compete names and school
    /// data, so those calls expect game data to have loaded.
    /// </summary>
    public KnowledgeGameData mGameData;
    /// <summary>
    /// Null after UnloadUserData until the next LoadUserData; the HasCollect queries check for
    /// that, but the other user-data methods expect it to be set.
    /// </summary>
    public KnowledgeUserData mUserData;

    /// <summary>
    /// Each knowledge is stored at Knowledge/{id}/{id}, and DeleteKnowledgeInfo removes the whole
    /// Knowledge/{id} directory.
    /// </summary>
    const string KnowledgeInfoPath = "Knowledge/";

    #region IModel

    /// <summary>
    /// The UnloadModGameData listener drops mod-sourced definitions when a mod is unloaded; an
    /// event with modID 0 drops every mod entry.
    /// </summary>
    void IModel.InitModel(ILogService logService)
    {
        mLogService = logService;
        mName = "Knowledge";

        EventDispatcher.AddListener<ulong>("UnloadModGameData", UnloadModGameData);
    }

    /// <summary>
    /// A null path means no save to read, so empty maps are created; a failed load falls back to
    /// the same empty maps. The mod lists are not used here.
    /// </summary>
    void IModel.LoadUserData(string path, List<ulong> srcModList, List<ulong> newModList)
    {
        if (path != null)
        {
            mUserData = Singleton<DataManager>.Instance.Load<KnowledgeUserData>(mName, DataType.User, path);
            if (mUserData == null)
            {
                mUserData = new KnowledgeUserData()
                {
                    CollectedKnowledgeBookMap = new Dictionary<string, bool>(),
                    CollectedKnowledgeMap = new Dictionary<string, bool>()
                };
            }
        }
        else
        {
            mUserData = new KnowledgeUserData()
            {
                CollectedKnowledgeBookMap = new Dictionary<string, bool>(),
                CollectedKnowledgeMap = new Dictionary<string, bool>()
            };
        }
    }

    void IModel.UnloadUserData()
    {
        mUserData = null;
    }

    void IModel.SaveGame(string path)
    {
        Singleton<DataManager>.Instance.Save(mName, mUserData, DataType.User, path);
    }

    /// <summary>
    /// Removes collected book IDs that ItemModel no longer knows and knowledge IDs that
    /// GetKnowledgeInfoByID cannot resolve. IDs are gathered first and removed after each loop
    /// because a Dictionary cannot change while it is enumerated. The pooled list is cleared
    /// between the two passes and released when the using block ends.
    /// </summary>
    void IModel.AfterLoadUserData()
    {
        using (ListPool<string>.Block(out var removeList))
        {
            if (mUserData.CollectedKnowledgeBookMap == null)
            {
                mUserData.CollectedKnowledgeBookMap = new Dictionary<string, bool>();
            }

            foreach (var kv in mUserData.CollectedKnowledgeBookMap)
            {
                if (SingletonMonoBehaviour<ItemModel>.Instance.TryGetItemInfo(kv.Key, out var itemInfo) == false)
                {
                    removeList.Add(kv.Key);
                }
            }
            foreach (var infoID in removeList)
            {
                mUserData.CollectedKnowledgeBookMap.Remove(infoID);
            }
            removeList.Clear();

            if (mUserData.CollectedKnowledgeMap == null)
            {
                mUserData.CollectedKnowledgeMap = new Dictionary<string, bool>();
            }

            // 删除那些不存在知识
            foreach (var kv in mUserData.CollectedKnowledgeMap)
            {
                if (GetKnowledgeInfoByID(kv.Key) == null)
                {
                    removeList.Add(kv.Key);
                }
            }
            foreach (var id in removeList)
            {
                mUserData.CollectedKnowledgeMap.Remove(id);
            }
        }
    }

    void IModel.LoadGameData()
    {
        // On failure only an error is logged and loading carries on.
        if (SingletonMonoBehaviour<GlobalManager>.Instance.TryGetGameData(GameDataType.Knowledge, out mGameData) == false)
        {
            mLogService.LogError(mName + "Model 游戏数据加载失败");
        }
    }

    void IModel.LoadInfo()
    {
        LoadAllInfoFromApplicationPath();
    }

    void IModel.AfterLoadGameData()
    {
    }

    #endregion

    #region BuildPackData

    /// <summary>
    /// Writes the map plus a per-ID text map in the BuildPackData shape that
    /// LoadAllInfoFromApplicationPath reads back.
    /// </summary>
    public override void PackGameData()
    {
        var gameData = new BuildPackData<KnowledgeSkillInfo>();

        // The live map is assigned by reference, not copied into the pack object.
        gameData.DataMap = mKnowledgeInfoMap;
        gameData.TextMap = new Dictionary<string, LanguageData>();

        foreach (var kv in mKnowledgeInfoMap)
        {
            // Add cannot hit a duplicate here because the keys come from the dictionary being
            // iterated.
            gameData.TextMap.Add(kv.Key, kv.Value.GetLanguageData());
        }

        JsonMapper.ToJson(SingletonMonoBehaviour<GlobalManager>.Instance.GetPackGameDataDir(mName), gameData, true);
    }

    // 添加知识游戏数据
    public void LoadModGameData(ModInfo modInfo)
    {
        if (modInfo == null)
        {
            return;
        }

        // The list from GetModPaths may already hold names filled in by GetModFileCount; when it
        // is null, LoadAllSkillInfo scans the folder itself.
        var (dataType, modID) = ModManager.GetDataTypeAndModID(modInfo);
        LoadAllSkillInfo(dataType, modID, modInfo.GetModPaths(mName));
    }

    // 删除Mod产生的数据
    public void UnloadModGameData(ulong modID)
    {
        // Only entries with a nonzero ModID are removed, so built-in entries (ModID 0) survive
        // even when modID 0 asks for every mod to be dropped.
        using (ListPool<string>.Block(out var removeList))
        {
            foreach (var kv in mKnowledgeInfoMap)
            {
                var skillInfo = kv.Value;
                if (skillInfo.ModID > 0 && (modID == 0 || modID == skillInfo.ModID))
                {
                    removeList.Add(skillInfo.ID);
                }
            }

            for (int i = 0; i < removeList.Count; i++)
            {
                var id = removeList[i];
                mKnowledgeInfoMap.Remove(id);
            }
        }
    }

    // 加载所有知识信息
    public Dictionary<string, KnowledgeSkillInfo> GetAllKnowledgeSkillInfos()
    {
        // Returns the live map, so changes made by the caller act on the model directly.
        return mKnowledgeInfoMap;
    }

    // 获取知识信息
    public KnowledgeSkillInfo GetKnowledgeInfoByID(string key)
    {
        if (string.IsNullOrEmpty(key))
        {
            return null;
        }

        if (mKnowledgeInfoMap.TryGetValue(key, out var info) == false)
        {
            mGameData.BuiltinDatas.TryGetValue(key, out info);
        }
        return info;
    }

    /// <summary>
    /// The loaded info is kept only when its ModID equals the requested one, so a file claiming
    /// another mod is skipped without a warning. Missing text gets placeholder Name and Desc
    /// entries. A second load of the same key overwrites the first.
    /// </summary>
    private void LoadKnowledgeSkillInfoByID(string key, DataType dataType = DataType.Game, ulong modID = 0)
    {
        string path = KnowledgeInfoPath + key + "/" + key;
        var skillInfo = Singleton<DataManager>.Instance.Load<KnowledgeSkillInfo>(path, dataType, null, modID);
        if (skillInfo != null && skillInfo.ModID == modID)
        {
            var languageData = Singleton<LocalizationManager>.Instance.LoadLanguageData((int)LocalizationType.Knowledge, key, dataType, modID);
            if (languageData == null)
            {
                languageData = new LanguageData() { ID = skillInfo.ID, Type = (int)LocalizationType.Knowledge, Map = new Dictionary<string, string>() { { "Name", "文本丢失" }, { "Desc", "文本丢失" } } };
            }

            skillInfo.SetLanguageData(languageData);
            mKnowledgeInfoMap[key] = skillInfo;
        }
        else if (skillInfo == null)
        {
            UnityEngine.Debug.LogWarning($"知识数据丢失:{modID} {key}");
        }
    }

    private void LoadAllSkillInfo(DataType dataType, ulong modID, List<string> pathList)
    {
        // With no list given, every subdirectory name under Knowledge/ is treated as a knowledge
        // ID.
        if (pathList == null)
        {
            pathList = new List<string>();
            Singleton<DataManager>.Instance.GetAllDirName(ref pathList, KnowledgeInfoPath, dataType, -1, modID);
        }
        for (int i = 0; i < pathList.Count; ++i)
        {
            LoadKnowledgeSkillInfoByID(pathList[i], dataType, modID);
        }
    }

    int IModel.GetModFileCount(ModInfo modInfo)
    {
        // Clears the list from GetModPaths, refills it with the directory names under Knowledge/
        // and returns how many there are.
        var (dataType, modID) = ModManager.GetDataTypeAndModID(modInfo);
        var list = modInfo.GetModPaths(mName);
        list.Clear();
        Singleton<DataManager>.Instance.GetAllDirName(ref list, KnowledgeInfoPath, dataType, -1, modID);
        return list.Count;
    }

    /// <summary>
    /// Replaces the whole map with the packed one and attaches each text entry with its Type forced
    /// to Knowledge. TextMap is then dropped because the texts now live on the infos. If loading
    /// fails, the map is left as it was.
    /// </summary>
    private void LoadAllInfoFromApplicationPath()
    {
        var packData = Singleton<DataManager>.Instance.Load<BuildPackData<KnowledgeSkillInfo>>("Knowledge/KnowledgeInfo", DataType.Game);
        if (packData == null)
        {
            mLogService.LogError(mName + "读取游戏数据失败。");
            return;
        }

        mKnowledgeInfoMap = packData.DataMap;
        foreach (var kv in mKnowledgeInfoMap)
        {
            if (packData.TextMap.TryGetValue(kv.Key, out var textInfo))
            {
                textInfo.Type = (int)LocalizationType.Knowledge;
                kv.Value.SetLanguageData(textInfo);
            }
        }
        packData.TextMap = null;
    }

    public bool HasCollectKnowledge(string skillKey)
    {
        // Returns false when the key is null or user data is not loaded.
        if (skillKey != null && mUserData != null && mUserData.CollectedKnowledgeMap.ContainsKey(skillKey))
        {
            return true;
        }
        return false;
    }

    public bool HasCollectKnowledgeBook(string infoID)
    {
        if (infoID != null && mUserData != null && mUserData.CollectedKnowledgeBookMap.ContainsKey(infoID))
        {
            return true;
        }
        return false;
    }

    /// <summary>
    /// Fails without changing anything for an empty ID, a book already collected, an unknown item,
    /// an item with no ContainKnowledge field, or a knowledge ID that does not resolve. Both maps
    /// are written only after every check passes, so a book is never recorded without its
    /// knowledge.
    /// </summary>
    public bool CollectKnowledgeSkillBook(string infoID)
    {
        if (string.IsNullOrEmpty(infoID))
        {
            return false;
        }

        if (mUserData.CollectedKnowledgeBookMap.ContainsKey(infoID))
        {
            return false;
        }

        if (SingletonMonoBehaviour<ItemModel>.Instance.TryGetItemInfo(infoID, out var itemInfo) == false)
        {
            return false;
        }

        if (itemInfo.TryGetStringField(ItemInfoStringField.ContainKnowledge, out var skillKey) == false)
        {
            return false;
        }

        var skillInfo = GetKnowledgeInfoByID(skillKey);
        if (skillInfo == null)
        {
            return false;
        }

        mUserData.CollectedKnowledgeBookMap[infoID] = true;
        mUserData.CollectedKnowledgeMap[skillKey] = true;
        return  true;
    }
    
    public KnowledgeSkillRankData GetKnowledgeRankData(int rank)
    {
        // Ranks past the end are clamped to the last entry; for example, rank 12 against a
        // 10-entry array returns index 9.
        if (rank < mGameData.KnowledgeRankDataArray.Length)
        {
            return mGameData.KnowledgeRankDataArray[rank];
        }
        return mGameData.KnowledgeRankDataArray[^1];
    }

    public static int GetKnowledgeRankByLevel(int level)
    {
        // Fifty levels per rank: level 49 gives 0, 50 gives 1 and 500 gives 10; zero and negative
        // levels give 0.
        return level <= 0 ? 0 : level / 50;
    }

    public string GetSkillCompeteName(string knowledgeID)
    {
        // An unknown ID leaves textID at 0, and that 0 is passed to GetText.
        mGameData.SkillCompeteNameMap.TryGetValue(knowledgeID, out int textID);
        return Singleton<LocalizationManager>.Instance.GetText(textID);
    }

    public SchoolKnowledgeInfo GetSchoolKnowledgeInfo(string knowledgeID)
    {
        if (string.IsNullOrEmpty(knowledgeID))
        {
            return null;
        }

        mGameData.SchoolKnowledgeMap.TryGetValue(knowledgeID, out var data);
        return data;
    }

    #endregion

    #region DATA

    /// <summary>
    /// Saves each definition owned by modID; for modID 0 (built-in), the global knowledge game data
    /// is saved as well.
    /// </summary>
    public void SaveAllKnowledgeInfo(ulong modID)
    {
        foreach (var kv in mKnowledgeInfoMap)
        {
            var skillInfo = kv.Value;
            if (skillInfo.ModID == modID)
            {
                SaveKnowledgeInfo(skillInfo);
            }
        }

        if (modID == 0)
        {
            SingletonMonoBehaviour<GlobalManager>.Instance.SaveGameData(GameDataType.Knowledge);
        }
    }

    public void SaveKnowledgeInfo(string knowledgeID)
    {
        var skillInfo = GetKnowledgeInfoByID(knowledgeID);
        SaveKnowledgeInfo(skillInfo);
    }

    /// <summary>
    /// Writes this knowledge's ID into the ContainKnowledge field of each linked book item that
    /// exists and saves that item. CollectKnowledgeSkillBook follows this link back. The definition
    /// and its text are then saved to the storage chosen by ModID.
    /// </summary>
    public void SaveKnowledgeInfo(KnowledgeSkillInfo knowledgeInfo)
    {
        // 绑定Book物品的知识
        if (knowledgeInfo.KnowledgeBooks != null)
        {
            foreach (var book in knowledgeInfo.KnowledgeBooks)
            {
                if (SingletonMonoBehaviour<ItemModel>.Instance.TryGetItemInfo(book.InfoID, out var itemInfo))
                {
                    itemInfo.SetStringField(ItemInfoStringField.ContainKnowledge, knowledgeInfo.ID);
                    SingletonMonoBehaviour<ItemModel>.Instance.SaveItemInfo(book.InfoID);
                }
            }
        }

        var dataType = ModManager.GetDataTypeByModID(knowledgeInfo.ModID);
        Singleton<DataManager>.Instance.Save(KnowledgeInfoPath + knowledgeInfo.ID + "/" + knowledgeInfo.ID, knowledgeInfo, dataType, null, knowledgeInfo.ModID);

        var languageData = knowledgeInfo.GetLanguageData();
        if (languageData != null)
        {
            Singleton<LocalizationManager>.Instance.SaveLanguageData((int)LocalizationType.Knowledge, knowledgeInfo.ID, languageData, knowledgeInfo.ModID);
        }
    }

    private void DeleteKnowledgeInfo(string knowledgeID)
    {
        // The info is fetched before it is removed from the map because its ModID decides where
        // the directory is deleted.
        var knowledgeInfo = GetKnowledgeInfoByID(knowledgeID);
        mKnowledgeInfoMap.Remove(knowledgeID);
        var dataType = ModManager.GetDataTypeByModID(knowledgeInfo.ModID);
        Singleton<DataManager>.Instance.DeleteDir(KnowledgeInfoPath + knowledgeID, dataType, null, knowledgeInfo.ModID);
    }

    /// <summary>
    /// Registers a new definition with default favor and teach values and a placeholder name,
    /// replacing any entry with the same ID. Nothing is saved until SaveKnowledgeInfo is called.
    /// </summary>
    public KnowledgeSkillInfo AddKnowledgeInfo(string ID, ulong modID)
    {
        var knowledgeInfo = new KnowledgeSkillInfo()
        {
            ID = ID,
            ModID = modID,
            FavorFactor = 10000,
            RequiredFavor = 20000,
            MaxTeachLevel = 300
        };
        mKnowledgeInfoMap[ID] = knowledgeInfo;
        var languageData = new LanguageData() { ID = ID, Type = (int)LocalizationType.Knowledge, Map = new Dictionary<string, string>() { { "Name", Singleton<LocalizationManager>.Instance.GetText("773") }, { "Desc", string.Empty } } };
        knowledgeInfo.SetLanguageData(languageData);
        return knowledgeInfo;
    }

    public KnowledgeSkillInfo CloneKnowledgeInfo(KnowledgeSkillInfo targetSkillInfo, string targetID, ulong modID)
    {
        // The clone gets the new ID on both itself and its text data, replaces any entry under
        // targetID and is not saved.
        var knowledgeInfo = targetSkillInfo.CloneObject(true);
        knowledgeInfo.ID = targetID;
        knowledgeInfo.ModID = modID;
        mKnowledgeInfoMap[knowledgeInfo.ID] = knowledgeInfo;
        knowledgeInfo.GetLanguageData().ID = targetID;
        return knowledgeInfo;
    }

    /// <summary>
    /// Renames a knowledge, or deletes it when newID is null, and rewrites references to oldID in
    /// character knowledge maps, martial skill and knowledge prerequisites, and character settings,
    /// saving each changed owner. Returns false and logs when newID already resolves. For a rename,
    /// the new entry is added and saved before the old one is deleted.
    /// </summary>
    public bool SetKnowledgeID(string oldID, string newID)
    {
        var knowledgeInfo = GetKnowledgeInfoByID(oldID);
        if (newID == null || GetKnowledgeInfoByID(newID) == null)
        {
            if (newID != null)
            {
                knowledgeInfo.ID = newID;
                knowledgeInfo.GetLanguageData().ID = newID;
                // Add rather than the indexer, because the check above guarantees newID is not in
                // the map.
                mKnowledgeInfoMap.Add(newID, knowledgeInfo);
                SaveKnowledgeInfo(newID);
            }

            // Runs for both rename and delete, removing the oldID map entry and its directory.
            DeleteKnowledgeInfo(oldID);

            // 检查Character的Knowledge
            bool changed;
            // Each character's entry is moved to newID with its own ID updated, or dropped on
            // delete; only changed characters are saved.
            foreach (var charID in SingletonMonoBehaviour<CharacterModel>.Instance.mChrInfoMap)
            {
                var characterInfo = charID.Value;
                changed = false;

                // 重置Knowledge[]字段的名称
                if (characterInfo.KnowledgeMap != null && characterInfo.KnowledgeMap.TryGetValue(oldID, out var chrKnowledgeInfo))
                {
                    // 需要存档
                    changed = true;
                    // 删除旧的知识
                    characterInfo.KnowledgeMap.Remove(oldID);

                    if (newID != null)
                    {
                        // 两次操作是为了保证顺序性
                        chrKnowledgeInfo.ID = newID;
                        // The entry under oldID was removed from KnowledgeMap above.
                        characterInfo.KnowledgeMap[newID] = chrKnowledgeInfo;
                    }
                }

                if (changed)
                {
                    SingletonMonoBehaviour<CharacterModel>.Instance.SaveChrInfo(characterInfo);
                }
            }

            // 检查武技的前置
            foreach (var martialSkillInfo in SingletonMonoBehaviour<MartialSkillModel>.Instance.GetAllMartialSkillInfos().Values)
            {
                changed = false;
                if (martialSkillInfo.PrerequisiteMap != null)
                {
                    if (martialSkillInfo.PrerequisiteMap.TryGetValue("KnowledgeLevel", out var data) && data.DataMap != null)
                    {
                        if (data.DataMap.ContainsKey(oldID))
                        {
                            changed = true;
                            if (newID != null)
                            {
                                // 两次操作是为了保证顺序性
                                data.DataMap[newID] = data.DataMap[oldID];
                            }
                            data.DataMap.Remove(oldID);

                            // 删除空字段
                            if (data.DataMap.Count == 0)
                            {
                                martialSkillInfo.PrerequisiteMap.Remove("KnowledgeLevel");
                            }
                        }
                    }
                }

                if (changed)
                {
                    SingletonMonoBehaviour<MartialSkillModel>.Instance.SaveMartialInfo(martialSkillInfo);
                }
            }

            // 检查知识的前置
            foreach (var kv in mKnowledgeInfoMap)
            {
                var skillInfo = kv.Value;
                changed = false;
                if (skillInfo.PrerequisiteMap != null)
                {
                    if (skillInfo.PrerequisiteMap.TryGetValue("KnowledgeLevel", out var data) && data.DataMap != null)
                    {
                        if (data.DataMap.ContainsKey(oldID))
                        {
                            changed = true;
                            if (newID != null)
                            {
                                // 两次操作是为了保证顺序性
                                data.DataMap[newID] = data.DataMap[oldID];
                            }
                            data.DataMap.Remove(oldID);

                            // 删除空字段
                            if (data.DataMap.Count == 0)
                            {
                                skillInfo.PrerequisiteMap.Remove("KnowledgeLevel");
                            }
                        }
                    }
                    // KnowledgeLimit is checked independently, so both prerequisite kinds can be
                    // rewritten in one info and saved together.
                    if (skillInfo.PrerequisiteMap.TryGetValue("KnowledgeLimit", out data) && data.DataMap != null)
                    {
                        if (data.DataMap.ContainsKey(oldID))
                        {
                            changed = true;
                            if (newID != null)
                            {
                                // 两次操作是为了保证顺序性
                                data.DataMap[newID] = data.DataMap[oldID];
                            }
                            data.DataMap.Remove(oldID);

                            // 删除空字段
                            if (data.DataMap.Count == 0)
                            {
                                skillInfo.PrerequisiteMap.Remove("KnowledgeLimit");
                            }

                        }
                    }
                }

                if (changed)
                {
                    // SaveKnowledgeInfo writes files and item fields but does not change
                    // mKnowledgeInfoMap, so saving inside this loop keeps the enumeration valid.
                    SaveKnowledgeInfo(skillInfo);
                }
            }

            // 自动配置知识
            changed = false;
            foreach (var dataMap in SingletonMonoBehaviour<CharacterModel>.Instance.mChrSettingMaps)
            {
                foreach (var kv in dataMap)
                {
                    var chrSetting = kv.Value;
                    if (chrSetting.KnowledgeMap != null && chrSetting.KnowledgeMap.TryGetValue(oldID, out int chrKnowledgeData))
                    {
                        changed = true;
                        if (newID != null)
                        {
                            // 两次操作是为了保证顺序性
                            chrSetting.KnowledgeMap[newID] = chrKnowledgeData;
                        }

                        chrSetting.KnowledgeMap.Remove(oldID);
                        if (chrSetting.KnowledgeMap.Count == 0)
                        {
                            // An emptied settings map is set to null rather than kept empty.
                            chrSetting.KnowledgeMap = null;
                        }
                    }
                }
            }

            if (changed)
            {
                SingletonMonoBehaviour<CharacterModel>.Instance.SaveAllChrSettings(knowledgeInfo.ModID);
            }

            return true;
        }

        UnityEngine.Debug.Log("知识[" + newID + "]已存在");
        return false;
    }

    /// <summary>
    /// Groups IDs by Catalog for the editor, ordered by catalog name through SortedDictionary and
    /// by ID within each catalog. An info with an empty Catalog is itself changed to the default
    /// catalog. With no knowledge at all, one empty default catalog is returned.
    /// </summary>
    public SortedDictionary<string, EditorKnowledgeRoot> GetCatalogMap()
    {
        SortedDictionary<string, EditorKnowledgeRoot> catalogMap = new SortedDictionary<string, EditorKnowledgeRoot>();
        foreach (var kv in mKnowledgeInfoMap)
        {
            KnowledgeSkillInfo skillInfo = kv.Value;

            if (string.IsNullOrEmpty(skillInfo.Catalog))
            {
                skillInfo.Catalog = "默认";
            }

            if (!catalogMap.TryGetValue(skillInfo.Catalog, out EditorKnowledgeRoot item))
            {
                item = new EditorKnowledgeRoot { Name = skillInfo.Catalog, KnowledgeIDList = new List<string>() };
                catalogMap.Add(skillInfo.Catalog, item);
            }
            item.KnowledgeIDList.Add(skillInfo.ID);
        }

        foreach (var kv in catalogMap)
        {
            kv.Value.KnowledgeIDList.Sort();
        }

        if (catalogMap.Count == 0)
        {
            var item = new EditorKnowledgeRoot { Name = "默认", KnowledgeIDList = new List<string>() };
            catalogMap.Add("默认", item);
        }
        return catalogMap;
    }

    #endregion

    void IModel.SaveMod(ulong modID)
    {
        SaveAllKnowledgeInfo(modID);
    }
}
