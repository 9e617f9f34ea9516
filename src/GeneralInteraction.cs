/*
 * Data record for one general interaction, providing a localized name and a check for whether a
 * tooltip should be shown.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

public class GeneralInteraction
{
	public string GetName()
	{
		return Singleton<LocalizationManager>.Instance.GetText(this.NameID);
	}

	/// <summary>
	/// True for the Invite or Chase type, a positive stamina cost, non-empty Tooltip text or at
	/// least one required item. A null RequireItems list counts as none.
	/// </summary>
	public bool HasTooltip()
	{
		if (this.Type == GeneralInteractionType.Invite || this.Type == GeneralInteractionType.Chase)
		{
			return true;
		}
		if (this.StaminaCost > 0)
		{
			return true;
		}
		if (!string.IsNullOrEmpty(this.Tooltip))
		{
			return true;
		}
		if (this.RequireItems != null && this.RequireItems.Count > 0)
		{
			return true;
		}
		return false;
	}

	public string NameID;

	public string Tooltip;

	public int StaminaCost;

	public List<string> RequireItems;

	public GeneralInteractionType Type;

	public EntityProperty RequiredProperty;

	public EntityState AvailableState;

	public EntityProperty ExclusiveProperty;

	public bool HideFromEnemy;

	public bool HideWhenFollow;
}
