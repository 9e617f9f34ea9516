/*
 * Lets the user pick one or several map entities. A left list shows locations grouped under
 * map-type headings, a middle list shows the entities of the chosen location, and in multi-select
 * mode a third list holds the picks until OK passes them to the caller's callback. Show reads its
 * arguments, takes pooled lists and dictionaries, and builds all three lists; Hide empties the
 * virtual lists and returns every pooled collection. The virtual lists call InitLocationItem and
 * InitEntityItem to bind recycled row transforms, and per-transform dictionaries map each row back
 * to the ID it shows. Both search fields rebuild their list on every keystroke.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using Custom;

public class PanelSelectMapEntityData : PanelBase
{
    public ItemList LocationItemList;
    public ItemList EntityItemList;
    public ItemList SelectedItemList;

    public TMPro.TMP_InputField MapSearchInput;
    public TMPro.TMP_InputField EntitySearchInput;

    /// <summary>
    /// Receives the selection on confirm; set from Show's first argument and cleared in Hide.
    /// </summary>
    Action<List<string>> mCallback;

    /// <summary>
    /// Values above 1 enable multi-select with the selected list and OK button; 1 makes a single
    /// click confirm at once.
    /// </summary>
    int MaxSelectCount;
    string CurrentMapID;
    /// <summary>
    /// -1 accepts entities of every type; any other value must equal the int of GetEntityType().
    /// </summary>
    int EntityType;
    /// <summary>
    /// Mixes heading rows (map-type names) and location IDs; InitLocationItem tells them apart by
    /// whether GetMapInfo finds the string.
    /// </summary>
    List<string> LocationIDList;
    List<string> EntityIDList;
    List<string> SelectedEntityList;

    /// <summary>
    /// Key is a row transform's instance ID and value is the ID that row currently shows. The click
    /// handler registered once per transform looks the ID up here, so recycled rows act on their
    /// latest content.
    /// </summary>
    Dictionary<int, string> UILocationIDMap;
    Dictionary<int, string> UIEntityIDMap;

    public override void Init(params object[] args)
    {
        LocationItemList.Init(InitLocationItem);
        EntityItemList.Init(InitEntityItem);
        // The selected list is filled by UpdateSelectedList through InstantiateItem, not by a bind
        // callback, so none is passed.
        SelectedItemList.Init(null);

        mContainer["CloseBtn"].SetButtonOnClick(OnCancel);
        mContainer["OKBtn"].SetButtonOnClick(OnOKBtn);

        MapSearchInput.onValueChanged.AddListener(OnMapSeachInputChanged);
        // An edit ended by cancellation resets the shared GameTempValue.CanCancel flag; the entity
        // field below does the same.
        MapSearchInput.onEndEdit.AddListener((value) =>
        {
            if (MapSearchInput.wasCanceled)
            {
                GameTempValue.CanCancel = false;
            }
        });
        EntitySearchInput.onValueChanged.AddListener(OnEntitySeachInputChanged);
        EntitySearchInput.onEndEdit.AddListener((value) =>
        {
            if (EntitySearchInput.wasCanceled)
            {
                GameTempValue.CanCancel = false;
            }
        });
    }

    public override void UnInit()
    {
    }

    public override void Show(params object[] args)
    {
        // All five collections come from pools here and go back in Hide, so they are valid only
        // between Show and Hide.
        LocationIDList = ListPool<string>.Get();
        EntityIDList = ListPool<string>.Get();
        SelectedEntityList = ListPool<string>.Get();
        UILocationIDMap = DictionaryPool<int, string>.Get();
        UIEntityIDMap = DictionaryPool<int, string>.Get();

        // Cleared without notify so the change handlers do not rebuild lists before the arguments
        // below are read; Show rebuilds them at its end.
        MapSearchInput.SetTextWithoutNotify(string.Empty);
        EntitySearchInput.SetTextWithoutNotify(string.Empty);

        // Arguments are the callback, the max selection count, the entity type and an optional
        // fourth map ID that preselects a location. With three arguments ShowLocationList picks
        // the first matching location.
        mCallback = args[0] as Action<List<string>>;
        MaxSelectCount = (int)args[1];
        EntityType = (int)args[2];

        if (args.Length == 4)
        {
            CurrentMapID = args[3] as string;
        }
        else
        {
            CurrentMapID = string.Empty;
        }

        // Single-select hides the picks and OK, so OnConfirm, which checks OK's Active, does
        // nothing in that mode.
        if (MaxSelectCount > 1)
        {
            mContainer["SelectedRoot"].Active = true;
            mContainer["OKBtn"].Active = true;
        }
        else
        {
            mContainer["SelectedRoot"].Active = false;
            mContainer["OKBtn"].Active = false;
        }

        ShowLocationList();
        UpdateEntityList();
        UpdateSelectedList();
    }

    public override void Refresh(params object[] args)
    {
    }

    public override void Hide()
    {
        LocationItemList.SetDynamicTotalCount(0, false);
        EntityItemList.SetDynamicTotalCount(0, false);
        mCallback = null;
        ListPool<string>.Recycle(LocationIDList);
        ListPool<string>.Recycle(EntityIDList);
        ListPool<string>.Recycle(SelectedEntityList);
        DictionaryPool<int, string>.Recycle(UILocationIDMap);
        DictionaryPool<int, string>.Recycle(UIEntityIDMap);
    }

    /// <summary>
    /// Scrolling waits for the end of the frame, so the row count set by SetDynamicTotalCount
    /// earlier in the frame is in place when LookatByIdx runs.
    /// </summary>
    IEnumerator ScrollLocationList(int index)
    {
        yield return new WaitForEndOfFrame();
        LocationItemList.LookatByIdx(index);
    }

    void ShowLocationList()
    {
        // Index in LocationIDList of the first location that passes the search; stays -1 when none
        // does.
        var firstLocationIndex = -1;

        LocationIDList.Clear();
        using (ListPool<MapInfo>.Block(out var allInfoList))
        {
            int prevMapType = -1;
            SingletonMonoBehaviour<MapModel>.Instance.GetSortedLocationList(allInfoList, 0ul);
            foreach (MapInfo locationInfo in allInfoList)
            {
                // A heading is added whenever MapType differs from the previous entry, so grouping
                // depends on GetSortedLocationList keeping each type together. It is added before
                // the search filter, so it shows even when every location of its type is filtered
                // out.
                if ((int)locationInfo.MapType != prevMapType)
                {
                    prevMapType = (int)locationInfo.MapType;
                    LocationIDList.Add(locationInfo.MapType.ToChinese());
                }

                // Case-insensitive substring match on the location name; an empty search keeps
                // every location.
                if (!string.IsNullOrEmpty(MapSearchInput.text) && locationInfo.GetName().IndexOf(MapSearchInput.text, StringComparison.CurrentCultureIgnoreCase) == -1)
                {
                    continue;
                }

                if (firstLocationIndex == -1)
                {
                    firstLocationIndex = LocationIDList.Count;
                }
                LocationIDList.Add(locationInfo.ID);
            }
        }
        LocationItemList.SetDynamicTotalCount(LocationIDList.Count, true);

        // Example: with rows [heading, L1, L2] and CurrentMapID L2, index 2 is kept and entities
        // are rebuilt. If CurrentMapID is not among the rows, the first match (index 1, L1)
        // becomes current. If nothing matches, index 0 is only scrolled to and CurrentMapID keeps
        // its value.
        var currentLocationIndex = LocationIDList.IndexOf(CurrentMapID);
        if (currentLocationIndex == -1)
        {
            if (firstLocationIndex >= 0)
            {
                currentLocationIndex = firstLocationIndex;
                CurrentMapID = LocationIDList[currentLocationIndex];
                UpdateEntityList();
            }
            else
            {
                currentLocationIndex = 0;
            }
        }
        else
        {
            UpdateEntityList();
        }
        StartCoroutine(ScrollLocationList(currentLocationIndex));
    }

    void InitLocationItem(Transform transform, int index)
    {
        // Binding is skipped unless the panel is open, since LocationIDList and the ID map are
        // returned to their pools in Hide.
        if (!isOpen)
            return;

        var container = mContainer[transform];

        var locationInfo = SingletonMonoBehaviour<MapModel>.Instance.GetMapInfo(LocationIDList[index]);
        // No map info means the string is a heading added by ShowLocationList.
        if (locationInfo == null)
        {
            container["TitleRoot"].Active = true;
            container["ItemRoot"].Active = false;

            container["TitleRoot/Title"].TextMeshProUGUI.text = LocationIDList[index];
        }
        else
        {
            container["TitleRoot"].Active = false;
            container["ItemRoot"].Active = true;

            container["ItemRoot/Checkmark"].Image.enabled = (CurrentMapID == locationInfo.ID);

            container["ItemRoot/Name"].TextMeshProUGUI.text = Singleton<LocalizationManager>.Instance.Format("{0}（{1}）", locationInfo.GetName(), locationInfo.ID);

            var tfID = container.transform.GetInstanceID();
            // The click handler is attached only the first time a transform is seen; later binds
            // just update the ID it resolves through UILocationIDMap.
            if (!UILocationIDMap.ContainsKey(tfID))
            {
                container["ItemRoot"].SetButtonOnClick(() =>
                {
                    if (UILocationIDMap.TryGetValue(tfID, out var curID))
                    {
                        CurrentMapID = curID;
                        UpdateEntityList();
                        // Refreshes checkmarks in place instead of rebinding the whole list.
                        UpdateLocationListCheckmark();
                    }
                });
            }

            UILocationIDMap[tfID] = locationInfo.ID;
        }
    }

    void UpdateLocationListCheckmark()
    {
        // Walks the row transforms the list currently holds; heading rows have no entry in
        // UILocationIDMap and are skipped.
        for (int i = 0; i < LocationItemList.Count; i++)
        {
            var transform = LocationItemList.GetItemInList(i);
            var container = mContainer[transform];

            var tfID = container.transform.GetInstanceID();
            if (UILocationIDMap.TryGetValue(tfID, out var curID))
            {
                container["ItemRoot/Checkmark"].Image.enabled = (CurrentMapID == curID);
            }
        }
    }

    void OnMapSeachInputChanged(string value)
    {
        ShowLocationList();
    }

    void OnEntitySeachInputChanged(string value)
    {
        UpdateEntityList();
    }

    void OnOKBtn()
    {
        // Nothing happens with no pick. The callback receives the panel's own pooled list, which
        // Hide returns to ListPool, so a receiver that keeps it should copy it.
        if (SelectedEntityList.Count > 0)
        {
            mCallback?.Invoke(SelectedEntityList);
            SingletonMonoBehaviour<UIManager>.Instance.Close(this);
        }
    }

    /// <summary>
    /// Collects entities whose LocationID equals CurrentMapID, whose type matches EntityType unless
    /// it is -1, and whose name contains the entity search text ignoring case, then orders them.
    /// </summary>
    void UpdateEntityList()
    {
        EntityIDList.Clear();
        var dict = SingletonMonoBehaviour<MapEntityModel>.Instance.OriginEntityDict;
        foreach (var kv in dict)
        {
            if (kv.Value.LocationID != CurrentMapID)
                continue;

            if(EntityType != -1 && (int)kv.Value.GetEntityType() != EntityType)
                continue;

            if (!string.IsNullOrEmpty(EntitySearchInput.text) && kv.Value.GetName().IndexOf(EntitySearchInput.text, StringComparison.CurrentCultureIgnoreCase) == -1)
                continue;

            EntityIDList.Add(kv.Key);
        }

        // Orders by RegionID and, within one region, by entity ID, both through
        // Util.numericComparer.
        EntityIDList.Sort((entityID1, entityID2) =>
        {
            var entityData1 = SingletonMonoBehaviour<MapEntityModel>.Instance.GetOriginData(entityID1);
            var entityData2 = SingletonMonoBehaviour<MapEntityModel>.Instance.GetOriginData(entityID2);
            if (entityData1.RegionID == entityData2.RegionID)
                return Util.numericComparer.Compare(entityID1, entityID2);
            else
                return Util.numericComparer.Compare(entityData1.RegionID, entityData2.RegionID);
        });

        EntityItemList.SetDynamicTotalCount(EntityIDList.Count, true);
    }

    void InitEntityItem(Transform transform, int index)
    {
        if (!isOpen)
            return;

        var container = mContainer[transform];

        var entityData = SingletonMonoBehaviour<MapEntityModel>.Instance.GetOriginData(EntityIDList[index]);
        // The Position column shows the entity's region name and region ID within its location.
        var region = SingletonMonoBehaviour<MapModel>.Instance.GetRegionInfo(entityData.LocationID, entityData.RegionID);
        var locationStr = region.GetName();

        container["Name"].TextMeshProUGUI.text = Singleton<LocalizationManager>.Instance.Format("{0} ({1})", entityData.GetEditorName(), entityData.ID);
        container["Position"].TextMeshProUGUI.text = Singleton<LocalizationManager>.Instance.Format("{0} ({1})", locationStr, region.ID);

        // Same once-per-transform click registration as the location rows, here on the whole row,
        // with UIEntityIDMap resolving the current entity ID.
        var tfID = transform.GetInstanceID();
        if (!UIEntityIDMap.ContainsKey(tfID))
        {
            container.SetButtonOnClick(() =>
            {
                if (UIEntityIDMap.TryGetValue(tfID, out var curID))
                {
                    OnItemBtn(curID);
                }
            });
        }

        UIEntityIDMap[tfID] = entityData.ID;
    }

    void OnItemBtn(string entityID)
    {
        // Single-select: the pick is added and OnOKBtn immediately passes it to the callback and
        // closes.
        if (MaxSelectCount == 1)
        {
            SelectedEntityList.Add(entityID);
            OnOKBtn();
        }
        else
        {
            // Multi-select ignores a click when the list is full or the entity is already picked;
            // e.g. with MaxSelectCount 3 and three picks, a fourth click does nothing.
            if (SelectedEntityList.Count >= MaxSelectCount || SelectedEntityList.Contains(entityID))
            { return; }

            SelectedEntityList.Add(entityID);
            UpdateSelectedList();
        }
    }

    void UpdateSelectedList()
    {
        // Rebuilds every picked row from scratch after each add or removal.
        SelectedItemList.Clear(true);

        foreach (var entityID in SelectedEntityList)
        {
            var index = SelectedItemList.InstantiateItem(-1, true);
            var container = mContainer[index];

            var entityData = SingletonMonoBehaviour<MapEntityModel>.Instance.GetOriginData(entityID);
            var region = SingletonMonoBehaviour<MapModel>.Instance.GetRegionInfo(entityData.LocationID, entityData.RegionID);
            container["Name"].TextMeshProUGUI.text = Singleton<LocalizationManager>.Instance.Format("{0}（{1}）", entityData.GetEditorName(), entityData.ID);
            container["Position"].TextMeshProUGUI.text = Singleton<LocalizationManager>.Instance.Format("{0}（{1}）", region.GetName(), region.ID);
            // The foreach variable is fresh per iteration, so each row's handler removes its own
            // entity.
            container.SetButtonOnClick(() =>
            {
                OnSelectedItem(entityID);
            });
        }
    }

    void OnSelectedItem(string entityID)
    {
        SelectedEntityList.Remove(entityID);
        UpdateSelectedList();
    }
    public override void OnConfirm()
    {
        // The confirm key only confirms in multi-select mode, where OK is shown.
        if (mContainer["OKBtn"].Active)
        {
            OnOKBtn();
        }
    }
}
