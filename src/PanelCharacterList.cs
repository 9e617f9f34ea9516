/*
 * Shows the player's characters as a reusable list of rows, each with a name, dispatch text and
 * work progress slider, and lets the player reorder them by dragging one row onto another.
 * UpdateChrList rebuilds every row from CharacterModel's player ID list, while the
 * single-character events update one row through ChrUIIndexMap. UIChrItemMap caches each row's
 * UIChrItem by its transform, so click and drag handlers are wired only once per row even though
 * rows are reused. MovingChrID holds the dragged character between begin-drag and end-drag. Init
 * adds the event listeners and UnInit removes the same set.
 */
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.Events;
using UnityEngine.EventSystems;
using System;
using System.Collections.Generic;
using System.Runtime.CompilerServices;
using TMPro;
using DG.Tweening;

public class PanelCharacterList : PanelBase
{
	/// <summary>
	/// Rows are reused by position across rebuilds, and GetChrItem creates a new row only past the
	/// current count.
	/// </summary>
	private ItemList mChrItemList;

	/// <summary>
	/// Drag positions are converted into this rect's local space, and the floating drag copy is
	/// placed in it.
	/// </summary>
	private RectTransform MovingChrRoot;
	private RectTransform ChrListTrans;
	private TransformContainer MovingItem;
	/// <summary>
	/// -1 means no drag is in progress.
	/// </summary>
	private int MovingChrID;

	public Toggle GroupToggle;
	/// <summary>
	/// Maps a character ID to its row index and is rewritten on each rebuild. For the ID list [7,
	/// 3], 7 maps to 0 and 3 maps to 1.
	/// </summary>
	private Dictionary<int, int> ChrUIIndexMap = new Dictionary<int, int>();
	/// <summary>
	/// Keyed by the row transform's instance ID, so a reused row keeps its handlers and only its
	/// ChrID changes.
	/// </summary>
	private Dictionary<int, UIChrItem> UIChrItemMap = new Dictionary<int, UIChrItem>();

	public override void Init(params object[] args)
	{
		var chrRoot = mContainer["ChrRoot"];
		MovingChrRoot = chrRoot.rectTransform;
		var chrListHolder = chrRoot["ChrItemList"];
		ChrListTrans = chrListHolder.rectTransform;
		mChrItemList = chrListHolder.ItemList;
		mChrItemList.Init(null);

		MovingItem = chrRoot["MovingItem"];

		// Saves the grouping choice to user settings right away and then redraws the list.
		GroupToggle.onValueChanged.AddListener(delegate (bool isOn)
		{
			GlobalUserSettingManager.Setting.ShowCharacterGroup = isOn;
			GlobalUserSettingManager.Save();
			UpdateChrList();
		});

		// The event name strings must match the raised events exactly, or the handler never runs.
		EventDispatcher.AddListener("Character.UpdatePlayerChrList", UpdateChrList);
		EventDispatcher.AddListener<int>("Character.AddPlayerChr", AddChrItem);
		EventDispatcher.AddListener<int>("Character.RemovePlayerChr", RemoveChrItem);
		EventDispatcher.AddListener<int, float>("Character.UpdateProgrees", UpdateProgress);
		EventDispatcher.AddListener<int>("Character.UpdateDispatch", UpdateDispatchText);
		EventDispatcher.AddListener<int>("Character.UpdateName", UpdateName);
	}

	public override void UnInit()
	{
		EventDispatcher.RemoveListener("Character.UpdatePlayerChrList", UpdateChrList);
		EventDispatcher.RemoveListener<int>("Character.AddPlayerChr", AddChrItem);
		EventDispatcher.RemoveListener<int>("Character.RemovePlayerChr", RemoveChrItem);
		EventDispatcher.RemoveListener<int, float>("Character.UpdateProgrees", UpdateProgress);
		EventDispatcher.RemoveListener<int>("Character.UpdateDispatch", UpdateDispatchText);
		EventDispatcher.RemoveListener<int>("Character.UpdateName", UpdateName);
	}

	public override void Show(params object[] args)
	{
	    // Clears drag state so an ID left from an earlier drag cannot be dropped.
	    MovingChrID = -1;
	    MovingItem.Active = false;

		// Setting the value without notifying and then invoking the listener by hand makes the
		// list rebuild on every Show, even when the toggle value has not changed.
		GroupToggle.SetIsOnWithoutNotify(GlobalUserSettingManager.Setting.ShowCharacterGroup);
		GroupToggle.onValueChanged.Invoke(GlobalUserSettingManager.Setting.ShowCharacterGroup);
	}

