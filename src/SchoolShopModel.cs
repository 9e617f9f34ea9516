/*
 * Tracks every school shop building by building ID, along with its type, its single keeper, the
 * item IDs it stocks and its daily income, and turns region foot traffic into sales. AddBuilding
 * creates each record, and AfterLoadUserData repairs records loaded from a save before they are
 * used. Consume drives trade: it rolls a customer count from the region's pedestrian volume and a
 * per-type rate, and picks an affordable item for each customer. It then sells each pick through
 * SellGoodsItem, which pays money, reduces stock and adds to IncomeToday. OnDayChanged, fired by
 * the day-change event, shifts that income into IncomeYesterday.
 */
using Custom;
using Custom.Distribution;
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.UI;
using DG.Tweening;
using Object = UnityEngine.Object;
using Random = UnityEngine.Random;
/// <summary>
/// Per-building shop record. ChrID is -1 when no keeper is assigned and Type is -1 until a type is
/// chosen. Consume does nothing while either of them is negative.
/// </summary>
public class SchoolShopData
{
    public Int32 ID;
    public String CommonRegionID;
    public Int32 Type;
    public Int32 ChrID;
    public List<Int32> GoodsList; //珍藏中的物品ID
    /// <summary>
    /// Reset to 0 and copied into IncomeYesterday on each day change, and raised by every
    /// SellGoodsItem call.
    /// </summary>
    public Int32 IncomeToday;
    public Int32 IncomeYesterday;
}

public class SchoolShopUserData
{
    /// <summary>
    /// Keyed by building ID. Each key is added at most once, because AddBuilding logs and skips a
    /// duplicate ID.
    /// </summary>
    public Dictionary<Int32, SchoolShopData> ShopDataMap;
}

public class SchoolShopGameData : BaseGameData
{
    public Dictionary<Int32, String> ShopTypeNameMap;
    public Dictionary<Int32, Int32> ShopTypeGoodsTypeMap;
    /// <summary>
    /// Per shop type, the lower and upper bounds that GetConsumeRate draws from. A type missing
    /// from either map reads as 0 for that bound.
    /// </summary>
    public Dictionary<Int32, Single> ConsumeRateMinMap;
    public Dictionary<Int32, Single> ConsumeRateMaxMap;
}

public class SchoolShopModel : ModelBase<SchoolShopModel>, IBuildingModel, IModel
{
    private ILogService mLogService;
    public SchoolShopUserData mUserData;
    public SchoolShopGameData mGameData;

    /// <summary>
    /// Registers this model with the building model under the SchoolShop building type, and
    /// subscribes to the day-change event that drives the income rollover.
    /// </summary>
    void IModel.InitModel(ILogService logService)
    {
        this.mLogService = logService;
        this.mName = "SchoolShop";
        SingletonMonoBehaviour<BuildingModel>.Instance.AddModel((int) BuildingType.SchoolShop, SingletonMonoBehaviour<SchoolShopModel>.Instance);
        EventDispatcher.AddListener<int>("Time.OnDayChanged", OnDayChanged);
    }

    void IModel.LoadGameData()
    {
        if (!SingletonMonoBehaviour<GlobalManager>.Instance.TryGetGameData<SchoolShopGameData>(GameDataType.SchoolShop, out this.mGameData))
        {
            this.mLogService.LogError(this.mName + (string) "Model 游戏数据加载失败");
        }
    }

    void IModel.LoadInfo()
    {
    }

    void IModel.AfterLoadGameData()
    {
    }

    /// <summary>
    /// A null path means a new game with an empty shop map. A save that fails to load, or that has
    /// no map, also ends up with an empty map, so later code can index ShopDataMap without a null
    /// check.
    /// </summary>
    void IModel.LoadUserData(String path, List<UInt64> srcModList, List<UInt64> newModList)
    {
        if (path != null)
        {
            this.mUserData = Singleton<DataManager>.Instance.Load<SchoolShopUserData>(mName, DataType.User, path);
            if (this.mUserData == null)
            {
                this.mUserData = new SchoolShopUserData()
                {
                    ShopDataMap = new Dictionary<Int32, SchoolShopData>(),
                };
            }
            if (this.mUserData.ShopDataMap == null)
            {
                this.mUserData.ShopDataMap = new Dictionary<Int32, SchoolShopData>();
            }
            return;
        }
        this.mUserData = new SchoolShopUserData()
        {
            ShopDataMap = new Dictionary<Int32, SchoolShopData>(),
        };
    }

