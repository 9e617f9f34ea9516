/*
 * Defines kitchen recipe data with JSON conversion, per-character eating priority lists and a food
 * comparer, plus the kitchen model that loads and saves user data. Recipes are read from either a
 * compact positional layout or a named-property layout, and Export writes only the compact one.
 * Priority lists live in KitchenUserData.EatingPriorityMap and are reached through the
 * KitchenModel singleton. ChooseFoodComparer reads those lists to order a character's food.
 * Building-related calls on the model are passed straight on to ProduceModel. LoadUserData must
 * have run before any priority lookup, because those lookups dereference mUserData.
 */
using System.Collections.Generic;
using System.Linq;

public class RecipeInfo
{
    public string ID;
    /// <summary>
    /// Filled by Convert as either an int or a long JSON value, then cast to ulong.
    /// </summary>
    public ulong ModID;

    public int RecipeType;
    public string ItemInfoID;
    public int Amount;
    public int RequiredSkillLevel;
    public int WorkToMake;
    public int FermentationTime;

    /// <summary>
    /// 分类。
    /// </summary>
    public string Catalog;

    /// <summary>
    /// Convert always creates this list, and Export iterates it without a null check.
    /// </summary>
    public List<RecipeMaterial> Materials;
    /// <summary>
    /// Stays null unless the input JSON carries "r" or "RelyDecorations".
    /// </summary>
    public List<string> RelyDecorations;

    /// <summary>
    /// 制作结果为自定义品质时的概率数组，如果为null则视为不支持。
    /// </summary>
    public List<float> QualityProbabilities;

    /// <summary>
    /// 获取产出物品名称。
    /// </summary>
    public string GetProductName()
    {
        // Looks the product up in ItemModel and falls back to fixed placeholder text when
        // ItemInfoID has no item info.
        ItemInfo info;
        if (SingletonMonoBehaviour<ItemModel>.Instance.TryGetItemInfo(ItemInfoID, out info))
        {
            return info.GetText("Name");
        }

        return "未指定产品";
    }

    /// <summary>
    /// 是否包含材料。
    /// </summary>
    /// <param name="infoID">材料id。</param>
    public bool ContainMaterial(string infoID)
    {
        // Linear scan using string equality on InfoID. Materials must be non-null.
        foreach (RecipeMaterial material in Materials)
        {
            if (material.InfoID == infoID)
            {
                return true;
            }
        }

        return false;
    }

    /// <summary>
    /// On success, quality is the index chosen from QualityProbabilities by
    /// Custom.Util.GetRandomIdxByWeight, so position i in the list stands for quality i. A null or
    /// empty list returns false and leaves quality at -1.
    /// </summary>
    public bool TryGetCustomQuality(out int quality)
    {
        quality = -1;
        if (QualityProbabilities != null && QualityProbabilities.Count > 0)
        {
            quality = Custom.Util.GetRandomIdxByWeight(QualityProbabilities, 1f);
            return true;
        }

        return false;
    }

