// Stand-in for the UIWidgets library: the component that shows one node of a tree view. The tree
// gives it its node with SetData; a click selects the node, ToggleNode expands or collapses it.
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

namespace UIWidgets
{
    public class TreeViewComponentBase<TItem> : MonoBehaviour, IPointerClickHandler
    {
        public Image Icon;
        public TextAdapter TextAdapter;

        /// <summary>The node shown; null when the component is unused.</summary>
        public TreeNode<TItem> Node { get; protected set; }

        internal ITreeViewOwner<TItem> Owner;

        public virtual void SetData(TreeNode<TItem> node, int depth)
        {
            Node = node;
        }

        public virtual void OnPointerClick(PointerEventData eventData)
        {
            if (Node != null && Owner != null)
                Owner.SelectNode(Node);
        }

        public virtual void ToggleNode()
        {
            if (Node != null && Owner != null)
                Owner.ToggleNode(Node);
        }

        protected virtual void OnDestroy()
        {
        }
    }

    internal interface ITreeViewOwner<TItem>
    {
        void SelectNode(TreeNode<TItem> node);
        void ToggleNode(TreeNode<TItem> node);
    }
}
