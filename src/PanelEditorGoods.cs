/*
 * Edits one or more exchange goods entries at once through a pooled copy of the caller's list.
 * Show loads the entries into the panel's fields. Each control shows the shared value, or "-" when
 * the entries differ. Every input handler or picker callback records the changed field in
 * DirtyMap. OnConfirm then writes only the marked fields onto each ExchangeGoods object in place,
 * so untouched fields keep each entry's own value, and invokes the caller's callback. Init wires
 * the controls once, and Show and Hide pair up: Show takes the pooled list and set, and Hide
 * returns them.
 */
using System;
using System.Collections.Generic;
using Custom.Distribution;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

public class PanelEditorGoods : PanelBase
{
    /// <summary>
    /// Stock and point text is parsed only at end of edit; while typing, the value-changed handlers
    /// just mark the field dirty.
    /// </summary>
    public InputField StockInput;
    public InputField PointInput;
    /// <summary>
    /// Both dropdowns get one option per quality index 0 to 4 in InitQualityDropdown, so a dropdown
    /// value is the quality itself.
    /// </summary>
    public TMP_Dropdown QualityMinDropdown;
    public TMP_Dropdown QualityMaxDropdown;

    /// <summary>
    /// 编辑物品列表
    /// </summary>
    List<ExchangeGoods> Items;
    /// <summary>
    /// 回调方法
    /// </summary>
    Action Callback;
    /// <summary>
    /// 物品信息ID
    /// </summary>
    string InfoID;
    /// <summary>
    /// 获取点数公式ID
    /// </summary>
    string FormulaID;
    /// <summary>
    /// 触发器ID
    /// </summary>
    string TriggerID;
    /// <summary>
    /// 描述文本
    /// </summary>
    string Msg;
    /// <summary>
    /// 库存
    /// </summary>
    int Stock;
    /// <summary>
    /// 点数
    /// </summary>
    int Point;
    /// <summary>
    /// 最小品质
    /// </summary>
    int MinQuality;
    /// <summary>
    /// 最大品质
    /// </summary>
    int MaxQuality;
    /// <summary>
    /// 数据变更映射表
    /// </summary>
    HashSet<string> DirtyMap;
    /// <summary>
    /// Runs once per panel instance. The handlers registered here read DirtyMap and the value
    /// fields when they fire, so they rely on Show having fetched DirtyMap before any user input.
    /// </summary>
    public override void Init(params object[] args)
    {
        mContainer["ItemBtn"].SetButtonOnClick(OnItemBtn);
        mContainer["FormulaBtn"].SetButtonOnClick(OnFormulaBtn);
        mContainer["DeleteFormularBtn"].SetButtonOnClick(OnDeleteFormulaBtn);
        mContainer["TriggerBtn"].SetButtonOnClick(OnTriggerBtn);
        mContainer["DeleteTriggerBtn"].SetButtonOnClick(OnDeleteTriggerBtn);
        mContainer["MsgBtn"].SetButtonOnClick(OnMsgBtn);
        mContainer["DeleteMsgBtn"].SetButtonOnClick(OnDeleteMsgBtn);
        mContainer["OKBtn"].SetButtonOnClick(OnConfirm);
        mContainer["CloseBtn"].SetButtonOnClick(OnCancel);
        StockInput.onValueChanged.AddListener(OnStockChanged);
        StockInput.onEndEdit.AddListener(OnEndEditStock);
        PointInput.onValueChanged.AddListener(OnPointChanged);
        PointInput.onEndEdit.AddListener(OnEndEditPoint);
        InitQualityDropdown();
    }

    public override void Show(params object[] args)
    {
        // DirtyMap starts empty on every Show, so nothing is written back unless the user touches
        // a field.
        DirtyMap = HashSetPool<string>.Get();
        Items = ListPool<ExchangeGoods>.Get();
        // Only references are copied: the ExchangeGoods objects are shared with the caller and
        // OnConfirm edits them in place. args[1] must be the Action that OnConfirm invokes.
        var list = args[0] as List<ExchangeGoods>;
        Items.AddRange(list);
        Callback = args[1] as Action;
        ShowContent();
    }

    public override void Refresh(params object[] args)
    {
    }

