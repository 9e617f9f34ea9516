/*
 * Shows the city's buildings as clickable items in six category areas, each backed by an ItemList.
 * mBuildingIDMap keeps each category's building IDs in the same order as that category's items,
 * sorted by SortID, and mUIMap maps a building ID to its item. Show rebuilds every list from
 * BuildingModel and subscribes to the add, remove and update building events, and Hide
 * unsubscribes them. Each item shows the building's name, whether it is finished, and an occupant
 * name or character count. Areas whose list is empty are hidden.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using static BuildingModel;
using static HouseModel;

public class PanelMainCity : PanelBase
{
    /// <summary>
    /// Keyed by BuildingCategory cast to int, with one ItemList per category area.
    /// </summary>
    Dictionary<int, ItemList> mBuildingItemListMap;
    /// <summary>
    /// Area root for each category, toggled by CheckBuildingsRoot.
    /// </summary>
    Dictionary<int, Transform> mCategoryRootMap;

    Dictionary<int, TransformContainer> mUIMap;
    /// <summary>
    /// Building IDs per category, kept parallel to the ItemList so that index i names the building
    /// of item i.
    /// </summary>
    Dictionary<int, List<int>> mBuildingIDMap;

    /// <summary>
    /// Name color for finished buildings. Unfinished ones are drawn in red.
    /// </summary>
    readonly Color BuildingNormalColor = new Color(0.86f, 0.86f, 0.86f);

    public override void Init(params object[] args)
    {
        mContainer["CloseBtn"].SetButtonOnClick(OnCloseBtn);

        mBuildingItemListMap = new Dictionary<int, ItemList>();
        mCategoryRootMap = new Dictionary<int, Transform>();

        mBuildingItemListMap[(int)BuildingCategory.Sect] = mContainer["MainArea"]["BuildingItemList"].ItemList;
        mBuildingItemListMap[(int)BuildingCategory.Sect].Init();
        mCategoryRootMap[(int)BuildingCategory.Sect] = mContainer["MainArea"].transform;

        mBuildingItemListMap[(int)BuildingCategory.Production] = mContainer["ProductionArea"]["BuildingItemList"].ItemList;
        mBuildingItemListMap[(int)BuildingCategory.Production].Init();
        mCategoryRootMap[(int)BuildingCategory.Production] = mContainer["ProductionArea"].transform;

        mBuildingItemListMap[(int)BuildingCategory.Martial] = mContainer["MartialArea"]["BuildingItemList"].ItemList;
        mBuildingItemListMap[(int)BuildingCategory.Martial].Init();
        mCategoryRootMap[(int)BuildingCategory.Martial] = mContainer["MartialArea"].transform;

        mBuildingItemListMap[(int)BuildingCategory.Estate] = mContainer["OtherArea"]["BuildingItemList"].ItemList;
        mBuildingItemListMap[(int)BuildingCategory.Estate].Init();
        mCategoryRootMap[(int)BuildingCategory.Estate] = mContainer["OtherArea"].transform;

        mBuildingItemListMap[(int)BuildingCategory.Living] = mContainer["LiveArea"]["BuildingItemList"].ItemList;
        mBuildingItemListMap[(int)BuildingCategory.Living].Init();
        mCategoryRootMap[(int)BuildingCategory.Living] = mContainer["LiveArea"].transform;

        mBuildingItemListMap[(int)BuildingCategory.Entertainment] = mContainer["EntertainmentArea"]["BuildingItemList"].ItemList;
        mBuildingItemListMap[(int)BuildingCategory.Entertainment].Init();
        mCategoryRootMap[(int)BuildingCategory.Entertainment] = mContainer["EntertainmentArea"].transform;

        mUIMap = new Dictionary<int, TransformContainer>();
        mBuildingIDMap = new Dictionary<int, List<int>>();

        // Creates lists for every int from 0 through Entertainment. AddBuildingItem indexes this
        // map by buildingInfo.category, so only categories in that range have a list.
        for (int i = 0; i < (int)BuildingCategory.Entertainment + 1; i++)
        {
            mBuildingIDMap[i] = new List<int>();
        }
    }

    public override void UnInit()
    {
    }

    public override void Show(params object[] args)
    {
        // Broadcasts Main.CloseOpenedBuildingUI when the panel is shown, and again in Refresh.
        EventDispatcher.Broadcast("Main.CloseOpenedBuildingUI");

        InitBuildingList();

        // These three subscriptions are paired with the removals in Hide, so each Show must be
        // followed by a Hide.
        EventDispatcher.AddListener<int>("Building.RemoveBuilding", RemoveBuildingItem);
        EventDispatcher.AddListener<int>("Building.UpdateBuildingItem", UpdateBuildingItem);
        EventDispatcher.AddListener<int>("Building.AddBuilding", OnAddBuilding);

    }

    public override void Refresh(params object[] args)
    {
        EventDispatcher.Broadcast("Main.CloseOpenedBuildingUI");
    }

    public override void Hide()
    {
        EventDispatcher.RemoveListener<int>("Building.RemoveBuilding", RemoveBuildingItem);
        EventDispatcher.RemoveListener<int>("Building.UpdateBuildingItem", UpdateBuildingItem);
        EventDispatcher.RemoveListener<int>("Building.AddBuilding", OnAddBuilding);
    }

    public void InitBuildingList()
    {
        // Clears both maps and all item lists before rebuilding, so calling it again does not
        // duplicate entries.
        mUIMap.Clear();

        for (int i = 0; i < (int)BuildingCategory.Entertainment + 1; i++)
        {
            mBuildingIDMap[i].Clear();
        }

        foreach (var pair in mBuildingItemListMap)
        {
            pair.Value.Clear(true);
        }

        var buildingDatas = BuildingModel.Instance.GetAllBuildingData();

        foreach (var data in buildingDatas)
        {
            // Each building goes through the sorted insertion in AddBuildingItem, so the lists
            // come out ordered by SortID whatever order the model returns.
            AddBuildingItem(data.Key);
        }
        CheckBuildingsRoot();
    }

    /// <summary>
    /// Needs mUIMap to already hold this building's container, because the final UpdateBuildingItem
    /// call looks it up there; AddBuildingItem sets that entry first.
    /// </summary>
    void InitBuildingItem(TransformContainer container, int buildingID)
    {
        BuildingData buildingData = BuildingModel.Instance.GetBuildingDataByID(buildingID);
        BuildingInfo buildingInfo = BuildingModel.Instance.GetBuildingInfoByID(buildingData.InfoID);

        container["NameText"].TextMeshProUGUI.text = LocalizationManager.Instance.GetText(buildingInfo.NameID);
        container.SetButtonOnClick(() =>
        {
            BuildingModel.Instance.OpenBuildingUI(buildingID);
        });

        UpdateBuildingItem(buildingID);
    }

    /// <summary>
    /// Event handler and refresh step. IDs without an item in mUIMap are ignored.
    /// </summary>
    void UpdateBuildingItem(int buildingID)
    {
        if (mUIMap.TryGetValue(buildingID, out var container))
        {
            BuildingData buildingData = BuildingModel.Instance.GetBuildingDataByID(buildingID);

            if (buildingData.BuildStatus == (int)CityBuildStatus.Finished)
            {
                BuildingInfo buildingInfo = BuildingModel.Instance.GetBuildingInfoByID(buildingData.InfoID);

                container["BuildingMask"].Active = false;

                //住宅名字显示
                if (buildingData.InfoID == (int)BuildingType.House)
                {
                    HouseData houseData = HouseModel.Instance.GetHouseByBuildingID(buildingID);

                    // An OwnerChrID of -1 means the house has no owner, so the extra label is
                    // hidden.
                    if (houseData.OwnerChrID != -1)
                    {
                        container["extraroot"].Active = true;
                        container["ChrCount"].TextMeshProUGUI.SetText(CharacterModel.Instance.GetChrByID(houseData.OwnerChrID).GetName());
                    }
                    else
                    {
                        container["extraroot"].Active = false;
                    }
                }
                else if (buildingData.InfoID == (int)BuildingType.QuietRoom)
                {
                    QuietroomData quietroomData = QuietroomModel.Instance.GetQuietroomData(buildingID);

                    if (quietroomData.ChrID != -1)
                    {
                        container["extraroot"].Active = true;
                        Character chr = CharacterModel.Instance.GetChrByID(quietroomData.ChrID);   
                        container["ChrCount"].TextMeshProUGUI.SetText(chr.GetName());
                    }
                    else
                    {
                        container["extraroot"].Active = false;
                    }
                }
                else
                {
                    // For other building types, the character count comes from the building's own
                    // model unless HideTextUI is set.
                    if (!buildingInfo.HideTextUI)
                    {
                        container["extraroot"].Active = true;
                        IBuildingModel model = BuildingModel.Instance.GetModel(buildingData.InfoID);
                        container["ChrCount"].TextMeshProUGUI.SetText("{0}", model.GetChrCount(buildingID));
                    } else {

                        container["extraroot"].Active = false;
                    }
                }

                //作坊显示生产名字
                if (buildingInfo.ID == (int)BuildingType.SchoolShop)
                {
                    SchoolShopData shopData = SchoolShopModel.Instance.GetShopData(buildingData.ID);
                    // A negative Type keeps the building's own localized name, and any other value
                    // shows the shop type name instead.
                    if (shopData.Type >= 0)
                    {
                        container["NameText"].TextMeshProUGUI.text = SchoolShopModel.Instance.GetShopTypeName(shopData.Type);
                    }
                    else
                    {
                        container["NameText"].TextMeshProUGUI.text = LocalizationManager.Instance.GetText(buildingInfo.NameID);
                    }
                }
                // Resets the name color, since the unfinished branch sets it to red.
                container["NameText"].TextMeshProUGUI.color = BuildingNormalColor;
            }
            else
            {
                // Unfinished buildings show the mask, a red name and the count of their ChrList,
                // whatever the building type.
                container["BuildingMask"].Active = true;
                container["extraroot"].Active = true;
                container["NameText"].TextMeshProUGUI.color = Color.red;
                container["ChrCount"].TextMeshProUGUI.SetText("{0}", buildingData.ChrList.Count);
            }
        }
    }

    void RemoveBuildingItem(int buildingID)
    {
        // Finds the category through the model, so the building's data must still be retrievable
        // when this event is handled.
        var buildingData = BuildingModel.Instance.GetBuildingDataByID(buildingID);
        var buildingInfo = BuildingModel.Instance.GetBuildingInfoByID(buildingData.InfoID);


        mBuildingIDMap[buildingInfo.category].Remove(buildingID);
        // Removes the item from the same category list, keeping mBuildingIDMap and the ItemList
        // parallel.
        mBuildingItemListMap[buildingInfo.category].RemoveItem(mUIMap[buildingID].transform, true);
        mUIMap.Remove(buildingID);
    }

    void AddBuildingItem(int buildingID)
    {
        var buildingData = BuildingModel.Instance.GetBuildingDataByID(buildingID);
        var buildingInfo = BuildingModel.Instance.GetBuildingInfoByID(buildingData.InfoID);

        List<int> idList = mBuildingIDMap[buildingInfo.category];

        // Scans from the end and inserts after the last ID whose SortID is less than or equal to
        // the new one. For example, with SortIDs [1,3,5] and a new 3, index 2 (5) is skipped and
        // index 1 (3) matches, giving [1,3,new 3,5]. Equal SortIDs keep their arrival order.
        for (int i = idList.Count - 1; i >= 0; i--)
        {
            var tempBuildingData = BuildingModel.Instance.GetBuildingDataByID(idList[i]);
            var tempBuildingInfo = BuildingModel.Instance.GetBuildingInfoByID(tempBuildingData.InfoID);

            if (tempBuildingInfo.SortID <= buildingInfo.SortID)
            {
                idList.Insert(i + 1, buildingID);
                // Instantiates the item at the same index as the ID, so the item list and ID list
                // stay aligned.
                mUIMap[buildingID] = mContainer[mBuildingItemListMap[buildingInfo.category].InstantiateItem(i + 1)];

                InitBuildingItem(mUIMap[buildingID], buildingID);
                return;
            }
        }


        // Reached when the list is empty or every existing SortID is greater, so the building goes
        // first.
        idList.Insert(0, buildingID);
        mUIMap[buildingID] = mContainer[mBuildingItemListMap[buildingInfo.category].InstantiateItem(0)];
        InitBuildingItem(mUIMap[buildingID], buildingID);
    }

    void OnAddBuilding(int buildingID)
    {
        AddBuildingItem(buildingID);
        // Re-checks the areas, because the new item may be the first in a category that was
        // hidden.
        CheckBuildingsRoot();
    }

    void OnCloseBtn()
    {
        UIManager.Instance.Close(this);
    }

    /// <summary>
    /// Shows an area only when its item list has at least one item.
    /// </summary>
    void CheckBuildingsRoot()
    {
        for (int i = 0; i < (int)BuildingCategory.Entertainment + 1; i++)
        {
            if (mBuildingItemListMap.TryGetValue(i, out var itemList))
            {
                // Uses the root registered in Init under the same key as the item list.
                mCategoryRootMap.TryGetValue(i, out var trans);

                if (itemList.Count <= 0)
                {
                    trans.gameObject.SetActive(false);
                }
                else
                {
                    trans.gameObject.SetActive(true);
                }
            }
        }
    }
}
