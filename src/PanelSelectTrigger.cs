/*
 * Lets the player pick a trigger from a tree of catalogs and triggers and returns its ID. Show
 * clears the filter, stores the callback and asks the tree data to update for the given trigger
 * ID. Selecting a trigger node enables OK and records its ID, and selecting a catalog disables OK.
 * OK, and confirm while OK is enabled, pass the recorded ID to the callback and close the panel.
 * Ending an edit in the name field filters the tree, or shows every node again when the field is
 * empty.
 */
using System;
using UnityEngine;
using UnityEngine.UI;
using TMPro;
using UIWidgets;

public class PanelSelectTrigger : PanelBase
{
    public TreeViewTrigger CatalogTree;
    public TreeViewTriggerData TreeViewData;
    public TMP_InputField FilterNameInput;
    
    private Action<string> mCallback;
    
    private string mCurID;

    public override void Init(params object[] args)
    {
        // Selects a node when a toggle event finds it not expanded.
        CatalogTree.NodeToggle.AddListener((node) =>
        {
            if(!node.IsExpanded) 
                CatalogTree.SelectNode(node);
        });

        CatalogTree.NodeSelected.AddListener(selectedNode =>
        {
            if (selectedNode.Item is TreeViewTriggerCatalog)
            {
                // Only the button state changes here, and mCurID keeps the last trigger ID.
                mContainer["OKBtn"].Button.interactable = false;      
            }
            else if (selectedNode.Item is TreeViewTriggerItem trigger)
            {
                mContainer["OKBtn"].Button.interactable = true;
                mCurID = trigger.ID;
            }
        });

        mContainer["OKBtn"].SetButtonOnClick(OnOKBtn);
        mContainer["CloseBtn"].SetButtonOnClick(OnCloseBtn);

        FilterNameInput.onEndEdit.AddListener((value) =>
        {
            if (FilterNameInput.wasCanceled)
            {
                GameTempValue.CanCancel = false;
            }

            if (string.IsNullOrEmpty(value))
            {
                ResetFilter();
            }
            else
            {
                FilterByName();
            }
        });
    }
    public override void Show(params object[] args)
    {
        // Reset so that an ID from an earlier showing does not carry over.
        mCurID = string.Empty;
        FilterNameInput.text = string.Empty;

        string selectTrigger = (string)args[0];
        mCallback = (Action<string>)args[1];

        UpdateCatalogList(selectTrigger);
    }

    public override void Refresh(params object[] args)
    {
    }

    public override void Hide()
    {
        mCallback = null;
        // Clears the tree data, which the next Show refills through UpdateCatalogList.
        this.TreeViewData.Clear(false);
    }

    public override void UnInit()
    {
    }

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
        // Confirm follows the OK button's state, so it does nothing while a catalog is selected.
        if (mContainer["OKBtn"].Button.interactable)
        {
            OnOKBtn();
        }
    }

    public void UpdateCatalogList(string selectTrigger)
    {
        this.TreeViewData.UpdateData(selectTrigger);
    }

    /// <summary>
    /// Shows only triggers whose Name contains the filter text, using an ordinal, case-sensitive
    /// test. Catalogs left with no visible trigger are hidden, except default catalogs, and the
    /// first match is scrolled to and selected.
    /// </summary>
    private void FilterByName()
    {
        TreeNode<ITreeViewTriggerItem> focusNode = null;

        // Visibility changes are made without notifications between BeginUpdate and EndUpdate, so
        // CollectionChanged is raised once afterwards for the tree to refresh.
        CatalogTree.Nodes.BeginUpdate();
        foreach (TreeNode<ITreeViewTriggerItem> catalog in CatalogTree.Nodes)
        {
            bool hasMatch = false;
            foreach (TreeNode<ITreeViewTriggerItem> node in catalog.Nodes)
            {
                var trigger = node.Item as TreeViewTriggerItem;

                node.SetVisibleWithoutNotify(trigger.Name.Contains(FilterNameInput.text));
                if (node.IsVisible)
                {
                    hasMatch = true;
                    // focusNode is the first match in catalog order; for example, if catalogs A
                    // and B both have matches, the first match in A is chosen.
                    if (focusNode == null)
                        focusNode = node;
                }
            }
            // 调试触发器的节点常驻
            if ((catalog.Item as TreeViewTriggerCatalog).IsDefault)
            {
                catalog.SetVisibleWithoutNotify(true);             
            }
            else
            {
                catalog.SetVisibleWithoutNotify(hasMatch);
            }
        }
        CatalogTree.Nodes.CollectionChanged();
        CatalogTree.Nodes.EndUpdate();

        // 处理滑动
        if(focusNode != null)
        {
            CatalogTree.ScrollToAnimated(focusNode);
            CatalogTree.SelectNode(focusNode);   
        }
    }

    /// <summary>
    /// Makes every catalog and trigger visible again and scrolls back to the current selection,
    /// which is kept.
    /// </summary>
    private void ResetFilter()
    {     
        CatalogTree.Nodes.BeginUpdate();
        foreach (TreeNode<ITreeViewTriggerItem> catagory in CatalogTree.Nodes)
        {
            foreach (TreeNode<ITreeViewTriggerItem> node in catagory.Nodes)
            {
                node.SetVisibleWithoutNotify(true);
            }
            catagory.SetVisibleWithoutNotify(true);
        }
        CatalogTree.Nodes.CollectionChanged();
        CatalogTree.Nodes.EndUpdate();

        // 处理滑动
        if(CatalogTree.SelectedNode != null)
        {
            CatalogTree.ScrollToAnimated(CatalogTree.SelectedNode);
        }
    }
}