    /// <summary>
    /// 简化版转化。
    /// </summary>
    public static RecipeInfo Convert(LitJson.IJsonWrapper input)
    {
        // Materials is created up front so both input layouts can append to it.
        RecipeInfo recipeInfo = new RecipeInfo { Materials = new List<RecipeMaterial>() };

        LitJson.IJsonWrapper fieldsWrapper;
        // Compact layout: "fields" is a positional array whose slots 0 to 8 must stay in the same
        // order that Export writes them.
        if (input.TryGetData("fields", out fieldsWrapper))
        {
            var fields = fieldsWrapper as System.Collections.IList;
            recipeInfo.ID = (fields[0] as LitJson.IJsonWrapper)?.GetString();
            var modIDWrapper = fields[1] as LitJson.IJsonWrapper;
            // The ID may be stored as a JSON int or long, so its JSON type decides which getter
            // runs before the cast to ulong.
            if (modIDWrapper.GetJsonType() == LitJson.JsonType.Int)
            {
                recipeInfo.ModID = (ulong)modIDWrapper.GetInt();
            }
            else
            {
                recipeInfo.ModID = (ulong)modIDWrapper.GetLong();
            }

            recipeInfo.RecipeType = (fields[2] as LitJson.IJsonWrapper).GetInt();
            recipeInfo.ItemInfoID = (fields[3] as LitJson.IJsonWrapper)?.GetString();
            recipeInfo.Amount = (fields[4] as LitJson.IJsonWrapper).GetInt();
            recipeInfo.RequiredSkillLevel = (fields[5] as LitJson.IJsonWrapper).GetInt();
            recipeInfo.WorkToMake = (fields[6] as LitJson.IJsonWrapper).GetInt();
            recipeInfo.FermentationTime = (fields[7] as LitJson.IJsonWrapper).GetInt();
            recipeInfo.Catalog = (fields[8] as LitJson.IJsonWrapper)?.GetString();

            // The fieldsWrapper variable is reused for each optional key. "m" holds materials as
            // two-element arrays of item ID and amount.
            if (input.TryGetData("m", out fieldsWrapper))
            {
                foreach (LitJson.IJsonWrapper materialJson in fieldsWrapper as System.Collections.IList)
                {
                    var list = materialJson as System.Collections.IList;
                    recipeInfo.Materials.Add(new RecipeMaterial
                    {
                        InfoID = (list[0] as LitJson.IJsonWrapper)?.GetString(),
                        Amount = (list[1] as LitJson.IJsonWrapper).GetInt()
                    });
                }
            }

            // The list is created only when "r" is present, so an absent key leaves
            // RelyDecorations null.
            if (input.TryGetData("r", out fieldsWrapper))
            {
                recipeInfo.RelyDecorations = new List<string>();
                foreach (LitJson.IJsonWrapper decoJson in fieldsWrapper as System.Collections.IList)
                {
                    recipeInfo.RelyDecorations.Add(decoJson?.GetString());
                }
            }

            // Quality probabilities are read only in the compact layout; the named-property branch
            // below never sets them.
            if (input.TryGetData("qp", out fieldsWrapper))
            {
                recipeInfo.QualityProbabilities = new List<float>();
                foreach (LitJson.IJsonWrapper proJson in fieldsWrapper as System.Collections.IList)
                {
                    recipeInfo.QualityProbabilities.Add(proJson.GetFloat());
                }
            }

            // Returning here means any named keys beside "fields" are ignored.
            return recipeInfo;
        }

        // Named-property layout: every key is optional, and a missing key leaves the default of 0
        // or null.
        if (input.TryGetData("ID", out fieldsWrapper))
        {
            recipeInfo.ID = fieldsWrapper?.GetString();
        }

        if (input.TryGetData("ModID", out fieldsWrapper))
        {
            if (fieldsWrapper.GetJsonType() == LitJson.JsonType.Int)
            {
                recipeInfo.ModID = (ulong)fieldsWrapper.GetInt();
            }
            else
            {
                recipeInfo.ModID = (ulong)fieldsWrapper.GetLong();
            }
        }

        if (input.TryGetData("RecipeType", out fieldsWrapper))
        {
            recipeInfo.RecipeType = fieldsWrapper.GetInt();
        }

        if (input.TryGetData("ItemInfoID", out fieldsWrapper))
        {
            recipeInfo.ItemInfoID = fieldsWrapper?.GetString();
        }

        if (input.TryGetData("Amount", out fieldsWrapper))
        {
            recipeInfo.Amount = fieldsWrapper.GetInt();
        }

        if (input.TryGetData("RequiredSkillLevel", out fieldsWrapper))
        {
            recipeInfo.RequiredSkillLevel = fieldsWrapper.GetInt();
        }

        if (input.TryGetData("WorkToMake", out fieldsWrapper))
        {
            recipeInfo.WorkToMake = fieldsWrapper.GetInt();
        }

        if (input.TryGetData("FermentationTime", out fieldsWrapper))
        {
            recipeInfo.FermentationTime = fieldsWrapper.GetInt();
        }

        if (input.TryGetData("Catalog", out fieldsWrapper))
        {
            recipeInfo.Catalog = fieldsWrapper?.GetString();
        }

        // Here materials form a JSON object keyed by item ID with the amount as value, so each
        // entry's key becomes InfoID.
        if (input.TryGetData("Materials", out fieldsWrapper))
        {
            foreach (System.Collections.DictionaryEntry keyValuePair in fieldsWrapper as System.Collections.IDictionary)
            {
                recipeInfo.Materials.Add(new RecipeMaterial
                {
                    InfoID = keyValuePair.Key as string,
                    Amount = (keyValuePair.Value as LitJson.IJsonWrapper).GetInt()
                });
            }
        }

        if (input.TryGetData("RelyDecorations", out fieldsWrapper))
        {
            recipeInfo.RelyDecorations = new List<string>();
            foreach (LitJson.IJsonWrapper decoID in fieldsWrapper as System.Collections.IList)
            {
                recipeInfo.RelyDecorations.Add(decoID?.GetString());
            }
        }

        return recipeInfo;
    }
    
