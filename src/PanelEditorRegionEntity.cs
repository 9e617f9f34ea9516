/*
 * Lists the entities of one region of a map and lets the user add, edit and delete them. A row of
 * catalog toggles picks a MapEntityType, and TreeViewEntityData loads that type's templates into
 * CatalogTree. A name filter hides tree nodes that don't match. Selecting a template node creates
 * entity data bound to this map and region and adds its ID to the region. The entity list is a
 * dynamic ItemList that reads its rows from EntityIDList, the snapshot built by ShowEntityList.
 * Edit and delete actions pass through CanEditMapEntity first, and Hide invokes the callback given
 * to Show.
 */
using System;
using System.Collections.Generic;
using TMPro;
using UIWidgets;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

public class PanelEditorRegionEntity : PanelBase
{
    public TreeViewEntity CatalogTree;
    public TreeViewEntityData TreeViewEntityData;
    public TMP_InputField FilterNameInput;
    public ItemList EntityList;
    public ItemList CatalogToggleItemList;
    /// <summary>
    /// Set from args[2] in Show and called with no arguments in Hide.
    /// </summary>
    private Action Callback;
    private int CatalogType;
    private string MapID;
    /// <summary>
    /// The region that receives new entities. ShowEntityList sorts its EntityIDList in place.
    /// </summary>
    private RegionInfo Region;
    /// <summary>
    /// A pooled snapshot of Region.EntityIDList. InitEntityItem indexes it by row, so it has to be
    /// rebuilt through ShowEntityList after any change to the region's list.
    /// </summary>
    private List<string> EntityIDList;
    public override void Init(params object[] args)
    {
        EntityIDList = ListPool<string>.Get();
        EntityList.Init(InitEntityItem);
        CatalogToggleItemList.Init();
        // Creates one toggle for each MapEntityType below Count. Toggle index i equals the enum
        // value i, and CatalogType stores that index.
        for (MapEntityType i = 0; i < MapEntityType.Count; i++)
        {
            int index = (int)i;
            TransformContainer container = mContainer[CatalogToggleItemList.InstantiateItem(-1, true)];
            container["Label"].TextMeshProUGUI.text = i.ToChinese();
            // Only a toggle turning on reloads anything, and the toggle being switched off is
            // ignored. Reloading clears the filter text and the tree data, then loads the chosen
            // type.
            container.SetToggleOnValueChanged((isOn) =>
            {
                if (isOn)
                {
                    CatalogType = index;
                    FilterNameInput.text = string.Empty;
                    TreeViewEntityData.Clear();
                    TreeViewEntityData.UpdateData(0, CatalogType);
                }
            });
        }

        CatalogTree.NodeSelected.AddListener(OnTreeViewSelected);
        // A cancelled edit still applies its text. Empty text makes every node visible again.
        FilterNameInput.onEndEdit.AddListener((value) =>
        {
            if (FilterNameInput.wasCanceled)
            {
                GameTempValue.CanCancel = false;
            }
            if (string.IsNullOrEmpty(value))
            {
                ResetNameFilter();
            }
            else
            {
                FilterByName();
            }
        });

        mContainer["CloseBtn"].SetButtonOnClick(OnCancel);
    }

    public override void Show(params object[] args)
    {
        CatalogType = 0;
        // args[0] is the map ID, args[1] the region and args[2] the callback.
        MapID = args[0] as string;
        Region = args[1] as RegionInfo;
        Callback = args[2] as Action;
        // All toggles are turned off silently, then the first is turned on and its onValueChanged
        // is invoked by hand. SetIsOnWithoutNotify alone would not run the handler that loads type
        // 0 into the tree.
        for (int i = 0; i < CatalogToggleItemList.Count; i++)
        {
            mContainer[CatalogToggleItemList.GetItem(i)].Toggle.SetIsOnWithoutNotify(false);
        }
        mContainer[CatalogToggleItemList.GetItem(0)].Toggle.SetIsOnWithoutNotify(true);
        mContainer[CatalogToggleItemList.GetItem(0)].Toggle.onValueChanged.Invoke(true);
        ShowEntityList();
    }

    public override void Refresh(params object[] args)
    {
    }

    public override void Hide()
    {
        // The dynamic list and the tree data are emptied before the callback runs. Callback must
        // have been set by Show.
        EntityList.SetDynamicTotalCount(0);
        TreeViewEntityData.Clear();
        Callback();
    }

    public override void UnInit()
    {
        ListPool<string>.Recycle(EntityIDList);
    }

