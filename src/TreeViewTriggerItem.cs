/*
 * Represents one trigger row in the tree, holding the trigger's key and display name. Display
 * hides the row icon and shows the name, and UpdateWarning shows the warning icon when the
 * matching trigger fails Validate and hides it when TriggerModel has no trigger with this ID.
 * Validate raises OnValidate so a bound component refreshes that icon, and sorting uses ID rather
 * than Name.
 */
using System;
using UnityEngine;
using UIWidgets;
using Random = UnityEngine.Random;

/// <summary>
/// triggerTreeView的item
/// </summary>
[Serializable]
public class TreeViewTriggerItem:ITreeViewTriggerItem
{
	[SerializeField]
	private string id;
	[SerializeField]
	private string name;
	
	public string ID
	{
		get { return id; }
		set
		{
			if (id != value)
			{
				id = value;
			}
		}
	}

	public string Name
	{
		get
		{
			return name;
		}

		set
		{
			if (name != value)
			{
				name = value;

				OnChange?.Invoke();
			}
		}
	}

	public TreeViewTriggerItem(string itemID, string itemName)
	{
		id = itemID;
		name = itemName;
	}

	public event OnChange OnChange;
	public event OnValidate OnValidate;

	public void Display(TreeViewTriggerComponent component)
	{
		if (component.Icon.gameObject.activeSelf)
			component.Icon.gameObject.SetActive(false);
		component.TextAdapter.text = Name;
		component.name = Name;
	}

	public void UpdateWarning(TreeViewTriggerComponent component)
	{
		var trigger = TriggerModel.Instance.GetTrigger(this.ID);
		if (trigger != null)
			component.WarningIcon.gameObject.SetActive(!trigger.Validate());
		else
			component.WarningIcon.gameObject.SetActive(false);
	}
	
	public void Validate()
	{
		OnValidate?.Invoke();
	}

	public string GetSortText()
	{
		return ID;
	}
}
