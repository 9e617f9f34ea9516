/*
 * Keeps the game's item definitions and the item instances of the loaded save in one model.
 * Definitions (ItemInfo) are keyed by string ID and come from a packed base-game file or from one
 * folder per item for mods. Instances (ItemData) are keyed by int ID, and inventories, shops and
 * lists refer to them only by that ID. The calls run in order: InitModel builds the containers and
 * subscribes to events, LoadGameData and LoadInfo read definitions, LoadUserData and then
 * AfterLoadUserData load and repair a save, and SaveGame writes it back. During play, callers
 * report changes through AddPropertyChangedItem and the Notify methods, and GameLateUpdate
 * broadcasts them once per frame. Editor helpers rename or delete info IDs across other models and
 * import definitions from spreadsheets.
 */
using Custom;
using ExcelDataReader;
using LitJson;
using System;
using System.Collections.Generic;
using System.Data;
using System.IO;
using System.Text;
using UnityEngine;
using UnityEngine.Rendering;
using UnityEngine.UI;

/// <summary>
/// 管理物品类型，物品的简要信息
/// </summary>
public class ItemModel : ModelBase<ItemModel>, IModel
{ 
    // 日志服务
    private ILogService mLogService;

    // 游戏数据
    public ItemGameData mGameData;

    // 用户数据
    public ItemUserData mUserData;
    /// <summary>
    /// Every item instance of the loaded save, keyed by instance ID. Inventory lists, shop goods
    /// lists and the lock set hold only these IDs and resolve them through GetItemDataByID or
    /// TryGetValidItemData.
    /// </summary>
    public ItemDataListUserData mItemListUserData;

    private const string ItemListFileName = "ItemList";
    /// <summary>
    /// Folder prefix for per-item definition files. One info is stored at ItemInfoDir + id + "/" +
    /// id, and DeleteItemInfo removes the whole ItemInfoDir + id folder.
    /// </summary>
    private const string ItemInfoDir = "ItemInfo/";
    public const int MaxMoney = 100000000;

    // { "物品",物品详细信息}
    public Dictionary<string, ItemInfo> mItemInfoMap = new Dictionary<string, ItemInfo>();
    
    // {资源类型，包含该资源类型的物品类型}
    private Dictionary<int, List<int>> ResourceItemTypeMap = new Dictionary<int, List<int>>();

    // 商品池
    private Stack<ItemData> ShopItemPool;

    // 材料过滤器池
    private Stack<ItemFilter> ItemFilterPool;

    /// <summary>
    /// Comparers cached by the int value of ItemCompareType, so GetItemComparer builds each
    /// comparer at most once per model.
    /// </summary>
    private Dictionary<int, IComparer<ItemData>> ItemComparerMap;

    // 记录属性发生改变的物品ID,一些UI可能会监听这个属性，以便在属性发生改变的时候进行刷新
    private HashSet<int> PropertyChangedItems = new HashSet<int>();

    // 记录上一帧内容物发生改变的道具
    private HashSet<int> UpdatedVaultItemTypes;
    /// <summary>
    /// Item types changed in any inventory other than the vault, filled by NotifyUIInventoyChanged
    /// and drained once per frame by GameLateUpdate.
    /// </summary>
    private HashSet<int> UpdatedBackpackItemTypes;
    /// <summary>
    /// Resource types reported through NotifyUIResourceChanged. Only positive values get in, and
    /// GameLateUpdate broadcasts and clears them each frame.
    /// </summary>
    private HashSet<int> UpdatedResourceType;

    // 上锁的道具列表
    private HashSet<int> LockedItemSet = new HashSet<int>();

    /// <summary>
    /// Assigned in InitModel and null before it. Being a Predicate&lt;int&gt;, it can be passed
    /// straight to list methods that take a predicate, such as RemoveAll over instance IDs.
    /// </summary>
    public Predicate<int> IsItemInvalid;
    /// <summary>
    /// 初始化
    /// </summary>
    void IModel.InitModel(ILogService logService)
    {
        mLogService = logService;
        // mName serves both as the folder and file name of the save data (Item/Item and
        // Item/ItemList) and as the key used to ask a mod for its item paths.
        mName = "Item";

        // Both sorters are set up here, before any sort call: ItemSorter is used by MoveItem, and
        // ItemInfoSorter by the info list queries.
        ItemSorter.Init();
        ItemInfoSorter.Init();

        // The pools start empty. ShopItemPool is filled by RecycleShopItem and cleared on every
        // user-data load, and ItemFilterPool is filled by RecycleItemFilter.
        ShopItemPool = new Stack<ItemData>();
        ItemFilterPool = new Stack<ItemFilter>();

        // Starts with an empty instance map. LoadUserData replaces it with the loaded or new map,
        // and UnloadUserData sets it to null again.
        mItemListUserData = new ItemDataListUserData()
        {
            ItemDataMap = new Dictionary<int, ItemData>(),
        };

        ItemComparerMap = new Dictionary<int, IComparer<ItemData>>();
        UpdatedVaultItemTypes = new HashSet<int>();
        UpdatedBackpackItemTypes = new HashSet<int>();
        UpdatedResourceType = new HashSet<int>();

        // UnloadModGameData receives a mod ID and drops that mod's definitions. Time.LateUpdate
        // drives GameLateUpdate, which needs a loaded save because it reads the inventories.
        EventDispatcher.AddListener<ulong>("UnloadModGameData", UnloadModGameData);
        EventDispatcher.AddListener("Time.LateUpdate", GameLateUpdate);

        IsItemInvalid = (int id) =>
        {
            // The predicate is true for IDs that are missing or whose info no longer exists.
            return !TryGetValidItemData(id, out var itemData);
        };
    }

    void IModel.LoadGameData() 
    {
        // Quality tables, random properties, treasure and dig tables all come from this object. On
        // failure only an error is logged, and every later method that reads mGameData depends on
        // it having loaded.
        if (!SingletonMonoBehaviour<GlobalManager>.Instance.TryGetGameData<ItemGameData>(GameDataType.Item, out mGameData))
        {
            mLogService.LogError(mName + "Model 游戏数据加载失败");
        }
    }
    void IModel.LoadInfo()
    {
        // Base-game definitions are read in one step from the packed file. Mod definitions are
        // added later, one item at a time, by LoadModGameData.
        LoadAllInfoFromApplicationPath();
    }
    void IModel.AfterLoadGameData()
		{
		}

    /// <summary>
    /// 压缩数据
    /// </summary>
    public override void PackGameData()
    {
        //将数据转成json文件，以便手动剔除不要的数据
        BuildPackData<ItemInfo> buildPackData = new BuildPackData<ItemInfo>
        {
            DataMap = mItemInfoMap,
            TextMap = new Dictionary<string, LanguageData>(),
        };
        // Each info's localized text is copied into TextMap under the same key as its definition.
        // LoadAllInfoFromApplicationPath reads the pack back in exactly this layout.
        foreach (var kv in mItemInfoMap)
        {
            buildPackData.TextMap.Add(kv.Key, kv.Value.GetLanguageData());
        }
        // The whole pack, definitions plus text, is written to the ItemInfo directory that
        // GlobalManager gives for packed game data.
        JsonMapper.ToJson(SingletonMonoBehaviour<GlobalManager>.Instance.GetPackGameDataDir("ItemInfo"), buildPackData, true, false, null);
    }

    void IModel.LoadModGameData(Custom.Distribution.ModInfo modInfo)
    {
        // The mod info decides both where files are read from and which ModID a loaded info must
        // carry. LoadItemInfo returns null for any info whose ModID differs from modID.
        var tuple = Custom.Distribution.ModManager.GetDataTypeAndModID(modInfo);
        DataType dataType = tuple.Item1;
        ulong modID = tuple.Item2;

        // Each path returned for this model is passed to LoadItemInfo as an info ID, which is then
        // read from ItemInfo/<id>/<id>.
        List<string> list = modInfo.GetModPaths(this.mName);
        for (int i = 0; i < list.Count; i++)
        {
            var dirName = list[i];
            LoadItemInfo(dirName, dataType, modID);
        }

    }

    int IModel.GetModFileCount(Custom.Distribution.ModInfo modInfo)
    {
        var tuple = Custom.Distribution.ModManager.GetDataTypeAndModID(modInfo);
        DataType dataType = tuple.Item1;
        ulong modID = tuple.Item2;
      
        List<string> list = modInfo.GetModPaths(this.mName);
        // The list returned for the mod paths is cleared and refilled from the directory scan, so
        // the count reflects directories actually on disk.
        list.Clear();
        Singleton<DataManager>.Instance.GetAllDirName(ref list, "ItemInfo/", dataType, -1, modID);

        // Each item info has its own folder, so the number of folders found is the number of the
        // mod's item definitions on disk.
        return list.Count;
    }

    private void UnloadModGameData(ulong modID)
    {
        // Matches are gathered into a pooled list first, because entries cannot be removed from
        // mItemInfoMap while a foreach is walking it.
        using (ListPool<ItemInfo>.Block(out var list))
        {
            foreach (var kv in mItemInfoMap)
            {
                var itemInfo = kv.Value;
                // A modID of 0 unloads every mod's items. Base-game items with ModID 0 are never
                // removed.
                if (itemInfo.ModID > 0 && (modID == 0 || itemInfo.ModID == modID))
                {
                    list.Add(itemInfo);
                }
            }
            for (int i = 0; i < list.Count; i++)
            {
                var itemInfo = list[i];
                // Removal uses the info's own ID, which is the key LoadItemInfo and AddItemInfo
                // store it under.
                mItemInfoMap.Remove(itemInfo.ID);
            }
        }
    }

    /// <summary>
    /// 加载用户数据
    /// </summary>
    void IModel.LoadUserData(string path, List<ulong> srcModList, List<ulong> newModList)
    {
        // A non-null path loads an existing save and a null path starts a new one. Both branches
        // leave mUserData and mItemListUserData non-null unless a load fails and the method
        // returns early.
        if (path != null)
        {
            //读取存档
            mUserData = Singleton<DataManager>.Instance.Load<ItemUserData>(this.mName + "/" + this.mName, DataType.User, path, 0, false);
            // A save file that fails to load marks verification as failed and returns early,
            // leaving the model only partly loaded.
            if (mUserData == null)
            {
                GlobalManager.VerificationFailed = true;
                return;
            }

            // Item instances are kept in a separate ItemList file next to the main item user data,
            // and both files must load for the save to pass verification.
            this.mItemListUserData = Singleton<DataManager>.Instance.Load<ItemDataListUserData>(this.mName + "/ItemList", DataType.User, path, 0, false);
            if (this.mItemListUserData == null)
            {
                GlobalManager.VerificationFailed = true;
                return;
            }
        }
        else
        {
            //新存档
            mUserData = new ItemUserData();
            // Real instance IDs start at 1. GetTempData and the editor generator use -1, so they
            // can never clash with an instance handed out by GenerateItem.
            mUserData.NextItemID = 1;
            this.mItemListUserData = new ItemDataListUserData()
            {
                ItemDataMap = new Dictionary<int, ItemData>()
            };
        }

        // Saves without Inventory keep items in the older dictionaries. Those are moved into the
        // new inventory once and then set to null so the move never repeats.
        if(mUserData.Inventory == null)
        {
            mUserData.Inventory = new PlayerInventoryData();

            //转移背包数据
            if (mUserData.BackpackDict != null)
            {
                this.mUserData.Inventory[InventoryType.Backpack].InitItems(this.mUserData.BackpackDict);
                this.mUserData.BackpackDict = null;
            }

            //转移库房数据
            if (mUserData.InventoryDict != null)
            {
                //old version
                this.mUserData.Inventory[InventoryType.Vault].InitItems(this.mUserData.InventoryDict);
                this.mUserData.InventoryDict = null;
            }
        }

        // Pooled shop items belong to the previous save and must not be reused after a load.
        ShopItemPool.Clear();
    }

    /// <summary>
    /// 加载用户数据后操作
    /// </summary>
    void IModel.AfterLoadUserData()
    {
        //兼容旧存档
        using (ListPool<int>.Block(out var removeList))
        {
            // Tracks the highest saved ID while the loop checks each item, so that NextItemID can
            // be pushed past it afterwards.
            int max = 0;
            foreach (var kv in mItemListUserData.ItemDataMap)
            {
                ItemData itemData = kv.Value;
                // Instances whose info still exists are repaired in place. Only equipment
                // durability, socketed gems and random properties are checked.
                if (TryGetItemInfo(itemData.InfoID, out var itemInfo))
                {
                    if (itemInfo.Type == (int)ItemType.Equipment)
                    {
                        // The durability tuple is treated as (current, max). A current value above
                        // the max is clamped down to the max.
                        var tuple = itemData.GetDurability();
                        if (tuple.Item1 > tuple.Item2)
                        {
                            itemData.SetProperty(ItemProperty.Durability, tuple.Item2);
                        }
                    }
                    // Socketed entries are item info IDs, so a gem whose info was removed is
                    // dropped from the instance.
                    if (itemData.EnchaseList != null)
                    {
                        // These loops run backwards so that RemoveAt does not shift entries that
                        // have not been checked yet.
                        for (int i = itemData.EnchaseList.Count - 1; i >= 0; i--)
                        {
                            if (!TryGetItemInfo(itemData.EnchaseList[i], out ItemInfo gem))
                            {
                                itemData.EnchaseList.RemoveAt(i);
                            }
                        }
                    }
                    if (itemData.RandomPropertyList != null)
                    {
                        for (int i = itemData.RandomPropertyList.Count - 1; i >= 0; i--)
                        {
                            // A random property entry stays only while its ID still resolves in
                            // the game's random property table. GetRandomProperty returns null for
                            // anything missing.
                            BaseRandomProperty randomProperty = this.GetRandomProperty(itemData.RandomPropertyList[i].ID);
                            if (randomProperty == null)
                            {
                                itemData.RandomPropertyList.RemoveAt(i);
                            }
                        }
                    }
                }
                else
                {
                    // The item map cannot be changed while it is being enumerated, so items whose
                    // info no longer exists are collected here and removed after the loop.
                    removeList.Add(itemData.ID);
                }

                // The maximum covers every saved instance, including those about to be removed for
                // missing info, so even a removed instance's ID is not handed out again.
                if (itemData.ID > max)
                {
                    max = itemData.ID;
                }
            }

            foreach (int itemDataID in removeList)
            {
                mItemListUserData.ItemDataMap.Remove(itemDataID);
            }

            // Makes sure newly generated items never reuse the ID of an item already in the save.
            if (this.mUserData.NextItemID <= max)
            {
                this.mUserData.NextItemID = max + 1;
            }
        }

        // Inventory post-load work runs only after the instance map has been pruned and the ID
        // counter has been raised.
        mUserData.Inventory.UpdateDataAfterLoaded();

        //锁定道具
        LockedItemSet.Clear();
        // Locks are saved as a list but used as a set at run time. A save without the list simply
        // starts with no locks, because the set was cleared just above.
        if (this.mUserData.LockedItemList != null)
        {
            foreach (int itemDataID in this.mUserData.LockedItemList)
            {
                this.LockedItemSet.Add(itemDataID);
            }
        }

        if (this.mUserData.PreGenerate_TreasureMap == null)
        {
            this.mUserData.PreGenerate_TreasureMap = new Dictionary<int, List<Treasure>>();
            // Creates empty lists for grades 1 to 3, the same range GetTreasureItem clamps to.
            for (int i = 1; i < 4; i++)
            {
                this.mUserData.PreGenerate_TreasureMap[i] = new List<Treasure>();
            }
        }
        // Queued dig results are info IDs. Old entries whose info no longer exists are removed so
        // GetDefaultDigItem never hands out an unknown ID.
        if (this.mUserData.PreGenerate_DigItems == null)
        {
            this.mUserData.PreGenerate_DigItems = new List<string>();
        }
        else
        {
            //兼容旧存档
            for (int i = mUserData.PreGenerate_DigItems.Count - 1; i >= 0; i--)
            {
                if (!TryGetItemInfo(mUserData.PreGenerate_DigItems[i], out ItemInfo dummy))
                {
                    mUserData.PreGenerate_DigItems.RemoveAt(i);
                }
            }
        }

        // 预生成今年的祖母绿矿数据
        if (mUserData.UniqueTreasuerMap == null)
        {
            // The save gets its own copy of the top-level dictionary. The inner lists are still
            // shared with the game data.
            mUserData.UniqueTreasuerMap = new Dictionary<int, List<string>>(mGameData.UniqueTreasuerMap);
        }
    
        // 老存档补丁，毒虫表
        if (mUserData.Noxious_Insect_List == null)
        {
            mUserData.Noxious_Insect_List = new List<string>();
        }
        else
        {
            for (int i = mUserData.Noxious_Insect_List.Count - 1; i >= 0; i--)
            {
                if (!TryGetItemInfo(mUserData.Noxious_Insect_List[i], out ItemInfo dummy))
                {
                    mUserData.Noxious_Insect_List.RemoveAt(i);
                }
            }
        }

        // 老存档补丁，锻造用煤量
        if (mUserData.ForgeCoalAmountMap == null)
        {
            mUserData.ForgeCoalAmountMap = new Dictionary<string, int>();
        }
    }
		/// <summary>
		/// Strips game-data tables of references to item infos that no longer exist, rebuilds the
		/// sorted subtype order and saves the item game data. It reads mItemInfoMap, so it only
		/// gives a useful result after the definitions are loaded.
		/// </summary>
		public void Validate()
		{
			foreach (var kv1 in mGameData.TreasureMap)
			{
				var treasureList = kv1.Value;
				// Treasure entries whose item info no longer exists are removed. Running backwards
				// keeps RemoveAt safe.
				for (int i = treasureList.Count - 1; i >= 0; i--)
				{
					var infoID = treasureList[i].ItemInfoID;
					if (!TryGetItemInfo(infoID, out var itemInfo))
					{
						treasureList.RemoveAt(i);
						Debug.LogFormat("ItemModel.Validate:{0}", infoID);
					}
				}
			}

			// Keys to drop are collected first, because Default_Dig_ItemMap cannot lose entries
			// while it is being enumerated.
			using (ListPool<string>.Block(out var idList))
			{
				foreach (var kv in mGameData.Default_Dig_ItemMap)
				{
					if (!this.TryGetItemInfo(kv.Key, out var itemInfo))
					{
						idList.Add(kv.Key);
					}
				}
				foreach (var id in idList)
				{
					mGameData.Default_Dig_ItemMap.Remove(id);
					Debug.LogFormat("ItemModel.Validate:{0}", id);
				}
			}


			// ItemSubTypeInfo
			mGameData.SortedItemSubTypes.Clear();
			// The sorted subtype list is rebuilt from scratch each time from the keys of the
			// subtype map, so subtypes added or removed since the last run are picked up.
			foreach (var kv in mGameData.ItemSubTypeInfoMap)
			{
				mGameData.SortedItemSubTypes.Add(kv.Key);
			}
			// Subtypes are ordered by SortId, with ties broken by ID so the order stays stable.
			mGameData.SortedItemSubTypes.Sort((id1, id2) => 
			{
				var subTypeInfo1 = mGameData.ItemSubTypeInfoMap[id1];
				var subTypeInfo2 = mGameData.ItemSubTypeInfoMap[id2];
				if (subTypeInfo1.SortId == subTypeInfo2.SortId)
				{
					return id1.CompareTo(id2);
				}
				return subTypeInfo1.SortId.CompareTo(subTypeInfo2.SortId);
			});

			// The pruned tables and the new subtype order are written back through GlobalManager
			// together with the rest of the item game data.
			SingletonMonoBehaviour<GlobalManager>.Instance.SaveGameData(GameDataType.Item);
		}

