/*
 * Edits the region data held by CommonRegionModel through three lists: all regions, shop maps, and
 * the regions assigned to the selected shop map. Toggling a region row stores its ID in
 * mCurRegionID and fills the detail fields. The end-edit and dropdown handlers then look the
 * region up again by that ID and write into the returned object. Toggling a shop row stores
 * mCurShopMapID and rebuilds the shop region list. The add-to-shop button pairs the two current
 * IDs.
 */
using System.Collections.Generic;
using TMPro;
using UnityEngine.UI;

/// <summary>
/// Editor panel for common map regions (ID, map, type, price, area IDs) and for the list of regions
/// each shop map offers.
/// </summary>
public class PanelEditorCommonRegion : PanelBase
{
    private ItemList mRegionItemList;
    /// <summary>
    /// ID of the region shown in the detail fields; null until a region row is toggled on.
    /// </summary>
    private string mCurRegionID;

    private ItemList mShopItemList;
    /// <summary>
    /// Map ID of the last toggled-on shop row; it stays null until a shop is chosen, and while it
    /// is null the add-to-shop button passes null to the model.
    /// </summary>
    private string mCurShopMapID;

    private ItemList mShopRegionItemList;

    /// <summary>
    /// IDInputField and MapIDInputField get no handler here, so they only display values set
    /// through SetIDBtn and SetMapIDBtn; price, area IDs and type are written on end edit or
    /// dropdown change.
    /// </summary>
    public override void Init(params object[] args)
    {
        mRegionItemList = mContainer["RegionItemList"].ItemList;
        mShopItemList = mContainer["ShopItemList"].ItemList;
        mShopRegionItemList = mContainer["ShopRegionItemList"].ItemList;
        var regionInfoRoot = mContainer["RegionInfoRoot"];
        regionInfoRoot["SetIDBtn"].SetButtonOnClick(OnSetIDBtnClick);
        regionInfoRoot["SetMapIDBtn"].SetButtonOnClick(OnSetMapIDBtnClick);
        regionInfoRoot["PriceInputField"].SetInputFieldOnEndEdit(OnPriceInputFieldEndEdit);
        regionInfoRoot["ForestInputField"].SetInputFieldOnEndEdit(OnForestInputFieldEndEdit);
        regionInfoRoot["StopeInputField"].SetInputFieldOnEndEdit(OnStopeInputFieldEndEdit);
        regionInfoRoot["StableInputField"].SetInputFieldOnEndEdit(OnStableInputFieldEndEdit);
        regionInfoRoot["TypeDropdown"].SetDropdownOnValueChanged(OnTypeDropdownValueChanged);
        mContainer["AddToCurShopBtn"].SetButtonOnClick(OnAddToCurShopBtnClick);
        mContainer["AddRegionBtn"].SetButtonOnClick(OnAddRegionBtnClick);
        mContainer["AddShopBtn"].SetButtonOnClick(OnAddShopBtnClick);
        mContainer["SaveBtn"].SetButtonOnClick(OnSaveBtnClick);
        mContainer["CloseBtn"].SetButtonOnClick(OnCloseBtnClick);
    }

