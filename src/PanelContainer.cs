/*
 * Shows what the map entity being interacted with holds, as a scrolling list the player can pick
 * items from into their own backpack. Show reads the entity from MapModel and a flag from args[0],
 * then UpdateItemList rebuilds mBackpackList from the entity's backpack, plus the target
 * character's equipment when the flag is set, and the list calls InitItem for each visible row.
 * PickItem and OnPickAllBtnClick cap the amount by remaining backpack load divided by item weight,
 * add it to the player's inventory and, when the whole stack moves, remove it from the entity or
 * unequip it. Pooled collections come from Init and Show and go back in UnInit and Hide, so Show
 * must run before any row is filled.
 */
using UnityEngine;
using UnityEngine.UI;
using System.Collections.Generic;
using TMPro;

public class PanelContainer : PanelBase
{
    public ItemList mItemList;
    public TextMeshProUGUI EntityNameText;

    /// <summary>
    /// Set from args[0] on every Show; while true, UpdateItemList also lists the items the target
    /// character has equipped.
    /// </summary>
    private bool IsExtorting; //在敲诈

    /// <summary>
    /// Item-data IDs in display order; the position in this list is the row index that InitItem
    /// receives.
    /// </summary>
    private List<int> mBackpackList;
    /// <summary>
    /// Item-data IDs that UpdateItemList took from the character's equipment; a fully picked ID
    /// found here is unequipped instead of being removed from the entity's backpack list.
    /// </summary>
    private Dictionary<int, bool> EquipMap;
    private MapEntityData mEntityData; //容器类
    /// <summary>
    /// Maps a row Transform's instance ID to the item-data ID the row shows now; click and tooltip
    /// handlers look it up when they fire, because rows are reused for other indexes.
    /// </summary>
    private Dictionary<int, int> UIItemIDMap;

    public override void Init(params object[] args)
    {
        // Taken once in Init and kept across Show and Hide, so handlers added to rows in an
        // earlier showing still find their entries.
        UIItemIDMap = DictionaryPool<int, int>.Get();
        mItemList.Init(InitItem);
        mContainer["PickAllBtn"].SetButtonOnClick(OnPickAllBtnClick);
        mContainer["CloseBtn"].SetButtonOnClick(OnCloseBtnClick);
    }

    public override void UnInit()
    {
        DictionaryPool<int, int>.Recycle(UIItemIDMap);
    }

    public override void Show(params object[] args)
    {
        EquipMap = DictionaryPool<int, bool>.Get();
        mBackpackList = ListPool<int>.Get();
        // args[0] must be a boxed bool; a missing or differently typed argument throws here.
        IsExtorting = (bool)args[0];
        mEntityData = SingletonMonoBehaviour<MapModel>.Instance.InteractingEntity;
        mContainer["root/Title/Text"].TextMeshProUGUI.text = mEntityData.GetName();
        mContainer["root/PickAllBtn/Text (TMP)"].TextMeshProUGUI.text = Singleton<LocalizationManager>.Instance.GetText("1472");
        EntityNameText.text = mEntityData.GetName();
        // Passes true as reset when the panel opens; refreshes after a pick pass false.
        UpdateItemList(true);
    }

    public override void Refresh(params object[] args) { }

    public override void Hide()
    {
        mEntityData = null;
        mBackpackList = null;
        mItemList.SetDynamicTotalCount(0, false);
        DictionaryPool<int, bool>.Recycle(EquipMap);
        ListPool<int>.Recycle(mBackpackList);
    }