    /// <summary>
    /// Only nodes holding a TreeViewEntityItem add entities. Other node items are ignored.
    /// </summary>
    private void OnTreeViewSelected(TreeNode<ITreeViewEntityItem> node)
    {
        TreeViewEntityItem item;
        if ((item = node.Item as TreeViewEntityItem) != null)
        {
            // With left Control held, the amount is asked for through PanelEditorInteger, and
            // AddEntity runs in its callback with the chosen amount. Otherwise one entity is added
            // right away.
            if (Input.GetKey(KeyCode.LeftControl))
            {
                Action<int> callback = (amount) =>
                {
                    AddEntity(item.ID, amount);
                };

                // maxCount stays 100 unless the template is an item whose MaxStack is above 1.
                // Example: MaxStack 20 gives 20, while MaxStack 1 keeps 100.
                int maxCount = 100;
                var infoData = SingletonMonoBehaviour<MapEntityModel>.Instance.GetEntityInfo(item.ID);
                if(infoData.Type == MapEntityType.Item)
                {
                    ItemInfo itemInfo;
                    if (SingletonMonoBehaviour<ItemModel>.Instance.TryGetItemInfo(infoData.TargetID, out itemInfo) && itemInfo.MaxStack > 1)
                        maxCount = itemInfo.MaxStack;
                }

                PanelEditorInteger.Open(1, 1, maxCount, "数量", callback);
            }
            else
            {
                AddEntity(item.ID);
            }

            void AddEntity(string infoID, int amount = 1)
            {
                // temp comes from ListPool and goes back when the using block ends. Each entry
                // that CreateEntityDataByEditor puts in it gets the current mod ID and this map
                // and region as both its current and origin location. Its ID is then added to
                // Region.
                using (ListPool<MapEntityData>.Block(out List<MapEntityData> temp))
                {
                    SingletonMonoBehaviour<MapEntityModel>.Instance.CreateEntityDataByEditor(infoID, amount, Custom.Distribution.ModManager.CurModID, temp);
                    foreach (var entityData in temp)
                    {
                        entityData.ModID = Custom.Distribution.ModManager.CurModID;
                        entityData.LocationID = MapID;
                        entityData.RegionID = Region.ID;
                        entityData.OriginLocationID = MapID;
                        entityData.OriginRegionID = Region.ID;
                        Region.AddEntityID(entityData.ID);
                    }
                }
                ShowEntityList();
            }
            CatalogTree.DeselectAll(false);
        }
    }

    private void ResetNameFilter()
    {
        // Shows every child and every parent, treating the tree as two levels. BeginUpdate and
        // EndUpdate batch the changes, and CollectionChanged makes the tree redraw, since
        // SetVisibleWithoutNotify sends no notice.
        CatalogTree.Nodes.BeginUpdate();
        foreach (var item in CatalogTree.Nodes)
        {
            foreach (var subItem in item.Nodes)
            {
                subItem.SetVisibleWithoutNotify(true);
            }
            item.SetVisibleWithoutNotify(true);
        }
        CatalogTree.Nodes.CollectionChanged();
        CatalogTree.Nodes.EndUpdate();
    }

    /// <summary>
    /// Matching uses string.Contains, which is ordinal and case-sensitive. A parent stays visible
    /// only while at least one of its children matches. The view then scrolls to the first matching
    /// child in tree order.
    /// </summary>
    private void FilterByName()
    {
        TreeNode<ITreeViewEntityItem> firstVisibleTreeNode = null;
        CatalogTree.Nodes.BeginUpdate();
        foreach (var item in CatalogTree.Nodes)
        {
            bool hasVisible = false;
            foreach (var subItem in item.Nodes)
            {
                // The cast assumes every child node holds a TreeViewEntityItem.
                var data = subItem.Item as TreeViewEntityItem;
                subItem.SetVisibleWithoutNotify(data.Name.Contains(FilterNameInput.text));
                if (subItem.IsVisible)
                {
                    hasVisible = true;
                    if (firstVisibleTreeNode == null)
                    {
                        firstVisibleTreeNode = subItem;
                    }
                }
            }
            item.SetVisibleWithoutNotify(hasVisible);
        }
        CatalogTree.Nodes.CollectionChanged();
        CatalogTree.Nodes.EndUpdate();

        if (firstVisibleTreeNode != null)
            CatalogTree.ScrollToAnimated(firstVisibleTreeNode);
    }

