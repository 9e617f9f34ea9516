/*
 * Stores the player's saved item state, including the inventory, unlocked poison effects, the
 * counter for the next item ID, treasure and dig pre-generation, locked items and per-key item
 * filters. Money is clamped to the range 0 to 100,000,000 on every read and write, and setting it
 * tells the item model to refresh the resource UI.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

public class ItemUserData
{
    [Obsolete]
    public Dictionary<int, List<int>> InventoryDict;
    [Obsolete]
    public Dictionary<int, List<int>> BackpackDict;
    public PlayerInventoryData Inventory;
    public Dictionary<string, List<string>> UnlockPoisonEffectMap;
    public int NextItemID;
    public int InventoryBuildingID;
    public List<string> Noxious_Insect_List;
    public List<int> LockedItemList;
    public Dictionary<int, List<Treasure>> PreGenerate_TreasureMap;
    public Dictionary<int, List<string>> UniqueTreasuerMap;
    public List<string> PreGenerate_DigItems;
    public Dictionary<int, ItemFilter> SchoolGoodsItemFilterMap;
    public Dictionary<int, ItemFilter> SchoolInventoryItemFilterMap;
    public Dictionary<string, int> ForgeCoalAmountMap;
    public Dictionary<string, int> TravelDefaultItemMap;
    private int money;

    /// <summary>
    /// The getter also clamps and stores the value it returns, so a stored -5 becomes 0 the first
    /// time Money is read.
    /// </summary>
    public int Money
    {
        get
        {
            this.money = Mathf.Clamp(this.money, 0, 100000000);
            return this.money;
        }
        set
        {
            // Writing 150,000,000 stores 100,000,000, and the UI notification is sent on every
            // set, even when the value does not change.
            this.money = Mathf.Clamp(value, 0, 100000000);
            SingletonMonoBehaviour<ItemModel>.Instance.NotifyUIResourceChanged(1);
        }
    }
}
