using TMPro;
using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// One node of a TreeView. Child 0 of the node holds its content (the collapse toggle, the content
/// toggle and the text); the child nodes follow as children 1, 2, ... of the same transform.
/// </summary>
public class TreeViewNode : MonoBehaviour
{
    public TreeViewData Data;
    public TreeViewNode Parent;
    public TreeView mTreeView;
    public Transform mTransform;
    public RectTransform mContainerRectTransform;
    public CustomToggle mContentToggle;
    public Toggle mCollapseToggle;
    public TextMeshProUGUI mText;

    private bool mListening;

    /// <summary>
    /// Pooled nodes keep their listeners, so they are added on the first Init only.
    /// </summary>
    public void Init(TreeViewData data)
    {
        if (mTransform == null)
        {
            mTransform = transform;
        }
        if (mContainerRectTransform == null && mTransform.childCount > 0)
        {
            mContainerRectTransform = mTransform.GetChild(0) as RectTransform;
        }

        if (!mListening)
        {
            mListening = true;
            mContentToggle.onValueChanged.AddListener((bool isOn) => mTreeView.SelectNode(this, isOn));
            mContentToggle.onDoubleClick.AddListener((go, eventData) => mTreeView.OnItemDoubleClick(go, eventData));
            mContentToggle.onRightClick.AddListener((go, eventData) => mTreeView.OnItemRightClick(go, eventData));
            mContentToggle.onBeginDrag.AddListener((go, eventData) => mTreeView.OnItemBeginDrag(go, eventData));
            mContentToggle.onEndDrag.AddListener((go, eventData) => mTreeView.OnItemEndDrag(go, eventData));
            mCollapseToggle.onValueChanged.AddListener((bool isOn) => mTreeView.SwitchNodeState(this, isOn));
        }

        SetData(data, false);
    }

    /// <summary>
    /// Puts the node under a node's transform or under the tree's root; the parent node is the
    /// TreeViewNode on that transform, none for a root.
    /// </summary>
    public void SetParent(Transform parent)
    {
        mTransform.SetParent(parent, false);
        Parent = parent.GetComponent<TreeViewNode>();
        mTreeView = Parent != null ? Parent.mTreeView : parent.GetComponentInParent<TreeView>();
    }

    /// <summary>
    /// Shows the data; with rebuild, an expanded node creates its child nodes again.
    /// </summary>
    public void SetData(TreeViewData data, bool rebuild)
    {
        Data = data;
        UpdateText();
        UpdateComponentVisibility(false);
        mCollapseToggle.SetIsOnWithoutNotify(data.mExpanded);
        if (rebuild && data.mExpanded && mTreeView != null)
        {
            mTreeView.ExpandChildren(this, true);
        }
    }

    public void UpdateText()
    {
        mText.text = Data?.mContent?.GetText();
    }

    /// <summary>
    /// The collapse toggle shows only on a node with children, unless hidden outright.
    /// </summary>
    public void UpdateComponentVisibility(bool hideCollapse)
    {
        mCollapseToggle.gameObject.SetActive(!hideCollapse && Data != null && Data.mChildren.Count > 0);
    }

    /// <summary>
    /// Called when the node goes back to the pool: it forgets its data and its place.
    /// </summary>
    public void Uninit()
    {
        mContentToggle.SetIsOnWithoutNotify(false);
        Data = null;
        Parent = null;
    }
}
