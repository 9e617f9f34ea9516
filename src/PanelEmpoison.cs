/*
 * Lets the player apply a poison item to an equipment item for a chosen character. When opened
 * with true it draws from the vault and in-school characters; otherwise it uses the backpack and
 * dispatched characters. Show fills three scrolling lists: characters, unapplied poisons, and
 * target items filtered by a category toggle. Row callbacks write the chosen IDs into the Cur*
 * fields, and the detail texts are recomputed from those fields. The empoison button passes them
 * to PoisonModel, then rebuilds the lists and details. Pooled collections are taken in Show and
 * returned in Hide, so list callbacks only work between the two.
 */
using System;
using System.Collections.Generic;
using TMPro;
using UnityEngine;
using UnityEngine.Events;

public class PanelEmpoison : PanelBase
{
    public ItemList ChrList;
    public ItemList PoisonList;
    public ItemList ItemList;
    public ItemList ToggleList;
    public TextMeshProUGUI PoisonNameText;
    public TextMeshProUGUI PoisonLevelText;
    public TextMeshProUGUI ItemPoisonLevelText;
    public TextMeshProUGUI PoisonEffectText;
    public TextMeshProUGUI ItemPoisonEffectText;
    public TextMeshProUGUI ItemNameText;
    public TextMeshProUGUI PoisonTimesText;
    public TextMeshProUGUI ItemPoisonTimesText;
    public ToolTip ItemTooltip;

    /// <summary>
    /// Character whose poison knowledge level drives the poison preview and who is passed to
    /// Empoison as the applier.
    /// </summary>
    private int CurChrID;
    /// <summary>
    /// Selected poison item, or -1 for none; only ShowPoisonInfo writes it.
    /// </summary>
    private int CurPoisonItemID;
    /// <summary>
    /// Selected target item, or -1 for none; set by ShowItemPoisonInfo and replaced by the ID that
    /// Empoison returns.
    /// </summary>
    private int CurItemID;
    /// <summary>
    /// Active category toggle, where -1 is the "all" entry; it is kept so the item list can be
    /// rebuilt with the same filter after empoisoning.
    /// </summary>
    private int CurItemType;

    /// <summary>
    /// Taken from Show's first argument; every list builder branches on it to pick the vault or
    /// backpack and the in-school or dispatched characters.
    /// </summary>
    private bool InSchool;
    private List<int> ChrIDList;
    private List<int> PoisonItemIDList;
    private List<int> ItemIDList;
    /// <summary>
    /// Caches each row's UIItemData by transform instance ID, so a row's click handler is wired
    /// only on its first build. Poison rows and item rows share the map because their instance IDs
    /// differ.
    /// </summary>
    private Dictionary<int, UIItemData> UIItemDataMap;

    /// <summary>
    /// Row builders and the category toggles are created once per panel instance here, not in Show,
    /// so reopening the panel does not duplicate toggles.
    /// </summary>
    public override void Init(params object[] args)
    {
        mContainer["CloseBtn"].SetButtonOnClick(OnCloseBtn);
        ChrList.Init(InitChrItem);
        ChrList.onItemRecycle += RecycleImageItem;
        PoisonList.Init(InitPoisonItem);
        ItemList.Init(InitItem);
        ToggleList.Init();
        InitItemToggles();
        mContainer["EmpoisonBtn"].SetButtonOnClick(OnEmpoisonBtn);
    }

    public override void Show(params object[] args)
    {
        // Callers must pass a bool as the first argument; any other type makes this cast throw.
        InSchool = (bool)args[0];
        UIItemDataMap = DictionaryPool<int, UIItemData>.Get();
        ChrIDList = ListPool<int>.Get();
        PoisonItemIDList = ListPool<int>.Get();
        ItemIDList = ListPool<int>.Get();
        ShowChrList();
        ShowPoisonList();
        // Passing -1 resets both selections to none and fills every detail text with the localized
        // none text.
        ShowPoisonInfo(-1);
        ShowItemPoisonInfo(-1);
        
        // Setting isOn to true on a toggle that is already on raises no event, so the event is
        // invoked by hand; either way ShowItemList(-1) runs and the "all" list appears.
        var toggle = mContainer[ToggleList.GetItem(0)].Toggle;
        if (toggle.isOn)
        {
            toggle.onValueChanged.Invoke(true);
        }
        else
        {
            toggle.isOn = true;
        }
    }