    /// <summary>
    /// 简化版导出。
    /// </summary>
    public static void Export(RecipeInfo recipeInfo, LitJson.JsonStreamWriter writer)
    {
        // Writes only the compact layout that the "fields" branch of Convert reads back.
        writer.WriteObjectStart();

        writer.WritePropertyName("fields");
        writer.WriteArrayStart();
        writer.Write(recipeInfo.ID);
        writer.Write(recipeInfo.ModID);
        writer.Write(recipeInfo.RecipeType);
        writer.Write(recipeInfo.ItemInfoID);
        writer.Write(recipeInfo.Amount);
        writer.Write(recipeInfo.RequiredSkillLevel);
        writer.Write(recipeInfo.WorkToMake);
        writer.Write(recipeInfo.FermentationTime);
        writer.Write(recipeInfo.Catalog);
        writer.WriteArrayEnd(true);

        writer.WritePropertyName("m");
        writer.WriteArrayStart();
        foreach (RecipeMaterial material in recipeInfo.Materials)
        {
            writer.WriteArrayStart();
            writer.Write(material.InfoID);
            writer.Write(material.Amount);
            writer.WriteArrayEnd(true);
        }

        writer.WriteArrayEnd(true);

        // Empty lists are skipped, and Convert then leaves the field null, so an empty list and a
        // null list both reload as null.
        if (recipeInfo.RelyDecorations != null && recipeInfo.RelyDecorations.Count > 0)
        {
            writer.WritePropertyName("r");

            writer.WriteArrayStart();
            foreach (string deco in recipeInfo.RelyDecorations)
            {
                writer.Write(deco);
            }

            writer.WriteArrayEnd(true);
        }

        // As with "r", an empty probability list is omitted and reloads as null, which
        // TryGetCustomQuality treats as unsupported.
        if (recipeInfo.QualityProbabilities != null && recipeInfo.QualityProbabilities.Count > 0)
        {
            writer.WritePropertyName("qp");

            writer.WriteArrayStart();
            foreach (float pro in recipeInfo.QualityProbabilities)
            {
                writer.Write(pro);
            }

            writer.WriteArrayEnd(true);
        }

        writer.WriteObjectEnd(true);
    }
}

public class KitchenChefData
{
    public int ChrID;
    public List<KitchenCookingData> CookingList;
}

public class KitchenCookingData
{
    public int RecipeID;           // 烹饪目标
    public int Amount;             // 烹饪数量
    public int Progress;           // 烹饪进度
}

public class KitchenEaterData
{
    public int ChrID;
    public int FoodID;
    public int Progress;
    public int KitchenID;
}

/// <summary>
/// 食用优先级数据
/// </summary>
public class EatingPriorityData
{
    /// <summary>
    /// Caps the list length, and is also the priority given to unlisted items. Listed items get 0
    /// to MaxCount-1, so unlisted ones sort after all of them. The field is static, so changing it
    /// affects every instance and ChooseFoodComparer.
    /// </summary>
    public static int MaxCount = 5;

    /// <summary>
    /// Map is derived from SortedList. Every change to SortedList is followed by UpdateMap so that
    /// each item's value stays equal to its list index.
    /// </summary>
    public Dictionary<string, int> Map;             // ItemInfoID => index
    public List<string> SortedList;                 // ItemInfoID by Priority

    /// <summary>
    /// Walks backwards so that RemoveAt does not shift entries not yet visited. Example: [a, b, c]
    /// with b's item info gone becomes [a, c], and after the rebuild c's priority moves from 2 to
    /// 1.
    /// </summary>
    public void Validate()
    {
        var itemModel = SingletonMonoBehaviour<ItemModel>.Instance;
        if (SortedList == null)
        {
            return;
        }

        var isOutdated = false;
        for (int i = SortedList.Count - 1; i >= 0; i--)
        {
            if (!itemModel.TryGetItemInfo(SortedList[i], out _))
            {
                isOutdated = true;
                SortedList.RemoveAt(i);
            }
        }

        if (isOutdated)
        {
            // 因为ItemInfo被移除而导致的不可见物品，顶上来。
            UpdateMap();        
        }
    }

    /// <summary>
    /// A lower number means the item is eaten earlier. When there is no map or the item is not
    /// listed, the result is MaxCount.
    /// </summary>
    public int GetPriority(string itemId)
    {
        if (Map == null || !Map.TryGetValue(itemId, out int priority))
        {
            return MaxCount;
        }

        return priority;
    }

