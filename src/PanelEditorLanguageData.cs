/*
 * Edits a tree of LanguageData text entries shown in a TreeView. Show converts the data into tree
 * nodes and can select an entry by a slash-separated path. Clicking a text node loads its ID and
 * text into the two input fields. Ending an edit in those fields writes the change back into the
 * owning LanguageData.Map and the tree. Update records the caret and selection while the text
 * field has focus, so the format-parameter buttons and the color picker can insert tags there
 * after focus moves away. Confirm passes the selected ID to the callback given to Show and closes
 * the panel.
 */
using UnityEngine;
using System;
using System.Collections.Generic;
using TMPro;
using UnityEngine.Events;

public class PanelEditorLanguageData : PanelBase
{
    public EditorPanel EditorPanel;
    public TextMeshProUGUI PreviewText;
    public TMP_InputField IDInput;
    public TMP_InputField TextInput;
    public ItemList ParamList;
    public TreeView mTextTreeView;
    /// <summary>
    /// The text entry currently loaded into the inputs; set by OnTextClick, null when a non-text
    /// node is clicked or after Hide.
    /// </summary>
    LanguageTextTreeViewData SelectedData;
    /// <summary>
    /// Taken from Show's args[1]; while null, OnConfirm returns without doing anything.
    /// </summary>
    Action<string> mCallback;
    LanguageData mLanguageData;
    public override void Init(params object[] args)
    {
        EditorPanel.Init(OnCancel);
        EditorPanel .CreateButton("添加",OnAddBtnClick);
        EditorPanel.CreateButton("删除", OnDeleteBtn);
        EditorPanel .CreateButton("确定",OnConfirm);

        InitFormatParamList();
        mTextTreeView.onClick.AddListener(OnTextClick);
        mContainer["ColorBtn"].SetButtonOnClick(OnEditColorBtnClick);
        IDInput.onEndEdit.AddListener((content) => {
            if (IDInput.wasCanceled)
            {
                GameTempValue.CanCancel = false;
            }
            if (string.IsNullOrEmpty(content))
            {
                //设置为空把之前的值设置回去
                IDInput.SetTextWithoutNotify(SelectedData.ID);
            }
            else
            {
                // An unchanged ID does nothing. A taken ID resets the field through the notifying
                // text setter, which re-enters this listener with the old ID and so changes
                // nothing.
                if (SelectedData.ID != content)
                {
                    if (SelectedData.mLanguageData.Map.ContainsKey(content))
                    {
                        IDInput.text = SelectedData.ID;
                    }
                    else
                    {
                        // The text is copied under the new key before the old key is removed, and
                        // only then is the entry's ID updated.
                        SelectedData.mLanguageData.Map[content] = SelectedData.Text;
                        SelectedData.mLanguageData.Map.Remove(SelectedData.ID);
                        SelectedData.ID = content;
                        TreeViewNode parentNode = mTextTreeView.GetSelectedNode().Parent;
                        // Siblings are re-sorted by ID with Custom.Util.numericComparer and the
                        // parent is redrawn, so the renamed entry may move; its new index is found
                        // by matching IDs and its toggle is switched on to reselect it.
                        parentNode.Data.mChildren.Sort((child1, child2) =>
                        {
                            return Custom.Util.numericComparer.Compare(child1.mContent.GetID(),child2.mContent.GetID());
                        });
                        mTextTreeView.RefreshNode(parentNode);
                        // Stays 0 when no sibling matches, which selects the first child.
                        int childIndex = 0;
                        for (int i = 0; i < parentNode.Data.mChildren.Count; i++)
                        {
                            if (content == parentNode.Data.mChildren[i].mContent.GetID())
                            {
                                childIndex = i;
                                break;
                            }
                        }
                        TreeViewNode childNode = mTextTreeView.GetChildNode(parentNode.transform, childIndex);
                        childNode.mContentToggle.isOn = true;
                    }
                }
            }
        });
        TextInput.onEndEdit.AddListener((content)=> {
            if (TextInput.wasCanceled)
            {
                GameTempValue.CanCancel = false;
            }
            // The text listener ignores edits when no text entry is selected.
            if (SelectedData == null)
            {
                return;
            }
            // Only a real change updates the map, the cached entry, the preview and the node's
            // label.
            if (!string.Equals(SelectedData.Text, content))
            {
                SelectedData.mLanguageData.Map[SelectedData.ID] = content;
                SelectedData.Text = content;
                PreviewText.text = content;
                mTextTreeView.UpdateSelectedNodeText();
            }
        });
    }

    public override void UnInit()
    {
        
    }

    public override void Show(params object[] args)
    {
        // Expected args: [0] the LanguageData to edit, [1] an Action<string> or null, [2] a path
        // to preselect, which may be null or empty.
        mLanguageData = args[0] as LanguageData;
        mCallback = (Action<string>)args[1];
        UpdateLanguageData(mLanguageData);
        string path = (string)args[2];
        if (!string.IsNullOrEmpty(path))
        {
            Select(path);
        }
        // The button at index 2 is shown only when a callback was supplied.
        EditorPanel.ShowButton(2, mCallback != null);
    }