	public override void Refresh(params object[] args)
	{
		UpdateChrList();
	}

	public override void Hide()
	{
		
	}

	/// <summary>
	/// Fills the drag copy with the same fields as a row. Its position is set by the OnDrag
	/// handler.
	/// </summary>
	private void ShowMovingItem(int chrID, Vector2 localPoint)
	{
		Character chr = CharacterModel.Instance.GetChrByID(chrID);
		MovingItem["NameText"].TextMeshProUGUI.text = chr.GetGroupOrName();
		WorkData workData = SchoolModel.Instance.GetWorkData(chr.ID);
		TextMeshProUGUI dispatchText = MovingItem["DispatchText"].TextMeshProUGUI;
		dispatchText.text = CharacterModel.Instance.GetDispatchingNameByChrID(chr.ID);
		MovingItem["ProgressSlider"].Slider.value = workData.Progress;

		MovingItem.Active = true;
	}

	/// <summary>
	/// During the overture the list is just emptied. Otherwise the i-th ID fills row i and TrimItem
	/// drops the rest: if the list shrinks from 5 IDs to 3, rows 0 to 2 are refilled and
	/// TrimItem(3) removes the others.
	/// </summary>
	private void UpdateChrList()
	{
		if (GameTempValue.IsOverture)
			mChrItemList.Clear();
		else
		{
			int index = 0;
			foreach (var characterid in CharacterModel.Instance.mUserData.PlayerChrIDList)
			{
				var holder = GetChrItem(index);
				// The closures below capture this instance ID rather than the character ID, so at
				// event time they read whichever character the row holds then.
				int instanceId = holder.transform.GetInstanceID();
				UIChrItem uichritem;
				if (!UIChrItemMap.TryGetValue(instanceId, out uichritem))
				{
					uichritem = holder.GetComponent<UIChrItem>();
					uichritem.Init(PanelEnum.DiscipleToolTip);
					UIChrItemMap[instanceId] = uichritem;

					uichritem.onClick = ClickOnChrUIItem;
					uichritem.onRightClick = RightClickOnChrUIItem;

					holder.SetOnBeginDrag(delegate (GameObject o, PointerEventData e)
					{
						UIChrItem _item;
						if (!UIChrItemMap.TryGetValue(instanceId, out _item))
							return;
						Vector2 screenPoint = e.position;
						Vector2 localPoint;
						RectTransformUtility.ScreenPointToLocalPointInRectangle(MovingChrRoot,
							screenPoint, null, out localPoint);
						ShowMovingItem(_item.ChrID, localPoint);
						MovingChrID = _item.ChrID;
					});

					holder.SetOnDrag(delegate (GameObject o, PointerEventData e)
					{
						Vector2 screenPoint = e.position;
						Vector2 localPoint;
						RectTransformUtility.ScreenPointToLocalPointInRectangle(MovingChrRoot,
							screenPoint, null, out localPoint);
						MovingItem.rectTransform.localPosition = localPoint;
					});

					holder.SetOnEndDrag(delegate (GameObject o, PointerEventData e)
					{
						// MovingChrID is cleared before any early return, so every end-drag leaves
						// no drag in progress. The drop is ignored if the character left the
						// player list during the drag.
						int cachedChrID = MovingChrID;
						MovingChrID = -1;

						if (!CharacterModel.Instance.mUserData.PlayerChrIDList.Contains(cachedChrID))
							return;

						Vector2 screenPoint = e.position;
						Vector2 moveItemPoint;
						RectTransformUtility.ScreenPointToLocalPointInRectangle(MovingChrRoot,
							screenPoint, null, out moveItemPoint);
						MovingItem.Active = false;

						Vector2 localPoint;
						if (RectTransformUtility.ScreenPointToLocalPointInRectangle(ChrListTrans,
							screenPoint, null, out localPoint))
						{
							// The drop target is the UIChrItem under the pointer. Dropping over
							// anything else leaves the order unchanged.
							var overUIItem = e.pointerEnter?.GetComponentInParent<UIChrItem>();
							if (overUIItem == null)
								return;
							// The dragged ID is removed, then inserted at the target row's index,
							// which was found before the removal. For [A,B,C,D], dropping A onto D
							// (row 3) gives [B,C,D,A], and dropping D onto A (row 0) gives
							// [D,A,B,C].
							var chrIDList = CharacterModel.Instance.GetPlayerChrIDList();
							chrIDList.Remove(cachedChrID);
							int dropIndex = mChrItemList.FindItem(overUIItem.transform);
							chrIDList.Insert(dropIndex, cachedChrID);
							UpdateChrList();
						}
					});
				}
				// ChrID is set on every rebuild because a row's character shifts when the order
				// changes.
				uichritem.ChrID = characterid;

				Character chr = CharacterModel.Instance.GetChrByID(characterid);
				holder["NameText"].TextMeshProUGUI.text = chr.GetGroupOrName();
				WorkData workData = SchoolModel.Instance.GetWorkData(chr.ID);
				TextMeshProUGUI dispatchText = holder["DispatchText"].TextMeshProUGUI;
				dispatchText.text = CharacterModel.Instance.GetDispatchingNameByChrID(chr.ID);
				holder["ProgressSlider"].Slider.value = workData.Progress;
				ChrUIIndexMap[characterid] = index;

				// A row whose tooltip is showing reopens it, so the tooltip follows the row's new
				// character.
				if (uichritem.IsShowing)
				{
					uichritem.ShowPanel();
				}

				index++;
			}
			mChrItemList.TrimItem(index);
		}
	}

