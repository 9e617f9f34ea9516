/*
 * Edits one RandomItem: which item info it points to, its generation probability, and its min and
 * max amounts. Show expects the RandomItem in args[0] and a callback Action in args[1]. It fills a
 * pooled list with all item infos, and the type toggles and the name filter narrow that list into
 * CurItemInfoList, which the dynamic list renders through InitItem. mCurItemInfoID is shared by
 * the list rebuild, row clicks and OnOKBtn. OK writes the inputs back into the same RandomItem
 * object and invokes the callback. Hide returns both pooled lists.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using TMPro;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

public class PanelEditorRandomItem : PanelBase
{
    public ItemList ItemInfoItemList;
    public ItemList TypeList;
    public TMP_InputField FilterNameInput;

    private InputField mGenerateProbInput;
    private InputField mMinAmountInput;
    private InputField mMaxAmountInput;
    private Action Callback;
    private RandomItem mItem;
    /// <summary>
    /// The currently chosen item info ID. It is set by Show, cleared by a type toggle, defaulted to
    /// the first filtered entry, and changed by row clicks.
    /// </summary>
    private string mCurItemInfoID;
    private int CurType;
    /// <summary>
    /// Both lists are taken from ListPool in Show and must not be used after Hide recycles them.
    /// </summary>
    private List<ItemInfo> CurItemInfoList;
    private List<ItemInfo> AllItemInfoList;

    public override void Init(params object[] args)
    {
        // InitItem is called for each displayed row with an index into CurItemInfoList.
        ItemInfoItemList.Init(InitItem);

        TypeList.Init(null);

        mGenerateProbInput = mContainer["GenerateProbability"].InputField;
        mGenerateProbInput.onEndEdit.AddListener((string value) => {
            float prob;
            // A failed parse leaves prob at 0, so "abc" becomes 0 and "1.5" is clamped to 1.
            // Rewriting the text keeps it parsable for OnOKBtn's float.Parse.
            float.TryParse(value, out prob);
            prob = Mathf.Clamp(prob, 0.0f, 1.0f);
            mGenerateProbInput.text = prob.ToString();
        });

        mMaxAmountInput = mContainer["MaxAmount"].InputField;
        mMaxAmountInput.onEndEdit.AddListener((string value) => {
            int amount;
            int.TryParse(value, out amount);
            // Amounts are forced into 1..999999. For example, "0" or unparsable text becomes 1.
            amount = Mathf.Clamp(amount, 1, 999999);
            mMaxAmountInput.text = amount.ToString();
        });

        mMinAmountInput = mContainer["MinAmount"].InputField;
        mMinAmountInput.onEndEdit.AddListener((string value) => {
            int amount;
            int.TryParse(value, out amount);
            amount = Mathf.Clamp(amount, 1, 999999);
            mMinAmountInput.text = amount.ToString();
        });

        mContainer["OKBtn"].SetButtonOnClick(OnOKBtn);
        mContainer["CloseBtn"].SetButtonOnClick(OnCloseBtn);

        FilterNameInput.onEndEdit.AddListener((string value) =>
        {
            if (FilterNameInput.wasCanceled)
            {
                GameTempValue.CanCancel = false;
            }
            // Editing the filter re-filters without scrolling and keeps the current selection if
            // it is still listed.
            UpdateItemInfoList(false);
        });

        InitTypeList();
    }

    public override void UnInit()
    {
    }

    public override void Show(params object[] args)
    {
        // 道具筛选
        FilterNameInput.text = string.Empty;

        CurItemInfoList = ListPool<ItemInfo>.Get();
        AllItemInfoList = ListPool<ItemInfo>.Get();
        // The full list is loaded once per Show; later filtering only reads this list.
        ItemModel.Instance.GetItemInfoListByType(-1, AllItemInfoList, 0ul);

        mItem = (RandomItem)args[0];
        Callback = (Action)args[1];
        mGenerateProbInput.text = mItem.Probability.ToString();
        mMaxAmountInput.text = mItem.MaxAmount.ToString();
        mMinAmountInput.text = mItem.MinAmount.ToString();
        // If the item's InfoID is not found, the panel opens on type 0.
        int type = 0;
        ItemInfo info;
        if (ItemModel.Instance.TryGetItemInfo(mItem.InfoID, out info))
        {
            type = info.Type;
        }
        // The toggle is set without notification so its handler does not run UpdateList with an
        // empty ID. UpdateList is called directly instead, keeping the item's ID and scrolling to
        // it.
        mContainer[TypeList.GetItem(type)].Toggle.SetIsOnWithoutNotify(true);
        UpdateList(type, mItem.InfoID, true);
    }

    public override void Refresh(params object[] args)
    {
    }

    public override void Hide()
    {
        // The row count is zeroed before the lists go back to the pool.
        ItemInfoItemList.SetDynamicTotalCount(0, false);

        mCurItemInfoID = null;
        Callback = null;
        mItem = null;
        ListPool<ItemInfo>.Recycle(CurItemInfoList);
        ListPool<ItemInfo>.Recycle(AllItemInfoList);
    }

    private void InitTypeList()
    {
        foreach (var typeInfo in ItemModel.Instance.mGameData.ItemTypeInfoList)
        {
            TransformContainer typeContainer = mContainer[TypeList.InstantiateItem(-1, false)];
            typeContainer["Name"].TextMeshProUGUI.text = Singleton<LocalizationManager>.Instance.GetText(typeInfo.NameID);
            typeContainer.Toggle.SetIsOnWithoutNotify(false);
            // The handler ignores isOn, so every toggle change resets the selection. Passing an
            // empty ID makes UpdateItemInfoList pick the first item of the new type.
            typeContainer.SetToggleOnValueChanged((bool isOn) =>
            {
                UpdateList(typeInfo.ID, string.Empty, false);
            });
            typeContainer.Active = true;
        }
    }

    private void UpdateList(int type, string infoID, bool scroll)
    {
        CurType = type;
        mCurItemInfoID = infoID;
        UpdateItemInfoList(scroll);
    }

    public void UpdateItemInfoList(bool scroll)
    {
        // Keeps entries of CurType. When filter text is present, it also requires ColorlessName to
        // contain that text, using an ordinal, case-sensitive match.
        CurItemInfoList.Clear();
        if (FilterNameInput.text.Length == 0)
        {
            foreach (ItemInfo itemInfo in AllItemInfoList)
            {
                if (itemInfo.Type != CurType)
                {
                    continue;
                }
                CurItemInfoList.Add(itemInfo);
            }
        }
        else
        {
            foreach (ItemInfo itemInfo in AllItemInfoList)
            {
                if (itemInfo.Type != CurType)
                {
                    continue;
                }
                if (itemInfo.ColorlessName.Contains(FilterNameInput.text) == false)
                {
                    continue;
                }
                CurItemInfoList.Add(itemInfo);
            }
        }
		// With no selection, the first filtered entry becomes selected at index 0. Otherwise its
		// index is searched. For example, with [A, B, C] and B selected, targetIndex is 1. If the
		// ID is not in the filtered list, the index stays 0 and no row is marked.
		int targetIndex = 0;
		if (string.IsNullOrEmpty(mCurItemInfoID) && CurItemInfoList.Count > 0)
		{
			mCurItemInfoID = CurItemInfoList[0].ID;
		}
		else
		{
			for (int i = 0; i < CurItemInfoList.Count; i++)
			{
				if (CurItemInfoList[i].ID == mCurItemInfoID)
				{
					targetIndex = i;
					break;
				}
			}
		}
		ItemInfoItemList.SetDynamicTotalCount(CurItemInfoList.Count, true);
		if (scroll)
		{
			StartCoroutine(ScrollTo(targetIndex));
		}
    }

    private IEnumerator ScrollTo(int index)
    {
        // Scrolling is deferred to the end of the frame, after the list has been given its new
        // count.
        yield return new WaitForEndOfFrame();
        ItemInfoItemList.LookatByIdx(index);
    }

    private void InitItem(Transform trans, int index)
    {
        ItemInfo itemInfo = CurItemInfoList[index];
        TransformContainer container = mContainer[trans];
        container["Name"].TextMeshProUGUI.text = itemInfo.GetText("Name");
        Func<PanelBase> showToolTipUIAction = () =>
        {
            ItemDetailUIArgs args = ItemDetailUIArgs.Get();
            args.Info = itemInfo;
            args.EnableAltKey = true;
            PanelBase panel = UIManager.Instance.OpenUnique(PanelEnum.ItemDetail, args);
            return panel;
        };
        container.ToolTip.Init(PanelEnum.ItemDetail, showToolTipUIAction);

        // The Icon child marks the selected row and is re-evaluated whenever a row is bound.
        container["Icon"].Active = mCurItemInfoID == itemInfo.ID;
        container.SetButtonOnClick(() =>
        {
            mCurItemInfoID = itemInfo.ID;
            // Clears the mark on every instantiated row before marking the clicked one.
            for (int i = 0; i < ItemInfoItemList.Count; i++)
            {
                Transform itemTransOutList = ItemInfoItemList.GetItemInList(i);
                TransformContainer itemContainer = mContainer[itemTransOutList];
                itemContainer["Icon"].Active = false;
            }
            container["Icon"].Active = true;
        });
    }

    #region 按钮事件

    public void OnOKBtn()
    {
        // Without a chosen ID, the panel closes without writing to the item or calling the
        // callback. The parses rely on the text already holding numbers from Show or the end-edit
        // handlers.
        if (string.IsNullOrEmpty(mCurItemInfoID) == false)
        {
            mItem.InfoID = mCurItemInfoID;
            mItem.Probability = float.Parse(mGenerateProbInput.text);
            mItem.MinAmount = int.Parse(mMinAmountInput.text);
            mItem.MaxAmount = int.Parse(mMaxAmountInput.text);
            Callback();
        }
        UIManager.Instance.Close(this);
    }

    public void OnCloseBtn()
    {
        UIManager.Instance.Close(this);
    }

    /// <summary>
    /// Confirming behaves the same as pressing OK.
    /// </summary>
    public override void OnConfirm()
    {
        OnOKBtn();
    }
    #endregion
}
