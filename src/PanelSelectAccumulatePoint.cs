/*
 * Lets the user pick one accumulate-point entry from PointStoreModel and returns its ID through
 * the Action given as Show's first argument. Rows are toggles filled lazily by the item list.
 * Their handlers keep exactly one row on by switching every visible row off without notification,
 * then turning the chosen one back on. Confirm calls the callback only for a non-empty selection
 * and then closes, while Close only closes.
 */
using System;
using System.Collections.Generic;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

public class PanelSelectAccumulatePoint : PanelBase
{
    public ItemList PointsList;

    /// <summary>
    /// Reset to null on each Show, so the default-pick logic below runs again.
    /// </summary>
    private string SelectedID;
    private List<AccumulatePointInfo> PointInfos;
    private Action<string> Callback;

    public override void Init(params object[] args)
    {
        PointsList.Init(InitItem);
        mContainer["ConfirmBtn"].SetButtonOnClick(OnConfirmBtn);
        mContainer["CloseBtn"].SetButtonOnClick(OnCloseBtn);
    }

    public override void Show(params object[] args)
    {
        PointInfos = ListPool<AccumulatePointInfo>.Get();
        SelectedID = null;
        Callback = args[0] as Action<string>;
        UpdateItemList();
    }

    public override void Refresh(params object[] args)
    {

    }

    public override void Hide()
    {
        PointsList.SetDynamicTotalCount(0);
        ListPool<AccumulatePointInfo>.Recycle(PointInfos);
    }

    public override void UnInit()
    {

    }

    /// <summary>
    /// Copies the entries in the map's enumeration order, which also decides which entry is the
    /// default.
    /// </summary>
    private void UpdateItemList()
    {
        PointInfos.Clear();
        foreach (var kv in PointStoreModel.Instance.AccumulatePointInfoMap)
        {
            PointInfos.Add(kv.Value);
        }
        // The first pool is selected by default when nothing is selected. This is set before
        // SetDynamicTotalCount, so the rows filled there show it.
        if (SelectedID == null && PointInfos.Count > 0)
        {
            SelectedID = PointInfos[0].ID;
        }
        PointsList.SetDynamicTotalCount(PointInfos.Count);
    }

    /// <summary>
    /// Only the rows the list currently holds are touched. Rows filled later get their state from
    /// SelectedID in InitItem.
    /// </summary>
    private void SetAllShopToggleOff()
    {
        for (int i = 0; i < PointsList.Count; i++)
        {
            TransformContainer container = mContainer[PointsList.GetItemInList(i)];
            container.Toggle.SetIsOnWithoutNotify(false);
        }
    }

    private void InitItem(Transform itemTransform, int index)
    {
        AccumulatePointInfo pointInfo = PointInfos[index];
        TransformContainer container = mContainer[itemTransform];
        container.Toggle.SetIsOnWithoutNotify(pointInfo.ID == SelectedID);
        container.SetToggleOnValueChanged((bool isOn) =>
        {
            if (isOn)
            {
                SelectedID = pointInfo.ID;
                SetAllShopToggleOff();
                container.Toggle.SetIsOnWithoutNotify(true);
            }
            else
            {
                // Switching off the selected row is undone, so the selection can only move and
                // never becomes empty.
                if (SelectedID == pointInfo.ID)
                {
                    container.Toggle.SetIsOnWithoutNotify(true);
                }
            }
        });
        // The label shows the entry's name with its ID in full-width brackets.
        container["Label"].TextMeshProUGUI.text = LocalizationManager.Instance.Format("{0}（{1}）", pointInfo.GetName(), pointInfo.ID);
    }

    private void OnConfirmBtn()
    {
        if (!string.IsNullOrEmpty(SelectedID))
        {
            Callback(SelectedID);
        }
        UIManager.Instance.Close(this);
    }

    private void OnCloseBtn()
    {
        UIManager.Instance.Close(this);
    }

    public override void OnConfirm()
    {
        OnConfirmBtn();
    }
}
