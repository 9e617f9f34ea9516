using System.Collections.Generic;
using Custom;
using Custom.Distribution;
using UIWidgets;
using UnityEngine;

/// <summary>
/// Fills a TreeViewEntity with the map entity infos of one type, grouped by their catalog.
/// </summary>
public class TreeViewEntityData : MonoBehaviour
{
    [SerializeField]
    protected TreeViewEntity TreeView;

    private ObservableList<TreeNode<ITreeViewEntityItem>> Nodes;

    // Nodes are kept after Clear and reused, so rebuilding the tree makes no garbage.
    private Stack<TreeNode<ITreeViewEntityItem>> CatalogNodePool;
    private Stack<TreeNode<ITreeViewEntityItem>> SubNodePool;

    /// <summary>
    /// Rebuilds the tree with the entity infos of catalogType (every type when negative) that belong
    /// to the base game or to the mod (the current mod when modID is 0), then selects the entity
    /// with selectEntityInfoID if there is one.
    /// </summary>
    public void UpdateData(ulong modID, int catalogType, string selectEntityInfoID = null)
    {
        if (TreeView.Nodes == null)
        {
            TreeView.Init();
            Nodes = new ObservableList<TreeNode<ITreeViewEntityItem>>();
            TreeView.Nodes = Nodes;

            CatalogNodePool = new Stack<TreeNode<ITreeViewEntityItem>>();
            SubNodePool = new Stack<TreeNode<ITreeViewEntityItem>>();
        }

        ulong mod = modID != 0 ? modID : ModManager.CurModID;
        TreeNode<ITreeViewEntityItem> selectNode = null;
        TreeView.Nodes.BeginUpdate();
        using (DictionaryPool<string, int>.Block(out var catalogIndex))
        {
            foreach (var pair in MapEntityModel.Instance.GetALLMapEntityInfoMap())
            {
                var info = pair.Value;
                if (catalogType >= 0 && (int)info.Type != catalogType)
                    continue;
                if (mod != 0 && info.ModID != 0 && info.ModID != mod)
                    continue;

                string catalog = info.GetCatalog();
                TreeNode<ITreeViewEntityItem> catalogNode;
                if (!catalogIndex.TryGetValue(catalog, out var index))
                {
                    catalogIndex[catalog] = Nodes.Count;
                    catalogNode = GetCatalogNode(new TreeViewEntityCatalog(catalog, info.ModID != 0));
                    catalogNode.Nodes.BeginUpdate();
                    Nodes.Add(catalogNode);
                }
                else
                {
                    catalogNode = Nodes[index];
                    if (info.ModID != 0)
                    {
                        (catalogNode.Item as TreeViewEntityCatalog).IsMod = true;
                    }
                }

                var subNode = GetSubNode(new TreeViewEntityItem(pair.Key, info.GetName(), info.ModID != 0));
                catalogNode.Nodes.Add(subNode);
                if (pair.Key == selectEntityInfoID)
                {
                    selectNode = subNode;
                    catalogNode.IsExpanded = true;
                }
            }
        }

        Nodes.Comparison = TreeViewEntity.comparison;
        foreach (var catalog in TreeView.Nodes)
        {
            catalog.Nodes.EndUpdate();
        }
        TreeView.Nodes.EndUpdate();

        if (selectNode != null)
        {
            TreeView.ScrollToAnimated(selectNode);
            TreeView.SelectNode(selectNode);
        }
    }

    /// <summary>
    /// Returns all nodes to the pools; it must run before the next UpdateData.
    /// </summary>
    public void Clear()
    {
        if (TreeView.Nodes == null)
        {
            return;
        }

        TreeView.Nodes.BeginUpdate();
        foreach (var catalogNode in Nodes)
        {
            foreach (var subNode in catalogNode.Nodes)
            {
                SubNodePool.Push(subNode);
            }
            catalogNode.Nodes.Clear();
            CatalogNodePool.Push(catalogNode);
        }
        TreeView.Clear();
        TreeView.Nodes.EndUpdate();
    }

    private TreeNode<ITreeViewEntityItem> GetCatalogNode(ITreeViewEntityItem item)
    {
        if (CatalogNodePool.Count > 0)
        {
            var node = CatalogNodePool.Pop();
            // Observation is paused while the fields are reset, so reuse fires no change events.
            node.PauseObservation = true;
            node.Item = item;
            node.IsVisible = true;
            node.IsExpanded = false;
            node.PauseObservation = false;
            return node;
        }
        var newNode = new TreeNode<ITreeViewEntityItem>(item);
        newNode.Nodes = new ObservableList<TreeNode<ITreeViewEntityItem>>();
        newNode.Nodes.Comparison = TreeViewEntity.comparison;
        return newNode;
    }

    private TreeNode<ITreeViewEntityItem> GetSubNode(ITreeViewEntityItem item)
    {
        if (SubNodePool.Count > 0)
        {
            var node = SubNodePool.Pop();
            node.PauseObservation = true;
            node.Item = item;
            node.IsVisible = true;
            node.PauseObservation = false;
            return node;
        }
        return new TreeNode<ITreeViewEntityItem>(item);
    }
}
