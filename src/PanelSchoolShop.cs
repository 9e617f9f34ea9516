/*
 * Drives the building panel for one school shop. Show reads the building ID from its first
 * argument and fills two views from SchoolShopModel: an info block (assigned character, map and
 * region stats, shop type, income) and a virtualized goods list. It then subscribes to goods and
 * income events, which the handlers filter by that ID. Buttons dispatch or recall a character, set
 * or change the shop type, or open goods settings, and each model change is followed by a rerender
 * of the affected parts. Hide releases what Show acquired, so the two calls must stay paired.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

public class PanelSchoolShop : PanelBase
{
    public ItemList mGoodsItemList;
    public PanelBuildingRecord mBuildingRecord;
    /// <summary>
    /// Fixed slots read by index: 0 character name, 1 map name, 2 pedestrian volume, 3 consumption
    /// level, 4 shop type name, 5 and 6 today's and yesterday's income, 7 goods type name; the
    /// array needs at least eight entries.
    /// </summary>
    public TMPro.TextMeshProUGUI[] InfoTexts;
    public PanelBuildingRoot BuildingRoot;

    public Button DispatchBtn;
    public Button RecallBtn;

    /// <summary>
    /// Building whose shop is shown; set in Show and used for every model lookup and to filter
    /// incoming events.
    /// </summary>
    private int mBuildingID;

    /// <summary>
    /// Stored once in Init so the same delegate instances are handed to the dispatch and type
    /// pickers each time.
    /// </summary>
    private Action<List<int>> ScheduleChrCallback;
    private Action<int> mSetTypeCallback;

    private CharacterImageItem ImageItem;

    /// <summary>
    /// Maps a goods row's transform instance ID to the item ID it currently shows, so a recycled
    /// row's tooltip reads the current item when it opens. Borrowed from DictionaryPool in Show and
    /// returned in Hide.
    /// </summary>
    private Dictionary<int, int> UIItemIDMap;

    /// <summary>
    /// Display names and transform names are paired by index when passed to BuildingRoot, so both
    /// arrays must keep the same length and order.
    /// </summary>
    private string[] ContentRootNames = new string[] { "介绍", "店铺", "记录" };
    private string[] ContentRootTransNames = new string[] { "SummaryRoot", "MainRoot", "PanelBuildingRecord" };
    /// <summary>
    /// Wires buttons and the goods row builder once; Show and Hide may then run repeatedly without
    /// adding listeners twice.
    /// </summary>
    public override void Init(params object[] args)
    {
        mBuildingRecord.Init(this);

        mContainer["PanelBuildingRoot/bg/ContentRoot/MainRoot/ShopInfoRoot/BottomRoot/SetTypeBtn"].SetButtonOnClick(OnSetTypeBtnClick);
        mContainer["PanelBuildingRoot/bg/ContentRoot/MainRoot/ShopInfoRoot/BottomRoot/ChangeTypeBtn"].SetButtonOnClick(OnChangeTypeBtnClick);
        mContainer["PanelBuildingRoot/bg/ContentRoot/MainRoot/ShopInfoRoot/BottomRoot/SetGoodsBtn"].SetButtonOnClick(OnSetGoodsBtn);
        DispatchBtn.onClick.AddListener(OnScheduleChrBtnClick);
        RecallBtn.onClick.AddListener(OnUnScheduleChrBtnClick);
        mGoodsItemList.Init(InitGoodsItem);

        ScheduleChrCallback = OnScheduleChrCallback;
        mSetTypeCallback = SetTypeCallback;
    }

    public override void Show(params object[] args)
    {
        UIItemIDMap = DictionaryPool<int, int>.Get();

        // Reads the shop data when clicked rather than now, so a later dispatch or recall is
        // reflected; does nothing if no character matches.
        Action clickAction = () =>
        {
            var tmp = SingletonMonoBehaviour<SchoolShopModel>.Instance.GetShopData(mBuildingID);
            var chr = SingletonMonoBehaviour<CharacterModel>.Instance.GetChrByID(tmp.ChrID);
            if (chr == null)
                return;
            SingletonMonoBehaviour<UIManager>.Instance.OpenUnique(PanelEnum.CharacterDetailWithList, null, tmp.ChrID, UIAccess.Normal);
        };

        ImageItem = CharacterImageItem.Get(mContainer["PanelBuildingRoot/bg/ContentRoot/MainRoot/ShopInfoRoot/Item/content/ImageItem"].transform, 0.32f, clickAction);

        // args[0] must be a boxed int; the cast throws otherwise. The calls below all read this
        // field, so it is set before them.
        mBuildingID = (int)args[0];

        BuildingRoot.Init(this, mBuildingID, ContentRootNames, ContentRootTransNames);

        mBuildingRecord.Show(mBuildingID);

        UpdateShopInfo();
        // reset is true so a freshly shown list starts from its first row.
        UpdateGoodsList(true);

        // Subscribed after the first render; the handlers ignore events for other buildings.
        EventDispatcher.AddListener<int>("SchoolShop.UpdateGoodsList", OnUpdateGoodsList);
        EventDispatcher.AddListener<int>("SchoolShop.UpdateIncome", OnUpdateIncome);
    }

    public override void Refresh(params object[] args)
    {
    }

    public override void Hide()
    {
        // The list is emptied before the map its rows fill is returned to the pool.
        mGoodsItemList.SetDynamicTotalCount(0, false);

        DictionaryPool<int, int>.Recycle(UIItemIDMap);

        ImageItem.Dispose();

        mBuildingRecord.Hide();

        BuildingRoot.UnInit();

        EventDispatcher.RemoveListener<int>("SchoolShop.UpdateGoodsList", OnUpdateGoodsList);
        EventDispatcher.RemoveListener<int>("SchoolShop.UpdateIncome", OnUpdateIncome);
    }

    /// <summary>
    /// Only the record is torn down here; everything else Show acquired is released in Hide.
    /// </summary>
    public override void UnInit()
    {
        mBuildingRecord.UnInit();
    }

    private void OnUpdateIncome(int buildingID)
    {

        if (mBuildingID == buildingID)
        {
            var shopData = SingletonMonoBehaviour<SchoolShopModel>.Instance.GetShopData(mBuildingID);
            UpdateIncome(shopData);
        }
    }

    private void UpdateShopInfo()
    {

        var shopData = SingletonMonoBehaviour<SchoolShopModel>.Instance.GetShopData(mBuildingID);

        var chr = SingletonMonoBehaviour<CharacterModel>.Instance.GetChrByID(shopData.ChrID);
        // With no assigned character, the portrait block and the recall button are hidden.
        if (chr != null)
        {
            InfoTexts[0].SetText(chr.GetName());
            mContainer["PanelBuildingRoot/bg/ContentRoot/MainRoot/ShopInfoRoot/Item/content"].Active = true;
            ImageItem.SetCharacterImageSet(chr, false);
            RecallBtn.gameObject.SetActive(true);
        }
        else
        {
            mContainer["PanelBuildingRoot/bg/ContentRoot/MainRoot/ShopInfoRoot/Item/content"].Active = false;
            RecallBtn.gameObject.SetActive(false);
        }

        var regionInfo = SingletonMonoBehaviour<CommonRegionModel>.Instance.GetRegionInfo(shopData.CommonRegionID);
        var mapInfo = SingletonMonoBehaviour<MapModel>.Instance.GetMapInfo(regionInfo.MapID);
        InfoTexts[1].SetText(mapInfo.GetName());
        InfoTexts[2].SetText("{0}", regionInfo.PedestrianVolume);
        InfoTexts[3].SetText("{0}", regionInfo.Consumptionlevel);

        var shopType = shopData.Type;
        // A negative type means none is chosen yet. In that case only SetTypeBtn shows and both
        // type texts read the none text. Once a type exists, ChangeTypeBtn and SetGoodsBtn replace
        // it and the title uses the type's name.
        if (shopType >= 0)
        {
            InfoTexts[4].SetText(SingletonMonoBehaviour<SchoolShopModel>.Instance.GetShopTypeName(shopType));

            var goodsType = SingletonMonoBehaviour<SchoolShopModel>.Instance.GetShopGoodsType(shopType);
            var itemInfo = SingletonMonoBehaviour<ItemModel>.Instance.GetItemTypeInfo(goodsType);

            InfoTexts[7].SetText(Singleton<LocalizationManager>.Instance.GetText(itemInfo.NameID));

            mContainer["PanelBuildingRoot/bg/ContentRoot/MainRoot/ShopInfoRoot/BottomRoot/SetTypeBtn"].Active = false;
            mContainer["PanelBuildingRoot/bg/ContentRoot/MainRoot/ShopInfoRoot/BottomRoot/ChangeTypeBtn"].Active = true;
            mContainer["PanelBuildingRoot/bg/ContentRoot/MainRoot/ShopInfoRoot/BottomRoot/SetGoodsBtn"].Active = true;
            BuildingRoot.TitleText.text = Singleton<LocalizationManager>.Instance.GetText(SingletonMonoBehaviour<SchoolShopModel>.Instance.mGameData.ShopTypeNameMap[shopType]);
        }
        else
        {
            InfoTexts[4].SetText(Singleton<LocalizationManager>.Instance.GetText(ConstText.NoneText));
            InfoTexts[7].SetText(Singleton<LocalizationManager>.Instance.GetText(ConstText.NoneText));

            mContainer["PanelBuildingRoot/bg/ContentRoot/MainRoot/ShopInfoRoot/BottomRoot/SetTypeBtn"].Active = true;
            mContainer["PanelBuildingRoot/bg/ContentRoot/MainRoot/ShopInfoRoot/BottomRoot/ChangeTypeBtn"].Active = false;
            mContainer["PanelBuildingRoot/bg/ContentRoot/MainRoot/ShopInfoRoot/BottomRoot/SetGoodsBtn"].Active = false;
            BuildingRoot.UpdateTitle();
        }

        UpdateIncome(shopData);
    }

    /// <summary>
    /// Also called directly by the income event handler, so income refreshes without rerendering
    /// the rest.
    /// </summary>
    private void UpdateIncome(SchoolShopData shopData)
    {
        InfoTexts[5].SetText("{0}", shopData.IncomeToday);
        InfoTexts[6].SetText("{0}", shopData.IncomeYesterday);
    }

    private void OnUpdateGoodsList(int buildingID)
    {
        if (buildingID != mBuildingID)
            return;

        UpdateGoodsList(false);
    }

    private void UpdateGoodsList(bool reset)
    {
        var shopData = SingletonMonoBehaviour<SchoolShopModel>.Instance.GetShopData(mBuildingID);

        if (shopData != null)
        {
            // Walks backwards so RemoveAt never shifts entries not yet visited. IDs with no item
            // are removed from the shop's own list: for example, [5, 9, 12] with 9 missing becomes
            // [5, 12], and the list is told to show 2 rows.
            for (int i = shopData.GoodsList.Count - 1; i >= 0; --i)
            {
                var item = SingletonMonoBehaviour<ItemModel>.Instance.GetItemDataByID(shopData.GoodsList[i]);
                if (item == null)
                {
                    shopData.GoodsList.RemoveAt(i);
                }
            }
            mGoodsItemList.SetDynamicTotalCount(shopData.GoodsList.Count, reset);
        }
        else
        {
            // A missing shop shows an empty list instead of failing.
            mGoodsItemList.SetDynamicTotalCount(0, reset);
        }

    }

    /// <summary>
    /// Row builder called by the list with a row transform and its index into GoodsList; does
    /// nothing while the panel is closed.
    /// </summary>
    private void InitGoodsItem(Transform trans, int index)
    {
        if (!isOpen)
            return;

        var container = mContainer[trans];
        var shopData = SingletonMonoBehaviour<SchoolShopModel>.Instance.GetShopData(mBuildingID);

        var item = SingletonMonoBehaviour<ItemModel>.Instance.GetItemDataByID(shopData.GoodsList[index]);
        container["Name"].TextMeshProUGUI.text = item.GetName();
        item.SetAmountText(container["Amount"].TextMeshProUGUI);

        ItemInfo itemInfo;
        // The quality icon shows only when the item info is found and its Type is 2 or 7;
        // otherwise the slot is hidden.
        if (SingletonMonoBehaviour<ItemModel>.Instance.TryGetItemInfo(item.InfoID, out itemInfo)
            && (itemInfo.Type == 2 || itemInfo.Type == 7))
        {
            container["Quality"].Active = true;
            SingletonMonoBehaviour<ItemModel>.Instance.SetItemIcon(itemInfo, item, container["Quality"].Image);
        }
        else
        {
            container["Quality"].Active = false;
        }

        int instanceID = container.transform.GetInstanceID();


        // A tooltip is registered once per row transform. Later calls only overwrite the map entry
        // below, so a reused row's tooltip opens the detail for the item it now shows, or nothing
        // if the entry is gone.
        if (!UIItemIDMap.ContainsKey(instanceID))
        {
            Func<PanelBase> action = () =>
            {
                int itemID;
                if (UIItemIDMap.TryGetValue(instanceID, out itemID))
                {
                    var item2 = SingletonMonoBehaviour<ItemModel>.Instance.GetItemDataByID(itemID);
                    var args = ItemDetailUIArgs.Get();
                    args.Item = item2;
                    args.EnableAltKey = true;
                    var p = SingletonMonoBehaviour<UIManager>.Instance.OpenUnique(PanelEnum.ItemDetail, args);
                    return p;
                }
                return null;
            };


            container.ToolTip.InitFixedPositionPanel(PanelEnum.ItemDetail, action);
        }

        UIItemIDMap[instanceID] = item.ID;

    }

    private void OnScheduleChrBtnClick()
    {
        // The chosen character IDs come back through ScheduleChrCallback.
        SingletonMonoBehaviour<CharacterModel>.Instance.OpenDispatchWorkUI(26, 1, true, true, ScheduleChrCallback, true);
    }

    private void OnUnScheduleChrBtnClick()
    {
        SingletonMonoBehaviour<SchoolShopModel>.Instance.UnScheduleShopChr(mBuildingID);
        UpdateShopInfo();
    }

    private void OnScheduleChrCallback(List<int> chrIDList)
    {
        // An empty selection changes nothing. Otherwise the current character is unscheduled
        // before the first chosen ID is scheduled; any further IDs are ignored.
        if (chrIDList.Count > 0)
        {
            SingletonMonoBehaviour<SchoolShopModel>.Instance.UnScheduleShopChr(mBuildingID);

            int id = chrIDList[0];
            SingletonMonoBehaviour<SchoolShopModel>.Instance.ScheduleChr(mBuildingID, id);
            UpdateShopInfo();
        }
    }

    private void OnSetTypeBtnClick()
    {
        // Set and change open the same type picker, anchored to the pressed button; the chosen
        // type returns through SetTypeCallback.
        SingletonMonoBehaviour<UIManager>.Instance.OpenUnique(PanelEnum.ChangeShopType, mContainer["PanelBuildingRoot/bg/ContentRoot/MainRoot/ShopInfoRoot/BottomRoot/SetTypeBtn"].rectTransform, mSetTypeCallback);
    }

    private void OnChangeTypeBtnClick()
    {
        SingletonMonoBehaviour<UIManager>.Instance.OpenUnique(PanelEnum.ChangeShopType, mContainer["PanelBuildingRoot/bg/ContentRoot/MainRoot/ShopInfoRoot/BottomRoot/ChangeTypeBtn"].rectTransform, mSetTypeCallback);
    }

    private void SetTypeCallback(int value)
    {
        var shopData = SingletonMonoBehaviour<SchoolShopModel>.Instance.GetShopData(mBuildingID);

        // Picking the current type again is ignored. A new type rerenders the info block and
        // resets the goods list to its top.
        if (shopData.Type == value)
            return;


        SingletonMonoBehaviour<SchoolShopModel>.Instance.SetShopType(mBuildingID, value);
        UpdateShopInfo();
        UpdateGoodsList(true);
    }

    private void OnSetGoodsBtn()
    {
        // Opens goods settings for this building; goods changes reach this panel through the
        // SchoolShop.UpdateGoodsList listener added in Show.
        SingletonMonoBehaviour<UIManager>.Instance.OpenUnique(PanelEnum.GoodsSetting, mBuildingID, true);
    }
}
