/*
 * Building panel with four tabs. Init creates the produce, decoration and record sub-panels once,
 * and UnInit tears them down. Show passes the building value to PanelBuildingRoot and shows the
 * sub-panels. Hide hides the sub-panels and releases the root.
 */
using UnityEngine;

public class PanelHandworkRoom : PanelBase
{
	private PanelProduce mPanelProduce;
	private PanelDecoration mPanelDecoration;
	private PanelBuildingRecord mBuildingRecord;
	/// <summary>
	/// The label array and the transform-name array pair by index, four entries each.
	/// </summary>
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
		int arg0 = (int)args[0];
		PanelBuildingRoot panelBuildingRoot = mContainer["PanelBuildingRoot"].GetComponent<PanelBuildingRoot>();
		panelBuildingRoot.Init(this, arg0, ContentRootNames, ContentRootTransNames);
		mPanelProduce.Show(args);
		mPanelDecoration.Show(args);
		// The record sub-panel gets only the building value; the other two sub-panels get the full
		// args.
		mBuildingRecord.Show(arg0);
	}

	public override void Refresh(params object[] args)
	{
	}

	public override void Hide()
	{
		mBuildingRecord.Hide();
		mPanelProduce.Hide();
		mPanelDecoration.Hide();
		mContainer["PanelBuildingRoot"].GetComponent<PanelBuildingRoot>().UnInit();
	}
}
