/*
 * Lists forest areas as clickable rows and hands the chosen area ID back to a caller. Show takes
 * the callback from args[0]. ShowAreaList then walks every area from ForestModel and skips any
 * whose common region has BuildingID -1. It reuses or creates one row per remaining area through
 * GetItem and trims the surplus. UIIDMap ties each row's transform instance ID to the area ID it
 * currently shows, so handlers bound only once per row still read the current ID. Init must run
 * before Show, since Init takes UIIDMap from the pool and UnInit returns it.
 */
using Custom;
using System;
using System.Collections.Generic;
using UnityEngine;

public class PanelSelectForest : PanelBase
{
    private ItemList mAreaItemlist;
    private Action<string> mCallback;
    /// <summary>
    /// Row transform instance ID to area ID, overwritten on every ShowAreaList so reused rows point
    /// at the area they now display.
    /// </summary>
    private Dictionary<int, string> UIIDMap;
    public override void Init(params object[] args)
    {
        UIIDMap = DictionaryPool<int, string>.Get();
        mContainer["CloseBtn"].SetButtonOnClick(OnCancel);
    }

    public override void Show(params object[] args)
    {
        mCallback = args[0] as Action<string>;
        mAreaItemlist = mContainer["AreaItemList"].ItemList;
        mAreaItemlist.Init();
        ShowAreaList();
    }

    public override void Refresh(params object[] args)
    {

    }

    public override void Hide()
    {

    }
    public override void UnInit()
    {
        DictionaryPool<int, string>.Recycle(UIIDMap);
    }

    /// <summary>
    /// Returns the existing row at index when the list already holds more rows than that, otherwise
    /// instantiates a new one; indexes arrive in order 0, 1, 2, so a new row is only needed past
    /// the current count.
    /// </summary>
    private TransformContainer GetItem(int index)
    {
        if (mAreaItemlist.Count > index)
        {
            return mContainer[mAreaItemlist.GetItem(index)];
        }
        return mContainer[mAreaItemlist.InstantiateItem(-1, true)];
    }

    private void ShowAreaList()
    {
        int count = 0;
        var areaDataMap = SingletonMonoBehaviour<ForestModel>.Instance.GetAllAreaDataMap();
        foreach (var areaDataKey in areaDataMap)
        {
            var id = areaDataKey.Key;
            var forestAreaData = areaDataKey.Value;
            ForestAreaInfo forestAreaInfo = SingletonMonoBehaviour<ForestModel>.Instance.GetForestAreaInfo(id);
            CommonRegionData commonRegionData = SingletonMonoBehaviour<CommonRegionModel>.Instance.GetRegionData(forestAreaInfo.CommonRegionID);
            if (commonRegionData.BuildingID == -1)
            {
                continue;
            }

            // count advances only for areas that pass the building filter, so rows stay packed
            // with no gaps.
            TransformContainer container = GetItem(count++);
            container["Name"].TextMeshProUGUI.SetText(forestAreaInfo.GetName());
            int objAmount = forestAreaData.GetObjAmount();
            container["ObjAmount"].TextMeshProUGUI.SetText("{0}", objAmount);

            int instanceID = container.transform.GetInstanceID();
            // The tooltip is set up only the first time a row is seen; it looks the area ID up at
            // hover time instead of capturing id, so it stays correct after the row is reused for
            // another area.
            if (!UIIDMap.ContainsKey(instanceID))
            {
                PanelBase func()
                {
                    if (UIIDMap.TryGetValue(instanceID, out string areaID))
                    {
                        return SingletonMonoBehaviour<UIManager>.Instance.OpenUnique(PanelEnum.ForestAreaDetail, areaID, true);
                    }

                    return null;
                }

                container.ToolTip.InitFixedPositionPanel(PanelEnum.ForestAreaDetail, func);
            }

            // The callback runs before the panel closes, and only while the row still maps to an
            // area.
            container.SetButtonOnClick(() =>
            {
                if (UIIDMap.TryGetValue(instanceID, out string areaID))
                {
                    mCallback?.Invoke(areaID);
                    SingletonMonoBehaviour<UIManager>.Instance.Close(this);
                }
            });

            UIIDMap[instanceID] = id;
        }

        // Trims the list to count rows, so rows left over from a longer earlier list are dropped.
        mAreaItemlist.TrimItem(count);
    }
}
