/*
 * Manages the injury definitions used by the game and the editor. LoadInfo reads one packed file
 * into InjuryInfoMap and attaches each entry's localized text, LoadGameData fetches the shared
 * injury game data, and PackGameData writes the map with its texts back as one packed file.
 * Editing methods add, rename, save and delete single injuries, each stored under a folder named
 * by its ID with a separate language entry. Renaming also rewrites references held in the injury
 * game data and in battle damage types. The user-save and mod hooks of IModel do nothing here.
 */
using System;
using System.Collections.Generic;
using Custom;
using UnityEngine;
using LitJson;

public class InjuryModel : ModelBase<InjuryModel>, IModel
{
    /// <summary>
    /// 游戏数据的文件路径
    /// </summary>
    public const string InjuryInfoPath = "InjuryInfo/";

    /// <summary>
    /// 伤势的最大进度
    /// </summary>
    public const int InjuryMaxlProgress = 1000 * 100;

    /// <summary>
    /// 游戏数据
    /// </summary>
    public InjuryGameData mGameData;

    /// <summary>
    /// Id -> 伤势数据
    /// </summary>
    public Dictionary<string, InjuryInfo> InjuryInfoMap { get; private set; } = new Dictionary<string, InjuryInfo>();

    private ILogService mLogService;

    void IModel.InitModel(ILogService logService)
    {
        mLogService = logService;

        // mName prefixes the error messages logged by this model.
        mName = "Injury";
    }

    void IModel.LoadGameData()
    {
        if (!GlobalManager.Instance.TryGetGameData(GameDataType.Injury, out mGameData))
        {
            // Failure is only logged; loading continues.
            mLogService.LogError(mName + "Model 游戏数据加载失败");
        }
    }

    void IModel.LoadInfo()
    {
        //加载伤势信息
        LoadAllInfoFromApplicationPath();
    }

    void IModel.AfterLoadGameData()
    {

    }

