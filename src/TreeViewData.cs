/*
 * Holds the data side of a tree: a parent link, an ordered child list, an expanded flag, content
 * and attribute flags. SetParent keeps both sides of the link in step by detaching from the old
 * parent before attaching to the new one. Instances are pooled in a static Cache shared by every
 * tree: Get reuses a cached instance or creates one, and Recycle walks a whole subtree
 * iteratively, detaching each entry and pushing it into the cache.
 */
using System.Collections.Generic;

public class TreeViewData
{
    public TreeViewData mParent; // 父节点
    public List<TreeViewData> mChildren; // 子节点
    public bool mExpanded; // 是否展开子节点
    public ITreeViewData mContent;

    /// <summary>
    /// Removes only the list entry; the child's mParent is left for the caller to update.
    /// </summary>
    public void RemoveChild(TreeViewData child)
    {
        mChildren.Remove(child);
    }

    /// <summary>
    /// An index below 0 appends; otherwise the index applies to the new parent's list after this
    /// item has been removed from its old parent, which matters when moving within the same parent.
    /// </summary>
    public void SetParent(TreeViewData parent, int index = -1)
    {
        if (mParent != null) mParent.RemoveChild(this);
        mParent = parent;
        if (parent != null)
        {
            if (index < 0)
            {
                parent.mChildren.Add(this);
            }
            else
            {
                parent.mChildren.Insert(index,this);
            }
        }
    }

    private TreeViewAttributes mAttributes;

    public bool CheckAttributes(TreeViewAttributes attribute)
    {
        // Every bit of attribute must be set, so a combined flag passes only if all of its parts
        // are present.
        return (mAttributes & attribute) == attribute;
    }

    private static Stack<TreeViewData> Cache = new Stack<TreeViewData>();
    /// <summary>
    /// 创建一个工程节点
    /// </summary>
    /// <returns></returns>
    public static TreeViewData Get(ITreeViewData content, bool expand = false, TreeViewAttributes attributes = TreeViewAttributes.None)
    {
        TreeViewData treeViewData;
        if (Cache.Count > 0)
        {
            // Recycle has already emptied mChildren, so only the remaining fields are reset here.
            treeViewData = Cache.Pop();
            treeViewData.mContent = content;
            treeViewData.mExpanded = expand;
            treeViewData.mAttributes = attributes;
            treeViewData.mParent = null;
        }
        else
        {
            treeViewData = new TreeViewData(content, expand, attributes);
        }

        return treeViewData;
    }

    private static Stack<TreeViewData> DataStack = new Stack<TreeViewData>();
    /// <summary>
    /// 回收一个树节点，如果节点还有子节点，递归把孩子也一起回收
    /// </summary>
    /// <param name="treeViewData"></param>
    public static void Recycle(TreeViewData treeViewData)
    {
        if (treeViewData != null)
        {
            DataStack.Push(treeViewData);
            while (DataStack.Count > 0)
            {
                var data = DataStack.Pop();
                foreach (var child in data.mChildren)
                {
                    DataStack.Push(child);
                }

                if (data.mParent != null)
                {
                    data.mParent.RemoveChild(data);
                    data.mParent = null;
                }

                data.mChildren.Clear();
                data.mContent = null;
                Cache.Push(data);
            }
        }
    }
    
    public TreeViewData(ITreeViewData content, bool expanded, TreeViewAttributes attributes)
    {
        mExpanded = expanded;
        mContent = content;
        mAttributes = attributes;

        mParent = null;
        mChildren = new List<TreeViewData>();
    }
    
}
