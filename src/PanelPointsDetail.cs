/*
 * Lists every accumulated point type with its current value, one row per entry of the point store
 * model's AccumulatePointInfoMap.
 */
using TMPro;
using UnityEngine;

public class PanelPointsDetail : PanelBase
{
    public ItemList PointsList;
    public override void Init(params object[] args)
    {
        PointsList.Init(null);
    }
    public override void Show(params object[] args)
    {
        // Clear(true) removes rows left from an earlier showing before one row per map entry is
        // created. Each value is looked up by the map key.
        PointsList.Clear(true);
        foreach (var accumulateInfoMapItem in SingletonMonoBehaviour<PointStoreModel>.Instance.AccumulatePointInfoMap)
        {
            var transformContainer = mContainer[PointsList.InstantiateItem()];
            transformContainer["Name"].TextMeshProUGUI.text = accumulateInfoMapItem.Value.GetName();
            transformContainer["Value"].TextMeshProUGUI.SetText("{0}", SingletonMonoBehaviour<PointStoreModel>.Instance.GetAccumulatePoint(accumulateInfoMapItem.Key));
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
