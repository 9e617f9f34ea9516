/*
 * Loads and holds character data for the game and its mods: templates, the two kinds of character
 * setting, and characteristics. Per save, it holds the live characters. InitModel builds sort
 * comparers and subscribes to game events; LoadInfo reads the packed game data, LoadModGameData
 * merges mod entries, and LoadUserData followed by AfterLoadUserData restores a save and checks
 * it. GameUpdate runs every frame, but each character's injury, poison and HP/MP recovery runs on
 * only one of eleven rotating buckets. The per-disciple work, stamina, hunger, stress and
 * rebellion pass runs once accumulated game time passes one unit. Other code uses the model to
 * generate characters from templates, recruit them, dispatch or schedule them to work, remove
 * them, and edit or rename templates in the editor.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using LitJson;
using System.Linq;
using Custom;
using Custom.Distribution;
using ExcelDataReader;

public class CharacterModel : ModelBase<CharacterModel>, IModel
{
    /// <summary>
    /// Passed to OnDiscipleQuit: Dismissal and Betray add their own records and effects, and Dead
    /// is the one case that does not leave the character standing on the map afterwards.
    /// </summary>
    public enum DiscipleQuitType { Dismissal, Betray, Dead } // 弟子离开宗的原因
    
    const string ChrInfoDir = "Character/ChrInfo/";
    const string ChrImagesPath = "Character/ChrImages";
    /// <summary>
    /// The {0} slot takes the name of a ChrSettingType value, so the files on disk must be named
    /// after the enum members. Loading, mod loading and saving all format the path this way.
    /// </summary>
    const string ChrSettingPath = "Character/ChrSetting/ChrSetting_{0}"; // 角色设置 家族缘、业缘
    const string CharacteristicPath = "Character/Characteristic/Characteristics"; // 性格
    
    public CharacterUserData mUserData;
    /// <summary>
    /// Built once in InitModel and kept as fields so sorting code can reuse the delegates. The
    /// rank, ID and practice comparers end with an ID tie-break and give a total order; the
    /// battle-prepare comparer returns 0 for ties.
    /// </summary>
    public System.Comparison<int> ComparisonRank;
    public System.Comparison<int> ComparisonID;
    public System.Comparison<int> ComparisonPractice;
    public System.Comparison<int> ComparisonBattlePrepare;

    public CharacterGameData mGameData;
    public Dictionary<string, CharacterInfo> mChrInfoMap; // 角色描述
    /// <summary>
    /// Indexed by (int)ChrSettingType. LoadAllChrSettings allocates exactly two slots, and
    /// PackGameData writes slot 0 as the family pack and slot 1 as the experience pack.
    /// </summary>
    public Dictionary<string, CharacterSetting>[] mChrSettingMaps; // 角色设置 共2个： 家族缘、业缘
    public Dictionary<string, Characteristic> mCharacteristicMap; // 性格
    /// <summary>
    /// Per-save map from character ID to a player-customised image set. It is null between
    /// UnloadUserData and the next LoadChrImages, so image lookups need a loaded save.
    /// </summary>
    public CharacterImageSetMap CustomChrImageMap;
    /// <summary>
    /// A most-recently-used list: GetCustomChrSprite moves a hit to index 0 and appends a newly
    /// loaded sprite at the end. ClearCustomChrSprite trims from the tail down to MaxUpdateID
    /// entries.
    /// </summary>
    public List<AnimSprite> CustomSpriteCaches;

    /// <summary>
    /// Game time summed across GameUpdate calls. The per-disciple pass runs once it exceeds 1, uses
    /// it as the time span for every rate, and then resets it to 0.
    /// </summary>
    float ElapsedTime = 0;
    /// <summary>
    /// Holds a pooled dictionary only while GameUpdate's per-disciple pass runs. It is taken from
    /// DictionaryPool at the start of that pass, recycled at the end, and set back to null.
    /// </summary>
    public Dictionary<string, int> ItemCountCacheMap;

    /// <summary>
    /// Round-robin update buckets. GetUpdateID hands out NextUpdateID values 0..10 to characters,
    /// and GameUpdate processes only the characters whose UpdateID equals CurUpdateID, then moves
    /// CurUpdateID on. The per-frame recovery cost is therefore spread over eleven frames.
    /// </summary>
    int CurUpdateID = 0;
    int NextUpdateID = 0;
    const int MaxUpdateID = 10;
    /// <summary>
    /// One accumulator per bucket, holding the game time since that bucket was last processed. It
    /// has MaxUpdateID + 1 slots, so bucket indices 0..10 are valid.
    /// </summary>
    float[] ElapsedTimeTable = new float[MaxUpdateID + 1];
    /// <summary>
    /// IDs of characters that need a full stat recompute. It is a set, so repeated requests in one
    /// frame collapse to one, and GameLateUpdate drains it.
    /// </summary>
    HashSet<int> UpdateAllStatCharacters = new HashSet<int>();

    /// <summary>
    /// Filled by CheckGameData in the declaration order of CharacterPropertySort, for property
    /// lists shown in that order.
    /// </summary>
    public List<CharacterPropertyType> SortedPropertyList;
    ILogService mLogService;

    // 弟子背离值的上限: Easy uses entry 0, Normal entry 1, and Hard and Master share entry 2. It is read
    // when used, since a new game's difficulty is picked on the create-school screen after its load.
    float quitSchoolRebel => mGameData.QuitSchoolRebels[Mathf.Min((int)SingletonMonoBehaviour<SchoolModel>.Instance.mUserData.Difficulty, 2)];

    // 弟子读书信息的间隔值
    int ReadingMsgInterval;

    Character leader;
    /// <summary>
    /// Resolved lazily from LeaderChrID and cached. If the lookup returns null, nothing is cached
    /// and the next read tries again; UnloadUserData clears the cache so a newly loaded save
    /// resolves its own leader.
    /// </summary>
    public Character Leader
    {
        get
        {
            if (leader == null)
            {
                leader = GetChrByID(mUserData.LeaderChrID);
            }
            return leader;
        }
    }

    /// <summary>
    /// Called once before any data loads. It creates the collections the later load steps fill,
    /// builds the comparers, and subscribes the per-frame, late-update, quarter and mod-unload
    /// handlers.
    /// </summary>
    void IModel.InitModel(ILogService logService)
    {
        mLogService = logService;
        mName = "Character";
        mChrInfoMap = new Dictionary<string, CharacterInfo>();
        CustomSpriteCaches = new List<AnimSprite>();
        SortedPropertyList = new List<CharacterPropertyType>();
        ImageSetPool = new Stack<CharacterImageSet>();

        // Higher rank sorts first because the operands are swapped in the final CompareTo; equal
        // ranks fall back to ascending ID. Example: ranks 5 and 3 give 3.CompareTo(5) = -1, so the
        // rank-5 character comes first.
        ComparisonRank = (chrID1, chrID2) =>
        {
            var chr1Rank = GetChrByID(chrID1).GetRank();
            var chr2Rank = GetChrByID(chrID2).GetRank();
            if (chr1Rank == chr2Rank)
            {
                return chrID1.CompareTo(chrID2);
            }

            return chr2Rank.CompareTo(chr1Rank);
        };
        ComparisonID = (chrID1, chrID2) =>
        {
            return chrID1.CompareTo(chrID2);
        };
        // Characters who have joined the school come before those who have not. Within the same
        // group the result is 0, so this comparer gives no order among equal members.
        ComparisonBattlePrepare = (id1, id2) =>
        {
            var chr1 = GetChrByID(id1);
            var chr2 = GetChrByID(id2);
            var canJoinSchool1 = chr1.IsJoinedSchool();
            var canJoinSchool2 = chr2.IsJoinedSchool();
            if (canJoinSchool1 != canJoinSchool2)
            {
                return (canJoinSchool1 ? -1 : 1);
            }
            else
            {
                return 0;
            }
        };
        // Characters who can practise on the map come first, and ties are broken by ascending ID
        // so the order is stable across sorts.
        ComparisonPractice = (chrID1, chrID2) =>
        {
            var chr1 = GetChrByID(chrID1);
            var chr2 = GetChrByID(chrID2);
            var can1 = chr1.CanPracticeInMap();
            var can2 = chr2.CanPracticeInMap();
            if (can1 == can2)
            {
                return chrID1.CompareTo(chrID2);
            }
            return (can1 ? -1 : 1);
        };

        // GameUpdate runs per frame, GameLateUpdate flushes queued stat recomputes,
        // OnQuarterChanged handles quarter-based effects, and UnloadModGameData strips mod-owned
        // data when a mod is unloaded.
        EventDispatcher.AddListener("GameUpdate", GameUpdate);
        EventDispatcher.AddListener<ulong>("UnloadModGameData", UnloadModGameData);
        EventDispatcher.AddListener("Time.UpdateQuarter", OnQuarterChanged);
        EventDispatcher.AddListener("Time.LateUpdate", GameLateUpdate);
    }

    void IModel.LoadGameData()
    {
        // On failure the error is only logged and loading continues. Code below that reads
        // mGameData depends on this load having succeeded.
        if (!SingletonMonoBehaviour<GlobalManager>.Instance.TryGetGameData<CharacterGameData>(GameDataType.Character,out mGameData))
        {
            mLogService.LogError(mName + "Model 游戏数据加载失败");
        }
    }
    #region 刷新数据
    /// <summary>
    /// Walks CharacterPropertySort from HP up to Count and maps each member by name onto
    /// CharacterPropertyType. A sort member with no same-named property is skipped. A matching
    /// property-info entry gets its SortId set to the sort position, so SortId and
    /// SortedPropertyList agree.
    /// </summary>
    public void CheckGameData()
    {
        SortedPropertyList.Clear();
        for (CharacterPropertySort i = CharacterPropertySort.HP; i < CharacterPropertySort.Count; i++)
        {
            CharacterPropertyType p;
            if (System.Enum.TryParse(i.ToString(), out p))
            {
                CharacterProperty property;
                if (mGameData.ChrPropertyInfoMap.TryGetValue((int)p, out property))
                {
                    property.SortId = (int)i;
                }

                SortedPropertyList.Add(p);
            }
        }
    }
    #endregion

    public void SaveInfo()
    {
        SingletonMonoBehaviour<GlobalManager>.Instance.SaveGameData(GameDataType.Character);
    }
    #region 刷新Mod数据
    /// <summary>
    /// Order matters here: the stat utility and the export-name map are initialised first.
    /// Characteristics and character settings load before the character templates are read from the
    /// packed file.
    /// </summary>
    void IModel.LoadInfo()
    {
        SingletonMonoBehaviour<CharacterStatUtility>.Instance.Init();
        Character.InitExportNameMap();
        LoadAllCharacteristics();
        LoadAllChrSettings();
        LoadAllChrInfoFromApplicationPath();
    }
    void IModel.AfterLoadGameData()
    {

    }
    /// <summary>
    /// Writes the packed game data that LoadAllChrInfoFromApplicationPath and LoadAllChrSettings
    /// read back. Templates go out with their text split into a separate TextMap keyed by template
    /// ID, because the text lives in LanguageData rather than in CharacterInfo.
    /// </summary>
    public override void PackGameData()
    {
        var pack_data = new BuildPackData<CharacterInfo>()
        {
            DataMap = mChrInfoMap,
            TextMap = new Dictionary<string, LanguageData>()
        };
        foreach (var kv in mChrInfoMap)
        {
            pack_data.TextMap.Add(kv.Key, kv.Value.GetLanguageData());
        }
        JsonMapper.ToJson(SingletonMonoBehaviour<GlobalManager>.Instance.GetPackGameDataDir("ChrInfo"), pack_data, true);
        JsonMapper.ToJson(SingletonMonoBehaviour<GlobalManager>.Instance.GetPackGameDataDir("Characteristic"), mCharacteristicMap, true);
        JsonMapper.ToJson(SingletonMonoBehaviour<GlobalManager>.Instance.GetPackGameDataDir("ChrExperience"), mChrSettingMaps[1], true); // 业缘
        JsonMapper.ToJson(SingletonMonoBehaviour<GlobalManager>.Instance.GetPackGameDataDir("ChrFamily"), mChrSettingMaps[0], true); // 家族
    }
    void IModel.SaveMod(ulong modID)
    {
        // SaveAllCharacteristics also calls Validate, which saves the character settings itself,
        // so settings are written once through that path and again by the following call.
        SaveAllChrInfo(modID);
        SaveAllCharacteristics(modID);
        SaveAllChrSettings(modID);
    }
    /// <summary>
    /// 获取自定义图片路径
    /// </summary>
    /// <param name="result"></param>
    public void GetCustomSpritePaths(List<string> result)
    {
        // The directory is created if missing so the listing below runs on an existing path; on a
        // first run it then returns no files.
        var path = FileUtil.UserDataDir + "CharacterImage/";
        if (!FileUtil.IsDirectoryExists(path))
        {
            FileUtil.CreateDir(path);
        }

        // Appends .png paths to the caller's list instead of replacing it, so the caller controls
        // clearing.
        FileUtil.GetFileList(path, ref result, ".png");
    }
    /// <summary>
    /// 加载自定义图片
    /// </summary>
    /// <param name="files"></param>
    /// <param name="result"></param>
    public void LoadCustomSprites(List<string> files, List<Texture2D> result)
    {
        // A file that fails to load is skipped silently. A texture that loads is named after its
        // file name so the caller can match it back to its path.
        foreach (var item in files)
        {
            var texture = Singleton<ResourcesManager>.Instance.LoadTexture(item);
            if (texture != null)
            {
                texture.name = System.IO.Path.GetFileName(item);
                result.Add(texture);
            }
        }
    }
    /// <summary>
    /// 获取自定义图片，有缓存
    /// </summary>
    /// <param name="name"></param>
    /// <returns></returns>
    public Sprite GetCustomChrSprite(string name)
    {
        // Null or empty names return null without touching the cache.
        if(string.IsNullOrEmpty(name))
        {
            return null;
        }
        int index = -1;
        // Linear search by name. On a hit the entry is moved to the front, so sprites in frequent
        // use stay clear of the tail that ClearCustomChrSprite trims.
        for (int i = 0; i < CustomSpriteCaches.Count; i++)
        {
            if (CustomSpriteCaches[i].Name == name)
            {
                index = i;
                break;
            }
        }
        if (index >= 0)
        {
            var item = CustomSpriteCaches[index];
            if (index > 0)
            {
                CustomSpriteCaches.RemoveAt(index);
                CustomSpriteCaches.Insert(0, item);
            }
            return item.Sprite;
        }
        else
        {
            // On a miss the texture is loaded from the user image folder and wrapped in a
            // centre-pivot sprite at 100 pixels per unit. A failed load returns null and caches
            // nothing, so the next call tries the disk again.
            var path = FileUtil.UserDataDir + "CharacterImage/" + name;
            var texture = Singleton<ResourcesManager>.Instance.LoadTexture(path);
            if (texture != null)
            {
                texture.name = name;
                var item = new AnimSprite() { Name = name, Sprite = Sprite.Create(texture, new Rect(Vector2.zero, new Vector2(texture.width, texture.height)), new Vector2(0.5f, 0.5f), 100, 0, SpriteMeshType.FullRect) };
                CustomSpriteCaches.Add(item);
                return item.Sprite;
            }
            return null;
        }

    }

    /// <summary>
    /// 清空缓存图片
    /// </summary>
    public void ClearCustomChrSprite()
    {
        // Uses MaxUpdateID (10) as the cache cap. Example: 14 cached sprites remove the last 4,
        // destroying both texture and sprite for each. Sprites loaded but not yet hit again sit at
        // the tail and go first.
        if (CustomSpriteCaches.Count > MaxUpdateID)
        {
            for (int i = 0, temp = CustomSpriteCaches.Count - MaxUpdateID; i < temp; ++i)
            {
                var item = CustomSpriteCaches[CustomSpriteCaches.Count - 1];
                Object.Destroy(item.Sprite.texture);
                Object.Destroy(item.Sprite);
                CustomSpriteCaches.RemoveAt(CustomSpriteCaches.Count - 1);
            }
        }
    }

    void IModel.LoadModGameData(ModInfo modInfo)
    {
        // Templates load first through LoadAllChrInfos. Characteristics and settings are then
        // merged from the mod's own files.
        LoadAllChrInfos(modInfo);
        var (srcType, srcID) = ModManager.GetDataTypeAndModID(modInfo);
        var characteristics = Singleton<DataManager>.Instance.Load<Dictionary<string, Characteristic>>(CharacteristicPath, srcType, null, srcID);
        if (characteristics != null)
        {
            foreach (var item in characteristics)
            {
                // Only entries tagged with this mod's ID whose key is not yet present are added,
                // so base-game data and earlier-loaded mods keep their entries on a key clash.
                if (item.Value.ModID == srcID && !mCharacteristicMap.ContainsKey(item.Key))
                {
                    // Converts the single Mutex field into MutexList and clears Mutex. The value
                    // "-1" is left alone and gets no list.
                    if (item.Value.Mutex != null && item.Value.Mutex != "-1")
                    {
                        item.Value.MutexList = new List<string>() { item.Value.Mutex };
                        item.Value.Mutex = null;
                    }
                    mCharacteristicMap.Add(item.Key, item.Value);
                }
            }
        }
        // Same merge rule per setting type: the entry must belong to this mod and its key must not
        // already be in that type's map.
        for (var i = ChrSettingType.Family; i < ChrSettingType.Count; i++)
        {
            var type = EnumExtension.FastToString(i, (int)i);
            var path = string.Format(ChrSettingPath, type);
            var settings = Singleton<DataManager>.Instance.Load<Dictionary<string, CharacterSetting>>(path, srcType, null, srcID);
            if (settings != null)
            {
                var map = mChrSettingMaps[(int)i];
                foreach (var item in settings)
                {
                    if (item.Value.ModID == srcID && !map.ContainsKey(item.Key))
                    {
                        map.Add(item.Key, item.Value);
                    }
                }
            }
        }
    }

    /// <summary>
    /// A modID of 0 removes every mod-owned entry (ModID &gt; 0); otherwise only the given mod's
    /// entries go. Base-game entries with ModID 0 stay in both cases.
    /// </summary>
    void UnloadModGameData(ulong modID)
    {
        // Keys are collected first and removed afterwards, because removing from a Dictionary
        // while enumerating it throws. Removal uses the entry's ID field, so it relies on that ID
        // matching the dictionary key.
        using (ListPool<string>.Block(out var removeList))
        {
            foreach (var item in mChrInfoMap)
            {
                var info = item.Value;
                if (info.ModID > 0 && (modID == 0 || modID == info.ModID))
                {
                    removeList.Add(info.ID);
                }
            }
            for (int i = 0; i < removeList.Count; i++)
            {
                mChrInfoMap.Remove(removeList[i]);
            }
        }
        using (ListPool<string>.Block(out var removeList))
        {
            foreach (var item in mCharacteristicMap)
            {
                var characteristic = item.Value;
                if (characteristic.ModID > 0 && (modID == 0 || modID == characteristic.ModID))
                {
                    removeList.Add(characteristic.ID);
                }
            }
            for (int i = 0; i < removeList.Count; i++)
            {
                mCharacteristicMap.Remove(removeList[i]);
            }
        }
        // Repeats the same collect-then-remove pass for each character-setting map.
        for (var type = ChrSettingType.Family; type < ChrSettingType.Count; type++)
        {
            var map = mChrSettingMaps[(int)type];
            using (ListPool<string>.Block(out var removeList))
            {
                foreach (var item in map)
                {
                    var setting = item.Value;
                    if (setting.ModID > 0 && (modID == 0 || modID == setting.ModID))
                    {
                        removeList.Add(setting.ID);
                    }
                }
                for (int i = 0; i < removeList.Count; i++)
                {
                    map.Remove(removeList[i]);
                }
            }
        }
    }
    #endregion

    #region 存档
    void IModel.LoadUserData(string path, List<ulong> srcModList, List<ulong> newModList)
    {
        // A null path means a new game. A non-null path loads the save, and a failed load sets
        // VerificationFailed and returns before images and the defaults below are set up.
        if (path != null)
        {
            mUserData = Singleton<DataManager>.Instance.Load<CharacterUserData>(mName + "/" + mName, DataType.User, path);
            if (mUserData == null)
            {
                GlobalManager.VerificationFailed = true;
                return;
            }
        }
        else
        {
            // A fresh save starts character IDs at 1.
            mUserData = new CharacterUserData() { PlayerChrIDList = new List<int>(), NextChrID = 1, ChrMap = new Dictionary<int, Character>() };
        }
        LoadChrImages(path);
        // These null checks fill in fields that older saves lack, so later code can use them
        // without checking for null.
        if (mUserData.HiddenTitleChrMap == null)
        {
            mUserData.HiddenTitleChrMap = new Dictionary<int, bool>();
        }
        if (mUserData.TravelGroups == null)
        {
            // Creates three empty travel groups with IDs 0..2. LastGroupID is then clamped to the
            // same range so it always names one of them.
            mUserData.TravelGroups = new List<TravelGroup>();
            for (int i = 0; i < 3; i++)
            {
                mUserData.TravelGroups.Add(new TravelGroup() { ID = i, ChrIDList = new List<int>() });
            }
        }
        mUserData.LastGroupID = Mathf.Clamp(mUserData.LastGroupID, 0, 2);
    }

    void IModel.UnloadUserData()
    {
        // Drops every reference into the old save, including the cached leader, so nothing from it
        // survives into the next load.
        UpdateAllStatCharacters.Clear();
        mUserData = null;
        CustomChrImageMap = null;
        leader = null;
    }

    void IModel.AfterLoadUserData()
    {
        // Bucket counters restart so UpdateIDs are handed out from 0 again for the loaded
        // characters.
        NextUpdateID = 0;
        CurUpdateID = 0;
        for (int i = 0; i <= MaxUpdateID; i++)
        {
            ElapsedTimeTable[i] = 0;
        }
        // Characters that fail Validate are collected and removed after the loop, because
        // RemoveChr edits ChrMap, which is being enumerated. Valid characters get round-robin
        // update buckets.
        using (ListPool<Character>.Block(out var invalidChrs))
        {
            foreach (var item in mUserData.ChrMap)
            {
                var chr = item.Value;
                if (!chr.Validate())
                {
                    invalidChrs.Add(chr);
                }
                else
                {
                    chr.UpdateID = GetUpdateID();
                }
            }
            foreach (var chr in invalidChrs)
            {
                // Passes isDead as false. RemoveChr ends the game instead of removing if the
                // invalid character is the leader.
                RemoveChr(chr.ID, chr, false);
            }
            // Walks backwards so RemoveAt does not shift unvisited entries. IDs with no character
            // are dropped, and the rest are registered with the school's work data and the
            // schedule model.
            for (int i = mUserData.PlayerChrIDList.Count - 1; i >= 0; i--)
            {
                var chrID = mUserData.PlayerChrIDList[i];
                if (GetChrByID(chrID) == null)
                {
                    mUserData.PlayerChrIDList.RemoveAt(i);
                }
                else
                {
                    SingletonMonoBehaviour<SchoolModel>.Instance.AddWorkData(chrID);
                    SingletonMonoBehaviour<ScheduleModel>.Instance.AddChr(chrID);
                }
            }
        }
        if (mUserData.UnlockedMartialSpecialList == null)
        {
            mUserData.UnlockedMartialSpecialList = new List<int>();
        }
        // Re-grants the perception achievements from the saved unlock count when the distribution
        // channel is ready, so progress carries over to a platform that lacks it.
        if (mUserData.UnlockedMartialSpecialList.Count > 0)
        {
            var channel = DistributionManager.Instance.Channel;
            if (channel != null && channel.InitOK)
            {
                channel.UnlockAchievement("perception_0", true);
                if (mUserData.UnlockedMartialSpecialList.Count >= 5)
                {
                    channel.UnlockAchievement("perception_1", true);
                }
                AchievementInfo achievement;
                // The costly full check runs only with at least 24 unlocks and when perception_2
                // is not already recorded as achieved. It then requires every Xuanyuan environment
                // special ID to be in the unlocked set.
                if (mUserData.UnlockedMartialSpecialList.Count >= 24 && (!DistributionChannel.AchievementDict.TryGetValue("perception_2", out achievement) || !achievement.Achieved))
                {
                    var allUnlocked = true;
                    using (HashSetPool<int>.Block(out var unlockedSet))
                    {
                        foreach (var id in mUserData.UnlockedMartialSpecialList)
                        {
                            unlockedSet.Add(id);
                        }
                        foreach (var item in SingletonMonoBehaviour<MartialSkillModel>.Instance.SpecialGameData.XuanyuanEnvSpecialMap)
                        {
                            if (!unlockedSet.Contains(item.Value))
                            {
                                allUnlocked = false;
                                break;
                            }
                        }
                    }
                    if (allUnlocked)
                    {
                        channel.UnlockAchievement("perception_2", true);
                    }
                }
            }
        }
    }

    /// <summary>
    /// Saves the character user data and then the custom image map under the same save path.
    /// </summary>
    void IModel.SaveGame(string path)
    {
        Singleton<DataManager>.Instance.Save(mName + "/" + mName, mUserData, DataType.User, path, 0, false);
        SaveChrImages(path);
    }

    /// <summary>
    /// Stored in the save per cache type. An existing list is cleared and refilled in place, so
    /// references already handed out by GetCachedCharacterList see the new contents; the caller's
    /// list is copied, not kept.
    /// </summary>
    public void CacheCharacterList(CharacterCacheType type, List<int> list)
    {
        if (mUserData.CharacterListCache == null)
        {
            mUserData.CharacterListCache = new Dictionary<int, List<int>>();
        }
        List<int> cache;
        if (mUserData.CharacterListCache.TryGetValue((int)type, out cache))
        {
            cache.Clear();
            cache.AddRange(list);
        }
        else
        {
            mUserData.CharacterListCache[(int)type] = new List<int>(list);
        }
    }

    /// <summary>
    /// Returns the live list stored in the save, not a copy, so changes by the caller change the
    /// saved cache. Returns null when no cache of that type exists.
    /// </summary>
    public List<int> GetCachedCharacterList(CharacterCacheType type)
    {
        if (mUserData.CharacterListCache == null)
        {
            return null;
        }
        List<int> cache;
        if (mUserData.CharacterListCache.TryGetValue((int)type, out cache))
        {
            return cache;
        }
        return null;
    }

    /// <summary>
    /// Returns null for an empty ID, for a type at or beyond Count, and for an ID missing from that
    /// type's map.
    /// </summary>
    public CharacterSetting GetChrSetting(ChrSettingType type, string ID)
    {
        if (string.IsNullOrEmpty(ID))
        {
            return null;
        }
        if (type < ChrSettingType.Count)
        {
            var map = mChrSettingMaps[(int)type];
            CharacterSetting setting;
            map.TryGetValue(ID, out setting);
            return setting;
        }
        return null;
    }

    public Characteristic GetCharacteristic(string id)
    {
        if (string.IsNullOrEmpty(id))
        {
            return null;
        }
        Characteristic characteristic;
        mCharacteristicMap.TryGetValue(id, out characteristic);
        return characteristic;
    }

    /// <summary>
    /// Duplicates are ignored. A new unlock triggers the guide step, records a message with the
    /// special's name, and checks the achievement thresholds for the new count.
    /// </summary>
    public void UnlockMartialSpecial(int id)
    {
        if (mUserData.UnlockedMartialSpecialList.Contains(id))
        {
            return;
        }
        mUserData.UnlockedMartialSpecialList.Add(id);
        SingletonMonoBehaviour<GuideModel>.Instance.TryGuide(20);
        MartialSpecial special;
        SingletonMonoBehaviour<MartialSkillModel>.Instance.TryGetMartialSpecial(id, out special);
        SingletonMonoBehaviour<RecordModel>.Instance.AddRecord(CustomColor.Normal, Singleton<LocalizationManager>.Instance.FormatTextID("1722", special.Name));
        var count = mUserData.UnlockedMartialSpecialList.Count;
        // The first two achievements fire on exact counts, 1 and 5. Reaching 5 cannot fire
        // perception_2, whose check needs at least 24 unlocks.
        if (count == 1)
        {
            var channel = DistributionManager.Instance.Channel;
            if (channel != null && channel.InitOK)
            {
                channel.UnlockAchievement("perception_0", true);
            }
        }
        else if (count == 5)
        {
            var channel = DistributionManager.Instance.Channel;
            if (channel != null && channel.InitOK)
            {
                channel.UnlockAchievement("perception_1", true);
            }
        }
        else
        {
            AchievementInfo achievement;
            // From 24 unlocks on, each new unlock repeats the full check against the Xuanyuan
            // environment special set, unless the achievement is already recorded. Example: going
            // from 23 to 24 unlocks runs the check for the first time.
            if (count >= 24 && (!DistributionChannel.AchievementDict.TryGetValue("perception_2", out achievement) || !achievement.Achieved))
            {
                var allUnlocked = true;
                using (HashSetPool<int>.Block(out var unlockedSet))
                {
                    foreach (var item in mUserData.UnlockedMartialSpecialList)
                    {
                        unlockedSet.Add(item);
                    }
                    foreach (var item in SingletonMonoBehaviour<MartialSkillModel>.Instance.SpecialGameData.XuanyuanEnvSpecialMap)
                    {
                        if (!unlockedSet.Contains(item.Value))
                        {
                            allUnlocked = false;
                            break;
                        }
                    }
                }
                if (allUnlocked)
                {
                    var channel = DistributionManager.Instance.Channel;
                    if (channel != null && channel.InitOK)
                    {
                        channel.UnlockAchievement("perception_2", true);
                    }
                }
            }
        }
    }
    #endregion

    /// <summary>
    /// Removes characteristic IDs from each setting's exclusive and inclusive lists when the
    /// characteristic no longer exists, for example after a mod characteristic is deleted. The
    /// lists are walked backwards so RemoveAt is safe. The pruned settings are then saved.
    /// </summary>
    public void Validate(ulong modID)
    {
        for (int i = (int)ChrSettingType.Family; i < (int)ChrSettingType.Count; i++)
        {
            var map = mChrSettingMaps[i];
            foreach (var item in map)
            {
                var data = item.Value;
                if (data.ExclusiveCharacteristics != null)
                {
                    for (int j = data.ExclusiveCharacteristics.Count - 1; j >= 0; j--)
                    {
                        var exclusive = GetCharacteristic(data.ExclusiveCharacteristics[j]);
                        if (exclusive == null)
                        {
                            data.ExclusiveCharacteristics.RemoveAt(j);
                        }
                    }
                }
                if (data.InclusiveCharacteristics != null)
                {
                    for (int j = data.InclusiveCharacteristics.Count - 1; j >= 0; j--)
                    {
                        var inclusive = GetCharacteristic(data.InclusiveCharacteristics[j]);
                        if (inclusive == null)
                        {
                            data.InclusiveCharacteristics.RemoveAt(j);
                        }
                    }
                }
            }
        }
        SaveAllChrSettings(modID);
    }
    #region UD
    /// <summary>
    /// Older archive versions stored a bare dictionary, while newer ones store the
    /// CharacterImageSetMap wrapper, so the version picks the type to deserialize. Each branch ends
    /// with a non-null map.
    /// </summary>
    public void LoadChrImages(string path)
    {
        // 兼容旧存档要处理数据格式
        if (path != null)
        {
            if(GlobalManager.CurrentArchiveVersion < 3039)
            {
                CustomChrImageMap = new CharacterImageSetMap();
                CustomChrImageMap.map = Singleton<DataManager>.Instance.Load<Dictionary<int, CharacterImageSet>>(ChrImagesPath, DataType.User, path);
                if (CustomChrImageMap.map == null)
                {
                    CustomChrImageMap.map = new Dictionary<int, CharacterImageSet>();
                }
            }
            else
            {
                CustomChrImageMap = Singleton<DataManager>.Instance.Load<CharacterImageSetMap>(ChrImagesPath, DataType.User, path);
                if(CustomChrImageMap == null)
                {
                    CustomChrImageMap = new CharacterImageSetMap();
                    CustomChrImageMap.map = new Dictionary<int, CharacterImageSet>();
                }
            }
        }
        else
        {
            CustomChrImageMap = new CharacterImageSetMap();
            CustomChrImageMap.map = new Dictionary<int, CharacterImageSet>();
        }
    }
    public void SaveChrImages(string path)
    {
        Singleton<DataManager>.Instance.Save(ChrImagesPath, CustomChrImageMap, DataType.User, path);
    }
    public void RemoveChrImage(int chrID)
    {
        CustomChrImageMap.Remove(chrID);
    }
    public bool TryGetCustomChrImage(int chrID, out CharacterImageSet imageSet)
    {
        return CustomChrImageMap.TryGetValue(chrID, out imageSet);
    }
    /// <summary>
    /// Null-safe through the chain: a missing character or template, or a template without an image
    /// set, returns false with a null out value.
    /// </summary>
    public bool TryGetChrInfoImage(int chrID, out CharacterImageSet imageSet)
    {
        imageSet = null;
        var chr = GetChrByID(chrID);
        var info = GetChrInfoByID(chr?.InfoID);
        if(info?.ImageSet != null)
        {
            imageSet = info.ImageSet;
            return true;
        }
        return false;
    }

    /// <summary>
    /// Recycled temporary image sets for disguises. A popped set still carries its previous values,
    /// which GetChrImage overwrites before returning it.
    /// </summary>
    Stack<CharacterImageSet> ImageSetPool;
    public CharacterImageSet GetTemporaryImageSet()
    {
        if(ImageSetPool.Count > 0)
        {
            return ImageSetPool.Pop();
        }
        else
        {
            var set = new CharacterImageSet();
            set.SetTemporary();
            return set;
        }
    }
    public void RecycleTemporaryImageSet(CharacterImageSet imageSet)
    {
        ImageSetPool.Push(imageSet);
    }
    /// <summary>
    /// Picks the image in priority order: a disguise sprite from the body equipment (only when not
    /// editable), then the character's custom set, then the template's set, then a gender-based
    /// shadow set.
    /// </summary>
    public CharacterImageSet GetChrImage(Character character, bool editable)
    {
        CharacterImageSet imageSet;
        ItemData itemData;
        ItemInfo itemInfo;
        string sp;
        if (!editable && character.TryGetEquipItem((int)EquipmentPosition.Body, out itemData) && SingletonMonoBehaviour<ItemModel>.Instance.TryGetItemInfo(itemData.InfoID, out itemInfo)
            && itemInfo.TryGetStringField(ItemInfoStringField.DisguiseSP, out sp))
        {
            // The disguise case returns a set taken from ImageSetPool, unlike the other branches,
            // which return stored sets.
            imageSet = GetTemporaryImageSet();
            imageSet.Gender = character.Gender;
            imageSet.CustomSP = sp;
            return imageSet;
        }
        if (CustomChrImageMap.TryGetValue(character.ID, out imageSet))
        {
            return imageSet;
        }
        CharacterInfo info = GetChrInfoByID(character.InfoID);
        if (info.ImageSet != null)
        {
            imageSet = info.ImageSet;
        }
        else
        {
            imageSet = CharacterImageManager.GetShadowSet(character.GetGender());
        }
        return imageSet;
    }
    public void SetCustomChrImage(int chrID, CharacterImageSet imageSet)
    {
        // A null set is ignored, so this cannot clear a custom image; RemoveChrImage does that.
        if (imageSet != null)
        {
            CustomChrImageMap[chrID] = imageSet;
        }
    }
    /// <summary>
    /// An existing custom set is returned unchanged. Otherwise a random or standard set for the
    /// character's gender is created and stored. Returns null if the character does not exist.
    /// </summary>
    public CharacterImageSet AddChrImage(int chrID, bool standardSet = false)
    {
        CharacterImageSet imageSet;
        if (!CustomChrImageMap.TryGetValue(chrID, out imageSet))
        {
            var chr = GetChrByID(chrID);
            if (chr != null)
            {
                if (!standardSet)
                {
                    imageSet = CharacterImageSet.GetRandom(chr.GetGender());
                }
                else
                {
                    imageSet = CharacterImageSet.GetStandard(chr.GetGender());
                }
                CustomChrImageMap[chrID] = imageSet;
            }
        }
        return imageSet;
    }
    #endregion
    #region 角色
    /// <summary>
    /// With no mod, template directories are listed from the game data. With a mod, the mod's own
    /// paths are used, and the source type depends on whether the mod is local.
    /// </summary>
    public void LoadAllChrInfos(ModInfo modInfo = null)
    {
        List<string> files;
        DataType srcType;
        ulong srcID = 0;
        if (modInfo == null)
        {
            srcType = DataType.Game;
            files = new List<string>();
            Singleton<DataManager>.Instance.GetAllDirName(ref files, ChrInfoDir, srcType, -1, srcID);
        }
        else
        {
            srcType = modInfo.IsLocal ? DataType.ModProject : DataType.Mod;
            srcID = modInfo.Id;
            files = modInfo.GetModPaths("Character");
        }
        for (int i = 0; i < files.Count; i++)
        {
            var file = files[i];
            // Each template lives in a folder of its own name, e.g. "Character/ChrInfo/X/X".
            var path = ChrInfoDir + file + "/" + file;
            var info = Singleton<DataManager>.Instance.Load<CharacterInfo>(path, srcType, null, srcID);
            // Templates are kept only if tagged with the loading source's mod ID. A kept template
            // overwrites any existing entry with the same key, unlike the characteristics merge.
            if (info != null && info.ModID == srcID)
            {
                mChrInfoMap[file] = info;

                var textData = Singleton<LocalizationManager>.Instance.LoadLanguageData((int)LocalizationType.Character, file, srcType, srcID);
                // A template without language data gets placeholder name and empty text, so later
                // GetLanguageData calls have an object to use.
                if (textData == null)
                {
                    textData = new LanguageData() { ID = info.ID, Type = (int)LocalizationType.Character, Map = new Dictionary<string, string>() };
                    textData.SetText("Name", "角色名称");
                    textData.SetText("Desc", "");
                    textData.SetText("Title", string.Empty);
                    textData.SetText("NickName", string.Empty);
                }

                info.SetLanguageData(textData);
            }
        }
    }
    int IModel.GetModFileCount(ModInfo modInfo)
    {
        var (srcType, srcID) = ModManager.GetDataTypeAndModID(modInfo);
        // The list from GetModPaths is cleared and reused as the buffer for the directory listing;
        // the count comes from that listing.
        var files = modInfo.GetModPaths("Character");
        files.Clear();
        Singleton<DataManager>.Instance.GetAllDirName(ref files, ChrInfoDir, srcType, -1, srcID);
        return files.Count;
    }

    /// <summary>
    /// 在游戏加载时刷新数据，取包数据
    /// </summary>
    void LoadAllChrInfoFromApplicationPath()
    {
        // Replaces the whole template map with the packed one. On failure the empty map from
        // InitModel stays in place.
        var packData = Singleton<DataManager>.Instance.Load<BuildPackData<CharacterInfo>>("Character/ChrInfo/ChrInfo", DataType.Game);
        if (packData == null)
        {
            mLogService.LogError(mName + "读取游戏数据失败。");
        }
        else
        {
            mChrInfoMap = packData.DataMap;
            foreach (var kv in mChrInfoMap)
            {
                LanguageData data;
                // Text is re-attached from the pack's separate TextMap and given the character
                // localization type. TextMap is then dropped, since the text now lives on the
                // templates.
                if (packData.TextMap.TryGetValue(kv.Key, out data))
                {
                    data.Type =(int)LocalizationType.Character;
                    kv.Value.SetLanguageData(data);
                }
            }
            packData.TextMap = null;
        }
    }
    #endregion
    /// <summary>
    /// 打开派遣角色界面
    /// </summary>
    /// <param name="inSchool">若为true显示可派遣的成员；否则显示已派出的成员</param>
    public void OpenDispatchWorkUI(int dispatchType, int maxChrCount, bool inSchool, bool canCancel, System.Action<List<int>> callback, bool forbidLeader = false)
    {
        // Builds the skill line shown per candidate. Favor flag 1 adds no suffix, 2 adds the favor
        // text, and any other value adds the hate text.
        System.Func<int, string> extraTextFunc = chrID =>
        {
            var chr = GetChrByID(chrID);
            var dispatchInfo = GetDispatchInfo(dispatchType);
            var skillInfo = SingletonMonoBehaviour<KnowledgeModel>.Instance.GetKnowledgeInfoByID(dispatchInfo.RequiredKnowledge);
            var flag = chr.GetKnowledgeFavorFlag(skillInfo.ID);
            var lvl = chr.GetKnowledgeLevel(skillInfo.ID);
            if (flag == 1)
            {
                return Singleton<LocalizationManager>.Instance.Format(Singleton<LocalizationManager>.Instance.GetText(ConstText.SelectChrFlag_Skill), skillInfo.GetName(), lvl.ToString(), string.Empty);
            }
            else if(flag == 2)
            {
                return Singleton<LocalizationManager>.Instance.Format(Singleton<LocalizationManager>.Instance.GetText(ConstText.SelectChrFlag_Skill), skillInfo.GetName(), lvl.ToString(), Singleton<LocalizationManager>.Instance.GetText(ConstText.FavorText));
            }
            else
            {
                return Singleton<LocalizationManager>.Instance.Format(Singleton<LocalizationManager>.Instance.GetText(ConstText.SelectChrFlag_Skill), skillInfo.GetName(), lvl.ToString(), Singleton<LocalizationManager>.Instance.GetText(ConstText.HateText));

            }
        };
        // Higher favor flag first; within the same flag, higher level in the required knowledge
        // first.
        System.Comparison<int> sortComparison = (chrID1, chrID2) =>
        {
            var dispatchInfo = GetDispatchInfo(dispatchType);
            var chr1 = GetChrByID(chrID1);
            var chr2 = GetChrByID(chrID2);
            var order1 = chr1.GetKnowledgeFavorFlag(dispatchInfo.RequiredKnowledge);
            var order2 = chr2.GetKnowledgeFavorFlag(dispatchInfo.RequiredKnowledge);
            if (order1 == order2)
            {
                return chr2.GetKnowledgeLevel(dispatchInfo.RequiredKnowledge).CompareTo(chr1.GetKnowledgeLevel(dispatchInfo.RequiredKnowledge));
            }
            return order2.CompareTo(order1);            
        };
        // The ID list is pooled and goes back to the pool when this block ends, which is right
        // after OpenUnique returns.
        using (ListPool<int>.Block(out var chrIDList))
        {
            if (inSchool)
            {
                GetDispatchableChrList(dispatchType, chrIDList,forbidLeader);
            }
            else
            {
                chrIDList.AddRange(SingletonMonoBehaviour<MapModel>.Instance.mUserData.DispatchedChrIDList);
            }
            var arg = new SelectCharacterArgs() { SortComparison = sortComparison, ExtraTextFunc = extraTextFunc, Callback = callback, CanCancel = canCancel, MaxCount = maxChrCount, ChrIDList = chrIDList, ForbidLeader = forbidLeader };
            SingletonMonoBehaviour<UIManager>.Instance.OpenUnique(PanelEnum.SelectCharacter, arg);
        }
    }
    #region 弟子
    /// <summary>
    /// 在更新时刷新角色数据
    /// </summary>
    void GameUpdate()
    {
        // Every bucket accumulates this frame's game time, but only the current bucket's total is
        // used and reset. Example: 11 buckets and 0.05 per frame give each processed bucket a
        // deltaTime of about 0.55.
        for (int i = 0; i <= MaxUpdateID; i++)
        {
            ElapsedTimeTable[i] += SingletonMonoBehaviour<TimeModel>.Instance.DeltaGameTime;
        }
        ElapsedTime += SingletonMonoBehaviour<TimeModel>.Instance.DeltaGameTime;
        var deltaTime = ElapsedTimeTable[CurUpdateID];        
        ElapsedTimeTable[CurUpdateID] = 0;
        // Only characters in the current bucket are processed; the rest wait for their own turn.
        var chrMapN = mUserData.ChrMap.GetEnumerator();
        while (chrMapN.MoveNext())
        {
            var chr = chrMapN.Current.Value;
            if (chr.UpdateID != CurUpdateID)
            {
                continue;
            }
            chr.UpdateModifierTime();
            // 恢复。
            if (chr.InjuryMap != null)
            {
                using (ListPool<string>.Block(out var removeSet))
                {
                    foreach (var item in chr.InjuryMap)
                    {
                        var injury = item.Value;
                        if (injury.Progress > 0)
                        {
                            int speed = chr.GetInjuryRecoverSpeed(injury);
                            int value = Mathf.RoundToInt(speed * deltaTime);
                            
                            if (chr.RecoverInjury(injury.ID, value))
                            {
                                removeSet.Add(injury.ID);
                            }
                        }
                        else
                        {
                            removeSet.Add(injury.ID);
                        }
                    }

                    foreach (var item in removeSet)
                    {
                        chr.RemoveInjury(item);
                    }
                }
            }

            if (chr.PoisonList != null)
            {
                // Walks backwards because entries are removed by index. Poison IDs with no poison
                // data are dropped; a poison with Status 2 recovers and is removed once
                // RecoverPosion reports it finished.
                for (int i = chr.PoisonList.Count - 1; i >= 0; i--)
                {
                    var id = chr.PoisonList[i];
                    var poison = SingletonMonoBehaviour<PoisonModel>.Instance.GetPoison(id);
                    if (poison != null)
                    {
                        if (poison.Status == 2)
                        {
                            int speed = chr.GetPoisonRecoverSpeed(poison);
                            int value = Mathf.RoundToInt(speed * deltaTime);
                            if (chr.RecoverPosion(poison, value))
                            {
                                chr.RemovePoisonByIndex(i);
                            }
                        }
                    }
                    else
                    {
                        chr.PoisonList.RemoveAt(i);
                    }
                }
            }

            // HP and MP regain round(1000 × deltaTime) raw points each. Example: deltaTime 0.55
            // gives 550 for each stat.
            var hp = chr.GetStat(CharacterPropertyType.HP);
            hp.ChangeCurrentRawValue(Mathf.RoundToInt(1000 * deltaTime));

            var mp = chr.GetStat(CharacterPropertyType.MP);
            mp.ChangeCurrentRawValue(Mathf.RoundToInt(1000 * deltaTime));
        }

        // Moves on to the next bucket, wrapping from 10 back to 0, so every bucket comes round
        // once per eleven frames.
        CurUpdateID++;
        if (CurUpdateID > MaxUpdateID)
        {
            CurUpdateID = 0;
        }

        // The per-disciple simulation below uses ElapsedTime as its time span rather than the
        // bucket delta, and covers player characters only.
        if(ElapsedTime > 1)
        {
            ItemCountCacheMap = DictionaryPool<string, int>.Get();
            foreach (var chrID in mUserData.PlayerChrIDList)
            {
                var chr = GetChrByID(chrID);
                if (chr == null)
                {
                    continue;
                }
                var workData = SingletonMonoBehaviour<SchoolModel>.Instance.GetWorkData(chr.ID);
                var dispatchInfo = GetDispatchInfo((int)workData.Dispatch);

                // 按派遣工作增加潜力
                var potentialFactor = dispatchInfo.PotentialFactor;
                // Example: gain 2, factor 0.5 and ElapsedTime 1.2 add 1.2 potential.
                chr.AddPotential(mGameData.DefaultPotentialGain * potentialFactor * ElapsedTime, false);

                var chrChannelData = SingletonMonoBehaviour<ChannelModel>.Instance.GetChannelRootData(chr.ID);
                // Zhenqi is added only while below MaxZhenqi; this step does not cap the amount
                // added.
                if (chrChannelData.Zhenqi < mGameData.MaxZhenqi)
                {
                    var zhenqiFactor = dispatchInfo.ZhenqiFactor;
                    if (zhenqiFactor > 0)
                    {
                        // 角色真气每秒贡献值=角色默认真气贡献值*角色真气贡献速度属性（除以100）*角色的工作效率属性（除以100）
                        var zhenqiSpeed = chr.GetCurrentValue(CharacterPropertyType.ZhenqiSpeed) * 0.01f;
                        var workEfficiency = chr.GetCurrentValue(CharacterPropertyType.WorkEfficiency) * 0.01f;
                        // Example: default gain 10, factor 1, ZhenqiSpeed 120 (1.2),
                        // WorkEfficiency 100 (1.0) and ElapsedTime 1.2 give 14.4. A meditation
                        // room with ZazenSpeed 50 multiplies that by 1.5, giving 21.6.
                        var addZhenqi = mGameData.DefaultZhenqiGain * zhenqiFactor * zhenqiSpeed * workEfficiency * ElapsedTime;
                        // 打坐室的打坐修为值（累加加成）
                        var roomData = SingletonMonoBehaviour<QuietroomModel>.Instance.GetRoomByChrID(chr.ID);
                        if (roomData != null)
                        {
                            var zazenBuilding = SingletonMonoBehaviour<BuildingModel>.Instance.GetBuildingDataByID(roomData.ID);
                            if (zazenBuilding != null)
                            {
                                var zazenSpeed = zazenBuilding.GetProperty(BuildingProperty.ZazenSpeed);
                                addZhenqi *= (1 + zazenSpeed * 0.01f);
                            }
                        }

                        SingletonMonoBehaviour<ChannelModel>.Instance.AddZhenqi(chr.ID, addZhenqi);
                    }
                }

                // 没有住处
                if (SingletonMonoBehaviour<HouseModel>.Instance.GetHouseByChrID(chr.ID) != null)
                {
                    chr.RemoveModifier(SingletonMonoBehaviour<ModifierModel>.Instance.GetStaticModifierID("NoRoom"),true);
                }
                else
                {
                    chr.AddModifier(SingletonMonoBehaviour<ModifierModel>.Instance.GetStaticModifierID("NoRoom"), -1, 1);
                }
                // The beauty modifier follows the dispatch building's Beauty value; with no
                // building, every beauty modifier in the game data is removed.
                var buildingData = SingletonMonoBehaviour<BuildingModel>.Instance.GetBuildingDataByID(workData.DispatchBuildingID);
                if (buildingData != null)
                {
                    var beautyValue = buildingData.GetProperty(BuildingProperty.Beauty);
                    chr.UpdateBeautyModifier(beautyValue);
                }
                else
                {
                    foreach (var item in mGameData.BeautyModifierList)
                    {
                        chr.RemoveModifier(item,true);
                    }
                }

                // 体力 饥饿
                var isAutoSleep = false;
                var isDirectSleep = false;
                var isAutoEat = false;

                var chrStamina = chr.GetCurrentValue(CharacterPropertyType.Stamina);
                if (workData.Dispatch== DispatchType.Sleeping || workData.Dispatch==DispatchType.Lying)
                {
                    // Example: StaminaRecover 10, Comfort 20 (×1.2) and ElapsedTime 1.5 recover
                    // round(18) = 18. With no bed building the multiplier is 0.7, giving
                    // round(10.5) = 10.
                    if (chrStamina < chr.GetMaxValue(CharacterPropertyType.Stamina))
                    {
                        var recover = chr.GetCurrentValue(CharacterPropertyType.StaminaRecover);
                        var bd = SingletonMonoBehaviour<BuildingModel>.Instance.GetBuildingDataByID(workData.DispatchBuildingID);
                        if (bd == null)
                        {
                            recover = Mathf.RoundToInt(recover * 0.7f * ElapsedTime);//没找到床铺降低体力恢复效率至70%
                        }
                        else
                        {
                            var comfortValue = 1 + bd.GetProperty(BuildingProperty.Comfort) * 0.01f;
                            recover = Mathf.RoundToInt(recover * comfortValue * ElapsedTime);
                        }
                        chr.ChangeStatRawValue(CharacterPropertyType.Stamina, recover);
                    }
                    else
                    {
                        // 睡眠充足，起床
                        if (workData.Dispatch == DispatchType.Sleeping)
                        {
                            isDirectSleep = true;
                        }
                    }
                }
                else
                {
                    // 不在睡觉状态，消耗体力值
                    if (dispatchInfo.ConsumeStamina)
                    {
                        // The idle leader is exempt from stamina drain and from auto-sleep.
                        // chrStamina is lowered locally so the threshold test sees the value after
                        // this drain.
                        if (chrStamina > 0 && !(workData.Dispatch == DispatchType.None && chr.ID == mUserData.LeaderChrID))
                        {
                            var reduce = chr.GetCurrentValue(CharacterPropertyType.StaminaReduce);
                            reduce = Mathf.RoundToInt(reduce * ElapsedTime);
                            chrStamina -= reduce;
                            chr.ChangeStatRawValue(CharacterPropertyType.Stamina, -reduce);
                        }
                        var staminaLackThreshold = GetConstantValue("StaminaLackThreshold");
                        if (chrStamina < staminaLackThreshold && dispatchInfo.AutoSleep && !(workData.Dispatch == DispatchType.None && chr.ID == mUserData.LeaderChrID))
                        {
                            isAutoSleep = true;
                        }
                    }
                }
                // 饥饿值
                if (dispatchInfo.ConsumeFood)
                {
                    var chrHunger = chr.GetCurrentValue(CharacterPropertyType.Hunger);
                    if (chrHunger > 0)
                    {
                        var reduce = Mathf.RoundToInt(chr.GetCurrentValue(CharacterPropertyType.HungerReduce) * ElapsedTime);
                        chr.ChangeStatRawValue(CharacterPropertyType.Hunger, -reduce);
                        chrHunger -= reduce;
                    }
                   
                    var hungerLackThreshold = GetConstantValue("HungerLackThreshold");
                    // A travelling character eats from the backpack at once; others only set the
                    // auto-eat flag, and only if the dispatch allows it.
                    if (chrHunger <= hungerLackThreshold)
                    {
                        if (workData.Dispatch== DispatchType.Travel)
                        {
                            ItemData foodItem;
                            if (chr.TryChooseFood(InventoryType.Backpack, out foodItem))
                            {
                                chr.UseItem(foodItem, 1, false, false,false,false);
                            }
                        }
                        else
                        {
                            if (dispatchInfo.AutoEat)
                            {
                                isAutoEat = true;
                            }
                        }
                    }
                }

                if (isDirectSleep)
                {
                    SingletonMonoBehaviour<HouseModel>.Instance.RecallChr(workData.DispatchBuildingID, chr.ID);
                    if (chr.ID == mUserData.LeaderChrID)
                    {
                        SingletonMonoBehaviour<RecordModel>.Instance.AddRecord(CustomColor.Normal, Singleton<LocalizationManager>.Instance.GetText("1243"));
                    }
                }
                else
                {
                    if (isAutoEat)
                    {
                        chr.AutoEat(workData);
                    }
                    if (isAutoSleep)
                    {
                        chr.AutoSleep(workData);
                    }
                }
                

                if (mUserData.LeaderChrID != chr.ID)
                {
                    // 检测行程是否重置
                    SingletonMonoBehaviour<ScheduleModel>.Instance.CheckSchedule(chr);
                }
                // Dispatch info is fetched again because the recall, auto-eat, auto-sleep and
                // schedule calls above may have changed workData.Dispatch, and the tool check must
                // match the current job.
                dispatchInfo = GetDispatchInfo((int)workData.Dispatch);
                if (dispatchInfo.RequiredTool != null)
                {
                    ItemData tool;
                    // If the required tool is not equipped, a matching one is equipped from the
                    // vault list and the lack-tool debuff removed. Otherwise the debuff is added
                    // with no time limit.
                    if (!chr.TryGetEquipItem((int)EquipmentPosition.Tool, out tool) || dispatchInfo.RequiredTool != tool.InfoID)
                    {
                        var vaultList = SingletonMonoBehaviour<ItemModel>.Instance.Inventory[InventoryType.Vault].GetInventoryList(2);
                        if (vaultList.TryGetItemByInfoId(dispatchInfo.RequiredTool, out tool))
                        {
                            chr.EquipItem(tool, ItemStorageType.Vault, true);
                            chr.RemoveModifier(dispatchInfo.LackToolDebuffID,true);
                        }
                        else
                        {
                            chr.AddModifier(dispatchInfo.LackToolDebuffID, -1, 1);
                        }
                    }
                    else
                    {
                        chr.RemoveModifier(dispatchInfo.LackToolDebuffID,true);
                    }

                }
            }
            DictionaryPool<string, int>.Recycle(ItemCountCacheMap);
            ItemCountCacheMap = null;
            //背离角色逻辑
            var isQuit = false;
            // Walks backwards because OnDiscipleQuit removes the character from PlayerChrIDList.
            // The leader is kept on duty and skips rebellion and stress.
            for (int i = mUserData.PlayerChrIDList.Count - 1; i >= 0; i--)
            {
                var chrID = mUserData.PlayerChrIDList[i];
                var workData = SingletonMonoBehaviour<SchoolModel>.Instance.GetWorkData(chrID);
                if (chrID == mUserData.LeaderChrID)
                {
                    workData.OffWork = false;
                    continue;
                }
                var chr = GetChrByID(chrID);
                var dispatchInfo = GetDispatchInfo((int)workData.Dispatch);
                if (workData.Dispatch == DispatchType.Strike)
                {
                    // Striking raises the rebel value by RebelSpeed × ElapsedTime; at the
                    // difficulty's limit the disciple betrays and leaves. The continue skips the
                    // stress logic for a character who has just been removed.
                    chr.playerData.RebelValue += mGameData.RebelSpeed * ElapsedTime;
                    if (chr.playerData.RebelValue >= quitSchoolRebel)
                    {
                        isQuit = true;
                        var desc = Singleton<LocalizationManager>.Instance.FormatTextID(ConstText.BetrayMessage, chr.GetName());
                        // 背离事件弹窗
                        SingletonMonoBehaviour<UIManager>.Instance.OpenUnique(PanelEnum.Prompt, new PromptData()
                        {
                            Content = desc,
                            Buttons = PromptButton.Yes,
                            YesText = Singleton<LocalizationManager>.Instance.GetText(ConstText.Confirm)
                        });
                        // 背离事件记录
                        SingletonMonoBehaviour<RecordModel>.Instance.AddRecord(RecordType.School, desc);
                        chr.OnDiscipleQuit(DiscipleQuitType.Betray);
                        continue;
                    }
                }
                else
                {
                    // Not striking lowers the rebel value at the same rate, floored at 0.
                    chr.playerData.RebelValue -= mGameData.RebelSpeed * ElapsedTime;
                    if(chr.playerData.RebelValue < 0)
                    {
                        chr.playerData.RebelValue = 0;
                    }
                }

                // Jobs that do not allow time off keep the character on duty and skip stress
                // handling.
                if (!dispatchInfo.CanOffWork)
                {
                    workData.OffWork = false;
                    continue;
                }

                var chrStress = chr.GetCurrentValue(CharacterPropertyType.Stress);
                var chrMaxStress = chr.GetMaxValue(CharacterPropertyType.Stress);
                // 增加压力值
                if (!workData.OffWork)
                {
                    if(chrStress < chrMaxStress && dispatchInfo.StressIncreasable)
                    {
                        int rev = Mathf.RoundToInt(GetConstantValue(PlayerConstantProperty.StressIncrease) * ElapsedTime);
                        chr.ChangeStatRawValue(CharacterPropertyType.Stress, rev);
                    }
                }
                else
                {
                    if (chrStress >= 0)
                    {
                        int rev = GetConstantValue(PlayerConstantProperty.StressRecover);
                        rev = Mathf.RoundToInt(rev * ElapsedTime);
                        chr.ChangeStatRawValue(CharacterPropertyType.Stress, -rev);
                    }
                }
                // Stress is re-read after the change. Reaching the high threshold sends the
                // character off work, and only dropping to 0 brings them back. Example: with
                // threshold 80, a character goes off at 80 and stays off through 79..1.
                chrStress = chr.GetCurrentValue(CharacterPropertyType.Stress);
                var stressHighThreshold = GetConstantValue("StressHighThreshold");
                if (chrStress >= stressHighThreshold)
                {
                    workData.OffWork = true;
                    continue;
                }
                if (chrStress <= 0)
                {
                    workData.OffWork = false;
                }
            }
            if (isQuit)
            {
                // Panic is applied once per pass however many disciples betrayed, and only if more
                // than one member, counting the leader, remains.
                if(mUserData.PlayerChrIDList.Count > 1)
                {
                    AddPanickyDebuff();

                    var desc = Singleton<LocalizationManager>.Instance.GetText("309");

                    SingletonMonoBehaviour<RecordModel>.Instance.AddRecord(RecordType.School, desc);
                }
            }

            if (MapModel.IsTraveling)
            {
                var curRegion = SingletonMonoBehaviour<MapModel>.Instance.GetCurRegionInfo();
                // Resting is tracked only while travelling in a region with the RestRoom
                // attribute; leaving such a region, or not travelling, resets the rest time and
                // the well-rested flag.
                if (curRegion != null && curRegion.CheckAttributes(RegionAttributes.RestRoom))
                {
                    SingletonMonoBehaviour<MapModel>.Instance.mUserData.LengthOfRest += ElapsedTime;
                    var restLevel = curRegion.GetProperty(RegionProperty.RestLevel);

                    // 回复角色体力
                    foreach (var chrID in SingletonMonoBehaviour<MapModel>.Instance.mUserData.DispatchedChrIDList)
                    {
                        var chr = GetChrByID(chrID);
                        if (chr.GetCurrentValue(CharacterPropertyType.Stamina) < chr.GetMaxValue(CharacterPropertyType.Stamina))
                        {
                            int recov = chr.GetCurrentValue(CharacterPropertyType.StaminaRecover);
                            // Dispatched characters recover at StaminaRecover × (0.8 + 0.2 ×
                            // restLevel) × ElapsedTime. Example: restLevel 2 gives a 1.2
                            // multiplier. A record is written when a character reaches full
                            // stamina.
                            recov = Mathf.RoundToInt(recov * (0.8f + restLevel * 0.2f) * ElapsedTime);
                            chr.ChangeStatRawValue(CharacterPropertyType.Stamina, recov);
                            if (chr.GetCurrentValue(CharacterPropertyType.Stamina) >= chr.GetMaxValue(CharacterPropertyType.Stamina))
                            {
                                var str = Singleton<LocalizationManager>.Instance.FormatTextID(ConstText.CharacterFullStamina, chr.GetName());
                                SingletonMonoBehaviour<RecordModel>.Instance.AddRecord(RecordType.Travel, str);
                            }
                        }
                    }
                    // 回复同伴体力
                    if (SingletonMonoBehaviour<MapEntityModel>.Instance.mUserData.MateID != null)
                    {
                        CharacterEntity mate = SingletonMonoBehaviour<MapEntityModel>.Instance.GetEntityData(SingletonMonoBehaviour<MapEntityModel>.Instance.mUserData.MateID) as CharacterEntity;
                        if (mate != null)
                        {
                            var chr = mate.GetTarget<Character>();
                            if (chr.GetCurrentValue(CharacterPropertyType.Stamina) < chr.GetMaxValue(CharacterPropertyType.Stamina))
                            {
                                int recov =chr.GetCurrentValue(CharacterPropertyType.StaminaRecover);
                                // The companion uses a steeper factor, 0.8 + 0.5 × restLevel;
                                // restLevel 2 gives 1.8.
                                recov =  Mathf.RoundToInt(recov * (0.8f + restLevel * 0.5f) * ElapsedTime);
                                chr.ChangeStatRawValue(CharacterPropertyType.Stamina, recov);
                                if (chr.GetCurrentValue(CharacterPropertyType.Stamina) >= chr.GetMaxValue(CharacterPropertyType.Stamina))
                                {
                                    var str = Singleton<LocalizationManager>.Instance.FormatTextID(ConstText.CharacterFullStamina, chr.GetName());
                                    SingletonMonoBehaviour<RecordModel>.Instance.AddRecord(RecordType.Travel, str);
                                }
                            }
                        }
                    }
                    // After 120 units of rest in a region with restLevel above 0, the well-rested
                    // modifier for that level (list index restLevel - 1) is applied once for 720.
                    // The flag stops it repeating until the rest is reset.
                    if (SingletonMonoBehaviour<MapModel>.Instance.mUserData.LengthOfRest >= 120 && restLevel > 0 && !SingletonMonoBehaviour<MapModel>.Instance.mUserData.IsWellRested)
                    {
                        SingletonMonoBehaviour<MapModel>.Instance.mUserData.IsWellRested = true;
                        foreach (var chrID in SingletonMonoBehaviour<MapModel>.Instance.mUserData.DispatchedChrIDList)
                        {
                            var chr = GetChrByID(chrID);
                            chr.AddModifier(mGameData.RestModifierList[restLevel - 1], 720, 1);
                            
                        }
                        // 为同伴附加充分休憩修饰器
                        if(SingletonMonoBehaviour<MapEntityModel>.Instance.mUserData.MateID != null)
                        {
                            CharacterEntity mate = SingletonMonoBehaviour<MapEntityModel>.Instance.GetEntityData(SingletonMonoBehaviour<MapEntityModel>.Instance.mUserData.MateID) as CharacterEntity;
                            if (mate != null)
                            {
                                mate.GetTarget<Character>().AddModifier(mGameData.RestModifierList[restLevel - 1], 720, 1);
                            }
                        }
                        var str = Singleton<LocalizationManager>.Instance.GetText(ConstText.EnoughRest);
                        SingletonMonoBehaviour<RecordModel>.Instance.AddRecord(CustomColor.Normal, str);
                    }
                }
                else
                {
                    SingletonMonoBehaviour<MapModel>.Instance.mUserData.LengthOfRest = 0;
                    SingletonMonoBehaviour<MapModel>.Instance.mUserData.IsWellRested = false;
                }
            }
            else
            {
                SingletonMonoBehaviour<MapModel>.Instance.mUserData.LengthOfRest = 0;
                SingletonMonoBehaviour<MapModel>.Instance.mUserData.IsWellRested = false;
            }


            // 角色历练


            if (MapModel.IsTraveling)
            {
                foreach (var chrID in SingletonMonoBehaviour<MapModel>.Instance.mUserData.DispatchedChrIDList)
                {
                    var chr = GetChrByID(chrID);
                    if (chr == null)
                    {
                        continue;
                    }
                    // Dispatched characters practise their current knowledge at a 0.3 rate over
                    // ElapsedTime while travelling.
                    chr.PracticeKnowledge(chr.playerData.KnowledgeID, ElapsedTime, 0.3f, true);
                }
            }

            // Reset here, at the end of the pass only, so time keeps adding up across frames until
            // the next pass.
            ElapsedTime = 0;
        }
    }

    public void AddUpdateAllStatCharacter(int chrID)
    {
        UpdateAllStatCharacters.Add(chrID);
    }
    public void RemoveUpdateAllStatCharacter(int chrID)
    {
        UpdateAllStatCharacters.Remove(chrID);
    }
    public bool IsUpdateAllStatCharacter(int chrID)
    {
        return UpdateAllStatCharacters.Contains(chrID);
    }

    /// <summary>
    /// The set is copied and cleared before the updates run, so UpdateAllStat calls that queue the
    /// same IDs again are kept for the next late update instead of changing the set mid-loop. IDs
    /// whose character no longer exists are skipped.
    /// </summary>
    void GameLateUpdate()
    {
        if(UpdateAllStatCharacters.Count > 0)
        {
            using (ListPool<int>.Block(out var tempCharacters))
            {
                foreach (var chrID in UpdateAllStatCharacters)
                {
                    tempCharacters.Add(chrID);
                }
                UpdateAllStatCharacters.Clear();
                foreach (var chrID in tempCharacters)
                {
                    var chr = GetChrByID(chrID);
                    if (chr == null)
                    {
                        continue;
                    }
                    SingletonMonoBehaviour<CharacterStatUtility>.Instance.UpdateAllStat(chr);
                }
            }
        }
    }

    /// <summary>
    /// 有成员逃离，给所有成员增加恐慌
    /// </summary>
    public void AddPanickyDebuff()
    {
        // Adds the Panicky modifier for 1440 to every member except the leader.
        for (int j = 0; j < mUserData.PlayerChrIDList.Count; j++)
        {
            var chrID = mUserData.PlayerChrIDList[j];
            if (chrID == mUserData.LeaderChrID) continue;
            Character chr = GetChrByID(chrID);
            chr.AddModifier(SingletonMonoBehaviour<ModifierModel>.Instance.GetStaticModifierID("Panicky"), 1440, 1);
        }
    }
    #endregion

    void OnQuarterChanged()
    {
        // Walks backwards over the player list. Per member it rolls for a job injury and wears
        // down the job's tool.
        for (int i = mUserData.PlayerChrIDList.Count - 1; i >= 0; i--)
        {
            var chrID = mUserData.PlayerChrIDList[i];
            var chr = GetChrByID(chrID);
            var work = SingletonMonoBehaviour<SchoolModel>.Instance.GetWorkData(chrID);
            var dispatchData = GetDispatchInfo((int)work.Dispatch);
            //处理派遣成员受伤
            if (!string.IsNullOrEmpty(dispatchData.DispatchInjury))
            {
                if (dispatchData.RequiredKnowledge != null)
                {
                    var knowlageInfo = SingletonMonoBehaviour<KnowledgeModel>.
                        Instance.GetSchoolKnowledgeInfo(dispatchData.RequiredKnowledge);
                    // The chance table is indexed by knowledge level / 25 and compared with a roll
                    // in 0..9999. Example: level 60 uses index 2, and a value of 500 there gives a
                    // 5% chance. Severity is drawn from 10000..29999.
                    int injuryChg = knowlageInfo.InjuredChance[chr.GetKnowledgeLevel(dispatchData.RequiredKnowledge) / 25];
                    int val = UnityEngine.Random.Range(0, 10000);
                    if (val < injuryChg)
                    {
                        var dice = UnityEngine.Random.Range(10000, 30000);
                        chr.AddInjury(dispatchData.DispatchInjury, dice);
                        var str = Singleton<LocalizationManager>.Instance.FormatTextID(dispatchData.DispatchInjuryText, chr.GetName());
                        SingletonMonoBehaviour<RecordModel>.Instance.AddRecord(RecordType.School, str);
                    }
                }
            }

            ItemData item;
            if (chr.TryGetEquipItem((int)EquipmentPosition.Tool, out item))
            {
                // The tool loses one durability point per quarter only if it is the tool the
                // current job requires. At 0 it is unequipped and deleted; example: durability 1
                // drops to 0 and the item is removed.
                if (dispatchData.RequiredTool == item.InfoID)
                {
                    var durability = item.GetProperty(ItemProperty.Durability, true);
                    durability--;
                    if (durability <= 0)
                    {
                        chr.UnEquipItem(item);
                        SingletonMonoBehaviour<ItemModel>.Instance.DeleteItem(item, ItemStorageType.None);
                    }
                    else
                    {
                        item.SetProperty(ItemProperty.Durability, durability);
                    }
                }
            }
        }


        ReadingMsgInterval--;
        if (ReadingMsgInterval <= 0)
        {
            // Range with integer bounds excludes the upper bound, so the next interval is 12..15
            // quarters.
            ReadingMsgInterval = UnityEngine.Random.Range(12, 16);//3到4年
            if (MapModel.IsTraveling)
            {
                using (ListPool<Character>.Block(out var chrs))
                {
                    foreach (var chrID in SingletonMonoBehaviour<MapModel>.Instance.mUserData.DispatchedChrIDList)
                    {
                        var chr = GetChrByID(chrID);
                        // Only dispatched travellers whose knowledge can still be upgraded are
                        // candidates, and one of them is picked at random.
                        if (chr != null && chr.IsKnowledgeUpgradable(chr.playerData.KnowledgeID, true, false) /*知识等级不达标不能看书*/)
                        {
                            chrs.Add(chr);
                        }
                    }

                    if (chrs.Count > 0)
                    {
                        var target = chrs.GetRandomValue();
                        var skillInfo = SingletonMonoBehaviour<KnowledgeModel>.Instance.GetKnowledgeInfoByID(target.playerData.KnowledgeID);
                        var data = target.GetKnowledgeData(skillInfo.ID);
                        if (data != null)
                        {
                            // Uses the first book whose [MinLvl, MaxLvl) range contains the
                            // character's level. The loop stops there even if that book has no
                            // content texts, in which case nothing is recorded.
                            foreach (var book in skillInfo.KnowledgeBooks)
                            {
                                if (book.MinLvl <= data.Lvl && data.Lvl < book.MaxLvl)//判断数据表此段文本配置是否被知晓
                                {
                                    if (book.ContentTexts != null && book.ContentTexts.Count > 0)
                                    {
                                        var texts = ConstText.ClassRoomReadText;
                                        var readText = texts[UnityEngine.Random.Range(0, texts.Length)];
                                        var content = skillInfo.GetBookContent(book.InfoID, book.ContentTexts.GetRandomValue());
                                        SingletonMonoBehaviour<RecordModel>.Instance.AddRecord(CustomColor.Teal, Singleton<LocalizationManager>.Instance.FormatTextID(readText, target.GetName(), content));
                                    }
                                    break;
                                }
                            }
                        }
                    }
                }
            }
        }
    }

    /// <summary>
    /// 弟子背离或离开
    /// </summary>
    /// <param name="character"></param>
    public void OnDiscipleQuit(Character character, DiscipleQuitType quitType)
    {
        // Dismissal leaves a social record and gives the leaving character's relatives and friends
        // in the school the RelativeLeave modifier for 7200. Betrayal costs school prestige and
        // leaves its own record.
        switch (quitType)
        {
            case DiscipleQuitType.Dismissal:
                SingletonMonoBehaviour<SocialContactModel>.Instance.AddRecord(character.ID, "60052", SingletonMonoBehaviour<SchoolModel>.Instance.mUserData.SchoolName);
                foreach (var otherChr in mUserData.PlayerChrIDList)
                {
                    if (otherChr == mUserData.LeaderChrID || otherChr == character.ID) continue;
                    ChrSocialData data = SingletonMonoBehaviour<SocialContactModel>.Instance.GetSocialData(otherChr);
                    ChrRelation relation;
                    if (data.RelationMap.TryGetValue(character.ID, out relation))
                    {
                        if (relation.IsRelative() || relation.IsFriend())
                        {
                            Character chr = GetChrByID(otherChr);
                            chr.AddModifier(SingletonMonoBehaviour<ModifierModel>.Instance.GetStaticModifierID("RelativeLeave"), 7200, 1);

                        }
                    }
                }

                break;
            case DiscipleQuitType.Betray:
                SingletonMonoBehaviour<SchoolModel>.Instance.LostPrestigeByPercentage(0.03f, SingletonMonoBehaviour<SchoolModel>.Instance.mGameData.BetrayLostPrestige, MsgShowType.Record, -1);
                SingletonMonoBehaviour<SocialContactModel>.Instance.AddRecord(character.ID, "60053", SingletonMonoBehaviour<SchoolModel>.Instance.mUserData.SchoolName);
                break;
            default:
                break;
        }

        // Removes the character from construction work on buildings whose BuildStatus is 0, then
        // lets each building model drop its own references to the character.
        var allBuilding = SingletonMonoBehaviour<BuildingModel>.Instance.GetAllBuildingData();
        foreach (var item in allBuilding)
        {
            var buildingData = item.Value;
            if (buildingData.BuildStatus == 0)
            {
                SingletonMonoBehaviour<BuildingModel>.Instance.UnScheduleConstruction(buildingData.ID, character.ID);
            }
        }

        foreach (var item in SingletonMonoBehaviour<BuildingModel>.Instance.mBuildingModelMap)
        {
            item.Value.OnDiscipleQuitSchool(character.ID);
        }

        // Removes the character from work data, schedules, the dispatched travel list and the
        // player list, then broadcasts the removal so listeners can update.
        SingletonMonoBehaviour<SchoolModel>.Instance.RemoveWorkData(character.ID);
        SingletonMonoBehaviour<ScheduleModel>.Instance.RemoveScheduleData(character.ID);
        SingletonMonoBehaviour<MapModel>.Instance.mUserData.DispatchedChrIDList.Remove(character.ID);
        mUserData.PlayerChrIDList.Remove(character.ID);
        EventDispatcher.Broadcast<int>("Character.RemovePlayerChr", character.ID);
        // 离开地图
        var chrEntityData = SingletonMonoBehaviour<MapEntityModel>.Instance.GetEntityByChrID(character.ID);
        if (chrEntityData != null)
        {
            // 移除自动流程数据
            Singleton<MapEntityAIManager>.Instance.RemoveEntityAIData(chrEntityData.ID);
            // 非死亡离开，留在地图上
            if (quitType != DiscipleQuitType.Dead)
            {
                var socialData = SingletonMonoBehaviour<SocialContactModel>.Instance.GetSocialData(character.ID);
                socialData.SetImpression(mUserData.LeaderChrID, 0);
                if (chrEntityData.HasProperty(EntityProperty.HaveAI))
                {
                    Singleton<MapEntityAIManager>.Instance.AddEntityAI(chrEntityData.ID, EntityAIType.Entity);
                }
                character.playerData.JoinDate = null;
                var chrInfo = GetChrInfoByID(character.InfoID);
                var allianceData = SingletonMonoBehaviour<AllianceModel>.Instance.GetAllianceInfo(chrInfo.AllianceID);
                // The character returns to the template's alliance if that alliance exists and is
                // not family-type. Otherwise it becomes an idle person and is registered in the
                // idle list.
                if (allianceData != null && !allianceData.IsFamily)
                {
                    // 非家族弟子回到原所属势力
                    character.Alliance = chrInfo.AllianceID;
                }
                else
                {
                    // 家族弟子变为闲散人员
                    character.Alliance = SingletonMonoBehaviour<AllianceModel>.Instance.mGameData.IdleManAllianceID;
                }
                if (character.Alliance == SingletonMonoBehaviour<AllianceModel>.Instance.mGameData.IdleManAllianceID)
                {
                    SingletonMonoBehaviour<AllianceModel>.Instance.AddIdleMan(chrEntityData.ID);
                }
                // 显示在初始地点
                if (!SingletonMonoBehaviour<MapModel>.Instance.MoveEntity(chrEntityData.OriginLocationID, chrEntityData.OriginRegionID, chrEntityData))
                {
                    var regionID = SingletonMonoBehaviour<AllianceModel>.Instance.mGameData.CommonSpawnLocationList.GetRandomValue();
                    chrEntityData.RandomPlace(regionID);
                }
                SingletonMonoBehaviour<CharacterStatUtility>.Instance.UpdateAllStat(character);
            }
        }
    }
    public bool TryGetCharacter(int chrId,out Character character)
    {
        // Both lookups return nothing instead of failing when no save is loaded.
        if (mUserData == null)
        {
            character = null;
            return false;
        }
        return mUserData.ChrMap.TryGetValue(chrId, out character);
    }
    public Character GetChrByID(int chrID)
    {
        if (mUserData == null)
        {
            return null;
        }
        Character character;
        mUserData.ChrMap.TryGetValue(chrID, out character);
        return character;
    }

    public bool IsChrExists(int chrID)
    {
        return mUserData != null && mUserData.ChrMap.ContainsKey(chrID);
    }

    /// <summary>
    /// Hands out bucket IDs 0..10 in rotation. Example: NextUpdateID 10 returns 10 and wraps to 0,
    /// so the eleventh character shares bucket 0 with the first.
    /// </summary>
    public int GetUpdateID()
    {
        var id = NextUpdateID++;
        if (NextUpdateID > MaxUpdateID)
        {
            NextUpdateID = 0;
        }
        return id;
    }

    /// <summary>
    /// Creates the preset map and the character's group on first access, so callers get a non-null
    /// group that is already stored in the save.
    /// </summary>
    public MartialPresetGroup GetMartialPresetGroup(int chrID)
    {
        if(mUserData.ChrMartialPresetGroups == null)
        {
            mUserData.ChrMartialPresetGroups = new Dictionary<int, MartialPresetGroup>();
        }
        MartialPresetGroup group;
        if(!mUserData.ChrMartialPresetGroups.TryGetValue(chrID, out group))
        {
            group = new MartialPresetGroup() { CurrentIdx = 0, Presets = new Dictionary<int, MartialPreset>() };
            mUserData.ChrMartialPresetGroups[chrID] = group;
        }
        return group;
    }

    /// <summary>
    /// 随机生成一个弟子
    /// </summary>
    /// <returns></returns>
    public Character GenerateCharacter(string infoID, List<CharacterPointInfo> characterPointsSet = null)
    {
        CharacterInfo chrInfo = GetChrInfoByID(infoID);
        // Uses the template's gender and lets the template preset's gender list override it.
        return GenerateCharacter(chrInfo, chrInfo.gender, true, characterPointsSet);
    }
    
    public Character GenerateCharacter(string infoID, int gender, List<CharacterPointInfo> characterPointsSet = null)
    {
        CharacterInfo chrInfo = GetChrInfoByID(infoID);
        // Forces the given gender; the preset's gender list is ignored.
        return GenerateCharacter(chrInfo, gender, false, characterPointsSet);
    }
    
    /// <summary>
    /// Returns null for a missing template. Otherwise it builds a character from the template,
    /// stores it in the save, randomises it from the template preset, and finishes with stats,
    /// names, image and lifespan.
    /// </summary>
    public Character GenerateCharacter(CharacterInfo chrInfo, int gender, bool usePresetGender, List<CharacterPointInfo> characterPointsSet)
    {
        if (chrInfo == null)
        {
            return null;
        }
        var chr = Character.Construct(chrInfo.ID);
        chr.Alliance = chrInfo.AllianceID;
        chr.Age = chrInfo.age;
        chr.Gen = chrInfo.Generation;
        chr.Gender = gender;
        chr.Nature = chrInfo.nature;

        // Passing point sets creates player data and, further down, replaces the random talent
        // roll with point-based talents, knowledge and martial levels.
        if(characterPointsSet != null)
        {
            chr.playerData = new PlayerCharacterData();
        }

        // Stored before Init and the later steps because AddChrImage below looks the character up
        // by ID and returns null if it is not in ChrMap.
        mUserData.ChrMap[chr.ID] = chr;

        chr.Init();
        #region 装备
        if (chrInfo.EquipMap != null)
        {
            foreach (var item in chrInfo.EquipMap)
            {
                ItemData itemData;
                if (item.Key == (int)EquipmentPosition.Weapon || item.Key == (int)EquipmentPosition.Special)
                {
                    itemData = item.Value.CreateItem(item.Key, chr, false);
                }
                else
                {
                    itemData = item.Value.CreateItem(item.Key, chr, true);
                }

                // Every template item is marked as worn by the new character and placed in its
                // equipment slot by item ID.
                itemData.SetProperty(ItemProperty.WearerID, chr.ID);
                chr.EquipMap[item.Key] = itemData.ID;
            }
        }
        #endregion
        #region 武学 装备武学 第二装备武学
        if (chrInfo.MartialSkillMap != null)
        {
            foreach (var item in chrInfo.MartialSkillMap)
            {
                MartialSkillInfo skillInfo = SingletonMonoBehaviour<MartialSkillModel>.Instance.GetSkillInfoByID(item.Key);
                if (skillInfo != null)
                {
                    MartialSkillData skillData = new MartialSkillData() { ID = item.Key, Lvl = Custom.Util.GetRandomValue(item.Value.Lvl, item.Value.MaxLvl + 1) };
                    chr.MartialSkills.Add(item.Key, skillData);
                }
            }
        }

        // Equipped and secondary martial skills are copied only when their skill info exists, so
        // entries naming removed skills are dropped.
        if (chrInfo.EquipMartialSkillMap != null)
        {
            foreach (var item in chrInfo.EquipMartialSkillMap)
            {
                MartialSkillInfo skillInfo = SingletonMonoBehaviour<MartialSkillModel>.Instance.GetSkillInfoByID(item.Value);
                if (skillInfo != null)
                {
                    chr.EquipMartials.Add(item.Key, item.Value);
                }
            }
        }

        if (chrInfo.SecondEquipMartialSkillMap != null)
        {
            if (chr.SecondEquipMartials == null)
            {
                chr.SecondEquipMartials = new Dictionary<int, string>();
            }
            foreach (var item in chrInfo.SecondEquipMartialSkillMap)
            {
                MartialSkillInfo skillInfo = SingletonMonoBehaviour<MartialSkillModel>.Instance.GetSkillInfoByID(item.Value);
                if (skillInfo != null)
                {
                    chr.SecondEquipMartials.Add(item.Key, item.Value);
                }
            }
        }
        #endregion
        #region 知识
        if (chrInfo.KnowledgeMap != null)
        {
            foreach (var item in chrInfo.KnowledgeMap)
            {
                KnowledgeSkillInfo skillInfo = SingletonMonoBehaviour<KnowledgeModel>.Instance.GetKnowledgeInfoByID(item.Key);
                if (skillInfo != null)
                {
                    KnowledgeSkillData skillData = new KnowledgeSkillData() { ID = item.Key, Lvl = Custom.Util.GetRandomValue(item.Value.Lvl, item.Value.MaxLvl + 1) };
                    if(chr.KnowledgeSkills == null)
                    {
                        chr.KnowledgeSkills = new Dictionary<string, KnowledgeSkillData>();
                    }
                    chr.KnowledgeSkills.Add(item.Key, skillData);
                }
            }
        }
        #endregion

        var preset = chrInfo.Preset;
        if (preset != null)
        {
            // Nature comes from the preset's weight map if it has one, otherwise uniformly from
            // 0..4. Experience, moral and age ranges add 1 to the max because integer Range
            // excludes its upper bound.
            if (preset.NatureMap != null && preset.NatureMap.Count > 0)
            {
                chr.Nature = Custom.Util.GetRandomByWeight(preset.NatureMap);
            }
            else
            {
                chr.Nature = UnityEngine.Random.Range(0, 5);
            }
            if (preset.RandomExp)
            {
                chr.GetStat(CharacterPropertyType.Experience).SetCurrentRawValue(UnityEngine.Random.Range(preset.ExperienceMin, preset.ExperienceMax + 1));
            }
            if (preset.RandomMoral)
            {
                chr.GetStat(CharacterPropertyType.Moral).SetCurrentRawValue( UnityEngine.Random.Range(preset.MoralMin, preset.MoralMax + 1));
            }

            if (preset.RandomAge)
            {
                chr.Age = UnityEngine.Random.Range(preset.MinAge, preset.MaxAge + 1);
            }

            if (usePresetGender && preset.Genders != null && preset.Genders.Count > 0)
            {
                chr.Gender = preset.Genders.GetRandomValue();
            }

            // Random equipment for slots 0..3 replaces whatever the template put there and deletes
            // the replaced item.
            for (int equipType = 0; equipType < 4; equipType++)
            {
                ItemData randItem;
                if (preset.GenerateRandomEquipment(chr, equipType, false, out randItem))
                {
                    int oldID;
                    if (chr.EquipMap.TryGetValue(equipType, out oldID))
                    {
                        SingletonMonoBehaviour<ItemModel>.Instance.DeleteItem(oldID, ItemStorageType.None);
                    }
                    chr.EquipMap[equipType] = randItem.ID;
                    randItem.SetProperty(ItemProperty.WearerID, chr.ID);
                }
            }

            // 没有衣服时装备一件初始衣服
            if (!chr.EquipMap.ContainsKey((int)EquipmentPosition.Body))
            {
                List<string> defaultCloth;
                if (mGameData.DefaultClothsMap.TryGetValue(chr.Gender, out defaultCloth))
                {
                    using (ListPool<ItemData>.Block(out var sameItems))
                    {
                        SingletonMonoBehaviour<ItemModel>.Instance.GenerateItemDataFromInfo(defaultCloth.GetRandomValue(), sameItems, 1, SingletonMonoBehaviour<ItemModel>.Instance.RandomQuality());
                        if (sameItems.Count > 0)
                        {
                            chr.EquipMap[(int)EquipmentPosition.Body] = sameItems[0].ID;
                            sameItems[0].SetProperty(ItemProperty.WearerID, chr.ID);
                        }
                    }
                }
            }

            // The random talent roll applies only without point sets; with them, the talents are
            // set further down from set 0.
            if(characterPointsSet == null)
            {
                if (preset.RandomProperty)
                {
                    using (ListPool<int>.Block(out var list))
                    {
                        GetRandomTalentPropertyValue(list, preset.PropertyPoint);
                        for (int i = 0; i < list.Count; i++)
                        {
                            var stat = chr.GetStat(mGameData.TalentPropertyList[i]);
                            stat.SetCurrentRawValue(list[i]);
                        }
                    }
                }
            }
            
        }

        // 出身差异的角色初始属性差异
        foreach (var item in mGameData.DefaultPlayerPropertyMap)
        {
            chr.GetStat((CharacterPropertyType)item.Key).SetBaseValue(item.Value);
        }
        if (chrInfo.RandomChrSetting)
        {
            // A character with no valid alliance is moved to the quest alliance before the setting
            // usage is chosen. Family, Jiazu and other alliances draw from different setting
            // pools.
            var allianceData = SingletonMonoBehaviour<AllianceModel>.Instance.GetAllianceInfo(chr.Alliance);
            if (allianceData == null)
            {
                chr.Alliance = SingletonMonoBehaviour<AllianceModel>.Instance.mGameData.QuestAllianceID;
                allianceData = SingletonMonoBehaviour<AllianceModel>.Instance.GetAllianceInfo(chr.Alliance);
            }
            ChrSettingUsage usage;
            if (allianceData.IsFamily)
            {
                usage = ChrSettingUsage.Family;
            }
            else if (allianceData.IsJiazu)
            {
                usage = ChrSettingUsage.Jiazu;
            }
            else
            {
                usage = ChrSettingUsage.Other;
            }
            // One weighted random setting is drawn per setting type.
            for (var i = ChrSettingType.Family; i < ChrSettingType.Count; i++)
            {
                var data = new CharacterSettingData() { type = i, index = GetRandomChrSettingID(i, chr.Gender, usage)};
                chr.AddCharacterSetting(data, false);
            }
        }
        else if (chrInfo.CharacterSettings != null)
        {

            foreach (var item in chrInfo.CharacterSettings)
            {
                chr.AddCharacterSetting(item, false);
            }
        }

        // 由数据表和人数趋向决定战力属性和知识技能
        if(characterPointsSet != null)
        {
            using (ListPool<int>.Block(out var propertyList))
            {
                using (ListPool<int>.Block(out var knowledgeList))
                {
                    using (ListPool<int>.Block(out var martialList))
                    {
                        // Set 0 gives the four talents, set 1 gives knowledge and set 2 gives
                        // martial levels. Knowledge amount and bounds are scaled by 25 and spread
                        // across the school knowledge list. Example: Amount 4, Min 0, Max 2
                        // spreads 100 levels with each entry in 0..50.
                        GetRandomTalentPropertyValue(propertyList, characterPointsSet[0]);
                        var knowledgeSet = characterPointsSet[1];
                        Custom.Util.GetRandomNumbers(knowledgeSet.Amount * 25, knowledgeSet.Min * 25, knowledgeSet.Max * 25, SingletonMonoBehaviour<KnowledgeModel>.Instance.mGameData.SchoolKnowledgeIDList.Count, knowledgeList);
                        var martialSet = characterPointsSet[2];
                        Custom.Util.GetRandomNumbers(martialSet.Amount, martialSet.Min, martialSet.Max, 8, martialList);

                        for (int i = 0; i < propertyList.Count; i++)
                        {
                            chr.GetStat(mGameData.TalentPropertyList[i]).SetCurrentRawValue(propertyList[i]);
                        }
                        // The knowledge map is replaced, discarding knowledge from the template,
                        // and entries rolled as 0 are left out.
                        chr.KnowledgeSkills = new Dictionary<string, KnowledgeSkillData>();
                        for (int i = 0; i < SingletonMonoBehaviour<KnowledgeModel>.Instance.mGameData.SchoolKnowledgeIDList.Count; i++)
                        {
                            var lvl = knowledgeList[i];
                            if (lvl > 0)
                            {
                                var dataID = SingletonMonoBehaviour<KnowledgeModel>.Instance.mGameData.SchoolKnowledgeIDList[i];
                                var knowledgeData = new KnowledgeSkillData() { ID = dataID, Lvl = lvl };
                                chr.KnowledgeSkills[dataID] = knowledgeData;
                            }
                        }
                        // Sets the basic skill of each of the eight types to the rolled level,
                        // creating it if needed. The martial equipped in the slot with the same
                        // index as the type gets the same level.
                        for (int i = 0; i < 8; i++) // 八派武学
                        {
                            var skillTypeInfo = SingletonMonoBehaviour<MartialSkillModel>.Instance.GetSkillTypeInfo(i);
                            var lvl = martialList[i];
                            MartialSkillData skillData;
                            if (!chr.MartialSkills.TryGetValue(skillTypeInfo.BasicSkill.ID, out skillData))
                            {
                                skillData = new MartialSkillData() { ID = skillTypeInfo.BasicSkill.ID };
                                chr.MartialSkills[skillTypeInfo.BasicSkill.ID] = skillData;
                            }
                            skillData.Lvl = lvl;
                            string curMartialId = null;
                            if (chr.EquipMartials.TryGetValue(i, out curMartialId))
                            {
                                skillData = chr.MartialSkills[curMartialId];
                                skillData.Lvl = lvl;
                            }
                        }
                    }
                }
            }
        }
        

        if (chr.characterSettings != null && chr.characterSettings.Count > 0)
        {
            // Settings are applied before characteristics are rolled.
            chr.ApplyCharacterSettings();

            // 目前只有人决定性格
            if (chr.IsHuman())
            {
                chr.RandomCharacteristics();
            }
        }

        #region 装备属性
        ItemData weaponData;
        if (chr.TryGetEquipItem((int)EquipmentPosition.Weapon, out weaponData))
        {
            // Random properties are generated unless the template's entry for that slot names the
            // same item and sets NoRandomProperty. A weapon replaced by the preset with a
            // different item is therefore rolled. Slot 0 is checked for the weapon and slot 2 for
            // the special item.
            var bVal = true;
            EditorEquipData edata;
            if (chrInfo.EquipMap != null && chrInfo.EquipMap.TryGetValue(0, out edata) && edata.InfoID == weaponData.InfoID)
            {
                bVal = !edata.NoRandomProperty;
            }

            if (bVal)
            {
                var martialData = chr.GetAtkMartialSkill();
                weaponData.GenerateRandomProperty(martialData?.ID, 0f);
            }
        }

        ItemData pendentData;
        if (chr.TryGetEquipItem((int)EquipmentPosition.Special, out pendentData))
        {
            var bVal = true;
            EditorEquipData edata;
            if (chrInfo.EquipMap != null && chrInfo.EquipMap.TryGetValue(2, out edata) && edata.InfoID == pendentData.InfoID)
            {
                bVal = !edata.NoRandomProperty;
            }

            if (bVal)
            {
                var martialData = chr.GetAtkMartialSkill();
                pendentData.GenerateRandomProperty(martialData?.ID, 0f);
            }
        }
        #endregion
        // Martial rank is updated before the full stat recompute so the stats can use the new
        // rank.
        chr.UpdateMartialRank();
        SingletonMonoBehaviour<CharacterStatUtility>.Instance.UpdateAllStat(chr);
        #region 随机外表和姓名

        if (chrInfo.NeedRandomName)
        {
            // Humans of the Bonze class get a lay name plus a monk name based on generation; other
            // characters get a single generated name.
            if (chrInfo.Class == CharacterClass.Bonze && chr.IsHuman())
            {
                chr.LaityName = Singleton<LocalizationManager>.Instance.GenerateChineseName(chr.Gender, null);
                chr.Name = Singleton<LocalizationManager>.Instance.GenerateMonkName(chr.Gen, chr.Gender);
            }
            else
            {
                chr.Name = Singleton<LocalizationManager>.Instance.GenerateChineseName(chr.Gender, null);
            }
        }
        var statAppearance = chr.GetStat(CharacterPropertyType.Appearance);
        // A random image is created and stored for the character, and parts are then adjusted by
        // class and age: from 30 for genders 0 and 3, part 9 is filled only if empty, and under 16
        // it is cleared. Appearance is rolled from the final image.
        if (chrInfo.RandomImage)
        {
            var imageSet = AddChrImage(chr.ID);
            if(chr.ChrClass == 1)
            {
                CharacterImagePart part;
                if (imageSet.PartDict.TryGetValue(0, out part))
                {
                    part.SPName = null;
                }
                if (imageSet.PartDict.TryGetValue(11, out part))
                {
                    part.SPName = null;
                }
                if(imageSet.PartDict.TryGetValue(1, out part))
                {
                    part.SPName = null;
                }
            }
         
            if (chr.GetRealAge() >= 30)
            { 
                if(chr.Gender == 0 || chr.Gender == 3)
                {
                    CharacterImagePart part;
                    if (imageSet.PartDict.TryGetValue(9, out part) && part.SPName == null)
                    {
                        part.RandomSP(chr.Gender, true);
                    }
                }
            }
            else
            {
                if(chr.GetRealAge() < 16)
                {
                    CharacterImagePart part;
                    if (imageSet.PartDict.TryGetValue(9, out part))
                    {
                        part.SPName = null;
                    }
                }
            }
            
            statAppearance.SetCurrentRawValue(GetAppearanceFromImageSet(imageSet));
        }
        else if(chrInfo.ImageSet != null && chrInfo.ImageSet.CustomSP == null)
        {
            (var min, var max) = GetAppearanceRangeFromImageSet(chrInfo.ImageSet);
            statAppearance.SetCurrentRawValue(max);
        }
        #endregion
        chr.SetLifeSpan();
        return chr;
    }

    /// <summary>
    /// Starts from 50 and subtracts, for each face part, its offsets and size change as fractions
    /// of the configured limits. Weights are 2 for eyebrows, 6 for eyes, and 4 for position with 2
    /// for size on the nose-to-mouth parts. A missing part returns (0, 0).
    /// </summary>
    public (int, int) GetAppearanceRangeFromImageSet(CharacterImageSet imageSet)
    {
        var range = (0, 0);
        if (imageSet == null || imageSet.PartDict == null)
        {
            return range;
        }
        var appearance = 50f;
        for (CharacterImagePartType i = CharacterImagePartType.LEyebrow; i <= CharacterImagePartType.REyebrow; i++)
        {
            var config = CharacterImageManager.StandardConfig.PartConfigDict[i];
            CharacterImagePart part;
            if (!imageSet.PartDict.TryGetValue((int)i, out part))
            {
                return range;
            }
            if (part.PosOffset.x > 0)
            {
                appearance -= (part.PosOffset.x / config.PosRatioXMax) * 2;
            }
            else if (part.PosOffset.x < 0)
            {
                appearance -= (part.PosOffset.x / config.PosRatioXMin) * 2;
            }

            if(part.PosOffset.y > 0)
            {
                appearance -= (part.PosOffset.y / config.PosRatioYMax) * 2;
            }
            else if (part.PosOffset.y < 0)
            {
                appearance -= (part.PosOffset.y / config.PosRatioYMin) * 2;
            }

            if (part.SizeRatio > 1)
            {
                appearance -= ((part.SizeRatio - 1)/ (config.SizeRatioMax - 1)) * 2;
            }
            else if (part.SizeRatio < 1)
            {
                appearance -= ((part.SizeRatio - 1)/ (config.SizeRatioMin - 1)) * 2;
            }
        }
        for (CharacterImagePartType i = CharacterImagePartType.LEye; i <= CharacterImagePartType.REye; i++)
        {
            var config = CharacterImageManager.StandardConfig.PartConfigDict[i];
            CharacterImagePart part;
            if (!imageSet.PartDict.TryGetValue((int)i, out part))
            {
                return range;
            }
            if (part.PosOffset.x > 0)
            {
                appearance -= (part.PosOffset.x / config.PosRatioXMax) * 6;
            }
            else if (part.PosOffset.x < 0)
            {
                appearance -= (part.PosOffset.x / config.PosRatioXMin) * 6;
            }

            if (part.PosOffset.y > 0)
            {
                appearance -= (part.PosOffset.y / config.PosRatioYMax) * 6;
            }
            else if (part.PosOffset.y < 0)
            {
                appearance -= (part.PosOffset.y / config.PosRatioYMin) * 6;
            }

            if (part.SizeRatio > 1)
            {
                appearance -= ((part.SizeRatio - 1)/ (config.SizeRatioMax - 1)) * 6;
            }
            else if (part.SizeRatio < 1)
            {
                appearance -= ((part.SizeRatio - 1) / (config.SizeRatioMin - 1)) * 6;
            }
        }
        for (CharacterImagePartType i = CharacterImagePartType.Nose; i <= CharacterImagePartType.Mouth; i++)
        {
            var config = CharacterImageManager.StandardConfig.PartConfigDict[i];
            CharacterImagePart part;
            if (!imageSet.PartDict.TryGetValue((int)i, out part))
            {
                return range;
            }
            if (part.PosOffset.x > 0)
            {
                appearance -= (part.PosOffset.x / config.PosRatioXMax) * 4;
            }
            else if (part.PosOffset.x < 0)
            {
                appearance -= (part.PosOffset.x / config.PosRatioXMin) * 4;
            }

            if (part.PosOffset.y > 0)
            {
                appearance -= (part.PosOffset.y / config.PosRatioYMax) * 4;
            }
            else if (part.PosOffset.y < 0)
            {
                appearance -= (part.PosOffset.y / config.PosRatioYMin) * 4;
            }

            if (part.SizeRatio > 1)
            {
                appearance -=  ((part.SizeRatio - 1) / (config.SizeRatioMax - 1)) * 2;
            }
            else if (part.SizeRatio < 1)
            {
                appearance -=  ((part.SizeRatio - 1) / (config.SizeRatioMin - 1)) * 2;
            }
        }

        // Example: the deductions add up to 3, e.g. an eye's x offset at half of PosRatioXMax (0.5
        // × 6); 50 - 3 = 47 gives the range (40, 47). A result of 7 or less gives min 1.
        var max = Mathf.Clamp((int)appearance, 1, 50);
        var min =max > 7 ? max - 7 : 1;
        range = (min, max);
        return range;
    }
    public int GetAppearanceFromImageSet(CharacterImageSet imageSet)
    {
        (var min, var max) = GetAppearanceRangeFromImageSet(imageSet);
        // Both bounds are inclusive because the integer max is raised by 1; a (0, 0) range gives
        // 0.
        return UnityEngine.Random.Range(min, max + 1);
    }
    #region 刷新弟子数据
    /// <summary>
    /// Builds an assassin matched to the target. Talents copy the target's values with -2..0 added
    /// (integer Range excludes 1), and experience is copied exactly.
    /// </summary>
    public void InitKiller(Character killer, Character targetChr, int maxRank)
    {
        if (killer.EquipMartials == null)
        {
            killer.EquipMartials = new Dictionary<int, string>();
        }
        if (killer.SecondEquipMartials == null)
        {
            killer.SecondEquipMartials = new Dictionary<int, string>();
        }

        foreach (var i in mGameData.TalentPropertyList)
        {
            killer.SetStatRawValue(i, targetChr.GetCurrentValue(i) + UnityEngine.Random.Range(-2, 1));
        }
        killer.SetStatRawValue(CharacterPropertyType.Experience, targetChr.GetCurrentValue(CharacterPropertyType.Experience));
        // Rank is capped at maxRank. Generation is rank - 3, floored at 0; example: rank 6 gives
        // generation 3.
        var chrRank = Mathf.Min(targetChr.GetRank(), maxRank);
        if (chrRank <= 3)
        {
            killer.Gen = 0;
        }
        else
        {
            killer.Gen = chrRank - 3;
        }

        var allianceID = SingletonMonoBehaviour<MapEntityAIModel>.Instance.mGameData.KillerAllianceList.GetRandomValue();
        var killerAlliance = SingletonMonoBehaviour<AllianceModel>.Instance.GetAllianceInfo(allianceID);
        var info = killerAlliance.MemberPrestList[Mathf.Clamp(killer.Gen, 0, 7)];
        var templateChr = GetChrInfoByID(info.TemplateID);

        // The target level is (rank - 1) × 50, clamped to 50..500, and divided by the skill
        // grade's factor, rounded up. Example: rank 4 gives 150; a grade factor of 1.5 gives level
        // 100.
        var lvl = Mathf.Clamp((chrRank - 1) * 50, 50, 500);
        foreach (var item in templateChr.MartialSkillMap)
        {
            var skillInfo = SingletonMonoBehaviour<MartialSkillModel>.Instance.GetSkillInfoByID(item.Key);
            MartialSkillData skillData = new MartialSkillData() { ID = item.Key, Lvl = Mathf.CeilToInt(lvl / SingletonMonoBehaviour<MartialSkillModel>.Instance.mGameData.GradeFactorTable[skillInfo.Grade]) };
            killer.MartialSkills[item.Key] = skillData;

            // Knowledge that a skill depends on is added, or raised, to that skill's minimum level
            // so the skill can be used.
            if (skillInfo.ImpactKnowledge != null && skillInfo.ImpactKnowledge.KnowledgeID != null)
            {
                if (killer.KnowledgeSkills == null)
                {
                    killer.KnowledgeSkills = new Dictionary<string, KnowledgeSkillData>();
                }

                KnowledgeSkillData knData;
                if (!killer.KnowledgeSkills.TryGetValue(skillInfo.ImpactKnowledge.KnowledgeID, out knData))
                {
                    killer.KnowledgeSkills[skillInfo.ImpactKnowledge.KnowledgeID] = new KnowledgeSkillData() { ID = skillInfo.ImpactKnowledge.KnowledgeID, Lvl = skillInfo.ImpactKnowledge.MinLvl };
                }
                else if (knData.Lvl < skillInfo.ImpactKnowledge.MinLvl)
                {
                    knData.Lvl = skillInfo.ImpactKnowledge.MinLvl;
                }
            }
        }

        foreach (var item in templateChr.EquipMartialSkillMap)
        {
            killer.EquipMartials[item.Key] = item.Value;
        }
        if (templateChr.SecondEquipMartialSkillMap != null)
        {
            // A template with a secondary set replaces the killer's secondary equips entirely
            // rather than merging them.
            killer.SecondEquipMartials = new Dictionary<int, string>();
            foreach (var item in templateChr.SecondEquipMartialSkillMap)
            {
                killer.SecondEquipMartials[item.Key] = item.Value;
            }
        }

        var weaponID = templateChr.Preset.WeaponList.GetRandomValue();
        ItemInfo weaponInfo;
        SingletonMonoBehaviour<ItemModel>.Instance.TryGetItemInfo(weaponID, out weaponInfo);
        // The weapon table is picked by generation / 3 and then by the template weapon's subtype.
        // Example: generation 5 uses row 1.
        var newWeaponID = SingletonMonoBehaviour<MapEntityAIModel>.Instance.mGameData.KillerWeapons[killer.Gen / 3][weaponInfo.SubType].GetRandomValue();
        using (ListPool<ItemData>.Block(out var tempWeapons))
        {
            SingletonMonoBehaviour<ItemModel>.Instance.GenerateItemDataFromInfo(newWeaponID, tempWeapons, 1, SingletonMonoBehaviour<ItemModel>.Instance.RandomQuality());
            killer.EquipItem(tempWeapons[0], ItemStorageType.None, false);
        }
      
        SingletonMonoBehaviour<CharacterStatUtility>.Instance.UpdateAllStat(killer);
        killer.UpdateMartialRank();
    }
    /// <summary>
    /// Convenience overload that looks the character up first; the ID-based cleanup still runs when
    /// the character is missing.
    /// </summary>
    public void RemoveChr(int chrID, bool isDead = false)
    {
        var chr = GetChrByID(chrID);
        RemoveChr(chrID, chr, isDead);
    }
    public void RemoveChr(int chrID, Character chr, bool isDead)
    {
        if (chr != null)
        {
            // Removing the leader ends the game and returns without removing the character.
            if (mUserData.LeaderChrID == chrID)
            {
                SingletonMonoBehaviour<GlobalManager>.Instance.EndGame(true);
                return;
            }
            chr.OnRemoved();
        }
        else
        {
            // With no character object, its work and schedule entries are removed directly.
            // Otherwise the character's OnRemoved handles its own cleanup.
            SingletonMonoBehaviour<SchoolModel>.Instance.RemoveWorkData(chrID);
            SingletonMonoBehaviour<ScheduleModel>.Instance.RemoveScheduleData(chrID);
        }

        // Channel, social and image data are removed before the character leaves ChrMap.
        SingletonMonoBehaviour<ChannelModel>.Instance.RemoveChr(chrID);
        
        SingletonMonoBehaviour<SocialContactModel>.Instance.RemoveSocialData(chrID, isDead);
        RemoveChrImage(chrID);
        mUserData.ChrMap.Remove(chrID);
    }




    #endregion


    #region 角色生成及管理

    /// <summary>
    /// 生成random属性，知识，武学的角色
    /// </summary>
    /// <param name="chrInfoID"></param>
    public Character AddChrFromInfo(string chrInfoID)
    {
        // Generates with the template's gender and no point sets, so preset gender and random
        // talents apply.
        CharacterInfo chrInfo = GetChrInfoByID(chrInfoID);
        var chr = GenerateCharacter(chrInfo, chrInfo.gender, true, null);

        return chr;
    }
    /// <summary>
    /// 将角色归属自己
    /// </summary>
    /// <param name="chr"></param>
    public void AddPlayerChr(Character chr)
    {
        // Characters already in the player list are ignored, so repeated calls do not re-apply the
        // join effects.
        if (!mUserData.PlayerChrIDList.Contains(chr.ID))
        {
            chr.Alliance = "player";
            mUserData.PlayerChrIDList.Add(chr.ID);
            var bodyEntity = SingletonMonoBehaviour<MapEntityModel>.Instance.GetEntityByChrID(chr.ID);
            if (bodyEntity != null)
            {
                // The character's map entity moves to the home map exit and gets disciple AI.
                SingletonMonoBehaviour<MapModel>.Instance.MoveEntity(SingletonMonoBehaviour<MapModel>.Instance.mGameData.HomeMapID, SingletonMonoBehaviour<MapModel>.Instance.mGameData.HomeExitRegionID, bodyEntity);
                Singleton<MapEntityAIManager>.Instance.AddEntityAI(bodyEntity.ID, EntityAIType.Disciple);
            }
            if (chr.InjuryMap != null)
            {
                // Existing injuries add Injured for type 0 and Ill for other types; injuries with
                // no info are skipped.
                foreach (var item in chr.InjuryMap)
                {
                    InjuryInfo injuryInfo = SingletonMonoBehaviour<InjuryModel>.Instance.GetInjuryInfoByID(item.Value.ID);
                    if (injuryInfo == null)
                    {

                    }
                    else if (injuryInfo.Type == 0)
                    {
                        chr.AddModifier(SingletonMonoBehaviour<ModifierModel>.Instance.GetStaticModifierID("Injured"), -1, 1);
                    }
                    else
                    {
                        chr.AddModifier(SingletonMonoBehaviour<ModifierModel>.Instance.GetStaticModifierID("Ill"), -1, 1);
                    }
                }
            }
            chr.playerData.JoinDate = SingletonMonoBehaviour<TimeModel>.Instance.GetShortChineseDate();//招募的时候显示入门时间
            // A house is assigned only if GetEmptyHouse finds one; -1 means none is free.
            var playerChrHouseId = SingletonMonoBehaviour<HouseModel>.Instance.GetEmptyHouse();
            if (playerChrHouseId != -1)
            {
                SingletonMonoBehaviour<HouseModel>.Instance.SetHouseOwner(playerChrHouseId, chr.ID);
            }

            SingletonMonoBehaviour<SchoolModel>.Instance.AddWorkData(chr.ID);
            EventDispatcher.Broadcast<int>("Character.AddPlayerChr", chr.ID);
            SingletonMonoBehaviour<ScheduleModel>.Instance.AddChr(chr.ID);
            // Recruits start with full stamina and hunger, low hatred toward the leader, and no
            // Tired or Hungry modifier, and their stats are recomputed afterwards.
            chr.SetStatRawValue(CharacterPropertyType.Stamina, chr.GetMaxValue(CharacterPropertyType.Stamina));
            chr.SetStatRawValue(CharacterPropertyType.Hunger, chr.GetMaxValue(CharacterPropertyType.Hunger));
            if (chr.ID != mUserData.LeaderChrID)
            {
                SingletonMonoBehaviour<SocialContactModel>.Instance.ChangeHatred(chr.ID, mUserData.LeaderChrID, -100, 0);
            }
            chr.RemoveModifier(SingletonMonoBehaviour<ModifierModel>.Instance.GetStaticModifierID("Tired"), false);
            chr.RemoveModifier(SingletonMonoBehaviour<ModifierModel>.Instance.GetStaticModifierID("Hungry"), false);
            SingletonMonoBehaviour<CharacterStatUtility>.Instance.UpdateAllStat(chr);
            chr.UpdateDisabledJobs();
        }
    }

    /// <summary>
    /// 通过随机选项的权重随机一个选项
    /// </summary>
    /// <param name="chrSettingType">设置类型</param>
    /// <param name="gender">性别</param>
    /// <param name="usage">用途类别</param>
    /// <returns></returns>
    public string GetRandomChrSettingID(ChrSettingType chrSettingType, int gender, ChrSettingUsage usage)
    {
        using (ListPool<CharacterSetting>.Block(out var list))
        {
            var amount = 0;
            var map = mChrSettingMaps[(int)chrSettingType];
            foreach (var item in map)
            {
                var setting = item.Value;
                if (!setting.HasUsage(usage))
                {
                    continue;
                }
                // GenderFlag 0 accepts any gender; otherwise it must equal gender + 1.
                if (setting.GenderFlag != 0 && setting.GenderFlag != (gender + 1))
                {
                    continue;
                }
                list.Add(setting);
                amount += setting.Weight;
            }

            // Weighted pick: the roll walks down the candidates subtracting weights. Example:
            // weights 3, 5, 2 total 10; a roll of 6 passes the first (6 - 3 = 3) and picks the
            // second because 3 < 5.
            var rand = UnityEngine.Random.Range(0, amount);
            foreach (var item in list)
            {
                if (rand < item.Weight)
                {
                    return item.ID;
                }
                else
                {
                    rand -= item.Weight;
                }
            }
            return list[list.Count - 1].ID;
        }
    }

    public CharacterInfo GetChrInfoByID(string chrID)
    {
        if (string.IsNullOrEmpty(chrID)) return null;
        CharacterInfo character;
        mChrInfoMap.TryGetValue(chrID, out character);
        return character;
    }
    /// <summary>
    /// 角色被派遣
    /// </summary>
    /// <param name="chrID"></param>
    /// <param name="dispatchID"></param>
    /// <param name="buildingID"></param>
    public void DispatchChr(int chrID, int dispatchID, int buildingID)
    {
        // Sets the new dispatch before moving the entity, then notifies the character with the old
        // value so it can undo the previous job's effects.
        var work = SingletonMonoBehaviour<SchoolModel>.Instance.GetWorkData(chrID);
        var chr = GetChrByID(chrID);
        if (work != null && chr != null)
        {
            DispatchType old = work.Dispatch;
            work.Dispatch = (DispatchType)dispatchID;
            DispatchBuilding(chrID, buildingID);
            chr.OnDispatchChanged(work, old);
        }

    }
    /// <summary>
    /// 角色被日程安排。
    /// </summary>
    /// <param name="chrID"></param>
    /// <param name="dispatchID"></param>
    /// <param name="buildingID"></param>
    public void ScheduleChr(int chrID, int dispatchID, int buildingID)
    {
        // An idle character is dispatched straight to the scheduled job. The schedule is stored
        // either way, so RecoverSchedule can return to it later.
        var chr = GetChrByID(chrID);
        if (chr != null)
        {
            var data = SingletonMonoBehaviour<SchoolModel>.Instance.GetWorkData(chrID);
            if (data.Dispatch == DispatchType.None)
            {
                data.Dispatch = (DispatchType)dispatchID;
                DispatchBuilding(chrID, buildingID);
                chr.OnDispatchChanged(data, DispatchType.None);
            }
            data.Schedule = (DispatchType)dispatchID;
            data.ScheduleBuildingID = buildingID;
        }
    }

    /// <summary>
    /// 角色被派遣，日程安排 工作状态 都会调用
    /// </summary>
    /// <param name="chrID"></param>
    /// <param name="buildingID"></param>
    public void DispatchBuilding(int chrID, int buildingID)
    {
        
        // Used by dispatch, scheduling and RecoverSchedule. The building ID is stored first; the
        // body entity is then moved to the job's location, except for the leader.
        var chr = GetChrByID(chrID);
        var chrEntity = SingletonMonoBehaviour<MapEntityModel>.Instance.GetEntityByChrID(chrID);
        var workData = SingletonMonoBehaviour<SchoolModel>.Instance.GetWorkData(chrID);
        workData.DispatchBuildingID = buildingID;

        //刷新小皮人位置
        if (mUserData.LeaderChrID != chrID && chrEntity != null)
        {
            string location = null;
            string region = null;
            // Escort and outing jobs hide the entity on the hidden map; clearing jobs move it to
            // the obstacle being cleared.
            if (workData.Dispatch == DispatchType.Escort || workData.Dispatch == DispatchType.Outing)
            {
                location = SingletonMonoBehaviour<MapModel>.Instance.mGameData.HiddenMapID;
                region = SingletonMonoBehaviour<MapModel>.Instance.mGameData.HiddenRegionID;
            }
            else if (workData.Dispatch == DispatchType.Clear)
            {
                var envObjID = SingletonMonoBehaviour<ObstacleModel>.Instance.GetObstacleByChr(chr.ID);
                var data = SingletonMonoBehaviour<MapEntityModel>.Instance.GetEntityData(envObjID);
                if (data != null)
                {
                    location = data.LocationID;
                    region = data.RegionID;
                }
            }
            else
            {
                var buildingData = SingletonMonoBehaviour<BuildingModel>.Instance.GetBuildingDataByID(buildingID);
                if (buildingData != null)
                {
                    var bEntity = SingletonMonoBehaviour<MapEntityModel>.Instance.GetEntityData(buildingData.EntityID);
                    if (bEntity != null)
                    {
                        if (buildingData.InfoID == 1)//石窟
                        {
                            var areaID = SingletonMonoBehaviour<StopeModel>.Instance.GetChrScheduleArea(chrID);
                            var regionID = SingletonMonoBehaviour<CommonRegionModel>.Instance.GetRegionByAreaID(areaID,CommonRegionType.Stope);
                            CommonRegionInfo regionInfo = SingletonMonoBehaviour<CommonRegionModel>.Instance.GetRegionInfo(regionID);
                            location = regionInfo.MapID;
                            region = regionInfo.RegionID;
                        }
                        else if (buildingData.InfoID == 15)//森林
                        {
                            var workData2 = SingletonMonoBehaviour<ForestModel>.Instance.GetWorkData(chrID);
                            // A forest job with no forest work data unschedules the character and
                            // returns before moving anything.
                            if (workData2 == null)
                            {
                                SingletonMonoBehaviour<ScheduleModel>.Instance.UnScheduleChr(chrID);
                                return;
                            }
                            var regionID = SingletonMonoBehaviour<CommonRegionModel>.Instance.GetRegionByAreaID(workData2.AreaID,CommonRegionType.Forest);
                            CommonRegionInfo regionInfo = SingletonMonoBehaviour<CommonRegionModel>.Instance.GetRegionInfo(regionID);
                            location = regionInfo.MapID;
                            region = regionInfo.RegionID;
                        }
                        else if (buildingData.InfoID == 12)//马厩
                        {
                            if (buildingData.BuildStatus == 1)
                            {
                                StableWorkData workData2 = SingletonMonoBehaviour<StableModel>.Instance.GetWorkData(chrID);
                                var regionID = SingletonMonoBehaviour<CommonRegionModel>.Instance.GetRegionByAreaID(workData2.AreaID,CommonRegionType.Stable);
                                CommonRegionInfo regionInfo = SingletonMonoBehaviour<CommonRegionModel>.Instance.GetRegionInfo(regionID);
                                location = regionInfo.MapID;
                                region = regionInfo.RegionID;
                            }
                        }
                        else if (buildingData.InfoID == 21)//戏台
                        {
                            var data = SingletonMonoBehaviour<SchoolTheatreModel>.Instance.GetTheatreData(buildingID);
                            CommonRegionInfo regionInfo = SingletonMonoBehaviour<CommonRegionModel>.Instance.GetRegionInfo(data.CommonRegionID);
                            location = regionInfo.MapID;
                            region = regionInfo.RegionID;
                        }
                        else if (buildingData.InfoID == 20)//商铺
                        {
                            var data = SingletonMonoBehaviour<SchoolShopModel>.Instance.GetShopData(buildingID);
                            CommonRegionInfo regionInfo = SingletonMonoBehaviour<CommonRegionModel>.Instance.GetRegionInfo(data.CommonRegionID);
                            location = regionInfo.MapID;
                            region = regionInfo.RegionID;
                        }
                        // When no special region was found, the entity goes to the building's own
                        // location.
                        if (string.IsNullOrEmpty(location) || string.IsNullOrEmpty(region))
                        {
                            location = bEntity.LocationID;
                            region = bEntity.RegionID;
                        }
                    }
                }
            }
            if (!string.IsNullOrEmpty(location) && !string.IsNullOrEmpty(region))
            {
                SingletonMonoBehaviour<MapModel>.Instance.MoveEntity(location, region, chrEntity);
            }
        }
    }

    /// <summary>
    /// 角色取消派遣
    /// </summary>
    /// <param name="chrID"></param>
    public void UnScheduleChr(int chrID)
    {
        var chr = GetChrByID(chrID);
        if (chr == null)
        {
            return;
        }
        var work = SingletonMonoBehaviour<SchoolModel>.Instance.GetWorkData(chrID);
        if (work == null)
        {
            return;
        }
        // Resets both dispatch and schedule to None, with building IDs -1, before notifying the
        // character of the change from the old dispatch.
        DispatchType old = work.Dispatch;
        work.Dispatch = DispatchType.None;
        work.DispatchBuildingID =-1;
        work.Schedule = DispatchType.None;
        work.ScheduleBuildingID = -1;
        chr.OnDispatchChanged(work, old);

        // Non-leaders away from the home map are moved to its start region.
        if (chr.ID != mUserData.LeaderChrID)
        {
            var bodyEntity = SingletonMonoBehaviour<MapEntityModel>.Instance.GetEntityByChrID(chrID);
            if (bodyEntity != null && bodyEntity.LocationID != SingletonMonoBehaviour<MapModel>.Instance.mGameData.HomeMapID)
            {
                MapInfo info = SingletonMonoBehaviour<MapModel>.Instance.GetMapInfo(SingletonMonoBehaviour<MapModel>.Instance.mGameData.HomeMapID);
                SingletonMonoBehaviour<MapModel>.Instance.MoveEntity(info.ID, info.StartRegionID, bodyEntity);//将角色移动到山门
            }
        }
    }

    /// <summary>
    /// 角色的日程安排
    /// </summary>
    /// <param name="chrID"></param>
    public void RecoverSchedule(int chrID)
    {
        // Restores the scheduled job as the current dispatch with progress set to 1, moves the
        // entity, and broadcasts the change. OnDispatchChanged is not called on this path.
        var work = SingletonMonoBehaviour<SchoolModel>.Instance.GetWorkData(chrID);
        work.Dispatch = work.Schedule;
        work.DispatchBuildingID = work.ScheduleBuildingID;
        work.Progress = 1;
        DispatchBuilding(chrID, work.DispatchBuildingID);
        EventDispatcher.Broadcast<int>("Character.UpdateDispatch", chrID);
        EventDispatcher.Broadcast<int, int>("UpdateChrDispatch", work.DispatchBuildingID, chrID);
    }

    /// <summary>
    /// 根据状态寻找角色
    /// </summary>
    /// <param name="dispatchType"></param>
    /// <returns></returns>
    public List<int> GetChrListBySchedule(DispatchType dispatchType)
    {
        // Returns a new list on each call, matching by schedule rather than by current dispatch.
        var list = new List<int>();
        for (int i = 0; i < mUserData.PlayerChrIDList.Count; i++)
        {
            var chrID = mUserData.PlayerChrIDList[i];
            var work = SingletonMonoBehaviour<SchoolModel>.Instance.GetWorkData(chrID);
            if (work.Schedule == dispatchType)
            {
                list.Add(chrID);
            }
        }
        return list;
    }

    public void GetRandomTalentPropertyValue(List<int> list, CharacterPointInfo pointInfo)
    {
        // Spreads the point total across the four talent properties within the set's min and max.
        Custom.Util.GetRandomNumbers(pointInfo.Amount, pointInfo.Min, pointInfo.Max, 4, list);
    }

    /// <summary>
    /// 获取可派遣成员的列表，dispatchType为-1时不检查能否从事该工作
    /// </summary>
    public void GetDispatchableChrList(int dispatchType, List<int> chrIDList, bool leaderForbid = false)
    {
        // A dispatchType of -1 skips the CanWork check. The leader is excluded only when
        // leaderForbid is set, and workData.Dispatchable must pass for every member.
        for (int i = 0; i < mUserData.PlayerChrIDList.Count; i++)
        {
            var chrID = mUserData.PlayerChrIDList[i];
            var workData = SingletonMonoBehaviour<SchoolModel>.Instance.GetWorkData(chrID);
            var chr = GetChrByID(chrID);
            if (chr.ID == GetLeader().ID && leaderForbid)
            {
                continue;
            }

            if (workData.Dispatchable() && (dispatchType == -1 || chr.CanWork(dispatchType)))
            {
                chrIDList.Add(chrID);
            }
        }
    }

    public List<int> GetPlayerChrIDList()
    {
        return mUserData.PlayerChrIDList;
    }

    public int GetPlayerChrAmount()
    {
        return mUserData.PlayerChrIDList.Count;
    }

    public Dictionary<string, CharacterInfo> GetAllChrInfoMap()
    {
        return mChrInfoMap;
    }

    public CharacterNature GetCharacterNature(int type)
    {
        return mGameData.CharacterNatureTable[type];
    }

    public GenderTypeInfo GetGenderTypeInfo(int gender)
    {
        GenderTypeInfo info;
        mGameData.GenderTypeInfoMap.TryGetValue(gender, out info);
        return info;
    }

    //获取角色的工作名
    public string GetDispatchingNameByChrID(int chrID)
    {
        var workData = SingletonMonoBehaviour<SchoolModel>.Instance.GetWorkData(chrID);
        if (workData == null)
        {
            return "无";
        }
        var buildingID = workData.DispatchBuildingID;
        string str = null;
        // Medical care with status 0 shows the status text as is; other statuses format it with
        // the patient's name.
        if (workData.Dispatch == DispatchType.MedicalCare)
        {
            var data = SingletonMonoBehaviour<ClinicModel>.Instance.GetDoctorData(chrID);
            var workDes = SingletonMonoBehaviour<ClinicModel>.Instance.GetTreatmentStatusText(data.Status);
            if (data.Status == 0)
            {
                str = workDes;
            }
            else
            {
                var patient = GetChrByID(data.PatientID);
                string patientName = string.Format(workDes, patient.GetName());
                str = patientName;
            }
        }
        else if (workData.Dispatch == DispatchType.Clear)
        {
            var entityID = SingletonMonoBehaviour<ObstacleModel>.Instance.GetObstacleByChr(chrID);
            MapEntityData data = SingletonMonoBehaviour<MapEntityModel>.Instance.GetEntityData(entityID);
            if (data != null)
            {
                str = Singleton<LocalizationManager>.Instance.FormatTextID(ConstText.ClearEnvObj, data.GetName());
            }
        }
        else
        {
            // Building jobs take their name from the building's model only once built (BuildStatus
            // 1).
            var buildingData = SingletonMonoBehaviour<BuildingModel>.Instance.GetBuildingDataByID(workData.DispatchBuildingID);
            if (buildingData != null && buildingData.BuildStatus == 1)
            {
                var model = SingletonMonoBehaviour<BuildingModel>.Instance.GetModel(buildingData.InfoID);
                if (model != null)
                {
                    str = model.GetDispatchName(buildingID, chrID);
                }
            }
        }

        // Falls back to "personal time" when off work and idle, otherwise to the dispatch type's
        // name.
        if (str == null)
        {
            if (workData.OffWork && ((int)workData.Dispatch <= (int)DispatchType.None))
            {
                str = Singleton<LocalizationManager>.Instance.GetText(ConstText.PersonalTime);
            }
            else
            {
                str = GetDispatchNameByType((int)workData.Dispatch);
            }
        }

        return str;
    }

    //获取派遣角色的工作名
    public string GetDispatchNameByType(int dispatchType)
    {
        return Singleton<LocalizationManager>.Instance.GetText(mGameData.DispatchInfoMap[dispatchType].nameID);
    }

    public string GetScheduleNameByChrID(int chrID)
    {
        var workData = SingletonMonoBehaviour<SchoolModel>.Instance.GetWorkData(chrID);
        return GetDispatchNameByType((int)workData.Schedule);
    }

    /// <summary>
    /// Travellers show map and region names, explore schedules show the forest area, and other
    /// characters show their building's name or a "no position" text.
    /// </summary>
    public string GetChrPosition(int chrID)
    {
        var workData = SingletonMonoBehaviour<SchoolModel>.Instance.GetWorkData(chrID);
        string str;
        if (workData.Dispatch == DispatchType.Travel)
        {
            var sb = Custom.Util.GetStringBuilder();
            MapInfo info = SingletonMonoBehaviour<MapModel>.Instance.GetCurLocation();
            string mapName = info.GetName();
            RegionInfo curInfo = SingletonMonoBehaviour<MapModel>.Instance.GetCurRegionInfo();//当前位置判断
            string areaName = curInfo.GetName();
            sb.Append(mapName).Append("-").Append(areaName);
            str = sb.ToString();
            Custom.Util.RecycleStringBuiler(sb);
        }
        else if (SingletonMonoBehaviour<ScheduleModel>.Instance.IsScheduleExplore(workData.Dispatch))
        {
            var forestWorkData = SingletonMonoBehaviour<ForestModel>.Instance.GetWorkData(chrID);
            var areaInfo = SingletonMonoBehaviour<ForestModel>.Instance.GetForestAreaInfo(forestWorkData.AreaID);
            str = areaInfo.GetName();
        }
        else
        {
            var buildingData = SingletonMonoBehaviour<BuildingModel>.Instance.GetBuildingDataByID(workData.DispatchBuildingID);
            if (buildingData == null)
            {
                str = Singleton<LocalizationManager>.Instance.GetText(ConstText.PositionNone);
            }
            else
            {
                var info = SingletonMonoBehaviour<BuildingModel>.Instance.GetBuildingInfoByID(buildingData.InfoID);
                str = Singleton<LocalizationManager>.Instance.GetText(info.NameID);
            }
        }
        return str;
    }

    /// <summary>
    /// 获取HP状态
    /// </summary>
    /// <returns></returns>
    public CharacterHPStatusInfo GetHPStatusInfo(int HPPercent)
    {
        // Returns the first entry whose threshold is at or below the given percent, which relies
        // on the list running from high to low. Example: thresholds 80, 50, 20, 0 and 60% give
        // index 1. With no match it returns entry 0.
        int index = 0;
        for (int i = 0; i < mGameData.HPStatusList.Length; i++)
        {
            if (HPPercent >= mGameData.HPStatusList[i].HPPercent)
            {
                index = i;
                break;
            }
        }
        return mGameData.HPStatusList[index];
    }

    public string GetPropertyName(CharacterPropertyType key)
    {
        CharacterProperty info;
        if (mGameData.ChrPropertyInfoMap.TryGetValue((int)key, out info))
        {
            return Singleton<LocalizationManager>.Instance.GetText(info.NameID);
        }
        return "None";
    }

    /// <summary>
    /// 通过常数标识获取常数值
    /// </summary>
    /// <param name="prop"></param>
    /// <returns></returns>
    public int GetConstantValue(PlayerConstantProperty prop)
    {
        // Looks the constant up by the enum member's name; a missing name yields 0.
        var str = EnumExtension.FastToString(prop, (int)prop);
        return GetConstantValue(str);
    }

    public int GetConstantValue(string propName)
    {
        int value;
        mGameData.PlayerConstantValueMap.TryGetValue(propName, out value);
        return value;
    }

    /// <summary>
    /// 读角色设置数据
    /// </summary>
    public void LoadAllChrSettings()
    {
        // Game data only; mod entries are merged later by LoadModGameData.
        mChrSettingMaps = new Dictionary<string, CharacterSetting>[2];
        for (int i = (int)ChrSettingType.Family; i < (int)ChrSettingType.Count; i++)
        {
            var type = ((ChrSettingType)i).ToString();
            var file = string.Format(ChrSettingPath, type);
            mChrSettingMaps[i] = Singleton<DataManager>.Instance.Load<Dictionary<string, CharacterSetting>>(file, DataType.Game);
        }
    }
    /// <summary>
    /// 读性格数据
    /// </summary>
    public void LoadAllCharacteristics()
    {
        mCharacteristicMap = Singleton<DataManager>.Instance.Load<Dictionary<string, Characteristic>>(CharacteristicPath, DataType.Game);
    }

    public void SaveAllChrSettings(ulong modID)
    {
        var srcType = ModManager.GetDataTypeByModID(modID);
        for (var i = ChrSettingType.Family; i < ChrSettingType.Count; i++)
        {
            var type = EnumExtension.FastToString(i, (int)i);

            var path = string.Format(ChrSettingPath, type);
            // Works on a deep clone: entries from other mods are removed, and martial skill keys
            // with no skill info are pruned from the clone, so the live map keeps them. Each
            // setting type is saved to its own file.
            var data = Extension.CloneObject(mChrSettingMaps[(int)i], true);
            foreach (var item in mChrSettingMaps[(int)i])
            {
                var setting = data[item.Key];
                if (modID != item.Value.ModID)
                {
                    data.Remove(item.Key);
                }
                else if (setting.MartialSkillMap != null)
                {
                    using (ListPool<string>.Block(out var cacheList))
                    {
                        foreach (var t in setting.MartialSkillMap)
                        {
                            if (SingletonMonoBehaviour<MartialSkillModel>.Instance.GetSkillInfoByID(t.Key) == null)
                            {
                                cacheList.Add(t.Key);
                            }
                        }

                        foreach (var t in cacheList)
                        {
                            setting.MartialSkillMap.Remove(t);
                        }
                    }
                }
            }
            Singleton<DataManager>.Instance.Save(path, data, srcType,null, modID, false);
        }
    }
    public void SaveAllCharacteristics(ulong modID)
    {
        var srcType = ModManager.GetDataTypeByModID(modID);
        // Saves only this mod's characteristics from a clone, then runs Validate, which prunes
        // references to missing characteristics from the settings and saves those too.
        var data = Extension.CloneObject(mCharacteristicMap, true);
        foreach (var item in mCharacteristicMap)
        {
            var characteristic = item.Value;
            if (modID != characteristic.ModID)
            {
                data.Remove(item.Key);
            }
        }
        Singleton<DataManager>.Instance.Save(CharacteristicPath, data, srcType,null, modID, false);
        Validate(modID);
    }