    /// <summary>
    /// Fails when the list was never created or index is at or past the end.
    /// </summary>
    public bool TryGetItem(int index, out string itemId)
    {
        if (SortedList == null || SortedList.Count <= index)
        {
            itemId = null;
            return false;
        }

        itemId = SortedList[index];
        return true;
    }

    /// <summary>
    /// The first call creates both collections with capacity MaxCount. A full list or an item
    /// already present returns false. Otherwise the item is appended, so it gets the last listed
    /// priority, Count-1.
    /// </summary>
    public bool TryAddItem(string itemId)
    {
        if (SortedList == null)
        {
            Map = new Dictionary<string, int>(MaxCount);
            SortedList = new List<string>(MaxCount);
        }

        if (SortedList.Count >= MaxCount)
        {
            return false;
        }

        if (Map.ContainsKey(itemId))
        {
            return false;
        }

        SortedList.Add(itemId);
        UpdateMap();
        return true;
    }

    /// <summary>
    /// Does nothing before the first TryAddItem. Otherwise every item after index moves up one
    /// priority.
    /// </summary>
    public void RemoveAt(int index)
    {
        if (SortedList == null)
        {
            return;
        }

        SortedList.RemoveAt(index);
        UpdateMap();
    }

    /// <summary>
    /// This path applies neither the MaxCount limit nor the duplicate check that TryAddItem has, so
    /// callers must keep those rules.
    /// </summary>
    public void InsertItem(int index, string itemId)
    {
        if (SortedList == null)
        {
            return;
        }
        SortedList.Insert(index, itemId);
        UpdateMap();
    }

    /// <summary>
    /// Rebuilds Map from scratch rather than patching it. It relies on Map existing whenever
    /// SortedList does, as TryAddItem creates both together.
    /// </summary>
    private void UpdateMap()
    {
        if (SortedList == null)
        {
            return;
        }

        Map.Clear();
        for (int i = 0; i < SortedList.Count; i++)
        {
            string itemId = SortedList[i];
            Map[itemId] = i;
        }
    }
}

/// <summary>
/// Orders food for one character. Lower priority index comes first, ties go to the higher
/// preference flag, and remaining ties go to the lower Grade. SetChrId must be called before
/// sorting, because Chr is used whenever priorities tie.
/// </summary>
public class ChooseFoodComparer : IComparer<ItemData>
{
    Character Chr;
    EatingPriorityData PriorityData;

    public void SetChrId(int chrId)
    {
        Chr = SingletonMonoBehaviour<CharacterModel>.Instance.GetChrByID(chrId);
        // PriorityData is null when the character has no entry, and every item then compares on
        // preference and grade alone.
        SingletonMonoBehaviour<KitchenModel>.Instance.TryGetEatingPriorityData(chrId, out PriorityData);
    }

    public int Compare(ItemData x, ItemData y)
    {
        // Example: x in slot 0 and y unlisted gives pX = 0 and pY = 5, so the result is negative
        // and x sorts first.
        int pX = EatingPriorityData.MaxCount, pY = EatingPriorityData.MaxCount;
        if (PriorityData != null)
        {
            pX = PriorityData.GetPriority(x.InfoID);
            pY = PriorityData.GetPriority(y.InfoID);
        }

        if (pX != pY)
        {
            return pX.CompareTo(pY);
        }

        var itemModel = SingletonMonoBehaviour<ItemModel>.Instance;
        itemModel.TryGetItemInfo(x.InfoID, out ItemInfo xInfo);
        itemModel.TryGetItemInfo(y.InfoID, out ItemInfo yInfo);

        int fX = Chr.GetItemPreferenceFlag(xInfo.SubType);
        int fY = Chr.GetItemPreferenceFlag(yInfo.SubType);
        if (fX != fY)
        {
            // The operands are swapped so a larger flag sorts first. Example: fX = 2 and fY = 1
            // gives 1.CompareTo(2) = -1, so x comes first.
            return fY.CompareTo(fX);
        }

        // Ascending grade: a lower Grade sorts first.
        return xInfo.Grade.CompareTo(yInfo.Grade);
    }
}

public class KitchenUserData
{
    [System.Obsolete]
    public Dictionary<int, KitchenEaterData> EaterDataMap;

    /// <summary>
    /// Created lazily by KitchenModel.AddEatingPriorityData, so it can be null after loading or for
    /// a new game.
    /// </summary>
    public Dictionary<int, EatingPriorityData> EatingPriorityMap;             // key = chrId
}

