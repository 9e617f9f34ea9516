/*
 * Shows one inventory's items in a recycled scrolling list, narrowed first by a row of type
 * toggles and then by an ItemFilter edited through ItemFilterUI. Init builds the toggles and wires
 * the list and filter UI once. Show borrows two pooled id lists and a filter, and Hide returns
 * them, so refreshes and clicks belong between the two. A type change refills OptionalItemIdList
 * from the inventory and filters it into FilteredItemIdList, whose count drives the scroll list,
 * while a filter edit reruns only the second step.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.EventSystems;
using UnityEngine.Events;

/// <summary>
/// UI控件可以同时显示所有种类的物品<para/>
/// 物品数量应较多，此处使用动态滚动列表展示<para/>
/// 每个物品点击后触发注册事件<para/>
/// 此处有两层筛选，第一层根据类型，第二层根据其他过滤器
/// </summary>
public class ItemContainerView : MonoBehaviour
{
    /// <summary>
    /// These callbacks receive the clicked item's id. They are checked only when a row is first set
    /// up, so assign them before any rows are drawn.
    /// </summary>
    public UnityAction<int> OnItemClick;
    public UnityAction<int> OnItemRightClick;
    /// <summary>
    /// When set, each row's tooltip opens a fixed-position item detail panel built by this
    /// function; when null, the row's tooltip is uninitialised.
    /// </summary>
    public Func<PanelBase> ItemTooltipFunc;

    [SerializeField] private ItemList m_OptionalItemList;
    [SerializeField] private ItemList m_TypeToggleList;
    [SerializeField] private ItemFilterUI FilterUI;

    private TransformContainer Container;

    private ItemFilter Filter;

    /// <summary>
    /// This value survives Hide and Show, because Show copies it into the freshly obtained filter.
    /// </summary>
    private int SelectedType = -1;  //当前选择的物品类型

    /// <summary>
    /// A value of -1 shows top-level item types. Any other value lists only the subtypes whose
    /// ParentType equals it and switches the inventory query to the subtype form.
    /// </summary>
    private int ParentItemType;
    private InventoryType m_InventoryType;

    /// <summary>
    /// Both lists are taken from ListPool in Show and recycled in Hide. OptionalItemIdList holds
    /// the ids matching the type, and FilteredItemIdList holds the subset passing Filter, indexed
    /// by scroll row.
    /// </summary>
    private List<int> OptionalItemIdList;
    private List<int> FilteredItemIdList;
    private int PanelLayer;

    public void Init(int panelLayer, InventoryType inventoryType, int parentItemType)
    {
        PanelLayer = panelLayer;
        m_InventoryType = inventoryType;
        Container = new TransformContainer(transform);

        m_TypeToggleList.Init();
        ParentItemType = parentItemType;
        if (parentItemType == -1)
            InitItemTypeToggles();
        else
            InitItemSubTypeToggles();

        // The dynamic list calls InitItem for each visible row, and the Int UI data stores one
        // item id per row instance.
        m_OptionalItemList.Init(InitItem);
        m_OptionalItemList.InitUIData(ItemList.UIDataType.Int);

        // A filter edit reuses OptionalItemIdList without querying the inventory again.
        FilterUI.Init(() =>
        {
            //更新显示列表
            UpdateFilteredList();
            //重置滚动列表位置
            m_OptionalItemList.SetDynamicTotalCount(FilteredItemIdList.Count);
        });
    }
    public void Show()
    {
        OptionalItemIdList = ListPool<int>.Get();
        FilteredItemIdList = ListPool<int>.Get();

        Filter = SingletonMonoBehaviour<ItemModel>.Instance.GetItemFilter();
        Filter.ItemType = SelectedType;
        FilterUI.SetData(Filter, PanelLayer);

        //更新显示列表
        UpdateOptionalItemList(true);
    }
    public void Hide()
    {
        SingletonMonoBehaviour<ItemModel>.Instance.RecycleItemFilter(Filter);

        // This empties the scroll list before its backing id lists go back to the pool.
        m_OptionalItemList.SetDynamicTotalCount(0, false);

        ListPool<int>.Recycle(OptionalItemIdList);
        ListPool<int>.Recycle(FilteredItemIdList);
    }
    /// <summary>
    /// 初始化物品类型Toggle，第一个统一为“所有类型”，第二个开始
    /// 根据物品种类顺序展示Toggle类型
    /// </summary>
    private void InitItemTypeToggles()
    {
        // The loop starts at -1 so the first toggle is the all-types entry. For example, three
        // sorted types produce four toggles.
        for (int i = -1; i < SingletonMonoBehaviour<ItemModel>.Instance.mGameData.SortedItemTypeList.Count; i++)
        {
            int typeID = i > -1 ? SingletonMonoBehaviour<ItemModel>.Instance.mGameData.SortedItemTypeList[i] : -1;
            var trans = Container[m_TypeToggleList.InstantiateItem(-1)];

            // Each closure captures its own typeID. The handler uses Filter and the pooled lists,
            // which exist only between Show and Hide.
            trans.SetToggleOnValueChanged((isOn) =>
            {
                if (isOn)
                {
                    SelectedType = typeID;
                    Filter.ItemType = typeID;

                    //更新绘制列表
                    UpdateOptionalItemList(true);
                }
            });

            if (typeID != -1)
            {
                ItemTypeInfo itemTypeInfo = SingletonMonoBehaviour<ItemModel>.Instance.mGameData.ItemTypeInfoList[typeID];
                trans["Name"].TextMeshProUGUI.text = Singleton<LocalizationManager>.Instance.GetText(itemTypeInfo.NameID);
            }
            else
                trans["Name"].TextMeshProUGUI.text = Singleton<LocalizationManager>.Instance.GetText(ConstText.AllText);
        }

        // This turns the all-types toggle on without firing its handler, so no list refresh runs
        // during setup.
        Container[m_TypeToggleList.GetItem(0)].Toggle.SetIsOnWithoutNotify(true);
    }
    /// <summary>
    /// 初始化物品子类型Tooggle，父类型是Items的一级类型
    /// </summary>
    private void InitItemSubTypeToggles()
    {
        using (ListPool<SubItemTypeInfo>.Block(out var subItemTypeInfos))
        {
            subItemTypeInfos.Add(null); //加一个空值表示全类型
            foreach (var subItemType in SingletonMonoBehaviour<ItemModel>.Instance.mGameData.SortedItemSubTypes)
            {
                var subItemTypeInfo = SingletonMonoBehaviour<ItemModel>.Instance.GetSubItemTypeInfo(subItemType);
                // Only subtypes of ParentItemType are kept, in SortedItemSubTypes order, after the
                // null all-types entry at index 0.
                if (subItemTypeInfo.ParentType == ParentItemType)
                    subItemTypeInfos.Add(subItemTypeInfo);
            }

            for (int i = 0; i < subItemTypeInfos.Count; i++)
            {
                int typeID = subItemTypeInfos[i] != null ? subItemTypeInfos[i].ID : -1;
                var trans = Container[m_TypeToggleList.InstantiateItem(-1)];
                if (typeID == -1)
                    trans["Name"].TextMeshProUGUI.text = Singleton<LocalizationManager>.Instance.GetText(ConstText.AllText);
                else
                    trans["Name"].TextMeshProUGUI.text = Singleton<LocalizationManager>.Instance.GetText(subItemTypeInfos[i].NameID);

                trans.SetToggleOnValueChanged((isOn) =>
                {
                    if (isOn)
                    {
                        SelectedType = typeID;
                        Filter.ItemType = typeID;

                        //更新显示列表
                        UpdateOptionalItemList(true);
                    }
                });
            }
        }
    }
    /// <summary>
    /// 按类型筛选，再应用过滤器
    /// </summary>
    /// <param name="resetPos">是否重置滚动列表位置</param>
    private void UpdateOptionalItemList(bool resetPos)
    {
        // Both stages are rebuilt from scratch, so a type change discards earlier filter results.
        OptionalItemIdList.Clear();
        FilteredItemIdList.Clear();

        //筛选类型
        if (ParentItemType == -1)
            SingletonMonoBehaviour<ItemModel>.Instance.Inventory[m_InventoryType].CopyValidItemsByTypeTo(SelectedType, OptionalItemIdList);
        else
            SingletonMonoBehaviour<ItemModel>.Instance.Inventory[m_InventoryType].CopyValidItemsBySubTypeTo(ParentItemType, SelectedType, OptionalItemIdList);
        
        Filter.Apply(OptionalItemIdList, FilteredItemIdList);

        //更新绘制列表
        m_OptionalItemList.SetDynamicTotalCount(FilteredItemIdList.Count, resetPos);
    }
    /// <summary>
    /// 根据当前选中的类型筛选过滤器后的列表
    /// </summary>
    private void UpdateFilteredList()
    {
        FilteredItemIdList.Clear();
        Filter.Apply(OptionalItemIdList, FilteredItemIdList);
        m_OptionalItemList.SetDynamicTotalCount(FilteredItemIdList.Count);
    }
    /// <summary>
    /// 初始化物品UI显示
    /// </summary>
    private void InitItem(Transform trans, int index)
    {
        var container = Container[trans];
        // Here index is the scroll row, so it addresses FilteredItemIdList, not the inventory.
        ItemData itemData = SingletonMonoBehaviour<ItemModel>.Instance.GetItemDataByID(FilteredItemIdList[index]);

        container["Name"].TextMeshProUGUI.text = itemData.GetName();
        itemData.SetAmountText(container["Amount"].TextMeshProUGUI);

        SingletonMonoBehaviour<ItemModel>.Instance.TryGetItemInfo(itemData.InfoID, out ItemInfo itemInfo);
        SingletonMonoBehaviour<ItemModel>.Instance.SetItemIcon(itemInfo, itemData, container["Quality"].Image);

        int instanceId = container.transform.GetInstanceID();
        // A row instance that already holds UI data has had its handlers registered, so recycled
        // rows skip registration and only get their id updated below.
        bool hasRegister = m_OptionalItemList.TryGetIntUIData(instanceId, out int _);

        if (!hasRegister)
        {
            //只有界面有监听时才注册相应按钮
            if (OnItemClick != null)
            {
                container["button"].SetButtonOnClick(() =>
                {
                    // The id is read at click time because a recycled row shows different items
                    // over time; a row with no stored id ignores the click.
                    if (!m_OptionalItemList.TryGetIntUIData(instanceId, out int itemId))
                        return;

                    OnItemClick(itemId);
                });
            }

            if (OnItemRightClick != null)
            {
                container["button"].SetOnRightClick((go, eventData) =>
                {
                    if (!m_OptionalItemList.TryGetIntUIData(instanceId, out int itemId))
                        return;

                    OnItemRightClick(itemId);
                });
            }

            if (ItemTooltipFunc != null)
                container.ToolTip.InitFixedPositionPanel(PanelEnum.ItemDetail, ItemTooltipFunc);
            else
                container.ToolTip.UnInit();
        }

        // This runs after the registration check, so on a row's first setup hasRegister is false
        // and the handlers are added exactly once.
        m_OptionalItemList.SetUIData(instanceId, itemData.ID);
        container.ToolTip.Refresh();
    }
}
