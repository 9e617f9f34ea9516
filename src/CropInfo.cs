/*
 * Describes one crop type read from JSON and answers questions about it. Convert reads each field
 * only when its key is present, so absent keys keep their defaults, and both list fields start
 * empty rather than null. When no Products array is given, the older ItemInfoID and Harvest keys
 * are turned into one pool holding a single item whose minimum and maximum both equal Harvest at
 * probability 1. GetName and CanGrowIn are read-time helpers over the loaded fields.
 */
using System.Collections.Generic;
using LitJson;

public class CropInfo
{
    /// <summary>
    /// the ID of mod
    /// </summary>
    public ulong ModID;

    /// <summary>
    /// Crop Catalog
    /// </summary>
    public string Catalog;

    /// <summary>
    /// Crop ID
    /// </summary>
    public int ID;

    /// <summary>
    /// the text ID of crop name
    /// </summary>
    public string NameID;

    /// <summary>
    /// seed item ID
    /// </summary>
    public string SeedID;

    /// <summary>
    /// days because of seasons
    /// </summary>
    public int GrowTime;

    /// <summary>
    /// seasons allow growth
    /// </summary>
    public List<bool> SeasonFlags;

    /// <summary>
    /// Generate Products that each pool need
    /// </summary>
    public List<ItemPool> Products;

    public static CropInfo Convert(IJsonWrapper input)
    {
        CropInfo retValue = new CropInfo()
        {
            SeasonFlags = new List<bool>(),
            Products = new List<ItemPool>(),
        };
        // The JSON reader may report ModID as either an int or a long, so both cases are read and
        // cast to ulong.
        if (input.TryGetData("ModID", out IJsonWrapper data))
        {
            if (data.GetJsonType() == JsonType.Int)
            {
                retValue.ModID = (ulong)data.GetInt();
            }
            else
            {
                retValue.ModID = (ulong)data.GetLong();
            }
        }

        if (input.TryGetData("Catalog", out data))
        {
            retValue.Catalog = data?.GetString();
        }

        if (input.TryGetData("ID", out data))
        {
            retValue.ID = data.GetInt();
        }

        if (input.TryGetData("GrowTime", out data))
        {
            retValue.GrowTime = data.GetInt();
        }

        if (input.TryGetData("NameID", out data))
        {
            retValue.NameID = data?.GetString();
        }

        if (input.TryGetData("SeedID", out data))
        {
            retValue.SeedID = data?.GetString();
        }

        // A missing or null array leaves SeasonFlags empty, and CanGrowIn then returns false for
        // every season.
        if (input.TryGetData("SeasonFlags", out data) && data != null)
        {
            foreach (IJsonWrapper node in data)
            {
                retValue.SeasonFlags.Add(node.GetBoolean());
            }
        }

        // A Products key that is present but null also takes the older path below.
        if (input.TryGetData("Products", out data) && data != null)
        {
            foreach (IJsonWrapper node in data)
            {
                retValue.Products.Add(node.ToObject<ItemPool>());
            }
        }
        else  //兼容旧写法
        {
            // If the older keys are missing too, the pool gets an item with an empty InfoID and an
            // amount of 0.
            string itemInfoID = string.Empty;
            int harvest = 0;
            if (input.TryGetData("ItemInfoID", out data) && data != null)
            {
                itemInfoID = data.GetString();
            }
            if (input.TryGetData("Harvest", out data))
            {
                harvest = data.GetInt();//不应该为<1的数
            }
            ItemPool itemPool = new ItemPool()
            {
                PoolType = 1,
                ItemList = new List<RandomItem>()
            };
            itemPool.ItemList.Add(new RandomItem()
            {
                InfoID = itemInfoID,
                MinAmount = harvest,
                MaxAmount = harvest,
                Probability = 1.0f
            });
            retValue.Products.Add(itemPool);
        }

        return retValue;
    }

    public string GetName()
    {
        // Base-game crops (ModID 0) resolve NameID through localization; mod crops use NameID
        // directly as the display text.
        if (ModID == 0)
        {
            string name = LocalizationManager.Instance.GetText(NameID);
            if (string.IsNullOrEmpty(name))
            {
                name = "未命名";
            }
            return name;
        }
        else
        {
            // The placeholder is written back into NameID, so later calls return it without
            // checking again.
            if (string.IsNullOrEmpty(NameID))
            {
                NameID = "未命名";
            }
            return NameID;
        }
    }

    public bool CanGrowIn(int season)
    {
        // Season is an index into SeasonFlags; negative or out-of-range values mean the crop
        // cannot grow.
        if (season < 0 || season >= SeasonFlags.Count)
        {
            return false;
        }
        return SeasonFlags[season];
    }
}
