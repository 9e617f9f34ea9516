/*
 * Lists the shops that belong to the current mod, sorted by shop type and then by entity ID, and
 * edits the selected shop's properties in the right-hand pane. Choosing a row sets CurEntityInfoID
 * and CurShopInfo and refreshes every property row. Double-clicking a property row opens a
 * sub-editor panel, whose callback writes the new value into CurShopInfo and rewrites that row's
 * text. Init must run once before Show, because it builds the field map and the fixed property
 * rows that the later methods index by field name. Show rents ShopInfoList from a pool and Hide
 * returns it. The add, copy and delete buttons change ShopModel and then rebuild the list.
 */
using Custom;
using DG.Tweening;
using System;
using System.Collections.Generic;
using System.Reflection;
using UnityEngine;
using UnityEngine.UI;

public class PanelEditorShop : PanelBase
{
    public EditorPanel EditorPanel;
    ItemList ShopList;
    ItemList InfoList;
    Text mCommentText;
    ShopInfo CurShopInfo;
    string CurEntityInfoID;
    /// <summary>
    /// Public fields of ShopInfo keyed by name; the enum, bool and integer editors write through
    /// these entries, so their field names must exist here.
    /// </summary>
    Dictionary<string, FieldInfo> mFieldInfoMap = new();
    /// <summary>
    /// One property row per ShopInfo field name, filled once in InitInfoItems and rewritten
    /// whenever the selection or a value changes.
    /// </summary>
    Dictionary<string, TransformContainer> mContainerMap = new();
    /// <summary>
    /// Help text per field name, shown in mCommentText when that property row is toggled on.
    /// </summary>
    Dictionary<string, string> mCommentMap = new();
    /// <summary>
    /// Pooled list that is valid only between Show and Hide; it holds the rows the shop list
    /// displays, in display order.
    /// </summary>
    List<KeyValuePair<string, ShopInfo>> ShopInfoList;
    /// <summary>
    /// Mod whose shops are listed, created, copied and saved; it is 0 when Show gets no arguments.
    /// </summary>
    public ulong mModID;

    public override void Init(params object[] args)
    {
        EditorPanel.Init(OnCancel);
        EditorPanel.CreateButton("添加", OnNewBtnClick);
        EditorPanel.CreateButton("复制", OnCopyBtn);
        EditorPanel.CreateButton("保存", OnSaveBtn);
        EditorPanel.CreateButton("删除", OnDeleteBtn);
        // GetFields with no flags returns only public fields, so a field that is not public can
        // never be set through mFieldInfoMap.
        var fields = typeof(ShopInfo).GetFields();
        foreach (FieldInfo fieldInfo in fields)
        {
            mFieldInfoMap[fieldInfo.Name] = fieldInfo;
        }
        ShopList = mContainer["ShopList"].ItemList;
        ShopList.Init(InitShopItem);
        InfoList = mContainer["InfoList"].ItemList;
        // No per-item callback is passed because InitInfoItems instantiates its fixed rows
        // directly.
        InfoList.Init(null);
        mCommentText = mContainer["Comment"].Text;
        // This runs after mCommentText is assigned, because InitInfoItems clears that text.
        InitInfoItems();
    }

    public override void UnInit()
    {

    }

    public override void Show(params object[] args)
    {
        ShopInfoList = ListPool<KeyValuePair<string, ShopInfo>>.Get();
        if (args.Length != 0)
        {
            // The argument must be a boxed ulong; unboxing a boxed int or long here throws
            // InvalidCastException.
            mModID = (ulong)args[0];
        }
        else
        {
            mModID = 0;
        }
        // The pane stays hidden until UpdateShopList has a shop to select.
        mContainer["RightRoot"].SetActive(false);
        UpdateShopList();
    }

    public override void Refresh(params object[] args)
    {

    }

    public override void Hide()
    {
        // Clearing the selection makes the next Show select the first listed shop again.
        CurShopInfo = null;
        ShopList.SetDynamicTotalCount(0);
        ListPool<KeyValuePair<string, ShopInfo>>.Recycle(ShopInfoList);
    }