    public override void Refresh(params object[] args)
    {
        
    }

    public override void Hide()
    {
        // Row counts drop to zero before the backing lists go back to their pools; Show takes
        // fresh ones on the next open.
        ChrList.SetDynamicTotalCount(0);
        PoisonList.SetDynamicTotalCount(0);
        ItemList.SetDynamicTotalCount(0);
        ListPool<int>.Recycle(ChrIDList);
        ListPool<int>.Recycle(PoisonItemIDList);
        ListPool<int>.Recycle(ItemIDList);
        DictionaryPool<int, UIItemData>.Recycle(UIItemDataMap);
    }

    public override void UnInit()
    {
        
    }

    /// <summary>
    /// When a character row is recycled, its portrait child is returned to the CharacterImageItem
    /// pool by instance ID, so CharacterImageItem.Get can reuse it in the next row.
    /// </summary>
    private void RecycleImageItem(Transform parent)
    {
        var itemParent = parent.Find("ImageItem").transform;
        if (itemParent.childCount > 0)
        {
            CharacterImageItem.Recycle(itemParent.GetChild(0).GetInstanceID());
        }
    }

    private void SetAllToggleOff()
    {
        // GetItem returns null for rows that are not instantiated; those rows get the right toggle
        // state from InitChrItem when they scroll into view.
        for (int i = 0; i < ChrIDList.Count; i++)
        {
            Transform item = ChrList.GetItem(i);
            if (item != null)
            {
                mContainer[item].Toggle.SetIsOnWithoutNotify(false);
            }
        }
    }

    private void ShowChrList()
    {
        ChrIDList.Clear();
        if (InSchool)
        {
            SingletonMonoBehaviour<CharacterModel>.Instance.GetDispatchableChrList(-1, ChrIDList);
        }
        else
        {
            ChrIDList.AddRange(SingletonMonoBehaviour<MapModel>.Instance.mUserData.DispatchedChrIDList);
        }
        // The first character becomes the default selection whenever the list is rebuilt.
        CurChrID = ChrIDList[0];
        ChrList.SetDynamicTotalCount(ChrIDList.Count);
    }

    private void InitChrItem(Transform transform, int index)
    {
        // ChrIDList is only valid between Show and Hide, so rows built outside that window are
        // skipped.
        if (!isOpen) return;
        var chr = SingletonMonoBehaviour<CharacterModel>.Instance.GetChrByID(ChrIDList[index]);
        var container = mContainer[transform];
        var portrait = CharacterImageItem.Get(container["ImageItem"].transform, 0.4f);
        portrait.SetCharacterImageSet(chr, false);
        container["Name"].TextMeshProUGUI.SetText(chr.GetName());
        // The Amount field shows the character's level in the poison knowledge skill, using the
        // localized format text.
        container["Amount"].TextMeshProUGUI.SetText(Singleton<LocalizationManager>.Instance.GetText("973"), chr.GetKnowledgeLevel(SingletonMonoBehaviour<PoisonModel>.Instance.mGameData.PoisonKnowledgeID));
        container.Toggle.SetIsOnWithoutNotify(chr.ID == CurChrID);
        // The handler makes the toggles behave as a single-choice group. Turning a row on selects
        // its character and refreshes the poison preview, because that preview depends on the
        // character's skill.
        container.SetToggleOnValueChanged(isOn =>
        {
            if (isOn)
            {
                CurChrID = chr.ID;
                ShowPoisonInfo(CurPoisonItemID);
                // SetAllToggleOff clears this row too, so it is turned back on immediately without
                // firing the handler again.
                SetAllToggleOff();
                container.Toggle.SetIsOnWithoutNotify(true);
            }
            else
            {
                // Clicking the already selected character tries to turn it off; that is reverted,
                // so the selection cannot become empty this way.
                if (CurChrID == chr.ID)
                {
                    container.Toggle.SetIsOnWithoutNotify(true);
                }
            }
        });
    }

