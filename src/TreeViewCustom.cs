/*
 * Adds name filtering, catalog lookup and node creation to a generic TreeView whose root nodes
 * hold catalog items and whose child nodes hold entries. InitTree stores the item type used for
 * new catalogs and wires the filter input: typing refilters the tree, and clearing it shows every
 * node again. Each visibility pass runs between BeginUpdate and EndUpdate and ends by scrolling to
 * a relevant node. Nodes created or moved here are scrolled to and selected when they end up
 * visible.
 */
using TMPro;
using UIWidgets;
using UnityEngine.Events;

public class TreeViewCustom : TreeViewCustom<TreeViewCustomComponent, ITreeViewCustomItem>
{
    TreeViewCustomItemType Type;
    public TMP_InputField FilterInput;

    public void InitTree(TreeViewCustomItemType type)
    {
        Type = type;
        if (FilterInput != null)
        {
            // Reads FilterInput.text rather than the passed value; an empty field restores all
            // nodes, and any other text applies the filter.
            FilterInput.onValueChanged.AddListener((string value) =>
            {
                if (string.IsNullOrEmpty(FilterInput.text))
                {
                    ResetNameFilter();
                }
                else
                {
                    FilterByName();
                }
            });
            FilterInput.onEndEdit.AddListener((string value) =>
            {
                if (FilterInput.wasCanceled)
                {
                    GameTempValue.CanCancel = false;
                }
            });
        }
    }

    /// <summary>
    /// 重置名称搜索过滤
    /// </summary>
    void ResetNameFilter()
    {
        Nodes.BeginUpdate();
        foreach (var cat in Nodes)
        {
            foreach (var item in cat.Nodes)
            {
                item.SetVisibleWithoutNotify(true);
            }
            cat.SetVisibleWithoutNotify(true);
        }
        Nodes.CollectionChanged(); //fake trigger layout update
        Nodes.EndUpdate();
        if (SelectedNode != null)
        {
            ScrollToAnimated(SelectedNode); //scroll to selected node
        }
    }

    /// <summary>
    /// 按名称搜索
    /// </summary>
    void FilterByName()
    {
        TreeNode<ITreeViewCustomItem> scrollToNode = null;
        // The text is split on '|', and the resulting array, for example ["fire", "ice"] from
        // "fire|ice", is passed whole to ContainsAnyFilter for every catalog and entry name.
        string[] filter = FilterInput.text.Split('|');
        Nodes.BeginUpdate();
        foreach (var cat in Nodes)
        {
            // A catalog whose own name matches shows all of its entries, including ones that do
            // not match, and becomes the scroll target if nothing earlier was found.
            if ((cat.Item as TreeViewCustomCatalog).Name.ContainsAnyFilter(filter))
            {
                foreach (var item in cat.Nodes)
                {
                    item.SetVisibleWithoutNotify(true);
                }
                cat.SetVisibleWithoutNotify(true);
                if (scrollToNode == null)
                {
                    scrollToNode = cat;
                }
            }
            else
            {
                bool find = false;
                foreach (var item in cat.Nodes)
                {
                    var node = item.Item as TreeViewCustomItem;
                    item.SetVisibleWithoutNotify(node.Name.ContainsAnyFilter(filter));
                    if (item.IsVisible)
                    {
                        find = true;
                        if (scrollToNode == null)
                        {
                            scrollToNode = item;
                        }
                    }
                }
                // Otherwise the catalog is shown only when one of its entries matched, except a
                // default catalog, which stays visible even when none of its entries match.
                if ((cat.Item as TreeViewCustomCatalog).IsDefault)
                {
                    cat.SetVisibleWithoutNotify(true);
                }
                else
                {
                    cat.SetVisibleWithoutNotify(find);
                }
            }
        }
        Nodes.CollectionChanged(); //fake trigger layout update
        Nodes.EndUpdate();
        if (scrollToNode != null)
        {
            ScrollToAnimated(scrollToNode); //scroll to selected node
        }
    }

