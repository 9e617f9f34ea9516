/*
 * Edits a list of RandomItem on a deep copy, so closing without OK leaves the caller's list
 * unchanged. Show expects the list in args[0] and a callback in args[1]. Add and edit open the
 * EditorRandomItem panel on a RandomItem and refresh rows from its callback. Delete removes the
 * same index from the row list and from mTempList, so row order must stay equal to mTempList
 * order. OK copies the temporary entries into the original list and calls back.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.EventSystems;

public class PanelEditorRandomItemList : PanelBase
{
    private ItemList mItemList;

    private List<RandomItem> mOriginList;
    private List<RandomItem> mTempList;
    private RandomItem mSelectedItem;
    /// <summary>
    /// The last row whose toggle turned on, together with its entry.
    /// </summary>
    private TransformContainer mSelectedContainer;

    private Action mCallback;

    public override void Init(params object[] args)
    {
        mItemList = mContainer["ItemList"].ItemList;
        mItemList.Init(null);

        mContainer["AddBtn"].SetButtonOnClick(OnAddBtn);
        mContainer["DeleteBtn"].SetButtonOnClick(OnDeleteBtn);
        mContainer["OKBtn"].SetButtonOnClick(OnOKBtn);
        mContainer["CloseBtn"].SetButtonOnClick(OnCloseBtn);
    }

    public override void UnInit()
    {
    }

    public override void Show(params object[] args)
    {
        mOriginList = args[0] as List<RandomItem>;
        mCallback = args[1] as Action;
        // Work happens on a deep copy so that closing without OK discards every edit.
        mTempList = mOriginList.CloneObject(true);
        ShowItemList();
    }

    public override void Refresh(params object[] args)
    {
    }

    public override void Hide()
    {
        mCallback = null;
        mSelectedItem = null;
        mSelectedContainer = null;
    }

    private void ShowItemList()
    {
        mItemList.Clear(true);
        for (int i = 0; i < mTempList.Count; i++)
        {
            RandomItem randomItem = mTempList[i];
            AddNewItem(randomItem);
        }
    }

    private void AddNewItem(RandomItem randomItem)
    {
        TransformContainer container = mContainer[mItemList.InstantiateItem(-1, false)];
        ItemInfo info;
        ItemModel.Instance.TryGetItemInfo(randomItem.InfoID, out info);
        // An unknown InfoID leaves info null, giving a null name.
        container["Name"].Text.text = info?.GetText("Name");
        container["Amount"].Text.text = randomItem.MinAmount.ToString() + "-" + randomItem.MaxAmount.ToString();
        // P formats a fraction as a percentage, so 0.25 shows as about 25 % depending on culture.
        container["Probability"].Text.text = string.Format("{0:P}", randomItem.Probability);
        // Old listeners are removed before isOn is reset, so a reused row fires no stale handler.
        container.CustomToggle.onValueChanged.RemoveAllListeners();
        container.CustomToggle.isOn = false;
        container.SetCustomToggleOnValueChanged((bool isOn) =>
        {
            // Only turning on updates the selection; turning off keeps the last one.
            if (isOn)
            {
                mSelectedItem = randomItem;
                mSelectedContainer = container;
            }
        });
        container.SetOnDoubleClick((GameObject go, PointerEventData eventData) =>
        {
            OnItemDoubleClick();
        });
        container.Active = true;
    }

    private void OnItemDoubleClick()
    {
        Action callBack = () =>
        {
            ItemInfo info;
            ItemModel.Instance.TryGetItemInfo(mSelectedItem.InfoID, out info);
            mSelectedContainer["Name"].Text.text = info?.GetText("Name");
            mSelectedContainer["Amount"].Text.text = mSelectedItem.MinAmount.ToString() + "-" + mSelectedItem.MaxAmount.ToString();
            mSelectedContainer["Probability"].Text.text = string.Format("{0:P}", mSelectedItem.Probability);
        };
        // The selected entry is passed by reference, so the editor changes it in place inside
        // mTempList. The callback then refreshes its row labels.
        UIManager.Instance.OpenUnique(PanelEnum.EditorRandomItem, mSelectedItem, callBack);
    }

    private void OnOKBtn()
    {
        // The original list object is refilled so that the caller's reference sees the result.
        // Clearing mTempList afterwards does not affect it.
        mOriginList.Clear();
        mOriginList.AddRange(mTempList);
        mCallback();
        mTempList.Clear();
        UIManager.Instance.Close(this);
    }

    private void OnCloseBtn()
    {
        UIManager.Instance.Close(this);
    }

    private void OnAddBtn()
    {
        RandomItem randomItem = new RandomItem();
        // A new entry starts with InfoID "0", amounts 1 and probability 100.
        randomItem.InfoID = "0";
        randomItem.MinAmount = 1;
        randomItem.MaxAmount = 1;
        randomItem.Probability = 100;
        // The row and list entry are added only if the editor's OK runs the callback, which needs
        // an item to be chosen.
        Action callBack = () =>
        {
            AddNewItem(randomItem);
            mTempList.Add(randomItem);
        };
        UIManager.Instance.OpenUnique(PanelEnum.EditorRandomItem, randomItem, callBack);
    }

    private void OnDeleteBtn()
    {
        if (mSelectedItem != null)
        {
            // RemoveItem returns the row's index, which is also the entry's index in mTempList.
            // Selection then moves to the row now at that index, or to the previous one if the
            // last row was deleted. For example, deleting index 3 of 4 selects index 2. Setting
            // isOn fires the toggle handler, which updates the selection fields.
            int deleteIdx = mItemList.RemoveItem(mSelectedContainer.transform, true);
            mTempList.RemoveAt(deleteIdx);
            if (mItemList.Count == 0)
            {
                mSelectedContainer = null;
                mSelectedItem = null;
            }
            else if (deleteIdx != mItemList.Count)
            {
                mContainer[mItemList.GetItem(deleteIdx)].CustomToggle.isOn = true;
            }
            else
            {
                mContainer[mItemList.GetItem(deleteIdx - 1)].CustomToggle.isOn = true;
            }
        }
    }
}
