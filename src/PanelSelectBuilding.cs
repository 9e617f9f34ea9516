/*
 * Offers the buildings that can still be placed in a region, positions the panel next to a target
 * rect, and builds the clicked building on the home map. ShowList filters and sorts all building
 * infos into the dynamic list. Each row shows its lock state and is clickable only when CanBuild
 * holds. A click adds the building, refreshes the small map panel and closes.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Events;

public class PanelSelectBuilding : PanelBase
{
    [SerializeField]
    private DynamicItemList m_BuildingList;

    private string RegionID;

    public override void Init(params object[] args)
    {
        m_BuildingList.Init(DynamicItemList.UIDataType.Generic, OnItemUpdated);
        m_BuildingList.onDynamicItemInstantiate = (UnityAction<Transform>)Delegate.Combine(m_BuildingList.onDynamicItemInstantiate, new UnityAction<Transform>(OnItemInstantiate));
        mContainer["Button"].SetButtonOnClick(delegate
        {
            SingletonMonoBehaviour<UIManager>.Instance.Close(this);
        });
    }

    public override void Show(params object[] args)
    {
        // args[0] is the region ID used when building; args[1] is the rect the panel is placed
        // beside.
        RegionID = args[0] as string;
        RectTransform target = args[1] as RectTransform;
        SetChildPositionRelativeToTarget(UIDirection.TopRight, UIDirection.TopLeft, target, 1, 5f);
        ShowList();
    }

    public override void Refresh(params object[] args)
    {
    }

    public override void Hide()
    {
        m_BuildingList.ClearList();
    }

    public override void UnInit()
    {
    }

    private void ShowList()
    {
        using (ListPool<BuildingInfo>.Block(out var pool))
        {
            foreach (KeyValuePair<int, BuildingInfo> buildingInfo in SingletonMonoBehaviour<BuildingModel>.Instance.GetAllBuildingInfoMap())
            {
                BuildingInfo value = buildingInfo.Value;
                // A building is kept unless its max count is 0, or its max is 1 and one is already
                // counted. For example, a max of 1 with one built hides it, while any other
                // nonzero max keeps it whatever the count.
                int maxCount = value.GetMaxCount();
                if (maxCount != 0 && (maxCount != 1 || SingletonMonoBehaviour<BuildingModel>.Instance.GetBuildingCount(buildingInfo.Key, CityBuildStatus.Count) != 1))
                {
                    pool.Add(value);
                }
            }

            // Sorted by ID so the list order is stable.
            pool.Sort((BuildingInfo info1, BuildingInfo info2) => info1.ID.CompareTo(info2.ID));
            m_BuildingList.SetDataList(pool);
            m_BuildingList.UpdateList(resetPos: true);
        }
    }

    private void OnItemUpdated(Transform transform, int index)
    {
        TransformContainer transformContainer = mContainer[transform];
        m_BuildingList.TryGetData(index, out BuildingInfo data);
        transformContainer["Text"].TextMeshProUGUI.text = Singleton<LocalizationManager>.Instance.GetText(data.NameID);
        // Locked buildings show the lock icon; the button's interactable state follows CanBuild
        // separately.
        transformContainer["lock"].Active = !data.IsUnlocked();
        transformContainer.Button.interactable = data.CanBuild();
    }

    private void OnItemInstantiate(Transform transform)
    {
        TransformContainer transformContainer = mContainer[transform];
        // Bound once per pooled row; the building is looked up through the transform at click
        // time.
        transformContainer.SetButtonOnClick(delegate
        {
            if (m_BuildingList.TryGetData(transform, out BuildingInfo data))
            {
                SingletonMonoBehaviour<BuildingModel>.Instance.AddBuilding(data.ID, SingletonMonoBehaviour<MapModel>.Instance.mGameData.HomeMapID, RegionID);
                // The small map is set back to show the home map and refreshed after the building
                // is added.
                PanelSmallMap.SetArgs(SmallMapMode.Show, SingletonMonoBehaviour<MapModel>.Instance.mGameData.HomeMapID, null, false);
                SingletonMonoBehaviour<UIManager>.Instance.RefreshUniquePanel(PanelEnum.SmallMap);
                SingletonMonoBehaviour<UIManager>.Instance.Close(this);
            }
        });
        Func<PanelBase> OpenPanel = () => {
            if (!m_BuildingList.TryGetData(transform, out BuildingInfo data))
            {
                return null;
            }

            return SingletonMonoBehaviour<UIManager>.Instance.OpenUnique(PanelEnum.BuildingDetail, data.ID);
        };
        transformContainer.ToolTip.InitFixedPositionPanel(PanelEnum.BuildingDetail, OpenPanel);
    }
}