    /// <summary>
    /// After recycling, Items and DirtyMap still refer to the pooled objects, so they must not be
    /// used again until the next Show replaces them.
    /// </summary>
    public override void Hide()
    {
        HashSetPool<string>.Recycle(DirtyMap);
        ListPool<ExchangeGoods>.Recycle(Items);
    }

    public override void UnInit()
    {
    }

    /// <summary>
    /// 初始化品质下拉框
    /// </summary>
    void InitQualityDropdown()
    {
        QualityMinDropdown.ClearOptions();
        QualityMaxDropdown.ClearOptions();
        // Both dropdowns receive the five levels in the same order, which makes option index equal
        // to quality value.
        for (int i = 0; i < 5; i++)
        {
            var info = ItemModel.Instance.GetQualityInfo(i);
            QualityMinDropdown.options.Add(new TMP_Dropdown.OptionData()
            {
                text = info.GetName()
            });
            QualityMaxDropdown.options.Add(new TMP_Dropdown.OptionData()
            {
                text = info.GetName()
            });
        }
        // Keeps min at or below max. Choosing a minimum above the current maximum lifts the
        // maximum to match: max 1, then min 3, gives both 3. When the max dropdown reads -1 for
        // mixed values it is left alone. MaxQuality is not marked dirty here; OnConfirm's final
        // clamp raises any item whose max falls below its min.
        QualityMinDropdown.onValueChanged.AddListener((value) =>
        {
            DirtyMap.Add(nameof(MinQuality));
            MinQuality = value;
            if (MinQuality > MaxQuality)
            {
                if (QualityMaxDropdown.value != -1)
                {
                    MaxQuality = MinQuality;
                    QualityMaxDropdown.SetValueWithoutNotify(MaxQuality);
                }
            }
        });
        // Mirror rule: a maximum below the current minimum pulls the minimum down and marks it
        // dirty too, unless the min dropdown shows -1 for mixed values.
        QualityMaxDropdown.onValueChanged.AddListener(value =>
        {
            DirtyMap.Add(nameof(MaxQuality));
            MaxQuality = value;
            if (MinQuality > MaxQuality)
            {
                if (QualityMinDropdown.value != -1)
                {
                    DirtyMap.Add(nameof(MinQuality));
                    MinQuality = MaxQuality;
                    QualityMinDropdown.SetValueWithoutNotify(MinQuality);
                }
            }
        });
    }

