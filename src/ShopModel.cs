/*
 * Keeps shop configuration, per-save shop state and the traveling merchant, and drives stock
 * refreshes from game-time events. ShopInfoMap holds shop configs keyed by entity info ID.
 * Base-game data fills it first, and mods add entries that no other source has claimed. After user
 * data loads, AfterLoadUserData matches saved ShopData, keyed by entity instance ID, against the
 * current map entities. Each quarter, UpdateQuarter flags shops that are due for restock.
 * RefreshGoodsList then rebuilds a shop's goods from its template, its fixed list and any custom
 * items. Editor helpers create, copy and save shop configs and import templates from Excel.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using Custom.Distribution;
using ExcelDataReader;
using UnityEngine;

// 商店配置数据
public class ShopModel : ModelBase<ShopModel>, IModel
{
    private ILogService mLogService;
    /// <summary>
    /// 商店玩家存档数据
    /// </summary>
    public ShopUserData mUserData;

    /// <summary>
    /// 商店游戏数据
    /// </summary>
    public ShopGameData mGameData;

    /// <summary>
    /// 商店数据字典
    /// </summary>
    public Dictionary<string, ShopInfo> ShopInfoMap;
    
    /// <summary>
    /// Must run before LoadGameData and LoadModGameData, because it creates the map they fill.
    /// mName "Shop" is also the data key used for every load and save here.
    /// </summary>
    void IModel.InitModel(ILogService logService)
    {
        mLogService = logService;
        mName = "Shop";
        ShopInfoMap = new Dictionary<string, ShopInfo>();
        EventDispatcher.AddListener<ulong>($"UnloadModGameData", UnloadModGameData);
        EventDispatcher.AddListener($"Time.UpdateQuarter", UpdateQuarter); 
        EventDispatcher.AddListener($"Time.LateUpdateQuarter", LateUpdateQuarter); 
    }

    void IModel.LoadGameData()
    {
        // On failure ShopInfoMap is left as it was, and only the error is logged.
        if (!GlobalManager.Instance.TryGetGameData<ShopGameData>(GameDataType.Shop, out mGameData))
        {
            mLogService.LogError($"{mName}Model 游戏数据加载失败"); 
        }
        else
        {
            foreach (var kv in mGameData.ShopInfoMap)
            {
                // Copies entries into the model's own map, so later mod additions and editor edits
                // go there and not into mGameData.ShopInfoMap until SaveByEditor rebuilds it.
                ShopInfoMap[kv.Key] = kv.Value;
            }
        }
    }
    
    void IModel.LoadInfo()
    {
        
    }

    void IModel.AfterLoadGameData()
    {
    }
    
    /// <summary>
    /// Adds only entries whose ModID equals this mod's ID and whose key is not present yet, so the
    /// first source to claim an entity info ID wins and base-game shops can't be replaced. Missing
    /// data or a null map adds nothing.
    /// </summary>
    public void LoadModGameData(ModInfo modInfo)
    {
        var (dataType, modID) = ModManager.GetDataTypeAndModID(modInfo);
        var modGameData = DataManager.Instance.Load<ShopModGameData>(mName, dataType, null, modID);
        if (modGameData != null && modGameData.ShopInfoMap != null)
        {
            foreach (var kv in modGameData.ShopInfoMap)
            {
                if (kv.Value.ModID == modID)
                {
                    if (!ShopInfoMap.ContainsKey(kv.Key))
                    {
                        ShopInfoMap.Add(kv.Key, kv.Value);
                    }
                }
            }
        }
    }

    private void UnloadModGameData(ulong modID)
    {
        // Keys are gathered first and removed in a second pass, because removing from a Dictionary
        // while enumerating it throws.
        using (ListPool<string>.Block(out var removeList))
        {
            foreach (var kv in ShopInfoMap)
            {
                var shopInfo = kv.Value;
                // Base-game entries (ModID 0) are never removed, and an argument of 0 means all
                // mods. With entries of ModID 0, 5 and 7, unloading 5 removes only the 5 entry,
                // while unloading 0 removes both 5 and 7.
                if (shopInfo.ModID > 0 && (modID == 0 || modID == shopInfo.ModID))
                {
                    removeList.Add(kv.Key);
                }
            }

            for (int i = 0; i < removeList.Count; i++)
            {
                var key = removeList[i];
                ShopInfoMap.Remove(key);
            }
        }
    }

    /// <summary>
    /// Both a null path (no save to read) and a failed load give an empty ShopDataMap.
    /// CustomShopItemMap stays null until AddCustomShopItem creates it.
    /// </summary>
    void IModel.LoadUserData(string path, List<ulong> srcModList, List<ulong> newModList)
    {
        if (path != null)
        {
            mUserData = DataManager.Instance.Load<ShopUserData>(mName, DataType.User, path);
            if (mUserData == null)
            {
                mUserData = new ShopUserData()
                {
                    ShopDataMap = new Dictionary<string, ShopData>(),
                };
            }
        }
        else
        {
            mUserData = new ShopUserData()
            {
                ShopDataMap = new Dictionary<string, ShopData>(),
            };
        }
    }

    void IModel.UnloadUserData()
    {
        // Other members read mUserData without null checks, so they depend on LoadUserData having
        // run first.
        mUserData = null;
    }

    /// <summary>
    /// Needs MapEntityModel's user data to be loaded already, because it reconciles saved shops
    /// against the current entity instances.
    /// </summary>
    void IModel.AfterLoadUserData()
    {
        // 0 marks an unscheduled merchant. Example: at quarter 1000 the first visit is set to 1000
        // + 192 = 1192, two 96-quarter days later.
        if (mUserData.NextTravelShop == 0)
        {
            mUserData.NextTravelShop = TimeModel.Instance.TotalQuarters + 96 * 2;
        }
        
        // Used as a set. Every saved shop starts marked for removal, and each entity that still
        // has a shop config clears its mark.
        using (DictionaryPool<string, bool>.Block(out var removeList))
        {
            // 清除不存在实体对应的商店数据
            foreach (var kv in mUserData.ShopDataMap)
            {
                removeList[kv.Key] = true;
            }
            
            foreach (var kv in MapEntityModel.Instance.mUserData.mEntityDataDict)
            {
                var entityID = kv.Key;
                var entityData = kv.Value;
                        
                if (ShopInfoMap.ContainsKey(entityData.InfoID))
                {
                    removeList.Remove(entityID);
                    var shopInfo = GetShopInfo(entityData.InfoID);
                    // Returns the existing record or creates one. InfoID and ID are then
                    // reassigned, so a saved record follows the entity's current info ID.
                    var shopData = AddShopData(entityData, shopInfo);
                    shopData.InfoID = entityData.InfoID;
                    shopData.ID = entityData.ID;
                }
            }

            // Iterates the separate key set, so RemoveShopData can change ShopDataMap safely
            // during this loop.
            foreach (var kv in removeList)
            {
                RemoveShopData(kv.Key);
            }
        }
    }

    void IModel.SaveGame(string path)
    {
        DataManager.Instance.Save(mName, mUserData, DataType.User, path);
    }


    /// <summary>
    /// Null or empty IDs are ignored. The map and the per-entity list are created lazily, and
    /// repeated items are simply appended. Stored items become goods on the next RefreshGoodsList,
    /// or through UpdateCustomShopItems while their Dirty flag is set.
    /// </summary>
    public void AddCustomShopItem(string entityID, ShopData shopData, ShopItem shopItem)
    {
        if (string.IsNullOrEmpty(entityID))
        {
            return;
        }
        
        if (mUserData.CustomShopItemMap == null)
        {
            mUserData.CustomShopItemMap = new Dictionary<string, List<ShopItem>>();
        }

        if (!mUserData.CustomShopItemMap.TryGetValue(entityID, out var items))
        {
            items = new List<ShopItem>();
            mUserData.CustomShopItemMap[entityID] = items;
        }
        
        items.Add(shopItem);
    }
    
    /// <summary>
    /// Returns false when no custom map exists yet or the ID is empty. An ID with no entry also
    /// gives false.
    /// </summary>
    public bool TryGetCustomShopItems(string entityID, out List<ShopItem> items)
    {
        items = null;
        
        if (mUserData.CustomShopItemMap == null)
        {
            return false;
        }

        if (string.IsNullOrEmpty(entityID))
        {
            return false;
        }
        
        return mUserData.CustomShopItemMap.TryGetValue(entityID, out items);
    }
    
    
    // 添加商店
    public ShopData AddShopData(MapEntityData entityData, ShopInfo shopInfo)
    {
        // Keyed by entity instance ID, so entities sharing one shop config each get their own
        // stock and money. An existing record is returned untouched.
        if (!mUserData.ShopDataMap.TryGetValue(entityData.ID, out var shopData))
        {
            shopData = CreateShopData(shopInfo, entityData.InfoID, entityData.ID);
            mUserData.ShopDataMap[entityData.ID] = shopData;
            shopData.RefreshGoods = true;// 新商店立刻刷新
        }

        return shopData;
    }
    
    /// <summary>
    /// A new shop starts with full money and an empty goods list, and is first due one interval
    /// from now. Example: MaxMoney 500 and RefreshInterval 96 at quarter 1000 give money 500 and
    /// next refresh 1096.
    /// </summary>
    private ShopData CreateShopData(ShopInfo shopInfo, string entityInfoID, string entityID)
    {
        var shopData = new ShopData()
        {
            ID = entityID,
            InfoID = entityInfoID,
            CurrentMoney = shopInfo.MaxMoney,
            NextRefreshTime = TimeModel.Instance.TotalQuarters + shopInfo.RefreshInterval,
            GoodsList = new List<int>()
        };
        return shopData;
    }

    // 移除商店
    public void RemoveShopData(string entityID)
    {
        // Empty IDs and unknown entities are ignored.
        if (string.IsNullOrEmpty(entityID))
        {
            return;
        }
        
        if (mUserData.ShopDataMap.TryGetValue(entityID, out var shopData))
        {
            // 先删除其中物品
            foreach (var itemID in shopData.GoodsList)
            {
                // Goods hold item IDs owned by ItemModel, so those items are deleted before the
                // shop record is dropped.
                ItemModel.Instance.DeleteItem(itemID, ItemStorageType.None);
            }

            mUserData.ShopDataMap.Remove(entityID);
        }
    }
    
    // 获取商店基本信息
    public ShopInfo GetShopInfo(string entityInfoID)
    {
        // Returns null for an empty ID or an ID with no shop config.
        if (string.IsNullOrEmpty(entityInfoID))
        {
            return null;
        }
        
        ShopInfoMap.TryGetValue(entityInfoID, out var result);
        return result;
    }

    // 获取商店信息
    public ShopData GetShopData(string entityID)
    {
        // Returns null for an empty ID or an entity with no saved shop.
        if (string.IsNullOrEmpty(entityID))
        {
            return null;
        }
        
        mUserData.ShopDataMap.TryGetValue(entityID, out var result);
        return result;
    }

    /// <summary>
    /// Only schedules restocks: it sets RefreshGoods and moves the due time, while the goods
    /// themselves are rebuilt elsewhere. It assumes every saved shop has a config, which
    /// AfterLoadUserData establishes.
    /// </summary>
    private void UpdateQuarter()
    {
        var timeModel = TimeModel.Instance;
        // 每刻刷新商店
        foreach (var kv in mUserData.ShopDataMap)
        {
            var shopData = kv.Value;
            var shopInfo = GetShopInfo(shopData.InfoID); 
            
            // 无刷新时间的商店
            if (shopInfo.RefreshInterval <= 0)
            {
                continue;
            }
            
            if (timeModel.TotalQuarters < shopData.NextRefreshTime)
            {
                continue;
            }
            
            // The next time is counted from now, not from the old due time, so missed refreshes
            // don't pile up. With interval 96 and due time 1096, a check at 1100 sets 1196.
            shopData.NextRefreshTime = timeModel.TotalQuarters + shopInfo.RefreshInterval;
            shopData.RefreshGoods = true;
            // Only the shop whose InfoID is "wanhongbao" also posts localized text 1176, both as
            // float text and as a rumor record.
            if (shopData.InfoID == "wanhongbao")
            {
                RecordModel.Instance.AddFloatText(LocalizationManager.Instance.FormatTextID("1176"));
                RecordModel.Instance.AddRecord(RecordType.Rumor, LocalizationManager.Instance.FormatTextID("1176"));
            }
        }
    }

    // 商人到来
    private void LateUpdateQuarter()
    {
        var timeModel = TimeModel.Instance;
        // While game time is stopped, the merchant neither arrives nor leaves.
        if (timeModel.TimeStop != 0)
        {
            return;
        }
            
        // Two-state cycle: while the merchant is visiting, only departure is checked; otherwise
        // only arrival is.
        if (mUserData.TravelShopVisited)
        {
            // 过一天后，离开
            if (timeModel.TotalQuarters >= mUserData.TravelShopLeaveTime)
            {
                mUserData.TravelShopVisited = false;
                // The interval is in days, converted at 96 quarters per day. A value of 5 at
                // quarter 2000 schedules the next visit at 2480.
                mUserData.NextTravelShop = timeModel.TotalQuarters + mGameData.TravelShopIntervalDays.GetValue() * 96;
                // 清理物品
                if (mUserData.TravelShopData != null)
                {
                    foreach (var itemID in mUserData.TravelShopData.GoodsList)
                    {
                        // Recycled rather than deleted, unlike the goods handled in
                        // RemoveShopData.
                        ItemModel.Instance.RecycleShopItem(itemID);
                    }
                    // Cleared so the next visit builds fresh stock in TradeWithTravelingMerchant.
                    mUserData.TravelShopData = null;
                }
                
                var leaveTip = LocalizationManager.Instance.GetText("758");
                RecordModel.Instance.AddFloatText(leaveTip);
                RecordModel.Instance.AddRecord(RecordType.School, leaveTip);
                
                // Tip 23 is the same ID that arrival sets and offers as guide 23.
                TipsModel.Instance.RemoveTip(23);
            }
            // Returning here means the merchant can't depart and arrive again in the same quarter.
            return;
        }

        // 商队来访
        if (timeModel.TotalQuarters >= mUserData.NextTravelShop)
        {
            mUserData.TravelShopVisited = true;
            // The visit lasts 96 quarters, which the departure branch treats as one day.
            mUserData.TravelShopLeaveTime = timeModel.TotalQuarters + 96;
            // When guide 23 is shown, the plain text notice is skipped. The tip is set either way.
            if (!GuideModel.Instance.TryGuide(23))
            {
                var comeTip = LocalizationManager.Instance.GetText("757");
                RecordModel.Instance.AddFloatText(comeTip);
                RecordModel.Instance.AddRecord(RecordType.School, comeTip);
            }
            TipsModel.Instance.SetTip(23);
        }
    }

    public void TradeWithTravelingMerchant()
    {
        // Stock is built lazily on the first trade of a visit and reused until departure clears
        // it.
        if (mUserData.TravelShopData == null)
        {
            string infoID;
            var level = SchoolModel.Instance.GetSchoolLevel();
            // School level indexes TravelShopIDs and is clamped to the last entry. With 3 IDs,
            // level 1 uses index 1 and level 5 uses index 2.
            if (level < mGameData.TravelShopIDs.Count)
            {
                infoID = mGameData.TravelShopIDs[level];
            }
            else
            {
                infoID = mGameData.TravelShopIDs[mGameData.TravelShopIDs.Count - 1];
            }
            var shopInfo = GetShopInfo(infoID);
            // The null entity ID makes TryGetCustomShopItems return false, so the merchant never
            // gets custom items.
            mUserData.TravelShopData = CreateShopData(shopInfo, infoID, null);
            RefreshGoodsList(mUserData.TravelShopData, shopInfo);
        }
        
        UIManager.Instance.OpenUnique(PanelEnum.Trade, mUserData.TravelShopData, InventoryType.Vault); 
    }
    
    /// <summary>
    /// Rebuilds stock from scratch. Old goods are recycled and money is reset to MaxMoney. Goods
    /// are then added in order: template items, the shop's fixed GoodsList, then custom items.
    /// </summary>
    public void RefreshGoodsList(ShopData shopData, ShopInfo shopInfo)
    {
        // 原货物放入缓冲池
        foreach (var itemID in shopData.GoodsList)
        {
            ItemModel.Instance.RecycleShopItem(itemID);
        }
        shopData.GoodsList.Clear();

        shopData.CurrentMoney = shopInfo.MaxMoney;
        
        if (shopInfo.UseTemplate)
        {
            // 模板随机
            var shopTemplate = mGameData.ShopTemplateList[shopInfo.Type];
            using (ListPool<ShopItem>.Block(out var items))
            {
                if (shopTemplate.GoodsList != null)
                {
                    foreach (var shopItem in shopTemplate.GoodsList)
                    {
                        // Constant items are always stocked and don't count toward MaxGoodCount.
                        if (shopItem.Constant)
                        {
                            shopData.CreateNewGoods(shopItem);
                        }
                        else
                        {
                            items.Add(shopItem);
                        }
                    }

                    items.RandomSort();

                    // Only successful CreateNewGoods calls use up the quota. With MaxGoodCount 3
                    // and shuffled items where the second fails, items 1, 3 and 4 are stocked and
                    // the loop stops.
                    int count = 0;
                    foreach (var shopItem in items)
                    {
                        if (!shopData.CreateNewGoods(shopItem)) continue;
                        count++;
                        if (count >= shopTemplate.MaxGoodCount)
                        {
                            break;
                        }
                    }
                }
            }
        }

        if (shopInfo.GoodsList != null)
        {
            foreach (var shopItem in shopInfo.GoodsList)
            {
                shopData.CreateNewGoods(shopItem);
            }
        }

        // 刷新自定义物品
        if (TryGetCustomShopItems(shopData.ID, out var items2))
        {
            foreach (var shopItem in items2)
            {
                // Clearing Dirty keeps UpdateCustomShopItems from adding the same item again.
                shopItem.Dirty = false;
                shopData.CreateNewGoods(shopItem);
            }
        }
    }


    // 刷新商店物品列表(针对自定义商店)
    public void UpdateCustomShopItems(ShopData shopData)
    {
        // Adds only custom items still flagged Dirty, without a full restock, then drops goods
        // whose item IDs ItemModel reports as invalid.
        if (TryGetCustomShopItems(shopData.ID, out var items))
        {
            foreach (var shopItem in items)
            {
                if (shopItem.Dirty)
                {
                    shopItem.Dirty = false;
                    shopData.CreateNewGoods(shopItem);
                }
            }
        }

        shopData.GoodsList.RemoveAll(ItemModel.Instance.IsItemInvalid);
    }
    

    /// <summary>
    /// Integer division groups contact into 25-point bands. Bands 0 to 4 (contact below 125) give
    /// 0.05, and each band above adds 0.01875. Example: 150 is band 6, giving 2 * 0.01875 + 0.05 =
    /// 0.0875.
    /// </summary>
    public float CalcContactFactor(int contactLevel)
    {
        contactLevel /= 25;
        float factor;
        if (contactLevel <= 4)
        {
            factor = 0.05f;
        }
        else
        {
            factor = ((contactLevel - 4) * 0.01875f) + 0.05f;
        }

        return factor;
    }

    public int CalcSellPrice(ShopInfo shopInfo, ItemData itemData, int subType, float ContactFactor)
    {
        float ratio;
        // Looks up the shop's own purchase ratio for the subtype first, then falls back to the
        // shop type's template. If neither has it, ratio stays 0.
        if (shopInfo.PurchasePriceRatioMap == null || !shopInfo.PurchasePriceRatioMap.TryGetValue(subType, out ratio))
        {
            var shopTemplate = mGameData.ShopTemplateList[shopInfo.Type];
            shopTemplate.PurchasePriceRatioMap.TryGetValue(subType, out ratio);
        }

        // The contact bonus applies only to subtypes with a positive ratio, so a subtype with
        // ratio 0 gets no bonus.
        if (ratio > 0)
        {
            ratio += ContactFactor;
        }

        // Truncates toward zero. Value 100 with ratio 0.3 + 0.0875 gives 38.
        var price = (int)(itemData.GetProperty(ItemProperty.Value) * ratio);
        // Zero results become 1, so the price is never 0. This covers a missing ratio as well.
        if (price == 0)
        {
            price = 1;
        }

        return price;
    }

    public int CalcBuyPrice(ShopInfo shopInfo, ItemData itemData, float ContactFactor)
    {
        // Markup is 1.6 for shop type 6 and 1.4 otherwise, less the contact factor. Value 100 with
        // factor 0.0875 gives (int)131.25 = 131. There is no minimum price.
        var ratio = shopInfo.Type == 6 ? 1.6f : 1.4f; // 出售
        var factor = ratio - ContactFactor;
        var price = (int)(itemData.GetProperty(ItemProperty.Value) * factor);
        return price;
    }
    // 保存
    public void SaveByEditor(ulong modID)
    {
        // The base game writes into mGameData and saves it globally. A mod writes a separate
        // ShopModGameData under its own ID. Both paths keep only entries of this modID whose
        // entity info still exists.
        var dataType = ModManager.GetDataTypeByModID(modID);
        if (dataType == DataType.Game)
        {
            // Cleared first so shops deleted in the editor don't survive the save.
            mGameData.ShopInfoMap.Clear();
            foreach (var kv in ShopInfoMap)
            {
                if (modID != kv.Value.ModID)
                {
                    continue;
                }
                // 需判断关联实体是否存在，不存在从编辑器保存时丢弃
                var key = kv.Key;
                if (MapEntityModel.Instance.GetEntityInfo(key) == null)
                {
                    continue;
                }
                mGameData.ShopInfoMap[key] = kv.Value;
            }
            GlobalManager.Instance.SaveGameData(GameDataType.Shop);
        }
        else
        {
            var modGameData = new ShopModGameData()
            {
                ShopInfoMap = new Dictionary<string, ShopInfo>()
            };
            foreach (var kv in ShopInfoMap)
            {
                if (modID != kv.Value.ModID)
                {
                    continue;
                }
                // 需判断关联实体是否存在，不存在从编辑器保存时丢弃
                var key = kv.Key;
                if (MapEntityModel.Instance.GetEntityInfo(key) == null)
                {
                    continue;
                }
                modGameData.ShopInfoMap[key] = kv.Value;
            }
            DataManager.Instance.Save(mName, modGameData, dataType, null, modID);
        }
    }

    public ShopInfo CreateShop(string entityInfoID, ulong modID)
    {
        // Only Character entities may own a shop, and an entity info ID can hold at most one
        // config. Either violation shows a prompt and returns null.
        var entityInfo = MapEntityModel.Instance.GetEntityInfo(entityInfoID);
        // 只允许角色配置商店
        if (entityInfo.Type != MapEntityType.Character)
        {
            UIManager.Instance.OpenUnique(PanelEnum.Prompt, new PromptData()
            {
                Content = "非角色实体不能关联商店",
                Buttons = PromptButton.Yes,
                YesText = LocalizationManager.Instance.GetText(ConstText.Confirm),
            });
            return null;
        }

        // 已经配置过就不能再配置了
        if (!ShopInfoMap.ContainsKey(entityInfoID))
        {
            // New shops start with no goods, zero money, no buying from the player and a
            // 96-quarter refresh interval.
            var shopInfo = new ShopInfo()
            {
                ModID = modID,
                GoodsList = new List<ShopItem>(),
                MaxMoney = 0,
                PurchasePlayerItem = false,
                RefreshInterval = 96,
            };
            ShopInfoMap[entityInfoID] = shopInfo;
            return shopInfo;
        }
        
        UIManager.Instance.OpenUnique(PanelEnum.Prompt, new PromptData()
        {
            Content = "此角色已经关联商店",
            Buttons = PromptButton.Yes,
            YesText = LocalizationManager.Instance.GetText(ConstText.Confirm),
        });
        return null;
    }

    public ShopInfo CopyShop(string entityInfoID, ShopInfo srcShopInfo, ulong modID)
    {
        var entityInfo = MapEntityModel.Instance.GetEntityInfo(entityInfoID);
        // 只允许角色配置商店
        if (entityInfo.Type != MapEntityType.Character)
        {
            UIManager.Instance.OpenUnique(PanelEnum.Prompt, new PromptData()
            {
                Content = "非角色实体不能关联商店",
                Buttons = PromptButton.Yes,
                YesText = LocalizationManager.Instance.GetText(ConstText.Confirm),
            });
            return null;
        }

        // 已经配置过就不能再配置了
        if (!ShopInfoMap.ContainsKey(entityInfoID))
        {
            // ModID is set on the clone, so the copy saves under the target mod and not the
            // source's.
            var shopInfo = Extension.CloneObject(srcShopInfo);
            shopInfo.ModID = modID;
            ShopInfoMap[entityInfoID] = shopInfo;
            return shopInfo;
        }
        
        UIManager.Instance.OpenUnique(PanelEnum.Prompt, new PromptData()
        {
            Content = "此角色已经关联商店",
            Buttons = PromptButton.Yes,
            YesText = LocalizationManager.Instance.GetText(ConstText.Confirm),
        });
        return null;
    }

    public void Validate()
    {
        // Removes template goods whose item info can't be found. It walks backward so RemoveAt
        // doesn't skip the next element.
        foreach (var shopTemplate in mGameData.ShopTemplateList)
        {
            if (shopTemplate.GoodsList == null)
            {
                continue;
            }
            for (int i = shopTemplate.GoodsList.Count - 1; i >= 0; i--)
            {
                if (!ItemModel.Instance.TryGetItemInfo(shopTemplate.GoodsList[i].InfoID, out var _))
                {
                    UnityEngine.Debug.Log($"ShopModel-找不到ItemInfoID：{shopTemplate.GoodsList[i].InfoID}，删除该商店物品。"); 
                    shopTemplate.GoodsList.RemoveAt(i);
                }
            }
            
            // An emptied list becomes null, which RefreshGoodsList's template branch treats as
            // nothing to stock.
            if (shopTemplate.GoodsList.Count == 0)
            {
                shopTemplate.GoodsList = null;
            }
        }
    }

    public bool LoadExcelData()
    {
        var path = WindowsUtil.OpenFilePanel("打开Excel文件", Application.persistentDataPath, "*.xlsx;*.xls", "Excel文件");
        // Returns false only when the dialog yields an empty path. A file without the template
        // sheet still returns true and leaves templates unchanged.
        if (path.Length > 0)
        {
            using (var stream = new System.IO.FileStream(path, System.IO.FileMode.Open, System.IO.FileAccess.Read, System.IO.FileShare.ReadWrite))
            {
                using (var reader = ExcelReaderFactory.CreateReader(stream))
                {
                    do
                    {
                        if (reader.Name.Equals("!商店模板"))
                        {
                            // Cleared only once the template sheet is found, so templates are
                            // replaced and never merged.
                            mGameData.ShopTemplateList.Clear();
                            reader.Read(); // 跳转到第一行
                            using (DictionaryPool<int, ShopTemplate>.Block(out var shopTemplates))
                            {

                                // Each row can carry a template header in columns 0 to 2 and,
                                // independently, an item in columns 6 to 12, so one row may hold
                                // both.
                                while (reader.Read()) //  逐行读取
                                {
                                    if (int.TryParse(reader.GetValue(0)?.ToString(), out var type))
                                    {
                                        // Several header rows for the same type are merged, and
                                        // the last one's MaxGoodCount wins.
                                        var maxGoodCount = (int) reader.GetDouble(2);
                                        if (!shopTemplates.TryGetValue(type, out var shopTemplate))
                                        {
                                            shopTemplate = new ShopTemplate()
                                            {
                                                GoodsList = new List<ShopItem>(),
                                                PurchasePriceRatioMap = new Dictionary<int, float>()
                                            };
                                            shopTemplates[type] = shopTemplate;
                                        }

                                        shopTemplate.Type = type;
                                        shopTemplate.MaxGoodCount = maxGoodCount;

                                        var str = reader.GetValue(1)?.ToString();
                                        if (!string.IsNullOrEmpty(str))
                                        {
                                            // Ratios are written as "subType:ratio" pairs joined
                                            // by '|'. "3:0.5|4:0.8" maps subtype 3 to 0.5 and 4 to
                                            // 0.8, and unparsable numbers become 0.
                                            var strs = str.Split('|');
                                            foreach (var item in strs)
                                            {
                                                var strs2 = item.Split(':');
                                                int.TryParse(strs2[0], out var subType);
                                                float.TryParse(strs2[1], out var ratio);
                                                // Dictionary.Add throws if a subType repeats within
                                                // one template.
                                                shopTemplate.PurchasePriceRatioMap.Add(subType, ratio);
                                            }
                                        }
                                    }

                                    if ((int.TryParse(reader.GetValue(6)?.ToString(), out var type2)))
                                    {
                                        var itemID = reader.GetString(7);
                                        var minAmount = (int) reader.GetDouble(8);
                                        var maxAmount = (int) reader.GetDouble(9);
                                        var ratio = (float) reader.GetDouble(10);
                                        var season = (int) reader.GetDouble(11);
                                        var constant = reader.GetBoolean(12);
                                        var shopItem = new ShopItem()
                                        {
                                            Season = season, InfoID = itemID, MaxAmount = maxAmount,
                                            MinAmount = minAmount, Probability = ratio, Constant = constant,
                                            Quality = -1,
                                        };
                                        // An item row can create its template before any header
                                        // row for that type is read.
                                        if (!shopTemplates.TryGetValue(type2, out var shopTemplate))
                                        {
                                            shopTemplate = new ShopTemplate()
                                            {
                                                GoodsList = new List<ShopItem>(),
                                                PurchasePriceRatioMap = new Dictionary<int, float>()
                                            };
                                            shopTemplates[type2] = shopTemplate;
                                        }

                                        shopTemplate.GoodsList.Add(shopItem);
                                    }
                                }


                                // Sorting by Type lines up list positions with the Type index that
                                // RefreshGoodsList and CalcSellPrice use.
                                mGameData.ShopTemplateList.AddRange(shopTemplates.Values);
                                mGameData.ShopTemplateList.Sort((x, y) => x.Type.CompareTo(y.Type));
                            }
                            // Stops after the first matching sheet, so later sheets are never
                            // read.
                            break;
                        }
                    } while (reader.NextResult()); //  跳转到下一个sheet
                }
            }

            return true;
        }

        return false;
    }


    void IModel.SaveMod(ulong modID)
    {
        // Mod saving reuses the editor save path.
        SaveByEditor(modID);
    }

    int IModel.GetModFileCount(ModInfo modInfo)
    {
        return 0;
    }
}
