/*
 * Prepares a character's stable schedule. Show takes the character ID in args[0] and rents FoodMap
 * from a pool. It picks vault food up to the capacity in StableModel's game data, lists it, and
 * builds area toggles whose choice is written straight into the user data. Moral toggles set a
 * type equal to their index. Confirming, by button or OnConfirm, moves the chosen food to
 * preparation, schedules the character with that type and closes the panel. Hide returns FoodMap
 * to the pool, so it is only valid between Show and Hide.
 */
using UnityEngine;
using System.Collections.Generic;
using Custom;
using UnityEngine.UI;
using TMPro;
using UnityEngine.Events;

public class PanelStablePrepare : PanelBase
{
    [SerializeField]
    private List<Toggle> m_MoralToggles;

    public ItemList FoodItemList;
    public ItemList AreaItemList;

    [SerializeField]
    private TextMeshProUGUI m_ChrNameText;
    [SerializeField]
    private TextMeshProUGUI m_WalletText;
    [SerializeField]
    private TextMeshProUGUI m_AreaNameText;

    /// <summary>
    /// Item ID to the amount chosen for preparation; only InitFood fills it, and listing and
    /// confirming read it.
    /// </summary>
    private Dictionary<int, int> FoodMap;

    int mCurChrID;

    int m_MoralType;//道德类型
    public override void Init(params object[] args)
    {
        mContainer["ConfirmBtn"].SetButtonOnClick(OnConfirmBtnClick);
        mContainer["CancelBtn"].SetButtonOnClick(OnCancel);

        FoodItemList.Init(null);
        AreaItemList.Init(null);
        int count = m_MoralToggles.Count;

        for (int i = 0; i < count; i++)
        {
            // The loop variable is copied so each listener keeps its own index; the handler reacts
            // only to a toggle turning on, so the type switched off is ignored.
            int type = i;
            m_MoralToggles[i].onValueChanged.AddListener((bool isOn) =>
            {
                if (isOn)
                {
                    OnMoralToggle(type);
                }
            });
        }
    }

    public override void Show(params object[] args)
    {
        FoodMap = DictionaryPool<int, int>.Get();
        mCurChrID = (int)args[0];
        // SetIsOnWithoutNotify raises no listener, so the type is reset here by hand to match the
        // first toggle.
        m_MoralType = 0;
        m_MoralToggles[0].SetIsOnWithoutNotify(true);
        //参与面板展示的食品
        InitFood();
        //单个食物准备条件
        ShowInfo();
        //更新区域
        UpdateAreaList();
    }

    public override void Refresh(params object[] args)
    {

    }

    public override void Hide()
    {
        DictionaryPool<int, int>.Recycle(FoodMap);
    }

    public override void UnInit()
    {
    }
    
    /// <summary>
    /// Shows the character name, the preparation wallet and the name of the area stored in
    /// mPrepareArea; UpdateAreaList, which Show runs next, then replaces that name with the first
    /// area's.
    /// </summary>
    private void ShowInfo()
    {
        Character chr = CharacterModel.Instance.GetChrByID(mCurChrID);
        m_ChrNameText.SetText(chr.GetName());
        m_WalletText.SetText("{0}", StableModel.Instance.mUserData.mPrepareWallet);
        var currentAreaInfo = StableModel.Instance.GetAreaInfo(StableModel.Instance.mUserData.mPrepareArea);
        m_AreaNameText.text = currentAreaInfo.GetName();
    }

    /// <summary>
    /// Builds one toggle per area from GetAllAreaDataMap. Each gets a tooltip: localized line
    /// "2002" plus the sleep cost, then "2003" plus the main alliance names joined by "、", or "-"
    /// when the list is null. An empty but non-null list appends nothing.
    /// </summary>
    private void UpdateAreaList()
    {
        AreaItemList.Clear();
        var areaMap = StableModel.Instance.GetAllAreaDataMap();
        foreach (var item in areaMap)
        {
            var areaInfo = StableModel.Instance.GetAreaInfo(item.Key);
            var btn = mContainer[AreaItemList.InstantiateItem()];
            btn["Name"].TextMeshProUGUI.text = areaInfo.GetName();
            btn.Toggle.SetIsOnWithoutNotify(false);

            btn.SetToggleOnValueChanged((isOn) =>
            {
                if (isOn)
                {
                    StableModel.Instance.mUserData.mPrepareArea = item.Key;
                    m_AreaNameText.text = areaInfo.GetName();
                }
            });

            var sb = Util.GetStringBuilder();
            sb.Append(Singleton<LocalizationManager>.Instance.GetText("2002")).Append(areaInfo.SleepCost.ToString()).Append("\n");
            sb.Append(Singleton<LocalizationManager>.Instance.GetText("2003"));
            if (areaInfo.MainAllianceList != null)
            {
                for (int i = 0; i < areaInfo.MainAllianceList.Count; i++)
                {
                    var alliance = AllianceModel.Instance.GetAllianceInfo(areaInfo.MainAllianceList[i]);
                    sb.Append(alliance.GetName());
                    if (i != areaInfo.MainAllianceList.Count - 1)
                    {
                        sb.Append("、");
                    }
                }
            }
            else
            {
                sb.Append("-");
            }

            btn.ToolTip.InitFixedPositionPanel(PanelEnum.ToolTip, sb.ToString());

            Util.RecycleStringBuiler(sb);
        }
        // The first item is turned on silently and its listener invoked by hand, so on every Show
        // the first area in the map becomes mPrepareArea, whatever it held before.
        mContainer[AreaItemList.GetItem(0)].Toggle.SetIsOnWithoutNotify(true);
        mContainer[AreaItemList.GetItem(0)].Toggle.onValueChanged?.Invoke(true);
    }

