/*
 * Picks a region inside a location. The dropdown lists the sorted locations, and mLocationList
 * holds their IDs at the same indexes. Choosing a location fills mRegionDataList with that
 * location's regions, leaving out excluded pairs and names that do not contain the search keyword,
 * sorted by RegionInfoNumericComparer and shown through a virtual list. Clicking a region returns
 * the location ID, the region ID and the auto-exit flag; New returns an empty region ID instead.
 * Show fills the dropdown and triggers the first listing.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;

public class PanelSelectRegion : PanelBase
{
    private ItemList mRegionList;
    private System.Action<string, string, bool> mCallback = null;
    private string mLocationID;
    private List<RegionInfo> mRegionDataList;
    private Dropdown mDropdown;
    private List<string> mLocationList;
    /// <summary>
    /// Pairs of location ID and region ID that are hidden from the list.
    /// </summary>
    private List<KeyValuePair<string, string>> ExclusiveRegionIDList;
    private string KeyWord = null;
    /// <summary>
    /// Set by the toggle and not reset in Show, so it keeps its value across openings.
    /// </summary>
    private bool isAutoSetExit = true;
    private RegionInfoNumericComparer Comparer = new RegionInfoNumericComparer();

    public override void Init(params object[] args)
    {
        mRegionList = mContainer["RegionList"].ItemList;
        mRegionList.Init();
        mRegionDataList = new List<RegionInfo>();

        mDropdown = mContainer["Dropdown"].Dropdown;
        mDropdown.ClearOptions();
        mDropdown.onValueChanged.AddListener(OnSelectLocation);
        mContainer["CloseBtn"].SetButtonOnClick(OnCloseBtnClick);
        mContainer["NewBtn"].SetButtonOnClick(OnNewBtnClick);
        mContainer["Toggle"].SetToggleOnValueChanged(OnSelectToggle);
        mContainer["InputField"].InputField.onValueChanged.AddListener(OnInputValueChanged);
        mContainer["InputField"].InputField.onEndEdit.AddListener((value) =>
        {
            if (mContainer["InputField"].InputField.wasCanceled)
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
        // The search text is cleared without firing OnInputValueChanged, and KeyWord is reset to
        // match.
        mContainer["InputField"].InputField.SetTextWithoutNotify(string.Empty);
        KeyWord = null;
        mLocationID = (string)args[0];
        ExclusiveRegionIDList = args[1] as List<KeyValuePair<string, string>>;
        mCallback = (Action<string, string, bool>)args[2];
        mLocationList = ListPool<string>.Get();
        using (ListPool<MapInfo>.Block(out var list))
        {
            var mapModel = SingletonMonoBehaviour<MapModel>.Instance;
            mapModel.GetSortedLocationList(list);
            int idx = 0;
            foreach (var info in list)
            {
                string locationID = info.ID;
                string locationName = info.GetName();
                // Existing options are reused by index, and new ones are added only when there are
                // more locations than options.
                if (idx < mDropdown.options.Count)
                {
                    mDropdown.options[idx].text =
                        Singleton<LocalizationManager>.Instance.Format("{0}（{1}）", locationName, locationID);
                }
                else
                {
                    Dropdown.OptionData data =
                        new Dropdown.OptionData(Singleton<LocalizationManager>.Instance.Format("{0}（{1}）", locationName, locationID));
                    mDropdown.options.Add(data);
                }

                // Kept in the same order as the options, so a dropdown index maps straight to a
                // location ID.
                mLocationList.Add(locationID);
                idx++;
            }
        }

		int tempIndex = mLocationList.IndexOf(mLocationID);
        // Assigning the value the dropdown already has fires no onValueChanged, so in that case
        // the list is filled by a direct call. Otherwise the assignment triggers OnSelectLocation
        // through the listener.
        if (mDropdown.value == tempIndex)
        {
            OnSelectLocation(tempIndex);
		}
        else
        {
            mDropdown.value = tempIndex;
		}
	}

    public override void Refresh(params object[] args)
    {
    }

    public override void Hide()
    {
        mRegionList.SetDynamicTotalCount(0);
        mCallback = null;
        ListPool<string>.Recycle(mLocationList);
    }

    public void OnSelectToggle(bool isOn)
    {
        isAutoSetExit = isOn;
    }

    public void OnSelectLocation(int value)
    {
        mRegionDataList.Clear();
        string locationID = mLocationList[value];
        // The location ID comes from mLocationList, so value must be a valid dropdown index.
        var regionDataDict = SingletonMonoBehaviour<MapModel>.Instance.mMapInfoDict[locationID].RegionDataDict;
        foreach (var info in regionDataDict)
        {
            string regionID = info.Value.ID;
            bool isCanAdd = true;
            // Both parts of a pair must match. For example, the pair (A, R1) hides R1 only under
            // location A.
            foreach (var pair in ExclusiveRegionIDList)
            {
                if (pair.Key.Equals(locationID) && pair.Value.Equals(regionID))
                {
                    isCanAdd = false;
                    break;
                }
            }

            if (isCanAdd)
            {
                string regionName = info.Value.GetName();
                // A null or empty keyword keeps every region. Otherwise the region name must
                // contain the keyword as a case-sensitive substring.
                if (string.IsNullOrEmpty(KeyWord) || regionName.Contains(KeyWord))
                {
                    mRegionDataList.Add(info.Value);
                }
            }
        }

        mRegionDataList.Sort(Comparer);
        // The item callback is passed again before each new count is set.
        mRegionList.Init(InitRegionItem);
        mRegionList.SetDynamicTotalCount(mRegionDataList.Count);
    }

    public void InitRegionItem(Transform trans, int index)
    {
        // Skips rows initialised after the panel has closed.
        if (!isOpen)
        {
            return;
        }

        RegionInfo regionInfo = mRegionDataList[index];
        TransformContainer item = mContainer[trans];
        item["ID"].Text.text = regionInfo.ID;
        item["Name"].Text.text = regionInfo.GetName();
        item.SetButtonOnClick(() =>
        {
            // The location is read from the dropdown at click time, not captured when the row was
            // built.
            mCallback(mLocationList[mDropdown.value], regionInfo.ID, isAutoSetExit);
            SingletonMonoBehaviour<UIManager>.Instance.Close(this);
        });
    }

    public void OnCloseBtnClick()
    {
        SingletonMonoBehaviour<UIManager>.Instance.Close(this);
    }

    public void OnNewBtnClick()
    {
        // An empty region ID tells the caller that a new region is wanted in the selected
        // location.
        mCallback(mLocationList[mDropdown.value], string.Empty, isAutoSetExit);
        SingletonMonoBehaviour<UIManager>.Instance.Close(this);
    }

    public override void OnConfirm()
    {
        OnNewBtnClick();
    }

    private void OnInputValueChanged(string value)
    {
        KeyWord = value;
        // Every edit refilters the regions of the location currently selected.
        OnSelectLocation(mDropdown.value);
    }
}