    public void UpdateItemList(bool reset)
    {
        mBackpackList.Clear();
        // A null backpack list leaves only the equipment entries, if any.
        var tempItemList = mEntityData?.GetBackpackList();
        if (tempItemList != null)
            foreach (var itemId in tempItemList)
            {
                var itemData = SingletonMonoBehaviour<ItemModel>.Instance.GetItemDataByID(itemId);
                // An ID is listed only when TryGetItemInfo succeeds for its data's InfoID.
                if (SingletonMonoBehaviour<ItemModel>.Instance.TryGetItemInfo(itemData?.InfoID, out _))
                    mBackpackList.Add(itemId);
            }

        // 如果是敲诈，装备列表也需要显示
        if (IsExtorting)
        {
            var chr = mEntityData.GetTarget<Character>();
            if (chr?.EquipMap != null)
                foreach (var equipEntry in chr.EquipMap)
                {
                    // Equipment is appended after the backpack items; the entry's value, not its
                    // key, is the item-data ID that gets listed.
                    mBackpackList.Add(equipEntry.Value);
                    EquipMap[equipEntry.Value] = true;
                }
        }

        mItemList.SetDynamicTotalCount(mBackpackList.Count, reset);
    }

    private void InitItem(Transform trans, int index)
    {
        // Returns early while the panel isn't open, when the lists set up in Show are not in
        // place.
        if (!isOpen) return;
        var container = mContainer[trans];
        // 背包里的ItemDataID，而不是ItemID
        var itemData = SingletonMonoBehaviour<ItemModel>.Instance.GetItemDataByID(mBackpackList[index]);
        container["Name"].TextMeshProUGUI.text = itemData.GetName();
        itemData.SetAmountText(container["Amount"].TextMeshProUGUI);
        // The Quality image is set and shown only for info types 2 and 7; every other row hides
        // it, since a reused row may still show an earlier item's image.
        if (SingletonMonoBehaviour<ItemModel>.Instance.TryGetItemInfo(itemData.InfoID, out var itemInfo)
            && (itemInfo.Type == 2 || itemInfo.Type == 7))
        {
            container["Quality"].Active = true;
            SingletonMonoBehaviour<ItemModel>.Instance.SetItemIcon(itemInfo, itemData, container["Quality"].Image);
        }
        else
        {
            container["Quality"].Active = false;
        }

        var insID = container.transform.GetInstanceID();
        
        // Handlers are added once per row Transform and capture insID, not the item, so later
        // fills only need to update UIItemIDMap for the same handlers to act on the new item.
        if (!UIItemIDMap.ContainsKey(insID))
        {
            container["button"].SetButtonOnClick(() =>
            {
                if (UIItemIDMap.TryGetValue(insID, out var itemID))
                {
                    var itemDat = SingletonMonoBehaviour<ItemModel>.Instance.GetItemDataByID(itemID);
                    PickItem(itemDat);
                }
            });
            container.ToolTip.InitFixedPositionPanel(PanelEnum.ItemDetail, () =>
            {
                if (UIItemIDMap.TryGetValue(insID, out var itemID))
                {
                    var itemDat = SingletonMonoBehaviour<ItemModel>.Instance.GetItemDataByID(itemID);
                    ItemDetailUIArgs args = ItemDetailUIArgs.Get();
                    args.Item = itemDat;
                    args.EnableAltKey = true;
                    args.Tips.Add(Singleton<LocalizationManager>.Instance.GetText("1930"));
                    var panel = SingletonMonoBehaviour<UIManager>.Instance.OpenUnique(PanelEnum.ItemDetail, args);
                    return panel;
                }

                return null;
            });
        }

        UIItemIDMap[insID] = itemData.ID;
        container.ToolTip.Refresh();
    }

