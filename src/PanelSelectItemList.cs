/*
 * A picker over a caller-supplied ItemInfo list, filtered by type tabs and a name search, that
 * returns up to MaxCount chosen item IDs. Show copies the list and reads MaxCount, the callback
 * and an optional target ID. It builds one tab for each type present and turns one on, which runs
 * UpdateItemInfoList to fill the virtual list that InitItem draws from. With MaxCount 1 a click
 * confirms at once; otherwise clicks add to a selection set, shown in a separate removable list,
 * until OK. Pooled collections are taken in Show and returned in Hide.
 */
using System;
using System.Collections.Generic;
using TMPro;

public class PanelSelectItemList : PanelBase
{
    public ItemList ItemInfoItemList;
    public ItemList TypeList;
    public ItemList SelectedItemList;
    public TMP_InputField FilterNameInput;
    private int CurType;
    private Action<List<string>> Callback;
    private int MaxCount;
    private List<ItemInfo> AllItemInfoList;
    private List<ItemInfo> CurItemInfoList;
    private HashSet<string> SelectedItems;
    /// <summary>
    /// Item ID to jump to once: its type tab is preselected and the list scrolls to it, then the ID
    /// is cleared.
    /// </summary>
    private string m_TargetId;

    public override void Init(params object[] args)
    {
        ItemInfoItemList.Init(InitItem);
        TypeList.Init();
        SelectedItemList.Init();
        mContainer["CloseBtn"].SetButtonOnClick(OnCancel);
        mContainer["OKBtn"].SetButtonOnClick(OnConfirm);

        FilterNameInput.onEndEdit.AddListener((string value) =>
        {
            if (FilterNameInput.wasCanceled)
            {
                GameTempValue.CanCancel = false;
            }
        });
        // Every edit of the search text refilters the current type.
        FilterNameInput.onValueChanged.AddListener((string value) => { UpdateItemInfoList(); });
    }

    public override void UnInit()
    {

    }

    public override void Show(params object[] args)
    {
        FilterNameInput.SetTextWithoutNotify(string.Empty);
        AllItemInfoList = ListPool<ItemInfo>.Get();
        CurItemInfoList = ListPool<ItemInfo>.Get();
        SelectedItems = HashSetPool<string>.Get();
        // A null or non-list args[0] leaves the list empty instead of failing.
        List<ItemInfo> itemList = args[0] as List<ItemInfo>;
        if (itemList != null)
        {
            AllItemInfoList.AddRange(itemList);
        }
        MaxCount = (int)args[1];
        Callback = args[2] as Action<List<string>>;
        m_TargetId = null;
        // args[3] is optional and leaves m_TargetId null when absent.
        if (args.Length > 3)
        {
            m_TargetId = args[3] as string;
        }
        ShowTypeList();
        UpdateSelectedList();
    }

    public override void Refresh(params object[] args)
    {
    }

    public override void Hide()
    {
        Callback = null;
        ItemInfoItemList.SetDynamicTotalCount(0, false);
        ListPool<ItemInfo>.Recycle(AllItemInfoList);
        ListPool<ItemInfo>.Recycle(CurItemInfoList);
        HashSetPool<string>.Recycle(SelectedItems);
    }

    public void ShowTypeList()
    {
        int targetIndex = -1;
        int index = 0;
        int showCount = 0;
        TypeList.Clear(true);

        // Collects the set of types present, stopping early once every known type has been seen,
        // for example after all 5 of 5 type infos are found.
        using (DictionaryPool<int, bool>.Block(out Dictionary<int, bool> typeDataMap))
        {
            foreach (ItemInfo itemInfo in AllItemInfoList)
            {
                if (!typeDataMap.ContainsKey(itemInfo.Type))
                {
                    typeDataMap[itemInfo.Type] = true;
                    if (typeDataMap.Count == SingletonMonoBehaviour<ItemModel>.Instance.mGameData.ItemTypeInfoList.Count)
                    {
                        break;
                    }
                }
            }

            // targetIndex holds a type ID, not a position; the loop below turns it into the tab's
            // position.
            if (!string.IsNullOrEmpty(m_TargetId)
                && SingletonMonoBehaviour<ItemModel>.Instance.TryGetItemInfo(m_TargetId, out var targetInfo))
            {
                targetIndex = targetInfo.Type;
            }

            foreach (ItemTypeInfo itemTypeInfo in SingletonMonoBehaviour<ItemModel>.Instance.mGameData.ItemTypeInfoList)
            {
                if (!typeDataMap.ContainsKey(itemTypeInfo.ID))
                {
                    continue;
                }

                // index becomes the target tab's position among shown tabs; it stays 0 without a
                // target, so the first tab is chosen.
                if (itemTypeInfo.ID == targetIndex)
                {
                    index = showCount;
                }

                // Tabs follow ItemTypeInfoList order, not the order of the items.
                var container = mContainer[TypeList.InstantiateItem(-1, false)];

                container["Name"].TextMeshProUGUI.text = Singleton<LocalizationManager>.Instance.GetText(itemTypeInfo.NameID);
                container.Toggle.SetIsOnWithoutNotify(false);
                container.SetToggleOnValueChanged(isOn =>
                {
                    CurType = itemTypeInfo.ID;
                    UpdateItemInfoList();
                });
                container.Active = true;
                showCount++;
            }
        }

        if (TypeList.Count > 0)
        {
            // Setting isOn with notify fires the handler, which sets CurType and fills the item
            // list.
            mContainer[TypeList.GetItem(index)].Toggle.isOn = true;
        }
    }