    private void ShowPoisonList()
    {
        PoisonItemIDList.Clear();
        // Temporary pooled list for the scan; it is recycled before the method returns.
        List<ItemData> itemList = ListPool<ItemData>.Get();
        if (InSchool)
        {
            SingletonMonoBehaviour<ItemModel>.Instance.Inventory[InventoryType.Vault].CopyValidItemsByTypeTo(3, itemList);
        }
        else
        {
            SingletonMonoBehaviour<ItemModel>.Instance.Inventory[InventoryType.Backpack].CopyValidItemsByTypeTo(3, itemList);
        }

        foreach (ItemData data in itemList)
        {
            // Only poisons whose EmpoisonChrID is -1 are listed; items with a non -1 value are
            // treated as already empoisoned and get the Mark in InitItem instead.
            if (data.ContainPoison != null && data.ContainPoison.EmpoisonChrID == -1)
            {
                PoisonItemIDList.Add(data.ID);
            }
        }
        ListPool<ItemData>.Recycle(itemList);
        PoisonList.SetDynamicTotalCount(PoisonItemIDList.Count);
    }

    private void InitPoisonItem(Transform transform, int index)
    {
        var itemData = SingletonMonoBehaviour<ItemModel>.Instance.GetItemDataByID(PoisonItemIDList[index]);
        TransformContainer container = mContainer[transform];
        int instID = transform.GetInstanceID();
        UIItemData itemUI;
        // The first build of a row caches its UIItemData and wires the click once; later rebuilds
        // only change the item ID the row reports.
        if (!UIItemDataMap.TryGetValue(instID, out itemUI))
        {
            itemUI = transform.GetComponent<UIItemData>();
            UIItemDataMap[instID] = itemUI;
            itemUI.onClick = OnPoisonItemClick;
        }
        itemUI.SetItemID(itemData.ID);
        // Level is the skill level stored on the poison, which ShowPoisonInfo compares with the
        // character's knowledge.
        container["Level"].TextMeshProUGUI.SetText("{0}", itemData.ContainPoison.SkillLevel);
        container["Amount"].TextMeshProUGUI.SetText("{0}", itemData.Amount);
    }

    private void OnPoisonItemClick(int itemID)
    {
        ShowPoisonInfo(itemID);
    }

    private void ShowPoisonInfo(int itemID)
    {
        CurPoisonItemID = itemID;
        ItemData data = SingletonMonoBehaviour<ItemModel>.Instance.GetItemDataByID(itemID);
        if (data != null)
        {
            PoisonNameText.SetText(data.GetName());
            Character chr = SingletonMonoBehaviour<CharacterModel>.Instance.GetChrByID(CurChrID);
            int poisonSkill = chr.GetKnowledgeLevel(SingletonMonoBehaviour<PoisonModel>.Instance.mGameData.PoisonKnowledgeID);
            // The difference is the character's skill minus the poison level. For example, skill 3
            // and poison level 5 give a diff of -2, which shows as "5(-2)" with the -2 in red. A
            // skill of 5 or more shows just "5".
            int diff = poisonSkill - data.ContainPoison.SkillLevel;
            if (diff < 0)
            {
                PoisonLevelText.SetText("{0}(<color=#F03232>{1}</color>)", data.ContainPoison.SkillLevel, diff);
            }
            else
            {
                PoisonLevelText.SetText("{0}", data.ContainPoison.SkillLevel);
            }
            // The effect text uses the lower of the two levels. With skill 3 and poison level 5 it
            // describes level 3.
            PoisonEffectText.SetText(data.GetPoisonDetail(Mathf.Min(poisonSkill, data.ContainPoison.SkillLevel)));
            // The use count comes only from the character's skill, not from the poison's level.
            PoisonTimesText.SetText("{0}", SingletonMonoBehaviour<PoisonModel>.Instance.CalcEffectTimes(poisonSkill));
        }
        else
        {
            PoisonNameText.SetText(Singleton<LocalizationManager>.Instance.GetText(ConstText.NoneText));
            PoisonLevelText.SetText(Singleton<LocalizationManager>.Instance.GetText(ConstText.NoneText));
            PoisonEffectText.SetText(Singleton<LocalizationManager>.Instance.GetText(ConstText.NoneText));
            PoisonTimesText.SetText(Singleton<LocalizationManager>.Instance.GetText(ConstText.NoneText));
        }
    }

