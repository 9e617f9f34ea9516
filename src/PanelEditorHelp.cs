/*
 * Provides a help-topic editor built on a tree of catalog groups. EditorHelpRoot is a group node
 * with a name and a sorted list of help IDs. Its Convert builds tree data with one child per help
 * info from GuideModel. Selecting a help leaf sets CurID and shows its fields. Each edit writes
 * straight into that GameHelpInfo object and refreshes the preview, so changes reach storage only
 * through Save. Changing the catalog text moves the node into a matching or new group.
 */
using System;
using System.Collections.Generic;
using Custom.Distribution;
using TMPro;
using UnityEngine.UI;

public class EditorHelpRoot : ITreeViewData
{
    /// <summary>
    /// 标题名称
    /// </summary>
    public string Name;
    /// <summary>
    /// 属于该标题的ID列表
    /// </summary>
    public List<int> IDList;
    /// <summary>
    /// Children are attached in IDList order, so keeping IDList sorted keeps the tree sorted; the
    /// group node allows adding children.
    /// </summary>
    public TreeViewData Convert()
    {
        var treeViewData = TreeViewData.Get(this, attributes: TreeViewAttributes.AddChild);
        foreach (var item in IDList)
        {
            var help = GuideModel.Instance.GetHelpInfo(item);
            help.Convert().SetParent(treeViewData);
        }
        return treeViewData;
    }

    public string GetText()
    {
        return Name;
    }

    public bool CanAddData(TreeViewData treeViewData)
    {
        return true;
    }

    /// <summary>
    /// Groups report an empty ID since they are not help entries themselves.
    /// </summary>
    public string GetID()
    {
        return string.Empty;
    }
}

public class PanelEditorHelp : PanelBase
{
    /// <summary>
    /// 目录列表
    /// </summary>
    public TreeView CatalogTree;
    /// <summary>
    /// 显示ID正式文本参数的文本
    /// </summary>
    public TextMeshProUGUI TextIDContent;
    /// <summary>
    /// 预览文本
    /// </summary>
    public TextMeshProUGUI PreviewText;
    /// <summary>
    /// 目录
    /// </summary>
    public TMP_InputField CatalogInput;
    /// <summary>
    /// 标题
    /// </summary>
    public TMP_InputField NameInput;
    /// <summary>
    /// 说明内容
    /// </summary>
    public TMP_InputField TextInput;
    /// <summary>
    /// 当前帮助信息ID
    /// </summary>
    private int CurID = -1;
    public override void Init(params object[] args)
    {
        mContainer["CloseBtn"].SetButtonOnClick(OnCloseBtn);
        mContainer["SaveBtn"].SetButtonOnClick(OnSaveBtn);
        mContainer["TextButton"].SetButtonOnClick(OnTextButton);
        // Right-click clears the current entry's linked text ID and refreshes the preview.
        mContainer["TextButton"].SetOnRightClick((_, _) =>
        {
            var helpInfo = GuideModel.Instance.GetHelpInfo(CurID);
            helpInfo.TextID = null;
            UpdatePreview(helpInfo);
        });
        mContainer["AddBtn"].SetButtonOnClick(OnAddBtnClick);
        mContainer["DeleteBtn"].SetButtonOnClick(OnDeleteBtnClick);
        TextInput.onEndEdit.AddListener(OnInputEndEdit);
        NameInput.onEndEdit.AddListener(OnNameEndEdit);
        // Only GameHelpInfo leaves open the editing area. Clicking a group sets CurID to -1 and
        // hides it, and OnDeleteBtnClick checks for that -1.
        CatalogTree.onClick.AddListener(treeViewData =>
        {
            if (treeViewData.mContent is GameHelpInfo help)
            {
                CurID = help.ID;
                mContainer["ContentRoot"].Active = true;
                ShowContent();
            }
            else
            {
                CurID = -1;
                mContainer["ContentRoot"].Active = false;
            }
        });
        CatalogInput.onEndEdit.AddListener(value =>
        {
            if (CatalogInput.wasCanceled)
            {
                GameTempValue.CanCancel = false;
            }
            var helpInfo = GuideModel.Instance.GetHelpInfo(CurID);
            // Empty or unchanged text does nothing. Otherwise the entry leaves its old group's
            // IDList and tree node. It then joins the first top-level group whose text equals the
            // new catalog, or a newly created group if none matches.
            if (value.Length > 0 && helpInfo.Catalog != value)
            {
                var id = helpInfo.ID;
                helpInfo.Catalog = value;
                var treeViewData = CatalogTree.GetSelectedNode().Data;
                var parent = CatalogTree.GetSelectedNode().Parent;
                var helpRoot = parent.Data.mContent as EditorHelpRoot;
                helpRoot.IDList.Remove(id);
                CatalogTree.RemoveNode(CatalogTree.GetSelectedNode());
                bool has = false;
                using (ListPool<TreeViewNode>.Block(out var children))
                {
                    CatalogTree.GetChildNodes(children);
                    foreach (var node in children)
                    {
                        if (node.Data.mContent.GetText() == value)
                        {
                            has = true;
                            helpRoot = node.Data.mContent as EditorHelpRoot;
                            helpRoot.IDList.Add(id);
                            // SetParent appends the node, so after sorting the IDs each child
                            // slot's content is rewritten by index. Example: group [2,5] gaining 3
                            // sorts to [2,3,5], and the three slots get infos 2, 3 and 5.
                            treeViewData.SetParent(node.Data);
                            helpRoot.IDList.Sort();
                            for (int i = 0; i < helpRoot.IDList.Count; i++)
                            {
                                node.Data.mChildren[i].mContent = GuideModel.Instance.GetHelpInfo(helpRoot.IDList[i]);
                            }
                            CatalogTree.RefreshNode(node);
                            break;
                        }
                    }
                }
                if (!has)
                {
                    helpRoot = new EditorHelpRoot()
                    {
                        IDList = new List<int>(),
                        Name = value,
                    };
                    helpRoot.IDList.Add(id);
                    CatalogTree.AddNode(helpRoot.Convert());
                }
            }
        });
    }

