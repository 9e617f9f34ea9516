/*
 * Lets the user pick one map interaction from a catalog tree and returns its string ID through a
 * callback. Show takes the current ID to preselect and the callback, then fills TreeViewData.
 * Selecting a TreeViewCustomItem enables OK and records its StringID, and OK or the confirm key
 * passes that ID on and closes.
 */
using System;
using UnityEngine;
using UIWidgets;
using Custom.Distribution;

public class PanelSelectMapInteraction : PanelBase
{
    public TreeViewCustom CatalogTree;
    public TreeViewCustomData TreeViewData;

    private string mCurID = string.Empty;
    private Action<string> mCallback;

    #region 系统函数

    public override void Init(params object[] args)
    {
        CatalogTree.NodeToggle.AddListener((node) =>
        {
            // Toggling a node that is not expanded also selects it.
            if (!node.IsExpanded)
            {
                CatalogTree.SelectNode(node);
            }
        });
        CatalogTree.NodeSelected.AddListener((selectedNode) =>
        {
            if (selectedNode.Item is TreeViewCustomItem selectedItem)
            {
                mContainer["OKBtn"].Button.interactable = true;
                mCurID = selectedItem.StringID;
            }
            else
            {
                // Nodes that are not TreeViewCustomItem disable OK and leave mCurID unchanged.
                mContainer["OKBtn"].Button.interactable = false;
            }
        });

        mContainer["OKBtn"].SetButtonOnClick(OnOKBtn);
        mContainer["CloseBtn"].SetButtonOnClick(OnCloseBtn);
    }

    public override void Show(params object[] args)
    {
        var curID = (string)args[0];
        mCallback = (Action<string>)args[1];

        UpdateCatalogList(curID);
    }

    public override void Refresh(params object[] args)
    {
    }

    public override void Hide()
    {
        mCallback = null;
        TreeViewData.Clear();
    }

    public override void UnInit()
    {
    }
    #endregion

    #region 按钮回调

    public void OnCloseBtn()
    {
        SingletonMonoBehaviour<UIManager>.Instance.Close(this);
    }
    public void OnOKBtn()
    {
        mCallback?.Invoke(mCurID);
        SingletonMonoBehaviour<UIManager>.Instance.Close(this);
    }

    public override void OnConfirm()
    {
        // Confirm only acts once a selectable item has enabled OK.
        if(mContainer["OKBtn"].Button.interactable)
        {
            OnOKBtn();
        }
    }

    #endregion

    #region 内部函数
    public void UpdateCatalogList(string selectedID = null)
    {
        // The selected ID is passed so the tree can mark it; the third argument is true only when
        // ModManager.CurModID is 0.
        TreeViewData.UpdateData(TreeViewCustomItemType.MapInteraction, selectedID, ModManager.CurModID == 0, true);
    }
    #endregion
}
