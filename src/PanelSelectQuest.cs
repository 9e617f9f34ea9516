/*
 * Shows a tree of quests and returns the selected quest's string ID to a callback. Selecting an
 * item node sets SelectedID and selecting any other node clears it. Confirm passes the ID on only
 * when it is not empty. Show takes the starting ID first and the callback second, and passes the
 * ID to UpdateData.
 */
using UIWidgets;

public class PanelSelectQuest : PanelBase
{
    public TreeViewCustom CatalogTree;
    public TreeViewCustomData TreeViewData;
    private string SelectedID;
    private System.Action<string> mCallback;

    public override void Init(params object[] args)
    {
        // When a node is toggled while it is not expanded, it is also selected, which updates
        // SelectedID.
        CatalogTree.NodeToggle.AddListener((node) =>
        {
            if (!node.IsExpanded)
            {
                CatalogTree.SelectNode(node);
            }
        });
        CatalogTree.NodeSelected.AddListener((selectedNode) =>
        {
            if (selectedNode.Item is TreeViewCustomItem treeNode)
            {
                SelectedID = treeNode.StringID;
            }
            else
            {
                SelectedID = string.Empty;
            }
        });
        mContainer["OKButton"].SetButtonOnClick(OnConfirm);
        mContainer["CloseBtn"].SetButtonOnClick(OnCancel);
    }

    public override void UnInit()
    {
    }

    public override void Show(params object[] args)
    {
        // The argument order is the reverse of PanelSelectModifier: ID first, callback second.
        // Both are hard casts.
        SelectedID = (string)args[0];
        mCallback = (System.Action<string>)args[1];
        UpdateCatalogList();
    }

    public override void Refresh(params object[] args)
    {
    }

    public override void Hide()
    {
        // Hide drops the callback, so a confirm after closing has no caller to notify.
        mCallback = null;
        TreeViewData.Clear();
    }
    
    public override void OnConfirm()
    {
        // Only a non-empty ID, set by an item node or by Show, is reported.
        if (!string.IsNullOrEmpty(SelectedID))
        {
            mCallback(SelectedID);
            SingletonMonoBehaviour<UIManager>.Instance.Close(this);
        }
    }

    private void UpdateCatalogList()
    {
        TreeViewData.UpdateData(TreeViewCustomItemType.Quest, SelectedID);
    }
}