    /// <summary>
    /// 保存数据
    /// </summary>
    /// <param name="modID"></param>
		void IModel.SaveMod(ulong modID)
    {
      // Definitions are saved per item first. SaveInfo then writes the shared item game data, but
      // only for the base game (modID 0).
      SaveAllItemInfo(modID);
      SaveInfo(modID);
    }

    #region 常规道具携带
    /// <summary>
    /// Returns the carry target set for an info ID, or 0. SetDefaultTravelItem never stores 0, so 0
    /// here always means the item has no target.
    /// </summary>
    public int GetDefaultTravelItemAmount(string itemInfoID)
    {
        if (mUserData.TravelDefaultItemMap != null && mUserData.TravelDefaultItemMap.TryGetValue(itemInfoID, out int amount))
        {
            return amount;
        }
        else
        {
            return 0;
        }
    }

    /// <summary>
    /// Appends, without clearing, the infos of items that have a carry target. A type of -1 matches
    /// every type, and IDs whose info no longer exists are skipped.
    /// </summary>
    public void GetDefaultTravelItemList(int type, List<ItemInfo> itemInfos)
    {
        if (mUserData.TravelDefaultItemMap != null)
        {
            foreach (var kv in mUserData.TravelDefaultItemMap)
            {
                if (TryGetItemInfo(kv.Key, out ItemInfo itemInfo))
                {
                    if (type == -1 || itemInfo.Type == type)
                    {
                        itemInfos.Add(itemInfo);
                    }
                }
            }
        }
    }

    /// <summary>
    /// Weight of the travel items still missing from the backpack. Unlike CarryDefaultTravelItems,
    /// it takes no capacity limit, so it can be larger than what that method would actually carry.
    /// </summary>
    public int GetDefaultTravelItemsWeight()
    {
        long weight = 0;

        if (mUserData.TravelDefaultItemMap != null)
        {
            foreach (var kv in mUserData.TravelDefaultItemMap)
            {
                if (TryGetItemInfo(kv.Key, out ItemInfo itemInfo))
                {
                    // The weight counts only what still needs to come from the vault: the target
                    // amount minus what is already in the backpack, capped at the vault's stock.
                    int totalAmount = Inventory[InventoryType.Vault].GetItemAmount(kv.Key);
                    int backpackAmount = Inventory[InventoryType.Backpack].GetItemAmount(kv.Key);
                    // Worked case: target 5, backpack 2 and vault 10 give min(3, 10) = 3 units, so
                    // three times the item's weight is added.
                    int travelAmount = Mathf.Min(kv.Value - backpackAmount, totalAmount);
                    weight += itemInfo.GetProperty(ItemProperty.Weight) * travelAmount;
                }
            }
        }

        // Adding up in a long and clamping avoids int overflow when many heavy items are totalled.
        return weight > int.MaxValue ? int.MaxValue : (int)weight;
    }

    public bool IsDefaultTravelItem(string itemInfoID)
    {
        return mUserData.TravelDefaultItemMap != null && mUserData.TravelDefaultItemMap.ContainsKey(itemInfoID);
    }

    /// <summary>
    /// Moves travel items from the vault to the backpack until each target is met, the vault runs
    /// out of that item, or maxCapacity is used up. The capacity is a local budget that shrinks as
    /// units move, and nothing is returned.
    /// </summary>
    public void CarryDefaultTravelItems(int maxCapacity)
    {
        if (mUserData.TravelDefaultItemMap == null)
        {
            return;
        }

        var vaultInventory = Inventory[InventoryType.Vault];
        var backpackInventory = Inventory[InventoryType.Backpack];
        //地图设置的携带道具
        foreach (var kv in mUserData.TravelDefaultItemMap)
        {
            int backpackItemAmount = backpackInventory.GetItemAmount(kv.Key);
            // Entries already met by the backpack, and IDs with no item info, are skipped.
            if (backpackItemAmount >= kv.Value || !TryGetItemInfo(kv.Key, out ItemInfo itemInfo))
            {
                continue;
            }
            var weight = itemInfo.GetProperty(ItemProperty.Weight);
            // If even one unit is too heavy for the remaining capacity, the item is skipped.
            // Lighter items later in the list can still be carried.
            if (maxCapacity < weight)
            {
                continue;
            }

            using (ListPool<ItemData>.Block(out var list))
            {
                // Gathers the vault's instances of this info. One item can be spread over several
                // instances, and they are drained in the order of this list.
                vaultInventory.CopyItemsByInfoTo(itemInfo, list);
                if (list.Count == 0)
                {
                    continue;
                }

                // Items with zero weight are capped at 1000 units per entry. Otherwise the cap is
                // capacity divided by weight, so 50 capacity with weight 7 allows 7 units.
                int maxItemAmount = weight > 0 ? maxCapacity / weight : 1000;

                // Worked case: target 8, backpack 3 and a cap of 7 give min(5, 7) = 5 units to
                // take from the vault instances below.
                int itemAmount = Mathf.Min(kv.Value - backpackItemAmount, maxItemAmount);

                foreach (var itemData in list)
                {
                    // Each instance gives at most what it holds. With instances of 3 and 4 and 5
                    // units needed, the first moves 3 and the second moves 2, and then the loop
                    // breaks.
                    int moveAmount = Mathf.Min(itemAmount, itemData.Amount);
                    itemAmount -= moveAmount;
                    // Capacity shrinks across all entries, so items earlier in the dictionary's
                    // order get first claim on the load.
                    maxCapacity -= weight * moveAmount;
                    
                    Inventory.MoveInventoryItem(itemData, moveAmount, InventoryType.Vault, InventoryType.Backpack);

                    if (itemAmount <= 0)
                    {
                        break;
                    }
                }
            }
        }
    }

    public void SetDefaultTravelItem(string infoId, int amount)
    {
        // The map is created on first use. Every reader in this class treats a null map as "no
        // travel items configured".
        if (mUserData.TravelDefaultItemMap == null)
        {
            mUserData.TravelDefaultItemMap = new Dictionary<string, int>();
        }

        // An amount of 0 removes the entry completely instead of storing a zero target.
        if (amount == 0)
        {
            this.mUserData.TravelDefaultItemMap.Remove(infoId);
        }
        else this.mUserData.TravelDefaultItemMap[infoId] = amount;
    }
    #endregion

    /// <summary>
    /// Shows a quality-tinted subtype icon for equipment and decorations, and hides the image for
    /// anything else, including a null info. On the visible path itemData is read for its quality,
    /// so it must not be null.
    /// </summary>
    public void SetItemIcon(ItemInfo itemInfo, ItemData itemData, Image image)
    {
        if (itemInfo != null && (itemInfo.Type == (int)ItemType.Equipment || itemInfo.Type == (int)ItemType.Decoration))
        {
            var subTypeInfo = GetSubItemTypeInfo(itemInfo.SubType);
            var qualityInfo = GetQualityInfo(itemData.GetProperty(ItemProperty.Quality));
            image.sprite = Util.GetSprite(subTypeInfo?.Icon);
            image.color = qualityInfo.NameColor;
            // enabled is only written when it actually changes. Both branches check the current
            // state first.
            if (!image.enabled)
            {
                image.enabled = true;
            }
        }
        else
        {
            if (image.enabled)
            {
                image.enabled = false;
            }
        }
    }

    /// <summary>
    /// Returns null for an empty key or for an ID missing from the table. AfterLoadUserData and
    /// GetRandomProperty callers rely on that null to detect stale properties.
    /// </summary>
    public BaseRandomProperty GetRandomProperty(string key)
    {
        if (string.IsNullOrEmpty(key))
        {
            return null;
        }

        mGameData.RandomPropertyMap.TryGetValue(key, out BaseRandomProperty randomPeoperty);
        return randomPeoperty;
    }

    /// <summary>
    /// 生成物品信息，但是不加入列表
    /// </summary>
    /// <param name="infoID"></param>
    /// <returns></returns>
    private ItemData GenerateItem(string infoID, int id)
    {
        // Unlike the public overload, this neither advances NextItemID nor adds the instance to
        // the item map, so GetItemDataByID never finds the result.
        ItemData itemData = new ItemData
        {
            InfoID = infoID,
            ID = id,
            PropertyMap = new Dictionary<int, int>(),
        };
        // An item whose info ID is in the treasure map table gets a random location and region
        // stored on the instance as soon as it is created.
        if (mGameData.TreasureMaps.ContainsKey(infoID))
        {
            InitTreasureMap(itemData);
        }
        return itemData;
    }

    /// <summary>
    /// 生成物品信息，并且加入列表
    /// </summary>
    /// <param name="infoID"></param>
    /// <returns></returns>
    public ItemData GenerateItem(string infoID)
    {
        // The post-increment hands out the current counter and advances it, so IDs stay unique as
        // long as AfterLoadUserData has raised NextItemID above every saved ID.
        var id = mUserData.NextItemID++;
        ItemData itemData = new ItemData
        {
            InfoID = infoID,
            ID = id,
            PropertyMap = new Dictionary<int, int>(),
        };
        if (mGameData.TreasureMaps.ContainsKey(infoID))
        {
            InitTreasureMap(itemData);
        }
        // Add throws if the ID already exists, which would mean the NextItemID counter has fallen
        // behind the saved items.
        mItemListUserData.ItemDataMap.Add(id, itemData);
        return itemData;
    }
    /// <summary>
    /// Drops the save's data and the pending change sets. LockedItemSet is not cleared here;
    /// AfterLoadUserData rebuilds it on the next load. GameLateUpdate and most accessors read
    /// mUserData, so they need another save loaded before they run again.
    /// </summary>
    void IModel.UnloadUserData()
    {
        mUserData = null;
        mItemListUserData = null;
        PropertyChangedItems.Clear();
        UpdatedVaultItemTypes.Clear();
        UpdatedBackpackItemTypes.Clear();
        UpdatedResourceType.Clear();
    }

    /// <summary>
    /// Builds a throwaway instance with ID -1 and the given amount. It is never added to the item
    /// map, so lookups by ID do not find it and it takes no ID from NextItemID.
    /// </summary>
    public ItemData GetTempData(string infoID, int amount)
    {
        ItemData itemData = new ItemData
        {
            InfoID = infoID,
            ID = -1,
            Amount = amount,
            PropertyMap = new Dictionary<int, int>(),
        };
        return itemData;
    }

    /// <summary>
    /// Food test: the info must declare ResourceType 3, and the instance must have either no poison
    /// or a poison whose EmpoisonChrID is -1. A null item or unknown info fails.
    /// </summary>
    public bool FilterItemForFood(ItemData itemData)
    {
        if (!TryGetItemInfo(itemData?.InfoID, out var itemInfo))
        {
            return false;
        }
        if (!itemInfo.Properties.TryGetValue("ResourceType", out var value) || value != 3)
        {
            return false;
        }
        if (itemData.ContainPoison != null && !(itemData.ContainPoison.EmpoisonChrID == -1))
        {
            return false;
        }
        return true;
    }

    /// <summary>
    /// Comparers are created once per type and then cached. A type with no case caches null, and
    /// the as-cast returns null when the stored comparer is not a T.
    /// </summary>
    public T GetItemComparer<T>(ItemCompareType type) where T : class, IComparer<ItemData>
    {
        if (!ItemComparerMap.TryGetValue((int)type, out var comparer))
        {
            switch (type)
            {
                case ItemCompareType.ChooseFood:
                    comparer = new ChooseFoodComparer();
                    break;
            }
            ItemComparerMap[(int)type] = comparer;
        }

        return comparer as T;
    }

    /// <summary>
    /// 根据传入的性质和过滤器，构造用于显示的物品
    /// </summary>
    /// <param name="filterFunc"></param>
    public void GetItemInfoList(Func<ItemInfo, bool> filterFunc, List<ItemInfo> list)
    {
        // Appends matches without clearing the list. Order follows the dictionary, so callers that
        // need a set order must sort the list themselves.
        foreach (var kv in this.mItemInfoMap)
        {
            ItemInfo itemInfo = kv.Value;
            if (filterFunc(itemInfo))
            {
                list.Add(itemInfo);
            }
        }
    }

    public bool IsItemInfoValid(string infoId)
    {
        if (string.IsNullOrEmpty(infoId))
        {
            return false;
        }
        return this.mItemInfoMap.ContainsKey(infoId);
    }

    /// <summary>
    /// Central info lookup. A null or empty ID returns false here instead of reaching
    /// Dictionary.TryGetValue, which throws on a null key.
    /// </summary>
    public bool TryGetItemInfo(string infoID, out ItemInfo itemInfo)
    {
        if (string.IsNullOrEmpty(infoID))
        {
            itemInfo = null;
            return false;
        }
        return this.mItemInfoMap.TryGetValue(infoID, out itemInfo);
    }

    /// <summary>
    /// 加载物品列表中的物品数据
    /// </summary>
    private void LoadAllInfoFromApplicationPath()
    {
        // The packed file written by PackGameData holds DataMap and TextMap. The map read from the
        // file replaces mItemInfoMap outright instead of being merged into it.
        var buildPackData = Singleton<DataManager>.Instance.Load<BuildPackData<ItemInfo>>("ItemInfo/ItemInfo", DataType.Game, null, 0, false);
        if (buildPackData == null)
        {
            mLogService.LogError(mName + "读取游戏数据失败。");
        }
        else
        {
            mItemInfoMap = buildPackData.DataMap;
            foreach (var kv in mItemInfoMap)
            {
                var itemInfo = kv.Value;

                // Text for an info may be missing from the pack. When present, its type is set to
                // Item before it is attached, whatever the pack stored.
                if (buildPackData.TextMap.TryGetValue(kv.Key, out var languageData))
                {
                    languageData.Type = (int)LocalizationType.Item;
                    kv.Value.SetLanguageData(languageData);
                }

                int resourceType = itemInfo.GetProperty(ItemProperty.ResourceType);
                // Only positive resource types are indexed. Each type lists the distinct item
                // types that contain it, which limits the inventory scan in GetResourceCount.
                if (resourceType > 0)
                {
                    if (!ResourceItemTypeMap.TryGetValue(resourceType, out var list))
                    {
                        list = new List<int>();
                        ResourceItemTypeMap[resourceType] = list;
                    }
                    if (!list.Contains(itemInfo.Type))
                    {
                        list.Add(itemInfo.Type);
                    }
                }
            }
            // The text has been handed over to each item, so the packed text map is released.
            buildPackData.TextMap = null;
        }
    }

