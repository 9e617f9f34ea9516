// Stand-in for the UIWidgets library: a node of a tree view's data. A node raises OnChange when
// its item, visibility, expansion or child list changes (or its item raises OnChange), unless
// PauseObservation is set. Adding a node to another node's Nodes makes that node its Parent;
// nodes in the tree's top-level list have no Parent.
using System.Collections.Generic;

namespace UIWidgets
{
    public class TreeNode<TItem> : IObservable
    {
        TItem item;
        ObservableList<TreeNode<TItem>> nodes;
        TreeNode<TItem> parent;
        bool isVisible;
        bool isExpanded;

        public event OnChange OnChange;

        public TreeNode(TItem nodeItem, ObservableList<TreeNode<TItem>> nodeNodes = null, bool nodeIsExpanded = false, bool nodeIsVisible = true)
        {
            Item = nodeItem;
            Nodes = nodeNodes;
            isExpanded = nodeIsExpanded;
            isVisible = nodeIsVisible;
        }

        /// <summary>While set, changes of this node raise no OnChange.</summary>
        public bool PauseObservation { get; set; }

        public TItem Item
        {
            get => item;
            set
            {
                if (item is IObservable oldObservable)
                    oldObservable.OnChange -= Changed;
                item = value;
                if (item is IObservable newObservable)
                    newObservable.OnChange += Changed;
                Changed();
            }
        }

        public ObservableList<TreeNode<TItem>> Nodes
        {
            get => nodes;
            set
            {
                if (ReferenceEquals(nodes, value))
                    return;
                if (nodes != null)
                {
                    nodes.OnChange -= Changed;
                    nodes.ItemAdded -= ChildAdded;
                    nodes.ItemRemoved -= ChildRemoved;
                    foreach (TreeNode<TItem> child in nodes)
                        ChildRemoved(child);
                }
                nodes = value;
                if (nodes != null)
                {
                    nodes.OnChange += Changed;
                    nodes.ItemAdded += ChildAdded;
                    nodes.ItemRemoved += ChildRemoved;
                    foreach (TreeNode<TItem> child in nodes)
                        ChildAdded(child);
                }
                Changed();
            }
        }

        public TreeNode<TItem> Parent
        {
            get => parent;
            set
            {
                if (ReferenceEquals(parent, value))
                    return;
                parent?.nodes?.Remove(this);
                if (value != null)
                {
                    if (value.Nodes == null)
                        value.Nodes = new ObservableList<TreeNode<TItem>>();
                    value.Nodes.Add(this);
                }
                parent = value;
            }
        }

        public bool IsVisible
        {
            get => isVisible;
            set
            {
                if (isVisible == value)
                    return;
                isVisible = value;
                Changed();
            }
        }

        public void SetVisibleWithoutNotify(bool visible)
        {
            isVisible = visible;
        }

        public bool IsExpanded
        {
            get => isExpanded;
            set
            {
                if (isExpanded == value)
                    return;
                isExpanded = value;
                Changed();
            }
        }

        /// <summary>0 for a top-level node.</summary>
        internal int Depth => parent == null ? 0 : parent.Depth + 1;

        void ChildAdded(TreeNode<TItem> child)
        {
            if (child != null)
                child.parent = this;
        }

        void ChildRemoved(TreeNode<TItem> child)
        {
            if (child != null && ReferenceEquals(child.parent, this))
                child.parent = null;
        }

        void Changed()
        {
            if (!PauseObservation)
                OnChange?.Invoke();
        }
    }
}
