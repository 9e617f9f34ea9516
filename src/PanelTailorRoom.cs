/*
 * Builds a composite building panel for a building site out of three child panels (produce,
 * decoration, building record) and a PanelBuildingRoot tab switcher. Init and UnInit pass the
 * panel's own lifecycle on to the three children. Show expects args[0] to be the int building site
 * id. It rebuilds the tab root, gives the full args to the produce and decoration panels, and
 * gives only the id to the record panel. Hide hides the children in reverse order and then
 * un-initializes the tab root that Show set up.
 */
using UnityEngine;
using UnityEngine.Rendering;
using UnityEngine.UI;
using DG.Tweening;
using TMPro;

public class PanelTailorRoom : PanelBase
{
    private PanelProduce mPanelProduce;
    private PanelDecoration mPanelDecoration;
    private PanelBuildingRecord mBuildingRecord;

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

    /// <summary>
    /// Tab labels, paired by index with ContentRootTransNames, so both arrays must keep the same
    /// length and order.
    /// </summary>
    private string[] ContentRootNames = new string[]
    {
        "介绍", "制作", "设施", "记录"
    };
    
    //界面切换组件的各按钮显示的实际物体的名字
    private string[] ContentRootTransNames = new string[]
    {
        "SummaryRoot", "MainRoot", "PanelDecoration", "PanelBuildingRecord"
    };
    
    public override void Show(params object[] args)
    {
        int buildingSiteID = (int)args[0];

        var panelBuildingRoot = mContainer["PanelBuildingRoot"].GetComponent<PanelBuildingRoot>();
        // The tab root is initialized on every Show and un-initialized in Hide, so its tabs are
        // rebuilt for each building site shown.
        panelBuildingRoot.Init(this, buildingSiteID, ContentRootNames, ContentRootTransNames);
        
        mPanelProduce.Show(args);
        mPanelDecoration.Show(args);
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
