/*
 * Lets the user edit a shop's goods list on working copies. Show clones every item of the given
 * ShopInfo into EditingList, and only OnConfirm writes that list back, sorted by sort ID, before
 * calling the stored callback and closing. The virtual ItemList asks InitItem to bind rows by data
 * index. UIIndexMap keeps, for each row object, the index it currently shows, so handlers
 * registered once per row always act on the current item. Outside batch mode the selection is the
 * single SelectedIndex; inside it the selection is the set of indexes in BatchMap. Both are
 * positions in EditingList, so every re-sort through UpdateList changes which items they point at.
 */
using System;
using System.Collections.Generic;
using Custom;
using DG.Tweening;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

public class PanelEditorShopItemList : PanelBase {
    public ItemList ShopItemList;
    public Toggle DefaultSortToggle;
    /// <summary>
    /// Position in EditingList of the highlighted row outside batch mode; it becomes -1 once the
    /// Delete key empties the list, which the delete guard then rejects.
    /// </summary>
    private int SelectedIndex;
    private ShopInfo CurShopInfo;
    /// <summary>
    /// Pooled working list, taken in Show and returned in Hide; it holds the clones and newly added
    /// items until OnConfirm.
    /// </summary>
    private List<ShopItem> EditingList;
    /// <summary>
    /// Maps a row's transform instance ID to the EditingList index it last displayed. It is
    /// rewritten on every bind and lives for the whole panel lifetime, taken in Init and recycled
    /// in UnInit, because row objects are reused.
    /// </summary>
    private Dictionary<int, int> UIIndexMap;
    private System.Action Callback;

    /// <summary>
    /// Indexes of the items checked in batch mode, pooled per Show like EditingList.
    /// </summary>
    private HashSet<int> BatchMap;
    private bool IsBatching;

    /// <summary>
    /// Next sort ID to hand out; IDs only increase, so sort-ID order is load order followed by
    /// added items in the order they were added.
    /// </summary>
    private int NextSortID;


    private Comparison<ShopItem> DefaultComparison;
    private Comparison<ShopItem> TypeComparison;
    public override void Init(params object[] args)
    {
        // Orders by sort ID only, giving the load-and-add order; OnConfirm also uses it, so the
        // saved order ignores the type sort.
        DefaultComparison = (item1, item2) =>
        {
            return item1.GetSortID().CompareTo(item2.GetSortID());
        };
        TypeComparison = (item1, item2) =>
        {
            // 优先把非游戏物品排到面前
            bool bInGameItem1 = ItemModel.Instance.TryGetItemInfo(item1.InfoID, out var goodInfo1);
            bool bInGameItem2 = ItemModel.Instance.TryGetItemInfo(item2.InfoID, out var goodInfo2);
            if (bInGameItem1 != bInGameItem2)
            {
                // An item found in ItemModel gets 1 here, so it sorts after one that is not found;
                // for example, item1 found and item2 not found gives 1.
                return bInGameItem1 ? 1 : -1;
            }
            // 非游戏物品以ID字母序排序
            if (!bInGameItem1)
            {
                return Util.numericComparer.Compare(item1.InfoID, item2.InfoID);
            }
            // 以 类型-品级-子类型-价格-ID 排序，越往前优先级越高
            if (goodInfo1.Type != goodInfo2.Type)
            {
                return goodInfo1.Type.CompareTo(goodInfo2.Type);
            }
            if (goodInfo1.Grade != goodInfo2.Grade)
            {
                return goodInfo1.Grade.CompareTo(goodInfo2.Grade);
            }
            if (goodInfo1.SubType != goodInfo2.SubType)
            {
                return goodInfo1.SubType.CompareTo(goodInfo2.SubType);
            }
            int value1 = goodInfo1.GetProperty(ItemProperty.Value);
            int value2 = goodInfo2.GetProperty(ItemProperty.Value);
            if (value1 != value2)
            {
                return value1.CompareTo(value2);
            }
            return Util.numericComparer.Compare(goodInfo1.ID, goodInfo2.ID);
        };
        // The list creates and rebinds rows itself; InitItem receives each row transform with the
        // data index it must show.
        ShopItemList.Init(InitItem);
        UIIndexMap = DictionaryPool<int, int>.Get();
        mContainer["AddBtn"].SetButtonOnClick(OnAddBtn);
        mContainer["CloseBtn"].SetButtonOnClick(OnCancel);
        mContainer["ConfirmBtn"].SetButtonOnClick(OnConfirm);
        mContainer["BatchBtn"].SetButtonOnClick(OnBatchBtn);
        mContainer["BatchEditBtn"].SetButtonOnClick(OnBatchEditBtn);
        mContainer["CancelBatchBtn"].SetButtonOnClick(OnCancelBatchBtn);

        // Select-all works on data indexes, so it checks every item, including ones without a
        // visible row, but it can only flip the checkmark on row objects that exist.
        mContainer["SelectAllToggle"].SetToggleOnValueChanged((isOn)=>
        {
            BatchMap.Clear();
            if (isOn)
            {
                for (int i = 0; i < EditingList.Count; i++)
                {
                    BatchMap.Add(i);
                }
            }
            for(int i = 0; i < ShopItemList.Count; i++ )
            {
                var container = mContainer[ShopItemList.GetItemInList(i)];
                container["Checkmark"].Active = isOn;
            }
        });
        // Switching sort mode re-sorts without scrolling back to the start.
        DefaultSortToggle.onValueChanged.AddListener(isOn =>
        {
            UpdateList(false);
        });
    }