    public ItemInfo LoadItemInfo(string infoID, DataType dataType = DataType.Game, ulong modID = 0)
    {
        // Each info lives in a folder named after its ID, so an ID of abc is read from
        // ItemInfo/abc/abc under the data type's root.
        string dirPath = ItemInfoDir + infoID + "/" + infoID;
        ItemInfo itemInfo2 = Singleton<DataManager>.Instance.Load<ItemInfo>(dirPath, dataType, null, modID, false);
        // Data whose ModID differs from the mod being loaded is rejected and returns null, so a
        // mod folder cannot register info that belongs to another source.
        if (itemInfo2 != null && itemInfo2.ModID == modID)
        {
            //加载值得注意的是如果模组没有自带相应的文本文件的话，这里实际上是没有任何作用的或许还会导致文本丢失的问题
            var languageData = Singleton<LocalizationManager>.Instance.LoadLanguageData((int)LocalizationType.Item, infoID, dataType, modID);
            // When localized text is missing, placeholder Name and Desc text is used so the item
            // can still be displayed.
            if (languageData == null)
            {
                languageData = new LanguageData
                {
                    Type = (int)LocalizationType.Item,
                    ID = itemInfo2.ID,
                    Map = new Dictionary<string, string>
                    {
                        {
                            "Name",
                            "item " + itemInfo2.ID
                        },
                        {
                            "Desc",
                            "desc " + itemInfo2.ID
                        }
                    }
                };
                UnityEngine.Debug.LogWarning(string.Format("物品文本丢失:{0} {1}", modID, infoID));
            }

            itemInfo2.SetLanguageData(languageData);
            // The indexer overwrites any existing entry, so a mod info with the same ID as a
            // base-game item replaces it in the map.
            this.mItemInfoMap[infoID] = itemInfo2;

            // Same resource-type indexing as the packed load, so GetResourceCount also scans the
            // item types of mod items that declare a resource.
            int resourceType = itemInfo2.GetProperty(ItemProperty.ResourceType);
            if (resourceType > 0)
            {
                if (!ResourceItemTypeMap.TryGetValue(resourceType, out var list))
                {
                    list = new List<int>();
                    ResourceItemTypeMap[resourceType] = list;
                }
                if (!list.Contains(itemInfo2.Type))
                {
                    list.Add(itemInfo2.Type);
                }
            }
        }
        else
        {
            // A failed read is logged as missing info. An info whose ModID does not match is
            // dropped to null without a log entry.
            if(itemInfo2 == null)
            {
                UnityEngine.Debug.LogWarning(string.Format("物品信息丢失:{0} {1}", modID, infoID));
            }
            else
            {
                itemInfo2 = null;
            }
        }
        return itemInfo2;
    }


    /// <summary>
    /// Returns the live map, not a copy, so changes made by a caller change the model's definitions
    /// directly.
    /// </summary>
    public Dictionary<string, ItemInfo> GetAllItemInfoMap()
    {
        return mItemInfoMap;
    }

    /// <summary>
    /// Saves one info and its text to the location chosen from the info's own ModID. IDs that are
    /// not in the map are ignored.
    /// </summary>
    public void SaveItemInfo(string infoID)
    {
        if (mItemInfoMap.TryGetValue(infoID, out var itemInfo))
        {
            // An empty modifier list is stored as null so an empty array is not saved.
            if (itemInfo.Modifiers != null && itemInfo.Modifiers.Count == 0)
            {
                itemInfo.Modifiers = null;
            }
            
            // Martial book items that teach martial skills or knowledge, or that contain a recipe,
            // are marked Collectable when saved.
            if (itemInfo.Type == (int)ItemType.Book)
            {
              if (itemInfo.TryGetStringField(ItemInfoStringField.ContainMartial, out var field0)
                || itemInfo.TryGetStringField(ItemInfoStringField.ContainKnowledge, out var field1)
                || itemInfo.TryGetStringField(ItemInfoStringField.ContainerRecipe, out var field2))
              {
                // 能学习知识或者武功的书籍，或者含配方的书籍，可以卖
                itemInfo.Attributes |= ItemInfoAttributes.Collectable;
              }
            }
            
            DataType dataType = Custom.Distribution.ModManager.GetDataTypeByModID(itemInfo.ModID);
            string dirPath = ItemInfoDir + infoID + "/" + infoID;
            Singleton<DataManager>.Instance.Save(dirPath, itemInfo, dataType, null, itemInfo.ModID, false);
            Singleton<LocalizationManager>.Instance.SaveLanguageData((int)LocalizationType.Item, infoID, itemInfo.GetLanguageData(), itemInfo.ModID);
        }
    }

    /// <summary>
    /// Saves each info whose ModID equals modID, together with the map entity info of the same ID.
    /// The default of 0 saves base-game items.
    /// </summary>
    public void SaveAllItemInfo(ulong modID = 0)
    {
        foreach (var kv in mItemInfoMap)
        {
            string itemInfoID = kv.Key;
            ItemInfo itemInfo = kv.Value;
            if (itemInfo.ModID == modID)
            {
                SaveItemInfo(itemInfoID);
                SingletonMonoBehaviour<MapEntityModel>.Instance.SaveEntityInfo(itemInfoID);
            }
        }
    }

    /// <summary>
    /// 通过道具的实例ID获取道具
    /// </summary>
    /// <param name="dataID"></param>
    /// <returns></returns>
    public ItemData GetItemDataByID(int dataID)
    {
        if (mUserData == null)
        {
            return null;
        }
        if (this.mItemListUserData.ItemDataMap.TryGetValue(dataID, out ItemData itemData))
        {
            return itemData;
        }
        return null;
    }

    /// <summary>
    /// 检查某个道具是否存在
    /// </summary>
    /// <param name="id"></param>
    /// <returns></returns>
    public bool ItemDataExists(int id)
    {
        if (this.mUserData == null)
        {
            return false;
        }

        return this.mItemListUserData.ItemDataMap.ContainsKey(id);
    }

    /// <summary>
    /// 检查某个道具是否存在，并且返回该道具
    /// </summary>
    /// <param name="id"></param>
    /// <param name="itemData"></param>
    /// <returns></returns>
    public bool TryGetValidItemData(int id, out ItemData itemData)
    {
        if (this.mUserData == null)
        {
            itemData = null;
            return false;
        }
        // An instance whose info was removed counts as invalid here even though it is still in the
        // item map; IsItemInvalid is built on this.
        if (this.mItemListUserData.ItemDataMap.TryGetValue(id, out itemData) && this.IsItemInfoValid(itemData.InfoID))
        {
            return true;
        }
        itemData = null;
        return false;
    }

    public string GetNameOfSortBy(ItemSortBy sortBy)
    {
        // The enum value is used directly as an index into the text table, so ItemSortBy and
        // ConstText.ItemSortByTexts must stay in the same order. The same holds for the sort
        // direction texts below.
        return Singleton<LocalizationManager>.Instance.GetText(ConstText.ItemSortByTexts[((int)sortBy)]);
    }

    public string GetNameOfSortDirection(SortDirection direction)
    {
        return Singleton<LocalizationManager>.Instance.GetText(ConstText.SortDirectionTexts[((int)direction)]);
    }

    /// <summary>
    /// Merge rules: the same info ID, the same quality for equipment and decorations, and the same
    /// poison state. Amounts and stack limits are not checked here; MergeItem handles those.
    /// </summary>
    public bool CanMerge(ItemData srcItem, ItemData targetItem)
    {
        if (srcItem == null || targetItem == null)
        {
            return false;
        }
        if (srcItem.InfoID != targetItem.InfoID)
        {
            return false;
        }
        if(!TryGetItemInfo(srcItem.InfoID, out ItemInfo info))
        {
            return false;
        }

        switch((ItemType)info.Type)
        {
            case ItemType.Equipment:
            case ItemType.Decoration:
                if (srcItem.GetProperty(ItemProperty.Quality) != targetItem.GetProperty(ItemProperty.Quality))
                {
                    return false;
                }
                break;
        }
        
        // Poisoned items merge only when the poison is identical: the same poisoner, level, and
        // effect list in the same order. A poisoned item never merges with a clean one.
        if (srcItem.ContainPoison != null && targetItem.ContainPoison != null)
        {
            if (srcItem.ContainPoison.EmpoisonChrID != targetItem.ContainPoison.EmpoisonChrID)
            {
                return false;
            }
            if (srcItem.ContainPoison.SkillLevel != targetItem.ContainPoison.SkillLevel)
            {
                return false;
            }
            if (srcItem.ContainPoison.PoisonEffects.Count != targetItem.ContainPoison.PoisonEffects.Count)
            {
                return false;
            }
            bool isContain = true;
            for (int i = 0; i < srcItem.ContainPoison.PoisonEffects.Count; i++)
            {
                PoisonEffectData srcEffect = srcItem.ContainPoison.PoisonEffects[i];
                PoisonEffectData tarEffect = targetItem.ContainPoison.PoisonEffects[i];
                if (srcEffect.EffectID != tarEffect.EffectID || srcEffect.Factor != tarEffect.Factor)
                {
                    isContain = false;
                    break;
                }
            }
            return isContain;
        }
        else if (srcItem.ContainPoison != null || targetItem.ContainPoison != null)
        {
            return false;
        }

        return true;
    }

    /// <summary>
    /// Same rules as the instance overload, but the source is given as an info ID and a quality
    /// instead of an instance. targetItem is read without a null check.
    /// </summary>
    public bool CanMerge(string srcInfoID, int srcQuality, ItemData targetItem)
    {
        if (srcInfoID != targetItem.InfoID)
        {
            return false;
        }
        if (!TryGetItemInfo(srcInfoID, out ItemInfo info))
        {
            return false;
        }
        switch ((ItemType)info.Type)
        {
            case ItemType.Equipment:
            case ItemType.Decoration:
                if (srcQuality != targetItem.GetProperty(ItemProperty.Quality))
                {
                    return false;
                }
                break;
        }
        // This overload describes a clean source item, so any poisoned target is refused.
        if (targetItem.ContainPoison != null)
        {
            return false;
        }

        return true;
    }

    public void AddMoney(int amount, MsgShowType msgType = MsgShowType.All)
    {
        // A zero amount returns before any change, so no message is shown either.
        if (amount == 0)
        {
            return;
        }
        // Money is not clamped, so both overflow and negative balances are left to the caller.
        this.mUserData.Money += amount;

        // MsgShowType picks the record log, the floating text, both (All) or neither (None). Gains
        // and losses use separate texts and floating-text styles.
        if (msgType != MsgShowType.None)
        {
            if (amount > 0)
            {
                string msg = Singleton<LocalizationManager>.Instance.FormatTextID(ConstText.GainMoneyText, amount.ToString());
                if (msgType == MsgShowType.Record || msgType == MsgShowType.All)
                {
                    SingletonMonoBehaviour<RecordModel>.Instance.AddRecord(RecordType.System, msg);
                }
                if(msgType == MsgShowType.FloatText || msgType == MsgShowType.All)
                {
                    SingletonMonoBehaviour<RecordModel>.Instance.ShowItemGainFloatText(GetMoneyName(), amount);
                }
            }
            else
            {
                // Losses are shown as a positive amount in the lost-money text.
                amount = -amount;
                string msg = Singleton<LocalizationManager>.Instance.FormatTextID(ConstText.LostMoneyText, amount.ToString());
                if (msgType == MsgShowType.Record || msgType == MsgShowType.All)
                {
                    SingletonMonoBehaviour<RecordModel>.Instance.AddRecord(RecordType.System, msg);
                }
                if(msgType == MsgShowType.FloatText || msgType == MsgShowType.All)
                {
                    SingletonMonoBehaviour<RecordModel>.Instance.ShowItemConsumedFloatText(GetMoneyName(), amount);
                }
            }
        }
    }

    public int GetMoney()
    {
        return this.mUserData.Money;
    }

    public string GetMoneyName()
    {
        // Money is itself an item info. Its localized name is used in money messages, and the name
        // is empty when the money ID has no info.
        if(TryGetItemInfo(mGameData.MoneyID, out var itemInfo))
        {
            return itemInfo.GetText("Name");
        }
        return string.Empty;
    }
  
    /// <summary>
    /// The builder comes from a shared pool through Util. The string is taken before the builder is
    /// returned to the pool, which is why ToString comes before the recycle call.
    /// </summary>
    public string GetMoneyText(int money)
    {
        StringBuilder stringBuilder = Util.GetStringBuilder();
        stringBuilder.AppendFormat(Singleton<LocalizationManager>.Instance.GetText(ConstText.CurrencyFormat), money);
        string result = stringBuilder.ToString();
        Util.RecycleStringBuiler(stringBuilder);
        return result;
    }

    /// <summary>
    /// Same as the int overload, for totals that can exceed the int range.
    /// </summary>
    public string GetMoneyText(long money)
    {
        StringBuilder stringBuilder = Util.GetStringBuilder();
        stringBuilder.AppendFormat(Singleton<LocalizationManager>.Instance.GetText(ConstText.CurrencyFormat), money);
        string result = stringBuilder.ToString();
        Util.RecycleStringBuiler(stringBuilder);
        return result;
    }

    /// <summary>
    /// 获取背包总负重
    /// </summary>
    /// <returns></returns>
    public int MaxBackpackLoad
    {
        // Recomputed on every read: the MaxLoad of every dispatched character plus the technology
        // bonus. Two characters with 30 and 20 and a bonus of 10 give 60.
        get
        {
            int maxLoad = 0;
            //获取弟子的负重值
            foreach (var chrID in SingletonMonoBehaviour<MapModel>.Instance.mUserData.DispatchedChrIDList)
            {
                // The character is used without a null check, so every dispatched ID must resolve
                // to a character.
                Character character = SingletonMonoBehaviour<CharacterModel>.Instance.GetChrByID(chrID);
                maxLoad += character.GetCurrentValue(CharacterPropertyType.MaxLoad);
            }
            //加上科技树的负重
            maxLoad += (int)SingletonMonoBehaviour<TechnologyModel>.Instance.GetValue("maxload");
            return maxLoad;
        }
    }
    public int CurrentBackpackLoad
    {
        get
        {
            return mUserData.Inventory[InventoryType.Backpack].GetItemLoad();
        }
    }

    public PlayerInventoryData Inventory
    {
        get
        {
            // Shortcut to the save's inventory. Reading it with no save loaded throws, because
            // mUserData is null then.
            return mUserData.Inventory;
        }
    }

    /// <summary>
    /// Counts a resource type by scanning only the vault lists of the item types known to contain
    /// it, and skips poisoned items. For type 3 it also refreshes the food tips as a side effect.
    /// </summary>
    public int GetResourceCount(int resourceType)
    {
        int total = 0;

        // The indexer throws for a resource type that no loaded item info declared.
        var itemTypeList = ResourceItemTypeMap[resourceType];
        foreach (var itemType in itemTypeList)
        {
            InventoryList inventory = this.Inventory[InventoryType.Vault].GetInventoryList(itemType);
            // Inventory lists hold instance IDs. An ID with no instance gives a null InfoID, which
            // TryGetItemInfo rejects, so such entries are skipped.
            foreach (var dataID in inventory)
            {
                ItemData itemData = this.GetItemDataByID(dataID);
                // The info's own ResourceType is checked again, because the index is by item type
                // and one item type can hold items of different resources.
                if (TryGetItemInfo(itemData?.InfoID, out ItemInfo itemInfo)
                    && itemInfo.Properties.TryGetValue("ResourceType", out var value)
                    && value == resourceType
                    && !itemData.IsPoisoned() // 老鼠药不算食物
                    )
                {
                    total += itemData.Amount;
                }
            }
        }
        // Type 3 is food. More than 10 clears both food tips, 1 to 10 shows the low-supply tip
        // with the count, and 0 shows the no-food tip.
        if (resourceType == 3)
        {
            if (total > 0)
            {
                SingletonMonoBehaviour<TipsModel>.Instance.RemoveTip((int)TipType.FoodUseUp);
                if (total > 10)
                {
                    SingletonMonoBehaviour<TipsModel>.Instance.RemoveTip((int)TipType.FoodLack);
                }
                else
                {
                    SingletonMonoBehaviour<TipsModel>.Instance.SetTip((int)TipType.FoodLack, total);
                }
            }
            else
            {
                SingletonMonoBehaviour<TipsModel>.Instance.RemoveTip((int)TipType.FoodLack);
                SingletonMonoBehaviour<TipsModel>.Instance.SetTip((int)TipType.FoodUseUp, -1);
            }
        }
        return total;
    }

    /// <summary>
    /// Collects vault instances of a resource type in the same way as GetResourceCount, but keeps
    /// poisoned items, changes no tips and appends to the caller's list.
    /// </summary>
    public void GetResourceItems(int resourceType, List<ItemData> list)
    {
        var vaultList = ResourceItemTypeMap[resourceType];
        foreach (var itemType in vaultList)
        {
            var inventory = this.Inventory[InventoryType.Vault].GetInventoryList(itemType);
            foreach (var dataID in inventory)
            {
                ItemData itemData = GetItemDataByID(dataID);
                if (TryGetItemInfo(itemData?.InfoID, out ItemInfo itemInfo)
                    && itemInfo.Properties.TryGetValue("ResourceType", out var value)
                    && value == resourceType)
                {
                    list.Add(itemData);
                }
            }
        }
    }

    /// <summary>
    /// Writes two files under the model name, Item/Item for user data and Item/ItemList for
    /// instances, which are the same paths LoadUserData reads.
    /// </summary>
    void IModel.SaveGame(string path)
    {
        //保存锁定状态
        if (mUserData.LockedItemList == null)
        {
            mUserData.LockedItemList = new List<int>();
        }

        // The lock list is rebuilt from the set every save. IDs of items that were deleted are
        // dropped here, which is why no stale locks survive.
        mUserData.LockedItemList.Clear();
        foreach (var itemDataID in LockedItemSet)
        {
            if (this.GetItemDataByID(itemDataID) != null)
            {
                mUserData.LockedItemList.Add(itemDataID);
            }
        }

        // Null entries are removed before writing so the saved inventory lists do not contain
        // them.
        Inventory[InventoryType.Vault].RemoveNullItems();
        Inventory[InventoryType.Backpack].RemoveNullItems();


        //存储数据
        Singleton<DataManager>.Instance.Save(this.mName + "/" + this.mName, mUserData, DataType.User, path, 0, false);
        Singleton<DataManager>.Instance.Save(this.mName + "/ItemList", mItemListUserData, DataType.User, path, 0, false);
    }