    /// <summary>
    /// Rebuilds ShopInfoList from ShopModel and selects the first entry only when nothing is
    /// selected, so after an add or copy the current shop stays selected.
    /// </summary>
    void UpdateShopList()
    {
        ShopInfoList.Clear();
        foreach (var item in ShopModel.Instance.ShopInfoMap)
        {
            // Shops whose map entity is missing are skipped; InitShopItem needs the entity to read
            // its name and target.
            if (item.Value.ModID == mModID && MapEntityModel.Instance.GetEntityInfo(item.Key) != null)
            {
                ShopInfoList.Add(item);
            }
        }
        // For example, a shop of type 1 with key "B" sorts before one of type 2 with key "A", and
        // two shops of the same type are ordered by key.
        ShopInfoList.Sort((keyValuePair1, keyValuePair2) =>
        {
            var info1 = keyValuePair1.Value;
            var info2 = keyValuePair2.Value;
            if (info1.Type != info2.Type)
            {
                return info1.Type.CompareTo(info2.Type);
            }
            else
            {
                return keyValuePair1.Key.CompareTo(keyValuePair2.Key);
            }
        });
        if (ShopInfoList.Count > 0)
        {
            if (CurShopInfo == null)
            {
                CurEntityInfoID = ShopInfoList[0].Key;
                // The shop is fetched again from ShopModel by key rather than read from the list
                // entry.
                CurShopInfo = ShopModel.Instance.GetShopInfo(CurEntityInfoID);
                UpdateInfoItems();
                mContainer["RightRoot"].SetActive(true);
            }
        }
        else
        {
            // With no shops left, for example after the last one is deleted, the property pane is
            // hidden.
            mContainer["RightRoot"].SetActive(false);
        }
        // The rows are filled after the selection is settled, so the row of the shop being edited
        // is the one highlighted.
        ShopList.SetDynamicTotalCount(ShopInfoList.Count);
    }

    /// <summary>
    /// Binds a reused list row to ShopInfoList[index]; its closures capture this row's ID and shop,
    /// so a later rebind replaces what the row edits.
    /// </summary>
    void InitShopItem(Transform itemTransform, int index)
    {
        var container = mContainer[itemTransform];
        string entityInfoID = ShopInfoList[index].Key;
        var shopInfo = ShopInfoList[index].Value;
        var mapEntityInfo = MapEntityModel.Instance.GetEntityInfo(entityInfoID);
        container["IDText"].Text.text = LocalizationManager.Instance.Format("{0}（{1}）", mapEntityInfo.GetName(), entityInfoID);
        container["TypeText"].Text.text = ((ShopType)shopInfo.Type).ToChinese();
        container["Comment"].Text.text = CharacterModel.Instance.GetChrInfoByID(mapEntityInfo.TargetID).Comment;
        // The toggle state comes from CurEntityInfoID without firing the handler, so binding a row
        // never changes the selection.
        container.Toggle.SetIsOnWithoutNotify(CurEntityInfoID == entityInfoID);
        container.SetToggleOnValueChanged(isOn =>
        {
            if (isOn)
            {
                CurEntityInfoID = entityInfoID;
                CurShopInfo = shopInfo;
                UpdateInfoItems();
                // All rows are switched off and then this row is switched back on, which keeps
                // exactly one visible row highlighted.
                SetAllShopToggleOff();
                container.Toggle.SetIsOnWithoutNotify(true);
                mContainer["RightRoot"].SetActive(true);
            }
            else
            {
                // Clicking the selected row again would turn it off, so it is forced back on and
                // the selection can never become empty.
                if (CurEntityInfoID == entityInfoID)
                {
                    container.Toggle.SetIsOnWithoutNotify(true);
                }
            }
        });
    }

    /// <summary>
    /// Walks only the row objects ShopList currently holds; rows bound later get their state from
    /// the check in InitShopItem.
    /// </summary>
    void SetAllShopToggleOff()
    {
        for (int i = 0; i < ShopList.Count; i++)
        {
            var container = mContainer[ShopList.GetItemInList(i)];
            container.Toggle.SetIsOnWithoutNotify(false);
        }
    }

