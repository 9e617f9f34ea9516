/*
 * Pops up an action menu for one item next to a clicked slot. Callers first store the item, its
 * owner and the access mode through the static SetArgs, then open the panel with an anchor rect
 * and an event-blocking rect. ShowItemList builds one row per action that applies to the item. A
 * row is disabled and given a tooltip when the access mode or the item's state forbids that
 * action. Every action handler reads the same static Args, and Use and Drop can hand off to the
 * amount editor panel.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using TMPro;

public class PanelItemPopMenu : PanelBase
{
    /// <summary>
    /// This static field is shared by every instance and reused across openings. SetArgs overwrites
    /// all four fields each time, so no value from a previous item is left behind.
    /// </summary>
    private static UIArgs Args = null;
    public class UIArgs
    {
        public ItemData Item;
        public Character Chr;
        public bool IsBackpackItem;
        public UIAccess Access;
    }

    /// <summary>
    /// Must run before the panel is shown, because ShowItemList and every handler read Args
    /// directly.
    /// </summary>
    public static void SetArgs(ItemData targetItem, Character character, bool isBackpackItem, UIAccess access = UIAccess.Normal)
    {
        if (Args == null) Args = new UIArgs();
        Args.Chr = character;
        Args.Item = targetItem;
        Args.IsBackpackItem = isBackpackItem;
        Args.Access = access;
    }

    public ItemList mItemList;
    public MutiRect mMutiRect;

    /// <summary>
    /// Static definition of Args.Item. It is looked up in ShowItemList and then reused by the
    /// handlers for attribute and type checks.
    /// </summary>
    private ItemInfo Info;


    public override void Init(params object[] args)
    {
        this.mItemList.Init();
        this.mContainer["Button"].SetButtonOnClick(this.OnCancel);
    }

    public override void Show(params object[] args)
    {
        // Rows are built first so the forced layout rebuild below measures the final menu size
        // before the menu is positioned.
        ShowItemList();
        // args[0] is the RectTransform the menu opens beside. args[1], read below, is the rect
        // passed on to the mask.
        RectTransform showNearTrans = args[0] as RectTransform;
        LayoutRebuilder.ForceRebuildLayoutImmediate(this.mContainer["Root"].rectTransform);

        //预留一点间隙(2px防止鼠标进入Pop的边缘)
        this.SetChildPositionRelativeToTarget(UIDirection.TopRight, UIDirection.TopLeft, showNearTrans, 2);


        RectTransform blockEventTransform = args[1] as RectTransform;

        this.mMutiRect.SetRevertMask(showNearTrans, blockEventTransform, this.UILayer.layerTrans as RectTransform);
    }


    public override void Refresh(params object[] args)
    {
    }

    public override void Hide()
    {
    }

    public override void UnInit()
    {
    }

    private void ShowItemList()
    {
        // Rows from the previous opening are cleared, so each Show rebuilds the whole menu from
        // Args.
        this.mItemList.Clear();
        SingletonMonoBehaviour<ItemModel>.Instance.TryGetItemInfo(Args.Item.InfoID, out this.Info);

        //使用
        if (Info.CheckAttributes(ItemInfoAttributes.Useable) && Args.Chr != null)
        {
            TransformContainer container = this.mContainer[this.mItemList.InstantiateItem()];
            container["Text"].TextMeshProUGUI.text = Singleton<LocalizationManager>.Instance.GetText("1034");
            // The disabling checks run in a fixed order and the first match wins: read-only
            // access, then battle preparation for item types other than 3 and 4, then a
            // leader-only item held by someone other than the leader, then a non-backpack item
            // whose owner is not in school. Use is bound only when none of these apply.
            if (Args.Access == UIAccess.ReadOnly)
            {
                container.ToolTip.InitFixedPositionPanel(PanelEnum.ToolTip, Singleton<LocalizationManager>.Instance.GetText("1817"));
                container.Button.interactable = false;
            }
            else if (Args.Access == UIAccess.BattlePrepare && Info.Type != 4 && Info.Type != 3)
            {
                container.ToolTip.InitFixedPositionPanel(PanelEnum.ToolTip, Singleton<LocalizationManager>.Instance.GetText("1774"));
                container.Button.interactable = false;
            }
            else if (Info.CheckAttributes(ItemInfoAttributes.OnlyLeaderUse) && Args.Chr.ID != SingletonMonoBehaviour<CharacterModel>.Instance.mUserData.LeaderChrID)
            {
                container.ToolTip.InitFixedPositionPanel(PanelEnum.ToolTip, Singleton<LocalizationManager>.Instance.GetText("963"));
                container.Button.interactable = false;
            }
            else if (!Args.Chr.IsInSchool() && !Args.IsBackpackItem)
            {
                container.ToolTip.InitFixedPositionPanel(PanelEnum.ToolTip, Singleton<LocalizationManager>.Instance.FormatTextID("1217", Args.Chr.GetName()));
                container.Button.interactable = false;
            }
            else
            {
                container.ToolTip.UnInit();
                container.Button.interactable = true;
                container.SetButtonOnClick(this.Use);
            }
        }

        //阅读
        string readContent;
        // Read needs both readable content and a character, and it is enabled only under Normal
        // access.
        if (Args.Item.TryGetReadableContent(out readContent) && Args.Chr != null)
        {
            TransformContainer container = this.mContainer[this.mItemList.InstantiateItem()];
            container["Text"].TextMeshProUGUI.text = Singleton<LocalizationManager>.Instance.GetText("1035");
            if (Args.Access == UIAccess.Normal)
            {
                container.Button.interactable = true;
                container.SetButtonOnClick(this.Read);
                container.ToolTip.UnInit();
            }
            else
            {
                container.Button.interactable = false;
                container.ToolTip.InitFixedPositionPanel(PanelEnum.ToolTip, Singleton<LocalizationManager>.Instance.GetText("1817"));
            }
        }

        //收藏
        if (Args.Item.CheckCollectable())
        {
            TransformContainer container = this.mContainer[this.mItemList.InstantiateItem()];
            container["Text"].TextMeshProUGUI.text = Singleton<LocalizationManager>.Instance.GetText("1037");
            if (Args.Access == UIAccess.Normal)
            {
                // Under Normal access a non-backpack item can always be collected, while a
                // backpack item needs its owner to be in school.
                if (!Args.IsBackpackItem || Args.Chr.IsInSchool())
                {
                    container.Button.interactable = true;
                    container.SetButtonOnClick(this.Collect);
                    container.ToolTip.UnInit();
                }
                else
                {
                    container.Button.interactable = false;
                    container.ToolTip.InitFixedPositionPanel(PanelEnum.ToolTip, Singleton<LocalizationManager>.Instance.GetText("1818"));
                }
            }
            else
            {
                container.Button.interactable = false;
                container.ToolTip.InitFixedPositionPanel(PanelEnum.ToolTip, Singleton<LocalizationManager>.Instance.GetText("1817"));
            }
        }

        //加锁
        if (Args.IsBackpackItem)
        {
            // The lock row is always clickable and always has the same tooltip. Its label and
            // handler switch between locking and unlocking according to the item's current lock
            // state.
            TransformContainer container = this.mContainer[this.mItemList.InstantiateItem()];
            container.Button.interactable = true;
            container.ToolTip.InitFixedPositionPanel(PanelEnum.ToolTip, Singleton<LocalizationManager>.Instance.GetText("1909"));
            if (!SingletonMonoBehaviour<ItemModel>.Instance.IsItemLocked(Args.Item.ID))
            {
                container["Text"].TextMeshProUGUI.text = Singleton<LocalizationManager>.Instance.GetText("1038");
                container.SetButtonOnClick(this.Lock);
            }
            else
            {
                container["Text"].TextMeshProUGUI.text = Singleton<LocalizationManager>.Instance.GetText("1196");
                container.SetButtonOnClick(this.Unlock);
            }
        }

        //丢弃
        {
            // The drop row is always added. It is enabled only under Normal access and only for
            // items without the NotDisposable attribute.
            TransformContainer container = this.mContainer[this.mItemList.InstantiateItem()];
            container["Text"].TextMeshProUGUI.text = Singleton<LocalizationManager>.Instance.GetText("1036");
            if (Args.Access == UIAccess.Normal)
            {
                if (!Info.CheckAttributes(ItemInfoAttributes.NotDisposable))
                {
                    container.Button.interactable = true;
                    container.SetButtonOnClick(this.Drop);
                    container.ToolTip.UnInit();
                }
                else
                {
                    container.Button.interactable = false;
                    container.ToolTip.InitFixedPositionPanel(PanelEnum.ToolTip, Singleton<LocalizationManager>.Instance.GetText("1908"));
                }
            }
            else
            {
                container.Button.interactable = false;
                container.ToolTip.InitFixedPositionPanel(PanelEnum.ToolTip, Singleton<LocalizationManager>.Instance.GetText("1817"));
            }
        }
    }

    private void Use()
    {
        // A single item, or one without BatchUse, is used once right away with no amount prompt.
        // The last two flags mark battle preparation and an item that did not come from the
        // backpack.
        if (Args.Item.Amount == 1 || !Info.CheckAttributes(ItemInfoAttributes.BatchUse))
        {
            Args.Chr.UseItem(Args.Item, 1, true, true, Args.Access == UIAccess.BattlePrepare, !Args.IsBackpackItem);
        }
        else
        {
            // Default cap for a batch use when the item defines no positive UseLimitCount.
            int maxValue = 100;
            if (Info.Properties.TryGetValue("UseLimitCount", out int useLimitCount) && useLimitCount > 0)
            {
                int usedCount = 0;
                if (Args.Chr.ItemUsedCountMap != null)
                {
                    Args.Chr.ItemUsedCountMap.TryGetValue(Info.ID, out usedCount);
                }
                // Remaining uses, clamped to the range 0 to the limit. For example, a limit of 5
                // with 3 already used gives 2, and a used count above the limit gives 0.
                maxValue = Mathf.Clamp(useLimitCount - usedCount, 0, useLimitCount);
            }

            // When no uses are left, a float text reports the limit and the method returns early,
            // so the menu is not closed.
            if (maxValue == 0)
            {
                string text = Singleton<LocalizationManager>.Instance.FormatTextID(ConstText.UseCountUpToLimit, Args.Item.GetName());
                SingletonMonoBehaviour<RecordModel>.Instance.AddFloatText(text);
                return;
            }
            // The delegate reads the static Args when the amount is confirmed, not when it is
            // created.
            Action<int> useCallback = delegate (int value)
            {
                Args.Chr.UseItem(Args.Item, value, true, true, Args.Access == UIAccess.BattlePrepare, !Args.IsBackpackItem);
            };
            PanelEditAmount.UIArgs editArgs = PanelEditAmount.GetArgs();
            editArgs.CurValue = 1;
            editArgs.MinValue = 1;
            // Capped by both the stack size and the remaining uses. For example, a stack of 10
            // with 2 uses left allows at most 2.
            editArgs.MaxValue = Mathf.Min(Args.Item.Amount, maxValue);
            editArgs.Title = Singleton<LocalizationManager>.Instance.GetText("1497");
            editArgs.AmountLabel = Args.Item.GetName();
            editArgs.Callback = useCallback;

            SingletonMonoBehaviour<UIManager>.Instance.OpenUnique(PanelEnum.EditAmount);
        }

        // Reached after either branch, so the menu closes once the item has been used or the
        // amount editor has opened.
        SingletonMonoBehaviour<UIManager>.Instance.Close(this);
    }

    private void Drop()
    {
        Action<int> cb = (dropCount) => { this.OnDrop(dropCount); };
        PanelEditAmount.UIArgs args = PanelEditAmount.GetArgs();
        // The editor starts at the whole stack, so confirming without changes drops everything.
        args.CurValue = Args.Item.Amount;
        args.MinValue = 1;
        args.MaxValue = Args.Item.Amount;
        args.Title = Singleton<LocalizationManager>.Instance.GetText("1033");
        args.AmountLabel = Args.Item.GetName();
        args.Callback = cb;


        SingletonMonoBehaviour<UIManager>.Instance.OpenUnique(PanelEnum.EditAmount);
        SingletonMonoBehaviour<UIManager>.Instance.Close(this);
    }

    /// <summary>
    /// Runs as the amount editor's callback with the confirmed count. Backpack items are either
    /// destroyed or placed in the current map location, while vault items are simply consumed.
    /// </summary>
    private void OnDrop(int dropCount)
    {
        if (Args.IsBackpackItem)
        {
            // DestroyOnDrop items are consumed from the backpack instead of being placed in the
            // map, but the same drop record is still written.
            if (Info.CheckAttributes(ItemInfoAttributes.DestroyOnDrop))
            {
                SingletonMonoBehaviour<ItemModel>.Instance.Inventory.ConsumeItemByDataID(InventoryType.Backpack, Args.Item.ID, dropCount);
                var itemUnitInfo = SingletonMonoBehaviour<ItemModel>.Instance.GetItemUnitInfo(Info.GetProperty(ItemProperty.ItemUnit));
                var unitName = Singleton<LocalizationManager>.Instance.GetText(itemUnitInfo.NameID);
                string text = Singleton<LocalizationManager>.Instance.FormatTextID("1444", dropCount.ToString(), unitName, Args.Item.GetName());
                SingletonMonoBehaviour<RecordModel>.Instance.AddRecord(CustomColor.Normal, text);
            }
            else
            {
                // The stack entry is removed from the backpack only when the whole stack is
                // dropped.
                if (Args.Item.Amount == dropCount)
                {
                    SingletonMonoBehaviour<ItemModel>.Instance.Inventory[InventoryType.Backpack].RemoveItem(Info.Type, Args.Item);
                }
                // Places the items at the player's current location and region taken from
                // MapModel, and returns the map entities that were created.
                List<MapEntityData> droppedItems = SingletonMonoBehaviour<ItemModel>.Instance.DropItemInMap(Args.Item, dropCount, SingletonMonoBehaviour<MapModel>.Instance.mUserData.LocationID, SingletonMonoBehaviour<MapModel>.Instance.mUserData.RegionID);
                SingletonMonoBehaviour<ItemModel>.Instance.NotifyUIInventoyChanged(InventoryType.Backpack, Info.Type);
                var itemUnitInfo = SingletonMonoBehaviour<ItemModel>.Instance.GetItemUnitInfo(Info.GetProperty(ItemProperty.ItemUnit));
                var unitName = Singleton<LocalizationManager>.Instance.GetText(itemUnitInfo.NameID);
                string text = Singleton<LocalizationManager>.Instance.FormatTextID("1444", dropCount.ToString(), unitName, Args.Item.GetName());
                SingletonMonoBehaviour<RecordModel>.Instance.AddRecord(CustomColor.Normal, text);

                //如果是扔进在地图中的物品，添加一段时间后自动消失的功能
                foreach (var droppedItem in droppedItems)
                {
                    droppedItem.SetTemporaryValue(EntityTempValue.DropFromCharacter, 1);
                    // Each dropped entity gets a destruct time that is 48 beyond the current
                    // TotalQuarters count.
                    droppedItem.SetTemporaryValue(EntityTempValue.DestructTime, SingletonMonoBehaviour<TimeModel>.Instance.TotalQuarters + 48);
                }
            }
        }
        else
        {
            //仓库的统一处理一下
            SingletonMonoBehaviour<ItemModel>.Instance.Inventory.ConsumeItemByDataID(InventoryType.Vault, Args.Item.ID, dropCount);
        }
    }


    private void Read()
    {
        string readContent;
        // The content is fetched again here because ShowItemList keeps only whether content
        // exists, not the text itself.
        Args.Item.TryGetReadableContent(out readContent);
        SingletonMonoBehaviour<UIManager>.Instance.OpenUnique(PanelEnum.Book, Args.Item.GetName(), readContent, Args.Item.ID, Args.Chr.ID);
        SingletonMonoBehaviour<UIManager>.Instance.Close(this);
    }

    private void Collect()
    {
        // One copy is removed from the backpack or the vault only when Collect reports success.
        // The menu closes either way.
        if (Args.Item.Collect(true))
        {
            if (Args.IsBackpackItem)
                SingletonMonoBehaviour<ItemModel>.Instance.Inventory.ConsumeItemByDataID(InventoryType.Backpack, Args.Item.ID, 1);
            else
                SingletonMonoBehaviour<ItemModel>.Instance.Inventory.ConsumeItemByDataID(InventoryType.Vault, Args.Item.ID, 1);
        }

        SingletonMonoBehaviour<UIManager>.Instance.Close(this);
    }

    private void Lock()
    {
        SingletonMonoBehaviour<ItemModel>.Instance.SetItemLocked(Args.Item.ID, true);
        // Broadcasts the item type so listeners on Inventory.UpdateLockState learn which item type
        // changed.
        EventDispatcher.Broadcast("Inventory.UpdateLockState", Info.Type);
        SingletonMonoBehaviour<UIManager>.Instance.Close(this);
    }

    private void Unlock()
    {
        SingletonMonoBehaviour<ItemModel>.Instance.SetItemLocked(Args.Item.ID, false);
        // Sends the same broadcast as Lock, after the flag has been cleared.
        EventDispatcher.Broadcast("Inventory.UpdateLockState", Info.Type);
        SingletonMonoBehaviour<UIManager>.Instance.Close(this);
    }
}
