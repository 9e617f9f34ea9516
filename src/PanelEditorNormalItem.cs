/*
 * Edits a NormalItem's info ID and maximum amount. A dropdown filters item infos by type, a
 * dynamic list shows the matches, and OK writes the chosen ID and amount into the passed item and
 * runs the callback. The list for each type is fetched on first use and cached in a pooled
 * dictionary, which Hide returns to its pool along with its lists. mCurItemInfoID is shared by the
 * row toggles and OK. On the first show it holds the item's current ID, and after a type switch it
 * holds the first entry of the new type.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

public class PanelEditorNormalItem : PanelBase
{
    private ItemList mItemList;

    private Dropdown mDropdown;

    private InputField mMaxAmountInput;
    /// <summary>
    /// Keyed by dropdown index rather than by type: index 0 is the extra first option, and index n
    /// is type n-1.
    /// </summary>
    private Dictionary<int, List<ItemInfo>> mItemInfoDict;
    private System.Action mCallback;
    private NormalItem mItem;

    private string mCurItemInfoID;
    /// <summary>
    /// Lets the first OnSelectItemType call after Show keep the item's own info ID instead of
    /// selecting the first entry.
    /// </summary>
    private bool mFirstShow;

    public override void Init(params object[] args)
    {
        mItemList = mContainer["ItemList"].ItemList;
        mItemList.Init(InitItem);

        mMaxAmountInput = mContainer["MaxAmount"].InputField;
        mMaxAmountInput.onEndEdit.AddListener(a => OnEndEditMaxAmount());

        mDropdown = mContainer["Dropdown"].Dropdown;
        mDropdown.ClearOptions();
        List<ItemTypeInfo> list = ItemModel.Instance.GetItemTypeInfoList();
        // This option is added before the types, so every type's dropdown index is its type index
        // plus one.
        mDropdown.options.Add(new Dropdown.OptionData("所有"));
        foreach (ItemTypeInfo infoType in list)
        {
            Dropdown.OptionData data = new Dropdown.OptionData(LocalizationManager.Instance.GetText(infoType.NameID));
            mDropdown.options.Add(data);
        }
        mDropdown.onValueChanged.AddListener(OnSelectItemType);

        mContainer["OKBtn"].SetButtonOnClick(OnOKBtn);
        mContainer["CloseBtn"].SetButtonOnClick(OnCloseBtn);
    }

    public override void UnInit()
    {
    }

    public override void Show(params object[] args)
    {
        mItemInfoDict = DictionaryPool<int, List<ItemInfo>>.Get();
        mCurItemInfoID = null;
        mFirstShow = true;
        mItem = (NormalItem)args[0];
        mCallback = (System.Action)args[1];

        mMaxAmountInput.text = mItem.MaxAmount.ToString();

        // The value is set without notify and the handler is then called directly, so it runs once
        // with mFirstShow still true.
        mDropdown.SetValueWithoutNotify(0);
        OnSelectItemType(0);
    }

    public override void Refresh(params object[] args)
    {
    }

    public override void Hide()
    {
        // The list is emptied first, then each cached list and the dictionary go back to their
        // pools.
        mItemList.SetDynamicTotalCount(0);
        foreach (var item in mItemInfoDict.Values)
        {
            ListPool<ItemInfo>.Recycle(item);
        }
        DictionaryPool<int, List<ItemInfo>>.Recycle(mItemInfoDict);
    }

    public void OnSelectItemType(int value)
    {
        if (!mItemInfoDict.TryGetValue(value, out List<ItemInfo> infoList))
        {
            infoList = new List<ItemInfo>();
            // Subtracts one to undo the extra first option, so option 0 passes -1.
            ItemModel.Instance.GetItemInfoListByType(value - 1, infoList);
            mItemInfoDict[value] = infoList;
        }

        if (!mFirstShow)
        {
            mCurItemInfoID = infoList[0].ID;
        }
        else
        {
            mFirstShow = false;
            mCurItemInfoID = mItem.InfoID;
        }
        // InitItem fills rows by index from this same cached list.
        mItemList.SetDynamicTotalCount(infoList.Count);
    }

    private void InitItem(Transform trans, int index)
    {
        // Reads the list of the current dropdown value, the same list whose count was set in
        // OnSelectItemType.
        ItemInfo itemInfo = mItemInfoDict[mDropdown.value][index];
        TransformContainer container = mContainer[trans];
        container["Name"].Text.text = itemInfo.GetText("Name");

        // Rows are reused, so old listeners are removed and the toggle is reset before the new
        // listener is attached. Resetting to false therefore fires no earlier row's callback.
        container.CustomToggle.onValueChanged.RemoveAllListeners();
        container.CustomToggle.isOn = false;
        container.SetCustomToggleOnValueChanged((bool isOn) =>
        {
            if (isOn)
            {
                mCurItemInfoID = itemInfo.ID;
            }
        });

        // Turns back on the row matching the current ID, so the selection is shown again whenever
        // that row is rebuilt.
        if (mCurItemInfoID == itemInfo.ID)
        {
            container.CustomToggle.isOn = true;
        }
    }

    public void OnEndEditMaxAmount()
    {
        // Text that is not a number, or is below 1, is reset to "1". For example, "0" or "abc"
        // become "1".
        if (!int.TryParse(mMaxAmountInput.text, out int amount) || amount < 1)
        {
            mMaxAmountInput.text = "1";
        }
    }

    public void OnOKBtn()
    {
        // Without a chosen info ID, OK does nothing and the panel stays open.
        if (!string.IsNullOrEmpty(mCurItemInfoID))
        {
            mItem.InfoID = mCurItemInfoID;
            mItem.MaxAmount = int.Parse(mMaxAmountInput.text);
            mCallback();
            UIManager.Instance.Close(this);
        }
    }

    public void OnCloseBtn()
    {
        UIManager.Instance.Close(this);
    }
}