    void IModel.UnloadUserData()
    {
        this.mUserData = null;
    }

    /// <summary>
    /// Repairs loaded shop records. A record without a region takes the first region linked to its
    /// building ID, a missing goods list becomes empty, and item IDs the item model no longer knows
    /// are dropped.
    /// </summary>
    void IModel.AfterLoadUserData()
    {
        foreach (var item in this.mUserData.ShopDataMap)
        {
            SchoolShopData shopData = item.Value;
            if (string.IsNullOrEmpty(shopData.CommonRegionID))
            {
                List<string> regionList = SingletonMonoBehaviour<CommonRegionModel>.Instance.GetRegionsByBuildingID(shopData.ID);
                if (regionList.Count > 0)
                {
                    shopData.CommonRegionID = regionList[0];
                }
            }

            if (shopData.GoodsList == null)
            {
                shopData.GoodsList = new List<int>();
            }
            // Walks backwards so that RemoveAt does not shift the entries that are still to be
            // checked.
            for (int i = shopData.GoodsList.Count - 1; i >= 0; i--)
            {
                int itemID = shopData.GoodsList[i];
                ItemData itemData = SingletonMonoBehaviour<ItemModel>.Instance.GetItemDataByID(itemID);
                if (itemData == null)
                {
                    shopData.GoodsList.RemoveAt(i);
                }
            }
        }
    }

    void IModel.SaveGame(string path)
    {
        Singleton<DataManager>.Instance.Save(this.mName, this.mUserData, DataType.User, path);
    }

    /// <summary>
    /// The elapsedDays argument is not read. Each shop rolls over once per event, no matter how
    /// many days passed.
    /// </summary>
    private void OnDayChanged(Int32 elapsedDays)
    {
        foreach (var item in this.mUserData.ShopDataMap)
        {
            item.Value.IncomeYesterday = item.Value.IncomeToday;
            item.Value.IncomeToday = 0;
            EventDispatcher.Broadcast("SchoolShop.UpdateIncome", item.Key);
        }
    }

    #region 排班

    /// <summary>
    /// Assigns a keeper only when the slot is empty. A shop that already has a keeper ignores the
    /// call. The character is first removed from any other schedule and then dispatched as KeepShop
    /// to this building. The building ID must already have a record from AddBuilding.
    /// </summary>
    public void ScheduleChr(Int32 buildingID, Int32 chrID)
    {
        SchoolShopData shopData = GetShopData(buildingID);
        if (shopData.ChrID == -1)
        {
            SingletonMonoBehaviour<ScheduleModel>.Instance.UnScheduleChr(chrID);
            shopData.ChrID = chrID;
            SingletonMonoBehaviour<CharacterModel>.Instance.ScheduleChr(chrID, (int)DispatchType.KeepShop, buildingID);
        }
    }

    /// <summary>
    /// Releases whatever character is in the slot and marks it empty. An unknown building ID does
    /// nothing.
    /// </summary>
    public void UnScheduleShopChr(Int32 mbuildingID)
    {
        SchoolShopData shopData = GetShopData(mbuildingID);
        if (shopData != null)
        {
            SingletonMonoBehaviour<CharacterModel>.Instance.UnScheduleChr(shopData.ChrID);
            shopData.ChrID = -1;
        }
    }

    /// <summary>
    /// Starts a shop with no keeper, no type and no goods.
    /// </summary>
    public void AddBuilding(Int32 buildingID)
    {
        var shopData = new SchoolShopData()
        {
            ID = buildingID,
            ChrID = -1,
            Type = -1,
            GoodsList = new List<int>()
        };
        
        if (this.mUserData.ShopDataMap == null)
        {
            this.mUserData.ShopDataMap = new Dictionary<Int32, SchoolShopData>();
        }
        if (!this.mUserData.ShopDataMap.ContainsKey(buildingID))
        {
            this.mUserData.ShopDataMap.Add(buildingID, shopData);
        }
        else
        {
            Debug.Log((string)"添加店铺失败，建筑[" + buildingID + "]已存在");
        }
    }