    public override void Show(params object[] args)
    {
        // Only the region and shop lists are rebuilt; the shop region list keeps whatever it last
        // showed.
        UpdateRegionList();
        UpdateShopList();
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

    private void UpdateRegionList()
    {
        mRegionItemList.Clear(true);
        var allRegionInfoMap = CommonRegionModel.Instance.GetAllCommonRegionInfoMap();
        List<CommonRegionInfo> sortedRegionList = null;
        // The pooled list is used only inside this using block; each row keeps its own regionInfo,
        // not the list.
        using (ListPool<CommonRegionInfo>.Block(out sortedRegionList))
        {
            foreach (var item in allRegionInfoMap)
            {
                sortedRegionList.Add(item.Value);
            }
            // Sorted by type only; regions of the same type may come out in any order.
            sortedRegionList.Sort((region1, region2) =>
            {
                return ((int)region1.Type).CompareTo((int)region2.Type);
            });
            foreach (var regionInfo in sortedRegionList)
            {
                var curItem = mRegionItemList.InstantiateItem(-1, true);
                var itemContainer = mContainer[curItem];
                itemContainer["IDText"].TextMeshProUGUI.SetText(regionInfo.ID);
                itemContainer["MapIDText"].TextMeshProUGUI.SetText(regionInfo.MapID);
                itemContainer["TypeText"].TextMeshProUGUI.SetText(regionInfo.Type.ToChinese());
                // The foreach variable is fresh on each pass, so each row's toggle and remove
                // closures act on that row's region.
                itemContainer.SetToggleOnValueChanged(isOn =>
                {
                    if (isOn)
                    {
                        // Only the ID is kept, so every later handler fetches the region again
                        // through GetRegionInfo.
                        mCurRegionID = regionInfo.ID;
                        UpdateCurRegionInfo();
                    }
                });
                itemContainer["RemoveBtn"].SetButtonOnClick(() =>
                {
                    // Removing a region rebuilds the list. The detail fields and shop lists are
                    // not refreshed here.
                    CommonRegionModel.Instance.RemoveRegion(regionInfo.ID);
                    UpdateRegionList();
                });
            }
        }
    }

    private void UpdateCurRegionInfo()
    {
        // Unlike the edit handlers, this does not check regionInfo for null, so mCurRegionID must
        // name an existing region when it is called.
        var regionInfo = CommonRegionModel.Instance.GetRegionInfo(mCurRegionID);
        var itemContainer = mContainer["RegionInfoRoot"];
        itemContainer["IDInputField"].InputField.text = regionInfo.ID;
        itemContainer["MapIDInputField"].InputField.text = regionInfo.MapID;
        // The dropdown index is the enum's int value, and OnTypeDropdownValueChanged casts it back
        // the same way; for example, index 2 shows and stores (CommonRegionType)2, so the options
        // must follow the enum order.
        itemContainer["TypeDropdown"].Dropdown.value = (int)regionInfo.Type;
        itemContainer["PriceInputField"].InputField.text = regionInfo.Price.ToString();
        itemContainer["ForestInputField"].InputField.text = regionInfo.ForestAreaID;
        itemContainer["StopeInputField"].InputField.text = regionInfo.StopeAreaID;
        itemContainer["StableInputField"].InputField.text = regionInfo.StableAreaID;
    }

    private void OnSetIDBtnClick()
    {
        // If SetRegionID returns false, mCurRegionID and the lists stay as they were. On success
        // the region list is rebuilt so the row shows the new ID, and then the detail fields are
        // read under that ID.
        System.Action<string> func = (string newID) =>
        {
            if (CommonRegionModel.Instance.SetRegionID(mCurRegionID, newID))
            {
                mCurRegionID = newID;
                UpdateRegionList();
                UpdateCurRegionInfo();
            }
        };
        UIManager.Instance.OpenUnique(PanelEnum.EditorString, new EditorStringArgs("ID", mCurRegionID, TMP_InputField.LineType.MultiLineSubmit, func, null));
    }

    private void OnSetMapIDBtnClick()
    {
        var regionInfo = CommonRegionModel.Instance.GetRegionInfo(mCurRegionID);
        if (regionInfo != null)
        {
            System.Action<List<string>> func = (mapIDs) =>
            {
                // The map picker is opened with a count of 1, so only the first returned ID is
                // used.
                regionInfo.MapID = mapIDs[0];
                UpdateCurRegionInfo();
            };
            UIManager.Instance.OpenUnique(PanelEnum.SelectMap, null, func, 1);
        }
    }

    private void OnPriceInputFieldEndEdit(string content)
    {
        // Text that does not parse as an int is ignored and the old price stays.
        if (int.TryParse(content, out var price))
        {
            var regionInfo = CommonRegionModel.Instance.GetRegionInfo(mCurRegionID);
            if (regionInfo != null)
            {
                // Price is not shown in the region rows, so no list rebuild is needed.
                regionInfo.Price = price;
            }

        }
    }

    private void OnForestInputFieldEndEdit(string content)
    {
        var regionInfo = CommonRegionModel.Instance.GetRegionInfo(mCurRegionID);
        if (regionInfo != null)
        {
            // The raw text is stored as typed, including an empty string; area IDs are not
            // checked.
            regionInfo.ForestAreaID = content;
        }
    }

    private void OnStopeInputFieldEndEdit(string content)
    {
        var regionInfo = CommonRegionModel.Instance.GetRegionInfo(mCurRegionID);
        if (regionInfo != null)
        {
            regionInfo.StopeAreaID = content;
        }
    }

    private void OnStableInputFieldEndEdit(string content)
    {
        var regionInfo = CommonRegionModel.Instance.GetRegionInfo(mCurRegionID);
        if (regionInfo != null)
        {
            regionInfo.StableAreaID = content;
        }
    }

    private void OnTypeDropdownValueChanged(int index)
    {
        var regionInfo = CommonRegionModel.Instance.GetRegionInfo(mCurRegionID);
        if (regionInfo != null)
        {
            // The row's TypeText and the type-based order update only on the next
            // UpdateRegionList.
            regionInfo.Type = (CommonRegionType)index;
        }
    }

    private void OnAddToCurShopBtnClick()
    {
        // Both current IDs are passed as they stand. Only the shop region list is rebuilt
        // afterwards.
        CommonRegionModel.Instance.AddMapRegion(mCurShopMapID, mCurRegionID);
        UpdateCurShopRegionList();
    }

    private void OnAddRegionBtnClick()
    {
        // The new region is created by the model with no arguments and appears after the rebuild
        // at its place in the type order.
        CommonRegionModel.Instance.AddRegionInfo();
        UpdateRegionList();
    }

    #region ShpList
    private void UpdateShopList()
    {
        mShopItemList.Clear(true);
        var shopRegionListMap = CommonRegionModel.Instance.GetShopRegionListMap();
        foreach (var kvp in shopRegionListMap)
        {
            // Each iteration captures its own mapID, so each row's remove and toggle closures act
            // on that shop.
            var mapID = kvp.Key;
            var mapInfo = MapModel.Instance.GetMapInfo(mapID);
            // Shops whose map ID has no map info are left out of the list but stay in the map.
            if (mapInfo != null)
            {
                var itemTransform = mShopItemList.InstantiateItem(-1, true);
                var itemContainer = mContainer[itemTransform];
                itemContainer["MapIDText"].TextMeshProUGUI.SetText(mapID);
                itemContainer["MapNameText"].TextMeshProUGUI.SetText(mapInfo.GetName());
                itemContainer["RemoveBtn"].SetButtonOnClick(() =>
                {
                    // Removes the entry straight from the map returned by the model, which
                    // rebuilds only the shop list.
                    shopRegionListMap.Remove(mapID);
                    UpdateShopList();
                });
                itemContainer.SetToggleOnValueChanged(isOn =>
                {
                    if (isOn)
                    {
                        mCurShopMapID = mapID;
                        UpdateCurShopRegionList();
                    }
                });
            }
        }
    }

    private void OnAddShopBtnClick()
    {
        System.Action<List<string>> func = (mapIDs) =>
        {
            // Only the first picked map is added. The rebuilt list shows it only if MapModel has
            // info for that ID.
            CommonRegionModel.Instance.AddMap(mapIDs[0]);
            UpdateShopList();
        };
        UIManager.Instance.OpenUnique(PanelEnum.SelectMap, null, func, 1);
    }
    #endregion

    private void UpdateCurShopRegionList()
    {
        // A null list, such as when no shop is selected, leaves the region list empty.
        var regionList = CommonRegionModel.Instance.GetShopRegionList(mCurShopMapID);
        mShopRegionItemList.Clear(true);
        if (regionList != null)
        {
            for (int i = 0; i < regionList.Count; i++)
            {
                // The ID is copied into a loop-local because the for variable i is shared by every
                // closure; capturing i would make each remove button read regionList[Count], past
                // the end.
                var regionID = regionList[i];
                var itemTransform = mShopRegionItemList.InstantiateItem(-1, true);
                var itemContainer = mContainer[itemTransform];
                itemContainer["RegionIDText"].TextMeshProUGUI.SetText(regionID);
                itemContainer["RemoveBtn"].SetButtonOnClick(() =>
                {
                    // Removes the region from the list returned by the model, then rebuilds only
                    // this list.
                    regionList.Remove(regionID);
                    // List.Remove drops only the first matching entry, so an ID listed twice still
                    // shows once after one click.
                    UpdateCurShopRegionList();
                });
            }
        }
    }

    private void OnSaveBtnClick()
    {
        // Edits change the model objects directly and stay in memory until saved here.
        CommonRegionModel.Instance.SaveInfo();
    }

    private void OnCloseBtnClick()
    {
        UIManager.Instance.Close(this);
    }
}
