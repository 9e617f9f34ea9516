/*
 * Shows a region's name and description plus one line for each entity in it, skipping hidden and
 * dead entities. Rows are reused through GetItem and trimmed to the number of entities shown.
 */
using UnityEngine;
using TMPro;

public class PanelRegionPreview : PanelBase {
    /// <summary>
    /// Names of child objects looked up through mContainer.
    /// </summary>
    private static class UIs {
        public const string RegionNameText = "RegionNameText";
        public const string RegionDescText = "RegionDescText";
        public const string EntityList = "EntityList";
    }

    private ItemList mEntityItemList;

    public override void Init(params object[] args) {
        mEntityItemList = mContainer[UIs.EntityList].ItemList;
        mEntityItemList.Init();
    }
    
    public override void UnInit() {}

    private TransformContainer GetItem(int index) {
        if (mEntityItemList.Count > index) {
            return mContainer[mEntityItemList.GetItem(index)];
        }
        return mContainer[mEntityItemList.InstantiateItem()];
    }

    public override void Show(params object[] args) {
        // args[0] is the map ID and args[1] the region ID, both passed as strings.
        string mapID = (string) args[0];
        string regionID = (string) args[1];

        var info = MapModel.Instance.GetRegionInfo(mapID, regionID);
        mContainer[UIs.RegionNameText].TextMeshProUGUI.text = info.GetName();
        mContainer[UIs.RegionDescText].TextMeshProUGUI.text = info.GetDesc();

        int count = 0;
        for (int i = 0; i < info.EntityIDList.Count; ++i) {
            string entityID = info.EntityIDList[i];
            var entityData = MapEntityModel.Instance.GetEntityData(entityID);
            // Skipped entities don't advance count, so the rows stay contiguous with no gaps.
            if(entityData.State == EntityState.Hide || entityData.State == EntityState.Dead) continue;

            var item = GetItem(count++);
            item.TextMeshProUGUI.text = "·" + entityData.GetFullName();
        }

        // Removes rows left from a region that showed more entities.
        mEntityItemList.TrimItem(count);
    }

    public override void Refresh(params object[] args) {}
    
    public override void Hide() {}
}
