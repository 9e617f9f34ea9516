// Stand-in for the UIWidgets library: a tree view over an ObservableList of TreeNodes. Whenever the
// nodes change it lays out the shown nodes (visible ones, below expanded parents) as components
// made from DefaultItem under Container, and calls SetData on each. It keeps the selected node and
// raises NodeSelected / NodeDeselected / NodeToggle. Nothing is drawn or scrolled.
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Events;

namespace UIWidgets
{
    public class TreeViewCustom<TComponent, TItem> : MonoBehaviour, ITreeViewOwner<TItem>
        where TComponent : TreeViewComponentBase<TItem>
    {
        [Serializable] public class NodeEvent : UnityEvent<TreeNode<TItem>> { }

        public TComponent DefaultItem;
        public RectTransform Container;

        public NodeEvent NodeSelected = new NodeEvent();
        public NodeEvent NodeDeselected = new NodeEvent();
        public NodeEvent NodeToggle = new NodeEvent();

        ObservableList<TreeNode<TItem>> nodes;
        readonly List<TreeNode<TItem>> shownNodes = new List<TreeNode<TItem>>();
        readonly List<TComponent> components = new List<TComponent>();
        TreeNode<TItem> selectedNode;
        bool initialized;

        public ObservableList<TreeNode<TItem>> Nodes
        {
            get => nodes;
            set
            {
                if (nodes != null)
                    nodes.OnChange -= NodesChanged;
                nodes = value;
                if (nodes != null)
                    nodes.OnChange += NodesChanged;
                if (selectedNode != null && !Contains(selectedNode))
                    selectedNode = null;
                Refresh();
            }
        }

        public TreeNode<TItem> SelectedNode => selectedNode;

        /// <summary>The nodes currently shown, in display order.</summary>
        public IReadOnlyList<TreeNode<TItem>> ShownNodes => shownNodes;

        public virtual void Init()
        {
            if (initialized)
                return;
            initialized = true;
            if (Container == null)
                Container = transform as RectTransform;
            if (DefaultItem != null)
                DefaultItem.gameObject.SetActive(false);
        }

        protected virtual void Awake()
        {
            Init();
        }

        /// <summary>Removes every node and the selection.</summary>
        public virtual void Clear()
        {
            DeselectAll(false);
            nodes?.Clear();
        }

        public void SelectNode(TreeNode<TItem> node)
        {
            if (node == null || ReferenceEquals(node, selectedNode) || !Contains(node))
                return;
            ExpandParents(node);
            TreeNode<TItem> old = selectedNode;
            selectedNode = node;
            if (old != null)
                NodeDeselected.Invoke(old);
            NodeSelected.Invoke(node);
        }

        public void DeselectAll()
        {
            DeselectAll(true);
        }

        public void DeselectAll(bool raiseEvents)
        {
            TreeNode<TItem> old = selectedNode;
            selectedNode = null;
            if (old != null && raiseEvents)
                NodeDeselected.Invoke(old);
        }

        public void ToggleNode(TreeNode<TItem> node)
        {
            if (node == null)
                return;
            node.IsExpanded = !node.IsExpanded;
            NodeToggle.Invoke(node);
        }

        /// <summary>Brings the node into view: its parents are expanded.</summary>
        public void ScrollTo(TreeNode<TItem> node)
        {
            if (node != null)
                ExpandParents(node);
        }

        /// <summary>
        /// Nothing is animated in this stub, so this only does what ScrollTo does; in UIWidgets it
        /// scrolls the view to the node with an animation.
        /// </summary>
        public void ScrollToAnimated(TreeNode<TItem> node)
        {
            ScrollTo(node);
        }

        void ExpandParents(TreeNode<TItem> node)
        {
            for (TreeNode<TItem> parent = node.Parent; parent != null; parent = parent.Parent)
                parent.IsExpanded = true;
        }

        bool Contains(TreeNode<TItem> node)
        {
            if (nodes == null)
                return false;
            TreeNode<TItem> top = node;
            while (top.Parent != null)
                top = top.Parent;
            return nodes.Contains(top);
        }

        void NodesChanged()
        {
            if (selectedNode != null && !Contains(selectedNode))
            {
                TreeNode<TItem> old = selectedNode;
                selectedNode = null;
                NodeDeselected.Invoke(old);
            }
            Refresh();
        }

        /// <summary>Lays out the shown nodes again.</summary>
        public void Refresh()
        {
            shownNodes.Clear();
            if (nodes != null)
                Collect(nodes, 0);
            if (DefaultItem == null)
                return;
            Init();
            for (int i = 0; i < shownNodes.Count; i++)
            {
                if (i >= components.Count)
                {
                    TComponent component = Instantiate(DefaultItem, Container != null ? Container : transform);
                    component.Owner = this;
                    components.Add(component);
                }
                components[i].gameObject.SetActive(true);
                components[i].SetData(shownNodes[i], shownNodes[i].Depth);
            }
            for (int i = shownNodes.Count; i < components.Count; i++)
            {
                if (components[i].Node != null)
                    components[i].SetData(null, 0);
                components[i].gameObject.SetActive(false);
            }
        }

        void Collect(ObservableList<TreeNode<TItem>> list, int depth)
        {
            foreach (TreeNode<TItem> node in list)
            {
                if (node == null || !node.IsVisible)
                    continue;
                shownNodes.Add(node);
                if (node.IsExpanded && node.Nodes != null)
                    Collect(node.Nodes, depth + 1);
            }
        }
    }
}
