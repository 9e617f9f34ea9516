/*
 * A clickable map region tile: it broadcasts a left or right click as separate events that carry
 * the tile itself, and, as a tooltip, it opens the single map overview tooltip panel with itself
 * as the argument.
 */
using Custom;
using DG.Tweening;
using System;
using TMPro;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

public class MapOverviewItem : ToolTip, IPointerClickHandler, IEventSystemHandler
{
	[NonSerialized]
	public string MapID;

	[NonSerialized]
	public RegionInfo RegionInfo;

	public bool IsExplored;

	public Transform MarkTrans;

	private void OnEnable()
	{
		isInitialized = true;
	}

	public void OnPointerClick(PointerEventData eventData)
	{
		if (eventData.button == PointerEventData.InputButton.Left)
		{
			EventDispatcher.Broadcast("MapOverview.OnRegionClicked", this);
		}
		else if (eventData.button == PointerEventData.InputButton.Right)
		{
			EventDispatcher.Broadcast("MapOverview.OnRegionRightClicked", this);
		}
	}

	public override void ShowPanel()
	{
		// Clears the pending coroutine and stores the ID of the opened panel.
		RunningCoroutine = null;
		PanelID = SingletonMonoBehaviour<UIManager>.Instance.OpenUnique(PanelEnum.MapOverviewTooltip, this).PanelID;
	}
}