    /// <summary>
    /// A single static comparison, shared by all catalogs, orders child nodes by the items' own
    /// CompareTo.
    /// </summary>
    static readonly System.Comparison<TreeNode<ITreeViewCustomItem>> comparison = (x, y) =>
    {
        return x.Item.CompareTo(y.Item);
    };

    public System.Comparison<TreeNode<ITreeViewCustomItem>> GetComparison()
    {
        return comparison;
    }

    /// <summary>
    /// 查找指定目录的节点
    /// </summary>
    /// <param name="catalogName"></param>
    /// <param name="isMod"></param>
    /// <returns></returns>
    public TreeNode<ITreeViewCustomItem> FindCatalogNode(string catalogName, bool isMod)
    {
        TreeNode<ITreeViewCustomItem> catalog = null;
        foreach (var node in Nodes)
        {
            // Every root node is cast to a catalog. A match needs both the same IsMod flag and the
            // same name, so a mod catalog and a built-in catalog may share a name.
            var tempCata = node.Item as TreeViewCustomCatalog;
            if (tempCata.IsMod == isMod && tempCata.Name == catalogName)
            {
                catalog = node;
                break;
            }
        }
        // When no catalog matches, a new one of the stored Type is built with an empty, sorted
        // child list and appended to the roots. InitTree must have run first for Type to hold the
        // intended value.
        if (catalog == null)
        {
            catalog = new TreeNode<ITreeViewCustomItem>(new TreeViewCustomCatalog(Type, catalogName, false, isMod));
            catalog.Nodes = new ObservableList<TreeNode<ITreeViewCustomItem>>();
            catalog.Nodes.Comparison = GetComparison();
            Nodes.Add(catalog);
        }
        return catalog;
    }

    /// <summary>
    /// 创建节点
    /// </summary>
    /// <param name="type"></param>
    /// <param name="modID"></param>
    /// <param name="itemID"></param>
    /// <param name="itemName"></param>
    /// <param name="parent"></param>
    /// <returns></returns>
    public TreeNode<ITreeViewCustomItem> CreateNode(TreeViewCustomItemType type, ulong modID, string itemID, string itemName, TreeNode<ITreeViewCustomItem> parent)
    {
        var item = new TreeViewCustomItem(type, modID, itemID, itemName);
        var node = new TreeNode<ITreeViewCustomItem>(item);
        parent.Nodes.Add(node);
        // A node added under a catalog hidden by the current filter is neither scrolled to nor
        // selected.
        if (node.IsVisible && node.Parent.IsVisible)
        {
            ScrollTo(node);
            SelectNode(node);
        }
        return node;
    }

    /// <summary>
    /// 创建节点 (游戏自定义模组id使用该重载)
    /// </summary>
    /// <param name="type"></param>
    /// <param name="modID"></param>
    /// <param name="itemID"></param>
    /// <param name="itemName"></param>
    /// <param name="parent"></param>
    /// <returns></returns>
    public TreeNode<ITreeViewCustomItem> CreateNode(TreeViewCustomItemType type, ulong modID, int itemID, string itemName, TreeNode<ITreeViewCustomItem> parent)
    {
        // Same as the string overload, except that itemID is an int.
        var item = new TreeViewCustomItem(type, modID, itemID, itemName);
        var node = new TreeNode<ITreeViewCustomItem>(item);
        parent.Nodes.Add(node);
        if (node.IsVisible && node.Parent.IsVisible)
        {
            ScrollTo(node);
            SelectNode(node);
        }
        return node;
    }

    /// <summary>
    /// 转移节点父对象
    /// </summary>
    /// <param name="node"></param>
    /// <param name="targetParent"></param>
    public void ChangeNodeParent(TreeNode<ITreeViewCustomItem> node, TreeNode<ITreeViewCustomItem> targetParent)
    {
        // Removal and insertion are wrapped in one BeginUpdate/EndUpdate pair, so the move is
        // applied as a single update.
        Nodes.BeginUpdate();
        node.Parent.Nodes.Remove(node);
        targetParent.Nodes.Add(node);
        Nodes.EndUpdate();
        if (node.IsVisible && node.Parent.IsVisible)
        {
            ScrollTo(node);
            SelectNode(node);
        }
    }
}
