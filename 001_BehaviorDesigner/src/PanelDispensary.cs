using UnityEngine;

/// <summary>
/// Dispensary window, a production room like the tailor, handwork and workshop rooms: a tab root
/// with four tabs plus the production, facility and history sub-panels.
/// </summary>
public class PanelDispensary : PanelBase
{
	private PanelProduce mPanelProduce;
	private PanelDecoration mPanelDecoration;
	private PanelBuildingRecord mBuildingRecord;
	private string[] ContentRootNames = new string[] { "介绍", "制作", "设施", "记录" };
	private string[] ContentRootTransNames = new string[] { "SummaryRoot", "MainRoot", "PanelDecoration", "PanelBuildingRecord" };

	public override void Init(params object[] args)
	{
		mPanelProduce = mContainer["PanelProduce"].GetComponent<PanelProduce>();
		mPanelProduce.Init(this);
		mPanelDecoration = mContainer["PanelDecoration"].GetComponent<PanelDecoration>();
		mPanelDecoration.Init(this);
		mBuildingRecord = mContainer["PanelBuildingRecord"].GetComponent<PanelBuildingRecord>();
		mBuildingRecord.Init(this);
	}

	public override void UnInit()
	{
		mPanelProduce.UnInit();
		mPanelDecoration.UnInit();
		mBuildingRecord.UnInit();
	}

	public override void Show(params object[] args)
	{
		int buildingSiteID = (int)args[0];
		PanelBuildingRoot panelBuildingRoot = mContainer["PanelBuildingRoot"].GetComponent<PanelBuildingRoot>();
		panelBuildingRoot.Init(this, buildingSiteID, ContentRootNames, ContentRootTransNames);
		mPanelProduce.Show(args);
		mPanelDecoration.Show(args);
		// The record panel receives only the site ID.
		mBuildingRecord.Show(buildingSiteID);
	}

	public override void Refresh(params object[] args)
	{
	}

	public override void Hide()
	{
		mBuildingRecord.Hide();
		mPanelDecoration.Hide();
		mPanelProduce.Hide();
		mContainer["PanelBuildingRoot"].GetComponent<PanelBuildingRoot>().UnInit();
	}
}