    private void OnEmpoisonBtn()
    {
        // Both a poison and a target item must be selected before anything happens.
        if (CurPoisonItemID == -1) return;
        if (CurItemID == -1) return;
        ItemData curItemData = SingletonMonoBehaviour<ItemModel>.Instance.GetItemDataByID(CurItemID);
        // If the target already carries an applied poison, a confirm prompt naming the item
        // appears first. The empoison steps then run only from the prompt callback, after the
        // player confirms.
        if (curItemData.ContainPoison != null && curItemData.ContainPoison.EmpoisonChrID != -1)
        {
            Action<bool> callback = (confirm) =>
            {
                if (confirm)
                {
                    // Empoison returns the resulting target item ID, which may differ from the one
                    // passed in. The selection follows it, and the item list is rebuilt before the
                    // detail view reads that ID.
                    CurItemID = SingletonMonoBehaviour<PoisonModel>.Instance.Empoison(CurChrID, CurPoisonItemID, CurItemID, InSchool);
                    ShowPoisonList();
                    ShowItemList(CurItemType);
                    // The poison selection is cleared after applying, so another application needs
                    // a fresh poison choice.
                    ShowPoisonInfo(-1);
                    ShowItemPoisonInfo(CurItemID);
                }
            };
            string content = Singleton<LocalizationManager>.Instance.FormatTextID("990", curItemData.GetName());
            SingletonMonoBehaviour<UIManager>.Instance.OpenUnique(PanelEnum.Prompt, new PromptData()
            {
                Content = content,
                Buttons = PromptButton.Confirm | PromptButton.Cancel,
                Callback = callback,
            });
        }
        else
        {
            // Same steps as the confirmed branch, run immediately when the target has no applied
            // poison.
            CurItemID = SingletonMonoBehaviour<PoisonModel>.Instance.Empoison(CurChrID, CurPoisonItemID, CurItemID, InSchool);
            ShowPoisonList();
            ShowItemList(CurItemType);
            ShowPoisonInfo(-1);
            ShowItemPoisonInfo(CurItemID);
        }
    }

    private void InitItemToggles()
    {
        // Block hands out a pooled list and returns it to the pool when the using block ends.
        using (ListPool<int>.Block(out var allItemTypes))
        {
            // -1 stands for the "all" category and is always added first.
            allItemTypes.Add(-1);
            foreach (var pair in SingletonMonoBehaviour<ItemModel>.Instance.mGameData.ItemSubTypeInfoMap)
            {
                // Only parent types with at least one empoisonable subtype get a toggle; the
                // Contains check adds each parent type once.
                if (pair.Value.EnableEmpoison)
                {
                    if (!allItemTypes.Contains(pair.Value.ParentType))
                    {
                        allItemTypes.Add(pair.Value.ParentType);
                    }
                }
            }
            // The "all" entry sorts first, and the rest sort by SortID. For example, types with
            // SortID 20 and 10 end up as -1, then the type with SortID 10, then the type with
            // SortID 20.
            allItemTypes.Sort((id1, id2) =>
            {
                if (id1 == -1) return -1;
                else if (id2 == -1) return 1;
                else
                {
                    var info1 = SingletonMonoBehaviour<ItemModel>.Instance.GetItemTypeInfo(id1);
                    var info2 = SingletonMonoBehaviour<ItemModel>.Instance.GetItemTypeInfo(id2);
                    return info1.SortID.CompareTo(info2.SortID);
                }
            });
            for (int i = 0; i < allItemTypes.Count; i++)
            {
                int typeID = allItemTypes[i];
                // Toggles are created in sorted order, so item 0 is the "all" toggle that Show
                // switches on.
                TransformContainer container = mContainer[ToggleList.InstantiateItem(-1)];
                if (typeID != -1)
                {
                    var typeInfo = SingletonMonoBehaviour<ItemModel>.Instance.GetItemTypeInfo(typeID);
                    container["Name"].TextMeshProUGUI.text = Singleton<LocalizationManager>.Instance.GetText(typeInfo.NameID);
                }
                else
                {
                    container["Name"].TextMeshProUGUI.text = Singleton<LocalizationManager>.Instance.GetText(ConstText.AllText);
                }
                // typeID is a fresh local on each loop pass, so each closure filters by its own
                // category.
                container.SetToggleOnValueChanged((isOn) =>
                {
                    if (isOn)
                    {
                        ShowItemList(typeID);
                    }
                });
            }
        }
    }