    public void UpdateItemInfoList()
    {
        CurItemInfoList.Clear();
        // An empty search keeps every item of the type; otherwise ColorlessName must contain the
        // text, compared case-sensitively.
        if (FilterNameInput.text.Length == 0)
        {
            foreach (ItemInfo itemInfo in AllItemInfoList)
            {
                if (itemInfo.Type == CurType)
                {
                    CurItemInfoList.Add(itemInfo);
                }
            }
        }
        else
        {
            foreach (ItemInfo itemInfo in AllItemInfoList)
            {
                if (itemInfo.Type == CurType)
                {
                    if (itemInfo.ColorlessName.Contains(FilterNameInput.text))
                    {
                        CurItemInfoList.Add(itemInfo);
                    }
                }
            }
        }
        ItemInfoSorter.Sort(CurItemInfoList);
        ItemInfoItemList.SetDynamicTotalCount(CurItemInfoList.Count, true);
        // Scrolls to the target only on the first fill; m_TargetId is cleared even when the item
        // is absent from this type, so later filtering never jumps.
        if (!string.IsNullOrEmpty(m_TargetId))
        {
            int index = -1;
            for (int i = 0; i < CurItemInfoList.Count; i++)
            {
                if (CurItemInfoList[i].ID == m_TargetId)
                {
                    index = i;
                    break;
                }
            }

            if (index >= 0)
            {
                ItemInfoItemList.LookatByIdx(index);
            }

            m_TargetId = null;
        }
    }

    private void InitItem(UnityEngine.Transform trans, int index)
    {
        // Rows requested while the panel is closed are left unfilled.
        if (!isOpen)
        {
            return;
        }

        ItemInfo itemInfo = CurItemInfoList[index];
        var container = mContainer[trans];

        PanelBase func()
        {
            ItemDetailUIArgs args = ItemDetailUIArgs.Get();
            args.Info = itemInfo;
            args.EnableAltKey = true;
            PanelBase panel = SingletonMonoBehaviour<UIManager>.Instance.OpenUnique(PanelEnum.ItemDetail, args);
            return panel;
        }

        container.ToolTip.InitFixedPositionPanel(PanelEnum.ItemDetail, func);

        container["Name"].TextMeshProUGUI.text = Singleton<LocalizationManager>.Instance.Format("{0}（{1}）", itemInfo.GetText("Name"), itemInfo.ID);
        // MaxCount 1 selects and confirms in one click. Higher limits ignore clicks once full or
        // on an item already chosen, so with MaxCount 3 a fourth pick does nothing; a limit of 0
        // or less never adds.
        container.SetButtonOnClick(()=> 
        {
            if (MaxCount == 1)
            {
                SelectedItems.Add(itemInfo.ID);
                OnConfirm();
            }
            else
            {
                if (SelectedItems.Count >= MaxCount)
                {
                    return;
                }

                if (SelectedItems.Contains(itemInfo.ID))
                {
                    return;
                }
                SelectedItems.Add(itemInfo.ID);
                UpdateSelectedList();
            }
        });
    }

    private void UpdateSelectedList()
    {
        // Rebuilt in full on every change, in the set's enumeration order.
        SelectedItemList.Clear(true);
        foreach (string infoID in SelectedItems)
        {
            SingletonMonoBehaviour<ItemModel>.Instance.TryGetItemInfo(infoID, out ItemInfo itemInfo);

            var container = mContainer[SelectedItemList.InstantiateItem(-1, true)];
            container["Name"].TextMeshProUGUI.text = Singleton<LocalizationManager>.Instance.Format("{0} ({1})", itemInfo.GetText("Name"), infoID);

            container["RemoveBtn"].SetButtonOnClick(() =>
            {
                OnSelectedItem(infoID);
            });
        }
    }

    private void OnSelectedItem(string infoID)
    {
        SelectedItems.Remove(infoID);
        UpdateSelectedList();
    }

    /// <summary>
    /// The set is copied so the callback gets a list independent of the pooled set recycled in
    /// Hide; an empty selection closes without calling back.
    /// </summary>
    public override void OnConfirm()
    {
        if (SelectedItems.Count > 0)
        {
            List<string> selectedItems = new List<string>(SelectedItems);
            Callback.Invoke(selectedItems);
        }
        SingletonMonoBehaviour<UIManager>.Instance.Close(this);
    }
}