    public override void UnInit() {
        DictionaryPool<int,int>.Recycle( UIIndexMap );
    }

    public override void Show(params object[] args)
    {
        // Sort IDs restart at 0 each time the panel opens, so the cloned goods get 0, 1, 2 and so
        // on in their stored order.
        NextSortID = 0;
        // Set without notifying, so the toggle listener does not sort and rebind before
        // EditingList is taken and filled below.
        DefaultSortToggle.SetIsOnWithoutNotify(true);
        BatchMap = HashSetPool<int>.Get();
        EditingList = ListPool<ShopItem>.Get();
        IsBatching = false;
        SelectedIndex = 0;
        SetButtonsActive();
        // args[0] must be the ShopInfo and args[1] the non-null action run by OnConfirm, which
        // calls it without a check.
        CurShopInfo = args[0] as ShopInfo;
        Callback = args[1] as System.Action;
        foreach (var shopItem in CurShopInfo.GoodsList)
        {
            // Items are cloned, so edits made here reach the shop's list only through OnConfirm.
            var clone = shopItem.CloneObject(true);
            EditingList.Add( clone );
            clone.SetSortID(NextSortID++);
        }
        UpdateList(true);
    }

    public override void Refresh(params object[] args) {

    }

    public override void Hide() {
        // Drops all rows before the pooled collections are returned, so no row stays bound against
        // a recycled list.
        ShopItemList.SetDynamicTotalCount(0);
        HashSetPool<int>.Recycle(BatchMap);
        ListPool<ShopItem>.Recycle(EditingList);
        Callback = null;
    }


    /// <summary>
    /// Switches the toolbar between normal mode (add, batch, tips) and batch mode (batch edit,
    /// cancel, select-all), and resets select-all to unchecked without firing its handler.
    /// </summary>
    void SetButtonsActive()
    {
        mContainer["SelectAllToggle"].Toggle.SetIsOnWithoutNotify(false);
        mContainer["SelectAllToggle"].Toggle.interactable = IsBatching;
        mContainer["AddBtn"].Active = !IsBatching;
        mContainer["BatchBtn"].Active = !IsBatching;
        mContainer["BatchEditBtn"].Active = IsBatching;
        mContainer["CancelBatchBtn"].Active = IsBatching;
        mContainer["Tips"].Active = !IsBatching;
    }


    /// <summary>
    /// Every change to EditingList's contents or order goes through here; resetPos true, used only
    /// by Show, scrolls back to the start.
    /// </summary>
    void UpdateList(bool resetPos)
    {
        if (DefaultSortToggle.isOn)
        {
            EditingList.Sort(DefaultComparison);
        }
        else
        {
            EditingList.Sort(TypeComparison);
        }
        ShopItemList.SetDynamicTotalCount(EditingList.Count, resetPos);
    }

