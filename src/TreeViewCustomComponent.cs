/*
 * A tree-view row that binds to one ITreeViewCustomItem at a time and redraws itself from it.
 * SetData hands the node's item to the Item setter. The setter moves the OnChange and OnValidate
 * subscriptions from the old item to the new one, then refreshes the label, icon and warning at
 * once. Drawing itself is delegated to the item's Display and UpdateWarning, and the row drops its
 * subscriptions when destroyed.
 */
using Custom;
using DG.Tweening;
using UIWidgets;
using UnityEngine.UI;

public class TreeViewCustomComponent : TreeViewComponentBase<ITreeViewCustomItem>
{
    public Image WarningIcon;

    public ToolTip Tooltip;

    private bool TooltipInitialized = false;

    private ITreeViewCustomItem item;
    public ITreeViewCustomItem Item
    {
        get
        {
            return item;
        }

        set
        {
            // Unsubscribing before the switch stops a reused row from redrawing when an item it no
            // longer shows changes.
            if (item != null)
            {
                item.OnChange -= UpdateView;
                item.OnValidate -= UpdateWarning;
            }

            item = value;

            if (item != null)
            {
                item.OnChange += UpdateView;
                item.OnValidate += UpdateWarning;
            }

            // Refresh right away, because the events only fire on later changes.
            UpdateView();
            UpdateWarning();

            // The tooltip is set up only once per component. Later items reuse it, and the
            // callback reads the current item and its type when it runs.
            if (!TooltipInitialized && Tooltip)
            {
                TooltipInitialized = true;
                InitTooltip();
            }
        }
    }

    public void InitTooltip()
    {
        // Runs when the tooltip opens and reads the item bound at that moment. It opens the detail
        // panel only for collected-recipe items that are TreeViewCustomItem, and returns null
        // otherwise.
        System.Func<PanelBase> func = () =>
        {
            if (item == null || item.GetItemType() != TreeViewCustomItemType.CollectedRecipe)
                return null;
            if (item is TreeViewCustomItem)
            {
                var recipeItem = item as TreeViewCustomItem;
                var recipeInfo = RecipeModel.Instance.GetRecipeInfoByID(recipeItem.StringID);
                PanelBase panel = UIManager.Instance.OpenUnique(PanelEnum.ItemAndRecipeDetail, recipeInfo);
                return panel;
            }

            return null;
        };

        Tooltip.InitFixedPositionPanel(PanelEnum.ItemAndRecipeDetail, func);
    }

    public override void SetData(TreeNode<ITreeViewCustomItem> node, int depth)
    {
        // Item is assigned after the base call. Assigning it immediately runs UpdateWarning, which
        // reads Node.Nodes.
        base.SetData(node, depth);

        // A null node clears the row.
        Item = node == null ? null : node.Item;
    }

    /// <summary>
    /// Updates the view.
    /// </summary>
    protected virtual void UpdateView()
    {
        if (Item == null)
        {
            Icon.sprite = null;
            TextAdapter.text = string.Empty;

            return;
        }

        Item.Display(this);
    }

    protected virtual void UpdateWarning()
    {
        // With no item, only the warning sprite is cleared; the icon's active state is left as it
        // was.
        if (Item == null)
        {
            if (WarningIcon != null)
            {
                WarningIcon.sprite = null;
            }
            return;
        }

        Item.UpdateWarning(this);
    }

    protected override void OnDestroy()
    {
        base.OnDestroy();

        // Dropping the subscriptions stops the item from calling UpdateView and UpdateWarning on a
        // destroyed component.
        if (item != null)
        {
            item.OnChange -= UpdateView;
            item.OnValidate -= UpdateWarning;
        }
    }
}