    /// <summary>
    /// Runs on Time.LateUpdate. It reads mUserData.Inventory, so a save must be loaded whenever
    /// late update fires.
    /// </summary>
    private void GameLateUpdate()
    {
        // Property changes are gathered during the frame and broadcast once per item here, however
        // many times each item changed.
        if (this.PropertyChangedItems.Count > 0)
        {
            foreach (int itemId in this.PropertyChangedItems)
            {
                EventDispatcher.Broadcast(Events.EventType.ItemCustomValuesChanged, itemId);
            }
            this.PropertyChangedItems.Clear();
        }

        //清空标记删除道具
        mUserData.Inventory[InventoryType.Vault].RemoveMarkedItems();
        mUserData.Inventory[InventoryType.Backpack].RemoveMarkedItems();

        // Each changed item type is broadcast once per frame, and the sets are cleared afterwards
        // so the next frame starts empty.
        if (UpdatedVaultItemTypes.Count > 0)
        {
            foreach (int itemType in UpdatedVaultItemTypes)
            {
                EventDispatcher.Broadcast("Inventory.OnInventoryChanged", itemType);
            }

            UpdatedVaultItemTypes.Clear();
        }

        if (UpdatedBackpackItemTypes.Count > 0)
        {
            foreach (int itemType in UpdatedBackpackItemTypes)
            {
                EventDispatcher.Broadcast("Inventory.OnBackpackChanged", itemType);
            }

            UpdatedBackpackItemTypes.Clear();
        }

        if(UpdatedResourceType.Count > 0)
        {
            foreach(int resourceType in UpdatedResourceType)
            {
                EventDispatcher.Broadcast("Main.UpdateResource", resourceType);
            }
            UpdatedResourceType.Clear();
        }
    }

    /// <summary>
    /// The backing collection is a set, so marking the same item several times in one frame still
    /// gives only one broadcast.
    /// </summary>
    public void AddPropertyChangedItem(int itemId)
    {
        PropertyChangedItems.Add(itemId);
    }

    /// <summary>
    /// Any inventory type other than Vault is recorded as a backpack change.
    /// </summary>
    public void NotifyUIInventoyChanged(InventoryType inventoryType, int changedItemType)
    {
        if (inventoryType == InventoryType.Vault)
        {
            UpdatedVaultItemTypes.Add(changedItemType);
        }
        else
        {
            UpdatedBackpackItemTypes.Add(changedItemType);
        }
    }

    /// <summary>
    /// Resource types of 0 or below are ignored, which matches the ResourceItemTypeMap rule that
    /// only positive values are resource types.
    /// </summary>
    public void NotifyUIResourceChanged(int changedResourceType)
    {
        if(changedResourceType > 0)
            UpdatedResourceType.Add(changedResourceType);
    }

    /// <summary>
    /// 删除一个道具及其内容物，调用者负责维护列表
    /// </summary>
    public void DeleteItem(InventoryList inventoryList, ItemData itemData)
    {
            //延迟删除以兼容 for 当中的删除
            inventoryList.MarkForRemoval(itemData);
            // The instance leaves the item map at once but stays in the inventory list until
            // GameLateUpdate calls RemoveMarkedItems. Until then, lookups by its ID find nothing.
            this.mItemListUserData.ItemDataMap.Remove(itemData.ID);
    }

    /// <summary>
    /// 删除道具数据，并从库房或者背包中删除对应数据。
    /// </summary>
    /// <param name="itemData"></param>
    /// <param name="storageType"></param>
    public void DeleteItem(ItemData itemData, ItemStorageType storageType = ItemStorageType.None)
    {
        int itemType;

        // With None, the default, only the map entry is removed, so the caller must already have
        // taken the ID out of every list that held it.
        switch (storageType)
        {
            case ItemStorageType.Backpack:
            case ItemStorageType.Vault:
                // When the info is missing, the item type cannot be found, so only the map entry
                // is removed and the inventory list is left untouched.
                if (TryGetItemInfo(itemData.InfoID, out ItemInfo itemInfo))
                {
                    InventoryType inventoryType = (storageType == ItemStorageType.Backpack) ? InventoryType.Backpack : InventoryType.Vault;
                    itemType = itemInfo.Type;
                    InventoryList inventoryList = Inventory[inventoryType].GetInventoryList(itemType);

                    DeleteItem(inventoryList, itemData);
                    NotifyUIInventoyChanged(inventoryType, itemType);
                }
                else
                {
                    mItemListUserData.ItemDataMap.Remove(itemData.ID);
                }
                return;

            default:
                mItemListUserData.ItemDataMap.Remove(itemData.ID);
                return;

        }

    }

    public void DeleteItem(int itemDataID, ItemStorageType storageType = ItemStorageType.None)
    {
        // IDs that are not in the item map are ignored.
        if (this.mItemListUserData.ItemDataMap.TryGetValue(itemDataID, out ItemData itemData))
        {
            DeleteItem(itemData, storageType);
        }
    }

    /// <summary>
    /// Builds an instance with ID -1 through the private GenerateItem. NextItemID does not advance
    /// and the instance stays out of the save's item map.
    /// </summary>
    public ItemData GenerateItemDataFromInfoByEditor(string itemInfoID, int amount = 1, int quality = 0)
    {
        if (TryGetItemInfo(itemInfoID, out ItemInfo itemInfo))
        {
            //生成道具实例
            ItemData itemData = GenerateItem(itemInfoID, -1);
            itemData.Amount = amount;
            itemData.SetProperty(ItemProperty.Quality, quality);
            if (itemInfo.Type == (int)ItemType.Equipment)
            {
                itemData.UpdateDurability();
            }
            return itemData;
        }
        return null;
    }

    /// <summary>
    /// 由传入的道具信息的物品
    /// </summary>
    /// <param name="itemInfoID"></param>
    /// <param name="itemDatas"></param>
    /// <param name="amount"></param>
    public void GenerateItemDataFromInfo(string itemInfoID, List<ItemData> itemDatas, int amount = 1, int quality = 0)
    {
        if (!TryGetItemInfo(itemInfoID, out ItemInfo itemInfo))
        {
            return;
        }
        //总量除以可叠加量得出道具个数，剩余量作为一个新道具加入
        int number = amount / itemInfo.MaxStack;
        int rest = amount % itemInfo.MaxStack;
        //自动为常规武器设置成同一品质
        if (itemInfo.Type != (int)ItemType.Equipment && itemInfo.Type != (int)ItemType.Decoration)
        {
            quality = 0;
        }

        for (int i = 0; i < number; i++)
        {
            //生成道具实例
            ItemData itemData = GenerateItem(itemInfoID);
            itemData.Amount = itemInfo.MaxStack;
            itemData.SetProperty(ItemProperty.Quality,quality);
            itemDatas.Add(itemData);
        }
        if (rest > 0)
        {
            ItemData itemData = GenerateItem(itemInfoID);
            itemData.Amount = rest;
            itemData.SetProperty(ItemProperty.Quality,quality);
            itemDatas.Add(itemData);
        }

        // This loop walks the whole caller list, so any items that were already in it also get
        // random properties and durability applied again.
        foreach (var itemData in itemDatas)
        {
            itemData.GenerateRandomProperty(null);
            //设置耐久度
            itemData.UpdateDurability();
        }
    }

    /// <summary>
    /// Returns a shop instance to the pool and removes it from the item map. Unknown IDs are
    /// ignored. Amount and InfoID are left as they are; GenerateShopItem overwrites both on reuse.
    /// </summary>
    public void RecycleShopItem(int id)
    {
        if (!this.mItemListUserData.ItemDataMap.TryGetValue(id, out var itemData))
        {
            return;
        }
        // Everything item-specific is wiped before pooling. The ID is kept so that
        // GenerateShopItem can re-register the instance under the same key.
        itemData.PropertyMap.Clear();
        itemData.CustomStringValues = null;
        itemData.CustomIntValues = null;
        itemData.EnchaseList = null;
        itemData.RandomPropertyList = null;
        itemData.ContainPoison = null;
        this.ShopItemPool.Push(itemData);
        // Removing the entry frees the ID. GenerateShopItem checks that the ID is still free
        // before it registers the pooled instance again.
        this.mItemListUserData.ItemDataMap.Remove(id);
    }

    /// <summary>
    /// Reuses a pooled instance under its old ID when that ID is free. Otherwise it falls back to
    /// GenerateItem, which takes a new ID from NextItemID.
    /// </summary>
    private ItemData GenerateShopItem(string itemInfoID)
    {
        ItemData itemData;
        if (this.ShopItemPool.Count > 0)
        {
            itemData = this.ShopItemPool.Pop();

            // A pooled instance can only be reused while its ID is free in the item map. If the ID
            // is taken again, a brand new item is generated instead, and the popped instance is
            // discarded.
            if(!this.mItemListUserData.ItemDataMap.ContainsKey(itemData.ID))
            {
                itemData.InfoID = itemInfoID;
                if (mGameData.TreasureMaps.ContainsKey(itemInfoID))
                {
                    // A recycled shop item that is a treasure map gets a fresh location, because
                    // RecycleShopItem cleared its custom string values.
                    InitTreasureMap(itemData);
                }
                this.mItemListUserData.ItemDataMap.Add(itemData.ID, itemData);
            }
            else
            {
                itemData = GenerateItem(itemInfoID);

            }
        }
        else
        {
            itemData = GenerateItem(itemInfoID);
        }

        return itemData;
    }

    /// <summary>
    /// Adds amount units of an item to a shop goods list of instance IDs. Unfilled stacks that
    /// match are topped up first, and pooled or new instances take the rest. An unknown info adds
    /// nothing.
    /// </summary>
    public void GenerateShopItem(string itemInfoID, int amount, int quality, List<int> goodsList)
    {
        if (!TryGetItemInfo(itemInfoID, out ItemInfo itemInfo))
        {
            return;
        }
        //自动为常规武器设置成同一品质
        if (itemInfo.Type != (int)ItemType.Equipment && itemInfo.Type != (int)ItemType.Decoration)
        {
            quality = 0;
        }
        foreach (var goodsID in goodsList)
        {
            var itemData = GetItemDataByID(goodsID);
            // New stock tops up existing unfilled stacks of the same info and quality first. Only
            // the leftover creates new entries.
            if (itemData?.InfoID == itemInfoID && quality == itemData.GetProperty(ItemProperty.Quality) && itemData.Amount < itemInfo.MaxStack)
            {
                int restCapacity = itemInfo.MaxStack - itemData.Amount;
                // Worked case: MaxStack 10, a stack holding 7 and 5 to add. The spare room of 3 is
                // less than 5, so the stack becomes 10 and 2 remain for the next matching stack or
                // for new stacks.
                if (restCapacity >= amount)
                {
                    itemData.Amount += amount;
                    amount = 0;
                    break;
                }
                else
                {
                    amount -= restCapacity;
                    itemData.Amount += restCapacity;
                }
            }
        }

        //总量除以可叠加量得出道具个数，剩余量作为一个新道具加入
        int number = amount / itemInfo.MaxStack;
        int rest = amount % itemInfo.MaxStack;
        for (int i = 0; i < number; i++)
        {
            //生成道具实例
            ItemData itemData = GenerateShopItem(itemInfoID);
            itemData.Amount = itemInfo.MaxStack;
            itemData.SetProperty(ItemProperty.Quality,quality);
            // Only new instances are appended. Stacks that were topped up were already in the
            // list.
            goodsList.Add(itemData.ID);

            //生成随机属性
            itemData.GenerateRandomProperty(null);
            //设置耐久度
            itemData.UpdateDurability();
        }
        if (rest > 0)
        {
            //生成道具实例
            ItemData itemData = GenerateShopItem(itemInfoID);
            itemData.Amount = rest;
            itemData.SetProperty(ItemProperty.Quality,quality);
            goodsList.Add(itemData.ID);

            //生成随机属性
            itemData.GenerateRandomProperty(null);
            //设置耐久度
            itemData.UpdateDurability();
        }
    }

    /// <summary>
    /// Creates and registers one equipment instance with amount 1. An unknown ID or any other item
    /// type returns false with itemData null, and no ID is used up.
    /// </summary>
    public bool TryGenerateEquipmentFromInfo(string itemInfoID, int quality, bool randomProperty, out ItemData itemData)
    {
        itemData = null;
        if (!TryGetItemInfo(itemInfoID, out ItemInfo itemInfo))
        {
            return false;
        }
        switch((ItemType)itemInfo.Type)
        {
            case ItemType.Equipment:
                break;
            default:
                return false;
        }

        //生成道具实例
        itemData = GenerateItem(itemInfoID);
        itemData.Amount = 1;
        itemData.SetProperty(ItemProperty.Quality, quality);
        if (randomProperty)
        {
            itemData.GenerateRandomProperty(null);
        }
        //设置耐久度
        itemData.UpdateDurability();

        return true;
    }

    /// <summary>
    /// Makes a new registered instance with its own ID, then copies the amount, the properties and
    /// the optional collections into new dictionaries and lists. Later changes to one instance's
    /// collections do not add or remove entries in the other's.
    /// </summary>
    public ItemData CloneItemData(ItemData originItemData, bool cloneVariable = false)
    {
        ItemData newItemData = GenerateItem(originItemData.InfoID);
        newItemData.Amount = originItemData.Amount;
        foreach (var propKV in originItemData.PropertyMap)
        {
            newItemData.PropertyMap[propKV.Key] = propKV.Value;
        }
        if (originItemData.CustomStringValues != null)
        {
            newItemData.CustomStringValues = new Dictionary<int, string>();
            foreach (var strValuePair in originItemData.CustomStringValues)
            {
                newItemData.CustomStringValues[strValuePair.Key] = strValuePair.Value;
            }
        }
        if (originItemData.CustomIntValues != null)
        {
            newItemData.CustomIntValues = new Dictionary<int, int>();
            foreach (var intValuePair in originItemData.CustomIntValues)
            {
                newItemData.CustomIntValues[intValuePair.Key] = intValuePair.Value;
            }
        }
        if (originItemData.EnchaseList != null)
        {
            newItemData.EnchaseList = new List<string>();
            foreach (var enchaseItemID in originItemData.EnchaseList)
            {
                newItemData.EnchaseList.Add(enchaseItemID);
            }
        }
        if (originItemData.RandomPropertyList != null)
        {
            newItemData.RandomPropertyList = new List<RandomPropertyData>();
            newItemData.RandomPropertyList.AddRange(originItemData.RandomPropertyList);
        }

        if (originItemData.ContainPoison != null)
        {
            newItemData.ContainPoison = new MixedPoison
            {
                SkillLevel = originItemData.ContainPoison.SkillLevel,
                EmpoisonChrID = originItemData.ContainPoison.EmpoisonChrID,
                PoisonEffects = new List<PoisonEffectData>(),
            };
            newItemData.ContainPoison.PoisonEffects.AddRange(originItemData.ContainPoison.PoisonEffects);
        }

        // The original's trigger variables are copied only when asked for and only when the
        // original has a variable map.
        if (cloneVariable && SingletonMonoBehaviour<TriggerModel>.Instance.TryGetVariableMap(VariableFlag.Item, originItemData.ID, out var map))
        {
            SingletonMonoBehaviour<TriggerModel>.Instance.SetVariableMap(VariableFlag.Item, newItemData.ID, map);
        }

        return newItemData;
    }

    /// <summary>
    /// Splits amount into clones in the same way GenerateItemDataFromInfo splits new items. The
    /// original keeps its own amount, and an unknown info adds nothing.
    /// </summary>
    public void CloneItemData(ItemData originItemData, int amount, bool cloneVariable, List<ItemData> itemDatas)
    {
        if (!TryGetItemInfo(originItemData?.InfoID, out var info))
        {
            return;
        }
        //总量除以可叠加量得出道具个数，剩余量作为一个新道具加入
        int number = amount / info.MaxStack;
        int rest = amount % info.MaxStack;
        for (int i = 0; i < number; i++)
        {
            ItemData newItemData = CloneItemData(originItemData, cloneVariable);
            newItemData.Amount = info.MaxStack;
            itemDatas.Add(newItemData);
        }
        if (rest > 0)
        {
            ItemData newItemData = CloneItemData(originItemData, cloneVariable);
            newItemData.Amount = rest;
            itemDatas.Add(newItemData);
        }
    }

    /// <summary>
    /// The name comes from the instance when one is given and from the info's Name text otherwise.
    /// The inventory type is used as an index into the gain message table.
    /// </summary>
    public void ShowItemGainMessage(InventoryType inventoryType, MsgShowType msgType, ItemInfo itemInfo, ItemData itemData, int amount)
    {
        if (msgType == MsgShowType.None)
        {
            return;
        }
        var itemUnit = GetItemUnitInfo(itemInfo.GetProperty(ItemProperty.ItemUnit));
        string itemName = itemData != null ? itemData.GetName() : itemInfo.GetText("Name");
        if (msgType == MsgShowType.All || msgType == MsgShowType.Record)
        {
            string msg = Singleton<LocalizationManager>.Instance.FormatTextID(ConstText.ItemGain[(int)inventoryType], itemName, amount.ToString());
            SingletonMonoBehaviour<RecordModel>.Instance.AddRecord(RecordType.System, msg);
        }
        if (msgType == MsgShowType.All || msgType == MsgShowType.FloatText)
        {
            SingletonMonoBehaviour<RecordModel>.Instance.ShowItemGainFloatText(itemName, amount);
        }
    }

