/*
 * Loads a trigger tree for the fixed key "13" each time the panel is shown, and logs the name of
 * each selected node.
 */
using UIWidgets;
using UnityEngine;
using UnityEngine.Events;

public class PanelTest : PanelBase
{
    public TreeViewTrigger TreeView;
    
    public TreeViewTriggerData TreeViewData;
    
    public override void Init(params object[] args)
    {
        TreeView.NodeSelected.AddListener(OnNodeSelected);
    }
    
    public override void Show(params object[] args)
    {
        TreeViewData.UpdateData("13");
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
    
    /// <summary>
    /// Catalog nodes log their catalog name; every other node is cast to a trigger item with as.
    /// </summary>
    private void OnNodeSelected(TreeNode<ITreeViewTriggerItem> node)
    {
        if (node.Item is TreeViewTriggerCatalog catalog)
        {
            Debug.Log(catalog.Name);
        }
        else
        {
            TreeViewTriggerItem item = node.Item as TreeViewTriggerItem;
            Debug.Log(item.Name);
        }
    }
}