#endregion

    #region 角色模板编辑
    public CharacterInfo GenerateCharacterInfo(string chrID, ulong modID)
    {
        // Returns null if the ID is taken, so an existing template is never overwritten.
        if (mChrInfoMap.ContainsKey(chrID))
        {
            return null;
        }
        var info = new CharacterInfo()
        {
            ID = chrID,
            ModID = modID,
            NeedRandomName = false,
            Properties = new Dictionary<int, int>(),
            Class = CharacterClass.Default,
            AllianceID = SingletonMonoBehaviour<AllianceModel>.Instance.mGameData.CivilianID
        };
        // New templates get fixed defaults for properties 14 and 76. The four talents
        // (TalentPropertyList) get random values totalling 80, each between 13 and 30.
        info.Properties[14] = 150;
        info.Properties[76] = 100;
        using (ListPool<int>.Block(out var values))
        {
            Custom.Util.GetRandomNumbers(80, 13, 30, 4, values);
            for (int i = 0; i < values.Count; i++)
                info.Properties[(int)mGameData.TalentPropertyList[i]] = values[i];
        }
        info.EquipMap = new Dictionary<int, EditorEquipData>();
        info.MartialSkillMap = new Dictionary<string, ChrInfoMartial>();
        info.KnowledgeMap = new Dictionary<string, ChrInfoKnowledge>();
        info.EquipMartialSkillMap = new Dictionary<int, string>();
        info.SecondEquipMartialSkillMap = new Dictionary<int, string>();
        // The template is added to the map and gets placeholder text, but it is not saved here.
        mChrInfoMap[chrID] = info;
        var textData = new LanguageData() { ID = info.ID, Type = (int)LocalizationType.Character, Map = new Dictionary<string, string>() };
        textData.SetText("Name", "角色名称");
        textData.SetText("Desc", "");
        textData.SetText("Title", string.Empty);
        textData.SetText("NickName", string.Empty);
        info.SetLanguageData(textData);
        return info;
    }

    public void RemoveChrInfo(string infoID, ulong modID = 0)
    {
        var srcType = ModManager.GetDataTypeByModID(modID);
        // Deletes the template folder for the mod's source type and drops the in-memory entry.
        Singleton<DataManager>.Instance.DeleteDir(ChrInfoDir + infoID, srcType, null, modID);
        mChrInfoMap.Remove(infoID);
    }

    /// <summary>
    /// Renames a template, or with a null targetID deletes it and clears references to it. Returns
    /// false when the target ID is taken or equals the source, and also when the source does not
    /// exist.
    /// </summary>
    public bool SetChrInfoID(string srcID, string targetID)
    {
        var result = false;
        if (srcID != targetID)
        {
            if (targetID != null && mChrInfoMap.ContainsKey(targetID))
            {
                return false;
            }
            CharacterInfo chrInfo;
            if (mChrInfoMap.TryGetValue(srcID, out chrInfo))
            {
                if (targetID != null)
                {
                    chrInfo.ID = targetID;
                    var textData = chrInfo.GetLanguageData();
                    textData.ID = targetID;
                }
                // Each place that refers to the template by ID is updated: map entity info,
                // alliance intruder tables, triggers, bounty lists and challengers. Each model is
                // saved only if something in it changed.
                var entityInfoMap = SingletonMonoBehaviour<MapEntityModel>.Instance.GetALLMapEntityInfoMap();
                MapEntityInfo entityInfo;
                if (entityInfoMap.TryGetValue(srcID, out entityInfo))
                {
                    if (targetID != null)
                    {
                        entityInfo.TargetID = targetID;
                    }
                    SingletonMonoBehaviour<MapEntityModel>.Instance.SetEntityInfoID(entityInfo.ID, targetID);
                }
                var allianceChanged = false;
                foreach (var item in SingletonMonoBehaviour<AllianceModel>.Instance.AllianceInfoMap)
                {
                    var alliance = item.Value;
                    for (int i = 0; i < alliance.IntruderList.Count; i++)
                    {
                        var intruder = alliance.IntruderList[i];
                        IntruderData intruderData;
                        if (intruder.IntruderDataMap.TryGetValue(srcID, out intruderData))
                        {
                            allianceChanged = true;
                            intruder.IntruderDataMap.Remove(srcID);
                            if (targetID != null)
                            {
                                intruder.IntruderDataMap[targetID] = intruderData;
                            }
                        }
                    }
                }
                if (allianceChanged)
                {
                    SingletonMonoBehaviour<AllianceModel>.Instance.SaveByEditor();
                }
                SingletonMonoBehaviour<TriggerModel>.Instance.ReplaceTriggerProperty("CharacterInfoID", srcID, targetID ?? string.Empty, chrInfo.ModID);
                // The template is saved under the new ID before RemoveChrInfo deletes the old
                // folder and the old key; the entry under the new key stays.
                if (targetID != null)
                {
                    mChrInfoMap[targetID] = chrInfo;
                    SaveChrInfo(targetID);
                }
                var bountyChanged = false;
                var bountyData = SingletonMonoBehaviour<BountyModel>.Instance.mGameData;
                // Walks backwards because a delete (null target) removes entries by index.
                for (int i = bountyData.TemplateIDList.Count - 1; i >= 0; i--)
                {
                    if (bountyData.TemplateIDList[i].Equals(srcID))
                    {
                        bountyChanged = true;
                        if (targetID != null)
                        {
                            bountyData.TemplateIDList[i] = targetID;
                        }
                        else
                        {
                            bountyData.TemplateIDList.RemoveAt(i);
                        }
                    }
                }
                for (int i = bountyData.CoagentTemplateIDList.Count - 1; i >= 0; i--)
                {
                    if (bountyData.CoagentTemplateIDList[i].Equals(srcID))
                    {
                        bountyChanged = true;
                        if (targetID != null)
                        {
                            bountyData.CoagentTemplateIDList[i] = targetID;
                        }
                        else
                        {
                            bountyData.CoagentTemplateIDList.RemoveAt(i);
                        }
                    }
                }
                if (bountyChanged)
                {
                    SingletonMonoBehaviour<BountyModel>.Instance.SaveInfo();
                }
                var challengeChanged = false;
                foreach (var challenger in SingletonMonoBehaviour<ChallengeModel>.Instance.mGameData.ChallengerInfoTable)
                {
                    for (int i = challenger.TemplateIDList.Count - 1; i >= 0; i--)
                    {
                        if (challenger.TemplateIDList[i].Equals(srcID))
                        {
                            challengeChanged = true;
                            if (targetID != null)
                            {
                                challenger.TemplateIDList[i] = targetID;
                            }
                            else
                            {
                                challenger.TemplateIDList.RemoveAt(i);
                            }
                        }
                    }
                }
                if (challengeChanged)
                {
                    SingletonMonoBehaviour<ChallengeModel>.Instance.SaveInfo();
                }
                RemoveChrInfo(srcID, chrInfo.ModID);
                result = true;
            }
        }
        return result;
    }

    public void SaveChrInfo(string infoID)
    {
        CharacterInfo chrInfo;
        if (mChrInfoMap.TryGetValue(infoID, out chrInfo))
        {
            SaveChrInfo(chrInfo);
        }
    }

    public void SaveChrInfo(CharacterInfo chrInfo)
    {
        // Templates from other mods are not saved while editing the current mod.
        if (chrInfo.ModID != ModManager.CurModID)
        {
            return;
        }
        if (chrInfo.EquipMap != null)
        {
            foreach (var item in chrInfo.EquipMap)
            {
                var equipData = item.Value;
                equipData.UpdateDurability();
            }
        }
        // Keeps only non-zero properties whose key is in the property table, dropping stale or
        // zero entries before saving.
        using (DictionaryPool<int, int>.Block(out var properties))
        {
            foreach (var item in mGameData.ChrPropertyInfoMap)
            {
                int key = (int)item.Value.property;
                int value;
                if (chrInfo.Properties.TryGetValue(key, out value) && value != 0)
                {
                    properties[key] = value;
                }
            }
            chrInfo.Properties.Clear();
            foreach (var item in properties)
            {
                chrInfo.Properties[item.Key] = item.Value;
            }
        }
        var path = ChrInfoDir + chrInfo.ID + "/" + chrInfo.ID;
        var srcType = ModManager.GetDataTypeByModID(chrInfo.ModID);
        Singleton<DataManager>.Instance.Save(path, chrInfo, srcType, null, chrInfo.ModID, false);
        Singleton<LocalizationManager>.Instance.SaveLanguageData((int)LocalizationType.Character, chrInfo.ID, chrInfo.GetLanguageData(), chrInfo.ModID);
    }

    /// <summary>
    /// Saves each template of the mod together with its map entity info.
    /// </summary>
    public void SaveAllChrInfo(ulong modID)
    {
        foreach (var item in mChrInfoMap)
        {
            var info = item.Value;
            if (info.ModID == modID)
            {
                SaveChrInfo(item.Value);
                SingletonMonoBehaviour<MapEntityModel>.Instance.SaveEntityInfo(item.Key);
            }
        }
    }

    public CharacterInfo DuplicateChrInfo(CharacterInfo chrInfo, string newID)
    {
        // Returns null if the new ID is taken. The copy is a deep clone with the new ID set on it
        // and on its language data, and it is not saved here.
        if (mChrInfoMap.ContainsKey(newID))
        {
            return null;
        }
        var info = Extension.CloneObject(chrInfo, true);
        info.ID = newID;
        var textData = info.GetLanguageData();
        textData.ID = newID;
        mChrInfoMap[newID] = info;
        return info;
    }
    #endregion

    #region other helper
    public BodyPart GetRandomBodyPart()
    {
        var index = UnityEngine.Random.Range(0, mGameData.BodyPartList.Length);
        return mGameData.BodyPartList[index];
    }
    /// <summary>
    /// Indexes BodyPartList directly, so the ID must be a valid index.
    /// </summary>
    public BodyPart GetBodyPartByID(int bodyPartID)
    {
        return mGameData.BodyPartList[bodyPartID];
    }

    public Character GetLeader()
    {
        return GetChrByID(mUserData.LeaderChrID);
    }
    public CharacterProperty GetPropertyInfo(CharacterPropertyType property)
    {
        CharacterProperty info;
        mGameData.ChrPropertyInfoMap.TryGetValue((int)property, out info);
        return info;
    }

    /// <summary>
    /// 获取派遣工作信息
    /// </summary>
    /// <param name="dispatchType"></param>
    /// <returns></returns>
    public DispatchInfo GetDispatchInfo(int dispatchType)
    {
        return mGameData.DispatchInfoMap[dispatchType];
    }

    #endregion

    public void AddCompeteModifier(Character character, bool isWin, bool showMsg)
    {
        if (isWin)
        {
            // Both outcomes apply only to characters with the Emulative characteristic, with a
            // 1440 modifier and an optional system record.
            var flags = character.GetCharacteristicFlags();
            if ((flags & CharacteristicFlags.Emulative) == CharacteristicFlags.Emulative)
            {
                character.AddModifier(SingletonMonoBehaviour<ModifierModel>.Instance.GetStaticModifierID("CompeteWin"), 1440, 1);
                if (showMsg)
                {
                    var str = Singleton<LocalizationManager>.Instance.FormatTextID("1040", character.GetName());
                    SingletonMonoBehaviour<RecordModel>.Instance.AddRecord(RecordType.System, str);
                }
            }
        }
        else
        {
            var flags = character.GetCharacteristicFlags();
            if ((flags & CharacteristicFlags.Emulative) == CharacteristicFlags.Emulative)
            {
                character.AddModifier(SingletonMonoBehaviour<ModifierModel>.Instance.GetStaticModifierID("CompeteLose"), 1440, 1);
                if (showMsg)
                {
                    var str = Singleton<LocalizationManager>.Instance.FormatTextID("1041", character.GetName());
                    SingletonMonoBehaviour<RecordModel>.Instance.AddRecord(RecordType.System, str);
                }
            }
        }
    }

    public void SetCharacterTitleVisible(int chrID, bool show)
    {
        if (!show)
        {
            mUserData.HiddenTitleChrMap[chrID] = true;
        }
        else
        {
            mUserData.HiddenTitleChrMap.Remove(chrID);
        }
    }

    public bool IsCharacterTitleHidden(Character character)
    {
        // A title is hidden if the player hid it, if the character has no template, or if the
        // template hides titles.
        return mUserData.HiddenTitleChrMap.ContainsKey(character.ID) || character.Info == null || character.Info.HideTitle;
    }

    /// <summary>
    /// 从Excel表读取派遣工作信息
    /// </summary>
    public static Dictionary<int, DispatchInfo> LoadExcelData()
    {
        // Opens a file dialog; cancelling gives an empty path and returns null.
        var excelPath = WindowsUtil.OpenFilePanel("打开Excel文件", Application.persistentDataPath, "*.xlsx;*.xls", "Excel文件");
        if (excelPath.Length > 0)
        {
            using (var stream = System.IO.File.Open(excelPath, System.IO.FileMode.Open, System.IO.FileAccess.Read, System.IO.FileShare.ReadWrite))
            {
                using (IExcelDataReader excelReader = ExcelReaderFactory.CreateReader(stream))
                {
                    do
                    {
                        // Reads the first sheet named "!DispatchInfo"; the first Read skips its
                        // header row.
                        if (excelReader.Name.Equals("!DispatchInfo"))
                        {
                            excelReader.Read();
                            var map = new Dictionary<int, DispatchInfo>();
                            while (excelReader.Read())
                            {
                                // Rows with a blank ID cell are skipped. Columns 2 onward fill the
                                // fields in a fixed order, and values that fail to parse keep
                                // their defaults. int.Parse needs the ID cell to hold an integer.
                                var id = excelReader.GetValue(1)?.ToString();
                                if (string.IsNullOrEmpty(id))
                                {
                                    continue;
                                }
                                var info = new DispatchInfo();
                                info.nameID = excelReader.GetValue(2).ToString();
                                info.RequiredKnowledge = excelReader.GetValue(3)?.ToString();
                                float.TryParse(excelReader.GetValue(4).ToString(), out info.BaseWorkSpeed);
                                float.TryParse(excelReader.GetValue(5).ToString(), out info.SkillEffectFactor);
                                bool.TryParse(excelReader.GetValue(6).ToString(), out info.AutoEat);
                                bool.TryParse(excelReader.GetValue(7).ToString(), out info.AutoSleep);
                                float.TryParse(excelReader.GetValue(8).ToString(), out info.PotentialFactor);
                                float.TryParse(excelReader.GetValue(9).ToString(), out info.ZhenqiFactor);
                                bool.TryParse(excelReader.GetValue(10).ToString(), out info.ConsumeStamina);
                                bool.TryParse(excelReader.GetValue(11).ToString(), out info.ConsumeFood);
                                bool.TryParse(excelReader.GetValue(12).ToString(), out info.ControlBySchedule);
                                info.RequiredTool = excelReader.GetValue(13)?.ToString();
                                info.DispatchInjury = excelReader.GetValue(14)?.ToString();
                                info.DispatchInjuryText = excelReader.GetValue(15)?.ToString();
                                info.LackToolDebuffID = excelReader.GetValue(16)?.ToString();
                                bool.TryParse(excelReader.GetValue(17).ToString(), out info.CanForbid);
                                bool.TryParse(excelReader.GetValue(18).ToString(), out info.CanOffWork);
                                bool.TryParse(excelReader.GetValue(19).ToString(), out info.CanDispatch);
                                bool.TryParse(excelReader.GetValue(20).ToString(), out info.InSchool);
                                bool.TryParse(excelReader.GetValue(21).ToString(), out info.CanStrike);
                                bool.TryParse(excelReader.GetValue(22).ToString(), out info.StressIncreasable);
                                map[int.Parse(id)] = info;
                            }
                            return map;
                        }
                    } while (excelReader.NextResult());
                }
            }
        }
        // Null when no "!DispatchInfo" sheet exists or no file was chosen.
        return null;
    }
}
