/*
 * Keeps every loaded formula in FormularMap, keyed by formula ID, and loads, saves and edits them.
 * Base data comes from one packed file that replaces the whole map, while mod data is loaded per
 * formula directory and removed again when the UnloadModGameData event fires. Editor operations
 * add, clone, remove and save formulas under Formulars/<ID>/<ID>, picking storage from each
 * formula's ModID. Renaming through SetFormularID also rewrites references to the formula in
 * skills, other formulas, triggers, modifiers and items, saving whatever changed.
 */
using System.Collections.Generic;
using UnityEngine;
using Custom.Distribution;

public class FormularModel : ModelBase<FormularModel>, IModel
{
    /// <summary>
    /// Each formula lives at FormularPath + ID + "/" + ID, and the directory FormularPath + ID is
    /// what gets deleted on removal or rename.
    /// </summary>
    private const string FormularPath = "Formulars/";

    /// <summary>
    /// Replaced as a whole by LoadAllInfoFromApplicationPath, so a reference to the old dictionary
    /// held elsewhere will not see later entries.
    /// </summary>
    public Dictionary<string, Formular> FormularMap { get; private set; } = new Dictionary<string, Formular>();

    private ILogService mLogService;

    void IModel.InitModel(ILogService logService)
    {
        mLogService = logService;
        mName = "Formular";
        // mName also serves as the key for mod paths and as the prefix of log messages.
        EventDispatcher.AddListener<ulong>("UnloadModGameData", UnloadModGameData);
    }

    void IModel.LoadGameData()
    {
    }

    void IModel.LoadInfo()
    {
        LoadAllInfoFromApplicationPath();
    }

    void IModel.AfterLoadGameData()
    {
    }

    public override void PackGameData()
    {
        // Packs every entry currently in FormularMap, whatever its ModID.
        var packDataList = new BuildPackData<Formular>();
        packDataList.DataMap = FormularMap;
        var path = SingletonMonoBehaviour<GlobalManager>.Instance.GetPackGameDataDir("Formular");
        LitJson.JsonMapper.ToJson(path, packDataList, true, false, null);
    }

    void IModel.LoadModGameData(Custom.Distribution.ModInfo modInfo)
    {
        var (dataType, modID) = ModManager.GetDataTypeAndModID(modInfo);
        var paths = modInfo.GetModPaths(mName);
        foreach (var path in paths)
        {
            // Each mod path entry is used as a formula ID; a file whose stored ModID differs from
            // this mod is skipped by LoadFormularByID.
            LoadFormularByID(path, dataType, modID);
        }
    }
    
    int IModel.GetModFileCount(ModInfo modInfo)
    {
        var (dataType, modID) = ModManager.GetDataTypeAndModID(modInfo);
        var paths = modInfo.GetModPaths(mName);
        paths.Clear();
        // Fills paths with the directory names under Formulars/ for this mod, one per formula.
        DataManager.Instance.GetAllDirName(ref paths, FormularPath, dataType, -1, modID);
        return paths.Count;
    }

    /// <summary>
    /// A modID of 0 removes all mod formulas, and base formulas (ModID 0) are never removed. Keys
    /// are collected first because removing entries while enumerating a Dictionary throws.
    /// </summary>
    private void UnloadModGameData(ulong modID)
    {
        using (ListPool<string>.Block(out var removeList))
        {
            foreach (var kv in FormularMap)
            {
                var info = kv.Value;
                if (info.ModID > 0)
                {
                    if (modID == 0 || modID == info.ModID)
                    {
                        removeList.Add(info.ID);
                    }
                }
            }
            for (int i = 0; i < removeList.Count; i++)
            {
                var ID = removeList[i];
                FormularMap.Remove(ID);
            }
        }
    }

    void IModel.LoadUserData(string path, List<ulong> srcModList, List<ulong> newModList)
    {
    }
    void IModel.AfterLoadUserData()
    {
    }
    void IModel.UnloadUserData()
    {
    }
    void IModel.SaveGame(string path)
    {
    }
    
    public void SaveByEditor(ulong modID)
    {
        foreach (var kv in FormularMap)
        {
            // A modID of 0 saves the base formulas.
            if (kv.Value.ModID == modID)
            {
                this.SaveFormular(kv.Value);
            }
        }
    }

    public void SaveFormular(Formular formular)
    {
        // Storage is picked from ModID, so the same relative path resolves to game or mod data.
        var dataType = Custom.Distribution.ModManager.GetDataTypeByModID(formular.ModID);
        DataManager.Instance.Save(FormularPath + formular.ID + "/" + formular.ID, formular, dataType, null, formular.ModID, false);
    }

    public void SaveFormular(string formularID)
    {
        var formular = this.GetFormula(formularID);
        this.SaveFormular(formular);
    }

    /// <summary>
    /// Returns null and changes nothing when the ID is taken; otherwise registers an empty formula
    /// with a placeholder name and fresh collections.
    /// </summary>
    public Formular AddFormular(string ID, ulong modID)
    {
        if(!FormularMap.ContainsKey(ID))
        {
            var formular = new Formular
            {
                Name = "未命名公式",
                ID = ID,
                ModID = modID,
                FormularItemMap = new Dictionary<int, FormularItem>(),
                NextID = 0,
                NifixStack = new List<int>(),
                PostStack = new List<int>(),
            };

            FormularMap.Add(formular.ID, formular);
            return formular;
        }

        return null;
    }