    /// <summary>
    /// Editing is allowed when the current mod ID is 0 or equals the entity's ModID. Otherwise a
    /// prompt is shown and false is returned. Both row buttons check this first.
    /// </summary>
    private bool CanEditMapEntity(string entityID)
    {
        MapEntityData mapEntityData = SingletonMonoBehaviour<MapEntityModel>.Instance.GetOriginData(entityID);
        if (Custom.Distribution.ModManager.CurModID == 0 || mapEntityData.ModID == Custom.Distribution.ModManager.CurModID)
        {
            return true;
        }
        else
        {
            SingletonMonoBehaviour<UIManager>.Instance.OpenUnique(PanelEnum.Prompt, new PromptData() { Content = "系统实体无法修改。", YesText = Singleton<LocalizationManager>.Instance.GetText(ConstText.Confirm), Buttons = PromptButton.Yes });
            return false;
        }
    }

    private void OnEditEntityBtn(string entityID)
    {
        // An entity whose template no longer exists cannot be edited, and the prompt tells the
        // user to delete it.
        MapEntityData mapEntityData = SingletonMonoBehaviour<MapEntityModel>.Instance.GetOriginData(entityID);
        MapEntityInfo mapEntityInfo = SingletonMonoBehaviour<MapEntityModel>.Instance.GetEntityInfo(mapEntityData.InfoID);
        if (mapEntityInfo == null)
        {
            SingletonMonoBehaviour<UIManager>.Instance.OpenUnique(PanelEnum.Prompt, new PromptData() { Buttons = PromptButton.Yes, YesText = Singleton<LocalizationManager>.Instance.GetText(ConstText.Confirm), Content = "实体关联的实体模板不存在，请删除该实体" });
            return;
        }
        // The edit panel gets a callback that rebuilds the list after editing.
        Action callback = () =>
        {
            ShowEntityList();
        };
        SingletonMonoBehaviour<UIManager>.Instance.OpenUnique(PanelEnum.EditMapEntityData, entityID, callback, Custom.Distribution.ModManager.CurModID);
    }

    private void OnDeleteEntityBtn(string entityID)
    {
        MapEntityData mapEntityData = SingletonMonoBehaviour<MapEntityModel>.Instance.GetOriginData(entityID);
        // The region is looked up from the entity's own LocationID and RegionID, not taken from
        // the Region field.
        RegionInfo regionInfo = SingletonMonoBehaviour<MapModel>.Instance.GetRegionInfo(mapEntityData.LocationID, mapEntityData.RegionID);
        // Removal happens only when the prompt passes true. The entity is then removed from the
        // model, its ID is removed from the region, and the list is rebuilt.
        Action<bool> callback = (bool confirm) =>
        {
            if (confirm)
            {
                SingletonMonoBehaviour<MapEntityModel>.Instance.RemoveEntityByEditor(entityID);
                regionInfo.EntityIDList.Remove(entityID);
                ShowEntityList();
            }
        };
        string content = Singleton<LocalizationManager>.Instance.Format("删除后将无法恢复，是否确实要删除{0}？", entityID);
        SingletonMonoBehaviour<UIManager>.Instance.OpenUnique(PanelEnum.Prompt, new PromptData() { Content = content, Callback = callback, Buttons = PromptButton.Confirm | PromptButton.Cancel });
    }

    private void ShowEntityList()
    {
        EntityIDList.Clear();
        // The region's own list is sorted in place with the model's comparison before it is
        // copied, so the region keeps that order too.
        Region.EntityIDList.Sort(SingletonMonoBehaviour<MapEntityModel>.Instance.SortEditorEntityList);
        EntityIDList.AddRange(Region.EntityIDList);
        // Setting the total makes EntityList call InitEntityItem for each row, with an index into
        // EntityIDList.
        EntityList.SetDynamicTotalCount(EntityIDList.Count);
    }

    /// <summary>
    /// Called as the list shows each row. The buttons are rebound on every call, so they capture
    /// this row's entityID.
    /// </summary>
    private void InitEntityItem(Transform trans, int index)
    {
        string entityID = EntityIDList[index];
        TransformContainer container = mContainer[trans];
        MapEntityData mapEntityData = SingletonMonoBehaviour<MapEntityModel>.Instance.GetOriginData(entityID);
        container["Name"].TextMeshProUGUI.text = mapEntityData.GetEditorName();
        container["EntityID"].TextMeshProUGUI.text = entityID;
        container["EditBtn"].SetButtonOnClick(() =>
        {
            if (CanEditMapEntity(entityID))
                OnEditEntityBtn(entityID);
        });
        container["DeleteBtn"].SetButtonOnClick(() =>
        {
            if (CanEditMapEntity(entityID))
                OnDeleteEntityBtn(entityID);
        });
    }
}
