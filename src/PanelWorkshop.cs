/*
 * A workshop panel that drives three child panels taken from mContainer (production, decoration
 * and building record) plus a PanelBuildingRoot. Init fetches and initializes the children once.
 * Show expects args[0] to be a boxed int base ID, which goes to the root and the record panel,
 * while production and decoration get all args. Hide hides the children and uninitializes the
 * root.
 */
using System;
using UnityEngine;
using Random = UnityEngine.Random;
using TMPro;
using UnityEngine.UI;

public class PanelWorkshop : PanelBase
{
    private PanelProduce mPanelProduce;
    private PanelDecoration mPanelDecoration;
    private PanelBuildingRecord mBuildingRecord;
    /// <summary>
    /// ContentRootNames and ContentRootTransNames are parallel arrays: the label at index i pairs
    /// with the transform name at index i, so both must keep the same order and length.
    /// </summary>
    private string[] ContentRootNames = new string[] {
            "介绍",
            "制作",
            "设施",
            "记录"
        };
    private string[] ContentRootTransNames = new string[] {
            "SummaryRoot",
            "MainRoot",
            "PanelDecoration",
            "PanelBuildingRecord"
        };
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
        mBuildingRecord.UnInit();
        mPanelProduce.UnInit();
        mPanelDecoration.UnInit();
    }

    public override void Show(params object[] args)
    {
        int baseID = (int)args[0];

        var deployRoot = mContainer["PanelBuildingRoot"].GetComponent<PanelBuildingRoot>();

        deployRoot.Init(this, baseID, ContentRootNames, ContentRootTransNames);
        mPanelProduce.Show(args);
        mPanelDecoration.Show(args);
        mBuildingRecord.Show(baseID);
    }

    public override void Refresh(params object[] args)
    {
    }

    public override void Hide()
    {
        mBuildingRecord.Hide();
        mPanelProduce.Hide();
        mPanelDecoration.Hide();
        var deployRoot = mContainer["PanelBuildingRoot"].GetComponent<PanelBuildingRoot>();
        deployRoot.UnInit();
    }
}
