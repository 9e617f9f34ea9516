/*
 * A picker for map entities: toggles select a MapEntityType category, and TreeViewEntityData fills
 * CatalogTree with that category's entities for ModID. A name filter hides tree nodes, and a
 * second list shows the picked IDs with remove buttons. With a maximum of 1, picking a node
 * confirms at once; otherwise picks collect in SelectedItems until OK. SelectedItems comes from a
 * pool in Show and goes back in Hide, so Show must run before any tree, toggle or OK event.
 */
using System;
using System.Collections.Generic;
using TMPro;
using UIWidgets;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;

/// <summary>
/// 地图实体选择面板
/// </summary>
public class PanelSelectMapEntity : PanelBase
{
    /// <summary>
    /// 实体树
    /// </summary>
    public TreeViewEntity CatalogTree;

    /// <summary>
    /// 树数据源
    /// </summary>
    public TreeViewEntityData TreeViewEntityData;

    /// <summary>
    /// 按名称搜索过滤
    /// </summary>
    public TMP_InputField FilterNameInput;

    /// <summary>
    /// 已选择列表
    /// </summary>
    private ItemList SelectedList;

    /// <summary>
    /// 类型toggle列表
    /// </summary>
    private ItemList CatalogToggleItemList;

    /// <summary>
    /// 已选择的实体
    /// </summary>
    private HashSet<string> SelectedItems;

    /// <summary>
    /// 类型（角色、物品、特效、摄像机）
    /// </summary>
    private int mCatalogType = -1;

    /// <summary>
    /// 回调
    /// </summary>
    private Action<List<string>> mCallback;

    /// <summary>
    /// 最大可选择数量
    /// </summary>
    private int mMaxCount;

    /// <summary>
    /// 选中的实体
    /// </summary>
    private string SelectedID;

    /// <summary>
    /// 所属mod
    /// </summary>
    private ulong ModID;

    /// <summary>
    /// 按名称过滤的字符串
    /// </summary>
    private string FilterName;

    public override void Init(params object[] args)
    {
        CatalogToggleItemList = mContainer["CatalogToggleGroup"].ItemList;
        CatalogToggleItemList.Init(null);

        // One toggle is made per type from Character up to Count, excluding Count, so a toggle's item
        // index equals its type's int value, and Show depends on this.
        for (MapEntityType type = MapEntityType.Character; type < MapEntityType.Count; type++)
        {
            int index = (int)type;
            var container = mContainer[CatalogToggleItemList.InstantiateItem(-1, true)];
            container["Label"].TextMeshProUGUI.text = type.ToChinese();
            container.SetToggleOnValueChanged((bool isOn) =>
            {
                // Only the toggle that turns on acts. It clears the name filter and reloads the
                // tree for its category.
                if (isOn)
                {
                    mCatalogType = index;

                    //清空名称过滤
                    FilterName = string.Empty;
                    FilterNameInput.text = string.Empty;
                    UpdateCatalogList(null);
                }
            });
        }


        FilterNameInput.onEndEdit.AddListener((value) =>
        {
            if (FilterNameInput.wasCanceled)
            {
                GameTempValue.CanCancel = false;
            }

            FilterName = value;

            // An empty entry shows every node again, and any other text filters the tree.
            if (string.IsNullOrEmpty(value))
            {
                ResetNameFilter();
            }
            else
            {
                FilterByName();
            }
        });

        SelectedList = mContainer["SelectedList"].ItemList;
        SelectedList.Init(null);

        // 当选择节点时
        CatalogTree.NodeSelected.AddListener((selectNode) =>
        {
            if (selectNode.Item is TreeViewEntityItem info)
            {
                if (mMaxCount == 1)
                {
                    SelectedItems.Add(info.ID);
                    OnOKBtn();
                }
                else
                {
                    // Picks past mMaxCount and duplicates are ignored.
                    if (SelectedItems.Count < mMaxCount && !SelectedItems.Contains(info.ID))
                    {
                        SelectedItems.Add(info.ID);
                        UpdateSelectedList();
                    }
                    // Clears the tree's own selection, so picks are kept only in SelectedItems.
                    CatalogTree.DeselectAll(false);
                }
            }
        });

        mContainer["CloseBtn"].SetButtonOnClick(OnCancel);
        mContainer["OKBtn"].SetButtonOnClick(OnOKBtn);
    }

    public override void UnInit()
    {

    }

