/*
 * Keeps the recipe definitions in RecipeInfoMap, an index from product item ID to recipe IDs, and
 * the recipes a save has collected, grouped by recipe type. InitModel, LoadGameData and
 * AfterLoadGameData must run in that order: they subscribe to events, copy the base table and
 * build the item index. LoadModGameData then adds each mod's own recipes to both maps, and the
 * "UnloadModGameData" event takes them out again. LoadUserData and AfterLoadUserData bring
 * collected recipes in line with completed research and with recipes that still exist.
 * OnResearchFinish and Collect add to the collection during play. Editor paths such as
 * LoadExcelData, Validate, AddRecipe, CopyRecipe and DeleteRecipe change RecipeInfoMap, and
 * SaveInfo writes back only the entries whose ModID matches the target.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Text;
using UnityEngine;
using Custom;
using Custom.Distribution;

/// <summary>
/// The IModel members are implemented explicitly, so only code holding the object as IModel can
/// call them. The public members serve other models, UI and editor code.
/// </summary>
public class RecipeModel : ModelBase<RecipeModel>, IModel
{
    /// <summary>
    /// Set in InitModel and used only to report a failed game data load.
    /// </summary>
    private ILogService mLogService;

    // 用户数据
    public RecipeUserData mUserData;

    // 游戏数据
    public RecipeGameData mGameData;

    /// <summary>
    /// Holds base and mod recipes together. Each RecipeInfo's ModID names its owner, and base
    /// recipes carry ModID 0.
    /// </summary>
    public Dictionary<string, RecipeInfo> RecipeInfoMap; // <配方ID，配方
    /// <summary>
    /// Stays null until AfterLoadGameData creates it, so GetRecipeCount, GetRecipes,
    /// TryGetRecipeByIndex and mod loading depend on that call having run first.
    /// </summary>
    private Dictionary<string, List<string>> ItemInfoIDToRecipeIDMap; // <物品ID，配方ID列表

    /// <summary>
    /// Creates the empty recipe map that LoadGameData fills and subscribes the two event handlers.
    /// </summary>
    void IModel.InitModel(ILogService logService)
    {
        mLogService = logService;
        // mName is the name passed to DataManager for every load and save, and it prefixes the log
        // message.
        mName = "Recipe";

        RecipeInfoMap = new Dictionary<string, RecipeInfo>();

        // The ulong payload is a mod ID, and 0 removes every mod recipe.
        EventDispatcher.AddListener<ulong>("UnloadModGameData", UnloadModGameData);
        EventDispatcher.AddListener<string>("Tech.OnResearchFinish", OnResearchFinish);
    }

    /// <summary>
    /// If the base data cannot be fetched, the error is logged and RecipeInfoMap stays empty.
    /// </summary>
    void IModel.LoadGameData()
    {
        // 加载游戏数据
        if (!GlobalManager.Instance.TryGetGameData(GameDataType.Recipe, out mGameData))
        {
            mLogService.LogError($"{mName}Model 游戏数据加载失败");
            return;
        }

        // Dictionary.Add throws on a key that is already present, so this expects RecipeInfoMap to
        // be empty, as InitModel leaves it.
        foreach (var kv in mGameData.RecipeInfoMap)
        {
            // The base table is copied into RecipeInfoMap rather than shared, so mod recipes added
            // later and editor edits never touch mGameData until SaveInfo rewrites it.
            RecipeInfoMap.Add(kv.Key, kv.Value);
        }
    }

    void IModel.LoadInfo()
    {
    }

    void IModel.AfterLoadGameData()
    {
        // 根据物品获取对应的配方
        ItemInfoIDToRecipeIDMap = new Dictionary<string, List<string>>();
        // Only base recipes are indexed here; mod recipes are indexed as LoadModGameData adds
        // them, so this must run before any mod loads or their entries would be lost when the map
        // is rebuilt.
        foreach (var kv in mGameData.RecipeInfoMap)
        {
            // Get-or-create step: the first recipe for an item creates its list. Recipes "r1" and
            // "r2" that both produce "iron" end up as "iron" -> ["r1", "r2"] in enumeration order.
            if (!ItemInfoIDToRecipeIDMap.TryGetValue(kv.Value.ItemInfoID, out var recipeIDList))
            {
                recipeIDList = new List<string>();
                ItemInfoIDToRecipeIDMap[kv.Value.ItemInfoID] = recipeIDList;
            }
            recipeIDList.Add(kv.Key);
        }
    }

    /// <summary>
    /// Resolves the data type and numeric mod ID from modInfo, then loads that mod's recipe table
    /// under mName. A null table or null map adds nothing.
    /// </summary>
    public void LoadModGameData(ModInfo modInfo)
    {
        var (dataType, modID) = ModManager.GetDataTypeAndModID(modInfo);
        var modGameData = Singleton<DataManager>.Instance.Load<RecipeModGameData>(mName, dataType, null, modID, false);
        if (modGameData != null && modGameData.RecipeInfoMap != null)
        {
            foreach (var kv in modGameData.RecipeInfoMap)
            {
                // A recipe whose ModID differs from the loading mod, or whose ID is already
                // present, is skipped, so the first loader of an ID wins and a mod cannot override
                // a base recipe.
                if (kv.Value.ModID == modID && !RecipeInfoMap.ContainsKey(kv.Key))
                {
                    RecipeInfoMap.Add(kv.Key, kv.Value);

                    // 配置物品配方映射
                    if (!string.IsNullOrEmpty(kv.Value.ItemInfoID))
                    {
                        // Mod recipes are appended after the base recipes already indexed for the
                        // same item, so they come later in GetRecipes and TryGetRecipeByIndex.
                        if (!ItemInfoIDToRecipeIDMap.TryGetValue(kv.Value.ItemInfoID, out var recipeIDList))
                        {
                            recipeIDList = new List<string>();
                            ItemInfoIDToRecipeIDMap[kv.Value.ItemInfoID] = recipeIDList;
                        }
                        recipeIDList.Add(kv.Key);
                    }
                }
            }
        }
    }

    /// <summary>
    /// Removes recipes from both RecipeInfoMap and their item index lists.
    /// </summary>
    private void UnloadModGameData(ulong modID)
    {
        // IDs are collected first and removed after the loop, because removing from a Dictionary
        // while enumerating it throws.
        using (ListPool<string>.Block(out var removeList))
        {
            foreach (var kv in RecipeInfoMap)
            {
                var recipeInfo = kv.Value;
                // A modID of 0 unloads every mod recipe; base recipes (ModID 0) are never removed.
                if (recipeInfo.ModID > 0 && (modID == 0 || modID == recipeInfo.ModID))
                {
                    removeList.Add(recipeInfo.ID);

                    // Only the recipe ID is removed from the item's list. The list itself stays,
                    // possibly empty, so GetRecipeCount then returns 0 for that item.
                    if (!string.IsNullOrEmpty(recipeInfo.ItemInfoID)
                        && ItemInfoIDToRecipeIDMap.TryGetValue(recipeInfo.ItemInfoID, out var recipeIDList))
                    {
                        recipeIDList.Remove(recipeInfo.ID);
                    }
                }
            }

            // Runs after enumeration has finished, which is when RecipeInfoMap may be changed.
            for (int i = 0; i < removeList.Count; i++)
            {
                var recipeID = removeList[i];
                RecipeInfoMap.Remove(recipeID);
            }
        }
    }

    void IModel.UnloadUserData()
    {
        // Until the next LoadUserData, Collect, GetCollectedRecipeList and OnResearchFinish would
        // dereference null.
        mUserData = null;
    }

    void IModel.LoadUserData(string path, List<ulong> srcModList, List<ulong> newModList)
    {
        // A null path gets a fresh, empty collection. A path whose load returns null gets the
        // same, so mUserData is non-null after this method.
        if (path != null)
        {
            mUserData = Singleton<DataManager>.Instance.Load<RecipeUserData>(mName, DataType.User, path);
            if (mUserData == null)
            {
                mUserData = new RecipeUserData { CollectedRecipeMap = new Dictionary<int, List<string>>() };
            }
        }
        else
        {
            mUserData = new RecipeUserData { CollectedRecipeMap = new Dictionary<int, List<string>>() };
        }
    }

    /// <summary>
    /// Reads TechnologyModel's user data, so that model's user data must already be loaded. The
    /// method then makes two passes: first it adds recipes unlocked by completed research, then it
    /// drops IDs that no longer resolve.
    /// </summary>
    void IModel.AfterLoadUserData()
    {
        // 根据科技解锁数据，兼容改动：新科技解锁的配方
        foreach (var kv in TechnologyModel.Instance.mUserData.ResearchDataMap)
        {
            var techResearchData = kv.Value;
            // Only research marked Completed counts. In-progress research unlocks nothing here,
            // and OnResearchFinish handles it once it finishes.
            if (techResearchData.status == ResearchStatus.Completed)
            {
                // A tech with no TechUnlockMap entry, or with a null list, unlocks nothing.
                if (mGameData.TechUnlockMap.TryGetValue(techResearchData.InfoID, out var recipeIDList))
                {
                    if (recipeIDList != null)
                    {
                        for (int i = 0; i < recipeIDList.Count; ++i)
                        {
                            string recipeID = recipeIDList[i];
                            // IDs listed in TechUnlockMap that have no recipe, for example from an
                            // unloaded mod, are skipped and not collected.
                            RecipeInfo recipeInfo = GetRecipeInfoByID(recipeID);
                            if (recipeInfo != null)
                            {
                                // 收集配方
                                if (mUserData.CollectedRecipeMap.TryGetValue(recipeInfo.RecipeType, out var recipeListByType))
                                {
                                    if (!recipeListByType.Contains(recipeID))
                                    {
                                        recipeListByType.Add(recipeInfo.ID);
                                    }
                                }
                                else
                                {
                                    recipeListByType = new List<string> { recipeInfo.ID };
                                    mUserData.CollectedRecipeMap[recipeInfo.RecipeType] = recipeListByType;
                                }
                            }
                        }
                    }
                }
            }
        }

        // 根据配方数据，兼容改动：删除不存在的配方
        foreach (var kv in mUserData.CollectedRecipeMap)
        {
            // Walking backward lets RemoveAt skip no element. For ["a", "gone", "b"], i=2 keeps
            // "b", i=1 removes "gone" and i=0 keeps "a".
            for (int i = kv.Value.Count - 1; i >= 0; --i)
            {
                var recipeInfoID = kv.Value[i];
                var recipeInfo = GetRecipeInfoByID(recipeInfoID);
                if (recipeInfo == null)
                {
                    kv.Value.RemoveAt(i);
                }
            }
        }
    }

    /// <summary>
    /// Comparers for List.Sort: lower item grade first, then by ID with a numeric comparer. A
    /// missing item counts as grade 0; a null recipe throws.
    /// </summary>
    public int SortRecipe(string id1, string id2)
    {
        // Unknown IDs resolve to null, and the RecipeInfo overload then throws, as noted above.
        var recipe1 = GetRecipeInfoByID(id1);
        var recipe2 = GetRecipeInfoByID(id2);
        return SortRecipe(recipe1, recipe2);
    }

    /// <summary>
    /// Grade comes from the product item, looked up in ItemModel. Grades 1 and 3 return a negative
    /// value, so recipe1 sorts first. Equal grades fall through to the ID comparison.
    /// </summary>
    public int SortRecipe(RecipeInfo recipe1, RecipeInfo recipe2)
    {
        int grade1 = 0;
        int grade2 = 0;
        if (ItemModel.Instance.TryGetItemInfo(recipe1.ItemInfoID, out var itemInfo1))
        {
            grade1 = itemInfo1.Grade;
        }
        if (ItemModel.Instance.TryGetItemInfo(recipe2.ItemInfoID, out var itemInfo2))
        {
            grade2 = itemInfo2.Grade;
        }

        if (grade1 != grade2)
        {
            return grade1.CompareTo(grade2);
        }
        else
        {
            return Util.numericComparer.Compare(recipe1.ID, recipe2.ID);
        }
    }

    // 获取科技解锁配方文本
    public string GetUnlockRecipeText(string techID)
    {
        // Returns an empty string when the tech unlocks nothing.
        if (!mGameData.TechUnlockMap.TryGetValue(techID, out var recipeIDList))
        {
            return string.Empty;
        }

        // Recipe names are grouped by the building of their recipe type, one line per building,
        // names joined with "、". The pooled builders are recycled once copied into the result.
        using (DictionaryPool<int, StringBuilder>.Block(out var recipeMap))
        {
            foreach (var recipeID in recipeIDList)
            {
                // Recipes that do not resolve, or whose product item is unknown, are left out of
                // the text.
                var recipeInfo = GetRecipeInfoByID(recipeID);
                if (recipeInfo == null)
                    continue;

                if (!ItemModel.Instance.TryGetItemInfo(recipeInfo.ItemInfoID, out var itemInfo))
                    continue;

                // Assumes every recipe type has a RecipeTypeInfo; a missing one throws on
                // BuildingID.
                var recipeTypeInfo = GetRecipeTypeInfo(recipeInfo.RecipeType);

                // One pooled builder per building ID. Two unlocked recipes producing items named A
                // and B, both of a type made in building 5, give key 5 -> "A、B".
                if (!recipeMap.TryGetValue(recipeTypeInfo.BuildingID, out var nameSB))
                {
                    nameSB = Util.GetStringBuilder();
                    recipeMap[recipeTypeInfo.BuildingID] = nameSB;
                }
                if (nameSB.Length > 0)
                {
                    nameSB.Append("、");
                }
                nameSB.Append(itemInfo.GetText("Name"));
            }

            StringBuilder sb = Util.GetStringBuilder();
            // Lines come out in the dictionary's enumeration order.
            foreach (var kv in recipeMap)
            {
                if (sb.Length > 0)
                {
                    sb.AppendLine();
                }
                var buildingInfo = BuildingModel.Instance.GetBuildingInfoByID(kv.Key);
                // The localized format for key "1833" receives the building name as argument 0 and
                // the joined item names as argument 1.
                sb.AppendFormat(LocalizationManager.Instance.GetText("1833"), buildingInfo.GetName(), kv.Value.ToString());
                // Each group builder goes back to the pool once its text has been copied in. The
                // dictionary itself goes back when the using block ends.
                Util.RecycleStringBuiler(kv.Value);
            }
            // The text is read out before sb is recycled, because a recycled builder may be
            // reused.
            var text = sb.ToString();
            Util.RecycleStringBuiler(sb);
            return text;
        }
    }

    void IModel.SaveGame(string path)
    {
        // Writes only the user data, that is, the collected recipes, to the save path.
        Singleton<DataManager>.Instance.Save(mName, mUserData, DataType.User, path);
    }

    /// <summary>
    /// modID 0 selects base game data. The game table is cleared and refilled with only recipes
    /// owned by that modID, so recipes of other mods are never written into it.
    /// </summary>
    public void SaveInfo(ulong modID = 0)
    {
        // A DataType of Game means modID selects the base table. Any other type goes to that mod's
        // own data file.
        var type = ModManager.GetDataTypeByModID(modID);
        if (type == DataType.Game)
        {
            // 保存游戏数据
            mGameData.RecipeInfoMap.Clear();
            foreach (var kv in RecipeInfoMap)
            {
                if (modID == kv.Value.ModID)
                {
                    mGameData.RecipeInfoMap[kv.Key] = kv.Value;
                }
            }
            GlobalManager.Instance.SaveGameData(GameDataType.Recipe);
        }
        else
        {
            // A new table is built from the matching entries alone, so recipes of other owners
            // never reach this mod's file.
            var modGameData = new RecipeModGameData { RecipeInfoMap = new Dictionary<string, RecipeInfo>() };
            foreach (var kv in RecipeInfoMap)
            {
                if (modID == kv.Value.ModID)
                {
                    modGameData.RecipeInfoMap[kv.Key] = kv.Value;
                }
            }
            Singleton<DataManager>.Instance.Save(mName, modGameData, type, null, modID, false);
        }
    }

    // 根据物品ID，获取配方数量
    public int GetRecipeCount(string itemInfoID)
    {
        // Null or empty IDs and items with no recipes both return 0.
        if (!string.IsNullOrEmpty(itemInfoID)
            && ItemInfoIDToRecipeIDMap.TryGetValue(itemInfoID, out var recipeIDList))
        {
            return recipeIDList.Count;
        }
        return 0;
    }

    // 根据物品ID，获取配方ID列表
    public void GetRecipes(string itemInfoID, List<string> result)
    {
        // Appends to result without clearing it first, so callers clear it when they need only
        // this item's recipes.
        if (!string.IsNullOrEmpty(itemInfoID)
            && ItemInfoIDToRecipeIDMap.TryGetValue(itemInfoID, out var recipeIDList))
        {
            foreach (var recipeInfoID in recipeIDList)
            {
                result.Add(recipeInfoID);
            }
        }
    }

    // 根据物品ID，获取指定下标的配方ID
    public bool TryGetRecipeByIndex(string itemInfoID, int index, out string recipeID)
    {
        // Returns false with recipeID set to an empty string when the item is unknown or the index
        // is not below the list's count. Only that upper bound is tested.
        if (!string.IsNullOrEmpty(itemInfoID)
            && ItemInfoIDToRecipeIDMap.TryGetValue(itemInfoID, out var recipeIDList)
            && recipeIDList.Count > index)
        {
            recipeID = recipeIDList[index];
            return true;
        }

        recipeID = string.Empty;
        return false;
    }

    /// <summary>
    /// Null or empty IDs return null without a lookup, because Dictionary throws on a null key.
    /// Unknown IDs also return null.
    /// </summary>
    public RecipeInfo GetRecipeInfoByID(string recipeID)
    {
        if (!string.IsNullOrEmpty(recipeID))
        {
            RecipeInfoMap.TryGetValue(recipeID, out var recipeInfo);
            return recipeInfo;
        }
        return null;
    }

    // 是否存在ID
    public bool IsRecipeExist(string recipeID)
    {
        // Same guard as GetRecipeInfoByID: null and empty IDs report false.
        return !string.IsNullOrEmpty(recipeID) && RecipeInfoMap.ContainsKey(recipeID);
    }

    // 获取类型已收集的配方
    public List<string> GetCollectedRecipeList(int type)
    {
        // Returns the stored list itself, so changes to it change the save data. It is null when
        // nothing of that type has been collected.
        mUserData.CollectedRecipeMap.TryGetValue(type, out var result);
        return result;
    }

    // 科技解锁配方
    private void OnResearchFinish(string infoID)
    {
        // Runs on the "Tech.OnResearchFinish" event. It collects recipes the same way as
        // AfterLoadUserData's first pass, and the Contains check means a second finish of the same
        // tech adds no duplicates.
        if (!mGameData.TechUnlockMap.TryGetValue(infoID, out var recipeIDList))
        {
            return;
        }

        foreach (var recipeID in recipeIDList)
        {
            var recipeInfo = GetRecipeInfoByID(recipeID);
            if (recipeInfo != null)
            {
                // 收集配方
                if (mUserData.CollectedRecipeMap.TryGetValue(recipeInfo.RecipeType, out var recipeListByType))
                {
                    if (!recipeListByType.Contains(recipeInfo.ID))
                    {
                        recipeListByType.Add(recipeInfo.ID);
                    }
                }
                else
                {
                    recipeListByType = new List<string> { recipeInfo.ID };
                    mUserData.CollectedRecipeMap[recipeInfo.RecipeType] = recipeListByType;
                }
            }
        }
    }

    /// <summary>
    /// 是否已解锁配方
    /// </summary>
    public bool HasCollected(string recipeID)
    {
        // Also false when user data is not loaded, when the ID does not resolve, or when the type
        // has no list yet.
        var recipeInfo = GetRecipeInfoByID(recipeID);
        if (recipeInfo != null
            && mUserData != null
            && mUserData.CollectedRecipeMap.TryGetValue(recipeInfo.RecipeType, out var recipeListByType)
            && recipeListByType.Contains(recipeID))
        {
            return true;
        }

        return false;
    }

    /// <summary>
    /// Returns false for an unknown ID or one already collected, true only when the recipe is newly
    /// added.
    /// </summary>
    public bool Collect(string recipeID)
    {
        // Goes through the same get-or-create step as OnResearchFinish but reports whether
        // anything was added. Needs mUserData loaded.
        var recipeInfo = GetRecipeInfoByID(recipeID);
        if (recipeInfo == null)
        {
            return false;
        }

        if (mUserData.CollectedRecipeMap.TryGetValue(recipeInfo.RecipeType, out var recipeListByType))
        {
            if (recipeListByType.Contains(recipeID))
            {
                return false;
            }

            recipeListByType.Add(recipeInfo.ID);
        }
        else
        {
            recipeListByType = new List<string> { recipeInfo.ID };
            mUserData.CollectedRecipeMap[recipeInfo.RecipeType] = recipeListByType;
        }

        return true;
    }

    public RecipeTypeInfo GetRecipeTypeInfo(int type)
    {
        // An unknown type yields the default value.
        mGameData.TypeInfoMap.TryGetValue(type, out var recipeTypeInfo);
        return recipeTypeInfo;
    }

    // 建筑是否拥有装饰物（RelyDecorations）决定的离子
    public bool BuildingHasDecoration(int buildingID, string recipeID)
    {
        // An unknown ID resolves to null, which the overload treats as having every decoration.
        var recipeInfo = GetRecipeInfoByID(recipeID);
        return BuildingHasDecoration(buildingID, recipeInfo);
    }

    // 建筑是否拥有装饰物（RelyDecorations）决定的离子
    public bool BuildingHasDecoration(int buildingID, RecipeInfo recipeInfo)
    {
        // Starts true, so a null recipe, a null RelyDecorations or an empty list returns true.
        // Otherwise every listed decoration must be on the building. With ["a", "b"] and a
        // building holding only "a", the loop stops at "b" and returns false.
        var ret = true;
        if (recipeInfo != null)
        {
            if (recipeInfo.RelyDecorations != null)
            {
                // The building data is fetched only when decorations are listed, and it is
                // dereferenced without a null check.
                var buildingData = BuildingModel.Instance.GetBuildingDataByID(buildingID);
                for (int i = 0; i < recipeInfo.RelyDecorations.Count; i++)
                {
                    var decoration = recipeInfo.RelyDecorations[i];
                    if (!buildingData.HasDecoration(decoration))
                    {
                        ret = false;
                        break;
                    }
                }
            }
        }
        return ret;
    }

    // 载入Excel配置数据
    public void LoadExcelData()
    {
        // 选择Excel文件
        var filePath = WindowsUtil.OpenFilePanel("打开Excel文件", Application.persistentDataPath, "*.xlsx;*.xls", "Excel文件");
        // An empty path means no file was chosen, and RecipeInfoMap is left untouched.
        if (filePath.Length > 0)
        {
            // Clears mod recipes too. Imported rows never set ModID, so they keep its default 0
            // and SaveInfo() writes all of them to the base table.
            RecipeInfoMap.Clear();

            // FileShare.ReadWrite lets the workbook be read while another process holds it open
            // for writing.
            using (var stream = File.Open(filePath, FileMode.Open, FileAccess.Read, FileShare.ReadWrite))
            {
                using (var reader = ExcelDataReader.ExcelReaderFactory.CreateReader(stream))
                {
                    // Steps through the workbook's sheets with NextResult until the sheet named
                    // exactly "!配方" is found.
                    do
                    {
                        if (reader.Name.Equals("!配方"))
                        {
                            // The first row is the header.
                            reader.Read();
                            while (reader.Read())
                            {
                                var recipeInfo = new RecipeInfo { Materials = new List<RecipeMaterial>() };

                                // An empty cell gives a null value, and the ?. operator keeps the
                                // ID null.
                                string id = reader.GetValue(0)?.ToString();
                                // An empty ID cell ends the import for this sheet.
                                if (id == null)
                                    break;
                                recipeInfo.ID = id;

                                string typeValue = reader.GetValue(1)?.ToString();
                                // An unparsed type falls back to the enum default, and unparsed
                                // numbers fall back to 0, so bad cells import silently.
                                Enum.TryParse(typeValue, out RecipeType type);
                                recipeInfo.RecipeType = (int)type;

                                int.TryParse(reader.GetValue(2)?.ToString(), out int recipeSkill);
                                recipeInfo.RequiredSkillLevel = recipeSkill;

                                // A missing product cell becomes an empty string, not null.
                                recipeInfo.ItemInfoID = reader.GetValue(3)?.ToString() ?? string.Empty;
                                recipeInfo.Catalog = type.ToChinese();

                                // 加工数量
                                int.TryParse(reader.GetValue(4)?.ToString(), out int amount);
                                recipeInfo.Amount = amount;

                                // 制作时间
                                int.TryParse(reader.GetValue(5)?.ToString(), out int getWork);
                                recipeInfo.WorkToMake = getWork;

                                // 材料 form:[infoID]:[amount]|[infoID]:[amount]
                                var materialStr = reader.GetValue(6)?.ToString();
                                if (materialStr != null)
                                {
                                    // Each piece between "|" is one material entry.
                                    var materialStrs = materialStr.Split('|');
                                    foreach (var ms in materialStrs)
                                    {
                                        var subMs = ms.Split(':');
                                        // Entries not in exactly "id:amount" form are dropped;
                                        // "wood:3|stone" keeps only wood with 3.
                                        if (subMs.Length == 2)
                                        {
                                            // "wood:3" gives InfoID "wood" with Amount 3. "wood:x"
                                            // keeps wood with Amount 0, because the failed parse
                                            // leaves 0.
                                            int.TryParse(subMs[1], out int materialAmount);
                                            recipeInfo.Materials.Add(new RecipeMaterial { InfoID = subMs[0], Amount = materialAmount });
                                        }
                                    }
                                }
                                // 配方依赖的装饰类型
                                var relyDecorationTypeStr = reader.GetValue(7)?.ToString();
                                if (relyDecorationTypeStr != null)
                                {
                                    recipeInfo.RelyDecorations = new List<string>();
                                    var relyDecorationStrs = relyDecorationTypeStr.Split('|');
                                    // Each piece is kept as written, including empty strings from
                                    // input such as "a||b".
                                    recipeInfo.RelyDecorations.AddRange(relyDecorationStrs);
                                }
                                // 品质概率
                                var qualityProbabilityStr = reader.GetValue(8)?.ToString();
                                if (qualityProbabilityStr != null)
                                {
                                    recipeInfo.QualityProbabilities = new List<float>();
                                    var qualityStrs = qualityProbabilityStr.Split('|');
                                    foreach (var qs in qualityStrs)
                                    {
                                        // float.TryParse uses the current culture, and pieces that
                                        // fail to parse are dropped. This differs from materials,
                                        // so the list can be shorter than the number of pieces.
                                        if (float.TryParse(qs, out float probability))
                                        {
                                            recipeInfo.QualityProbabilities.Add(probability);
                                        }
                                    }
                                }
                                // 发酵时间
                                if (int.TryParse(reader.GetValue(9)?.ToString(), out int fermentationTime))
                                {
                                    recipeInfo.FermentationTime = fermentationTime;
                                }

                                // Cooking and dispensary recipes are also linked to their
                                // container item, "cookbook-" or "recipe-" plus the product ID,
                                // which is saved immediately.
                                if (type == RecipeType.Cooking)// 炒菜
                                {
                                    // 转换为菜谱
                                    if (ItemModel.Instance.TryGetItemInfo("cookbook-" + recipeInfo.ItemInfoID, out var cookItemInfo))
                                    {
                                        // The container item is changed and saved as soon as this
                                        // row is read, before the recipe itself is stored or
                                        // saved.
                                        cookItemInfo.SetStringField(ItemInfoStringField.ContainerRecipe, recipeInfo.ID);
                                        ItemModel.Instance.SaveItemInfo(cookItemInfo.ID);
                                    }
                                }
                                else if (type == RecipeType.Dispensary)// 药剂
                                {
                                    // 转换为药方
                                    if (ItemModel.Instance.TryGetItemInfo("recipe-" + recipeInfo.ItemInfoID, out var dispensaryItemInfo))
                                    {
                                        dispensaryItemInfo.SetStringField(ItemInfoStringField.ContainerRecipe, recipeInfo.ID);
                                        ItemModel.Instance.SaveItemInfo(dispensaryItemInfo.ID);
                                    }
                                }
                                
                                // Uses the indexer rather than Add, so a later row with the same
                                // ID replaces the earlier one.
                                RecipeInfoMap[recipeInfo.ID] = recipeInfo;
                            }

                            // Saves as base data (modID 0) and leaves the workbook after the first
                            // matching sheet.
                            SaveInfo();
                            break;
                        }
                    } while (reader.NextResult());
                }
            }
        }
    }

    /// <summary>
    /// Tech unlock lists are pruned for all data, but item checks only touch recipes of the given
    /// modID. A recipe whose product item is missing is removed outright; missing materials and
    /// decorations are only stripped.
    /// </summary>
    public void Validate(ulong modID)
    {
        // 去除科技解锁配方的中不存在的配方
        foreach (var kv in mGameData.TechUnlockMap)
        {
            // Walks each unlock list backward so RemoveAt does not skip entries. Every unlock list
            // is checked against all loaded recipes, whatever modID is.
            for (int i = kv.Value.Count - 1; i >= 0; --i)
            {
                if (GetRecipeInfoByID(kv.Value[i]) == null)
                {
                    // Each removed entry is written to the Unity console.
                    Debug.Log(kv.Value[i]);
                    kv.Value.RemoveAt(i);
                }
            }
        }

        // 去除不存在的物品
        using (ListPool<string>.Block(out var recipeIdList))
        {
            // IDs to delete are gathered here and removed after enumeration, because RecipeInfoMap
            // cannot change during the loop.
            foreach (var kv in RecipeInfoMap)
            {
                if (kv.Value.ModID == modID)
                {
                    // An unknown product queues the whole recipe for removal, and continue skips
                    // the material and decoration checks for it.
                    if (!ItemModel.Instance.TryGetItemInfo(kv.Value.ItemInfoID, out _))
                    {
                        recipeIdList.Add(kv.Key);
                        continue;
                    }

                    // Walks backward so removing a material does not shift entries still to be
                    // checked.
                    for (int i = kv.Value.Materials.Count - 1; i >= 0; --i)
                    {
                        if (!ItemModel.Instance.TryGetItemInfo(kv.Value.Materials[i].InfoID, out _))
                        {
                            Debug.Log(kv.Value.Materials[i].InfoID);
                            kv.Value.Materials.RemoveAt(i);
                        }
                    }

                    if (kv.Value.RelyDecorations != null)
                    {
                        // Missing decorations are collected first because RelyDecorations cannot
                        // be changed while foreach walks it.
                        using (ListPool<string>.Block(out var removeDecorationList))
                        {
                            foreach (var type in kv.Value.RelyDecorations)
                            {
                                if (!ItemModel.Instance.TryGetItemInfo(type, out _))
                                {
                                    removeDecorationList.Add(type);
                                }
                            }

                            foreach (var type in removeDecorationList)
                            {
                                // Each occurrence was collected separately, so List.Remove, which
                                // drops the first match, clears duplicates too.
                                kv.Value.RelyDecorations.Remove(type);
                                Debug.Log(type);
                            }
                        }
                    }
                }
            }

            foreach (var recipeID in recipeIdList)
            {
                RecipeInfoMap.Remove(recipeID);
                Debug.Log(recipeID);
            }
        }
    }

    /// <summary>
    /// Returns null if the ID already exists; the new recipe has no product, one unit output and no
    /// materials.
    /// </summary>
    public RecipeInfo AddRecipe(string newID, ulong modID)
    {
        // A taken ID returns null and leaves the existing recipe untouched.
        if (!RecipeInfoMap.ContainsKey(newID))
        {
            var newRecipeInfo = new RecipeInfo
            {
                ID = newID,
                ModID = modID,
                Materials = new List<RecipeMaterial>(),
                ItemInfoID = string.Empty,
                Amount = 1,
                RequiredSkillLevel = 0,
                WorkToMake = 0,
            };
            // The new recipe is not added to ItemInfoIDToRecipeIDMap, and its empty product ID
            // would not be indexed anyway.
            RecipeInfoMap.Add(newRecipeInfo.ID, newRecipeInfo);

            return newRecipeInfo;
        }

        return null;
    }

    /// <summary>
    /// Deep-copies the source so edits to the copy never change it; returns null on an ID clash.
    /// </summary>
    public RecipeInfo CopyRecipe(string newID, RecipeInfo srcRsecipeInfo, ulong modID)
    {
        if (!RecipeInfoMap.ContainsKey(newID))
        {
            // The copy gets the new ID and modID, so SaveInfo(modID) writes it to the new owner's
            // data and not the source's.
            var newRecipeInfo = srcRsecipeInfo.CloneObject(true);
            newRecipeInfo.ID = newID;
            newRecipeInfo.ModID = modID;
            RecipeInfoMap.Add(newRecipeInfo.ID, newRecipeInfo);

            return newRecipeInfo;
        }

        return null;
    }

    /// <summary>
    /// ItemInfoIDToRecipeIDMap is not updated here.
    /// </summary>
    public void DeleteRecipe(string recipeID)
    {
        // Removing an unknown ID does nothing.
        RecipeInfoMap.Remove(recipeID);
    }

    void IModel.SaveMod(ulong modID)
    {
        // Same path as SaveInfo: modID 0 writes the base table, and any other ID writes that mod's
        // file.
        SaveInfo(modID);
    }

    /// <summary>
    /// Always reports zero mod files.
    /// </summary>
    int IModel.GetModFileCount(ModInfo modInfo)
    {
        return 0;
    }
    
}
