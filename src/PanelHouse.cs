/*
 * Shows and edits the owner of one house building. Show takes a building ID, looks up its house
 * data, sets up the shared building root and the decoration sub-panel, then draws the owner and
 * subscribes to the House.UpdateHouseInfo event. Hide undoes each of those steps. The two buttons
 * only ask HouseModel to change the owner, so the display changes when that event arrives for this
 * building.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

public class PanelHouse : PanelBase
{
	private static class Consts
	{
		public const string ModuleId = "House";
	}

	private static class UIElement
	{
		public const string PanelBuildingRoot = "PanelBuildingRoot";

		public const string SetOwnerBtn = "SetOwnerBtn";

		public const string CancelOwnerBtn = "CancelOwnerBtn";

		public const string OwnerNameText = "OwnerNameText";

		public const string OwnerRoot = "OwnerRoot";
	}

	/// <summary>
	/// Set from args[0] in Show. It filters incoming update events and is the key passed to
	/// SetHouseOwner.
	/// </summary>
	private int mBuildingID;

	private HouseData mHouseData;

	private List<int> mItemTypeList;

	private PanelDecoration mPanelDecoration;

	private string[] ContentRootNames = new string[2] { "介绍", "信息" };

	private string[] ContentRootTransNames = new string[2] { "SummaryRoot", "MainRoot" };

	public override void Init(params object[] args)
	{
		mPanelDecoration = mContainer["PanelDecoration"].GetComponent<PanelDecoration>();
		mPanelDecoration.Init(this);
		mContainer["SetOwnerBtn"].SetButtonOnClick(OnSetOwnerBtnClick);
		mContainer["CancelOwnerBtn"].SetButtonOnClick(OnCancelOwnerBtnClick);
	}

	public override void UnInit()
	{
		mPanelDecoration.UnInit();
	}

	public override void Show(params object[] args)
	{
		// Callers must pass the building ID as a boxed int in args[0]; any other type fails the
		// cast.
		mBuildingID = (int)args[0];
		mHouseData = SingletonMonoBehaviour<HouseModel>.Instance.GetHouseByBuildingID(mBuildingID);
		PanelBuildingRoot component = mContainer["PanelBuildingRoot"].GetComponent<PanelBuildingRoot>();
		component.Init(this, mBuildingID, ContentRootNames, ContentRootTransNames);
		mPanelDecoration.Show(args);
		// Rented from ListPool here and returned in Hide, so every Show must be matched by a Hide.
		mItemTypeList = ListPool<int>.Get();
		mItemTypeList.Add(7);
		UpdateHouseInfo();
		// Subscribed after the first draw and removed in Hide; OnUpdateHouseInfo ignores events
		// for other buildings.
		EventDispatcher.AddListener<int>("House.UpdateHouseInfo", OnUpdateHouseInfo);
	}

	public override void Refresh(params object[] args)
	{
	}

	public override void Hide()
	{
		mHouseData = null;
		ListPool<int>.Recycle(mItemTypeList);
		mPanelDecoration.Hide();
		mContainer["PanelBuildingRoot"].GetComponent<PanelBuildingRoot>().UnInit();
		EventDispatcher.RemoveListener<int>("House.UpdateHouseInfo", OnUpdateHouseInfo);
	}

	private void OnUpdateHouseInfo(int buildingID)
	{
		if (mBuildingID == buildingID)
		{
			UpdateHouseInfo();
		}
	}

	public void UpdateHouseInfo()
	{
		// With no house data for the building, the label and buttons keep whatever state they
		// already had.
		if (mHouseData != null)
		{
			Character chrByID = SingletonMonoBehaviour<CharacterModel>.Instance.GetChrByID(mHouseData.OwnerChrID);
			// Only one button is visible at a time: Cancel when an owner character is found, Set
			// when none is.
			if (chrByID != null)
			{
				string name = chrByID.GetName();
				mContainer["OwnerNameText"].TextMeshProUGUI.text = name;
				mContainer["SetOwnerBtn"].Active = false;
				mContainer["CancelOwnerBtn"].Active = true;
			}
			else
			{
				mContainer["OwnerNameText"].TextMeshProUGUI.text = "无";
				mContainer["SetOwnerBtn"].Active = true;
				mContainer["CancelOwnerBtn"].Active = false;
			}
		}
	}

	private void OnSetOwnerBtnClick()
	{
		Action<List<int>> callback = delegate(List<int> chrIDList)
		{
			// An empty selection leaves the owner unchanged; with MaxCount 1 only the first ID is
			// used.
			if (chrIDList.Count > 0)
			{
				int chrID = chrIDList[0];
				SingletonMonoBehaviour<HouseModel>.Instance.SetHouseOwner(mBuildingID, chrID);
			}
		};
		SelectCharacterArgs uniqueArgs = new SelectCharacterArgs
		{
			SortComparison = SingletonMonoBehaviour<CharacterModel>.Instance.ComparisonID,
			Callback = callback,
			CanCancel = true,
			MaxCount = 1,
			ChrIDList = SingletonMonoBehaviour<HouseModel>.Instance.GetHomelessChrList()
		};
		SingletonMonoBehaviour<UIManager>.Instance.OpenUnique(PanelEnum.SelectCharacter, uniqueArgs);
	}

	private void OnCancelOwnerBtnClick()
	{
		// Passes -1 as the owner ID; the labels change only when the House.UpdateHouseInfo event
		// comes back for this building.
		SingletonMonoBehaviour<HouseModel>.Instance.SetHouseOwner(mBuildingID, -1);
	}
}
