/*
 * A popup that lists items with the Enchase attribute held in the vault and returns the ID of the
 * one picked. Callers fill the shared static Args through SetArgs before opening. Show then
 * gathers matching items, drops those whose whole amount is already used, sorts by grade
 * descending then name, and sets the virtual list count so InitEnchaseItem fills rows on demand.
 * Hide clears the callback and returns the pooled lists, so every Show must be paired with a Hide.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

public class PanelSelectGem : PanelBase
{
    public class UIArgs
    {
        public Vector2 AnchorPos;
        public Dictionary<int, int> UsedMap;
        public Action<int> Callback;
    }

    /// <summary>
    /// Static so SetArgs can run before the panel is shown; one instance is reused across openings.
    /// </summary>
    private static UIArgs Args;
    public ItemList SelectableList;
    private List<int> SelectableItemIDList;
    private List<ItemSortOption> SortOptions;

    /// <summary>
    /// Copies usedMap entry by entry instead of keeping the reference, so later changes by the
    /// caller do not affect the panel. Keys are item IDs and values are amounts already used.
    /// </summary>
    public static void SetArgs(Vector2 anchorPos, Dictionary<int, int> usedMap, Action<int> callback)
    {
        if (Args == null)
        {
            Args = new UIArgs()
            {
                UsedMap = new Dictionary<int, int>()
            };
        }

        Args.AnchorPos = anchorPos;
        Args.UsedMap.Clear();
        foreach (var item in usedMap)
        {
            Args.UsedMap.Add(item.Key, item.Value);
        }

        Args.Callback = callback;
    }

    public override void Init(params object[] args)
    {
        SelectableList.Init(InitEnchaseItem);
        SelectableList.InitUIData(ItemList.UIDataType.Int);
        mContainer["Button"].SetButtonOnClick(OnCancel);
    }

    public override void Show(params object[] args)
    {
        SelectableItemIDList = ListPool<int>.Get();
        SortOptions = ListPool<ItemSortOption>.Get();
        SortOptions.Add(new ItemSortOption() { SortBy = ItemSortBy.Grade, Direction = SortDirection.Descending });
        SortOptions.Add(new ItemSortOption() { SortBy = ItemSortBy.Name, Direction = SortDirection.Ascending });
        UpdateSelectableList();
        SetRootPositionAccordingToPosition(Args.AnchorPos, 1, 1);
    }

    public override void Refresh(params object[] args)
    {

    }

    public override void Hide()
    {
        Args.Callback = null;
        SelectableList.SetDynamicTotalCount(0, false);
        ListPool<int>.Recycle(SelectableItemIDList);
        ListPool<ItemSortOption>.Recycle(SortOptions);
    }

    public override void UnInit()
    {

    }

    private void UpdateSelectableList()
    {
        SelectableItemIDList.Clear();
        foreach (var inventory in SingletonMonoBehaviour<ItemModel>.Instance.Inventory[InventoryType.Vault])
        {
            inventory.Value.CopyItemsByAttributesTo(ItemInfoAttributes.Enchase, SelectableItemIDList);
        }

        foreach (var used in Args.UsedMap)
        {
            ItemData itemData = SingletonMonoBehaviour<ItemModel>.Instance.GetItemDataByID(used.Key);
            // Only fully used items are removed: amount 3 with 2 used stays listed and shows 1
            // left. Remove drops the first matching entry.
            if (itemData.Amount == used.Value)
            {
                SelectableItemIDList.Remove(used.Key);
            }
        }

        ItemSorter.Sort(SelectableItemIDList, SortOptions);
        SelectableList.SetDynamicTotalCount(SelectableItemIDList.Count, false);
    }

    private void InitEnchaseItem(Transform trans, int index)
    {
        var container = mContainer[trans];
        int instanceId = trans.GetInstanceID();
        ItemData itemData = SingletonMonoBehaviour<ItemModel>.Instance.GetItemDataByID(SelectableItemIDList[index]);
        container["Name"].TextMeshProUGUI.text = itemData.GetName();
        // The click handler is bound once per row and reads the item ID stored by SetUIData on
        // each fill, so recycled rows return the item they now show.
        if (!SelectableList.ContainsUIData(instanceId))
        {
            container.SetButtonOnClick(() =>
            {
                if (SelectableList.TryGetIntUIData(instanceId, out int dataID))
                {
                    Args.Callback.Invoke(dataID);
                    SingletonMonoBehaviour<UIManager>.Instance.Close(this);
                }
            });
        }

        // The tooltip closure captures this fill's itemData and is set up again on every fill.
        PanelBase func()
        {
            ItemDetailUIArgs args = ItemDetailUIArgs.Get();
            args.Item = itemData;
            args.EnableAltKey = true;
            PanelBase panel = SingletonMonoBehaviour<UIManager>.Instance.OpenUnique(PanelEnum.ItemDetail, args);
            return panel;
        }

        container.ToolTip.InitFixedPositionPanel(PanelEnum.ItemDetail, func);
        SelectableList.SetUIData(instanceId, itemData.ID);
        // used stays 0 for items not in UsedMap, so the full amount is shown.
        Args.UsedMap.TryGetValue(itemData.ID, out int used);
        Singleton<LocalizationManager>.Instance.FormatNumberWithChineseUnit(container["Amount"].TextMeshProUGUI, itemData.Amount - used);
    }
}