    public override void Show(params object[] args)
    {
        UpdateCatalogList();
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

    void OnCloseBtn()
    {
        OnCancel();
    }

    void OnTextButton()
    {
        var helpInfo = GuideModel.Instance.GetHelpInfo(CurID);
        Action<int> callback = (id) =>
        {
            helpInfo.TextID = id.ToString();
            TextIDContent.text = id.ToString();
            UpdatePreview(helpInfo);
        };
        // A missing or non-numeric TextID parses to 0, which is what the localization picker then
        // receives.
        _ = int.TryParse(helpInfo.TextID, out var oldID);
        UIManager.Instance.OpenUnique(PanelEnum.EditorLocalization, oldID, callback);
    }

    void OnInputEndEdit(string value)
    {
        if (TextInput.wasCanceled)
        {
            GameTempValue.CanCancel = false;
        }
        var helpInfo = GuideModel.Instance.GetHelpInfo(CurID);
        helpInfo.Text = value;
        UpdatePreview(helpInfo);
    }

    void ShowContent()
    {
        var helpInfo = GuideModel.Instance.GetHelpInfo(CurID);
        CatalogInput.SetTextWithoutNotify(helpInfo.Catalog);
        NameInput.SetTextWithoutNotify(helpInfo.Name);
        TextIDContent.text = helpInfo.TextID;
        TextInput.SetTextWithoutNotify(helpInfo.Text);
        UpdatePreview(helpInfo);
    }

    void UpdatePreview(GameHelpInfo helpInfo)
    {
        PreviewText.text = helpInfo.GetHelpText();
    }

    void UpdateCatalogList()
    {
        CatalogTree.ResetTree();
        var list = ListPool<TreeViewData>.Get();
        // One root node is built per catalog map entry; the pooled list is recycled right after
        // CatalogTree.Show.
        var helpMap = GuideModel.Instance.GetCatalogMap();
        foreach (var kv in helpMap)
        {
            var treeViewData = kv.Value.Convert();
            list.Add(treeViewData);
        }
        CatalogTree.Show(list, true);
        ListPool<TreeViewData>.Recycle(list);
    }

    void OnAddBtnClick()
    {
        var treeViewNode = CatalogTree.GetSelectedNode();
        if (treeViewNode != null)
        {
            var helpInfo = GuideModel.Instance.AddHelpInfo();
            // A selected group is its own parent; a selected leaf adds the new entry into its
            // group.
            var parent = treeViewNode.Parent == null ? treeViewNode : treeViewNode.Parent;
            var index = 0;
            if (parent.Data.mContent is EditorHelpRoot helpRoot)
            {
                helpRoot.IDList.Add(helpInfo.ID);
                helpRoot.IDList.Sort();
                helpInfo.Catalog = helpRoot.Name;
                helpInfo.Convert().SetParent(parent.Data);
                for (int i = 0; i < helpRoot.IDList.Count; i++)
                {
                    parent.Data.mChildren[i].mContent = GuideModel.Instance.GetHelpInfo(helpRoot.IDList[i]);
                }
                // index is the new entry's position after sorting, and stays 0 if the parent is
                // not a group. That child's content toggle is then switched on.
                index = helpRoot.IDList.IndexOf(helpInfo.ID);
            }
            CatalogTree.RefreshNode(parent);
            var thisNode = CatalogTree.GetChildNode(parent.transform, index);
            thisNode.mContentToggle.isOn = true;
        }
    }

    void OnDeleteBtnClick()
    {
        if (CurID != -1)
        {
            // Uses the selected node and CurID as they are when confirmed, removing the entry from
            // GuideModel, its group's IDList and the tree.
            Action<bool> callback = (confirm) =>
            {
                if (confirm)
                {
                    GuideModel.Instance.RemoveHelpInfo(CurID);
                    var helpRoot = CatalogTree.GetSelectedNode().Parent.Data.mContent as EditorHelpRoot;
                    helpRoot.IDList.Remove(CurID);
                    CatalogTree.RemoveNode(CatalogTree.GetSelectedNode());
                    CurID = -1;
                    mContainer["ContentRoot"].Active = false;
                }
            };
            UIManager.Instance.OpenUnique(PanelEnum.Prompt, new PromptData()
            {
                Content = "是否确定删除？",
                Callback = callback,
                Buttons = PromptButton.Confirm | PromptButton.Cancel
            });
        }
    }

    void OnNameEndEdit(string value)
    {
        if (NameInput.wasCanceled)
        {
            GameTempValue.CanCancel = false;
        }
        var helpInfo = GuideModel.Instance.GetHelpInfo(CurID);
        if (helpInfo != null)
        {
            // An empty name is replaced with a default name and written back to the input before
            // the selected node's text is refreshed.
            if (string.IsNullOrEmpty(value))
            {
                value = "未命名";
                NameInput.SetTextWithoutNotify(value);
            }
            helpInfo.Name = value;
            CatalogTree.UpdateSelectedNodeText();
        }
    }

    void OnSaveBtn()
    {
        // Edits above go straight into GuideModel's help objects; this is the only call here that
        // asks it to save them.
        GuideModel.Instance.SaveInfo();
    }
}