    public void OnBuildingDestroyed(int buildingID)
    {
    }

    /// <summary>
    /// Clears this character from every shop it keeps and releases it in the character model once
    /// per matching shop.
    /// </summary>
    public void UnScheduleChr(Int32 chrID)
    {
        foreach (var item in this.mUserData.ShopDataMap)
        {
            SchoolShopData shopData = item.Value;
            if (shopData.ChrID == chrID)
            {
                shopData.ChrID = -1;
                SingletonMonoBehaviour<CharacterModel>.Instance.UnScheduleChr(chrID);
            }
        }
    }

    public Int32 GetChrCount(Int32 buildingID)
    {
        SchoolShopData shopData = GetShopData(buildingID);
        if (shopData.ChrID == -1)
        {
            return 0;
        }
        return 1;
    }

    /// <summary>
    /// The building ID is not used; the name comes from the character's current dispatch type.
    /// </summary>
    public String GetDispatchName(Int32 buildingID, Int32 chrID)
    {
        WorkData chrData = SingletonMonoBehaviour<SchoolModel>.Instance.GetWorkData(chrID);
        return SingletonMonoBehaviour<CharacterModel>.Instance.GetDispatchNameByType((int)chrData.Dispatch);
    }

    /// <summary>
    /// Only clears the keeper slots. Unlike UnScheduleChr, it makes no character-model call.
    /// </summary>
    public void OnDiscipleQuitSchool(Int32 chrID)
    {
        foreach (var item in this.mUserData.ShopDataMap)
        {
            SchoolShopData shopData = item.Value;
            if (shopData.ChrID == chrID)
            {
                shopData.ChrID = -1;
            }
        }
    }

    #endregion

    public Boolean IsWorking(Int32 buildingID)
    {
        SchoolShopData shopData = GetShopData(buildingID);
        if (shopData.ChrID == -1)
        {
            return false;
        }
        return true;
    }

    #region 数据获取

    public Dictionary<Int32, SchoolShopData> GetAllShopDataMap()
    {
        return this.mUserData.ShopDataMap;
    }

    public Boolean TryGetShopData(Int32 buildingID, out SchoolShopData shopData)
    {
        return this.mUserData.ShopDataMap.TryGetValue(buildingID, out shopData);
    }

    /// <summary>
    /// Returns null for a building ID that has no record.
    /// </summary>
    public SchoolShopData GetShopData(Int32 buildingID)
    {
        this.mUserData.ShopDataMap.TryGetValue(buildingID, out SchoolShopData shopData);
        return shopData;
    }

    public String GetShopTypeName(Int32 type)
    {
        this.mGameData.ShopTypeNameMap.TryGetValue(type, out String typeNameText);
        return Singleton<LocalizationManager>.Instance.GetText(typeNameText);
    }

    /// <summary>
    /// A type missing from the map yields 0.
    /// </summary>
    public Int32 GetShopGoodsType(Int32 type)
    {
        this.mGameData.ShopTypeGoodsTypeMap.TryGetValue(type, out Int32 goodsType);
        return goodsType;
    }

    #endregion

    /// <summary>
    /// Goods go back to the vault before the type changes, so stock picked for the old type never
    /// stays on the shelf. The map entity is refreshed only when the player stands at its location
    /// and region. The region update is broadcast whenever building data exists, with null IDs if
    /// the entity is missing.
    /// </summary>
    public void SetShopType(Int32 buildingID, Int32 type)
    {
        SchoolShopData shopData = GetShopData(buildingID);
        RemoveAllGoods(buildingID);
        shopData.Type = type;
        EventDispatcher.Broadcast<int>("Building.UpdateBuildingItem", buildingID);

        BuildingData buildingData = SingletonMonoBehaviour<BuildingModel>.Instance.GetBuildingDataByID(buildingID);
        if (buildingData != null)
        {
            MapEntityData entityData = SingletonMonoBehaviour<MapEntityModel>.Instance.GetEntityData(buildingData.EntityID);
            if (entityData != null)
            {
                if (SingletonMonoBehaviour<MapModel>.Instance.IsPlayerPosition(entityData.LocationID, entityData.RegionID))
                {
                    EventDispatcher.Broadcast<String>("Map.RefreshEntityItem", entityData.ID);
                }
            }

            EventDispatcher.Broadcast<String, String>("Map.UpdateCurrentRegions", entityData?.LocationID, entityData?.RegionID);
        }
    }