    public override void Show(params object[] args)
    {
        SelectedItems = HashSetPool<string>.Get();

        //清空名称过滤
        FilterName = string.Empty;
        FilterNameInput.text = string.Empty;
        mMaxCount = int.MaxValue;
        // Expected args: callback, maximum count as a boxed int, preselected entity ID (may be
        // null) and mod ID as a boxed ulong. The unboxing casts throw on any other type.
        mCallback = args[0] as Action<List<string>>;
        mMaxCount = (int)args[1];
        SelectedID = args[2] as string;
        ModID = (ulong)args[3];
        var info = MapEntityModel.Instance.GetEntityInfo(SelectedID);
        if (info != null)
        {
            mCatalogType = (int)info.Type;
            // Turns on the matching category toggle without firing its listener, then loads the
            // tree directly with the preselected ID. That ID is not added to SelectedItems.
            mContainer[CatalogToggleItemList.GetItem((int)info.Type)].Toggle.SetIsOnWithoutNotify(true);
            UpdateCatalogList(SelectedID);
        }
        else
        {
            mContainer[CatalogToggleItemList.GetItem(0)].Toggle.SetIsOnWithoutNotify(true);
            // SetIsOnWithoutNotify does not fire the listener, so it is called by hand to load the
            // first category's tree.
            mContainer[CatalogToggleItemList.GetItem(0)].Toggle.onValueChanged.Invoke(true);
        }
        UpdateSelectedList();
    }

    public override void Refresh(params object[] args)
    {

    }

    public override void Hide()
    {
        // The tree data is cleared as well, so the next Show always builds it again.
        HashSetPool<string>.Recycle(SelectedItems);
        TreeViewEntityData.Clear();
        mCallback = null;
    }

    /// <summary>
    /// 点击确定按钮
    /// </summary>
    void OnOKBtn()
    {
        if (SelectedItems.Count > 0)
        {
            // Copies the set into a new list, so the callback's list does not depend on the set
            // recycled in Hide. A HashSet has no defined enumeration order, so pick order is not
            // kept.
            List<string> list = new List<string>(SelectedItems);
            mCallback?.Invoke(list);
        }
        UIManager.Instance.Close(this);
    }

    /// <summary>
    /// 更新分类列表
    /// </summary>
    /// <param name="entityInfoID">选中的实体id，可为空</param>
    private void UpdateCatalogList(string entityInfoID)
    {
        TreeViewEntityData.Clear();
        TreeViewEntityData.UpdateData(ModID, mCatalogType, entityInfoID);
    }

    /// <summary>
    /// 更新选中列表
    /// </summary>
    private void UpdateSelectedList()
    {
        // Rebuilds the whole list from SelectedItems. Each remove button captures its own ID and
        // calls OnSelectedItem, which removes the ID and rebuilds the list.
        SelectedList.Clear(true);
        foreach (var entityInfoID in SelectedItems)
        {
            MapEntityInfo info = MapEntityModel.Instance.GetEntityInfo(entityInfoID);
            var element = mContainer[SelectedList.InstantiateItem(-1, true)];
            element["Name"].TextMeshProUGUI.text = LocalizationManager.Instance.Format("{0} ({1})", info.GetName(), entityInfoID);
            element["RemoveBtn"].SetButtonOnClick(() =>
            {
                OnSelectedItem(entityInfoID);
            });
        }
    }

    private void OnSelectedItem(string entityInfoID)
    {
        SelectedItems.Remove(entityInfoID);
        UpdateSelectedList();
    }

    public override void OnConfirm()
    {
        OnOKBtn();
    }

    /// <summary>
    /// 重置按名称过滤显示
    /// </summary>
    private void ResetNameFilter()
    {
        FilterName = string.Empty;
        CatalogTree.Nodes.BeginUpdate();
        // Visibility is changed without per-node notifications, so CollectionChanged inside the
        // Begin/End update pair refreshes the tree once.
        foreach (TreeNode<ITreeViewEntityItem> root in CatalogTree.Nodes)
        {
            //一级节点
            foreach (var child in root.Nodes)
            {
                //二级节点
                child.SetVisibleWithoutNotify(true);
            }

            root.SetVisibleWithoutNotify(true);
        }
        CatalogTree.Nodes.CollectionChanged();        
        CatalogTree.Nodes.EndUpdate();
    }

    /// <summary>
    /// 按名称进行过滤显示
    /// </summary>
    private void FilterByName()
    {
        TreeNode<ITreeViewEntityItem> firstVisibleNode = null;
        // The filter text is split on '|' into several keywords, and each second-level name is
        // checked against them with ContainsAnyFilter.
        var keywordSplit = FilterName.Split('|');
        CatalogTree.Nodes.BeginUpdate();
        foreach (TreeNode<ITreeViewEntityItem> root in CatalogTree.Nodes)
        {
            bool rootVisible = false;
            //一级节点                        
            foreach (var child in root.Nodes)
            {
                //二级节点
                var childInfo = child.Item as TreeViewEntityItem;
                child.SetVisibleWithoutNotify(childInfo.Name.ContainsAnyFilter(keywordSplit));

                if (child.IsVisible)
                {
                    rootVisible = true;
                    if (firstVisibleNode == null)
                    {
                        firstVisibleNode = child;
                    }
                }
            }

            // A top-level node stays visible only if at least one of its children matched.
            root.SetVisibleWithoutNotify(rootVisible);
        }
        CatalogTree.Nodes.CollectionChanged();      
        CatalogTree.Nodes.EndUpdate();
        if (firstVisibleNode != null)
        {
            // Scrolls to the first matching child in tree order, and does not scroll when nothing
            // matched.
            CatalogTree.ScrollToAnimated(firstVisibleNode);
        }
    }
}
