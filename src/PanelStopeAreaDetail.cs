/*
 * Shows the detail view for one named stope area: it sets the area's display name and rebuilds a
 * list with one "item: amount" row per entry. When the second argument is true, the rows come from
 * the area info's OreMap. Otherwise they come from the area data's ProductMap, using each entry's
 * Reserve. Init caches and initializes the row list, so it must run before Show.
 */
using UnityEngine;
using UnityEngine.Rendering;
using UnityEngine.UI;
using DG.Tweening;
using TMPro;

public class PanelStopeAreaDetail : PanelBase
{
    private ItemList mOreItemList;

    public override void Init(params object[] args)
    {
        mOreItemList = mContainer["OreItemList"].ItemList;
        mOreItemList.Init(null);
    }

    public override void Show(params object[] args)
    {
        // Show expects args[0] to be the area name string and args[1] a bool; a missing argument
        // or a different type makes these casts throw.
        var areaName = (string)args[0];
        bool isOre = (bool)args[1];
        var areaInfo = SingletonMonoBehaviour<StopeModel>.Instance.GetAreaInfo(areaName);

        mContainer["AreaName"].TextMeshProUGUI.SetText(areaInfo.GetName());

        // Old rows are cleared first, so showing the panel again replaces the list instead of
        // appending a second copy of it.
        mOreItemList.Clear(true);

        if (isOre)
        {
            // 矿石区域
            var itemSpawnMap = areaInfo.OreMap;
            foreach(var kv in itemSpawnMap)
            {
                var itemID = kv.Key;
                var amount = kv.Value;

                SingletonMonoBehaviour<ItemModel>.Instance.TryGetItemInfo(itemID, out var itemInfo);
                // If TryGetItemInfo finds nothing, itemInfo is null and the null-conditional
                // yields a null name instead of throwing, so the row is still created.
                var itemName = itemInfo?.GetText("Name");


                var trans = mOreItemList.InstantiateItem();
                var container = mContainer[trans];
                
                container.TextMeshProUGUI.text = Singleton<LocalizationManager>.Instance.Format("{0}：{1}", itemName, amount.ToString());
                
            }
        }
        else
        {
            // 石料区域
            var stopeAreaData = SingletonMonoBehaviour<StopeModel>.Instance.GetAreaData(areaName);
            foreach (var itemProductionInfo in stopeAreaData.ProductMap)
            {
                var itemID = itemProductionInfo.Key;
                // Stone areas list the remaining Reserve of each product rather than a fixed
                // amount from the area info.
                var amount = itemProductionInfo.Value.Reserve;


                SingletonMonoBehaviour<ItemModel>.Instance.TryGetItemInfo(itemID, out var itemInfo);
                var itemName = itemInfo?.GetText("Name");


                var trans = mOreItemList.InstantiateItem();
                var container = mContainer[trans];

                container.TextMeshProUGUI.text = Singleton<LocalizationManager>.Instance.Format("{0}：{1}", itemName, amount.ToString());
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