    void InitItem(Transform transform, int index)
    {
        // Does nothing while the panel is closed, when EditingList may not hold this session's
        // items.
        if (!isOpen)
            return;
        var container = mContainer[transform];
        var shopItem = EditingList[index];
        UpdateItem(container, shopItem);
        // In batch mode the single-selection highlight is hidden and the checkbox shows BatchMap
        // membership; outside batch mode the highlight marks SelectedIndex.
        if (IsBatching)
        {
            container["SelectRoot"].Active = true;
            container["Selected"].Image.enabled = false;
            container["Checkmark"].Active = BatchMap.Contains(index);
        }
        else
        {
            container["SelectRoot"].Active = false;
            container["Selected"].Image.enabled = index == SelectedIndex;
        }

        var instanceID = transform.GetInstanceID();
        // Handlers are added only the first time a row object is seen. At event time they read the
        // row's current index from UIIndexMap instead of capturing index, which would be stale
        // once the row shows another item.
        if( !UIIndexMap.ContainsKey( instanceID ) )
        {
            container.SetButtonOnClick(()=>
            {
                if( !UIIndexMap.TryGetValue( instanceID, out int curIndex ) )
                {
                    return;
                }
                if( !IsBatching )
                {
                    // A click outside batch mode moves the selection and repaints only the
                    // highlights of existing rows.
                    SelectedIndex = curIndex;
                    UpdateItemsCheckmark();
                }
                else
                {
                    if( BatchMap.Contains(curIndex) )
                    {
                        BatchMap.Remove(curIndex);
                        container["Checkmark"].Active = false;
                    }
                    else
                    {
                        BatchMap.Add(curIndex);
                        container["Checkmark"].Active = true;
                    }
                }
            });
            container.SetOnDoubleClick((go,eventData)=>
            {
                if( !UIIndexMap.TryGetValue( instanceID, out int curIndex ) )
                {
                    return;
                }
                if( IsBatching )
                {
                    return;
                }
                OnEditItem( container, curIndex );
            });
            // Builds the hover detail panel for the row's current item; it returns null, so no tip
            // appears, when the row is unmapped or the item is not in ItemModel.
            PanelBase CreateTouchTip()
            {
                if( !UIIndexMap.TryGetValue( instanceID, out int curIndex ) )
                {
                    return null;
                }
                if( !ItemModel.Instance.TryGetItemInfo(EditingList[curIndex].InfoID, out var itemInfo) )
                {
                    return null;
                }
                var detailArgs = ItemDetailUIArgs.Get();
                detailArgs.Info = itemInfo;
                detailArgs.EnableAltKey = true;
                var panel = UIManager.Instance.OpenUnique( PanelEnum.ItemDetail, detailArgs );
                return panel;
            }
            container.ToolTip.Init(PanelEnum.ItemDetail,CreateTouchTip);
        }
        UIIndexMap[instanceID] = index;

    }

    void UpdateItem(TransformContainer container, ShopItem shopItem)
    {
        var itemModel = ItemModel.Instance;

        // The lookup result is ignored; an unknown item leaves goodInfo null and the name empty.
        itemModel.TryGetItemInfo(shopItem.InfoID, out var goodInfo);
        container["Name"].TextMeshProUGUI.text = goodInfo?.GetText("Name");
        container["Season"].TextMeshProUGUI.text = ((Season)shopItem.Season).ToChinese();
        // Amount shows as a range, for example MinAmount 1 and MaxAmount 3 show as 1-3.
        container["Amount"].TextMeshProUGUI.SetText("{0}-{1}", shopItem.MinAmount, shopItem.MaxAmount);
        container["Probability"].TextMeshProUGUI.text
            = Singleton<LocalizationManager>.Instance.Format("{0:P}", shopItem.Probability);
        // Quality -1 means random quality and has no quality info to look up; it is the default
        // for added items.
        if (shopItem.Quality == -1)
        {
            container["Quality"].TextMeshProUGUI.text
            = "随机品质";
        }
        else
        {
            var qualityInfo = itemModel.GetQualityInfo(shopItem.Quality);
            container["Quality"].TextMeshProUGUI.text = qualityInfo.GetName();
        }
    }
    /// <summary>
    /// Opens the single-item editor on the item in EditingList itself. On return only this row's
    /// text is refreshed, and the list is not re-sorted.
    /// </summary>
    void OnEditItem(TransformContainer container, int index)
    {
        using(ListPool<ShopItem>.Block(out var list))
        {
            var shopItem = EditingList[index];
            list.Add(shopItem);
            System.Action callback = ()=>{UpdateItem(container, shopItem);};
            UIManager.Instance.OpenUnique(PanelEnum.EditorShopItem, list, callback);
        }
    }
    public override void OnConfirm()
    {
        // The shop's list is rebuilt from the working list in sort-ID order, whatever sort the
        // toggle shows.
        CurShopInfo.GoodsList.Clear();
        EditingList.Sort(DefaultComparison);
        foreach (var item in EditingList)
        {
            CurShopInfo.GoodsList.Add(item);
        }
        Callback();
        UIManager.Instance.Close(this);
    }