    /// <summary>
    /// 显示内容
    /// </summary>
    void ShowContent()
    {
        // Both branches read Items[0], so at least one item is required. A single item fills every
        // field directly from its values.
        if (Items.Count == 1)
        {
            //编辑单个兑换物品
            InfoID = Items[0].ItemInfoID;
            Stock = Items[0].Stock;
            Point = Items[0].Point;
            FormulaID = Items[0].PointFormula;
            MinQuality = Items[0].MinQuality;
            MaxQuality = Items[0].MaxQuality;
            TriggerID = Items[0].TriggerID;
            Msg = Items[0].Msg;

            ItemModel.Instance.TryGetItemInfo(InfoID, out var itemInfo);
            mContainer["ItemName"].TextMeshProUGUI.text = itemInfo?.GetText("Name");
            StockInput.SetTextWithoutNotify(Stock.ToString());
            PointInput.SetTextWithoutNotify(Point.ToString());
            mContainer["FormulaName"].TextMeshProUGUI.text = FormularModel.Instance.GetFormula(FormulaID)?.Name;
            QualityMinDropdown.SetValueWithoutNotify(MinQuality);
            QualityMaxDropdown.SetValueWithoutNotify(MaxQuality);
            mContainer["TriggerName"].TextMeshProUGUI.text = TriggerModel.Instance.GetTrigger(TriggerID)?.TriggerName;
            mContainer["MsgText"].TextMeshProUGUI.text = Msg;
        }
        else
        {
            // With several items, each field follows the same pattern: seed from Items[0], scan
            // the rest, and show the value only if all match, otherwise "-" (or -1 on a dropdown).
            // The seeded field keeps Items[0]'s value even when mixed, but it reaches the items
            // only if the user edits it. Example: stocks 5 and 8 show "-" with Stock = 5; left
            // alone, both keep 5 and 8.
            bool sameValue = true;
            InfoID = Items[0].ItemInfoID;
            for (int i = 1; i < Items.Count; i++)
            {
                if (Items[i].ItemInfoID != InfoID)
                {
                    sameValue = false;
                    break;
                }
            }
            if (sameValue)
            {
                //是同一物品
                ItemModel.Instance.TryGetItemInfo(InfoID, out var itemInfo);
                mContainer["ItemName"].TextMeshProUGUI.text = itemInfo?.GetText("Name");
            }
            else
            {
                mContainer["ItemName"].TextMeshProUGUI.text = "-";
            }


            sameValue = true;
            Stock = Items[0].Stock;
            for (int i = 1; i < Items.Count; i++)
            {
                if (Items[i].Stock != Stock)
                {
                    sameValue = false;
                    break;
                }
            }
            if (sameValue)
            {
                //库存都相同
                StockInput.SetTextWithoutNotify(Stock.ToString());
            }
            else
            {
                StockInput.SetTextWithoutNotify("-");
            }

            sameValue = true;
            Point = Items[0].Point;
            for (int i = 1; i < Items.Count; i++)
            {
                if (Items[i].Point != Point)
                {
                    sameValue = false;
                    break;
                }
            }
            if (sameValue)
            {
                //点数都相同
                PointInput.SetTextWithoutNotify(Point.ToString());
            }
            else
            {
                PointInput.SetTextWithoutNotify("-");
            }

            sameValue = true;
            FormulaID = Items[0].PointFormula;
            for (int i = 1; i < Items.Count; i++)
            {
                if (Items[i].PointFormula != FormulaID)
                {
                    sameValue = false;
                    break;
                }
            }
            if (sameValue)
            {
                //点数获取方式都相同
                mContainer["FormulaName"].TextMeshProUGUI.text = FormularModel.Instance.GetFormula(FormulaID)?.Name;
            }
            else
            {
                mContainer["FormulaName"].TextMeshProUGUI.text = "-";
            }

            sameValue = true;
            MinQuality = Items[0].MinQuality;
            for (int i = 1; i < Items.Count; i++)
            {
                if (Items[i].MinQuality != MinQuality)
                {
                    sameValue = false;
                    break;
                }
            }
            if (sameValue)
            {
                //最小品质都相同
                QualityMinDropdown.SetValueWithoutNotify(MinQuality);
            }
            else
            {
                // -1 marks a mixed minimum; the quality listeners test for it before adjusting the
                // other dropdown.
                QualityMinDropdown.SetValueWithoutNotify(-1);
            }

            sameValue = true;
            MaxQuality = Items[0].MaxQuality;
            for (int i = 1; i < Items.Count; i++)
            {
                if (Items[i].MaxQuality != MaxQuality)
                {
                    sameValue = false;
                    break;
                }
            }
            if (sameValue)
            {
                //最大品质都相同
                QualityMaxDropdown.SetValueWithoutNotify(MaxQuality);
            }
            else
            {
                QualityMaxDropdown.SetValueWithoutNotify(-1);
            }

            sameValue = true;
            TriggerID = Items[0].TriggerID;
            for (int i = 1; i < Items.Count; i++)
            {
                if (Items[i].TriggerID != TriggerID)
                {
                    sameValue = false;
                    break;
                }
            }
            if (sameValue)
            {
                //触发器都相同
                mContainer["TriggerName"].TextMeshProUGUI.text =
                    TriggerModel.Instance.GetTrigger(TriggerID)?.TriggerName;
            }
            else
            {
                mContainer["TriggerName"].TextMeshProUGUI.text = "-";
            }

            sameValue = true;
            Msg = Items[0].Msg;
            for (int i = 1; i < Items.Count; i++)
            {
                if (Items[i].Msg != Msg)
                {
                    sameValue = false;
                    break;
                }
            }
            if (sameValue)
            {
                //描述文本都相同
                mContainer["MsgText"].TextMeshProUGUI.text = Msg;
            }
            else
            {
                mContainer["MsgText"].TextMeshProUGUI.text = "-";
            }
        }
    }