    public override void Refresh(params object[] args)
    {
        
    }

    public override void Hide()
    {
        mLanguageData = null;
        mCallback = null;
        SelectedData = null;
    }

    /// <summary>
    /// Update refreshes these only while TextInput is focused, so after a click elsewhere they
    /// still hold the last positions inside the field.
    /// </summary>
    int mLastCaretPos= 0;
    int mLastSelectionStartPos = 0;
    int mLastSelectionEndPos = 0;
    private void Update()
    {
        if (isOpen&&TextInput.isFocused)
        {
            mLastCaretPos = TextInput.caretPosition;
            mLastSelectionStartPos = TextInput.selectionAnchorPosition;
            mLastSelectionEndPos = TextInput.selectionFocusPosition;
        }
    }
    /// <summary>
    /// Clears the tree and shows a single root built by languageData.Convert(); the list passed to
    /// Show is borrowed from ListPool and returned right after.
    /// </summary>
    void UpdateLanguageData(LanguageData languageData) 
    {
        mTextTreeView.ResetTree();
        TreeViewData rootNode = languageData.Convert();
        var listPool = ListPool<TreeViewData>.Get();
        listPool.Add(rootNode);
        mTextTreeView.Show(listPool);
        ListPool<TreeViewData>.Recycle(listPool);
    }
    void OnTextClick(TreeViewData treeViewData)
    {
        if (treeViewData.mContent is LanguageTextTreeViewData textNode)
        {
            SelectedData = textNode;
            mContainer["TextRoot"].Active = true;
            mContainer["Preview"].Active = true;
            IDInput.SetTextWithoutNotify(textNode.ID);
            TextInput.SetTextWithoutNotify(textNode.Text);
            PreviewText.text = textNode.Text;
        }
        else
        {
            mContainer["TextRoot"].Active = false;
            mContainer["Preview"].Active = false;
            SelectedData = null;
        }
    }
    /// <summary>
    /// Each segment but the last names a LanguageData level under the tree's first root; the last
    /// names a text entry. For "UI/Shop/12" it descends into UI, then Shop, then switches on the
    /// toggle of entry 12. A segment that matches nothing leaves the parent unchanged, so the same
    /// level is listed again.
    /// </summary>
    void Select(string path)
    {
        var arr = path.Split('/');
        using (ListPool<TreeViewNode>.Block(out var childNodes))
        {
            Transform parent = null;
            mTextTreeView.GetChildNodes(childNodes, parent);
            // Reads the first node with no parent, so the tree must have at least one root.
            parent = childNodes[0].transform;
            childNodes.Clear();
            mTextTreeView.GetChildNodes(childNodes, parent);
            for (int i = 0; i < arr.Length - 1; i++)
            {
                foreach (var node in childNodes)
                {
                    if (node.Data.mContent is LanguageData textBase)
                    {
                        if (textBase.ID == arr[i])
                        {
                            parent = node.transform;
                            break;
                        }
                    }
                }
                childNodes.Clear();
                mTextTreeView.GetChildNodes(childNodes, parent);
            }
            string langID = arr[arr.Length - 1];
            for (int i = 0; i < childNodes.Count; i++)
            {
                var childNode = childNodes[i];
                if (childNode.Data.mContent is LanguageTextTreeViewData logTextTree)
                {
                    if (logTextTree.ID.Equals(langID))
                    {
                        childNode.mContentToggle.isOn = true;
                        break;
                    }
                }
            }
        }
    }

    void InitFormatParamList() 
    {
        ParamList.Init();
        // This walks every enum value from ENTITY up to but not including Count. Values marked
        // HideInEditor get no button.
        for (FormatParamType formatParamType = FormatParamType.ENTITY; formatParamType < FormatParamType.Count; formatParamType++)
        {
            if (((Enum)formatParamType).HasAttributes<HideInEditorAttribute>())
            {
                continue;
            }
            string str = formatParamType.ToString();
            Transform itemInfoTrans = ParamList.InstantiateItem();
            TransformContainer tempContainer = mContainer[itemInfoTrans];
            tempContainer["Text"].TextMeshProUGUI.text = str;
            // Inserts "[NAME]" at the cached caret, clamped to the text length: caret 3 in
            // "abcdef" with ENTITY gives "abc[ENTITY]def". SetTextWithoutNotify skips listeners,
            // so the map is only updated when the field's end-edit fires later.
            tempContainer.SetButtonOnClick(()=> {
                string text = TextInput.text;
                mLastCaretPos = Mathf.Clamp(mLastCaretPos, 0, text.Length);
                TextInput.SetTextWithoutNotify(text.Insert(mLastCaretPos, "["+ str + "]"));
                TextInput.ActivateInputField();
            });
            // A tooltip panel is attached only when the enum value has tooltip text; otherwise the
            // item's tooltip is uninitialised.
            string toolTipContent = ((Enum)formatParamType).GetCustomTooltip();
            if (!string.IsNullOrEmpty(toolTipContent))
            {
                tempContainer.ToolTip.InitFixedPositionPanel(PanelEnum.ToolTip,toolTipContent);
            }
            else
            {
                tempContainer.ToolTip.UnInit();
            }
        }
    }

