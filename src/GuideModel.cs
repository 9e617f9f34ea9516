/*
 * Serves tutorial guides and help entries. Base guide data comes from the global game data store.
 * Help data supplied by mods is kept per mod ID: LoadModGameData or GetModGameData adds it, and
 * the "UnloadModGameData" event drops it. TryGuide shows a guide's messages as prompts the first
 * time its type is triggered and records that in user settings. The editor section edits
 * HelpInfoMap, groups entries by catalog and saves either the base data or one mod's data.
 */
using UnityEngine;
using System.Collections.Generic;

using Custom;
using Custom.Distribution;

public class GuideModel : ModelBase<GuideModel>, IModel
{
    private ILogService mLogService;
    public GuideGameData mGameData;

    /// <summary>
    /// mod游戏数据
    /// <ModID,GuideModGameData>
    /// </summary>
    public Dictionary<ulong, GuideModGameData> ModGameDataMap;



    void IModel.InitModel(ILogService logService)
    {
        this.mLogService = logService;

        this.mName = "Guide";

        this.ModGameDataMap = new Dictionary<ulong, GuideModGameData>();

        // The event carries a mod ID, where 0 means every mod.
        EventDispatcher.AddListener<ulong>("UnloadModGameData", UnloadModGameData);
    }

    void IModel.LoadGameData()
    {
        if(!GlobalManager.Instance.TryGetGameData(GameDataType.Guide, out this.mGameData))
        {
            mLogService.LogError(this.mName + "Model 游戏数据加载失败");
        }
    }

    void IModel.LoadInfo()
    {

    }

    void IModel.AfterLoadGameData()
    {

    }

    void IModel.LoadUserData(string path, List<ulong> srcModList, List<ulong> newModList)
    {

    }

    void IModel.UnloadUserData()
    {

    }

    void IModel.AfterLoadUserData()
    {

    }



    /// <summary>
    /// 保存游戏
    /// </summary>
    void IModel.SaveGame(string path)
    {

    }


    #region Mod相关

    /// <summary>
    /// 加载mod中的游戏数据
    /// </summary>
    /// <param name="modInfo"></param>
    public void LoadModGameData(ModInfo modInfo)
    {
        // Item1 is the storage type and Item2 the mod ID, both used to locate this mod's guide
        // file.
        var type = ModManager.GetDataTypeAndModID(modInfo);
        DataType dataType = type.Item1;
        ulong modID = type.Item2;
        // Only a non-null result is stored, replacing any earlier data for the same mod; a mod
        // without guide data leaves the map unchanged.
        var data = DataManager.Instance.Load<GuideModGameData>(mName, dataType, null, modID);
        //mod添加数据
        if (data != null)
        {
            //安装
            ModGameDataMap[modID] = data;
        }
    }

    private void UnloadModGameData(ulong modID)
    {
        //卸载所有
        if (modID == 0)
        {
            ModGameDataMap.Clear();
        }
        //卸载该mod
        else
        {
            ModGameDataMap.Remove(modID);
        }
    }

    #endregion

    /// <summary>
    /// 获取引导信息
    /// </summary>
    /// <param name="guideType"></param>
    /// <returns></returns>
    public GuideInfo GetGuideInfo(int guideType)
    {
        // Returns null for an unknown guide type instead of throwing.
        mGameData.GuideInfoMap.TryGetValue(guideType, out var info);
        return info;
    }

    /// <summary>
    /// 尝试触发新手引导
    /// </summary>
    /// <param name="guideType"></param>
    /// <returns>起作用返回true</returns>
    public bool TryGuide(int guideType)
    {
        //没看过教学
        if (!GlobalUserSettingManager.Setting.GuideMap.ContainsKey(guideType))
        {
            //搜索引导信息
            var info = GetGuideInfo(guideType);
            // Returns false with nothing shown when the guide type was already seen, has no info,
            // or has a null MsgList. That last case is not marked as seen either.
            if (info != null)
            {
                //获取信息
                if (info.MsgList != null)
                {
                    for (int i = 0; i < info.MsgList.Count; i++)
                    {
                        string msg = LocalizationManager.Instance.GetText(info.MsgList[i]);

                        // Each message opens its own prompt with a single confirm button and no
                        // countdown, and is also added as a system record.
                        UIManager.Instance.OpenUnique(PanelEnum.Prompt, new PromptData()
                        {
                            Content = msg,
                            YesText = LocalizationManager.Instance.GetText(ConstText.Confirm),
                            Buttons = PromptButton.Yes,
                            Countdown = -1
                        });

                        RecordModel.Instance.AddRecord(RecordType.System, msg);
                    }


                    // The seen flag goes into the same settings map checked above and is saved at
                    // once, so TryGuide returns false for this type from then on.
                    GlobalUserSettingManager.Setting.GuideMap[guideType] = true;
                    GlobalUserSettingManager.Save();
                    return true;
                }
            }
        }

        return false;
    }