    /// <summary>
    /// Creates the seven fixed property rows, each keyed by a ShopInfo field name in both
    /// mContainerMap and mCommentMap.
    /// </summary>
    void InitInfoItems()
    {
        var container = mContainer[InfoList.InstantiateItem(-1)];
        container["Name"].Text.text = "商店类型";
        container.SetOnDoubleClick((go, eventData) =>
        {
            // CurShopInfo is read when the double-click happens, so each row always edits the shop
            // selected at that moment.
            EditEnumValue("Type", CurShopInfo.Type, typeof(ShopType));
        });
        mContainerMap["Type"] = container;
        mCommentMap["Type"] = "此项指定商店的类型，每种商店类型有默认的商品列表和收购价格系数";

        container = mContainer[InfoList.InstantiateItem(-1)];
        container["Name"].Text.text = "是否出售默认商品";
        container.SetOnDoubleClick((go, eventData) =>
        {
            EditBoolValue("UseTemplate", CurShopInfo.UseTemplate);
        });
        mContainerMap["UseTemplate"] = container;
        mCommentMap["UseTemplate"] = "此项指定商店是否出售对应商店类型的默认商品，若不需要可禁用";

        container = mContainer[InfoList.InstantiateItem(-1)];
        container["Name"].Text.text = "是否收购物品";
        container.SetOnDoubleClick((go, eventData) =>
        {
            EditBoolValue("PurchasePlayerItem", CurShopInfo.PurchasePlayerItem);
        });
        mContainerMap["PurchasePlayerItem"] = container;
        mCommentMap["PurchasePlayerItem"] = "此项指定商店是否收购玩家的物品";

        container = mContainer[InfoList.InstantiateItem(-1)];
        container["Name"].Text.text = "自定义收购价格系数";
        container.SetOnDoubleClick((go, eventData) =>
        {
            EditPriceList();
        });
        mContainerMap["PurchasePriceRatioMap"] = container;
        mCommentMap["PurchasePriceRatioMap"] = "编辑此项可自定义收购不同类型物品的价格系数";

        container = mContainer[InfoList.InstantiateItem(-1)];
        container["Name"].Text.text = "库存金钱";
        container.SetOnDoubleClick((go, eventData) =>
        {
            // Money is limited to the range 0 to 100000000.
            EditInteger("MaxMoney", CurShopInfo.MaxMoney, 0, 100000000, "库存金钱");
        });
        mContainerMap["MaxMoney"] = container;
        mCommentMap["MaxMoney"] = "商店刷新后拥有的金钱数";

        container = mContainer[InfoList.InstantiateItem(-1)];
        container["Name"].Text.text = "商品刷新间隔";
        container.SetOnDoubleClick((go, eventData) =>
        {
            // An interval of 0 is allowed and, as its help text says, means the shop does not
            // refresh.
            EditInteger("RefreshInterval", CurShopInfo.RefreshInterval, 0, 1000000, "刷新间隔");
        });
        mContainerMap["RefreshInterval"] = container;
        mCommentMap["RefreshInterval"] = "单位为刻，间隔为0时表示不刷新";

        container = mContainer[InfoList.InstantiateItem(-1)];
        container["Name"].Text.text = "额外出售商品";
        container.SetOnDoubleClick((go, eventData) =>
        {
            EditGoodsList();
        });
        mContainerMap["GoodsList"] = container;
        mCommentMap["GoodsList"] = "此项为编辑商店的额外商品列表，按Delete键清空商品列表";

        mCommentText.text = String.Empty;
        // Only keys that are both ShopInfo fields and row keys get a toggle handler; a row whose
        // key is not a public field name would never show its help text.
        foreach (var item in mFieldInfoMap)
        {
            if (mContainerMap.TryGetValue(item.Key, out var container2))
            {
                container2.SetCustomToggleOnValueChanged(isOn =>
                {
                    OnInfoToggleValueChanged(isOn, item.Key);
                });
            }
        }
    }

    /// <summary>
    /// Requires a non-null CurShopInfo; the callers call it only right after one is selected or
    /// edited.
    /// </summary>
    void UpdateInfoItems()
    {
        mContainerMap["PurchasePlayerItem"]["Value"].Text.text = CurShopInfo.PurchasePlayerItem.ToString();
        mContainerMap["Type"]["Value"].Text.text = ((ShopType)CurShopInfo.Type).ToChinese();
        mContainerMap["UseTemplate"]["Value"].Text.text = CurShopInfo.UseTemplate.ToString();
        mContainerMap["MaxMoney"]["Value"].Text.text = CurShopInfo.MaxMoney.ToString();
        mContainerMap["RefreshInterval"]["Value"].Text.text = CurShopInfo.RefreshInterval.ToString();
        mContainerMap["GoodsList"]["Value"].Text.text = GetGoodsListText();
        mContainerMap["PurchasePriceRatioMap"]["Value"].Text.text = GetPriceListText();
    }