    private void ShowItemList(int itemType)
    {
        CurItemType = itemType;
        ItemIDList.Clear();
        if (InSchool)
        {
            // The "all" view and type 2 both include items equipped on player characters; in
            // school, only characters for which IsInSchool returns true are included.
            if (CurItemType == -1 || CurItemType == 2)
            {
                foreach (int chrID in SingletonMonoBehaviour<CharacterModel>.Instance.mUserData.PlayerChrIDList)
                {
                    Character chr = SingletonMonoBehaviour<CharacterModel>.Instance.GetChrByID(chrID);
                    if (!chr.IsInSchool()) continue;
                    foreach (var pair in chr.EquipMap)
                    {
                        if (SingletonMonoBehaviour<PoisonModel>.Instance.IsItemCanEmpoison(pair.Value))
                        {
                            ItemIDList.Add(pair.Value);
                        }
                    }
                }
            }
            // The "all" view scans every inventory list in the vault; any other type reads only
            // that type's list.
            if (CurItemType == -1)
            {
                foreach (var pair in SingletonMonoBehaviour<ItemModel>.Instance.Inventory[InventoryType.Vault])
                {
                    foreach (int itemID in pair.Value)
                    {
                        if (SingletonMonoBehaviour<PoisonModel>.Instance.IsItemCanEmpoison(itemID))
                        {
                            ItemIDList.Add(itemID);
                        }
                    }
                }
            }
            else
            {
                InventoryList itemList = SingletonMonoBehaviour<ItemModel>.Instance.Inventory[InventoryType.Vault].GetInventoryList(CurItemType);
                foreach (int itemID in itemList)
                {
                    if (SingletonMonoBehaviour<PoisonModel>.Instance.IsItemCanEmpoison(itemID))
                    {
                        ItemIDList.Add(itemID);
                    }
                }
            }
        }
        else
        {
            // Outside school, equipped items come from the dispatched characters instead, with no
            // school check.
            if (CurItemType == -1 || CurItemType == 2)
            {
                foreach (int chrID in SingletonMonoBehaviour<MapModel>.Instance.mUserData.DispatchedChrIDList)
                {
                    Character chr = SingletonMonoBehaviour<CharacterModel>.Instance.GetChrByID(chrID);
                    foreach (var pair in chr.EquipMap)
                    {
                        if (SingletonMonoBehaviour<PoisonModel>.Instance.IsItemCanEmpoison(pair.Value))
                        {
                            ItemIDList.Add(pair.Value);
                        }
                    }
                }
            }
            if (CurItemType == -1)
            {
                foreach (var pair in SingletonMonoBehaviour<ItemModel>.Instance.Inventory[InventoryType.Backpack])
                {
                    foreach (int itemID in pair.Value)
                    {
                        if (SingletonMonoBehaviour<PoisonModel>.Instance.IsItemCanEmpoison(itemID))
                        {
                            ItemIDList.Add(itemID);
                        }
                    }
                }
            }
            else
            {
                InventoryList itemList = SingletonMonoBehaviour<ItemModel>.Instance.Inventory[InventoryType.Backpack].GetInventoryList(CurItemType);
                foreach (int itemID in itemList)
                {
                    if (SingletonMonoBehaviour<PoisonModel>.Instance.IsItemCanEmpoison(itemID))
                    {
                        ItemIDList.Add(itemID);
                    }
                }
            }
        }
        // Items that pass IsItemCanEmpoison on both the equipped and the inventory scan appear
        // twice.
        ItemList.SetDynamicTotalCount(ItemIDList.Count);
    }

