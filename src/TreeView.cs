/*
 * Builds and edits a hierarchical list UI from TreeViewData trees. Node views come from
 * ObjectPool; top-level nodes live under NodesRoot and are also tracked in mRootNodeList in
 * sibling order, while child nodes live under their parent node's transform, where the first child
 * is not a node, so child nodes start at index 1. Expanding builds child views iteratively with
 * two parallel stacks, and folding returns them to the pool while the data tree stays intact.
 * Selection passes from node toggles into SelectNode and onClick; a drag end raycasts for a drop
 * target, and MoveNode moves both the view and the data before raising onNodeDragEnd.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.EventSystems;
using UnityEngine.UI;

public class TreeView : UIBehaviour
{
    /// <summary>
    /// Scratch stacks, cleared at the start of every walk; while expanding, each entry in
    /// mNodeStack is the node under which the matching mDataStack entry's new view is placed.
    /// </summary>
    private Stack<TreeViewData> mDataStack = new Stack<TreeViewData>(); //用于ExpandChildren()的数据中转
    private Stack<TreeViewNode> mNodeStack = new Stack<TreeViewNode>(); //用于ExpandChildren()和FoldChildren()的数据中转
    /// <summary>
    /// Top-level nodes in display order; positions in this list are used as sibling indexes under
    /// NodesRoot, so the two must stay in the same order.
    /// </summary>
    private List<TreeViewNode> mRootNodeList = new List<TreeViewNode>();

    protected readonly List<RaycastResult> RaycastResults = new List<RaycastResult>();

    public TreeNodeEvent onDoubleClick = new TreeNodeEvent();
    public TreeNodeEvent onRightClick = new TreeNodeEvent();
    public TreeViewSingleEvent onClick = new TreeViewSingleEvent();
    public TreeViewEditEvent onEndEditItem = new TreeViewEditEvent();
    public TreeViewMutipleEvent onNodeDragEnd = new TreeViewMutipleEvent();

    public bool NonEditing = false; //是否可编辑

    public float ItemHeight; //某节点的高度
    
    private TreeViewNode mSelectedNode = null;
    /// <summary>
    /// Null until Check runs, after which it is the Template transform itself.
    /// </summary>
    private Transform NodesRoot;

    [SerializeField]
    private Transform InputTemplate;
    [SerializeField]
    private Transform Template;

    [SerializeField]
    private Texture2D CursorTex;

    /// <summary>
    /// Consulted only when a node is moved to the top level; leaving it null accepts every data
    /// item.
    /// </summary>
    public System.Func<TreeViewData, bool> AddedDataValidation;

    [SerializeField]
    private ObjectPool ObjectPool;

    /// <summary>
    /// ResetTree is the call that runs Check, so it must come before the first Show; it recycles
    /// every root view, its descendant views and its whole data subtree.
    /// </summary>
    public void ResetTree()
    {
        Check();
        mSelectedNode = null;
        foreach (var node in mRootNodeList)
        {
            FoldChildren(node);
            TreeViewData.Recycle(node.Data);
            RecycleNode(node);
        }
        mRootNodeList.Clear();
    }

    /// <summary>
    /// On first use, turns Template into NodesRoot, gives its first child to the pool as the
    /// prototype, and moves that prototype under the pool so it does not count as a root node.
    /// </summary>
    private void Check()
    {
        if (NodesRoot == null)
        {
            NodesRoot = Template;
            NodesRoot.SetParent(transform, false);
            NodesRoot.gameObject.SetActive(true);
            var node = NodesRoot.GetChild(0);
            ObjectPool.Init(node);
            node.SetParent(ObjectPool.transform, false);
        }
    }

    /// <summary>
    /// Callers parent and activate the returned object themselves, as Show, ExpandChildren and
    /// AddNode do.
    /// </summary>
    private TreeViewNode CreateNode(TreeViewData data)
    {
        var go = ObjectPool.Get(false);
        var node = go.GetComponent<TreeViewNode>();
        node.Init(data);
        return node;
    }

    /// <summary>
    /// The listener runs for both confirmed and canceled edits and reports the selected node's data
    /// with the text, so a node must be selected when editing ends.
    /// </summary>
    public InputField CreateNewInput()
    {
        var input = Instantiate(InputTemplate).GetComponent<InputField>();
        input.onEndEdit.AddListener((string value) =>
        {
            if (input.wasCanceled == true) //如果是取消的情况，就取消创建的gameObject,只有是取消才会进
            {
                GameTempValue.CanCancel = false; //编辑状态结束后取消输入框捕获ESC停止PanelFunc/Script的执行
            }

            onEndEditItem.Invoke(mSelectedNode.Data, value);
        });

        return input;
    }

    /// <summary>
    /// Requires an empty tree; each root is built in list order, and roots whose data is marked
    /// expanded get their child views built at once.
    /// </summary>
    public void Show(List<TreeViewData> datas, bool selectFirstItem = true)
    {
        if (mRootNodeList.Count > 0)
        {
            Debug.LogError("需要先调用ResetTree()");
            return;
        }


        foreach (var treeViewData in datas)
        {
            var node = CreateNode(treeViewData);
            mRootNodeList.Add(node);

            node.SetParent(NodesRoot);
            // Clears a toggle that may be left on from pooled use, without firing selection
            // listeners.
            node.mContentToggle.SetIsOnWithoutNotify(false);
            if (treeViewData.mExpanded)
            {
                ExpandChildren(node, true); //遍历展开子节点
            }

            node.gameObject.SetActive(true);
        }

        // 默认选中第一个
        if (mRootNodeList.Count > 0)
        {
            if (selectFirstItem)
            {
                // Setting isOn, rather than SetIsOnWithoutNotify, lets the toggle's listeners run,
                // so the first node is selected the normal way.
                mRootNodeList[0].mContentToggle.isOn = true;
            }
        }
    }

    public bool SelecteFirstNode()
    {
        if (mRootNodeList.Count > 0)
        {
            // Setting without notifying and then invoking by hand makes the listeners run even
            // when the toggle was already on, which a plain isOn assignment would skip.
            mRootNodeList[0].mContentToggle.SetIsOnWithoutNotify(true);
            mRootNodeList[0].mContentToggle.onValueChanged.Invoke(true);
            return true;
        }
        else
        {
            return false;
        }
    }

    public void OnItemBeginDrag(GameObject go, PointerEventData eventData)
    {
        // The dragged object sits two levels below its TreeViewNode; drags on data without the
        // Drag attribute leave the cursor unchanged.
        var node = go.transform.parent.parent.GetComponent<TreeViewNode>();
        if (!node.Data.CheckAttributes(TreeViewAttributes.Drag))
        {
            return;
        }

        Cursor.SetCursor(CursorTex, Vector2.zero, CursorMode.Auto);
    }

    public void OnItemEndDrag(GameObject go, PointerEventData eventData)
    {
        var node = go.transform.parent.parent.GetComponent<TreeViewNode>();
        // The cursor is restored before the attribute check, so it resets whatever was dragged.
        UIManager.Instance.SetSystemCursor();
        if (!node.Data.CheckAttributes(TreeViewAttributes.Drag))
        {
            return;
        }
        var dropNode = FindDropTarget(eventData);

        // Drops on nodes of another TreeView are ignored.
        if (dropNode != null && dropNode.mTreeView == this)
        {
            if (dropNode == node || node.Parent == dropNode)
            {
                return;
            }

            // 不能把节点放到它的子节点上
            var isChild = false;
            // Walks up from the drop target's parent; meeting the dragged node means the target
            // lies inside the dragged subtree.
            var targetParent = dropNode.Parent;
            while (targetParent != null)
            {
                if (targetParent == node)
                {
                    isChild = true;
                    break;
                }

                targetParent = targetParent.Parent;
            }

            if (isChild)
            {
                return;
            }

            RectTransformUtility.ScreenPointToLocalPointInRectangle(dropNode.mContainerRectTransform, eventData.position,
                eventData.enterEventCamera, out Vector2 localPos); //计算 本地坐标点位置
            // With a container height of 40, a local y below -30 moves Down, above -10 moves Up,
            // and anything from -30 to -10 moves Middle.
            if (localPos.y < -dropNode.mContainerRectTransform.sizeDelta.y * 0.75f)
            {
                //在节点下方1/4处
                MoveNode(node, dropNode, NodeMoveType.Down);
            }
            else if (localPos.y > -dropNode.mContainerRectTransform.sizeDelta.y * 0.25f)
            {
                //在节点上方1/4处
                MoveNode(node, dropNode, NodeMoveType.Up);
            }
            else
            {
                //在节点中间
                MoveNode(node, dropNode, NodeMoveType.Middle);
            }
            
        }
    }

    /// <summary>
    /// Returns the node of the first valid hit, in EventSystem result order, that carries a
    /// CustomToggle, or null when none does.
    /// </summary>
    private TreeViewNode FindDropTarget(PointerEventData eventData)
    {
        RaycastResults.Clear();
        EventSystem.current.RaycastAll(eventData, RaycastResults);
        foreach (var result in RaycastResults)
        {
            if (!result.isValid) continue;
            var toggle = result.gameObject.GetComponent<CustomToggle>();
            if (toggle != null)
            {
                return toggle.transform.parent.parent.GetComponent<TreeViewNode>();
            }
        }

        return null;
    }

    public void OnItemDoubleClick(GameObject go, PointerEventData eventData)
    {
        // Reports the current selection, not the object that was clicked.
        onDoubleClick.Invoke(mSelectedNode); //已经修改了唯一选中的逻辑
    }

    public void OnItemRightClick(GameObject go, PointerEventData eventData)
    {
        var node = go.GetComponentInParent<TreeViewNode>();
        // Turning the toggle on first makes the clicked node the selected one before onRightClick
        // is raised.
        node.mContentToggle.isOn = true;
        onRightClick.Invoke(node); //已经修改了唯一选中的逻辑
    }

    /// <summary>
    /// 在node类中的代理，用于实际选择操作
    /// </summary>
    /// <param name="node"></param>
    /// <param name="select"></param>
    public void SelectNode(TreeViewNode node, bool select)
    {
        if (select)
        {
            mSelectedNode = node;
            onClick.Invoke(mSelectedNode.Data);
        }
        else
        {
            mSelectedNode = null;
        }
    }

    /// <summary>
    /// Opening forces a rebuild of the child views; folding that removes a selected descendant
    /// moves the selection to this node.
    /// </summary>
    public void SwitchNodeState(TreeViewNode node, bool isOn)
    {
        if (isOn)
        {
            ExpandChildren(node, true);
        }
        else
        {
            // 折叠节点时，被选中的可能是子节点，这里特殊判断一下
            if (FoldChildren(node))
            {
                node.mContentToggle.isOn = true;
            }
        }
    }

    /// <summary>
    /// treeview节点的显示 
    /// </summary>
    /// <param name="parent"></param>
    /// <param name="force"></param>
    public void ExpandChildren(TreeViewNode parent, bool force)
    {
        if (parent.Data.mExpanded && !force)
        {
            return;
        }

        mDataStack.Clear(); //数据中转，首层数据
        mNodeStack.Clear();

        parent.Data.mExpanded = true;

        if (parent.Data.mChildren.Count > 0)
        {
            for (int i = parent.Data.mChildren.Count - 1; i >= 0; i--)
            {
                mDataStack.Push(parent.Data.mChildren[i]);
                mNodeStack.Push(parent);
            }

            while (mDataStack.Count > 0)
            {
                var data = mDataStack.Pop();
                var node = mNodeStack.Pop();
                var newNode = CreateNode(data);
                newNode.SetParent(node.mTransform);
                newNode.gameObject.SetActive(true);
                if (data.mExpanded && data.mChildren.Count > 0)
                {
                    for (int i = data.mChildren.Count - 1; i >= 0; i--)
                    {
                        mDataStack.Push(data.mChildren[i]);
                        mNodeStack.Push(newNode);
                    }
                }
            }
        }
    }

    /// <summary>
    /// Recycles every descendant view of parent but not parent itself, leaving the data and its
    /// mExpanded flags unchanged; returns true if any recycled view had its toggle on.
    /// </summary>
    private bool FoldChildren(TreeViewNode parent)
    {
        mNodeStack.Clear();
        bool ret = false;
        for (int i = 1; i < parent.mTransform.childCount; i++)
        {
            mNodeStack.Push(parent.mTransform.GetChild(i).GetComponent<TreeViewNode>()); // 需要从ContentRoot的根节点开始
        }

        while (mNodeStack.Count > 0)
        {
            var node = mNodeStack.Pop();
            for (int i = 1; i < node.mTransform.childCount; i++)
            {
                mNodeStack.Push(node.mTransform.GetChild(i).GetComponent<TreeViewNode>());
            }

            if (node.mContentToggle.isOn)
            {
                ret = true;
            }

            // Its children were pushed first because recycling reparents the node under the pool.
            RecycleNode(node);
        }

        return ret;
    }

    /// <summary>
    /// Returns the view to the pool, moves it under the pool transform and unbinds its data; the
    /// data itself is not recycled here.
    /// </summary>
    private void RecycleNode(TreeViewNode node)
    {
        ObjectPool.Recycle(node.mTransform, true);
        node.mTransform.SetParent(ObjectPool.transform, false);
        node.Uninit();
    }

    /// <summary>
    /// Removes the view and unlinks its data from the parent data, then selects a neighbour. Under
    /// a parent with nodes X, Y and Z at sibling indexes 1 to 3, removing Y gives index 1 and
    /// selects Z at GetChild(2); removing Z gives index 2, equal to the remaining count, and
    /// selects Y. If no children remain, the parent itself is selected.
    /// </summary>
    public void RemoveNode(TreeViewNode node)
    {
        mSelectedNode = null;
        FoldChildren(node);
        // Read before RecycleNode moves the node out of its parent.
        var index = node.mTransform.GetSiblingIndex();
        var data = node.Data;
        var parent = node.Parent;
        RecycleNode(node);

        if (data.mParent != null)
        {
            // Sibling index minus one is the node's position in mChildren, because the first child
            // is not a node.
            index--;
            data.mParent.RemoveChild(data);
            if (data.mParent.mChildren.Count == 0)
            {
                parent.UpdateComponentVisibility(false);
                parent.mContentToggle.isOn = true;
            }
            else if (index != data.mParent.mChildren.Count)
            {
                parent.mTransform.GetChild(index + 1).GetComponent<TreeViewNode>().mContentToggle.isOn = true;
            }
            else
            {
                parent.mTransform.GetChild(index).GetComponent<TreeViewNode>().mContentToggle.isOn = true;
            }
        }
        else
        {
            // At the top level the sibling index is the list index; Remove is the fallback when
            // they disagree.
            if (index >= 0 && mRootNodeList.Count > index)
            {
                mRootNodeList.RemoveAt(index);
            }
            else
            {
                mRootNodeList.Remove(node);
            }
            if (index >= 0 && mRootNodeList.Count > index)
            {
                mRootNodeList[index].mContentToggle.isOn = true;
            }
            else if (index > 0)
            {
                mRootNodeList[index-1].mContentToggle.isOn = true;
            }
        }
    }

    /// <summary>
    /// 节点移动
    /// </summary>
    /// <param name="node">移动的节点</param>
    /// <param name="targetNode">目标节点</param>
    /// <param name="moveType">移动类型</param>
    private void MoveNode(TreeViewNode node, TreeViewNode targetNode, NodeMoveType moveType)
    {
        int index = -1;
        bool success = true;
        TreeViewData originParent = node.Data.mParent;
        TreeViewNode originParentNode = node.Parent;
        // 把节点放到文件夹中
        if (targetNode.Data.CheckAttributes(TreeViewAttributes.AddChild))
        {
            if (targetNode.Data.mContent.CanAddData(node.Data))
            {
                // Expanding before linking the data keeps the expansion from building a second
                // view for the moved data.
                ExpandChildren(targetNode, false);
                node.SetParent(targetNode.mTransform);
                node.Data.SetParent(targetNode.Data);
                targetNode.UpdateComponentVisibility(false);
                // Position of the node in the target's mChildren, skipping the first child, which
                // is not a node.
                index = node.mTransform.GetSiblingIndex() - 1;
                if (originParentNode == null)
                {
                    mRootNodeList.Remove(node);
                }
                
            }
            else
            {
                success = false;
            }
        }
        else
        {
            switch (moveType)
            {
                // 放在目标节点的前后
                case NodeMoveType.Up:
                {
                    var targetIndex = targetNode.mTransform.GetSiblingIndex();
                    var nodeIndex = node.mTransform.GetSiblingIndex();
                    if (originParentNode == targetNode.Parent)
                    {
                        // 和原本的目录相同
                        if (nodeIndex + 1 == targetIndex)
                        {
                            return;
                        }
                    }
                    if (originParentNode == null)
                    {
                        mRootNodeList.Remove(node);
                    }
                    //目标item处于origin之前，即处于元素之后方
                    if (originParentNode == targetNode.Parent && nodeIndex < targetIndex)
                    {
                        // Moving the node out from before the target shifts the target down by
                        // one. For example, with the node at 1 and the target at 4 the node is
                        // inserted at 3, just above the target.
                        index = targetIndex - 1;
                    }
                    //反之，处于元素之前方
                    else
                    {
                        index = targetIndex;
                    }

                    if (targetNode.Parent == null)
                    {
                        if (AddedDataValidation == null || AddedDataValidation(node.Data))
                        {
                            node.SetParent(NodesRoot);
                            node.Data.SetParent(null, index);
                            node.mTransform.SetSiblingIndex(index);
                            mRootNodeList.Insert(index, node);
                        }
                        else
                        {
                            success = false;
                        }
                    }
                    else
                    {
                        if (targetNode.Parent.Data.mContent.CanAddData(node.Data))
                        {
                            node.SetParent(targetNode.Parent.mTransform);
                            node.mTransform.SetSiblingIndex(index);
                            // The sibling index counts the first non-node child, so the data index
                            // is one less; sibling 3 becomes data position 2.
                            index -= 1;
                            node.Data.SetParent(targetNode.Parent.Data, index);
                        }
                        else
                        {
                            success = false;
                        }
                    }

                    break;
                }
                case NodeMoveType.Down:
                case NodeMoveType.Middle:
                {
                    var targetIndex = targetNode.mTransform.GetSiblingIndex();
                    var nodeIndex = node.mTransform.GetSiblingIndex();
                    if (originParentNode == targetNode.Parent)
                    {
                        // Already directly below the target under the same parent, so nothing
                        // moves.
                        if (nodeIndex - 1 == targetIndex)
                        {
                            return;
                        }
                    }
                    if (originParentNode == null)
                    {
                        mRootNodeList.Remove(node);
                    }
                    //目标item处于origin之前
                    if (originParentNode == targetNode.Parent && nodeIndex < targetIndex)
                    {
                        // With the node at 1 and the target at 4, the target shifts to 3 once the
                        // node leaves, so index 4 is just after it.
                        index = targetIndex;
                    }
                    else
                    {
                        index = targetIndex + 1; //后一个元素
                    }

                    if (targetNode.Parent == null)
                    {
                        if (AddedDataValidation == null || AddedDataValidation(node.Data))
                        {
                            node.SetParent(NodesRoot);
                            node.Data.SetParent(null, index);
                            node.mTransform.SetSiblingIndex(index);
                            mRootNodeList.Insert(index, node);
                        }
                        else
                        {
                            success = false;
                        }
                    }
                    else
                    {
                        if (targetNode.Parent.Data.mContent.CanAddData(node.Data))
                        {
                            node.SetParent(targetNode.Parent.mTransform);
                            node.mTransform.SetSiblingIndex(index);
                            index -= 1;
                            node.Data.SetParent(targetNode.Parent.Data, index);
                        }
                        else
                        {
                            success = false;
                        }
                    }

                    break;
                }
            }
        }

        if (success)
        {
            // If the move emptied the old parent data, its view is refreshed to match.
            if (originParent != null)
            {
                //删除之前的parent 文件夹
                if (originParent.mChildren.Count == 0)
                {
                    originParentNode.UpdateComponentVisibility(false); //因为文件夹中的元素要没了，所以需要刷新之前内部文件的界面
                }
            }

            var endParentData = node.Data.mParent; //这里不能使用节点的parent来判断，因为是拖动的新位置，现在才进行文件夹移动操作
            onNodeDragEnd.Invoke(node.Data, originParent, endParentData, index);
        }
        else if (originParentNode == null && !mRootNodeList.Contains(node))
        {
            // The node stayed where it was under NodesRoot, so it returns to its root list slot.
            mRootNodeList.Insert(node.mTransform.GetSiblingIndex(), node);
        }
    }

    /// <summary>
    /// 前端按钮添加节点会调用
    /// </summary>
    public TreeViewNode AddNode(TreeViewData data, TreeViewNode parentNode = null, bool isOn = true)
    {
        var node = CreateNode(data);
        if (parentNode == null)
        {
            node.SetParent(NodesRoot);
            mRootNodeList.Add(node);
        }
        else
        {
            ExpandChildren(parentNode, false);
            node.Data.SetParent(parentNode.Data);
            node.SetParent(parentNode.mTransform);
            parentNode.UpdateComponentVisibility(false);
        }

        node.gameObject.SetActive(true);

        if (data.mExpanded)
        {
            ExpandChildren(node, true);
        }

        if (isOn)
        {
            node.mContentToggle.isOn = true;
        }

        return node;
    }

    /// <summary>
    /// Data is linked to the old parent before the old data is detached, because detaching clears
    /// the mParent value that is read here; the new data is appended at the end of that parent's
    /// children rather than placed in the old slot.
    /// </summary>
    public void RefreshNode(TreeViewNode node, TreeViewData data)
    {
        if (node != null)
        {
            FoldChildren(node);
            data.SetParent(node.Data.mParent, -1);
            node.Data.SetParent(null, -1);
            node.SetData(data, true);
        }
    }

    public void RefreshNode(TreeViewNode node)
    {
        if (node != null)
        {
            // Drops the current child views and marks the data expanded before the node is given
            // its data again.
            FoldChildren(node);
            node.Data.mExpanded = true;
            node.SetData(node.Data, true);
        }
    }

    public void UpdateSelectedNodeText()
    {
        mSelectedNode?.UpdateText();
    }

    public void UpdateNodeText(TreeViewNode node)
    {
        node?.UpdateText();
    }

    public TreeViewNode GetSelectedNode()
    {
        return mSelectedNode;
    }

    /// <summary>
    /// Returning the node as bool uses Unity's object conversion, which is false for null or
    /// destroyed objects.
    /// </summary>
    public bool TryGetSelectedNode(out TreeViewNode node)
    {
        node = mSelectedNode;
        return node;
    }

    /// <summary>
    /// Appends to list without clearing it; a null parent yields the root nodes, otherwise children
    /// are read from index 1.
    /// </summary>
    public void GetChildNodes(List<TreeViewNode> list, Transform parent = null)
    {
        if (parent == null)
        {
            foreach (var node in mRootNodeList)
            {
                list.Add(node);
            }
        }
        else
        {
            for (int i = 1; i < parent.childCount; i++)
            {
                var node = parent.GetChild(i).GetComponent<TreeViewNode>();
                list.Add(node);
            }
        }
    }
    
    /// <summary>
    /// index counts child nodes only: index 0 maps to GetChild(1), and it is valid while below
    /// childCount minus 1.
    /// </summary>
    public TreeViewNode GetChildNode(Transform parent,int index)
    {
        if (parent == null)
        {
            if (index >= 0 && index < mRootNodeList.Count)
            {
                return mRootNodeList[index];
            }
        }
        else
        {
            if (index >= 0 && index < parent.childCount-1)
            {
                return parent.GetChild(index+1).GetComponent<TreeViewNode>();
            }
        }
        return null;
    }
    

    public class TreeViewSingleEvent : UnityEvent<TreeViewData>
    {
    }

    public class TreeViewEditEvent : UnityEvent<TreeViewData, string>
    {
    }

    /// <summary>
    /// Arguments are the moved data, its old parent, its new parent and the index computed in
    /// MoveNode.
    /// </summary>
    public class TreeViewMutipleEvent : UnityEvent<TreeViewData, TreeViewData, TreeViewData, int>
    {
    }

    public class TreeNodeEvent : UnityEvent<TreeViewNode>
    {
    }
}