    /// <summary>
    /// 物品信息按钮点击事件
    /// </summary>
    void OnItemBtn()
    {
        // Uses only the first selected ID and shows its name; an ID with no item info leaves the
        // name text null.
        Action<List<string>> onSelectedCallback = itemInfoList =>
        {
            DirtyMap.Add(nameof(ExchangeGoods.ItemInfoID));
            InfoID = itemInfoList[0];
            ItemModel.Instance.TryGetItemInfo(InfoID, out var itemInfo);
            mContainer["ItemName"].TextMeshProUGUI.text = itemInfo?.GetText("Name");
        };
        // itemInfoList exists only inside this using block, so it is filled and handed to the
        // selector within it.
        using (ListPool<ItemInfo>.Block(out var itemInfoList))
        {
            ItemModel.Instance.GetItemInfoListByType(-1, itemInfoList);
            UIManager.Instance.OpenUnique(PanelEnum.SelectItemList, itemInfoList, 1, onSelectedCallback);
        }
    }

    /// <summary>
    /// 获取点数公式按钮点击事件
    /// </summary>
    void OnFormulaBtn()
    {
        // The key uses nameof(ExchangeGoods.PointFormula) because OnConfirm checks that name;
        // nameof(FormulaID) would give a different string and the change would never be applied.
        Action<string> callback = (newValue) =>
        {
            DirtyMap.Add(nameof(ExchangeGoods.PointFormula));
            FormulaID = newValue;
            mContainer["FormulaName"].TextMeshProUGUI.text = FormularModel.Instance.GetFormula(FormulaID)?.Name;
        };
        UIManager.Instance.Open(PanelEnum.EditorFormularList, FormulaID, callback);
    }

    /// <summary>
    /// 删除获取点数公式按钮点击事件
    /// </summary>
    void OnDeleteFormulaBtn()
    {
        // Clearing counts as a change: the dirty mark makes OnConfirm write null onto every item.
        DirtyMap.Add(nameof(ExchangeGoods.PointFormula));
        FormulaID = null;
        mContainer["FormulaName"].TextMeshProUGUI.text = string.Empty;
    }

    /// <summary>
    /// 触发器按钮点击事件
    /// </summary>
    void OnTriggerBtn()
    {
        Action<string> callback = value =>
        {
            // nameof yields just the member name, so this key equals the "TriggerID" string that
            // OnConfirm checks.
            DirtyMap.Add(nameof(TriggerID));
            TriggerID = value;
            mContainer["TriggerName"].TextMeshProUGUI.text = TriggerModel.Instance.GetTrigger(TriggerID)?.TriggerName;
        };
        UIManager.Instance.OpenUnique(PanelEnum.TriggerEditor, ModManager.CurModID, TriggerID, callback);
    }

    /// <summary>
    /// 删除触发器按钮点击事件
    /// </summary>
    void OnDeleteTriggerBtn()
    {
        // As with the formula, confirming after this sets every item's TriggerID to null.
        DirtyMap.Add(nameof(TriggerID));
        TriggerID = null;
        mContainer["TriggerName"].TextMeshProUGUI.text = string.Empty;
    }

    /// <summary>
    /// 文本按钮点击事件
    /// </summary>
    void OnMsgBtn()
    {
        Action<string> callback = value =>
        {
            DirtyMap.Add(nameof(Msg));
            Msg = value;
            mContainer["MsgText"].TextMeshProUGUI.text = Msg;
        };
        // The string editor receives the current Msg in multi-line submit mode; its callback
        // replaces Msg and marks it dirty.
        UIManager.Instance.OpenUnique(PanelEnum.EditorString, new EditorStringArgs(Msg, callback, TMP_InputField.LineType.MultiLineSubmit));
    }

    /// <summary>
    /// 删除文本按钮点击事件
    /// </summary>
    void OnDeleteMsgBtn()
    {
        DirtyMap.Add(nameof(Msg));
        Msg = null;
        mContainer["MsgText"].TextMeshProUGUI.text = string.Empty;
    }

