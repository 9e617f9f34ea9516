/*
 * Lets the player pick either an item from the backpack or an amount of money, and reports the
 * choice through the callback given to Show. Category toggles built once in Init set
 * SelectedPropType (-1 for all) and refill mOptionalPropList with the matching item IDs, which the
 * recycled item rows read by index. A row click resolves the item through UIItemIDMap and asks for
 * an amount when more than one is held, then calls back and closes. The money button does the same
 * with a null item and true as the third argument.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

public class PanelSelectBackpack : PanelBase
{
    public ItemList mTogglesList;

    public ItemList mItemList;

    public TMPro.TextMeshProUGUI MoneyText;

    /// <summary>
    /// Pooled list of the item IDs shown; it is taken in Show and recycled in Hide.
    /// </summary>
    private List<int> mOptionalPropList;

    private int SelectedPropType;

    private int SelectedItemID;

    /// <summary>
    /// Maps a row transform's instance ID to the item ID that row currently shows, so handlers
    /// bound once per row act on the current item.
    /// </summary>
    private Dictionary<int, int> UIItemIDMap;

    /// <summary>
    /// Arguments are the chosen item (null for money), the amount, and whether money was chosen.
    /// </summary>
    private Action<ItemData, int, bool> Callback;

    private Action CancelCallback;

    public override void Init(params object[] args)
    {
        UIItemIDMap = DictionaryPool<int, int>.Get();
        mTogglesList.Init(null);
        mItemList.Init(InitItem);
        InitToggles();
        mContainer["CloseBtn"].SetButtonOnClick(OnCancel);
        mContainer["MoneyBtn"].SetButtonOnClick(OnMoneyBtn);
    }

    public override void UnInit()
    {
        DictionaryPool<int, int>.Recycle(UIItemIDMap);
    }

    public override void Show(params object[] args)
    {
        mOptionalPropList = ListPool<int>.Get();
        // SetIsOnWithoutNotify does not fire the handler, so the handler is invoked by hand to
        // select All and fill the list; the pooled list must already be taken at this point.
        mContainer[mTogglesList.GetItem(0)].Toggle.SetIsOnWithoutNotify(value: true);
        mContainer[mTogglesList.GetItem(0)].Toggle.onValueChanged.Invoke(arg0: true);
        // args[0] is required; the cancel callback is optional.
        Callback = args[0] as Action<ItemData, int, bool>;
        if (args.Length > 1)
        {
            CancelCallback = args[1] as Action;
        }

        MoneyText.text = Singleton<LocalizationManager>.Instance.Format("{0:N0}", SingletonMonoBehaviour<ItemModel>.Instance.GetMoney());
    }

    public override void Refresh(params object[] args)
    {
    }

    public override void Hide()
    {
        // The list count is zeroed before the ID list goes back to the pool.
        mItemList.SetDynamicTotalCount(0);
        ListPool<int>.Recycle(mOptionalPropList);
        // The first toggle is reset to All so that the next Show starts there.
        ResetPropToggles();
        Callback = null;
        CancelCallback = null;
    }

    private void InitToggles()
    {
        // The toggle for all categories uses type -1; one toggle per entry in SortedItemTypeList
        // follows, in that order.
        TransformContainer item = mContainer[mTogglesList.InstantiateItem(-1, active: true)];
        item["Name"].TextMeshProUGUI.text = Singleton<LocalizationManager>.Instance.GetText(ConstText.AllText);
        item.SetToggleOnValueChanged(delegate (bool isOn)
        {
            if (isOn)
            {
                SelectedPropType = -1;
                UpdateItemList(reset: true);
            }
        });
        for (int i = 0; i < SingletonMonoBehaviour<ItemModel>.Instance.mGameData.SortedItemTypeList.Count; i++)
        {
            TransformContainer item2 = mContainer[mTogglesList.InstantiateItem(-1, active: true)];
            // Declared inside the loop so each handler keeps its own type.
            int propTypeID = SingletonMonoBehaviour<ItemModel>.Instance.mGameData.SortedItemTypeList[i];
            ItemTypeInfo itemTypeInfo = SingletonMonoBehaviour<ItemModel>.Instance.mGameData.ItemTypeInfoList[propTypeID];
            item2["Name"].TextMeshProUGUI.text = Singleton<LocalizationManager>.Instance.GetText(itemTypeInfo.NameID);
            item2.SetToggleOnValueChanged(delegate (bool isOn)
            {
                if (isOn)
                {
                    SelectedPropType = propTypeID;
                    UpdateItemList(reset: true);
                }
            });
        }
    }

    private void ResetPropToggles()
    {
        if (mTogglesList.Count > 0)
        {
            mContainer[mTogglesList.GetItem(0)].Toggle.SetIsOnWithoutNotify(value: true);
            SelectedPropType = -1;
        }
    }

    private void UpdateItemList(bool reset)
    {
        mOptionalPropList.Clear();
        // Copies the IDs of valid backpack items of the selected type; reset is passed on to the
        // list.
        SingletonMonoBehaviour<ItemModel>.Instance.Inventory[InventoryType.Backpack].CopyValidItemsByTypeTo(SelectedPropType, mOptionalPropList);
        mItemList.SetDynamicTotalCount(mOptionalPropList.Count, reset);
    }

    private void InitItem(Transform trans, int index)
    {
        // Rows refreshed while the panel is closed are skipped, since mOptionalPropList may
        // already be recycled.
        if (!isOpen)
        {
            return;
        }

        TransformContainer transformContainer = mContainer[trans];
        ItemData itemDataByID = SingletonMonoBehaviour<ItemModel>.Instance.GetItemDataByID(mOptionalPropList[index]);
        transformContainer["Name"].TextMeshProUGUI.text = itemDataByID.GetName();
        itemDataByID.SetAmountText(transformContainer["Amount"].TextMeshProUGUI);
        // The quality image is shown only for item info types 2 and 7.
        if (SingletonMonoBehaviour<ItemModel>.Instance.TryGetItemInfo(itemDataByID.InfoID, out var info) && (info.Type == 2 || info.Type == 7))
        {
            transformContainer["Quality"].Active = true;
            SingletonMonoBehaviour<ItemModel>.Instance.SetItemIcon(info, itemDataByID, transformContainer["Quality"].Image);
        }
        else
        {
            transformContainer["Quality"].Active = false;
        }

        // Rows are recycled, so handlers are bound only the first time a transform is seen, and
        // they read the item ID from the map at click time.
        int instanceID = transformContainer.transform.GetInstanceID();
        if (!UIItemIDMap.ContainsKey(instanceID))
        {
            transformContainer["button"].SetButtonOnClick(delegate
            {
                if (UIItemIDMap.TryGetValue(instanceID, out var value))
                {
                    SelectedItemID = value;
                    OnSelectBtn();
                }
            });
            Func<PanelBase> OpenPanel = () => {
                if (UIItemIDMap.TryGetValue(instanceID, out var value))
                {
                    ItemData itemData = SingletonMonoBehaviour<ItemModel>.Instance.GetItemDataByID(value);
                    ItemDetailUIArgs itemDetailUIArgs = ItemDetailUIArgs.Get();
                    itemDetailUIArgs.Item = itemData;
                    itemDetailUIArgs.EnableAltKey = true;
                    PanelBase result = SingletonMonoBehaviour<UIManager>.Instance.OpenUnique(PanelEnum.ItemDetail, itemDetailUIArgs);
                    return result;
                }

                return null;
            };
            transformContainer.ToolTip.InitFixedPositionPanel(PanelEnum.ItemDetail, OpenPanel);
        }

        // Updated on every refresh, so the handlers bound above always see this row's current
        // item.
        UIItemIDMap[instanceID] = itemDataByID.ID;
    }

    private void OnSelectBtn()
    {
        ItemData itemData = SingletonMonoBehaviour<ItemModel>.Instance.GetItemDataByID(SelectedItemID);
        // With more than one held, an amount dialog limited to the range 1 to Amount sets the
        // amount before calling back; a single item calls back with 1 at once.
        if (itemData.Amount > 1)
        {
            Action<int> callback = delegate (int amount)
            {
                Callback(itemData, amount, arg3: false);
                SingletonMonoBehaviour<UIManager>.Instance.Close(this);
            };
            // Arguments are set on the object from GetArgs before the dialog opens, because
            // OpenUnique is given none.
            PanelEditAmount.UIArgs args = PanelEditAmount.GetArgs();
            args.CurValue = 1;
            args.MinValue = 1;
            args.MaxValue = itemData.Amount;
            args.Title = Singleton<LocalizationManager>.Instance.GetText("756");
            args.AmountLabel = itemData.GetName();
            args.Callback = callback;
            SingletonMonoBehaviour<UIManager>.Instance.OpenUnique(PanelEnum.EditAmount);
        }
        else
        {
            Callback(itemData, 1, arg3: false);
            SingletonMonoBehaviour<UIManager>.Instance.Close(this);
        }
    }

    private void OnMoneyBtn()
    {
        Action<int> callback = delegate (int amount)
        {
            Callback(null, amount, arg3: true);
            SingletonMonoBehaviour<UIManager>.Instance.Close(this);
        };
        int money = SingletonMonoBehaviour<ItemModel>.Instance.GetMoney();
        // With no money, a floating message is broadcast and no dialog opens.
        if (money == 0)
        {
            EventDispatcher.Broadcast("Record.AddFloatText", Singleton<LocalizationManager>.Instance.GetText("1786"));
            return;
        }

        PanelInputAmount.UIArgs args = PanelInputAmount.GetArgs();
        args.CurValue = 1;
        args.MinValue = 1;
        args.MaxValue = money;
        args.Title = Singleton<LocalizationManager>.Instance.GetText("1785");
        args.Callback = callback;
        SingletonMonoBehaviour<UIManager>.Instance.OpenUnique(PanelEnum.InputAmount);
    }

    public override void OnCancel()
    {
        // The cancel callback runs before the base cancel handling.
        CancelCallback?.Invoke();
        base.OnCancel();
    }
}