public class KitchenGameData : BaseGameData
{
    public float PoisoningProbality;
    public int PoisoningProgressMin;
    public int PoisoningProgressMax;
    public int PoisoningDescID;
    public int PoisoningFoodValue;
    public string PoisoningInjuryID;
    public Dictionary<int, string> MealGradeMood;
}

/// <summary>
/// Singleton kitchen model driven through its IModel life-cycle calls. It registers itself with
/// BuildingModel and passes building operations to ProduceModel.
/// </summary>
public class KitchenModel : ModelBase<KitchenModel>, IBuildingModel, IModel
{
    // 服务组件
    private ILogService mLogService;

    // 用户数据
    public KitchenUserData mUserData;

    // 游戏数据
    public KitchenGameData mGameData;

    #region # 来自父类的方法实现

    void IModel.InitModel(ILogService logService)
    {
        mLogService = logService;
        mName = "Kitchen";
        SingletonMonoBehaviour<BuildingModel>
            .Instance.AddModel(10, (IBuildingModel)SingletonMonoBehaviour<KitchenModel>.Instance);
    }

    void IModel.LoadGameData()
    {
        // A failed load is only logged, and loading carries on.
        if (!SingletonMonoBehaviour<GlobalManager>.Instance.TryGetGameData(GameDataType.Kitchen, out mGameData))
        {
            mLogService.LogError(mName + "Model 游戏数据加载失败");
        }
    }

    void IModel.LoadInfo()
    {
    }

    void IModel.AfterLoadGameData()
    {
    }

    /// <summary>
    /// A null path starts from empty data, and so does a failed load, so mUserData is non-null
    /// after this call.
    /// </summary>
    void IModel.LoadUserData(string path, List<ulong> srcModList, List<ulong> newModList)
    {
        if (path != null)
        {
            mUserData = DataManager.Instance.Load<KitchenUserData>(mName, DataType.User, path,
            0, false);
            if (mUserData == null)
            {
                mUserData = new KitchenUserData();
            }
        }
        else
        {
            mUserData = new KitchenUserData();
        }
    }

    void IModel.AfterLoadUserData()
    {
    }

    void IModel.UnloadUserData()
    {
        // Until LoadUserData runs again, the eating-priority methods cannot be used, because they
        // dereference mUserData.
        mUserData = null;
    }

    void IModel.SaveGame(string path)
    {
        // Saves the whole user data object under this model's name.
        DataManager.Instance.Save(mName, mUserData, DataType.User, path, 0, false);
    }

    public void UnScheduleChr(int chrID)
    {
        SingletonMonoBehaviour<ProduceModel>.Instance.UnScheduleChr(BuildingType.Kitchen, chrID);
    }
    
    public void OnDiscipleQuitSchool(int chrID)
    {
        SingletonMonoBehaviour<ProduceModel>.Instance.OnDiscipleQuitSchool(chrID);
    }
    #endregion

    #region  # 来自接口的方法实现

    // IBuilidingModel
    void IBuildingModel.AddBuilding(int buildingID)
    {
        SingletonMonoBehaviour<ProduceModel>.Instance.AddBuilding(buildingID);
    }

    public void OnBuildingDestroyed(int buildingID)
    {
    }

    int IBuildingModel.GetChrCount(int buildingID)
    {
        return SingletonMonoBehaviour<ProduceModel>.Instance.GetChrCount(buildingID);
    }

    public string GetDispatchName(int buildingID, int chrID)
    {
        return SingletonMonoBehaviour<ProduceModel>.Instance.GetDispatchName(buildingID, chrID);
    }
    #endregion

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

    /// <summary>
    /// Returns false both when no character has an entry yet and when this character has none.
    /// </summary>
    public bool TryGetEatingPriorityData(int chrId, out EatingPriorityData data)
    {
        if (mUserData.EatingPriorityMap == null)
        {
            data = null;
            return false;
        }

        return mUserData.EatingPriorityMap.TryGetValue(chrId, out data);
    }

    /// <summary>
    /// Get-or-create: an existing entry is returned unchanged, so repeated calls share one
    /// instance. A new entry has null collections until its first TryAddItem.
    /// </summary>
    public EatingPriorityData AddEatingPriorityData(int chrId)
    {
        if (mUserData.EatingPriorityMap == null)
        {
            mUserData.EatingPriorityMap = new Dictionary<int, EatingPriorityData>();
        }

        if (!mUserData.EatingPriorityMap.TryGetValue(chrId, out EatingPriorityData data))
        {
            data = new EatingPriorityData();
            mUserData.EatingPriorityMap[chrId] = data;
        }

        return data;
    }
}
