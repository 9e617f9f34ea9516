/*
 * Defines how trigger tree entries are ordered and drawn: catalog entries and the component that
 * renders any tree entry. The shared comparison orders nodes by each item's GetSortText through
 * Util.numericComparer. A TreeViewTriggerComponent subscribes to its current item's OnChange and
 * OnValidate events, so renaming an item or calling its Validate redraws the text or the warning
 * icon, and the item writes into the component through Display and UpdateWarning.
 */
using UIWidgets;
using Custom;
using System;
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.Serialization;

public class TreeViewTrigger : TreeViewCustom<TreeViewTriggerComponent, ITreeViewTriggerItem>
{
	public static readonly Comparison<TreeNode<ITreeViewTriggerItem>> comparison = (x, y) => Util.numericComparer.Compare(x.Item.GetSortText(),y.Item.GetSortText());
}

/// <summary>
/// 剧情目录TreeView的item
/// </summary>
public class TreeViewTriggerCatalog : ITreeViewTriggerItem
{
	public bool IsDefault;
	public bool IsMod;
	private string name;
	
	public string Name
	{
		get
		{
			return name;
		}

		set
		{
			if (name!=value)
			{
				name = value;
				
				OnChange?.Invoke();
			}
		}
	}

public TreeViewTriggerCatalog(string itemName, bool isDefault, bool isMod)
{
	name = itemName;
	IsDefault = isDefault;
	IsMod = isMod;
}

public event OnChange OnChange;
public event OnValidate OnValidate;

    public void Display(TreeViewTriggerComponent component)
    {
        // Catalog rows show the icon and trigger rows hide it; both set it explicitly because one
        // component may display either kind.
        if (!component.Icon.gameObject.activeSelf)
            component.Icon.gameObject.SetActive(true);
		component.TextAdapter.text = Name;
		component.name = Name;
    }

    /// <summary>
    /// Shows the warning when any child trigger reports NeedFix, stopping at the first one; each
    /// child's item is read as a TreeViewTriggerItem.
    /// </summary>
    public void UpdateWarning(TreeViewTriggerComponent component)
    {
	    bool needFix = false;
	    foreach (var node in component.Node.Nodes)
	    {
		    var item = node.Item as TreeViewTriggerItem;
		    var trigger = TriggerModel.Instance.GetTrigger(item.ID);
		    if (trigger != null && trigger.NeedFix)
		    {
			    needFix = true;
			    break;
		    }
	    }
		component.WarningIcon.gameObject.SetActive(needFix);
    }

    public void Validate()
    {
	    OnValidate?.Invoke();
    }

    public string GetSortText()
    {
	    return Name;
    }
}

public class TreeViewTriggerComponent : TreeViewComponentBase<ITreeViewTriggerItem>
{
	public UnityEngine.UI.Image WarningIcon;
	
	private ITreeViewTriggerItem item;

	public ITreeViewTriggerItem Item
	{
		get
		{
			return item;
		}
		set
		{
			// Detaching from the previous item first keeps a reassigned component from redrawing
			// for an item it no longer shows.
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

			UpdateView();
			UpdateWarning();
		}
	}

	public override void SetData(TreeNode<ITreeViewTriggerItem> node, int depth)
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

	protected virtual void UpdateWarning()
	{
		if (Item == null)
		{
			WarningIcon.sprite = null;
		}
		else
		{
			item.UpdateWarning(this);
		}
	}

	/// <summary>
	/// Unsubscribing stops the item's events from calling into a destroyed component and from
	/// keeping a reference to it.
	/// </summary>
	protected override void OnDestroy()
	{
		base.OnDestroy();

		if (item != null)
		{
			item.OnChange -= UpdateView;
			item.OnValidate -= UpdateWarning;
		}
	}
}
