/*
 * Shows a building panel with a single content tab. Show passes the building value from args[0]
 * and the tab name arrays to PanelBuildingRoot, and Hide releases that root.
 */
using UnityEngine;

public class PanelGarden : PanelBase
{
	/// <summary>
	/// Pairs by index with ContentRootTransNames: tab label, then the transform name for that tab.
	/// </summary>
	private string[] ContentRootNames = new string[] { "介绍" };
	private string[] ContentRootTransNames = new string[] { "SummaryRoot" };

	public override void Init(params object[] args)
	{
	}

	public override void Show(params object[] args)
	{
		int arg0 = (int)args[0];
		PanelBuildingRoot panelBuildingRoot = mContainer["PanelBuildingRoot"].GetComponent<PanelBuildingRoot>();
		panelBuildingRoot.Init(this, arg0, ContentRootNames, ContentRootTransNames);
	}

	public override void Refresh(params object[] args)
	{
	}

	public override void Hide()
	{
		mContainer["PanelBuildingRoot"].GetComponent<PanelBuildingRoot>().UnInit();
	}

	public override void UnInit()
	{
	}
}
