/*
 * Bounty board panel. UpdateBountyList rebuilds one row per bounty whose target entity, map and
 * region all resolve, sorted by ascending level. Each row's trace toggle writes IsTrace and
 * broadcasts an add or remove to the trace log. The all-trace button turns on only unchecked
 * toggles. Hide strips toggle listeners before unchecking, so closing never changes IsTrace or
 * broadcasts.
 */
using System.Text;
using UnityEngine;
using Custom;
using TMPro;
using UnityEngine.Events;
using UnityEngine.UI;

public class PanelBountyBoard : PanelBase
{
	/// <summary>
	/// Child path names looked up in mContainer.
	/// </summary>
	private static class UIs
	{
		public const string BountyItemList = "BountyItemList";
		
		public const string Title = "Title";
		public const string TypeText = "TypeText";
		public const string NameText = "NameText";
		public const string LevelText = "LevelText";
		public const string DescText = "DescText";
		public const string DateText = "DateText";
	}

	private ItemList mBountyItemList;

	#region 实现

	public override void Init(params object[] args)
	{
		//获取UI
		mBountyItemList = mContainer[UIs.BountyItemList].ItemList;
		mBountyItemList.Init();
		//赋值事件
		mContainer["CloseBtn"].SetButtonOnClick(OnCloseBtn);
		mContainer["AllTraceBtn"].SetButtonOnClick(OnAllTraceBtn);
	}

	public override void Show(params object[] args)
	{
		UpdateBountyList();
	}

	public override void Refresh(params object[] args)
	{

	}

	public override void Hide()
	{
		for (int i = 0; i < mBountyItemList.Count; i++)
		{
			Transform item = mBountyItemList.GetItem(i);
			TransformContainer container = mContainer[item];
			CustomToggle toggle = container["TraceToggle"].CustomToggle;
			// Listeners are removed first, so resetting isOn below does not clear IsTrace or
			// broadcast a removal.
			toggle.onValueChanged.RemoveAllListeners();
			toggle.isOn = false;
		}
	}

	public override void UnInit()
	{

	}

	#endregion

	public void UpdateBountyList()
	{
		mBountyItemList.Clear();
		using (ListPool<BountyData>.Block(out var bountyDataList))
		{
			foreach (var pair in BountyModel.Instance.mUserData.BountyDataMap)
			{
				var bountyData = pair.Value;
				MapEntityData targetEntityData = MapEntityModel.Instance.GetEntityData(bountyData.TargetEntityID);
				// Bounties missing a target entity, map or region are skipped, so the second loop
				// uses these lookups without null checks.
				if (targetEntityData == null) continue;
				MapInfo targetMapInfo = MapModel.Instance.GetMapInfo(targetEntityData.LocationID);
				RegionInfo targetRegionInfo =
					MapModel.Instance.GetRegionInfo(targetEntityData.LocationID, targetEntityData.RegionID);
				if (targetMapInfo == null || targetRegionInfo == null) continue;
				bountyDataList.Add(bountyData);
			}
			// Sorted by ascending level; List.Sort is unstable, so bounties of equal level have no
			// fixed order.
			bountyDataList.Sort((item1, item2) =>
			{
				return item1.Level.CompareTo(item2.Level);
			});
			foreach (var bountyData in bountyDataList)
			{
				Transform item = mBountyItemList.InstantiateItem();
				TransformContainer container = mContainer[item];
				BountyInfo bountyInfo = BountyModel.Instance.GetBountyInfo(bountyData.InfoID);
				MapEntityData targetEntityData = MapEntityModel.Instance.GetEntityData(bountyData.TargetEntityID);
				MapInfo targetMapInfo = MapModel.Instance.GetMapInfo(targetEntityData.LocationID);
				RegionInfo targetRegionInfo =
					MapModel.Instance.GetRegionInfo(targetEntityData.LocationID, targetEntityData.RegionID);
				container["NameText"].TextMeshProUGUI.text = bountyData.TargetName;
				container["LevelText"].TextMeshProUGUI.text = BountyModel.Instance.GetLevelText(bountyData.Level);
				StringBuilder stringBuilder = Util.GetStringBuilder();
				// The reward row is Level minus MinLevel, so MinLevel 2 and Level 4 pick
				// Rewards[2]. Its money text fills the first format slot, then the MAP and REGION
				// placeholders get the names.
				stringBuilder.AppendFormat(bountyInfo.GetDesc(),
					ItemModel.Instance.GetMoneyText(bountyInfo.Rewards[bountyData.Level - bountyInfo.MinLevel].Money));
				stringBuilder.ReplaceParam("MAP", targetMapInfo.GetName());//<MAP>
				stringBuilder.ReplaceParam("REGION", targetRegionInfo.GetName());//<REGION>
				string desc = stringBuilder.ToString();
				container["DescText"].TextMeshProUGUI.text = desc;
				Util.RecycleStringBuiler(stringBuilder);
				container["DateText"].TextMeshProUGUI.text = TimeModel.Instance.GetShortChineseDate(bountyData.StartTime);
				// The stored trace state is set before this row's handler is registered.
				container["TraceToggle"].CustomToggle.isOn = bountyData.IsTrace;
				container["TraceToggle"].SetCustomToggleOnValueChanged((isOn) =>
				{
					bountyData.IsTrace = isOn;
					if (isOn)
					{
						EventDispatcher.Broadcast<PanelTraceLog.UpdateType, BountyData>("TraceLog.UpdateBountyTrace", PanelTraceLog.UpdateType.Add, bountyData);
					}
					else
					{
						EventDispatcher.Broadcast<PanelTraceLog.UpdateType, BountyData>("TraceLog.UpdateBountyTrace", PanelTraceLog.UpdateType.Remove, bountyData);
					}
				});
			}
		}
	}

	private void OnAllTraceBtn()
	{
		for (int i = 0; i < mBountyItemList.Count; i++)
		{
			Transform item = mBountyItemList.GetItem(i);
			TransformContainer container = mContainer[item];
			if (!container["TraceToggle"].CustomToggle.isOn)
			{
				// The toggle is set silently, then its handler is invoked by hand, so each newly
				// checked row fires its handler once; rows already checked are left alone.
				container["TraceToggle"].CustomToggle.SetIsOnWithoutNotify(true);
				container["TraceToggle"].CustomToggle.onValueChanged.Invoke(true);
			}
		}
	}

	private void OnCloseBtn()
	{
		UIManager.Instance.Close(this);
	}
}
