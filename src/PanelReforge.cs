/*
 * Lets the player pick an equipment item from the list passed to Show and reforge one of its
 * random properties by spending alliance favor. Show takes pooled collections, which Hide
 * recycles, and fills reusable rows; UIItemIDMap maps each row's instance id to the item it now
 * shows, so handlers attached once per row always act on the current item. Selecting an item
 * builds its property rows with reforge buttons. A reforge spends favor, rerolls one property,
 * raises the reforge count and plays a fade, and clicks and cancel are ignored while the fade
 * runs. The wearers of reforged items are collected and their stats are recalculated when the
 * panel hides.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using TMPro;
using UnityEngine.Events;
using DG.Tweening;

public class PanelReforge : PanelBase
{
    public ItemList EquipItemList;
    public ItemList PropertyItemList;

    public TextMeshProUGUI TitleText;
    public TextMeshProUGUI CostText;
    public TextMeshProUGUI CountText;

    /// <summary>
    /// Pooled copy of the items passed to Show, in display order.
    /// </summary>
    private List<ItemData> ItemDataList;
    
    /// <summary>
    /// ID of the item shown on the right, or -1 when none is selected.
    /// </summary>
    private int SelectedItemID;
    /// <summary>
    /// Favor cost of the next reforge of the selected item; it is recomputed after each reforge.
    /// </summary>
    private int RequiredFavor;

    /// <summary>
    /// Row transform instance id → item ID.
    /// </summary>
    private Dictionary<int, int> UIItemIDMap;

    /// <summary>
    /// True during the reforge fade; OnCancel is ignored while it is set.
    /// </summary>
    private bool IsPlayingAnim;
    /// <summary>
    /// A set, so a wearer whose items are reforged several times has its stats updated only once in
    /// Hide.
    /// </summary>
    private HashSet<int> EffectedChrIds;

    public override void Init(params object[] args)
    {
        EquipItemList.Init();
        PropertyItemList.Init();

        mContainer["root/bg/CloseBtn"].SetButtonOnClick(OnCancel);
    }

    public override void Show(params object[] args)
    {
        IsPlayingAnim = false;

        // All three collections come from pools and must be given back in Hide.
        ItemDataList = ListPool<ItemData>.Get();
        UIItemIDMap = DictionaryPool<int, int>.Get();
        EffectedChrIds = HashSetPool<int>.Get();

        // args[0] must be a List<ItemData>; its entries are added to the panel's own pooled list.
        var temp = args[0] as List<ItemData>;
        ItemDataList.AddRange(temp);

        // Resetting the selection makes UpdateEquipList select the first row.
        SelectedItemID = -1;
        UpdateEquipList();
    }

    public override void Refresh(params object[] args)
    {
    }

    /// <summary>
    /// Recalculates stats for every wearer touched by a reforge, then returns the pooled
    /// collections.
    /// </summary>
    public override void Hide()
    {
        // 立即更新一次人物属性
        foreach (var id in EffectedChrIds)
        {
            var chr = CharacterModel.Instance.GetChrByID(id);
            CharacterStatUtility.Instance.UpdateAllStat(chr);
        }

        ListPool<ItemData>.Recycle(ItemDataList);
        DictionaryPool<int, int>.Recycle(UIItemIDMap);
        HashSetPool<int>.Recycle(EffectedChrIds);
    }

    public override void UnInit()
    {
    }

    private TransformContainer GetItem(int index)
    {
        if (EquipItemList.Count > index)
        {
            return mContainer[EquipItemList.GetItem(index)];
        }
        return mContainer[EquipItemList.InstantiateItem(-1, false)];
    }

    private void UpdateEquipList()
    {
        // Switch-off is allowed while rows are reset, so the group doesn't refuse to turn rows
        // off, and it is forbidden again at the end so a click can't leave no row selected.
        mContainer[EquipItemList.transform].ToggleGroup.allowSwitchOff = true;

        // 将装备列表填充到滚动条中
        int count = 0;
        foreach (var item in ItemDataList)
        {
            var container = GetItem(count++);
            InitEquipContainer(container, item);
        }

        EquipItemList.TrimItem(count);

        // 默认选中第一个
        if (EquipItemList.Count == 0)
        {
            // With no items, the right-hand side is cleared.
            OnItemSelected(-1);
        }
        else if (SelectedItemID == -1)
        {
            // Turns the first row on and invokes its event directly, so OnItemSelected runs even
            // if that toggle was already on. When an item was already selected, InitEquipContainer
            // has already re-fired its row.
            mContainer[EquipItemList.GetItem(0)].Toggle.SetIsOnWithoutNotify(true);
            mContainer[EquipItemList.GetItem(0)].Toggle.onValueChanged.Invoke(true);
        }

        mContainer[EquipItemList.transform].ToggleGroup.allowSwitchOff = false;
    }

    /// <summary>
    /// Fills one row. Handlers are attached only the first time a row's instance id is seen; after
    /// that only the map entry changes.
    /// </summary>
    private void InitEquipContainer(TransformContainer container, ItemData itemData)
    {
        ItemInfo info;
        ItemModel.Instance.TryGetItemInfo(itemData.InfoID, out info);
        // The flag shows only when the item's wearer ID names an existing character.
        container["flag"].Active = CharacterModel.Instance.IsChrExists(itemData.GetProperty(ItemProperty.WearerID, true));

        container["ItemName"].TextMeshProUGUI.text = itemData.GetName();

        int uiInsID = container.transform.GetInstanceID();
        if (!UIItemIDMap.ContainsKey(uiInsID))
        {
            // Looks up the row's current item on each hover and shows the wearer's name; it
            // returns null when the item or the wearer can't be found.
            var onToolTip = new System.Func<PanelBase>(() =>
            {
                int itemID;
                if (UIItemIDMap.TryGetValue(uiInsID, out itemID))
                {
                    var item = ItemModel.Instance.GetItemDataByID(itemID);
                    if (item == null)
                        return null;

                    var chr = CharacterModel.Instance.GetChrByID(item.GetProperty(ItemProperty.WearerID, true));
                    if (chr == null)
                        return null;

                    return UIManager.Instance.OpenUnique(PanelEnum.ToolTip, LocalizationManager.Instance.FormatTextID("1537", chr.GetName()));
                }
                return null;
            });
            container["flag"].ToolTip.Init(PanelEnum.ToolTip, onToolTip);

            // The second tooltip, on the name, opens the item detail panel for whatever item the
            // row currently maps to.
            onToolTip = new System.Func<PanelBase>(() =>
            {
                int itemID;
                if (UIItemIDMap.TryGetValue(uiInsID, out itemID))
                {
                    var item = ItemModel.Instance.GetItemDataByID(itemID);

                    var args = ItemDetailUIArgs.Get();
                    args.Item = item;
                    args.EnableAltKey = true;
                    var res = UIManager.Instance.OpenUnique(PanelEnum.ItemDetail, args);
                    return res;
                }
                return null;
            });
            container["ItemName"].ToolTip.InitFixedPositionPanel(PanelEnum.ItemDetail, onToolTip);

            container.SetToggleOnValueChanged((bool isOn) =>
            {
                int itemID;
                if (isOn && UIItemIDMap.TryGetValue(uiInsID, out itemID))
                {
                    OnItemSelected(itemID);
                }
            });
        }

        // Updated on every call so that a reused row's handlers follow its new item.
        UIItemIDMap[uiInsID] = itemData.ID;
        // Restores the selection highlight; invoking the event for the selected row rebuilds the
        // right-hand side for it.
        container.Toggle.SetIsOnWithoutNotify(itemData.ID == SelectedItemID);
        if (container.Toggle.isOn)
        {
            container.Toggle.onValueChanged.Invoke(true);
        }
        container.Active = true;
    }

    /// <summary>
    /// With -1 the right-hand side is cleared. Otherwise it shows the item's name, reforge count
    /// and cost, and builds one row per random property.
    /// </summary>
    private void OnItemSelected(int itemID)
    {
        if (itemID == -1)
        {
            TitleText.text = string.Empty;
            PropertyItemList.Clear();

            CostText.text = string.Empty;
            CountText.text = string.Empty;
        }
        else
        {
            // Favor is paid to the alliance named by SmithyModel's ReforgeAllianceID.
            var alliance = AllianceModel.Instance.GetAllianceData(SmithyModel.Instance.mGameData.ReforgeAllianceID);

            SelectedItemID = itemID;
            var itemData = ItemModel.Instance.GetItemDataByID(itemID);
            ItemInfo info;
            ItemModel.Instance.TryGetItemInfo(itemData.InfoID, out info);

            TitleText.text = itemData.GetName();

            int count;
            itemData.TryGetCustomIntValue(ItemIntValueType.ReforgeCount, out count);
            // The cost depends on how many times this item has already been reforged.
            RequiredFavor = SmithyModel.Instance.GetReforgeFavor(count);

            CostText.SetText("{0} /{1}", RequiredFavor, alliance.OwnFavor);
            CountText.SetText("{0}", count);

            PropertyItemList.Clear();

            string instPropertyID;
            int quality;

            // Once a property has been reforged, only that property may be reforged again. If the
            // stored ID no longer matches any property on the item, it is discarded and every
            // property qualifies. Example: with properties A, B and C where B was reforged before,
            // only B gets a button.
            if (itemData.TryGetCustomStringValue(ItemStringValueType.ReforgePropertyID, out instPropertyID))
            {
                bool check = false;
                foreach (var item in itemData.RandomPropertyList)
                {
                    if (item.ID == instPropertyID)
                    {
                        check = true;
                        break;
                    }
                }
                if (!check)
                {
                    instPropertyID = null;
                }
            }

            quality = itemData.GetProperty(ItemProperty.Quality, true);

            for (int i = 0; i < itemData.RandomPropertyList.Count; ++i)
            {
                var data = itemData.RandomPropertyList[i];
                var property = ItemModel.Instance.GetRandomProperty(data.ID);

                string Desc = property.GetDesc(quality, data.Value, data.IsExcellent);
                // Copied per iteration so that each button's lambda captures its own index.
                int index = i;
                var container = mContainer[PropertyItemList.InstantiateItem(-1)];
                // Normal properties get a bullet, and excellent ones get an icon before the
                // indented text.
                if (!data.IsExcellent)
                {
                    Desc = LocalizationManager.Instance.Format("·<indent=1em>{0}</indent>", Desc);
                }
                else
                {
                    Desc = LocalizationManager.Instance.Format("<sprite=\"custom_icon\" index=0 color=#ff8000><indent=1em>{0}</indent>", Desc);
                }
                container["InfoText"].TextMeshProUGUI.text = Desc;

                if (string.IsNullOrEmpty(instPropertyID) || property.ID == instPropertyID)
                {
                    // 特殊属性不能重铸
                    if (property.Type != RandomPropertyType.Special)
                    {
                        container["Button"].Active = true;
                        // The handler runs in this order: check favor, record the wearer, lock
                        // input, deduct favor, reroll the property at index, raise the count and
                        // store that property's ID, then animate.
                        container["Button"].SetButtonOnClick(() =>
                        {
                            // 获取物品信息
                            var selectedItem = ItemModel.Instance.GetItemDataByID(SelectedItemID);

                            ItemInfo selectedInfo;
                            ItemModel.Instance.TryGetItemInfo(selectedItem.InfoID, out selectedInfo);

                            // Compares against the current RequiredFavor field, which already
                            // holds the cost of the next reforge.
                            if (alliance.OwnFavor < RequiredFavor)
                            {
                                RecordModel.Instance.AddFloatText(LocalizationManager.Instance.GetText("1540"));
                                return;
                            }

                            int wearerID = selectedItem.GetProperty(ItemProperty.WearerID, true);
                            var chr = CharacterModel.Instance.GetChrByID(wearerID);
                            if (chr != null)
                            {
                                EffectedChrIds.Add(wearerID);
                            }

                            IsPlayingAnim = true;
                            // Clicks are blocked until the fade ends, so a second reforge can't
                            // start mid-animation.
                            BlocksRaycasts = false;
                            AudioManager.Instance.PlayForgeAudio(true);
                            AllianceModel.Instance.ChangeAllianceOwnFavor(alliance.ID, RequiredFavor, ValueAlterMode.Decrease, MsgShowType.None, -1);

                            selectedItem.RenewRandomProperty(index);
                            
                            int reforgeCount;
                            selectedItem.TryGetCustomIntValue(ItemIntValueType.ReforgeCount, out reforgeCount);
                            ++reforgeCount;
                            // The next cost is taken from the raised count, so the cost text shows
                            // the price of the following reforge.
                            RequiredFavor = SmithyModel.Instance.GetReforgeFavor(reforgeCount);
                            selectedItem.SetCustomIntValue(ItemIntValueType.ReforgeCount, reforgeCount);
                            // The ID is read after RenewRandomProperty, so it is the ID at that
                            // index after the reroll.
                            selectedItem.SetCustomStringValue(ItemStringValueType.ReforgePropertyID, itemData.RandomPropertyList[index].ID);

                            CostText.SetText("{0} /{1}", RequiredFavor, alliance.OwnFavor);
                            CountText.SetText("{0}", reforgeCount);

                            // Fades the text out over 0.5s, rewrites it at the midpoint through
                            // UpdateInfo, fades it back in over 0.5s, and then unlocks input.
                            var animSeq = DOTween.Sequence();
                            animSeq.Append(container["InfoText"].TextMeshProUGUI.DOFade(0, 0.5f).OnComplete(
                                () =>
                                {
                                    UpdateInfo(index);
                                }));
                            animSeq.Append(container["InfoText"].TextMeshProUGUI.DOFade(1, 0.5f));
                            animSeq.SetAutoKill(true);
                            animSeq.OnComplete(() =>
                                {
                                    IsPlayingAnim = false;
                                    BlocksRaycasts = true;
                                });
                        });
                    }
                    else
                    {
                        container["Button"].Active = false;
                    }
                }
                else
                {
                    container["Button"].Active = false;
                }
            }
        }
    }

    /// <summary>
    /// Rewrites the text of the reforged row and hides the buttons on all other rows, matching the
    /// one-property rule in OnItemSelected. It expects one property row per random property.
    /// </summary>
    private void UpdateInfo(int targetIndex)
    {
        var itemData = ItemModel.Instance.GetItemDataByID(SelectedItemID);

        for (int i = 0; i < itemData.RandomPropertyList.Count; ++i)
        {
            var container = mContainer[PropertyItemList.GetItem(i)];
            if (targetIndex == i)
            {
                int quality = itemData.GetProperty(ItemProperty.Quality, true);
                var data = itemData.RandomPropertyList[i];
                var property = ItemModel.Instance.GetRandomProperty(data.ID);

                string Desc = property.GetDesc(quality, data.Value, data.IsExcellent);
                if (!data.IsExcellent)
                {
                    Desc = LocalizationManager.Instance.Format("·<indent=1em>{0}</indent>", Desc);
                }
                else
                {
                    Desc = LocalizationManager.Instance.Format("<sprite=\"custom_icon\" index=0 color=#ff8000><indent=1em>{0}</indent>", Desc);
                }
                container["InfoText"].TextMeshProUGUI.text = Desc;
            }
            else
            {
                container["Button"].Active = false;
            }
        }
    }

    public override void OnCancel()
    {
        // Cancel is ignored during the fade so the panel can't close while the tween and input
        // lock are active.
        if (IsPlayingAnim)
            return;

        base.OnCancel();
    }
}