    /// <summary>
    /// 库存文本更改事件
    /// </summary>
    /// <param name="value"></param>
    void OnStockChanged(string value)
    {
        // Any keystroke marks Stock dirty, even one that restores the old text; OnEndEditStock
        // decides whether the mark stays.
        DirtyMap.Add(nameof(Stock));
    }

    /// <summary>
    /// 库存文本编辑结束事件
    /// </summary>
    /// <param name="value"></param>
    void OnEndEditStock(string value)
    {
        // A canceled edit drops the dirty mark, unless the restored text still shows an earlier
        // committed value, so confirm leaves stock untouched. CanCancel is
        // cleared, likely so the same cancel key does not also close the panel.
        if (StockInput.wasCanceled)
        {
            if (value != Stock.ToString())
            {
                DirtyMap.Remove(nameof(Stock));
            }
            GameTempValue.CanCancel = false;
        }
        else
        {
            if (!DirtyMap.Contains(nameof(Stock)))
            {
                return;
            }
            // TryParse writes straight into Stock. Non-numbers, including the "-" shown for mixed
            // values, and negatives become 0. Setting text with notification refires
            // onValueChanged, which only re-adds the dirty mark.
            if (!int.TryParse(value, out Stock) || Stock < 0)
            {
                Stock = 0;
                StockInput.text = "0";
            }
        }
    }

    /// <summary>
    /// 点数文本更改事件
    /// </summary>
    /// <param name="value"></param>
    void OnPointChanged(string value)
    {
        DirtyMap.Add(nameof(Point));
    }

    /// <summary>
    /// 点数文本编辑结束事件
    /// </summary>
    /// <param name="value"></param>
    void OnEndEditPoint(string value)
    {
        // Same rules as the stock handler, applied to Point.
        if (PointInput.wasCanceled)
        {
            if (value != Point.ToString())
            {
                DirtyMap.Remove(nameof(Point));
            }
            GameTempValue.CanCancel = false;
        }
        else
        {
            if (!DirtyMap.Contains(nameof(Point)))
            {
                return;
            }
            // Example: "12" gives 12, while "-3" or "abc" gives 0 and rewrites the field to "0".
            if (!int.TryParse(value, out Point) || Point < 0)
            {
                Point = 0;
                PointInput.text = "0";
            }
        }
    }

    /// <summary>
    /// Applies only the fields listed in DirtyMap, to every item in place. Each item's remaining
    /// fields are kept.
    /// </summary>
    public override void OnConfirm()
    {
        foreach (var item in Items)
        {
            // The item ID is written first so the type check below uses the newly chosen item
            // info.
            if (DirtyMap.Contains(nameof(ExchangeGoods.ItemInfoID)))
            {
                item.ItemInfoID = InfoID;
            }
            if (DirtyMap.Contains(nameof(Stock)))
            {
                item.Stock = Stock;
            }
            if (DirtyMap.Contains(nameof(Point)))
            {
                item.Point = Point;
            }
            if (DirtyMap.Contains(nameof(ExchangeGoods.PointFormula)))
            {
                item.PointFormula = FormulaID;
            }
            if (DirtyMap.Contains(nameof(TriggerID)))
            {
                item.TriggerID = TriggerID;
            }
            if (DirtyMap.Contains(nameof(Msg)))
            {
                item.Msg = Msg;
            }
            // Quality is applied only when the item's info is found and its Type is 2 or 7; other
            // entries keep their quality untouched.
            if (ItemModel.Instance.TryGetItemInfo(item.ItemInfoID, out var itemInfo) && (itemInfo.Type == 2 || itemInfo.Type == 7))
            {
                if (DirtyMap.Contains(nameof(MinQuality)))
                {
                    item.MinQuality = MinQuality;
                }
                if (DirtyMap.Contains(nameof(MaxQuality)))
                {
                    item.MaxQuality = MaxQuality;
                }
                // Final clamp per item: min 3 with a stored max of 1 becomes max 3. It also covers
                // a minimum raised while the max dropdown showed mixed values.
                if (item.MaxQuality < item.MinQuality)
                {
                    item.MaxQuality = item.MinQuality;
                }
            }
        }
        // Runs before the panel closes and must be non-null, since Show read it from args[1].
        Callback();
        UIManager.Instance.Close(this);
    }
}