    /// <summary>
    /// Moves the highlight to SelectedIndex across the existing row objects, mapping each through
    /// UIIndexMap; rows with no mapping are cleared.
    /// </summary>
    void UpdateItemsCheckmark()
    {
        for (int i = 0; i < ShopItemList.Count; i++)
        {
            var container = mContainer[ShopItemList.GetItemInList(i)];
            int instanceID = container.transform.GetInstanceID();
            if (UIIndexMap.TryGetValue(instanceID, out int index) && index == SelectedIndex)
            {
                container["Selected"].Image.enabled = true;
            }
            else
            {
                container["Selected"].Image.enabled = false;
            }
        }
    }

    void OnAddBtn()
    {
        // Runs with the IDs picked in the selector; each ID becomes a ShopItem with amount 1-1,
        // probability 1, season -1 and quality -1, and gets the next sort ID.
        var argsHandler = new System.Action<List<string>>(itemInfoList =>
        {
            foreach (var item in itemInfoList)
            {
                var shopItem = new ShopItem()
                {
                    InfoID = item,
                    MinAmount = 1,
                    MaxAmount = 1,
                    Probability = 1f,
                    Season = -1,
                    Quality = -1,
                };
                shopItem.SetSortID( NextSortID++ );
                EditingList.Add(shopItem);
            }
            UpdateList(false);
            // Under the default sort the new items have the largest sort IDs and so sit at the
            // end, which lets scrolling to the last index show them; the type sort gives no such
            // fixed position.
            if (DefaultSortToggle.isOn)
            {
                ShopItemList.LookatByIdx(EditingList.Count - 1);
            }
        });
        using(ListPool<ItemInfo>.Block(out var infos))
        {
            ItemModel.Instance.GetItemInfoListByType(-1, infos);
            UIManager.Instance.OpenUnique(PanelEnum.SelectItemList, infos, int.MaxValue, argsHandler);
        }
    }

    void OnBatchBtn()
    {
        // Entering batch mode starts with nothing checked, then rebinds the rows so they show
        // their checkboxes.
        IsBatching = true;
        BatchMap.Clear();
        SetButtonsActive();
        UpdateList(false);
    }

    void OnCancelBatchBtn()
    {
        // BatchMap is left as it is; the next OnBatchBtn clears it.
        IsBatching = false;
        SetButtonsActive();
        UpdateList(false);
    }

    void OnBatchEditBtn()
    {
        using (ListPool<ShopItem>.Block(out var list))
        {
            // Gathers the checked items by their current indexes; when none are checked, nothing
            // opens.
            foreach (var index in BatchMap)
            {
                var shopItem = EditingList[index];
                list.Add(shopItem);
            }
            if (list.Count == 0)
            {
                return;
            }
            // Refreshes and re-sorts all rows, because edited fields can change the type order.
            // Checked items are remapped to their new indexes after the sort.
            System.Action callback = () =>
            {
                using (ListPool<ShopItem>.Block(out var checkedItems))
                {
                    foreach (var checkedIndex in BatchMap)
                    {
                        checkedItems.Add(EditingList[checkedIndex]);
                    }
                    UpdateList(false);
                    BatchMap.Clear();
                    foreach (var item in checkedItems)
                    {
                        BatchMap.Add(EditingList.IndexOf(item));
                    }
                }
                for (int i = 0; i < ShopItemList.Count; i++)
                {
                    var container = mContainer[ShopItemList.GetItemInList(i)];
                    if (UIIndexMap.TryGetValue(container.transform.GetInstanceID(), out int rowIndex))
                    {
                        container["Checkmark"].Active = BatchMap.Contains(rowIndex);
                    }
                }
            };
            UIManager.Instance.OpenUnique(PanelEnum.EditorShopItem, list, callback);
        }
    }

    void Update()
    {
        if (!isOpen)
        {
            return;
        }
        // Delete acts only when a key went down this frame, the panel is not covered by another
        // and batch mode is off.
        if (Input.anyKeyDown && !UIManager.Instance.IsCovered(this, out var _))
        {
            if (Input.GetKeyDown(KeyCode.Delete))
            {
                if (!IsBatching && SelectedIndex >= 0 && SelectedIndex < EditingList.Count)
                {
                    EditingList.RemoveAt(SelectedIndex);
                    // Deleting the last item moves the selection up: for example, 3 items with
                    // index 2 selected leave 2 items with index 1 selected, and emptying the list
                    // leaves -1.
                    if (SelectedIndex >= EditingList.Count)
                    {
                        SelectedIndex = EditingList.Count - 1;
                    }
                    UpdateList(false);
                }
            }
        }
    }
}