    /// <summary>
    /// Builds an empty formula that is not added to FormularMap; its ID is empty and its ModID
    /// defaults to 0.
    /// </summary>
    public Formular CreateFormular()
    {
        var formular = new Formular
        {
            Name = string.Empty,
            ID = string.Empty,
            FormularItemMap = new Dictionary<int, FormularItem>(),
            NextID = 0,
            NifixStack = new List<int>(),
            PostStack = new List<int>(),
        };

        return formular;
    }

    /// <summary>
    /// Returns null when newID is taken; otherwise the copy from CloneObject(true) gets the new ID
    /// and ModID and is registered.
    /// </summary>
    public Formular CloneFormular(Formular srcFormular, string newID, ulong modID)
    {
        if (!FormularMap.ContainsKey(newID))
        {
            var formular = srcFormular.CloneObject(true);
            formular.ID = newID;
            formular.ModID = modID;

            FormularMap.Add(formular.ID, formular);
            return formular;
        }
        return null;
    }

    /// <summary>
    /// Deletes the stored directory and then the map entry; references to this ID in other data are
    /// left as they are.
    /// </summary>
    public void RemoveFormular(Formular formular)
    {
        var key = FormularPath + formular.ID;
        var modID = formular.ModID;
        var dataType = Custom.Distribution.ModManager.GetDataTypeByModID(modID);
        DataManager.Instance.DeleteDir(key, dataType, null, modID);

        if (FormularMap.ContainsKey(formular.ID))
        {
            FormularMap.Remove(formular.ID);
        }
    }

    /// <summary>
    /// Null, empty or unknown IDs all return null.
    /// </summary>
    public Formular GetFormula(string ID)
    {
        if (ID == null || ID.Length == 0)
        {
            return null;
        }

        FormularMap.TryGetValue(ID, out Formular formular);
        return formular;
    }

    public Formular LoadFormularByID(string ID, DataType dataType = DataType.Game, ulong modID = 0)
    {
        var key = FormularPath +ID + "/" + ID;
        var formular = DataManager.Instance.Load<Formular>(key, dataType, null, modID, false);
        // Accepted only when the stored ModID equals the requested one. Example: asking for modID
        // 5 but reading a file with ModID 0 returns null and leaves the map unchanged.
        if (formular != null && formular.ModID == modID)
        {
            FormularMap[ID] = formular;
        }
        else
        {
            formular = null;
        }
        return formular;
    }

    private void LoadAllInfoFromApplicationPath()
    {
        var infoMap = DataManager.Instance.Load<BuildPackData<Formular>>("Formulars/Formulars", DataType.Game, null, 0, false);
        // On a failed load this logs and keeps the current map.
        if(infoMap == null)
        {
            mLogService.LogError(mName + "读取游戏数据失败。");
            return;
        }
        FormularMap = infoMap.DataMap;
    }

    /// <summary>
    /// Returns false and changes nothing when targetID already exists. Otherwise it re-keys the
    /// formula, deletes the old directory and saves under the new ID, then updates every
    /// referencing skill, formula, trigger, modifier and item, saving each one that changed.
    /// </summary>
    public bool SetFormularID(string oldID, string targetID)
    {
        var formular = GetFormula(oldID);
        if (!FormularMap.ContainsKey(targetID))
        {
            // ID is set before Add so the new key and the stored ID agree.
            formular.ID = targetID;
            FormularMap.Add(targetID, formular);
            FormularMap.Remove(oldID);
            var dataType = Custom.Distribution.ModManager.GetDataTypeByModID(formular.ModID);
            DataManager.Instance.DeleteDir(FormularPath + oldID, dataType, null, formular.ModID);
            this.SaveFormular(formular);
            var skillMap = SingletonMonoBehaviour<MartialSkillModel>.Instance.GetAllMartialSkillInfos();
            foreach (var skill in skillMap.Values)
            {
                if(skill.UpdateFormualrID(oldID, targetID))
                {
                    SingletonMonoBehaviour<MartialSkillModel>.Instance.SaveMartialInfo(skill);
                }
            }
            foreach (var item in this.FormularMap.Values)
            {
                // The renamed formula already carries targetID and is skipped here.
                if (!string.Equals(item.ID, targetID))
                {
                    if (item.UpdateFormualrID(oldID, targetID))
                    {
                        this.SaveFormular(item);
                    }
                }
            }
            SingletonMonoBehaviour<TriggerModel>.Instance.ReplaceTriggerProperty("Formular", oldID, targetID, formular.ModID);

            var modifierModel = SingletonMonoBehaviour<ModifierModel>.Instance;
            var modifierMap = modifierModel.ModifierInfoMap;
            foreach (var item in modifierMap.Values)
            {
                if (item.UpdateFormualrID(oldID, targetID))
                {
                    modifierModel.SaveModifierInfo(item.ID);
                }
            }

            foreach (var item in SingletonMonoBehaviour<ItemModel>.Instance.mItemInfoMap)
            {
                if (item.Value.UpdateFormualrID(oldID, targetID))
                {
                    SingletonMonoBehaviour<ItemModel>.Instance.SaveItemInfo(item.Key);
                }
            }

            return true;
        }
        else
        {
            Debug.Log("公式[" + targetID + "]已存在");
            return false;
        }
    }

    /// <summary>
    /// Saving a mod saves all formulas carrying its ModID.
    /// </summary>
    void IModel.SaveMod(ulong modID)
    {
        this.SaveByEditor(modID);
    }

}
