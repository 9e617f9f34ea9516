/*
 * Shows a tree of modifiers and returns the chosen modifier's string ID to a callback. Selecting
 * an item node records its ID and opens a preview panel anchored to PreviewRoot; selecting any
 * other node clears the ID and closes the preview. Show takes the callback and a starting ID,
 * which it passes to TreeViewData.UpdateData. Confirming does nothing until an item node has been
 * selected, and Hide clears the tree and closes the preview.
 */
using UIWidgets;
using UnityEngine;
using UnityEngine.Events;

public class PanelSelectModifier : PanelBase
{
    public TreeViewCustom CatalogTree;
    public TreeViewCustomData TreeViewData;
    private string mCurModifierID;
    private System.Action<string> mCallback;

    public override void Init(params object[] args)
    {
        // When a node is toggled while it is not expanded, it is also selected, so the preview
        // logic below runs for it.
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
                mCurModifierID = treeNode.StringID;
                ModifierInfo modifierInfo = SingletonMonoBehaviour<ModifierModel>.Instance.GetModifierInfoByID(mCurModifierID);
                // The preview is closed before it is reopened, so each selection opens it again
                // with the new modifierInfo.
                SingletonMonoBehaviour<UIManager>.Instance.CloseUnique(PanelEnum.ModifierPreview);
                PanelBase previewPanel = SingletonMonoBehaviour<UIManager>.Instance.OpenUnique(PanelEnum.ModifierPreview, modifierInfo);
                previewPanel.IsFixedPosition = true;
                previewPanel.SetChildPositionRelativeToTarget(PanelBase.UIDirection.TopRight, PanelBase.UIDirection.TopLeft,
                                                              mContainer["PreviewRoot"].rectTransform, 0);
            }
            else
            {
                // Selecting a node that is not an item node leaves the ID empty, so OK does
                // nothing.
                mCurModifierID = string.Empty;
                SingletonMonoBehaviour<UIManager>.Instance.CloseUnique(PanelEnum.ModifierPreview);
            }
        });
        mContainer["OKButton"].SetButtonOnClick(OnConfirm);
        mContainer["CloseBtn"].SetButtonOnClick(OnCancel);
    }

    public override void Show(params object[] args)
    {
        // args[0] is a hard cast and throws on a wrong type. args[1] uses as, so a value that is
        // not a string becomes null.
        mCallback = (System.Action<string>)args[0];
        mCurModifierID = args[1] as string;
        UpdateCatalogList();
    }

    public override void Refresh(params object[] args)
    {
    }

    public override void Hide()
    {
        TreeViewData.Clear();
        // Closing the preview here keeps it from staying open after the picker is gone.
        SingletonMonoBehaviour<UIManager>.Instance.CloseUnique(PanelEnum.ModifierPreview);
    }

    public override void UnInit()
    {
    }
    
    public override void OnConfirm()
    {
        if (!string.IsNullOrEmpty(mCurModifierID))
        {
            mCallback?.Invoke(mCurModifierID);
            SingletonMonoBehaviour<UIManager>.Instance.Close(this);
        }
    }
    private void UpdateCatalogList()
    {
        TreeViewData.UpdateData(TreeViewCustomItemType.Modifier, mCurModifierID);
    }
}