    #region 物品

    /// <summary>
    /// Passes the item, amount, vault inventory and this shop's goods list to the inventory's move
    /// call. The update flag lets a caller that adds several items in a row broadcast the list
    /// change once.
    /// </summary>
    public void AddGoodsItem(Int32 buildingID, Int32 itemID, Int32 amount, Boolean update)
    {
        SchoolShopData shopData = GetShopData(buildingID);
        if(shopData != null)
        {
            ItemData newItem = SingletonMonoBehaviour<ItemModel>.Instance.GetItemDataByID(itemID);
            if (shopData.GoodsList == null)
            {
                shopData.GoodsList = new List<int>();
            }
            SingletonMonoBehaviour<ItemModel>.Instance.Inventory.MoveInventoryItemTo(newItem, amount, InventoryType.Vault, shopData.GoodsList);
            if (update)
            {
                EventDispatcher.Broadcast<Int32>("SchoolShop.UpdateGoodsList", buildingID);
            }
        }
    }

    public void RemoveGoodsItem(Int32 buildingID, Int32 itemID, Int32 amount)
    {
        SchoolShopData shopData = GetShopData(buildingID);
        if (shopData != null && shopData.GoodsList != null)
        {
            ItemData newItem = SingletonMonoBehaviour<ItemModel>.Instance.GetItemDataByID(itemID);
            if (shopData.GoodsList == null)
            {
                shopData.GoodsList = new List<int>();
            }
            SingletonMonoBehaviour<ItemModel>.Instance.Inventory.MoveItemToInventory(newItem, amount, shopData.GoodsList, InventoryType.Vault);
            EventDispatcher.Broadcast<Int32>("SchoolShop.UpdateGoodsList", buildingID);
        }
    }

    /// <summary>
    /// Sells up to amount units of an item and returns the money earned. A request larger than the
    /// stock is cut down to the stock. When the stock reaches zero, the item is deleted and dropped
    /// from the goods list, and an empty list triggers an out-of-stock notice. Unknown item IDs
    /// return 0 and change nothing.
    /// </summary>
    public Int32 SellGoodsItem(Int32 buildingID, Int32 itemID, Int32 amount, Int32 skillLevel, Boolean showMsg = false)
    {
        ItemData itemData = SingletonMonoBehaviour<ItemModel>.Instance.GetItemDataByID(itemID);
        if (itemData == null) { return 0; }

        if (amount > itemData.Amount)
        {
            amount = itemData.Amount;
        }
        itemData.Amount -= amount;

        Int32 unitValue = itemData.GetProperty(ItemProperty.Value);
        // The per-unit price scales with skill level and is truncated to an integer. For example,
        // a value of 100 at skill level 2 gives 100 × 0.85 = 85 per unit, and 3 units give 255.
        Int32 value = (Int32)(unitValue * (0.8f + 0.025f * skillLevel) * amount);
        // With Qifu_Flag set to 1, the 255 from the example above becomes 510.
        if (SingletonMonoBehaviour<SchoolModel>.Instance.mUserData.Qifu_Flag == 1)
        {
            value *= 2;
        }

        SingletonMonoBehaviour<ItemModel>.Instance.AddMoney(value, MsgShowType.None);

        // Consume passes showMsg as false and writes one combined record per item kind instead of
        // one record per sale.
        if (showMsg)
        {
            // 卖出了XX个XX，得到XX金钱
            String amountText = itemData.GetFullName(amount);
            String text = Singleton<LocalizationManager>.Instance.FormatTextID(ConstText.SellText, new System.Object[] { amountText, value });
            SingletonMonoBehaviour<BuildingModel>.Instance.AddRecord(buildingID, text);
        }

        SchoolShopData shopData = GetShopData(buildingID);
        if (itemData.Amount <= 0)
        {
            shopData.GoodsList.Remove(itemID);
            SingletonMonoBehaviour<ItemModel>.Instance.DeleteItem(itemID, ItemStorageType.None);
            if (shopData.GoodsList.Count == 0)
            {
                // 商品没有存货了
                String text = Singleton<LocalizationManager>.Instance.FormatTextID("1996", GetShopTypeName(shopData.Type));
                SingletonMonoBehaviour<RecordModel>.Instance.AddFloatText(text);
                SingletonMonoBehaviour<RecordModel>.Instance.AddRecord(RecordType.School, text);
            }
        }

        shopData.IncomeToday += value;
        EventDispatcher.Broadcast<Int32>("SchoolShop.UpdateGoodsList", buildingID);
        EventDispatcher.Broadcast<Int32>("SchoolShop.UpdateIncome", buildingID);
        return value;
    }