	/// <summary>
	/// Returns the existing row at this index, or creates one when the index is past the current
	/// count.
	/// </summary>
	private TransformContainer GetChrItem(int index)
	{
		if (mChrItemList.Count > index)
		{
			return mContainer[mChrItemList.GetItem(index)];
		}
		else
		{
			return mContainer[mChrItemList.InstantiateItem()];
		}
	}

	private void ClickOnChrUIItem(int id)
	{
		var chr = CharacterModel.Instance.GetChrByID(id);
		if (chr != null)
		{
			UIManager.Instance.OpenUnique(PanelEnum.CharacterDetailWithList, CharacterModel.Instance.mUserData.PlayerChrIDList, chr.ID, UIAccess.Normal);
		}
	}

	private void RightClickOnChrUIItem(int id)
	{
		// Opens the dispatch building if there is one, otherwise the schedule building. -1 means
		// no building. Characters that aren't dispatched do nothing.
		var work = SchoolModel.Instance.GetWorkData(id);
		if (work != null && work.Dispatch != DispatchType.None)
		{
			if (work.DispatchBuildingID != -1)
			{
				BuildingModel.Instance.OpenBuildingUI(work.DispatchBuildingID);
				UIManager.Instance.CloseUnique(PanelEnum.CharacterDetailWithList);
			}
			else if (work.ScheduleBuildingID != -1)
			{
				BuildingModel.Instance.OpenBuildingUI(work.ScheduleBuildingID);
				UIManager.Instance.CloseUnique(PanelEnum.CharacterDetailWithList);
			}
		}
	}

    private void UpdateName(int chrID)
	{
		int index;
		// An ID that was never placed in a row is skipped, and a null row means no row exists at
		// the stored index.
		if (ChrUIIndexMap.TryGetValue(chrID, out index))
		{
			Transform tran = mChrItemList.GetItem(index);
			if (tran != null)
			{
				Character chr = CharacterModel.Instance.GetChrByID(chrID);
				mContainer[tran]["NameText"].TextMeshProUGUI.text = chr.GetGroupOrName();
			}
		}
	}

	private void UpdateDispatchText(int chrID)
	{
		int index;
		if (ChrUIIndexMap.TryGetValue(chrID, out index))
		{
			Transform tran = mChrItemList.GetItem(index);
			if (tran != null)
			{
				TextMeshProUGUI dispatchText = mContainer[tran]["DispatchText"].TextMeshProUGUI;
				dispatchText.text = CharacterModel.Instance.GetDispatchingNameByChrID(chrID);
			}
		}
	}

	private void UpdateProgress(int chrID, float progress)
	{
		int index;
		if (ChrUIIndexMap.TryGetValue(chrID, out index))
		{
			Transform tran = mChrItemList.GetItem(index);
			if (tran != null)
			{
				mContainer[tran]["ProgressSlider"].Slider.value = progress;
			}
		}
	}

	/// <summary>
	/// Adding or removing one character shifts the index of every later row, so the whole list is
	/// rebuilt.
	/// </summary>
	private void AddChrItem(int chrID)
	{
		UpdateChrList();
	}

	public void RemoveChrItem(int chrID)
	{
		UpdateChrList();
	}

	private class UIs
	{
		public const string NameText = "NameText";
		public const string DispatchText = "DispatchText";
	}
}