    /// <summary>
    /// Joins the extra goods with "、", placing none after the last entry, and returns an empty
    /// string when GoodsList is null.
    /// </summary>
    string GetGoodsListText()
    {
        var sb = Custom.Util.GetStringBuilder();
        int index = 0;
        if (CurShopInfo.GoodsList != null)
        {
            foreach (ShopItem shopItem in CurShopInfo.GoodsList)
            {
                // An unknown item ID leaves itemInfo null, so that entry prints an empty name.
                ItemModel.Instance.TryGetItemInfo(shopItem.InfoID, out var itemInfo);
                var content = itemInfo?.GetText("Name");
                // A probability of 0.5 formatted with P prints as a percentage, such as "50.00%"
                // under en-US, giving for example "Name(50.00%，1-3)".
                sb.AppendFormat("{0}({1:P}，{2}-{3})", content, shopItem.Probability, shopItem.MinAmount, shopItem.MaxAmount);
                if (index != CurShopInfo.GoodsList.Count - 1)
                {
                    sb.Append("、");
                }
                index++;
            }
        }
        string result = sb.ToString();
        Custom.Util.RecycleStringBuiler(sb);
        return result;
    }

    /// <summary>
    /// Builds the same joined text for the purchase price ratios, as subtype name followed by
    /// ratio, and returns an empty string when the map is null.
    /// </summary>
    string GetPriceListText()
    {
        var sb = Custom.Util.GetStringBuilder();
        int index = 0;
        if (CurShopInfo.PurchasePriceRatioMap != null)
        {
            foreach (var item in CurShopInfo.PurchasePriceRatioMap)
            {
                SubItemTypeInfo subItemTypeInfo = ItemModel.Instance.GetSubItemTypeInfo(item.Key);
                sb.AppendFormat("{0}({1})", subItemTypeInfo.GetName(), item.Value.ToString());
                if (index != CurShopInfo.PurchasePriceRatioMap.Count - 1)
                {
                    sb.Append("、");
                }
                index++;
            }
        }
        string result = sb.ToString();
        Custom.Util.RecycleStringBuiler(sb);
        return result;
    }

    void EditEnumValue(string fieldName, int intValue, Type type)
    {
        Action<int> action = (value) =>
        {
            mFieldInfoMap[fieldName].SetValue(CurShopInfo, value);
            // The editor returns an int, which is stored as it is; the label comes from that
            // position in Enum.GetValues, which lists values in ascending order of their
            // underlying number.
            UpdateInfoItem(fieldName, ((Enum)Enum.GetValues(type).GetValue(value)).ToChinese());
        };
        UIManager.Instance.OpenUnique(PanelEnum.EditorEnum, type, action);
    }

    void EditBoolValue(string fieldName, bool boolValue)
    {
        Action<bool> action = (value) =>
        {
            mFieldInfoMap[fieldName].SetValue(CurShopInfo, value);
            UpdateInfoItem(fieldName, value.ToString());
        };
        UIManager.Instance.OpenUnique(PanelEnum.EditorBoolean, boolValue, null, null, action);
    }

    void EditInteger(string fieldName, int intValue, int min, int max, string title)
    {
        Action<int> action = (value) =>
        {
            // FieldInfo.SetValue throws ArgumentException if the named field is not an int, so
            // MaxMoney and RefreshInterval must stay int fields.
            mFieldInfoMap[fieldName].SetValue(CurShopInfo, value);
            UpdateInfoItem(fieldName, value.ToString());
        };
        PanelEditorInteger.Open(intValue, min, max, title, action);
    }

    /// <summary>
    /// Edits GoodsList in place through the item-list panel and then refreshes only the goods row.
    /// </summary>
    void EditGoodsList()
    {
        Action action = () =>
        {
            // An emptied list is stored back as null, so a shop never keeps an empty goods list
            // after this editor closes.
            if (CurShopInfo.GoodsList.Count == 0)
            {
                CurShopInfo.GoodsList = null;
            }
            UpdateInfoItem("GoodsList", GetGoodsListText());
        };
        // The list is created first so the sub-editor always has a list to add to.
        if (CurShopInfo.GoodsList == null)
        {
            CurShopInfo.GoodsList = new List<ShopItem>();
        }
        UIManager.Instance.OpenUnique(PanelEnum.EditorShopItemList, CurShopInfo, action);
    }