    /// <summary>
    /// Mirror of ShowItemGainMessage that uses the consumed message table and the consumed floating
    /// text.
    /// </summary>
    public void ShowItemConsumedMessage(InventoryType inventoryType, MsgShowType msgType, ItemInfo itemInfo, ItemData itemData, int amount)
    {
        if (msgType == MsgShowType.None)
        {
            return;
        }
        var itemUnit = GetItemUnitInfo(itemInfo.GetProperty( ItemProperty.ItemUnit));
        string itemName = itemData != null? itemData.GetName() : itemInfo.GetText("Name");
        if (msgType == MsgShowType.All || msgType == MsgShowType.Record)
        {
            string msg = Singleton<LocalizationManager>.Instance.FormatTextID(ConstText.ItemConsumed[(int)inventoryType], itemName, amount.ToString());
            SingletonMonoBehaviour<RecordModel>.Instance.AddRecord(RecordType.System, msg);
        }
        if (msgType == MsgShowType.All || msgType == MsgShowType.FloatText)
        {
            SingletonMonoBehaviour<RecordModel>.Instance.ShowItemConsumedFloatText(itemName, amount);
        }
    }

    /// <summary>
    /// srcItem loses exactly what targetItem gains. Worked case: MaxStack 20, target holding 15 and
    /// a request of 8 give spare room of 5, so 5 move and 3 is returned.
    /// </summary>
    public int MergeItem(ItemInfo srcItemInfo, ItemData srcItem, ItemData targetItem, int mergeAmount)
    {
        // The return value is the amount still not merged. On any refusal the full request comes
        // back unchanged.
        int rest = mergeAmount;
        if (!CanMerge(srcItem, targetItem))
        {
            return rest;
        }

        // Spare room is measured against the source info's MaxStack. CanMerge has already required
        // both items to share an InfoID, so the limit is the same for both.
        int spareCapacity = srcItemInfo.MaxStack - targetItem.Amount;
        if (spareCapacity <= 0)
        {
            return rest;
        }

        int moveAmount = Mathf.Min(spareCapacity, rest);
        targetItem.Amount += moveAmount;
        srcItem.Amount -= moveAmount;
        rest -= moveAmount;

        return rest;
    }

    /// <summary>
    /// Rejects a null item, an amount below 1 or an unknown info, then calls the list overload and
    /// sorts the target list only when asked to.
    /// </summary>
    public void MoveItem(ItemData itemData, int moveAmount, List<int> fromList, List<int> toList, bool sort)
    {
        if (itemData == null)
        {
            return;
        }
        if (moveAmount < 1)
        {
            return;
        }
        if (!TryGetItemInfo(itemData.InfoID, out var itemInfo))
        {
            return;
        }

        // The list count is read before the move so that sorting only runs when a new entry was
        // added, not when the amount only merged into existing stacks.
        int oldItemCount = toList.Count;
        bool changed = this.MoveItem(itemData, itemInfo, moveAmount, fromList, toList);
        if (sort && changed && toList.Count > oldItemCount)
        {
            ItemSorter.Sort(toList);
        }
    }

    /// <summary>
    /// Works on lists of instance IDs. It returns true once the item was processed, even when the
    /// whole amount merged into existing stacks and no new entry was added.
    /// </summary>
    public bool MoveItem(ItemData itemData, ItemInfo itemInfo, int amount, IList<int> fromList, IList<int> toList)
    {
        // An item already in the target list counts as not moved, so callers see false and the
        // sort in the wrapper overload is skipped.
        if (toList.Contains(itemData.ID))
        {
            return false;
        }
        // The move is capped at the amount actually held, so asking for more than the stack holds
        // moves only what is there.
        int moveAmount = Mathf.Min(amount, itemData.Amount);
        // Items with a stack size of 1 never merge, so they always move as whole separate entries.
        if (itemInfo.MaxStack > 1)
        {
            foreach (int tarId in toList)
            {
                // Target entries with no valid instance are skipped instead of being merged into.
                if (!this.TryGetValidItemData(tarId, out var targetItem))
                {
                    continue;
                }
                // Each merge returns what is still left to place; the loop stops once everything
                // has been stacked onto existing entries in the target list.
                moveAmount = this.MergeItem(itemInfo, itemData, targetItem, moveAmount);
                if (moveAmount <= 0)
                {
                    break;
                }
            }
        }
        //物品没有全部叠加，留下的处理方式：1.要么新建一个加入列表作为新物品，2.留在原来列表
        if (moveAmount > 0)
        {
            // With only part of the stack moving, the source keeps the remainder and a clone
            // carrying the moved amount goes into the target. For example, 10 in hand with 4
            // moving leaves 6 behind and adds a new 4-stack.
            if (itemData.Amount > moveAmount)
            {
                itemData.Amount -= moveAmount;
                // The clone gets a new registered ID. The source keeps its ID and its place in
                // fromList, holding the smaller amount.
                ItemData newItem = CloneItemData(itemData);
                newItem.Amount = moveAmount;
                toList.Add(newItem.ID);
            }
            else
            {
                // When the whole stack moves, the same instance changes lists instead of being
                // cloned, so its ID stays the same.
                fromList?.Remove(itemData.ID);
                toList.Add(itemData.ID);
            }
        }
        else if (itemData.Amount <= 0)
        {
            //移动完之后，数量为0，也删除
            fromList?.Remove(itemData.ID);
            // Every unit merged away, so the emptied source is deleted from the map. fromList may
            // be null when the source sits in no list. When only part merged, the source keeps the
            // rest and stays where it is.
            DeleteItem(itemData, ItemStorageType.None);
        }

        return true;
    }

    /// <summary>
    /// Base of 80 plus tenacity times factor, truncated toward zero. Tenacity 50 with factor 1.5
    /// gives 80 + 75 = 155.
    /// </summary>
    public int CalcMaxDurability(int tenacity, double factor)
    {
        return (int)(80f + tenacity * factor);
    }

    /// <summary>
    /// Moves every backpack item except vehicles into the vault. All IDs are gathered into a
    /// separate list before any move starts.
    /// </summary>
    public void MoveBackpackItemWhenBackHome()
    {
        using (ListPool<int>.Block(out var list))
        {
            //存储买来的物资
            var backpack = this.Inventory[InventoryType.Backpack];

            // The backpack enumerates as pairs of item type and ID list. The Vehicle key is
            // skipped, so vehicles stay in the backpack.
            foreach (var kv in backpack)
            {
                if (kv.Key == (int)ItemType.Vehicle)
                {
                    continue;
                }
                list.AddRange(kv.Value);
            }
            this.Inventory.MoveInventoryItems(list, false, InventoryType.Backpack, InventoryType.Vault);
        }
    }

    /// <summary>
    /// Creates map entities for amount units of an item at a location and region, and returns them.
    /// An unknown info returns an empty list without changing anything.
    /// </summary>
    public List<MapEntityData> DropItemInMap(ItemData itemData, int amount, string locationID, string regionID)
    {
        List<MapEntityData> list = new List<MapEntityData>();
        if(!TryGetItemInfo(itemData.InfoID, out var itemInfo))
        {
            return list;
        } 
        int restAmount = itemData.Amount;
        int targetID;

        // Dropping the whole stack places the instance itself. A partial drop splits off a clone
        // so the original can stay in the inventory.
        if (restAmount == amount)
        {
            targetID = itemData.ID;
        }
        else
        {
            //兼容消耗品(这个物品实例，已经被放到地图上操作目标不能是这个物品实例)
            itemData.Amount = restAmount - amount;
            // Worked case: a stack of 10 dropping 3 keeps 7, and a new registered clone set to 3
            // becomes the entity's target.
            var newItemData = this.CloneItemData(itemData);
            newItemData.Amount = amount;
            targetID = newItemData.ID;
        }

        SingletonMonoBehaviour<MapEntityModel>.Instance.CreateEntityDataWithTargetID(itemData.InfoID, amount, list, targetID);
        foreach (var entityData in list)
        {
            SingletonMonoBehaviour<MapModel>.Instance.MoveEntity(locationID, regionID, entityData);
        }
        return list;
    }

    public int GetInventoryItemAmountByProduceModel(string infoID)
    {
        // While the cache exists, each count is computed once and reused, so later vault changes
        // do not show up while that entry stays cached.
        if(SingletonMonoBehaviour<CharacterModel>.Instance.ItemCountCacheMap == null)
        {
            return Inventory[InventoryType.Vault].GetItemAmount(infoID, true);
        }

        // Counts are cached in the character model only while that cache exists. Without it, the
        // vault is queried every time.
        if (!SingletonMonoBehaviour<CharacterModel>.Instance.ItemCountCacheMap.TryGetValue(infoID, out var amount))
        {
            amount = Inventory[InventoryType.Vault].GetItemAmount(infoID, true);
            SingletonMonoBehaviour<CharacterModel>.Instance.ItemCountCacheMap[infoID] = amount;
        }

        return amount;
    }


    /// <summary>
    /// 合成物品
    /// </summary>
    /// <param name="recipe"></param>
    /// <param name="amount"></param>
    public void SynthetizeItem(string recipeInfoID, int amount)
    {
        // The recipe is looked up by ID and may be null. The overload below then does nothing.
        RecipeInfo recipe = SingletonMonoBehaviour<RecipeModel>.Instance.GetRecipeInfoByID(recipeInfoID);
        SynthetizeItem(recipe, amount);
    }

    /// <summary>
    /// With a recipe, each material is taken from the vault with messages turned off
    /// (MsgShowType.None).
    /// </summary>
    public void SynthetizeItem(RecipeInfo recipe, int amount)
    {
        if (recipe != null)
        {
            foreach (var material in recipe.Materials)
            {
                // Materials are used up at their per-craft amount times the number of crafts, and
                // no sufficiency check is made here.
                Inventory.ConsumeItemByInfoID(InventoryType.Vault, material.InfoID, material.Amount * amount, true, MsgShowType.None);
            }
        }
    }

    /// <summary>
    /// Clears missingMaterials and fills it with every short material, so the caller gets the full
    /// list instead of only the first failure. The recipe must not be null.
    /// </summary>
    public bool HasEnoughMaterials(RecipeInfo recipe, List<string> missingMaterials)
    {
        missingMaterials.Clear();
        foreach (var material in recipe.Materials)
        {
            if (Inventory[InventoryType.Vault].CompareItemAmount(material.InfoID, true, material.Amount, CompareType.Less))
            {
                missingMaterials.Add(material.InfoID);
            }
        }

        return missingMaterials.Count == 0;
    }

    public bool HasEnoughMaterials(string recipeID)
    {
        var recipe = SingletonMonoBehaviour<RecipeModel>.Instance.GetRecipeInfoByID(recipeID);
        return HasEnoughMaterials(recipe);
    }

    /// <summary>
    /// Stops at the first short material. A null recipe counts as not enough.
    /// </summary>
    public bool HasEnoughMaterials(RecipeInfo recipe)
    {
        if (recipe != null)
        {
            foreach (var material in recipe.Materials)
            {
                if (Inventory[InventoryType.Vault].CompareItemAmount(material.InfoID, true, material.Amount, CompareType.Less))
                {
                    return false;
                }
            }
            return true;
        }
        return false;
    }

    public ItemFilter GetItemFilter()
    {
        if (this.ItemFilterPool.Count > 0)
        {
            // Pooled filters are reset when they are handed out, not when they are recycled.
            var itemFilter = this.ItemFilterPool.Pop();
            itemFilter.Reset();
            return itemFilter;
        }
        else
        {
            // New filters go through the same Reset, so both paths hand out a filter in the same
            // starting state.
            var itemFilter = new ItemFilter();
            itemFilter.Reset();
            return itemFilter;
        }
    }

    /// <summary>
    /// The filter is pushed as it is. Another caller can receive and reset it, so the one recycling
    /// it must not keep using it.
    /// </summary>
    public void RecycleItemFilter(ItemFilter filter)
    {
        this.ItemFilterPool.Push(filter);
    }

    /// <summary>
    /// One filter per building, saved in user data. It is created on first request with empty
    /// subtype and grade sets, then Reset.
    /// </summary>
    public ItemFilter GetInventoryItemFilter(int buildingID)
    {
        if (mUserData.SchoolInventoryItemFilterMap == null)
        {
            mUserData.SchoolInventoryItemFilterMap = new Dictionary<int, ItemFilter>();
        }
        if (!mUserData.SchoolInventoryItemFilterMap.TryGetValue(buildingID, out var itemFilter))
        {
            itemFilter = new ItemFilter {
                SubTypeSet = new HashSet<int>(),
                GradeSet = new HashSet<int>(),
            };
            itemFilter.Reset();
            mUserData.SchoolInventoryItemFilterMap[buildingID] = itemFilter;
        }
        return itemFilter;
    }

    /// <summary>
    /// Same as GetInventoryItemFilter, but kept in a separate map, so a building's goods and
    /// inventory filters are independent.
    /// </summary>
    public ItemFilter GetGoodsItemFilter(int buildingID)
    {
        if (mUserData.SchoolGoodsItemFilterMap == null)
        {
            mUserData.SchoolGoodsItemFilterMap = new Dictionary<int, ItemFilter>();
        }
        if (!mUserData.SchoolGoodsItemFilterMap.TryGetValue(buildingID, out var itemFilter))
        {
            itemFilter = new ItemFilter
            {
                SubTypeSet = new HashSet<int>(),
                GradeSet = new HashSet<int>(),
            };
            itemFilter.Reset();
            mUserData.SchoolGoodsItemFilterMap[buildingID] = itemFilter;
        }
        return itemFilter;
    }

    /// <summary>
    /// 装备位置
    /// </summary>
    /// <param name="equipPositionID"></param>
    /// <returns></returns>
    public EquipmentPositionInfo GetEquipmentPositionInfo(int equipPositionID)
    {
        // There is no range check here, so the ID must exist in the position table.
        return this.mGameData.equipmentPositionInfos[equipPositionID];
    }

    /// <summary>
    /// 获取装备类型信息
    /// </summary>
    /// <returns></returns>
    public EquipmentTypeInfo GetEquipmentTypeInfo(int equipType)
    {
        // Out-of-range types return null, which GetEquipInfoListByPos handles with the
        // null-conditional check.
        if (equipType >= 0 && equipType < this.mGameData.equipmentTypeInfos.Length)
        {
            return this.mGameData.equipmentTypeInfos[equipType];
        }
        return null;
    }

    /// <summary>
    /// Returns the localized name of a property key, or an empty string when the key has no
    /// property info.
    /// </summary>
    public string GetPropertyName(string propKey)
    {
        string name = string.Empty;
        if (this.mGameData.PropertyInfoMap.TryGetValue(propKey, out var itemPropertyInfo))
        {
            name = Singleton<LocalizationManager>.Instance.GetText(itemPropertyInfo.NameID);
        }
        return name;
    }

    public bool TryGetPropertyInfo(string key, out ItemPropertyInfo info)
    {
        return this.mGameData.PropertyInfoMap.TryGetValue(key, out info);
    }

    /// <summary>
    /// Builds a new, sorted list of equipment infos whose equipment type maps to the given
    /// position.
    /// </summary>
    public List<ItemInfo> GetEquipInfoListByPos(int equipPos)
    {
        List<ItemInfo> list = new List<ItemInfo>();
        Dictionary<string, ItemInfo> allItemInfoMap = GetAllItemInfoMap();

        foreach (var kv in allItemInfoMap)
        {
            ItemInfo itemInfo = kv.Value;
            if (itemInfo.Type == (int)ItemType.Equipment)
            {
              EquipmentTypeInfo equipmentTypeInfo = GetEquipmentTypeInfo(itemInfo.GetEquipType());
              if (equipmentTypeInfo?.equipPos == equipPos)
              {
                list.Add(itemInfo);
              }
            }
        }
        ItemInfoSorter.Sort(list);
        return list;
    }

    /// <summary>
    /// Also filters by gender flag. Unlike the position-only query, this list is not sorted.
    /// </summary>
    public List<ItemInfo> GetEquipInfoListByPosAndGender(int equipPos, int gender)
    {
        List<ItemInfo> list = new List<ItemInfo>();
        Dictionary<string, ItemInfo> allItemInfoMap = GetAllItemInfoMap();

        foreach (var kv in allItemInfoMap)
        {
            ItemInfo itemInfo = kv.Value;
            if (itemInfo.Type == (int)ItemType.Equipment)
            {
                // Unlike GetEquipInfoListByPos, there is no null check here, so an equipment item
                // with an invalid equip type throws.
                EquipmentTypeInfo equipmentTypeInfo = GetEquipmentTypeInfo(itemInfo.GetEquipType());
                if (equipmentTypeInfo.equipPos == equipPos
                    && itemInfo.GenderFlag.IsMatchGender(gender))
                {
                    list.Add(itemInfo);
                }
            }
        }
        return list;
    }

