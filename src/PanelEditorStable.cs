/*
 * Edits the stables stored in MapModel's game data. The left list shows one toggle item per
 * stable, keyed by map ID, and turning one on fills the name, the region and the list of connected
 * stables with their costs. Links are kept two-way: adding, editing or removing a connection
 * writes the same cost into, or removes it from, the linked stable's CostMap when that stable
 * exists. New stables and links are chosen through the SelectMap panel and regions through
 * SelectAllRegion. mStableInfo is the selected stable; while it is null the connection and region
 * buttons return at once.
 */
using System;
using System.Collections.Generic;
using UnityEngine.UI;
using UnityEngine;
using TMPro;
using DG.Tweening;
using UnityEngine.Events;

public class PanelEditorStable : PanelBase
{
    public ItemList StableList;
    public ItemList ConnectStableList;
    public Text RegionText;
    public Text NameText;

    /// <summary>
    /// Selected stable, set only by ShowStableInfo and cleared by Hide; the connection rows, the
    /// add-connection callback and the region callback all read it at the moment they run.
    /// </summary>
    StableInfo mStableInfo;

    /// <summary>
    /// Handlers are wired once here and read mStableInfo when clicked, so they follow whichever
    /// stable is selected later.
    /// </summary>
    public override void Init(params object[] args)
    {
        StableList.Init();
        ConnectStableList.Init();

        mContainer["AddStableBtn"].SetButtonOnClick(OnAddStableBtn);
        mContainer["AddConnectStableBtn"].SetButtonOnClick(OnAddConnectStableBtn);
        mContainer["SaveBtn"].SetButtonOnClick(OnSaveBtn);
        mContainer["CloseBtn"].SetButtonOnClick(OnCloseBtn);
        mContainer["EditRegionBtn"].SetButtonOnClick(OnEditRegionBtn);
    }

    public override void Show(params object[] args)
    {
        UpdateStableList();
    }

    public override void Refresh(params object[] args)
    {

    }

    public override void Hide()
    {
        mStableInfo = null;
    }

    public override void UnInit()
    {

    }

    void OnAddStableBtn()
    {
        // SelectMap's result is read only at index 0, and a map that already has a stable is
        // skipped, so no duplicate entry or list item is made. A new stable starts with an empty
        // cost map and the map's start region.
        Action<List<string>> callback = (targetMapIDs) =>
        {
            string mapID = targetMapIDs[0];
            MapInfo mapInfo = MapModel.Instance.GetMapInfo(mapID);
            if (!MapModel.Instance.mGameData.stableInfoMap.ContainsKey(mapID))
            {
                StableInfo stableInfo = new StableInfo
                {
                    Location = mapID,
                    CostMap = new Dictionary<string, int>(),
                    Region = mapInfo.StartRegionID
                };
                MapModel.Instance.mGameData.stableInfoMap[mapID] = stableInfo;
                // Appends just the new item instead of rebuilding the list, so the current
                // selection stays as it is.
                InitStableItem(stableInfo);
            }
        };

        UIManager.Instance.OpenUnique(PanelEnum.SelectMap, null, callback, 1);
    }

    /// <summary>
    /// Rebuilds every item from stableInfoMap. Switch-off is allowed while items are created so
    /// each can start off, then the first item is turned on, which fires its listener and shows
    /// that stable. Switch-off is forbidden afterwards so one item stays selected. With an empty
    /// map no item is turned on and ShowStableInfo is not called.
    /// </summary>
    void UpdateStableList()
    {
        StableList.Clear(true);
        StableList.GetComponent<CustomToggleGroup>().allowSwitchOff = true;
        foreach (var kv in MapModel.Instance.mGameData.stableInfoMap)
        {
            InitStableItem(kv.Value);
        }
        if (StableList.Count > 0)
        {
            mContainer[StableList.GetItem(0)].CustomToggle.isOn = true;
        }
        StableList.GetComponent<CustomToggleGroup>().allowSwitchOff = false;
    }
    void InitStableItem(StableInfo stableInfo)
    {
        MapInfo mapInfo = MapModel.Instance.GetMapInfo(stableInfo.Location);
        TransformContainer container = mContainer[StableList.InstantiateItem()];
        // Label reads as the map name followed by the map ID in full-width parentheses.
        container["Name"].Text.text = Singleton<LocalizationManager>.Instance.Format("{0}（{1}）", mapInfo.GetName(), stableInfo.Location);
        container["RemoveBtn"].SetButtonOnClick(() =>
        {
            // Removing a stable also drops the entries pointing to it in linked stables' cost maps.
            foreach (string linkedID in new List<string>(stableInfo.CostMap.Keys))
            {
                // Linked IDs with no stable of their own are skipped; they have no back-reference
                // to drop.
                StableInfo linkedInfo = MapModel.Instance.GetStableInfo(linkedID);
                if (linkedInfo != null)
                {
                    linkedInfo.CostMap.Remove(stableInfo.Location);
                }
            }
            MapModel.Instance.mGameData.stableInfoMap.Remove(stableInfo.Location);
            // Rebuilding the list reselects the first remaining stable.
            UpdateStableList();
        });
        // Starts off without firing the listener; UpdateStableList decides which item is turned
        // on.
        container.CustomToggle.SetIsOnWithoutNotify(false);
        container.SetCustomToggleOnValueChanged((bool isOn) =>
        {
            // Only turning on shows a stable; turning off, which happens as another item in the
            // group turns on, is ignored.
            if (isOn)
            {
                ShowStableInfo(stableInfo);
            }
        });
    }

