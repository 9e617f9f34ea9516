using UIWidgets;

/// <summary>
/// Row of the entity tree; it shows the item it holds and follows the item's changes.
/// </summary>
public class TreeViewEntityComponent : TreeViewComponentBase<ITreeViewEntityItem>
{
    private ITreeViewEntityItem item;

    public ITreeViewEntityItem Item
    {
        get
        {
            return item;
        }
        // Unsubscribes from the previous item first, so a reused row is not refreshed by an item it
        // no longer shows.
        set
        {
            if (item != null)
            {
                item.OnChange -= UpdateView;
            }

            item = value;

            if (item != null)
            {
                item.OnChange += UpdateView;
            }

            UpdateView();
        }
    }

    public override void SetData(TreeNode<ITreeViewEntityItem> node, int depth)
    {
        base.SetData(node, depth);
        Item = node == null ? null : node.Item;
    }

    protected virtual void UpdateView()
    {
        if (Item == null)
        {
            Icon.sprite = null;
            TextAdapter.text = string.Empty;
        }
        else
        {
            Item.Display(this);
        }
    }

    protected override void OnDestroy()
    {
        base.OnDestroy();

        if (item != null)
        {
            item.OnChange -= UpdateView;
        }
    }
}
