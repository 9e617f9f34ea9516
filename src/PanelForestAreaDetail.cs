/*
 * Shows one forest area's objects in three groups. Init builds the three group rows once, labels
 * them with the work type names for indices 0 to 2, and keeps each row's own item list. Show takes
 * an area id and a flag saying whether area data exists. It then fills group i from the i-th
 * object map, taken from the area data's ObjMapList when the flag is set and otherwise from the
 * area info's ObjectMap.
 */
using Cysharp.Text;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// 林区详情
/// </summary>
public class PanelForestAreaDetail : PanelBase
{
    private ItemList mObjTypeItemList;
    private List<ItemList> mObjItemLists;
    public override void Init(params object[] args)
    {
        mObjTypeItemList = mContainer["ObjTypeItemList"].ItemList;
        mObjTypeItemList.Init();
        mObjItemLists = new List<ItemList>();
        // The group count is fixed at 3. The index i is the work type for the label and later the
        // index into the object map list.
        for (int i = 0; i < 3; i++)
        {
            var uiTransform = mObjTypeItemList.InstantiateItem(-1, true);
            TransformContainer itemUI = mContainer[uiTransform];
            int nameTextID = ForestModel.Instance.GetWorkTypeNameTextID(i);
            string name = LocalizationManager.Instance.GetText(nameTextID);
            itemUI["TypeNameText"].TextMeshProUGUI.SetText(name);
            ItemList objItemList = itemUI.ItemList;
            objItemList.Init();
            mObjItemLists.Add(objItemList);
        }
    }

    public override void Show(params object[] args)
    {
        // PanelForest's area tooltip passes the area id and the area-data flag in this order.
        // Wrong types make the casts throw.
        string areaID = (string)args[0];
        bool hasData = (bool)args[1];
        ForestAreaInfo areaInfo = ForestModel.Instance.GetForestAreaInfo(areaID);
        List<Dictionary<string, int>> objMaps;
        if (hasData)
        {
            // When hasData is true, GetAreaData is expected to return data for the id, since its
            // ObjMapList is read without a check.
            ForestAreaData areaData = ForestModel.Instance.GetAreaData(areaID);
            objMaps = areaData.ObjMapList;
        } 
        else
        {
            objMaps = areaInfo.ObjectMap;
        }

        mContainer["AreaName"].TextMeshProUGUI.SetText(areaInfo.GetName());
        mContainer["DescText"].TextMeshProUGUI.SetText(areaInfo.GetDesc());
        // The loop runs over the three groups, so any object maps past the third are not shown.
        for (int i = 0; i < mObjItemLists.Count; i++)
        {
            ItemList objItemList = mObjItemLists[i];
            // Each group is cleared before it is refilled; groups past objMaps.Count are left
            // empty.
            objItemList.Clear();
            if (i >= objMaps.Count)
                continue;
            var map = objMaps[i];
            foreach (var kvp in map)
            {
                string objID = kvp.Key;
                int amount = kvp.Value;
                // Each object id must resolve, because GetName is called without a null check.
                // Each row reads name:amount, for example an amount of 12 gives "name:12".
                ForestObjectInfo objInfo = ForestModel.Instance.GetForestObjectInfo(objID);
                string name = objInfo.GetName();
                var uiTransform = objItemList.InstantiateItem(-1, true);
                TransformContainer itemUI = mContainer[uiTransform];
                itemUI.TextMeshProUGUI.SetText(LocalizationManager.Instance.Format("{0}:{1}", name, amount.ToString()));
            }
        }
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
}