    void ShowStableInfo(StableInfo stableInfo)
    {
        mStableInfo = stableInfo;
        // The null-conditional calls leave a label empty instead of throwing when the map or
        // region is not found.
        NameText.text = MapModel.Instance.GetMapInfo(mStableInfo.Location)?.GetName();
        RegionText.text = MapModel.Instance.GetRegionInfo(mStableInfo.Location, mStableInfo.Region)?.GetName();
        UpdateConnectStableList();
    }

    /// <summary>
    /// One row per CostMap entry, where the key is the linked map ID and the value the cost.
    /// </summary>
    void UpdateConnectStableList()
    {
        ConnectStableList.Clear(true);
        foreach (var item in mStableInfo.CostMap)
        {
            TransformContainer container = mContainer[ConnectStableList.InstantiateItem()];
            container["Name"].Text.text = MapModel.Instance.GetMapInfo(item.Key)?.GetName();
            container["InputField"].InputField.text = item.Value.ToString();
            container["InputField"].SetInputFieldOnEndEdit((string value) =>
            {
                int num;
                // TryParse leaves num at 0 on failure and the clamp raises negatives to 0, so
                // "abc" and "-5" both become 0, while "12" stays 12. The result is written back to
                // the field and mirrored into the linked stable.
                int.TryParse(value, out num);
                num = Mathf.Clamp(num, 0, int.MaxValue);
                mStableInfo.CostMap[item.Key] = num;
                container["InputField"].InputField.text = num.ToString();
                StableInfo stableInfo = MapModel.Instance.GetStableInfo(item.Key);
                if (stableInfo != null)
                {
                    stableInfo.CostMap[mStableInfo.Location] = num;
                }
            });
            container["RemoveBtn"].SetButtonOnClick(() =>
            {
                mStableInfo.CostMap.Remove(item.Key);
                StableInfo stableInfo = MapModel.Instance.GetStableInfo(item.Key);
                if (stableInfo != null)
                {
                    stableInfo.CostMap.Remove(mStableInfo.Location);
                }
                // Rebuilds the rows, since each row's closures capture their own key.
                UpdateConnectStableList();
            });
        }
    }

    void OnAddConnectStableBtn()
    {
        if (mStableInfo == null)
        {
            return;
        }

        // Uses only the first chosen map and ignores a map that is already linked. The link is
        // added with cost 0 and the rows are refreshed. If the target map has no stable yet, one
        // is created with the map's start region and appended to the list. The back-link with cost
        // 0 is then written into the target.
        Action<List<string>> callback = (targetMapIDs) =>
        {
            string mapID = targetMapIDs[0];
            if (!mStableInfo.CostMap.ContainsKey(mapID))
            {
                mStableInfo.CostMap[mapID] = 0;
                UpdateConnectStableList();

                StableInfo stableInfo = MapModel.Instance.GetStableInfo(mapID);
                if (stableInfo == null)
                {
                    MapInfo mapInfo = MapModel.Instance.GetMapInfo(mapID);
                    stableInfo = new StableInfo
                    {
                        Location = mapID,
                        CostMap = new Dictionary<string, int>(),
                        Region = mapInfo.StartRegionID
                    };
                    MapModel.Instance.mGameData.stableInfoMap[mapID] = stableInfo;
                    InitStableItem(stableInfo);
                }
                stableInfo.CostMap[mStableInfo.Location] = 0;
            }
        };

        UIManager.Instance.OpenUnique(PanelEnum.SelectMap, null, callback, 1);
    }

    void OnSaveBtn()
    {
        MapModel.Instance.SaveByEditor(0);
    }

    void OnCloseBtn()
    {
        UIManager.Instance.Close(this);
    }

    void OnEditRegionBtn()
    {
        if (mStableInfo == null)
        {
            return;
        }

        // Applies only the first pair, and only when its key (the map ID) matches the selected
        // stable's location, so a region picked from another map is ignored. The pair's value is
        // stored as the region ID.
        Action<List<KeyValuePair<string, string>>> callback = (list) =>
        {
            if (list[0].Key == mStableInfo.Location)
            {
                mStableInfo.Region = list[0].Value;
                RegionText.text = MapModel.Instance.GetRegionInfo(list[0].Key, list[0].Value).GetName();
            }
        };

        UIManager.Instance.OpenUnique(PanelEnum.SelectAllRegion, mStableInfo.Location, 1, callback);
    }
}