    // 拾取道具
    public void PickItem(ItemData itemData)
    {
        // Example: with 10 load left and weight 2, newCount is 5; an amount of 8 moves 5 and
        // leaves the item listed, while an amount of 4 is capped to 4 and the item is taken off
        // the entity.
        var amount = itemData.Amount;
        SingletonMonoBehaviour<ItemModel>.Instance.TryGetItemInfo(itemData.InfoID, out var info);
        var weight = itemData.GetProperty(ItemProperty.Weight);
        var newCount = amount;
        // 计算背包允许的最大数量
        if (weight > 0) //如果可以放入背包中
            newCount = (SingletonMonoBehaviour<ItemModel>.Instance.MaxBackpackLoad -
                        SingletonMonoBehaviour<ItemModel>.Instance.CurrentBackpackLoad) / weight;

        if (newCount > 0)
        {
            if (newCount > amount)
                newCount = amount;
            SingletonMonoBehaviour<ItemModel>.Instance.Inventory.AddItem(InventoryType.Backpack, itemData, newCount, MsgShowType.Record);
            // Only a whole-stack pick takes the item off the entity; after a partial pick its ID
            // stays there.
            if (amount == newCount)
            {
                if (EquipMap.ContainsKey(itemData.ID))
                {
                    var chr = mEntityData.GetTarget<Character>();
                    chr.UnEquipItem(itemData);
                    EventDispatcher.Broadcast<string>("EntityDetail.RefreshDesc", mEntityData.ID);
                }
                else
                {
                    mEntityData.GetBackpackList()?.Remove(itemData.ID);
                }
            }

            // Rebuilds without reset so the list reflects the removal or unequip.
            UpdateItemList(false);
        }
        else
        {
            // When nothing fits, nothing moves and a float text naming the item is broadcast.
            var text = Singleton<LocalizationManager>.Instance.GetText(ConstText.FailedPickingForOverload); // 拾取道具超出承载
            text = text.ReplaceParam("ITEM", info.GetText("Name"));
            EventDispatcher.Broadcast<string>("Record.AddFloatText", text);
        }
    }

    public void OnPickAllBtnClick()
    {
        // Walks from the end, so the equipment entries appended last are tried first;
        // mBackpackList is its own list and is not rebuilt here, so removals from the entity don't
        // shift these indexes.
        for (int i = mBackpackList.Count - 1; i >= 0; i--)
        {
            //循环拾取每一个道具
            var itemData = SingletonMonoBehaviour<ItemModel>.Instance.GetItemDataByID(mBackpackList[i]);
            if (itemData != null)
            {
                if (!SingletonMonoBehaviour<ItemModel>.Instance.TryGetItemInfo(itemData.InfoID, out var info))
                    continue;
                var amount = itemData.Amount;
                var weight = itemData.GetProperty(ItemProperty.Weight);
                var newCount = amount;
                //计算背包允许最大数量
                if (weight > 0)
                    newCount = (SingletonMonoBehaviour<ItemModel>.Instance.MaxBackpackLoad -
                                SingletonMonoBehaviour<ItemModel>.Instance.CurrentBackpackLoad) / weight;

                if (newCount > 0)
                {
                    if (newCount > itemData.Amount)
                        newCount = itemData.Amount;
                    
                    // Unlike PickItem, the item is removed or unequipped before AddItem runs.
                    if (newCount >= itemData.Amount)
                    {
                        if (EquipMap.ContainsKey(itemData.ID))
                        {
                            var chr = mEntityData.GetTarget<Character>();
                            chr.UnEquipItem(itemData);
                            EventDispatcher.Broadcast<string>("EntityDetail.RefreshDesc", mEntityData.ID);
                        }
                        else
                        {
                            mEntityData.GetBackpackList()?.Remove(itemData.ID);
                        }
                    }
                    
                    SingletonMonoBehaviour<ItemModel>.Instance.Inventory.AddItem(InventoryType.Backpack, itemData, newCount, MsgShowType.Record);
                }
                else
                {
                    var text = Singleton<LocalizationManager>.Instance.GetText(ConstText.FailedPickingForOverload);//拾取道具超出承载
                    text = text.ReplaceParam("ITEM", info.GetText("Name"));
                    SingletonMonoBehaviour<RecordModel>.Instance.AddRecord(CustomColor.Normal, text);
                    // The first item that doesn't fit stops the loop and is written as a record,
                    // so later items stay on the entity even if they are lighter.
                    break;
                }
            }
        }
        // Closes after the loop, including when it stopped early.
        SingletonMonoBehaviour<UIManager>.Instance.Close(this);
    }

    public void OnCloseBtnClick()
    {
        SingletonMonoBehaviour<UIManager>.Instance.Close(this);
    }

    /// <summary>
    /// 响应确认按钮
    /// 执行一键拾取功能
    /// </summary>
    public override void OnConfirm()
    {
        // Confirming runs pick-all, which also closes the panel.
        OnPickAllBtnClick();
    }
}