    /// <summary>
    /// A type of -1 matches every type, and a modID of 0 matches every mod. Results are appended,
    /// and then the whole list, including entries that were already in it, is sorted.
    /// </summary>
    public void GetItemInfoListByType(int type, List<ItemInfo> list, ulong modID = 0)
    {
        var itemInfos = GetAllItemInfoMap();
        if (type == -1)
        {
            foreach (var kv in itemInfos)
            {
                if (modID == 0 || modID == kv.Value.ModID)
                {
                    list.Add(kv.Value);
                }
            }
        }
        else
        {
            foreach (var kv in itemInfos)
            {
                if (kv.Value.Type == type)
                {
                    if (modID == 0 || modID == kv.Value.ModID)
                    {
                        list.Add(kv.Value);
                    }
                }
            }
        }
        ItemInfoSorter.Sort(list);
    }

    /// <summary>
    /// Same filters as GetItemInfoListByType, but on SubType, and the list is not sorted.
    /// </summary>
    public void GetItemInfoListBySubType(int type, List<ItemInfo> list, ulong modID)
    {
        var itemInfos = GetAllItemInfoMap();
        if (type == -1)
        {
            foreach (var kv in itemInfos)
            {
                if (modID == 0 || kv.Value.ModID == modID)
                {
                    list.Add(kv.Value);
                }
            }
        }
        else
        {
            foreach (var kv in itemInfos)
            {
                if ((modID == 0 || kv.Value.ModID == modID) && kv.Value.SubType == type)
                {
                    list.Add(kv.Value);
                }
            }
        }
    }

    /// <summary>
    /// 根据概率随机生成一个品质
    /// </summary>
    /// <returns></returns>
    public int RandomQuality()
    {
        // Roulette selection: each quality's chance is subtracted in turn. For example, with
        // chances 0.5 and 0.3, a roll of 0.6 becomes 0.1 after the first subtraction and picks
        // index 1. A leftover roll falls to the last quality.
        float random = UnityEngine.Random.value;
        for (int i = 0; i < this.mGameData.QualityInfos.Length; i++)
        {
            float itemRate = this.mGameData.QualityInfos[i].GenerateChance;
            if (random < itemRate)
            {
                return i;
            }
            random -= itemRate;
        }
        return this.mGameData.QualityInfos.Length - 1;
    }

    /// <summary>
    /// Appends candidates in table order without clearing the list. Special properties are always
    /// left out, and a property must pass the grade, subtype and martial checks below.
    /// </summary>
    public void GetRandomPropertyList(ItemInfo itemInfo, string martialID, List<BaseRandomProperty> result)
    {
        int grade = itemInfo.Grade;
        int subType = itemInfo.SubType;
        foreach (var kv in this.mGameData.RandomPropertyMap)
        {
            //筛选条件1:是否附魔属性(已经修改到别处处理)
            //筛选条件2:等级是否匹配
            //筛选条件3:装备类型是否匹配
            //筛选条件4:门派是否匹配
            if (kv.Value.Type == RandomPropertyType.Special)
            {
                //附魔属性已经由其他逻辑处理
                continue;
            }
            // Only properties whose grade range includes the item's grade are kept. A null type
            // list means any subtype is allowed.
            if (kv.Value.MinGrade > grade || kv.Value.MaxGrade < grade)
            {
                continue;
            }
            if (kv.Value.AvailableTypeList != null && !kv.Value.AvailableTypeList.Contains(subType))
            {
                continue;
            }
            if (martialID == null)
            {
                result.Add(kv.Value);
            }
            else
            {
                // With a martial ID given, martial-specific properties must match it, while
                // general properties always qualify.
                if (kv.Value is MartialRandomProperty martialProp)
                {
                    if (martialProp.MartialID == martialID)
                    {
                        result.Add(kv.Value);
                    }
                }
                else
                {
                    result.Add(kv.Value);
                }
            }
        }
    }

    /// <summary>
    /// Clears the list and fills it with the IDs of infos of one subtype that have the given
    /// attributes and a Value of at least minPrice. With the default of -1, zero-priced items pass.
    /// </summary>
    public void GetItemInfoListBySubType(List<string> list, int subType, ItemInfoAttributes attribute, int minPrice = -1)
    {
        list.Clear();
        foreach (var kv in this.mItemInfoMap)
        {
            ItemInfo itemInfo = kv.Value;
            if (itemInfo.SubType == subType)
            {
                var price = itemInfo.GetProperty(ItemProperty.Value);
                if (itemInfo.CheckAttributes(attribute) && price >= minPrice)
                {
                    list.Add(itemInfo.ID);
                }
            }
        }
    }

    /// <summary>
    /// 获取道具类型列表
    /// </summary>
    /// <returns></returns>
    public List<ItemTypeInfo> GetItemTypeInfoList()
    {
        // Returns the live game-data list. SetTypeInfo edits this same list.
        return this.mGameData.ItemTypeInfoList;
    }

    /// <summary>
    /// 获取道具类型中的第i个类型
    /// </summary>
    /// <param name="index"></param>
    /// <returns></returns>
    public ItemTypeInfo GetItemTypeInfo(int index)
    {
        // The index is a position in the list, not a type ID. Out of range returns null.
        if (index >= 0 && index < this.mGameData.ItemTypeInfoList.Count)
        {
            return this.mGameData.ItemTypeInfoList[index];
        }
        return null;
    }

    /// <summary>
    /// 获取道具子类型信息
    /// </summary>
    /// <param name="type"></param>
    /// <returns></returns>
    public SubItemTypeInfo GetSubItemTypeInfo(int type)
    {
        // Unknown subtypes return null. SetItemIcon passes that on with ?. to the sprite lookup.
        this.mGameData.ItemSubTypeInfoMap.TryGetValue(type, out SubItemTypeInfo subItemTypeInfo);
        return subItemTypeInfo;
    }

    /// <summary>
    /// 修改道具类型配置
    /// </summary>
    /// <param name="typeID"></param>
    /// <param name="nameID"></param>
    public void SetTypeInfo(int typeID, int nameID)
    {
        // Every entry with the ID gets the new name, and a new entry is added only when none
        // matches. Worked case: IDs 0, 1 and 2 give a new ID of 3, and an empty list gives 0.
        bool flag = false;
        for (int i = 0; i < this.mGameData.ItemTypeInfoList.Count; i++)
        {
            if (this.mGameData.ItemTypeInfoList[i].ID == typeID)
            {
                this.mGameData.ItemTypeInfoList[i].NameID = nameID;
                flag = true;
            }
        }
        if (!flag)
        {
            // A new type gets the last list entry's ID plus one, which assumes the list is kept in
            // ascending ID order.
            int highestID = 0;
            if (this.mGameData.ItemTypeInfoList.Count > 0)
            {
                int index = this.mGameData.ItemTypeInfoList.Count - 1;
                highestID = this.mGameData.ItemTypeInfoList[index].ID + 1;
            }
            ItemTypeInfo itemTypeInfo = new ItemTypeInfo
            {
                ID = highestID,
                NameID = nameID,
            };
            this.mGameData.ItemTypeInfoList.Add(itemTypeInfo);
        }
    }

    public bool IsItemLocked(int itemDataID)
    {
        return this.LockedItemSet.Contains(itemDataID);
    }

    /// <summary>
    /// Locks live only in the set until SaveGame copies the IDs that still exist into user data.
    /// </summary>
    public void SetItemLocked(int itemDataID, bool locked)
    {
        if (locked)
        {
            this.LockedItemSet.Add(itemDataID);
        }
        else
        {
            this.LockedItemSet.Remove(itemDataID);
        }
    }

    public bool TryGetDefaultWeaponID(int itemSubType, int level, out string infoID)
    {
        // The level is used directly as a list index, and it must be below the list count.
        if (mGameData.DefaultWeaponMap.TryGetValue(itemSubType, out var infoIDList) && infoIDList.Count > level)
        {
            infoID = infoIDList[level];
            return true;
        }
        else
        {
            // On failure infoID is an empty string, not null.
            infoID = string.Empty;
            return false;
        }
    }

    public bool IsPoisonEffectUnlocked(string itemInfoID, string poisonEffectID)
    {
        if (string.IsNullOrEmpty(itemInfoID))
        {
            return false;
        }
        // With no save loaded, every poison effect counts as unlocked.
        if (mUserData == null)
        {
            return true;
        }

        // Unlocks are stored per item info as a list of effect IDs. A missing map or list means
        // nothing is unlocked for that item.
        if (mUserData.UnlockPoisonEffectMap != null && mUserData.UnlockPoisonEffectMap.TryGetValue(itemInfoID, out var list) && list.Contains(poisonEffectID))
        {
            return true;
        }
        return false;
    }

    /// <summary>
    /// Needs a loaded save. The map and the per-item list are created on first use.
    /// </summary>
    public bool UnlockPoisonEffect(string itemInfoID, string poisonEffectID)
    {
        if (string.IsNullOrEmpty(itemInfoID))
        {
            return false;
        }

        if (mUserData.UnlockPoisonEffectMap == null)
        {
            mUserData.UnlockPoisonEffectMap = new Dictionary<string, List<string>>();
        }

        if (!mUserData.UnlockPoisonEffectMap.TryGetValue(itemInfoID, out var idList))
        {
            idList = new List<string>();
            mUserData.UnlockPoisonEffectMap[itemInfoID] = idList;
        }
        if (!idList.Contains(poisonEffectID))
        {
            idList.Add(poisonEffectID);
            return true;
        }
        // Returns true only when the effect was newly unlocked. A duplicate unlock returns false.
        return false;
    }

    public string GetDefaultDigItem()
    {
        // Dig results are generated in batches of 10 and taken from the end of the list. The
        // unused ones are saved, so a reload cannot reroll them.
        if (mUserData.PreGenerate_DigItems.Count == 0)
        {
            for (int i = 0; i < 10; i++)
            {
                // Each result is drawn by weight from Default_Dig_ItemMap, which Validate prunes
                // of IDs that have no info.
                mUserData.PreGenerate_DigItems.Add(Util.GetRandomByWeight(mGameData.Default_Dig_ItemMap));
            }
        }
        var id = mUserData.PreGenerate_DigItems[mUserData.PreGenerate_DigItems.Count - 1];
        mUserData.PreGenerate_DigItems.RemoveAt(mUserData.PreGenerate_DigItems.Count - 1);
        return id;
    }

    public Treasure GetTreasureItem(int grade)
    {
        // The grade is clamped to 1 to 3, matching the lists created in AfterLoadUserData.
        grade = Mathf.Clamp(grade, 1, 3);
        mUserData.PreGenerate_TreasureMap.TryGetValue(grade, out var itemIDs);

        // Fewer than 2 queued treasures refills the queue up to 10 from the game table for that
        // grade.
        if (itemIDs.Count < 2)
        {
            // The game table for the grade must exist and hold entries, because GetRandomValue
            // draws from it. Worked case: 1 queued gives a count of 9, which fills the queue back
            // to 10.
            mGameData.TreasureMap.TryGetValue(grade, out var treasureList);
            int count = 10 - itemIDs.Count;
            for (int i = 0; i < count; i++)
            {
                itemIDs.Add(treasureList.GetRandomValue());
            }
        }

        var result = itemIDs[itemIDs.Count - 1];
        itemIDs.RemoveAt(itemIDs.Count - 1);
        return result;
    }

    /// <summary>
    /// Picks a random base-game map of type Suburd and a random spawn region in it, and stores both
    /// on the item as custom string values.
    /// </summary>
    public void InitTreasureMap(ItemData treasureMap)
    {
        string chooseLocationName;
        string chooseRegionName;

        using (ListPool<string>.Block(out var codedSceneList))
        {
            foreach (var kv in SingletonMonoBehaviour<MapModel>.Instance.GetAllMapInfos())
            {
                var mapInfo = kv.Value;
                // Treasure locations are drawn only from base-game maps of the Suburd type.
                if (mapInfo.ModID != 0)
                {
                    //模组区域的宝藏暂时先不提出来
                    continue;
                }
                if (mapInfo.MapType != MapInfoType.Suburd)
                {
                    //只有城外区域有宝藏
                    continue;
                }
                codedSceneList.Add(kv.Key);
            }
            // At least one map must qualify, because the random pick draws from this list.
            chooseLocationName = codedSceneList.GetRandomValue();
            chooseRegionName = SingletonMonoBehaviour<MapModel>.Instance.GetRandomSpawnRegionID(chooseLocationName);
        }

        //设置宝藏信息参数
        treasureMap.SetCustomStringValue(ItemStringValueType.TreasureLocation, chooseLocationName);
        treasureMap.SetCustomStringValue(ItemStringValueType.TreasureRegion, chooseRegionName);
    }

    /// <summary>
    /// Creates, registers and saves a new info with default values, plus a map entity info with the
    /// same ID. An ID that is already taken returns null and changes nothing.
    /// </summary>
    public ItemInfo AddItemInfo(int itemType, string itemInfoID, ulong modID = 0UL)
    {
        ItemInfo itemInfo = null;
        if (!this.mItemInfoMap.ContainsKey(itemInfoID))
        {
            itemInfo = new ItemInfo
            {
                ModID = modID,
                Type = itemType,
                Properties = new Dictionary<string, int>(),
                MaxStack = 1,
                StringFields = new Dictionary<int, string>(),
            };
            
            // A new info starts with every gender flag set, so any character can use it.
            itemInfo.GenderFlag = GenderRequirement.Male | GenderRequirement.Female | GenderRequirement.Animal | GenderRequirement.Eunuch | GenderRequirement.Robot;
            // Medicine and cooked food are made usable. Cooked food also becomes a food resource
            // with a hunger restore effect whose value string starts empty.
            if (itemType == (int)ItemType.Medicine || itemType == (int)ItemType.CookedFood)
            {
                itemInfo.Attributes = ItemInfoAttributes.Useable;
                if(itemType == (int)ItemType.CookedFood)
                {
                    itemInfo.Properties["ResourceType"] = (int)ResourceType.Food;
                    itemInfo.AddProperties = new List<AdditionalProperty>()
                    {
                        new AdditionalProperty
                        {
                            property = CharacterPropertyType.Hunger,
                            effectType = PropertyEffectType.Restore,
                            Value = new VariableValue
                            {
                                value = string.Empty,
                            }
                        }
                    };
                }
            }
            itemInfo.ID = itemInfoID;
            
            // Every property marked as Base starts at 0, so every info holds the full base key
            // set.
            Array array = Enum.GetValues(typeof(ItemProperty));
            foreach (ItemProperty value in array)
            {
                if (value.CheckUsage(ItemPropertyType.Base))
                {
                    itemInfo.Properties.Add(value.FastToString((int)value), 0);
                }
            }

            //Name和Desc文本
            var languageData = new LanguageData
            {
                Type = (int)LocalizationType.Item,
                ID = itemInfoID,
                Map = new Dictionary<string, string>
                {
                    {
                        "Name",
                        "item " + itemInfoID
                    },
                    {
                        "Desc",
                        "desc " + itemInfoID
                    }
                }
            };
            itemInfo.SetLanguageData(languageData);

            // The info is registered before SaveItemInfo runs, because SaveItemInfo looks the info
            // up in the map by ID and would otherwise save nothing.
            mItemInfoMap.Add(itemInfoID, itemInfo);

            SaveItemInfo(itemInfo.ID);

            var entityInfo = SingletonMonoBehaviour<MapEntityModel>.Instance.GenerateEntityInfo(itemInfo.ID, MapEntityType.Item, modID);
            SingletonMonoBehaviour<MapEntityModel>.Instance.SaveEntityInfo(entityInfo.ID);
        }
        return itemInfo;
    }

    /// <summary>
    /// Like AddItemInfo, but the new info is a clone of an existing one under a new ID and mod.
    /// Returns null when the ID is already taken.
    /// </summary>
    public ItemInfo CopyItemInfo(ItemInfo originItemInfo, string itemInfoID, ulong modID = 0UL)
    {
        ItemInfo itemInfo = null;
        if (!mItemInfoMap.ContainsKey(itemInfoID))
        {
            // The trigger ModIDs are changed afterwards on the clone, so the copy's triggers
            // belong to the target mod.
            itemInfo = originItemInfo.CloneObject(false);
            itemInfo.ID = itemInfoID;
            itemInfo.ModID = modID;
            mItemInfoMap.Add(itemInfoID, itemInfo);
            if (itemInfo.TriggerMap != null)
            {
                //将拷贝出来的道具的触发器的modID也修改
                foreach (var trigKV in itemInfo.TriggerMap)
                {
                    trigKV.Value.ModID = modID;
                }
            }
            
            //Name和Desc文本
            var languageData = originItemInfo.GetLanguageData().CloneObject(true);
            // The copy gets its own text object, re-keyed to the new ID before it is attached.
            languageData.ID = itemInfoID;
            itemInfo.SetLanguageData(languageData);

            SaveItemInfo(itemInfo.ID);

            var entityInfo = SingletonMonoBehaviour<MapEntityModel>.Instance.GenerateEntityInfo(itemInfo.ID, MapEntityType.Item, modID);
            SingletonMonoBehaviour<MapEntityModel>.Instance.SaveEntityInfo(entityInfo.ID);
        }
        return itemInfo;
    }

    /// <summary>
    /// Deletes the info's whole folder at the location its ModID maps to and drops it from the map.
    /// Map entity info is handled separately, as SetItemInfoID does.
    /// </summary>
    public void DeleteItemInfo(string infoID)
    {
        if (mItemInfoMap.TryGetValue(infoID, out var itemInfo))
        {
            var dataType = Custom.Distribution.ModManager.GetDataTypeByModID(itemInfo.ModID);
            Singleton<DataManager>.Instance.DeleteDir(ItemInfoDir + infoID, dataType, null, itemInfo.ModID);
            mItemInfoMap.Remove(infoID);
        }
    }