    /// <summary>
    /// The price editor changes CurShopInfo directly; the callback only redraws the ratio text.
    /// </summary>
    void EditPriceList()
    {
        Action action = () =>
        {
            UpdateInfoItem("PurchasePriceRatioMap", GetPriceListText());
        };
        UIManager.Instance.OpenUnique(PanelEnum.EditorShopPrice, CurShopInfo, action);
    }

    void UpdateInfoItem(string fieldName, string value)
    {
        mContainerMap[fieldName]["Value"].Text.text = value;
    }

    /// <summary>
    /// Only switching a row on changes the help text; switching a row off leaves the last text in
    /// place.
    /// </summary>
    void OnInfoToggleValueChanged(bool isOn, string fieldName)
    {
        if (isOn)
        {
            if (mCommentMap.TryGetValue(fieldName, out var comment))
            {
                mCommentText.text = comment;
            }
            else
            {
                mCommentText.text = String.Empty;
            }
        }
    }

    void OnNewBtnClick()
    {
        Action<List<string>> action = (List<string> entityInfoIDList) =>
        {
            // Only the first selected entity ID is used.
            string entityInfoID = entityInfoIDList[0];
            // A null result means no shop was created, so the list is left as it is.
            var shopInfo = ShopModel.Instance.CreateShop(entityInfoID, mModID);
            if (shopInfo != null)
            {
                UpdateShopList();
            }
        };
        UIManager.Instance.OpenUnique(PanelEnum.SelectMapEntity, action, 1, null, mModID);
    }

    /// <summary>
    /// Saves through ShopModel for the current mod ID.
    /// </summary>
    void OnSaveBtn()
    {
        ShopModel.Instance.SaveByEditor(mModID);
    }

    void OnDeleteBtn()
    {
        if (CurShopInfo != null)
        {
            Action<bool> callback = (confirm) =>
            {
                if (confirm)
                {
                    // The shop is removed only after the user confirms, and it is removed by the
                    // selected entity ID.
                    ShopModel.Instance.ShopInfoMap.Remove(CurEntityInfoID);
                    // Clearing the selection before rebuilding makes UpdateShopList select the
                    // first remaining shop, or hide the pane when none are left.
                    CurShopInfo = null;
                    UpdateShopList();
                }
            };
            UIManager.Instance.OpenUnique(PanelEnum.Prompt, new PromptData { Buttons = PromptButton.Confirm | PromptButton.Cancel, Content = "是否确认删除？", Callback = callback});
        }
    }

    void OnImportBtn()
    {
        ShopModel.Instance.LoadExcelData();
    }

    /// <summary>
    /// Copies the selected shop onto a newly chosen map entity; nothing happens when no shop is
    /// selected.
    /// </summary>
    void OnCopyBtn()
    {
        if (CurShopInfo != null)
        {
            Action<List<string>> action = (List<string> entityInfoIDList) =>
            {
                string entityInfoID = entityInfoIDList[0];
                var shopInfo = ShopModel.Instance.CopyShop(entityInfoID, CurShopInfo, mModID);
                if (shopInfo != null)
                {
                    UpdateShopList();
                }
            };
            UIManager.Instance.OpenUnique(PanelEnum.SelectMapEntity, action, 1, null, mModID);
        }
    }

    void Update()
    {
        // The Delete key is handled only while this panel is open and not covered by another
        // panel, so pressing Delete inside a sub-editor on top does not clear goods here.
        if (isOpen && !UIManager.Instance.IsCovered(this, out var _))
        {
            if (CurShopInfo != null)
            {
                if (Input.GetKeyDown(KeyCode.Delete)) 
                {
                    if (CurShopInfo.GoodsList != null) 
                    {
                        // Clearing leaves an empty list, not null, and every property row is
                        // redrawn.
                        CurShopInfo.GoodsList.Clear();
                        UpdateInfoItems();
                    }
                }
            }
        }
    }
}