    private void InitItem(Transform transform, int index)
    {
        var itemData = SingletonMonoBehaviour<ItemModel>.Instance.GetItemDataByID(ItemIDList[index]);
        TransformContainer container = mContainer[transform];
        int instID = transform.GetInstanceID();
        UIItemData itemUI;
        if (!UIItemDataMap.TryGetValue(instID, out itemUI))
        {
            itemUI = transform.GetComponent<UIItemData>();
            UIItemDataMap[instID] = itemUI;
            itemUI.onClick = OnItemClick;
        }
        itemUI.SetItemID(itemData.ID);
        // Mark is shown when the item already carries an applied poison, using the same
        // EmpoisonChrID test as elsewhere.
        container["Mark"].Active = itemData.ContainPoison != null && itemData.ContainPoison.EmpoisonChrID != -1;
        // Only a wearer ID above zero names a wearer; the null-conditional call sets null text if
        // the character lookup fails.
        int wearerID = itemData.GetProperty(ItemProperty.WearerID, true);
        if (wearerID > 0)
        {
            Character wearer = SingletonMonoBehaviour<CharacterModel>.Instance.GetChrByID(wearerID);
            container["EquipChr"].TextMeshProUGUI.SetText(wearer?.GetName());
        }
        else
        {
            container["EquipChr"].TextMeshProUGUI.SetText(string.Empty);
        }
    }

    private void OnItemClick(int itemID)
    {
        ShowItemPoisonInfo(itemID);
    }

    private void ShowItemPoisonInfo(int itemID)
    {
        // The selection is stored before the lookup, so an unknown ID still becomes the current
        // target while the view shows the none text.
        CurItemID = itemID;
        ItemData itemData = SingletonMonoBehaviour<ItemModel>.Instance.GetItemDataByID(itemID);
        if (itemData != null)
        {
            ItemNameText.SetText(itemData.GetName());
            // The detail panel opens only when the tooltip calls this function, and it binds to
            // the item data captured here.
            Func<PanelBase> show = () =>
            {
                ItemDetailUIArgs args = ItemDetailUIArgs.Get();
                args.Item = itemData;
                PanelBase panel = SingletonMonoBehaviour<UIManager>.Instance.OpenUnique(PanelEnum.ItemDetail, args);
                return panel;
            };
            ItemTooltip.InitFixedPositionPanel(PanelEnum.ItemDetail, show);
            // For an applied poison, the stored level and remaining uses are shown directly; the
            // character's skill does not enter into it, unlike the poison preview.
            if (itemData.ContainPoison != null && itemData.ContainPoison.EmpoisonChrID != -1)
            {
                ItemPoisonLevelText.SetText("{0}", itemData.ContainPoison.SkillLevel);
                ItemPoisonEffectText.SetText(itemData.GetPoisonDetail(itemData.ContainPoison.SkillLevel));
                ItemPoisonTimesText.SetText("{0}", itemData.ContainPoison.RemainTimes);
            }
            else
            {
                ItemPoisonLevelText.SetText(Singleton<LocalizationManager>.Instance.GetText(ConstText.NoneText));
                ItemPoisonEffectText.SetText(Singleton<LocalizationManager>.Instance.GetText(ConstText.NoneText));
                ItemPoisonTimesText.SetText(Singleton<LocalizationManager>.Instance.GetText(ConstText.NoneText));
            }
        }
        else
        {
            // With no item the tooltip is torn down, so it cannot open details for a stale item.
            ItemTooltip.UnInit();
            ItemNameText.SetText(Singleton<LocalizationManager>.Instance.GetText(ConstText.NoneText));
            ItemPoisonLevelText.SetText(Singleton<LocalizationManager>.Instance.GetText(ConstText.NoneText));
            ItemPoisonEffectText.SetText(Singleton<LocalizationManager>.Instance.GetText(ConstText.NoneText));
            ItemPoisonTimesText.SetText(Singleton<LocalizationManager>.Instance.GetText(ConstText.NoneText));
        }
    }

    #region Button Callback
    private void OnCloseBtn()
    {
        // Closing goes through UIManager, which handles the panel's hide instead of the panel
        // hiding itself.
        SingletonMonoBehaviour<UIManager>.Instance.Close(this);
    }
    #endregion
}
