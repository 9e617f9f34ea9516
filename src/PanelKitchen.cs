/*
 * Kitchen building panel that owns three sub-panels (produce, decoration and building record) plus
 * a tabbed PanelBuildingRoot. The sub-panels are initialized once in Init. Each Show reads the
 * building ID from args[0], sets up the tab root and shows every sub-panel. Hide hides the
 * sub-panels and uninitializes the root.
 */
using UnityEngine;
using UnityEngine.UI;
using TMPro;

 public class PanelKitchen : PanelBase
 {
    /// <summary>
    /// Parallel to ContentRootTransNames: the tab label at each index selects the transform name at
    /// the same index.
    /// </summary>
    string[] ContentRootNames = new string[] { "介绍", "烹饪", "设施" ,"记录"};
    string[] ContentRootTransNames = new string[] { "SummaryRoot", "ChefRoot", "PanelDecoration","PanelBuildingRecord"};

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

    public override void Show(params object[] args)
    {
        int id = (int)args[0];

        PanelBuildingRoot buildRoot = mContainer["PanelBuildingRoot"].GetComponent<PanelBuildingRoot>();
        buildRoot.Init(this, id, ContentRootNames, ContentRootTransNames);

        mPanelProduce.Show(args);
        mPanelDecoration.Show(args);
        mBuildingRecord.Show(id);
    }

    public override void Refresh(params object[] args)
    {
    }

    public override void Hide()
    {
        mBuildingRecord.Hide();
        mPanelDecoration.Hide();
        mPanelProduce.Hide();
        // The root is initialized in every Show, so it is uninitialized here to pair with that
        // call.
        mContainer["PanelBuildingRoot"].GetComponent<PanelBuildingRoot>().UnInit();
    }
}
