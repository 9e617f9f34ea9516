/*
 * Shows medicine item IDs with amounts, given as pairs in args[0], and reports the picked item ID,
 * or -1 from the remove button, to the callback in args[1] before closing. Show sets the list's
 * total count and InitItem fills each row from a pooled copy of the pairs.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using TMPro;

public class PanelSelectMedicine : PanelBase
{
    public ItemList MedicineList;
    public List<KeyValuePair<int, int>> MedicineIDList;

    /// <summary>
    /// Caches each row transform's UIItemData by instance ID so the click handler is attached once
    /// per reused row.
    /// </summary>
    private Dictionary<int, UIItemData> UIItemDataMap;
    private Action<int> Callback;

    public override void Init(params object[] args)
    {
        UIItemDataMap = DictionaryPool<int, UIItemData>.Get();

        MedicineList.Init(InitItem);
        mContainer["CloseBtn"].SetButtonOnClick(OnCloseBtn);
        mContainer["RemoveBtn"].SetButtonOnClick(OnRemoveBtn);
    }

    public override void Show(params object[] args)
    {
        MedicineIDList = ListPool<KeyValuePair<int,int>>.Get();
        // Copied into a pooled list so changes to the caller's list do not reach the rows; Hide
        // recycles it.
        MedicineIDList.AddRange(args[0] as List<KeyValuePair<int, int>>);

        Callback = args[1] as Action<int>;

        MedicineList.SetDynamicTotalCount(MedicineIDList.Count);
    }

    public override void Refresh(params object[] args)
    {
    }

    public override void Hide()
    {
        // The count is reset before the list is recycled; InitItem also returns early once the
        // panel is closed.
        MedicineList.SetDynamicTotalCount(0);
        ListPool<KeyValuePair<int, int>>.Recycle(MedicineIDList);
    }

    public override void UnInit()
    {
        DictionaryPool<int, UIItemData>.Recycle(UIItemDataMap);
    }

    private void InitItem(Transform trans, int index)
    {
        if (!isOpen)
            return;

        var container = mContainer[trans];

        // Key is the item ID and Value the amount shown.
        var itemData = ItemModel.Instance.GetItemDataByID(MedicineIDList[index].Key);

        int instanceID = trans.GetInstanceID();
        if (!UIItemDataMap.TryGetValue(instanceID, out var uiItemData))
        {
            uiItemData = trans.GetComponent<UIItemData>();
            uiItemData.onClick = OnItemClick;
            UIItemDataMap[instanceID] = uiItemData;
        }
        uiItemData.SetItemID(itemData.ID);

        container["Amount"].TextMeshProUGUI.SetText("{0}", MedicineIDList[index].Value);
    }

    private void OnItemClick(int itemID)
    {
        Callback(itemID);
        UIManager.Instance.Close(this);
    }

    private void OnCloseBtn()
    {
        UIManager.Instance.Close(this);
    }

    private void OnRemoveBtn()
    {
        // -1 tells the callback to remove rather than pick an item.
        Callback(-1);
        UIManager.Instance.Close(this);
    }
}