    /// <summary>
    /// Renames an info ID when targetID is non-null, or deletes it when targetID is null. It then
    /// rewrites references in entity infos, school lists, characters, character settings, recipes,
    /// challenges, triggers, random quests, shops, the point store and the mine table, saving each
    /// model that changed. Returns true only when the source existed.
    /// </summary>
    public bool SetItemInfoID(string srcID, string targetID)
    {
        bool result = false;
        if (srcID != targetID)
        {
            // Renaming to an ID that already exists is refused. A null target means the item is
            // deleted and every reference to it is removed.
            if (targetID != null && mItemInfoMap.ContainsKey(targetID))
            {
                return false;
            }

            if (mItemInfoMap.TryGetValue(srcID, out var itemInfo))
            {
                ulong modID = itemInfo.ModID;

                if (targetID != null)
                {
                    // The info is re-keyed and saved under the new ID before DeleteItemInfo
                    // removes the old key and directory. Because it is the same object, the old
                    // entry has to be removed after the new one is stored.
                    itemInfo.ID = targetID;
                    var languageData = itemInfo.GetLanguageData();
                    languageData.ID = targetID;
                    mItemInfoMap[targetID] = itemInfo;
                    SaveItemInfo(targetID);
                }
                DeleteItemInfo(srcID);

                //修改对应的entityInfo
                var entityInfoMap = SingletonMonoBehaviour<MapEntityModel>.Instance.GetALLMapEntityInfoMap();
                // The entity info is keyed by the item ID. A null target is also passed on to
                // SetEntityInfoID.
                if (entityInfoMap.TryGetValue(srcID, out var entityInfo))
                {
                    if (targetID != null)
                    {
                        entityInfo.TargetID = targetID;
                    }
                    SingletonMonoBehaviour<MapEntityModel>.Instance.SetEntityInfoID(entityInfo.ID, targetID);
                }

                //检查随机列表
                bool changed = false;
                // Backward loops allow RemoveAt in the delete case. With a target, the entry is
                // replaced in place.
                for (int i = SingletonMonoBehaviour<SchoolModel>.Instance.mGameData.RandomMedicineList.Count - 1; i >= 0; i--)
                {
                    if (SingletonMonoBehaviour<SchoolModel>.Instance.mGameData.RandomMedicineList[i].Equals(srcID))
                    {
                        if (targetID != null)
                        {
                            SingletonMonoBehaviour<SchoolModel>.Instance.mGameData.RandomMedicineList[i] = targetID;
                        }
                        else
                        {
                            SingletonMonoBehaviour<SchoolModel>.Instance.mGameData.RandomMedicineList.RemoveAt(i);
                        }
                        changed = true;
                    }
                }
                for (int i = SingletonMonoBehaviour<SchoolModel>.Instance.mGameData.RandomEquipList.Count - 1; i >= 0; i--)
                {
                    if (SingletonMonoBehaviour<SchoolModel>.Instance.mGameData.RandomEquipList[i].Equals(srcID))
                    {
                        if (targetID != null)
                        {
                            SingletonMonoBehaviour<SchoolModel>.Instance.mGameData.RandomEquipList[i] = targetID;
                        }
                        else
                        {
                            SingletonMonoBehaviour<SchoolModel>.Instance.mGameData.RandomEquipList.RemoveAt(i);
                        }
                        changed = true;
                    }
                }
                if (changed)
                {
                    SingletonMonoBehaviour<SchoolModel>.Instance.SaveByEditor();
                }

                //修改弟子设置列表
                if (targetID != null)
                {
                    // A rename rewrites InfoID in each character's equip map. A delete removes
                    // those slots instead, in the branch below.
                    foreach (var kv in SingletonMonoBehaviour<CharacterModel>.Instance.mChrInfoMap)
                    {
                        CharacterInfo chrInfo = kv.Value;
                        changed = false;
                        foreach (var equipKV in chrInfo.EquipMap)
                        {
                            var equipData = equipKV.Value;
                            if (equipData.InfoID.Equals(srcID))
                            {
                                equipData.InfoID = targetID;
                                changed = true;
                            }
                        }
                        if (changed)
                        {
                            SingletonMonoBehaviour<CharacterModel>.Instance.SaveChrInfo(chrInfo.ID);
                        }
                    }
                }
                else
                {
                    foreach (var kv in SingletonMonoBehaviour<CharacterModel>.Instance.mChrInfoMap)
                    {
                        CharacterInfo chrInfo = kv.Value;
                        changed = false;
                        using (ListPool<int>.Block(out var removeList))
                        {
                            foreach (var equipKV in chrInfo.EquipMap)
                            {
                                var equipData = equipKV.Value;
                                if (equipData.InfoID.Equals(srcID))
                                {
                                    removeList.Add(equipKV.Key);
                                    changed = true;
                                }
                            }
                            foreach (var key in removeList)
                            {
                                chrInfo.EquipMap.Remove(key);
                            }
                        }

                        using (ListPool<int>.Block(out var wearlessKeyList))
                        {
                            // Clothes lists emptied by the delete are removed from ClothMap, and a
                            // ClothMap left with no entries becomes null.
                            if (chrInfo.Preset != null && chrInfo.Preset.ClothMap != null)
                            {
                                foreach (var kv1 in chrInfo.Preset.ClothMap)
                                {
                                    for (int i = kv1.Value.Count - 1; i >= 0; i--)
                                    {
                                        if (kv1.Value[i].Equals(srcID))
                                        {
                                            changed = true;
                                            kv1.Value.RemoveAt(i);
                                            if (kv1.Value.Count == 0)
                                            {
                                                wearlessKeyList.Add(kv1.Key);
                                            }
                                        }
                                    }
                                }
                                foreach (var key in wearlessKeyList)
                                {
                                    chrInfo.Preset.ClothMap.Remove(key);
                                }
                                if (chrInfo.Preset.ClothMap.Count == 0)
                                {
                                    chrInfo.Preset.ClothMap = null;
                                }
                            }
                        }

                        // Weapon and armor preset lists are also set to null once the delete
                        // empties them.
                        if (chrInfo.Preset != null && chrInfo.Preset.WeaponList != null)
                        {
                            for (int i = chrInfo.Preset.WeaponList.Count - 1; i >= 0; i--)
                            {
                                if (chrInfo.Preset.WeaponList[i].Equals(srcID))
                                {
                                    changed = true;
                                    chrInfo.Preset.WeaponList.RemoveAt(i);
                                    if (chrInfo.Preset.WeaponList.Count == 0)
                                    {
                                        chrInfo.Preset.WeaponList = null;
                                    }
                                }
                            }
                        }
                        if (chrInfo.Preset != null && chrInfo.Preset.ArmorList != null)
                        {
                            for (int i = chrInfo.Preset.ArmorList.Count - 1; i >= 0; i--)
                            {
                                if (chrInfo.Preset.ArmorList[i].Equals(srcID))
                                {
                                    changed = true;
                                    chrInfo.Preset.ArmorList.RemoveAt(i);
                                    if (chrInfo.Preset.ArmorList.Count == 0)
                                    {
                                        chrInfo.Preset.ArmorList = null;
                                    }
                                }
                            }
                        }

                        if (changed)
                        {
                            SingletonMonoBehaviour<CharacterModel>.Instance.SaveChrInfo(chrInfo.ID);
                        }
                    }
                }

                // 修改弟子的设置
                changed = false;
                if (targetID != null)
                {
                    foreach (var chrSettingMap in SingletonMonoBehaviour<CharacterModel>.Instance.mChrSettingMaps)
                    {
                        foreach (var kv in chrSettingMap)
                        {
                            CharacterSetting chrSetting = kv.Value;
                            if (chrSetting.EquipMap != null)
                            {
                                foreach (var itemKV in chrSetting.EquipMap)
                                {
                                    var itemData = itemKV.Value;
                                    if (itemData.InfoID.Equals(srcID))
                                    {
                                        itemData.InfoID = targetID;
                                        changed = true;
                                    }
                                }
                            }
                        }
                    }
                }
                else
                {
                    foreach (var chrSettingMap in SingletonMonoBehaviour<CharacterModel>.Instance.mChrSettingMaps)
                    {
                        foreach (var kv in chrSettingMap)
                        {
                            CharacterSetting chrSetting = kv.Value;
                            if (chrSetting.EquipMap != null)
                            {
                                using (ListPool<int>.Block(out var removeList))
                                {
                                    foreach (var itemKV in chrSetting.EquipMap)
                                    {
                                        var itemData = itemKV.Value;
                                        if (itemData.InfoID.Equals(srcID))
                                        {
                                            removeList.Add(itemKV.Key);
                                            changed = true;
                                        }
                                    }

                                    foreach (var key in removeList)
                                    {
                                        chrSetting.EquipMap.Remove(key);
                                    }
                                }


                            }
                        }
                    }
                }

                // Settings are saved for the base game and again for the item's mod.
                if (changed)
                {
                    SingletonMonoBehaviour<CharacterModel>.Instance.SaveAllChrSettings(0);
                    SingletonMonoBehaviour<CharacterModel>.Instance.SaveAllChrSettings(modID);
                }

                //检查技巧表
                changed = false;
                if (targetID != null)
                {
                    foreach (var kv in SingletonMonoBehaviour<RecipeModel>.Instance.RecipeInfoMap)
                    {
                        RecipeInfo recipeInfo = kv.Value;
                        if (recipeInfo.ItemInfoID.Equals(srcID))
                        {
                            recipeInfo.ItemInfoID = targetID;
                            changed = true;
                        }
                        // Each recipe replaces or removes only the first matching material.
                        foreach (var mat in recipeInfo.Materials)
                        {
                            if (mat.InfoID == srcID)
                            {
                                mat.InfoID = targetID;
                                changed = true;
                                break;
                            }
                        }
                        // Unlike materials, every matching decoration reference in a recipe is
                        // replaced.
                        if (recipeInfo.RelyDecorations != null)
                        {
                            for (int i = 0; i < recipeInfo.RelyDecorations.Count; i++)
                            {
                                if (recipeInfo.RelyDecorations[i] == srcID)
                                {
                                    changed = true;
                                    recipeInfo.RelyDecorations[i] = targetID;
                                }
                            }
                        }
                    }
                }
                else
                {
                    using (ListPool<string>.Block(out var removeList))
                    {
                        foreach (var kv in SingletonMonoBehaviour<RecipeModel>.Instance.RecipeInfoMap)
                        {
                            RecipeInfo recipeInfo = kv.Value;
                            // A recipe that produces the deleted item is removed as a whole after
                            // the loop, because RecipeInfoMap cannot change while it is
                            // enumerated.
                            if (recipeInfo.ItemInfoID.Equals(srcID))
                            {
                                removeList.Add(kv.Key);
                                changed = true;
                            }
                            for (int i = recipeInfo.Materials.Count - 1; i >= 0; i--)
                            {
                                if (recipeInfo.Materials[i].InfoID == srcID)
                                {
                                    changed = true;
                                    recipeInfo.Materials.RemoveAt(i);
                                    break;
                                }
                            }
                            if (recipeInfo.RelyDecorations != null)
                            {
                                for (int i = recipeInfo.RelyDecorations.Count - 1; i >= 0; i--)
                                {
                                    if (recipeInfo.RelyDecorations[i] == srcID)
                                    {
                                        changed = true;
                                        recipeInfo.RelyDecorations.RemoveAt(i);
                                    }
                                }
                            }
                        }
                        foreach (var id in removeList)
                        {
                            SingletonMonoBehaviour<RecipeModel>.Instance.RecipeInfoMap.Remove(id);
                        }
                    }
                }

                if (changed)
                {
                    SingletonMonoBehaviour<RecipeModel>.Instance.SaveInfo(modID);
                }

                //检查竞赛表
                changed = false;
                foreach (var levelInfo in SingletonMonoBehaviour<ChallengeModel>.Instance.mGameData.ChallengeLevelInfoTable)
                {
                    if (levelInfo.BonusItemMap.TryGetValue(srcID, out var value))
                    {
                        if (targetID != null)
                        {
                            // The bonus is copied to the new key before the old key is removed.
                            // Doing it the other way round would lose the value.
                            levelInfo.BonusItemMap[targetID] = value;
                        }
                        levelInfo.BonusItemMap.Remove(srcID);
                        changed = true;
                    }
                }
                if (changed)
                {
                    SingletonMonoBehaviour<ChallengeModel>.Instance.SaveInfo();
                }

                // When deleting, references in triggers are replaced with an empty string instead
                // of null.
                SingletonMonoBehaviour<TriggerModel>.Instance.ReplaceTriggerProperty("ItemInfo", srcID, targetID ?? string.Empty, itemInfo.ModID);


                changed = false;
                //修改任务表中的属性
                foreach (var kv in SingletonMonoBehaviour<RandomQuestModel>.Instance.mQuestInfoMap)
                {
                    RandomQuestInfo randomQuestInfo = kv.Value;
                    foreach (var itemInfoBase in randomQuestInfo.RandomItemList)
                    {
                        using(ListPool<string>.Block(out var list))
                        {
                            // The keys are copied first because the weight map is changed while
                            // the loop walks through them.
                            list.AddRange(itemInfoBase.WeightItemMap.Keys);
                            for (int i = 0; i < list.Count; i++)
                            {
                                string tempItemInfoID = list[i];
                                if (tempItemInfoID == srcID)
                                {
                                    if (targetID != null)
                                    {
                                        itemInfoBase.WeightItemMap.Add(targetID, itemInfoBase.WeightItemMap[tempItemInfoID]);
                                    }
                                    itemInfoBase.WeightItemMap.Remove(srcID);
                                    changed = true;
                                }
                            }
                        }
                    }
                }
                if (changed)
                {
                    SingletonMonoBehaviour<RandomQuestModel>.Instance.SaveAllQuestInfo(modID);
                }

                // 店铺
                changed = false;
                foreach (var shopInfo in SingletonMonoBehaviour<ShopModel>.Instance.ShopInfoMap)
                {
                    if (shopInfo.Value.GoodsList != null)
                    {
                        if (targetID != null)
                        {
                            foreach (var goodsInfo in shopInfo.Value.GoodsList)
                            {
                                if (goodsInfo.InfoID.Equals(srcID))
                                {
                                    changed = true;
                                    goodsInfo.InfoID = targetID;
                                }
                            }
                        }   
                    }
                }
                // Shop templates are renamed in place, or in the delete case have the matching
                // entries removed.
                foreach (var template in SingletonMonoBehaviour<ShopModel>.Instance.mGameData.ShopTemplateList)
                {
                    if (template.GoodsList != null)
                    {
                        if (targetID != null)
                        {
                            for (int i = 0; i < template.GoodsList.Count; i++)
                            {
                                var goodsInfo = template.GoodsList[i];
                                if(goodsInfo.InfoID == srcID)
                                {
                                    changed = true;
                                    goodsInfo.InfoID = targetID;
                                }
                            }
                        }
                        else
                        {
                            for (int i = template.GoodsList.Count - 1; i >= 0; i--)
                            {
                                var goodsInfo = template.GoodsList[i];
                                if (goodsInfo.InfoID == srcID)
                                {
                                    changed = true;
                                    template.GoodsList.RemoveAt(i);
                                }
                            }
                        }
                    }
                }
                if (changed)
                {
                    SingletonMonoBehaviour<ShopModel>.Instance.SaveByEditor(modID);
                }

                // 积分商城
                changed = false;
                // Point store goods follow the same rule: renamed in place, or removed from the
                // back when deleting.
                foreach (var kv in SingletonMonoBehaviour<PointStoreModel>.Instance.StoreInfoMap)
                {
                    if (targetID != null)
                    {
                        foreach (var goodsInfo in kv.Value.ExchangeGoodsList)
                        {
                            if (goodsInfo.ItemInfoID == srcID)
                            {
                                changed = true;
                                goodsInfo.ItemInfoID = targetID;
                            }
                        }
                    }
                    else
                    {
                        for (int i = kv.Value.ExchangeGoodsList.Count - 1; i >= 0; i--)
                        {
                            if (kv.Value.ExchangeGoodsList[i].ItemInfoID == srcID)
                            {
                                changed = true;
                                kv.Value.ExchangeGoodsList.RemoveAt(i);
                            }
                        }
                    }
                }
                if (changed)
                {
                    SingletonMonoBehaviour<PointStoreModel>.Instance.SaveByEditor(modID);
                }

                //矿工可以开采的物品
                changed = false;
                for (int i = 0; i < SingletonMonoBehaviour<StopeModel>.Instance.mGameData.SpecialMineTable.Length; i++)
                {
                    if (SingletonMonoBehaviour<StopeModel>.Instance.mGameData.SpecialMineTable[i] == srcID)
                    {
                        SingletonMonoBehaviour<StopeModel>.Instance.mGameData.SpecialMineTable[i] = targetID;
                        changed = true;
                    }
                }
                if (changed)
                {
                    SingletonMonoBehaviour<StopeModel>.Instance.SaveInfo();
                }

                // result becomes true as soon as the source info existed, whichever references
                // were found and changed.
                result = true;
            }
        }
        return result;
    }