    public override void PackGameData()
    {
        BuildPackData<InjuryInfo> buildPackInjuryData = new BuildPackData<InjuryInfo>()
        {
            DataMap = InjuryInfoMap,
            TextMap = new Dictionary<string, LanguageData>(),
        };

        // Texts are packed under the same keys as the injuries so loading can pair each text with
        // its injury.
        foreach (KeyValuePair<string, InjuryInfo> pair in InjuryInfoMap)
        {
            buildPackInjuryData.TextMap.Add(pair.Key, pair.Value.GetLanguageData());
        }

        // The trailing slash is trimmed so the pack is named after the folder.
        JsonMapper.ToJson(GlobalManager.Instance.GetPackGameDataDir(InjuryInfoPath.TrimEnd('/')), buildPackInjuryData, true);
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

    void IModel.SaveGame(string path)
    {

    }

    /// <summary>
    /// 保存伤势
    /// </summary>
    /// <param name="injuryID">伤势id</param>
    public void SaveInjury(string injuryID)
    {
        InjuryInfo injuryInfo = GetInjuryInfoByID(injuryID);
        SaveInjury(injuryInfo);
    }

    /// <summary>
    /// 保存伤势
    /// </summary>
    /// <param name="injuryInfo">伤势数据</param>
    public void SaveInjury(InjuryInfo injuryInfo)
    {
        // Each injury is stored at InjuryInfo/<ID>/<ID>, the same path LoadInjuryInfoByID reads.
        DataManager.Instance.Save(InjuryInfoPath + injuryInfo.ID + "/" + injuryInfo.ID, injuryInfo);

        LanguageData text = injuryInfo.GetLanguageData();
        if (text != null)
        {
            LocalizationManager.Instance.SaveLanguageData((int)LocalizationType.Injury, injuryInfo.ID, text);
        }

        Debug.Log("伤势[" + injuryInfo.ID + "]保存完成");
    }

    /// <summary>
    /// 保存所有伤势
    /// </summary>
    public void SaveAllInjuries()
    {
        // Saving leaves the map unchanged, so its keys can be enumerated directly.
        foreach (string injuryID in this.InjuryInfoMap.Keys)
        {
            SaveInjury(injuryID);
        }
    }

    /// <summary>
    /// 获取伤势数据
    /// </summary>
    /// <param name="ID"></param>
    /// <returns></returns>
    public InjuryInfo GetInjuryInfoByID(string ID)
    {
        if (!string.IsNullOrEmpty(ID))
        {
            InjuryInfo retValue;
            // TryGetValue leaves null when the ID is absent, so unknown and empty IDs both return
            // null.
            InjuryInfoMap.TryGetValue(ID, out retValue);
            return retValue;
        }
        return null;
    }

    public InjuryInfo LoadInjuryInfoByID(string ID, DataType dataType = DataType.Game)
    {
        string filename = InjuryInfoPath + ID + "/" + ID;
        InjuryInfo retValue = DataManager.Instance.Load<InjuryInfo>(filename, dataType);
        if (retValue != null)
        {
            LanguageData text = LocalizationManager.Instance.LoadLanguageData((int)LocalizationType.Injury, ID, dataType);
            retValue.SetLanguageData(text);
            // A loaded injury adds or replaces its map entry; when nothing loads, the map is left
            // unchanged and null is returned.
            InjuryInfoMap[ID] = retValue;
        }
        else
        {
            retValue = null;
        }
        return retValue;
    }

    private void LoadAllInfoFromApplicationPath()
    {
        // Reads the single packed file inside InjuryInfo/ named after that folder.
        BuildPackData<InjuryInfo> buildPackData = DataManager.Instance.Load<BuildPackData<InjuryInfo>>(InjuryInfoPath + InjuryInfoPath.TrimEnd('/'), DataType.Game);
        if (buildPackData == null)
        {
            mLogService.LogError(mName + "读取游戏数据失败。");
            return;
        }
        // The map is replaced wholesale by the packed map, discarding entries added before.
        InjuryInfoMap = buildPackData.DataMap;
        foreach (KeyValuePair<string, InjuryInfo> pair in InjuryInfoMap)
        {
            if (buildPackData.TextMap.TryGetValue(pair.Key, out LanguageData text))
            {
                // Each text is tagged as an injury text before being attached to its injury.
                text.Type = (int)LocalizationType.Injury;
                pair.Value.SetLanguageData(text);
            }
        }
        // TextMap is dropped once its texts have been attached to the injuries.
        buildPackData.TextMap = null;
    }

    /// <summary>
    /// 增加伤势
    /// </summary>
    /// <param name="ID"></param>
    /// <returns></returns>
    public InjuryInfo AddInjuryInfo(string ID)
    {
        // An existing ID returns null rather than replacing the entry; a new entry starts with
        // empty property and factor maps and placeholder name and description texts built from the
        // ID.
        if (!InjuryInfoMap.ContainsKey(ID))
        {
            var retValue = new InjuryInfo();
            retValue.Properties = new Dictionary<string, int>();
            retValue.FactorMap = new Dictionary<int, float>();
            retValue.ID = ID;
            var txt = new LanguageData();
            txt.ID = retValue.ID;
            txt.Type = (int)LocalizationType.Injury;
            txt.Map = new Dictionary<string, string>();
            txt.SetText("Name", "伤势名称" + retValue.ID);
            txt.SetText("Desc", "伤势描述" + retValue.ID);
            retValue.SetLanguageData(txt);

            InjuryInfoMap.Add(retValue.ID, retValue);
            return retValue;
        }
        return null;
    }

    /// <summary>
    /// 设置伤势ID
    /// </summary>
    /// <param name="oldID"></param>
    /// <param name="targetID"></param>
    /// <returns></returns>
    public bool SetInjuryID(string oldID, string targetID)
    {
        var targetInfo = GetInjuryInfoByID(oldID);
        // The names are swapped: oldInfo holds whatever already uses targetID, and the rename
        // proceeds only when nothing does.
        var oldInfo = GetInjuryInfoByID(targetID);
        if (oldInfo == null)
        {
            targetInfo.ID = targetID;
            targetInfo.GetLanguageData().ID = targetID;
            // The entry is added under the new key before the old key is removed, then saved in
            // the new folder before the old folder is deleted.
            InjuryInfoMap.Add(targetID, targetInfo);
            InjuryInfoMap.Remove(oldID);
            SaveInjury(targetID);

            DataManager.Instance.DeleteDir(InjuryInfoPath + oldID);
            // References to the old ID in the injury game data and in battle damage types are
            // rewritten, and each is saved only when something changed.
            if (mGameData.NeishangID.Equals(oldID))
            {
                mGameData.NeishangID = targetID;
                GlobalManager.Instance.SaveGameData(GameDataType.Injury);
            }
            bool needSaveBattleModel = false;
            foreach (var pair in BattleModel.Instance.mGameData.MoveDamageTypeInfoMap)
            {
            	var moveDamageTypeInfo = pair.Value;
            	if(string.Equals(moveDamageTypeInfo.InjuryID, oldID))
            	{
            		moveDamageTypeInfo.InjuryID = targetID;
            		needSaveBattleModel = true;
            	}
            }
            if(needSaveBattleModel)
            {
            	BattleModel.Instance.SaveInfo(0);
            }
            return true;
        }
        Debug.Log("伤势[" + targetID + "]已存在");
        return false;
    }

    /// <summary>
    /// 删除伤势
    /// </summary>
    /// <param name="injuryID"></param>
    public void DeleteInjury(string injuryID)
    {
        if (injuryID != null)
        {
            // Unknown IDs are ignored; the map entry is removed after its files are deleted.
            if (InjuryInfoMap.TryGetValue(injuryID, out InjuryInfo injuryInfo))
            {
                // 删除伤势文件夹
                DataManager.Instance.DeleteDir(InjuryInfoPath + injuryInfo.ID + "/" + injuryInfo.ID);

                InjuryInfoMap.Remove(injuryID);
            }
        }
    }

    void IModel.SaveMod(ulong modID)
    {
    }

    int IModel.GetModFileCount(Custom.Distribution.ModInfo modInfo)
    {
        return 0;
    }

    void IModel.LoadModGameData(Custom.Distribution.ModInfo modInfo)
    {
    }
}
