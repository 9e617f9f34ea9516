/*
 * Drives an editor panel for point stores. The left list shows the current mod's stores, sorted by
 * accumulate point ID and then by entity ID. The right side shows the selected store's exchange
 * goods with name, stock, points, quality range, trigger and message. Selecting a store sets
 * CurEntityInfoID and CurStoreInfo, which every other handler reads. Goods are picked one at a
 * time through SelectedID (a goods ID) or, in batch mode, through BatchMap (list indices). Reused
 * list item objects are mapped to their current goods index through UIIndexMap, so handlers
 * registered once still act on the right entry. Show takes the pooled collections and Hide returns
 * them.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;
using TMPro;
using Custom.Distribution;

public class PanelEditorPointStore : PanelBase
{
    public EditorPanel EditorPanel;
    public ItemList ShopList;
    public ItemList ItemList;
    /// <summary>
    /// Goods ID, not list index, of the single-selected entry; set to -1 when the current store has
    /// no goods.
    /// </summary>
    private int SelectedID;
    private PointStoreInfo CurStoreInfo;
    /// <summary>
    /// Key of the selected store in PointStoreModel.StoreInfoMap; delete uses it, and the shop list
    /// uses it to decide which toggle starts on.
    /// </summary>
    private string CurEntityInfoID;
    /// <summary>
    /// Filtered and sorted snapshot of StoreInfoMap; ShopList item indices point into it, and
    /// UpdateShopList rebuilds it.
    /// </summary>
    private List<KeyValuePair<string, PointStoreInfo>> StoreInfoList;
    /// <summary>
    /// Maps a list item's Transform instance ID to the goods index it currently shows, because the
    /// scrolling list reuses item objects for different indices.
    /// </summary>
    private Dictionary<int, int> UIIndexMap;
    /// <summary>
    /// Positions in CurStoreInfo.ExchangeGoodsList checked in batch mode; they refer to the list as
    /// it was when checked.
    /// </summary>
    private HashSet<int> BatchMap;
    private bool IsBatching;

    public override void Init(params object[] args)
    {
        // UIIndexMap lives from Init to UnInit, unlike BatchMap and StoreInfoList, which are taken
        // in Show and returned in Hide.
        UIIndexMap = DictionaryPool<int, int>.Get();

        EditorPanel.Init(OnCancel);
        EditorPanel.CreateButton("添加", OnNewBtnClick);
        EditorPanel.CreateButton("复制", OnCopyBtn);
        EditorPanel.CreateButton("保存", OnSaveBtn);
        EditorPanel.CreateButton("删除", OnDeleteBtn);
        EditorPanel.CreateButton("编辑积分", OnEditorPointBtn);

        // Each list calls its callback with an item Transform and the data index that item should
        // display.
        ShopList.Init(InitShopItem);
        ItemList.Init(InitItem);

        mContainer["AddBtn"].SetButtonOnClick(OnAddItemBtn);
        mContainer["BatchBtn"].SetButtonOnClick(OnBatchBtn);
        mContainer["BatchEditBtn"].SetButtonOnClick(OnBatchEditBtn);
        mContainer["CancelBatchBtn"].SetButtonOnClick(OnCancelBatchBtn);
        mContainer["PointBtn"].SetButtonOnClick(OnPointBtn);
        // Select-all rebuilds BatchMap from scratch: switching it on adds every goods index, and
        // switching it off leaves the set empty. Visible checkmarks are set here, while items that
        // scroll into view later get theirs from InitItem.
        mContainer["SelectAllToggle"].SetToggleOnValueChanged((isOn) => {
            BatchMap.Clear();
            //如果isOn为真且CurStoreInfo.ExchangeGoodsList不为空，则向BatchMap中添加所有索引
            if (isOn) {
                for (int i = 0; i < CurStoreInfo.ExchangeGoodsList.Count; i++) {
                    BatchMap.Add(i);
                }
            }
            //遍历ItemList中的所有项，设置Checkmark的显示状态
            for (int i = 0; i < ItemList.Count; i++) {
                var container = mContainer[ItemList.GetItemInList(i)];
                container["Checkmark"].Active = isOn;
            }
        });
    }

    public override void UnInit()
    {
        DictionaryPool<int, int>.Recycle(UIIndexMap);
    }

    public override void Show(params object[] args)
    {
        // Batch state starts off on every show, and the buttons are set before the shop list is
        // filled.
        BatchMap = HashSetPool<int>.Get();
        IsBatching = false;
        StoreInfoList = ListPool<KeyValuePair<string, PointStoreInfo>>.Get();
        mContainer["RightRoot"].SetActive(false);
        SetButtonsActive();
        UpdateShopList();
    }

    public override void Refresh(params object[] args)
    {
    }

    public override void Hide()
    {
        // The shop list count is cleared before StoreInfoList goes back to the pool, so no item
        // still indexes into it.
        ShopList.SetDynamicTotalCount(0);
        HashSetPool<int>.Recycle(BatchMap);
        // With no current store, the next Show's UpdateShopList selects the first store again.
        CurStoreInfo = null;
        ListPool<KeyValuePair<string, PointStoreInfo>>.Recycle(StoreInfoList);
    }

    private void UpdateShopList()
    {
        StoreInfoList.Clear();
        foreach(var pair in PointStoreModel.Instance.StoreInfoMap)
        {
            // Stores whose map entity no longer exists are skipped, as are stores belonging to
            // another mod.
            var entityInfo = MapEntityModel.Instance.GetEntityInfo(pair.Key);
            if (entityInfo == null)
                continue;

            //只显示当前mod的商店
            var shopInfo = pair.Value;
            if (shopInfo.ModID != ModManager.CurModID)
                continue;

            StoreInfoList.Add(pair);
        }
        // Stores are ordered by accumulate point ID as strings, then by entity ID. For example,
        // point IDs "10" and "2" put the "10" store first, and equal point IDs fall back to
        // comparing the keys.
        StoreInfoList.Sort((keyValuePair1, keyValuePair2) =>
        {
            PointStoreInfo shopInfo1 = keyValuePair1.Value;
            PointStoreInfo shopInfo2 = keyValuePair2.Value;
            if (shopInfo1.AccumulatePointID != shopInfo2.AccumulatePointID)
            {
                return shopInfo1.AccumulatePointID.CompareTo(shopInfo2.AccumulatePointID);
            }

            return keyValuePair1.Key.CompareTo(keyValuePair2.Key);
        });
        
        ShopList.SetDynamicTotalCount(StoreInfoList.Count);
        if (StoreInfoList.Count > 0)
        {
            // A store is selected automatically only when none is selected. An existing selection
            // is kept after stores are created or copied.
            if (CurStoreInfo == null)
            {
                CurEntityInfoID = StoreInfoList[0].Key;
                CurStoreInfo = PointStoreModel.Instance.GetStoreInfo(CurEntityInfoID);
                UpdateInfoItems();
                mContainer["RightRoot"].SetActive(true);
            }
        }
        else
        {
            mContainer["RightRoot"].SetActive(false);
        }
    }

    private void InitShopItem(Transform itemTransform, int index)
    {
        var container = mContainer[itemTransform];

        var entityInfoID = StoreInfoList[index].Key;
        var shopInfo = StoreInfoList[index].Value;
        MapEntityInfo entityInfo = MapEntityModel.Instance.GetEntityInfo(entityInfoID);
        
        container["IDText"].Text.text = LocalizationManager.Instance.Format("{0}（{1}）",
            entityInfo.GetName(), entityInfoID);
        
        // Set without notify so that binding an item does not run the selection handler below.
        container.Toggle.SetIsOnWithoutNotify(CurEntityInfoID == entityInfoID);
        // Choosing a store leaves batch mode, clears BatchMap and loads that store's goods, then
        // turns the other toggles off by hand. Turning off the current store's own toggle turns it
        // straight back on, so a store can't be deselected this way.
        container.SetToggleOnValueChanged((isOn) =>
        {
            if (isOn)
            {
                BatchMap.Clear();
                IsBatching = false;
                SetButtonsActive();
                CurEntityInfoID = entityInfoID;
                CurStoreInfo = shopInfo;
                UpdateInfoItems();
                SetAllShopToggleOff();
                container.Toggle.SetIsOnWithoutNotify(true);
                mContainer["RightRoot"].SetActive(true);
            }
            else
            {
                if (CurEntityInfoID == entityInfoID)
                {
                    container.Toggle.SetIsOnWithoutNotify(true);
                }
            }
        });
    }

    private void SetAllShopToggleOff()
    {
        for(int i = 0; i < ShopList.Count; i++)
        {
            var itemTransform = ShopList.GetItemInList(i);
            var container = mContainer[itemTransform];
            container.Toggle.SetIsOnWithoutNotify(false);
        }
    }

    private void UpdateInfoItems()
    {
        // The point label and goods list are refreshed with the scroll position reset, and then
        // the first goods becomes the selection, or -1 if the list is empty.
        UpdatePointInfo();
        UpdateItemList(true);
        if (CurStoreInfo.ExchangeGoodsList.Count > 0)
        {
            SelectedID = CurStoreInfo.ExchangeGoodsList[0].ID;
        }
        else
        {
            SelectedID = -1;
        }
    }

    private void UpdatePointInfo()
    {
        var accumulatePoint = PointStoreModel.Instance.GetAccumulatePointInfo(CurStoreInfo.AccumulatePointID);
        // An unknown accumulate point ID gives a null name, which leaves the label empty.
        mContainer["PointBtn"]["Text"].TextMeshProUGUI.text =accumulatePoint?.GetName();
    }

    private void UpdateItemList(bool resetPos)
    {
        //检查一遍错误数据
        for (int i = CurStoreInfo.ExchangeGoodsList.Count - 1; i >= 0; i--)
        {
            var goods = CurStoreInfo.ExchangeGoodsList[i];

            ItemInfo itemInfo;
            if (!ItemModel.Instance.TryGetItemInfo(goods.ItemInfoID, out itemInfo))
            {
                CurStoreInfo.ExchangeGoodsList.RemoveAt(i);
            }

            if (!string.IsNullOrEmpty(goods.PointFormula) && FormularModel.Instance.GetFormula(goods.PointFormula) == null)
            {
                goods.PointFormula = null;
            }

            if (!string.IsNullOrEmpty(goods.TriggerID) && TriggerModel.Instance.GetTrigger(goods.TriggerID) == null)
            {
                goods.TriggerID = null;
            }
        }

        ItemList.SetDynamicTotalCount(CurStoreInfo.ExchangeGoodsList.Count, resetPos);
    }

    private void InitItem(Transform itemTransform, int index)
    {
        var container = mContainer[itemTransform];

        var goods = CurStoreInfo.ExchangeGoodsList[index];
        UpdateItem(container, goods);
        // Batch mode shows the checkbox background and hides the selection highlight, and each
        // checkmark follows BatchMap membership of this index.
        if (IsBatching)
        {
            container["SelectBg"].Active = true;
            container["Selected"].Image.enabled = false;
            container["Checkmark"].Active = BatchMap.Contains(index);
        }
        else
        {
            container["SelectBg"].Active = false;
            container["Selected"].Image.enabled = goods.ID == SelectedID;
        }
        
        int instanceId = itemTransform.GetInstanceID();
        //如果没有初始化，就把单击事件、双击事件和ToolTip初始化
        if (!UIIndexMap.ContainsKey(instanceId))
        {
            container.SetButtonOnClick(() =>
            {
                int goodsIndex;
                if (!UIIndexMap.TryGetValue(instanceId, out goodsIndex))
                    return;
                
                if (!IsBatching)
                {
                    SelectedID = CurStoreInfo.ExchangeGoodsList[goodsIndex].ID;
                    UpdateItemsCheckmark();
                }
                else
                {
                    // A click in batch mode toggles this index in BatchMap and its checkmark
                    // together.
                    if (BatchMap.Contains(goodsIndex))
                    {
                        BatchMap.Remove(goodsIndex);
                        container["Checkmark"].Active = false;
                    }
                    else
                    {
                        BatchMap.Add(goodsIndex);
                        container["Checkmark"].Active = true;
                    }
                }
            });
            // Double-click opens the goods editor only outside batch mode.
            container.SetOnDoubleClick((go, eventData) =>
            {
                if (!UIIndexMap.TryGetValue(instanceId, out var goodsIndex))
                    return;

                if (IsBatching)
                    return;
                
                OnEditItem(container, goodsIndex);
            });

            Func<PanelBase> refreshFunc = () =>
            {
                // The tooltip builder returns null when the item has no mapping or its item info
                // can't be found.
                if (!UIIndexMap.TryGetValue(instanceId, out var goodsIndex))
                    return null;

                if (!ItemModel.Instance.TryGetItemInfo(CurStoreInfo.ExchangeGoodsList[goodsIndex].ItemInfoID, out var itemInfo))
                    return null;

                var args = ItemDetailUIArgs.Get();
                args.Info = itemInfo;
                args.EnableAltKey = true;//编辑道具，然后打开面板时，临时支持ALT属性
                PanelBase itemDetail = UIManager.Instance.OpenUnique(PanelEnum.ItemDetail, args);
                return itemDetail;
            };
            container.ToolTip.Init(PanelEnum.ItemDetail, refreshFunc);
        }
        // Updated on every bind, the first included, so the handlers always see the index
        // currently displayed.
        UIIndexMap[instanceId] = index;
    }

    private void UpdateItem(TransformContainer container, ExchangeGoods goods)
    {
        ItemInfo itemInfo;
        ItemModel.Instance.TryGetItemInfo(goods.ItemInfoID, out itemInfo);
        container["Name"].TextMeshProUGUI.text = itemInfo?.GetText("Name"); ;

        // Zero or negative stock shows the unlimited label; goods added through OnAddItemBtn start
        // with Stock 0.
        if(goods.Stock <= 0)
        {

            container["Stock"].TextMeshProUGUI.text = "不限";

        }
        else
        {
            container["Stock"].TextMeshProUGUI.SetText("{0}", goods.Stock);
        }

        //积分
        Formular formula = FormularModel.Instance.GetFormula(goods.PointFormula);
        // A resolvable point formula shows its name; otherwise the fixed Point value is shown, for
        // example "1" for newly added goods.
        if (formula != null)
        {
            container["Point"].TextMeshProUGUI.text = formula.Name;
        }
        else
        {
            container["Point"].TextMeshProUGUI.SetText("{0}", goods.Point);
        }

        //装备品质限制
        ItemQualityInfo qualiltyInfo = ItemModel.Instance.GetQualityInfo(goods.MinQuality);
        container["QualityLow"].TextMeshProUGUI.text = qualiltyInfo.GetName();
        qualiltyInfo = ItemModel.Instance.GetQualityInfo(goods.MaxQuality);
        container["QualityHigh"].TextMeshProUGUI.text = qualiltyInfo.GetName();

        //条件触发器
        Trigger trigger = TriggerModel.Instance.GetTrigger(goods.TriggerID);
        // A trigger with a name shows that name, an unnamed trigger gets a placeholder label, and
        // no trigger leaves the field empty.
        if (trigger != null)
        {
            if (!string.IsNullOrEmpty(trigger.TriggerName))
            {
                container["Trigger"].TextMeshProUGUI.text = trigger.TriggerName;
            }
            else
            {
                container["Trigger"].TextMeshProUGUI.text = "未命名触发器";
            }
        }
        else
        {
            container["Trigger"].TextMeshProUGUI.text = string.Empty;
        }

        container["Msg"].TextMeshProUGUI.text = goods.Msg;
    }

    private void OnEditItem(TransformContainer container, int index)
    {
        // The editor receives a pooled list holding just this goods, and its callback redraws only
        // this item's row.
        using (ListPool<ExchangeGoods>.Block(out var goodsList))
        {
            //打开商品编辑界面
            var goods = CurStoreInfo.ExchangeGoodsList[index];
            goodsList.Add(goods);
            Action action = () =>
            {
                UpdateItem(container, goods);
            };

            UIManager.Instance.OpenUnique(PanelEnum.EditorGoods, goodsList, action);
        }
    }

    private void UpdateItemsCheckmark()
    {
        // Highlights each visible item whose goods ID matches SelectedID; items without an index
        // mapping are left unhighlighted.
        for (int i = 0; i < ItemList.Count; i++)
        {
            var itemTransform = ItemList.GetItemInList(i);
            var container = mContainer[itemTransform];
            int instanceId = container.transform.GetInstanceID();
            if (UIIndexMap.TryGetValue(instanceId, out int index) && CurStoreInfo.ExchangeGoodsList[index].ID == SelectedID)
            {
                container["Selected"].Image.enabled = true;
            }
            else
            {
                container["Selected"].Image.enabled = false;
            }
        }
    }

    private void OnAddItemBtn()
    {
        // Each chosen item becomes a goods entry with an ID from NextGoodsID, using
        // post-increment. For example, NextGoodsID 5 and two chosen items give IDs 5 and 6 and
        // leave NextGoodsID at 7.
        Action<List<string>> addAction = delegate (List<string> value)
        {
            foreach (var itemInfoID in value)
            {
                CurStoreInfo.ExchangeGoodsList.Add(new ExchangeGoods()
                {
                    ID = CurStoreInfo.NextGoodsID++,                    
                    Stock = 0,
                    ItemInfoID = itemInfoID,
                    Point =1,
                });
            }
            // Keeps the scroll position, then moves the view to the last appended entry.
            UpdateItemList(false);
            ItemList.LookatByIdx(CurStoreInfo.ExchangeGoodsList.Count - 1);
        };

        using (ListPool<ItemInfo>.Block(out var infoList))
        {
            ItemModel.Instance.GetItemInfoListByType(-1, infoList, 0);
            UIManager.Instance.OpenUnique(PanelEnum.SelectItemList, infoList, int.MaxValue, addAction);
        }

    }

    private void OnBatchBtn()
    {
        // Entering batch mode clears earlier checks and redraws the list, so every item shows its
        // checkbox.
        IsBatching = true;
        BatchMap.Clear();
        SetButtonsActive();
        UpdateItemList(false);
    }

    private void OnCancelBatchBtn()
    {
        // BatchMap is left as it is here; it is cleared when batch mode starts again or when the
        // store changes.
        IsBatching = false;
        SetButtonsActive();
        UpdateItemList(false);
    }

    private void OnBatchEditBtn()
    {
        using (ListPool<ExchangeGoods>.Block(out var goodsList))
        {
            // HashSet order is not defined, so the editor may receive the goods in a different
            // order than the list shows.
            foreach (int index in BatchMap)
            {
                //打开道具编辑界面
                var goods = CurStoreInfo.ExchangeGoodsList[index];
                goodsList.Add(goods);
            }

            // With nothing checked, no editor is opened.
            if (goodsList.Count == 0)
            {
                return;
            }

            Action action = () =>
            {
                UpdateItemList(false);
            };

            UIManager.Instance.OpenUnique(PanelEnum.EditorGoods, goodsList, action);
        }
    }

    private void SetButtonsActive()
    {
        // Every mode change resets select-all to off, and it can be used only in batch mode.
        mContainer["SelectAllToggle"].Toggle.SetIsOnWithoutNotify(false);
        mContainer["SelectAllToggle"].Toggle.interactable = IsBatching;
        mContainer["AddBtn"].Active = !IsBatching;
        mContainer["BatchBtn"].Active = !IsBatching;
        mContainer["BatchEditBtn"].Active = IsBatching;
        mContainer["CancelBatchBtn"].Active = IsBatching;
    }

    private void OnNewBtnClick()
    {
        Action<List<string>> optionAction = delegate (List<string> entityInfoIDList)
        {
            // Only the first selected entity is used, and the list is rebuilt only when a new
            // store is actually returned.
            string entityInfoID = entityInfoIDList[0];
            var shopInfo = PointStoreModel.Instance.CreateStoreInfo(entityInfoID, ModManager.CurModID);
            if (shopInfo != null)
            {
                UpdateShopList();
            }
        };

        UIManager.Instance.OpenUnique(PanelEnum.SelectMapEntity, optionAction, 1, null, ModManager.CurModID);
    }

    private void OnSaveBtn()
    {
        PointStoreModel.Instance.SaveByEditor(ModManager.CurModID);
    }

    private void OnDeleteBtn()
    {
        if (CurStoreInfo != null)
        {
            var confirmAction = new Action<bool>((bool confirm) =>
            {
                if (confirm)
                {
                    // Once the user confirms, the store is removed from the model by its key and
                    // CurStoreInfo is cleared, so UpdateShopList selects the first remaining store
                    // or hides the right panel.
                    PointStoreModel.Instance.StoreInfoMap.Remove(CurEntityInfoID);
                    CurStoreInfo = null;
                    UpdateShopList();
                }
            });
            UIManager.Instance.OpenUnique(PanelEnum.Prompt, new PromptData()
            {
                Buttons = PromptButton.Cancel | PromptButton.Confirm,
                Content = "是否确认删除？",
                Callback = confirmAction,
            });
        }
    }

    private void OnCopyBtn()
    {
        if(CurStoreInfo != null)
        {
            var optionAction = new Action<List<string>>((List<string> entityInfoIDList) =>
            {
                string entityInfoID = entityInfoIDList[0];
                // The current store's contents are copied to the chosen entity under the current
                // mod.
                var shopInfo = PointStoreModel.Instance.CopyStoreInfo(entityInfoID, CurStoreInfo, ModManager.CurModID);
                if (shopInfo != null)
                {
                    UpdateShopList();
                }
            });

            UIManager.Instance.OpenUnique(PanelEnum.SelectMapEntity, optionAction, 1, null, ModManager.CurModID);
        }
    }

    private void OnPointBtn()
    {
        Action<string> selectAction = delegate (string id)
        {
            // The chosen accumulate point ID is assigned to the current store and its label is
            // refreshed.
            CurStoreInfo.AccumulatePointID = id;
            UpdatePointInfo();
        };

        UIManager.Instance.OpenUnique(PanelEnum.SelectAccumulatePoint, selectAction);
    }

    private void OnEditorPointBtn()
    {
        // Runs when the accumulate point editor calls back. If the current store's point ID no
        // longer resolves, it is set to "0", and then the current mod's stores are saved.
        Action action = delegate ()
        {
            if(CurStoreInfo != null)//看看当前商店，有无积分ID
            {
                if(PointStoreModel.Instance.GetAccumulatePointInfo(CurStoreInfo.AccumulatePointID) == null)
                {
                    CurStoreInfo.AccumulatePointID = "0";
                    UpdatePointInfo();
                }
            }
            PointStoreModel.Instance.SaveByEditor(ModManager.CurModID);
        };

        UIManager.Instance.OpenUnique(PanelEnum.EditorAccumulatePoint, action);
    }


    private void Update()
    {
        if (!isOpen)
            return;

        if (Input.anyKeyDown)
        {
            // Keys are handled only while no other panel covers this one.
            if (!UIManager.Instance.IsCovered(this, out _))
            {
                if (Input.GetKeyDown(KeyCode.Delete))
                {
                    if (!IsBatching && CurStoreInfo != null)
                    {
                        // Delete removes the selected goods by ID and selects whatever now sits at
                        // the same index, or the last entry if the removed one was last. For
                        // example, with IDs [3,7,9] and 9 selected, 7 becomes selected; with 3
                        // selected, 7 becomes selected at index 0. An empty list gives -1.
                        for (int i = 0; i < CurStoreInfo.ExchangeGoodsList.Count; i++)
                        {
                            if(CurStoreInfo.ExchangeGoodsList[i].ID == SelectedID)
                            {
                                CurStoreInfo.ExchangeGoodsList.RemoveAt(i);
                                if(CurStoreInfo.ExchangeGoodsList.Count > 0)
                                {
                                    if(i >= CurStoreInfo.ExchangeGoodsList.Count)
                                    {
                                        SelectedID = CurStoreInfo.ExchangeGoodsList[CurStoreInfo.ExchangeGoodsList.Count - 1].ID;
                                    }
                                    else
                                    {
                                        SelectedID = CurStoreInfo.ExchangeGoodsList[i].ID;

                                    }
                                }
                                else
                                {
                                    SelectedID = -1;
                                }
                                UpdateItemList(false);
                                // Stops at the first goods with a matching ID, so the loop never
                                // reads past an index that was just removed.
                                break;
                            }
                        }
                    }
                }
            }

        }
    }


}