    /// <summary>
    /// Editor import: asks for a spreadsheet and rebuilds Simple random properties from one named
    /// sheet. An empty file name from the dialog does nothing.
    /// </summary>
    public void LoadRandomProperties()
    {
        string filename = WindowsUtil.OpenFilePanel("打开任务Excel文件", Application.streamingAssetsPath, "*.xlsx;*.xls", "Excel文件");
        if (filename.Length > 0)
        {
            // FileShare.ReadWrite lets the file open even while another program still has it open
            // for writing.
            using (var stream = File.Open(filename, FileMode.Open, FileAccess.Read, FileShare.ReadWrite))
            {
                using (var reader = ExcelReaderFactory.CreateReader(stream))
                {
                    do
                    {
                        // Only one sheet is read: all existing Simple properties are dropped and
                        // then rebuilt from its rows. Other property types are kept.
                        if (reader.Name.Equals("随机属性"))
                        {
                            List<string> keyList = new List<string>(mGameData.RandomPropertyMap.Keys);
                            foreach (var key in keyList)
                            {
                                BaseRandomProperty info = this.GetRandomProperty(key);
                                if (info.Type == RandomPropertyType.Simple)
                                {
                                    mGameData.RandomPropertyMap.Remove(key);
                                }
                            }
                            // The first Read skips the header row.
                            reader.Read();
                            while (reader.Read())
                            {
                                // Column layout: 0 name, 1 ID, 2 group, 3 and 4 min and max grade,
                                // 5 subtypes, 6 character property, 7 factor flag, 8 and 9 min and
                                // max values.
                                SimpleRandomProperty info = new SimpleRandomProperty
                                {
                                    ID = reader.GetString(1),
                                    GroupID = reader.GetString(2),
                                    AddProperty = new AdditionalProperty
                                    {
                                        effectType = PropertyEffectType.Add,
                                        IsFactor = bool.Parse(reader.GetValue(7).ToString()),
                                        property = (CharacterPropertyType)int.Parse(reader.GetValue(6).ToString()),
                                        Value = new VariableValue
                                        {
                                            Type = VariableValueType.Value,
                                            value = string.Empty,
                                        },
                                    },
                                    MinGrade = int.Parse(reader.GetValue(3).ToString()),
                                    MaxGrade = int.Parse(reader.GetValue(4).ToString()),
                                    Name = reader.GetString(0),
                                    Type = RandomPropertyType.Simple,
                                    MinValues = new List<int>(),
                                    MaxValues = new List<int>(),
                                    AvailableTypeList = new List<int>(),
                                };
                                // Multi-value cells are separated by '|', and the min and max
                                // value lists line up by position.
                                string[] types = reader.GetValue(5).ToString().Split('|');
                                foreach (var str in types)
                                {
                                    info.AvailableTypeList.Add(int.Parse(str));
                                }
                                string[] num1 = reader.GetString(8).Split('|');
                                foreach (var str in num1)
                                {
                                    info.MinValues.Add(int.Parse(str));
                                }
                                string[] num2 = reader.GetString(9).Split('|');
                                foreach (var str in num2)
                                {
                                    info.MaxValues.Add(int.Parse(str));
                                }
                                // The indexer lets a later row with the same ID replace an earlier
                                // one.
                                mGameData.RandomPropertyMap[info.ID] = info;
                            }
                            // The break leaves the sheet loop after the first matching sheet, so
                            // later sheets are not read.
                            break;

                        }
                    }
                    while (reader.NextResult()); //指向下一张表
                }
            }
        }
    }

    /// <summary>
    /// Editor import of item definitions and poison effects from a spreadsheet. Item rows create or
    /// update infos, and infos missing from the item sheet are deleted along with their folders and
    /// entity infos.
    /// </summary>
    public void LoadExcelData()
    {
        string filename = WindowsUtil.OpenFilePanel("打开Excel文件", Application.persistentDataPath, "*.xlsx;*.xls", "Excel文件");
        if (filename.Length > 0)
        {
            using (var stream = File.Open(filename, FileMode.Open, FileAccess.Read, FileShare.ReadWrite))
            {
                using (var reader = ExcelReaderFactory.CreateReader(stream))
                {
                    do
                    {
                        if (reader.Name.Equals("!物品"))
                        {
                            Array array = Enum.GetValues(typeof(ItemInfoAttributes));
                            // The attribute flag columns start at column 13, one per enum value,
                            // and the scalar columns follow them.
                            int attOffset = 13 + array.Length;

                            //检查所有物品是否仍然存在，如果不存在，则清除文件,用来自动清理那些变成乱码的文件
                            HashSet<string> idSet = new HashSet<string>();
                            // Every current ID starts as a candidate for deletion, and each row
                            // read removes its own ID from the set.
                            foreach (var kv in mItemInfoMap)
                            {
                                idSet.Add(kv.Key);
                            }

                            reader.Read();
                            while (reader.Read())
                            {
                                var id = reader.GetString(0);
                                // Rows without an ID are skipped, and so are not treated as
                                // deletions.
                                if (id == null)
                                {
                                    continue;
                                }

                                idSet.Remove(id);
                                string name = reader.GetString(1);
                                string desc = reader.GetString(2);

                                ItemType itemType;
                                // A failed enum parse leaves the value at the enum's default.
                                Enum.TryParse<ItemType>(reader.GetString(4), out itemType);
                                ItemSubType itemSubType;
                                Enum.TryParse<ItemSubType>(reader.GetString(5), out itemSubType);
                                // The unit and stack cells are read with GetDouble directly, so
                                // they must hold numbers.
                                int unit = (int)reader.GetDouble(7);
                                int stack = (int)reader.GetDouble(11);

                                // Worked case: with 10 attribute flags, grade is at column 23,
                                // value at 24, weight at 25, hardness at 26, tenacity at 27, the
                                // unavailable flag at 28 and the martial ID at 29.
                                int.TryParse(reader.GetValue(attOffset).ToString(), out int grade);
                                int.TryParse(reader.GetValue(attOffset + 1).ToString(), out int value);
                                int.TryParse(reader.GetValue(attOffset + 2).ToString(), out int weight);
                                int.TryParse(reader.GetValue(attOffset + 3).ToString(), out int hardness);
                                int.TryParse(reader.GetValue(attOffset + 4).ToString(), out int tenacity);
                                bool unavailable = bool.Parse(reader.GetValue(attOffset + 5).ToString());

                                if (!mItemInfoMap.TryGetValue(id, out var itemInfo))
                                {
                                    // New IDs go through AddItemInfo, which also saves them and
                                    // creates their map entity info.
                                    itemInfo = this.AddItemInfo((int)itemType, id, 0);
                                }
                                else
                                {
                                    itemInfo.Type = (int)itemType;
                                }

                                itemInfo.SubType = (int)itemSubType;
                                itemInfo.Unavailable = unavailable;

                                switch(itemSubType)
                                {
                                    case ItemSubType.HorseFoodOats:
                                    case ItemSubType.TimedFoodKilled:    
                                    case ItemSubType.Fruit:
                                        // These subtypes have their resource type reset to 0, so
                                        // they never count toward resource totals.
                                        itemInfo.Properties["ResourceType"] = 0;
                                        break;
                                }

                                //根据品质着色
                                string colorStr = mGameData.GradeColor[grade];
                                itemInfo.ColorlessName = name;
                                // The plain name is stored before colouring, and only grades with
                                // a colour string get a coloured name.
                                if (colorStr.Length > 0)
                                {
                                    name = Util.SetTextColor(colorStr, name);
                                }

                                itemInfo.SetText("Name", name);
                                itemInfo.SetText("Desc", desc);

                                itemInfo.Properties["Value"] = value;
                                itemInfo.Properties["ItemUnit"] = unit;

                                itemInfo.Properties["Weight"] = weight;
                                // Zero hardness or tenacity removes the key instead of storing 0.
                                if (hardness > 0)
                                {
                                    itemInfo.Properties["Hardness"] = hardness;
                                }
                                else
                                {
                                    itemInfo.Properties.Remove("Hardness");
                                }
                                if (tenacity > 0)
                                {
                                    itemInfo.Properties["Tenacity"] = tenacity;
                                }
                                else
                                {
                                    itemInfo.Properties.Remove("Tenacity");
                                }
                                itemInfo.Grade = grade;
                                itemInfo.MaxStack = stack;

                                if(itemInfo.SubType == (int)ItemSubType.MartialBook)
                                {
                                    var martialId = reader.GetValue(attOffset + 6)?.ToString();
                                    if (!string.IsNullOrEmpty(martialId))
                                    {
                                        var martialSkillInfo = SingletonMonoBehaviour<MartialSkillModel>.Instance.GetSkillInfoByID(martialId);
                                        if(martialSkillInfo != null)
                                        {
                                            itemInfo.SetStringField(ItemInfoStringField.ContainMartial, martialSkillInfo.ID);
                                        }
                                        else
                                        {
                                            Debug.Log(itemInfo.ID + "武学ID不正确");
                                        }
                                    }
                                }

                                // Attributes are rebuilt from the flag columns. A cell of 1 sets
                                // the flag that sits at the same position in the enum's value
                                // order.
                                itemInfo.Attributes = 0;
                                for (int j = 0; j < array.Length; j++)
                                {
                                    int attValue = (int)reader.GetDouble(13 + j);
                                    if (attValue == 1)
                                    {
                                        itemInfo.Attributes |= (ItemInfoAttributes)array.GetValue(j);
                                    }
                                }
                            }

                            // This runs only after all rows are read, so only IDs missing from the
                            // whole sheet are removed.
                            foreach (var itemInfoID in idSet)
                            {
                                mItemInfoMap.Remove(itemInfoID);
                                Singleton<DataManager>.Instance.DeleteDir(ItemInfoDir + itemInfoID, DataType.Game, null, 0);
                                SingletonMonoBehaviour<MapEntityModel>.Instance.RemoveEntityInfo(itemInfoID);
                                Debug.Log(itemInfoID + "已删除");
                            }
                        }

                        // Poison rows update infos that already exist, so they see infos created
                        // by the item sheet earlier in the same pass. Unknown IDs are skipped.
                        if (reader.Name.Equals("!毒性"))
                        {
                            using (DictionaryPool<string, string>.Block(out var poisonEffectNameToIDMap))
                            {
                                SingletonMonoBehaviour<PoisonModel>.Instance.GetEffectNameToIDMap(poisonEffectNameToIDMap);
                                reader.Read();
                                while (reader.Read())
                                {
                                    var infoID = reader.GetString(0);
                                    if (infoID == null)
                                    {
                                        continue;
                                    }

                                    if (TryGetItemInfo(infoID, out var itemInfo))
                                    {
                                        itemInfo.PoisonEffects = new List<PoisonEffectData>();

                                        // Four poison effects per row, each in a group of three
                                        // columns: the name sits at column 3i and the factor at
                                        // column 3i+2.
                                        for (int i = 1; i <= 4; i++)
                                        {
                                            // Each effect name must be in the name-to-ID map, or
                                            // the dictionary lookup throws.
                                            var effectID = poisonEffectNameToIDMap[reader.GetString(3 * i)];
                                            float.TryParse(reader.GetValue(3 * i + 2).ToString(), out var factor);
                                            itemInfo.PoisonEffects.Add(new PoisonEffectData
                                            {
                                                EffectID = effectID,
                                                Factor = factor,
                                            });

                                        }
                                    }
                                }
                            }
                            // The break ends the sheet loop after the poison sheet, so an item
                            // sheet placed after it in the file would never be read.
                            break;
                        }
                    }
                    while (reader.NextResult()); //指向下一张表
                }
            }
        }
    }

    public void SaveInfo(ulong modID = 0)
    {
        // Only base-game data is written here. Mod items are saved through SaveAllItemInfo.
        if (modID == 0)
        {
            SingletonMonoBehaviour<GlobalManager>.Instance.SaveGameData(GameDataType.Item);
        }
    }

    public ItemQualityInfo GetQualityInfo(int quality)
    {
        // Quality is clamped into the table range, so any int can be passed in safely.
        quality = Mathf.Clamp(quality, 0, this.mGameData.QualityInfos.Length - 1);
        return this.mGameData.QualityInfos[quality];
    }

    public ItemQualityInfo[] GetQualityInfos()
    {
        return this.mGameData.QualityInfos;
    }

    public ItemUnitInfo[] GetItemUnitInfos()
    {
        return this.mGameData.ItemUnitInfos;
    }

    public ItemUnitInfo GetItemUnitInfo(int unit)
    {
        if (unit >= 0 && this.mGameData.ItemUnitInfos.Length > unit)
        {
            return this.mGameData.ItemUnitInfos[unit];
        }
        // Out-of-range units fall back to unit 0.
        return this.mGameData.ItemUnitInfos[0];
    }


    #region 道具栏总量（非实际生成的道具对象）

    /// <summary>
    /// 获取背包剩余空间
    /// </summary>
    public int GetSpareLoad()
    {
        // Can be negative when the current load is higher than the current maximum.
        return MaxBackpackLoad - CurrentBackpackLoad;
    }
    #endregion

    /// <summary>
    /// 获取随机属性目录
    /// </summary>
    /// <returns></returns>
    public SortedDictionary<int, EditorRandomPropertyRoot> GetCatalogMap()
    {
        SortedDictionary<int, EditorRandomPropertyRoot> catalogMap = new SortedDictionary<int, EditorRandomPropertyRoot>();
        // All five property types get a catalog even when they are empty. Any other types found in
        // the data are added as they appear.
        for (int i = 0; i < 5; i++)
        {
            catalogMap[i] = new EditorRandomPropertyRoot
            {
                Type = (RandomPropertyType)i,
                RandomPropertyIDList = new List<string>(),
            };
        }
        foreach (var kv in this.mGameData.RandomPropertyMap)
        {
            BaseRandomProperty probBase = kv.Value;

            EditorRandomPropertyRoot catalog;
            if (!catalogMap.TryGetValue((int)probBase.Type, out catalog))
            {
                catalog = new EditorRandomPropertyRoot
                {
                    Type = probBase.Type,
                    RandomPropertyIDList = new List<string>(),
                };
                catalogMap.Add((int)probBase.Type, catalog);
            }
            catalog.RandomPropertyIDList.Add(probBase.ID);
        }
        
        foreach (var kv in catalogMap)
        {
            // IDs inside each catalog are sorted in default string order, and the SortedDictionary
            // keeps the catalogs ordered by type.
            kv.Value.RandomPropertyIDList.Sort();
        }
        return catalogMap;
    }

    public List<int> GetRandomPropertyCountList(int grade)
    {
        // An unknown grade falls back to the first entry in the map's order. If the map is empty,
        // the result is null.
        if (!this.mGameData.GradeRandomPropertyCountMap.TryGetValue(grade, out var countList))
        {
            //取第一项
            foreach (var kv in this.mGameData.GradeRandomPropertyCountMap)
            {
                countList = kv.Value;
                break;
            }
        }

        return countList;
    }

    /// <summary>
    /// Maps subtypes to position numbers, and subtypes not listed return -1. Gloves, sword, blade,
    /// staff and hidden weapons all share position 0.
    /// </summary>
    public int GetEquipPosBySubType(int subType)
    {
        int equipPos = -1;
        switch (subType)
        {
            case (int)ItemSubType.Armor:
                equipPos = 3;
                break;
            case (int)ItemSubType.SpecialEquipment:
                equipPos = 2;
                break;
            case (int)ItemSubType.Cloth:
                equipPos = 1;
                break;
            case (int)ItemSubType.Gloves:
            case (int)ItemSubType.Sword:
            case (int)ItemSubType.Blade:
            case (int)ItemSubType.Staff:
            case (int)ItemSubType.Hidden:
                equipPos = 0;
                break;
        }
        return equipPos;
    }

    /// <summary>
    /// 读取藏宝图
    /// </summary>
    public static Dictionary<int, List<Treasure>> LoadTreasureData()
    {
        // Static editor helper. Returns null when no file is chosen or no sheet matches the name,
        // and otherwise a map from grade to treasures.
        Dictionary<int, List<Treasure>> dataMap = null;

        //小工具，读取Excel文件信息
        string filename = WindowsUtil.OpenFilePanel("打开Excel文件", Application.persistentDataPath, "*.xlsx;*.xls", "Excel文件");
        if (filename.Length > 0)
        {
            using (var stream = File.Open(filename, FileMode.Open, FileAccess.Read, FileShare.ReadWrite))
            {
                using (var reader = ExcelReaderFactory.CreateReader(stream))
                {
                    do
                    {
                        if (reader.Name.Equals("!藏宝图"))
                        {
                            reader.Read();

                            dataMap = new Dictionary<int, List<Treasure>>();
                            while (reader.Read())
                            {
                                // Rows whose first cell is not a number are skipped. Treasures are
                                // grouped by grade.
                                if (int.TryParse(reader.GetValue(0)?.ToString(), out int grade))
                                {
                                    if (!dataMap.TryGetValue(grade, out var list))
                                    {
                                        list = new List<Treasure>();
                                        dataMap[grade] = list;
                                    }
                                    Treasure treasure = new Treasure
                                    {
                                        ItemInfoID = reader.GetValue(1).ToString(),
                                    };
                                    // Amount cells that fail to parse leave the amount at 0.
                                    int.TryParse(reader.GetValue(2).ToString(), out treasure.MinAmount);
                                    int.TryParse(reader.GetValue(3).ToString(), out treasure.MaxAmount);
                                    list.Add(treasure);
                                }
                            }

                            break;
                        }
                    }
                    while (reader.NextResult()); //指向下一张表
                }
            }
        }

        return dataMap;
    }
}