    /// <summary>
    /// With a text node selected, the new entry goes into that node's parent; with a LanguageData
    /// node selected, into that node. Nothing selected means nothing happens.
    /// </summary>
    private void OnAddBtnClick()
    {
        TreeViewNode treeViewNode = mTextTreeView.GetSelectedNode();
        if (treeViewNode != null)
        {
            TreeViewNode addChildNode;
            if (treeViewNode.Data.mContent is LanguageTextTreeViewData)
            {
                addChildNode = treeViewNode.Parent;
            }
            else
            {
                addChildNode = treeViewNode;
            }
            LanguageData data = addChildNode.Data.mContent as LanguageData;
            var addID = data.AddText();
            // AddText returns the new key, and the new entry's text starts equal to it.
            LanguageTextTreeViewData addData = new LanguageTextTreeViewData() { ID = addID, Text = addID, mLanguageData = data };
            var listPool = addData.Convert();
            listPool.SetParent(addChildNode.Data);
            // As with a rename, children are re-sorted, the node is redrawn and the new entry is
            // found by ID and reselected.
            addChildNode.Data.mChildren.Sort((child1, child2) =>
            {
                return Custom.Util.numericComparer.Compare(child1.mContent.GetID(), child2.mContent.GetID());
            });
            mTextTreeView.RefreshNode(addChildNode);
            int childIndex = 0;
            for (int i = 0; i < addChildNode.Data.mChildren.Count; i++)
            {
                if (addID == addChildNode.Data.mChildren[i].mContent.GetID())
                {
                    childIndex = i;
                    break;
                }
            }
            TreeViewNode childNode = mTextTreeView.GetChildNode(addChildNode.transform, childIndex);
            childNode.mContentToggle.isOn = true;
        }
    }
    public override void OnConfirm()
    {
        // Ignored while the text field has focus, when no callback was given, or when no text
        // entry is selected.
        if (TextInput.isFocused|| mCallback == null|| SelectedData == null)
        {
            return;
        }
        mCallback(SelectedData.ID);
        UIManager.Instance.Close(this);
    }

    void OnEditColorBtnClick()
    {
        // Runs with the color chosen in the SelectColor panel, which opens with "#FF0000", and
        // wraps the last selection in color tags.
        Action<string> callback = (color) =>
        {
            string text = TextInput.text;
            mLastSelectionStartPos = Mathf.Clamp(mLastSelectionStartPos, 0, text.Length);
            mLastSelectionEndPos = Mathf.Clamp(mLastSelectionEndPos, 0, text.Length);
            // Anchor and focus can be in either order. The closing tag goes in at the later
            // position first so the earlier index stays valid. For "hello world" with anchor 0,
            // focus 5 and "#00FF00", the result is "<color=#00FF00>hello</color> world".
            var num = mLastSelectionEndPos - mLastSelectionStartPos;
            if (num > 0)
            {
                text = text.Insert(mLastSelectionEndPos, "</color>");
                text = text.Insert(mLastSelectionStartPos, "<color=" + color + ">");
            }
            else if (num < 0)
            {
                text = text.Insert(mLastSelectionStartPos, "</color>");
                text = text.Insert(mLastSelectionEndPos, "<color=" + color + ">");
            }
            else
            {
                // An empty selection wraps the whole text.
                text += "</color>";
                text = text.Insert(0, "<color=" + color + ">");
            }
            TextInput.SetTextWithoutNotify(text);
            TextInput.ActivateInputField();
        };
        UIManager.Instance.OpenUnique(PanelEnum.SelectColor, "#FF0000", callback);
    }

    private void OnDeleteBtn()
    {
        TreeViewNode treeViewNode = mTextTreeView.GetSelectedNode();
        if (treeViewNode != null)
        {
            // A text node removes its key from the parent's Map. A LanguageData node is removed
            // from its parent's ChildMap only if it has a parent, so a root node is kept.
            if (treeViewNode.Data.mContent is LanguageTextTreeViewData textViewData)
            {
                var data = treeViewNode.Parent.Data.mContent as LanguageData;
                data.Map.Remove(textViewData.ID);
                mTextTreeView.RemoveNode(treeViewNode);
            }
            else if (treeViewNode.Data.mContent is LanguageData languageData)
            {
                if (treeViewNode.Data.mParent != null)
                {
                    var parentData = treeViewNode.Data.mParent.mContent as LanguageData;
                    parentData.ChildMap.Remove(languageData.ID);
                    mTextTreeView.RemoveNode(treeViewNode);
                }
            }
        }
    }
}