    /// <summary>
    /// 保存模组信息
    /// </summary>
    /// <param name="modID"></param>
    void IModel.SaveMod(ulong modID)
    {
        // Saving a mod delegates to SaveInfo, which writes only that mod's guide data.
        SaveInfo(modID);
    }

    /// <summary>
    /// 获取mod中的文件数
    /// </summary>
    /// <param name="modInfo"></param>
    /// <returns></returns>
    int IModel.GetModFileCount(ModInfo modInfo)
    {
        return 0;
    }


    //编辑器引导专用====================================================================================================

    /// <summary>
    /// 添加帮助信息
    /// </summary>
    /// <returns></returns>
    public GameHelpInfo AddHelpInfo()
    {
        // Post-increment: with the counter at 7 the new entry gets ID 7 and the counter becomes 8,
        // so IDs freed by RemoveHelpInfo are not reused.
        var info = new GameHelpInfo()
        {
            ID = mGameData.NextHelpInfoID++,
            Name = "未命名",
            Text = "描述",
        };
        mGameData.HelpInfoMap[info.ID] = info;

        return info;
    }

    public void RemoveHelpInfo(int id)
    {
        mGameData.HelpInfoMap.Remove(id);
    }

    public GameHelpInfo GetHelpInfo(int id)
    {
        mGameData.HelpInfoMap.TryGetValue(id, out var info);
        return info;
    }

    /// <summary>
    /// Groups help IDs by catalog name. The SortedDictionary orders catalogs by key, and each ID
    /// list is sorted ascending.
    /// </summary>
    public SortedDictionary<string,EditorHelpRoot> GetCatalogMap()
    {
        SortedDictionary<string, EditorHelpRoot> catalogIDListMap = new SortedDictionary<string, EditorHelpRoot>();

        //分类
        foreach (var item in mGameData.HelpInfoMap)
        {
            var info = item.Value;
            if (string.IsNullOrEmpty(info.Catalog))
            {
                // Writes the default catalog back into the entry itself, so entries without a
                // catalog are stored with it from then on.
                info.Catalog = "默认";
            }
            if (!catalogIDListMap.TryGetValue(info.Catalog, out EditorHelpRoot helpInfo))
            {
                helpInfo = new EditorHelpRoot()
                {
                    Name = info.Catalog,
                    IDList = new List<int>()
                };
                catalogIDListMap.Add(info.Catalog, helpInfo);
            }
            helpInfo.IDList.Add(info.ID);
        }

        //排序
        foreach (var item in catalogIDListMap)
        {
            item.Value.IDList.Sort();
        }

        // With no help entries, one empty default catalog is returned, so callers always get at
        // least one root.
        if (catalogIDListMap.Count == 0)
        {
            EditorHelpRoot helpInfo = new EditorHelpRoot()
            {
                Name = "默认",
                IDList = new List<int>()
            };
            catalogIDListMap.Add("默认", helpInfo);
        }

        return catalogIDListMap;
    }

    /// <summary>
    /// 保存帮助信息
    /// </summary>
    public void SaveInfo(ulong modID = 0)
    {
        // A nonzero ID saves only that mod's data, and only if it is present in ModGameDataMap. ID
        // 0 saves the base guide game data.
        if(modID != 0)
        {
            var dataType = ModManager.GetDataTypeByModID(modID);
            if (ModGameDataMap.TryGetValue(modID, out var modData))
            {
                DataManager.Instance.Save(mName, modData, dataType, null, modID, false);
            }


        }
        else
        {
            GlobalManager.Instance.SaveGameData(GameDataType.Guide);
        }
    }

    /// <summary>
    /// Creates and stores an empty entry on demand, so a later SaveInfo for this mod finds data to
    /// write.
    /// </summary>
    public GuideModGameData GetModGameData(ulong modID)
    {
        if(!ModGameDataMap.TryGetValue(modID, out var modData))
        {
            modData = new GuideModGameData()
            {
                HelpInfos = new List<GameHelpInfo>()
            };
            ModGameDataMap[modID] = modData;
        }
        return modData;
    }
}