    /// <summary>
    /// Reuses rows by position, creates missing ones, then trims surplus from the end; with 5 rows
    /// and 3 foods, rows 0 to 2 are rewritten and 2 rows removed.
    /// </summary>
    public void ShowFoodList()
    {
        int item = 0; //道具展示Index

        foreach (KeyValuePair<int, int> value in FoodMap)
        {
            ItemData item2 = ItemModel.Instance.GetItemDataByID(value.Key);
            TransformContainer container;
            if (FoodItemList.Count > item)
            {
                container = mContainer[FoodItemList.GetItem(item)];
            }
            else
            {
                container = mContainer[FoodItemList.InstantiateItem()];
            }
            container.TextMeshProUGUI.text = Singleton<LocalizationManager>.Instance.Format("{0}×{1}", item2.GetName(), value.Value.ToString());

            item++;
        }
        int removeCount = FoodItemList.Count - item;
        for (int i = 0; i < removeCount; i++)
        {
            FoodItemList.RemoveItem(FoodItemList.Count - 1);
        }
    }

    /// <summary>
    /// Every FoodMap entry is moved into preparation before the character is scheduled.
    /// </summary>
    private void OnConfirmBtnClick()
    {
        foreach (KeyValuePair<int, int> value in FoodMap)
        {
            ItemData item2 = ItemModel.Instance.GetItemDataByID(value.Key);
            StableModel.Instance.FoodInventoryToPrepare(item2, value.Value);
        }
        //日程写入
        StableModel.Instance.ScheduleChr(mCurChrID, m_MoralType);
        //面板关闭
        UIManager.Instance.Close(this);
    }

    /// <summary>
    /// Keeps vault items whose info exists, whose ResourceType property is 3 and whose
    /// ContainPoison is null. It sorts them by the SetFood setting, then takes amounts until the
    /// capacity budget runs out.
    /// </summary>
    private void InitFood()
    {
        //仓库 参与选择的食物种类
        int maxFoodTypeNum = StableModel.Instance.mGameData.FoodCapacity;//最大参与选择食物种类
        InventoryList inventoryList = ItemModel.Instance.Inventory[InventoryType.Vault].GetInventoryList(4);
        using (ListPool<ItemData>.Block(out var itemList))
        {
            foreach (var itemID in inventoryList)
            {
                ItemData itemData = ItemModel.Instance.GetItemDataByID(itemID);
                if (ItemModel.Instance.TryGetItemInfo(itemData?.InfoID, out var itemInfo)
                    && itemInfo.GetProperty(ItemProperty.ResourceType) == 3
                    && itemData.ContainPoison == null)
                {
                    itemList.Add(itemData);
                }
            }
             
            // SetFood 0 puts lower grade first among equal preference; any other value puts higher
            // grade first.
            if (StableModel.Instance.mUserData.SetFood == 0)
            {
                //逆序
                itemList.Sort(SortChosenFoodReverse);
            }
            else
            {
                //顺序
                itemList.Sort(SortChosenFood);
            }

            // The budget counts units, not kinds. With capacity 10 and amounts 4, 3, 8, entries
            // get 4 and 3, then the third gets the remaining 3 and the loop stops. A capacity of 0
            // adds the first item with amount 0.
            foreach (var itemData in itemList)
            {
                if (itemData.Amount >= maxFoodTypeNum)
                {
                    FoodMap.Add(itemData.ID, maxFoodTypeNum);
                    break;
                }
                else
                {
                    FoodMap.Add(itemData.ID, itemData.Amount);
                    maxFoodTypeNum -= itemData.Amount;
                }
            }
        }

        //展示参与的食物
        ShowFoodList();
    }

    /// <summary>
    /// Orders by preference flag, highest first, and on a tie by grade, highest first; the
    /// character and both infos are looked up again on every comparison.
    /// </summary>
    private int SortChosenFood(ItemData food1, ItemData food2)
    {
        Character chr = CharacterModel.Instance.GetChrByID(mCurChrID);
        ItemModel.Instance.TryGetItemInfo(food1.InfoID, out var itemInfo1);
        ItemModel.Instance.TryGetItemInfo(food2.InfoID, out var itemInfo2);
        int itemFlag1 = chr.GetItemPreferenceFlag(itemInfo1.SubType);
        int itemFlag2 = chr.GetItemPreferenceFlag(itemInfo2.SubType);
        if (itemFlag1 == itemFlag2)
        {
            return -itemInfo1.Grade.CompareTo(itemInfo2.Grade);
        }
        else
        {
            return itemFlag2.CompareTo(itemFlag1);
        }
    }

    /// <summary>
    /// Same preference order as SortChosenFood, but ties put the lower grade first.
    /// </summary>
    private int SortChosenFoodReverse(ItemData food1, ItemData food2)
    {
        Character chr = CharacterModel.Instance.GetChrByID(mCurChrID);
        ItemModel.Instance.TryGetItemInfo(food1.InfoID, out var itemInfo1);
        ItemModel.Instance.TryGetItemInfo(food2.InfoID, out var itemInfo2);
        int itemFlag1 = chr.GetItemPreferenceFlag(itemInfo1.SubType);
        int itemFlag2 = chr.GetItemPreferenceFlag(itemInfo2.SubType);
        if (itemFlag1 == itemFlag2)
        {
            return itemInfo1.Grade.CompareTo(itemInfo2.Grade);
        }
        else
        {
            return itemFlag2.CompareTo(itemFlag1);
        }
    }
    private void OnMoralToggle(int type)
    {
        m_MoralType = type;
    }

    public override void OnConfirm()
    {
        OnConfirmBtnClick();
    }
}