    /// <summary>
    /// Empties the shop by handing its whole goods list back to the vault inventory.
    /// </summary>
    public void RemoveAllGoods(Int32 buildingID)
    {
        SchoolShopData shopData = GetShopData(buildingID);
        SingletonMonoBehaviour<ItemModel>.Instance.Inventory.MoveItemsToInventory(shopData.GoodsList, InventoryType.Vault);
        shopData.GoodsList.Clear();
    }

    #endregion

    /// <summary>
    /// 经营收益
    /// </summary>
    /// <param name="regionID"></param>
    /// <param name="buildingID"></param>
    public void Consume(String regionID, Int32 buildingID)
    {
        CommonRegionInfo regionData = SingletonMonoBehaviour<CommonRegionModel>.Instance.GetRegionInfo(regionID);
        SchoolShopData shopData = GetShopData(buildingID);
        // Trading needs both a chosen type and a keeper.
        if (shopData.Type < 0 || shopData.ChrID < 0) { return; }

        Character chr = SingletonMonoBehaviour<CharacterModel>.Instance.GetChrByID(shopData.ChrID);
        WorkData workData = SingletonMonoBehaviour<SchoolModel>.Instance.GetWorkData(chr.ID);
        DispatchInfo dispatchInfo = SingletonMonoBehaviour<CharacterModel>.Instance.GetDispatchInfo(26);
        // Integer division, so a knowledge level of 60 gives a school level of 2. That value feeds
        // the price multiplier in SellGoodsItem.
        int schoolLevel = chr.GetKnowledgeLevel(dispatchInfo.RequiredKnowledge) / 25;

        float rate = GetConsumeRate(shopData.Type);
        // For example, a pedestrian volume of 40 at a rate of 0.5 gives 20, so between 1 and 20
        // customers are rolled. A volume that rounds down to 0 still gives one customer.
        Int32 pedestrianVolume = (Int32)(regionData.PedestrianVolume * rate);
        Int32 makeCount = UnityEngine.Random.Range(1, pedestrianVolume + 1);

        // Pooled tallies keyed by item info ID, holding units sold and income. They are recycled
        // after the records are written.
        var itemNameMap = DictionaryPool<string, int>.Get();
        var shopIncomeMap = DictionaryPool<string, int>.Get();
        for (int i = 0; i < makeCount; i++)
        {
            // The wallet table is indexed by the region's consumption level. A level beyond the
            // table's count makes every customer leave without buying.
            if (SingletonMonoBehaviour<CommonRegionModel>.Instance.mGameData.ConsumptionWalletWeightMap.Count > regionData.Consumptionlevel)
            {
                Dictionary<Int32, Single> walletWeightMap = SingletonMonoBehaviour<CommonRegionModel>.Instance.mGameData.ConsumptionWalletWeightMap[regionData.Consumptionlevel];
                // The wallet is the most this customer can pay for one item.
                Int32 wallet = walletWeightMap.GetRandomByWeight();
                Int32 itemID = -1;
                // A 30% chance that the customer buys the priciest affordable item. Otherwise the
                // customer picks at random among affordable items.
                if (UnityEngine.Random.value < 0.3f)
                {
                    // 购买价格最高的物品
                    Int32 maxValue = 0;
                    for (Int32 i2 = shopData.GoodsList.Count - 1; i2 >= 0; i2--)
                    {
                        Int32 goodsItemID = shopData.GoodsList[i2];
                        ItemData goodsItem = SingletonMonoBehaviour<ItemModel>.Instance.GetItemDataByID(goodsItemID);
                        if (goodsItem != null)
                        {
                            Int32 itemValue = goodsItem.GetProperty(ItemProperty.Value);
                            // The list is scanned from the end and the comparison is strict, so on
                            // a price tie the item later in the list wins.
                            if (itemValue <= wallet && itemValue > maxValue)
                            {
                                maxValue = itemValue;
                                itemID = goodsItemID;
                            }
                        }
                        else
                        {
                            // Stale IDs are pruned during the scan. The backward loop keeps
                            // RemoveAt from skipping entries.
                            shopData.GoodsList.RemoveAt(i2);
                        }
                    }
                }
                else
                {
                    // 随机购买物品
                    using (ListPool<int>.Block(out var priceInWallet))
                    {
                        for (Int32 i2 = shopData.GoodsList.Count - 1; i2 >= 0; i2--)
                        {
                            Int32 itemID2 = shopData.GoodsList[i2];
                            ItemData itemData = SingletonMonoBehaviour<ItemModel>.Instance.GetItemDataByID(itemID2);
                            if (itemData != null)
                            {
                                Int32 itemValue = itemData.GetProperty(ItemProperty.Value);
                                if (itemValue <= wallet)
                                {
                                    priceInWallet.Add(itemID2);
                                }
                            }
                            else
                            {
                                shopData.GoodsList.RemoveAt(i2);
                            }
                        }

                        if (priceInWallet.Count > 0)
                        {
                            itemID = priceInWallet.GetRandomValue();
                        }
                    }
                }

                // An itemID of -1 means nothing fit the wallet, so this customer buys nothing.
                if (itemID != -1)
                {
                    ItemData item = SingletonMonoBehaviour<ItemModel>.Instance.GetItemDataByID(itemID);
                    // The info ID is read before the sale, because selling the last unit deletes
                    // the item.
                    String itemInfoID = item.InfoID;
                    // Each customer buys exactly one unit, and each sale gives the keeper work
                    // experience.
                    Int32 income = SellGoodsItem(buildingID, itemID, 1, schoolLevel);
                    chr.UpdateSchoolKnowledgeExpByWork(workData.Dispatch, 1.0f, 1f);

                    if (!itemNameMap.ContainsKey(itemInfoID))
                    {
                        itemNameMap[itemInfoID] = 0;
                    }
                    itemNameMap[itemInfoID] += 1;

                    if (!shopIncomeMap.ContainsKey(itemInfoID))
                    {
                        shopIncomeMap[itemInfoID] = 0;
                    }
                    shopIncomeMap[itemInfoID] += income;
                }
            }
        }

        // Writes one building record per item kind, such as three of one item with their combined
        // income, in place of a record per customer.
        foreach (var item in itemNameMap)
        {
            if (SingletonMonoBehaviour<ItemModel>.Instance.TryGetItemInfo(item.Key, out ItemInfo itemInfo))
            {
                var income = shopIncomeMap[item.Key];
                String amountText = itemInfo.GetFullName(item.Value);
                String text = Singleton<LocalizationManager>.Instance.FormatTextID(ConstText.SellText, new System.Object[] { amountText, income });
                SingletonMonoBehaviour<BuildingModel>.Instance.AddRecord(buildingID, text);
            }
        }
        DictionaryPool<string, int>.Recycle(itemNameMap);
        DictionaryPool<string, int>.Recycle(shopIncomeMap);

        EventDispatcher.Broadcast<Int32>("SchoolShop.UpdateGoodsList", buildingID);
    }

    /// <summary>
    /// Draws a rate between the type's min and max. A type missing from both maps gives a rate of
    /// 0, which brings the customer count down to one.
    /// </summary>
    public Single GetConsumeRate(Int32 shopType)
    {
        this.mGameData.ConsumeRateMinMap.TryGetValue(shopType, out Single min);
        this.mGameData.ConsumeRateMaxMap.TryGetValue(shopType, out Single max);
        return UnityEngine.Random.Range(min, max);
    }

    #region Mod

    void IModel.SaveMod(ulong modID)
    {
    }

    int IModel.GetModFileCount(ModInfo modInfo)
    {
        return 0;
    }

    void IModel.LoadModGameData(ModInfo modInfo)
    {
    }

    #endregion
}
