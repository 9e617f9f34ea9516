/*
 * Draws a technology tree as a grid of buttons, one per research, placed by each research's X and
 * Y, with connector lines to its prerequisites. A side panel describes the selected research and
 * shows its costs and a start button. Show selects the model's default tech, builds the tree and
 * subscribes so that "Tech.UpdateAllResearch" rebuilds it; Hide unsubscribes. mCurResearchID is
 * the shared selection: clicking a node changes it and refreshes the side panel. The start button
 * starts or resumes that research, closes the panel and broadcasts "MainHall.UpdateCurResearch".
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Rendering;
using UnityEngine.UI;
using DG.Tweening;
using TMPro;

public class PanelTechTree : PanelBase
{
    /// <summary>
    /// Child element names; the lookups below use the same strings written out as literals.
    /// </summary>
    private static class UIs
    {
        public const string ResearchItemList = "ResearchItemList";
        public const string LockedBG = "LockedBG";
        public const string CompletedBG = "CompletedBG";
        public const string DevelopingBG = "DevelopingBG";
        public const string LineItemList = "LineItemList";
        public const string CloseBtn = "CloseBtn";
        public const string ResearchNameText = "ResearchNameText";
        public const string ProgressImage = "ProgressImage";

        public const string CurResearchInfoRoot = "CurResearchInfoRoot";
        public const string CurResearchNameText = "CurResearchNameText";
        public const string CurResearchDescText = "CurResearchDescText";
        public const string AddDescText = "AddDescText";
        public const string CostRoot = "CostRoot";
        public const string CostItemList = "CostItemList";
        public const string StartBtn = "StartBtn";
    }

    /// <summary>
    /// Scrollable content area whose width is set from the largest research X after each rebuild.
    /// </summary>
    public RectTransform m_ContentRect;

    private ItemList mResearchItemList;
    /// <summary>
    /// Lines leading into a completed research go to EnableLineList; all other lines go to
    /// DisableLineList.
    /// </summary>
    public ItemList EnableLineList;
    public ItemList DisableLineList;
    public ItemList mCostItemList;
    /// <summary>
    /// Maps research id to its node container; it is rebuilt from scratch on every
    /// UpdateResearchList.
    /// </summary>
    private Dictionary<string, TransformContainer> mResearchUIMap = new Dictionary<string, TransformContainer>();

    /// <summary>
    /// Layout in pixels: OffsetX is the left margin, and GridX and GridY are the column and row
    /// spacing.
    /// </summary>
    private const int OffsetX = 50;
    private const int GridX = 150;
    private const int GridY = 90;

    private string mCurResearchID;

    public override void Init(params object[] args)
    {
        mResearchItemList = mContainer["ResearchItemList"].ItemList;
        mResearchItemList.Init(null);
        EnableLineList.Init(null);
        DisableLineList.Init(null);
        mCostItemList.Init(null);

        mContainer["CloseBtn"].SetButtonOnClick(OnCloseBtnClick);
        mContainer["StartBtn"].SetButtonOnClick(OnStartBtnClick);
    }


    public override void Show(params object[] args)
    {
        // Each Show resets the selection to the model's default tech, whatever was selected the
        // last time.
        mCurResearchID = SingletonMonoBehaviour<TechnologyModel>.Instance.mGameData.DefaultSelectedTech;

        UpdateResearchList();
        UpdateCurResearchInfo();
        // Added on every Show and removed in Hide, so the two must stay paired or the tree would
        // rebuild several times per event.
        EventDispatcher.AddListener("Tech.UpdateAllResearch", UpdateResearchList);
    }
    public override void Refresh(params object[] args)
    {
    }
    public override void Hide()
    {
        EventDispatcher.RemoveListener("Tech.UpdateAllResearch", UpdateResearchList);
    }
    public override void UnInit()
    {

    }

    private void OnCloseBtnClick()
    {
        SingletonMonoBehaviour<UIManager>.Instance.Close(this);
    }

    public void UpdateResearchList()
    {
        mResearchItemList.Clear(true);
        mResearchUIMap.Clear();
        EnableLineList.Clear();
        DisableLineList.Clear();

        var allTechInfo = SingletonMonoBehaviour<TechnologyModel>.Instance.GetAllResearchInfoMap();

        int maxX = 0;

        foreach(var kv in allTechInfo)
        {
            var researchID = kv.Key;
            var researchInfo = kv.Value;
            var trans = mResearchItemList.InstantiateItem();
            var container = mContainer[trans];
            mResearchUIMap[researchID] = container;
            container["ResearchNameText"].TextMeshProUGUI.text = researchInfo.GetName();
            // Node center is X*150+125 and Y*90-45; for example, X=2, Y=-3 gives (425, -315).
            container.rectTransform.anchoredPosition = new Vector2(
                researchInfo.X * GridX + 75 + OffsetX
                , researchInfo.Y * GridY - 45
                );

            // 刷新科技树状态
            var researchData = SingletonMonoBehaviour<TechnologyModel>.Instance.GetResearchDataById(researchID);

            // 记录最大X
            if (researchInfo.X > maxX)
            {
                // The largest X seen sets the content width after the loop; because it starts at
                // 0, negative columns never shrink it.
                maxX = researchInfo.X;
            }

            switch (researchData.status)
            {
                case ResearchStatus.Locked:
                    container.TabGroup.Switch("LockedBG");
                    break;
                case ResearchStatus.Unlocked:
                    container.TabGroup.Switch();
                    break;
                case ResearchStatus.OnDeveloping:
                    container.TabGroup.Switch("DevelopingBG");
                    // 设置进度条
                    var progress = researchData.Progress * 1.0f / researchInfo.TotalProgress;
                    container["ProgressImage"].Image.fillAmount = progress;
                    break;
                case ResearchStatus.Completed:
                    container.TabGroup.Switch("CompletedBG");
                    break;
            }

            // 设置线
            for (int i = 0; i < researchInfo.PreconditionList.Count; i++)
            {
                // Each prerequisite gets its own line. Its style follows this research's status,
                // not the parent's.
                var parentID = researchInfo.PreconditionList[i];
                var parentInfo = SingletonMonoBehaviour<TechnologyModel>.Instance.GetResearchInfoById(parentID);
                var parentDatab = SingletonMonoBehaviour<TechnologyModel>.Instance.GetResearchDataById(parentID);

                ItemList lineItemList;

                if (researchData.status == ResearchStatus.Completed)
                {
                    lineItemList = EnableLineList;
                }
                else
                {
                    lineItemList = DisableLineList;
                }

                if (parentInfo.X == researchInfo.X)
                {
                    // 正上方的
                    var line = lineItemList.InstantiateItem() as RectTransform;
                    // The y equals the average of the two node centers, so the vertical line sits
                    // midway between them. Its height is the center distance minus 60, which is
                    // positive only when the parent's Y is larger. Child Y=-3 and parent Y=-1 give
                    // y=-225 and height 120.
                    line.anchoredPosition = new Vector3(
                        container.rectTransform.anchoredPosition.x
                        , (researchInfo.Y + parentInfo.Y - 1) * GridY * 0.5f
                        );
                    line.sizeDelta = new Vector2(2, (parentInfo.Y - researchInfo.Y) * GridY - 60);

                }
                else
                {
                    // 左边的科技
                    var line = lineItemList.InstantiateItem() as RectTransform;
                    // Horizontal segment on the parent's row, centered between the two columns and
                    // |X difference|*150 wide; child X=2 and parent X=0 at parent Y=-1 give x=275,
                    // y=-135 and width 300.
                    line.anchoredPosition = new Vector3(
                        (researchInfo.X + parentInfo.X + 1) * GridX * 0.5f + OffsetX
                        , parentInfo.Y * GridY - 45
                        );
                    line.sizeDelta = new Vector2((int)(Mathf.Abs(researchInfo.X - parentInfo.X) * GridX), 2);

                    line = lineItemList.InstantiateItem() as RectTransform;

                    // 下面的线要补15px
                    line.anchoredPosition = new Vector3(
                        container.rectTransform.anchoredPosition.x
                        , (researchInfo.Y + parentInfo.Y - 1) * GridY * 0.5f + 15
                        );
                    line.sizeDelta = new Vector2(2, (parentInfo.Y - researchInfo.Y) * GridY - 30);
                }
            }

            // The foreach variable is fresh on each iteration, so each button's lambda keeps its
            // own researchID.
            container.SetButtonOnClick(() => {
                // 研发ID
                mCurResearchID = researchID;
                UpdateCurResearchInfo();
            });
        }

        // Width is one column beyond the largest X plus the margin; maxX=4 gives 4*150+150+50 =
        // 800.
        m_ContentRect.SetSizeWithCurrentAnchors(RectTransform.Axis.Horizontal, maxX * GridX + GridX + OffsetX);

        // Refreshes the side panel too, since a rebuild after a status change can change its
        // button and costs.
        UpdateCurResearchInfo();
    }

    private void UpdateCurResearchInfo()
    {
        // 刷新右边当前研发信息
        var info = SingletonMonoBehaviour<TechnologyModel>.Instance.GetResearchInfoById(mCurResearchID);
        // An id with no research info, such as an empty default, hides the whole side panel
        // instead of showing stale text.
        if (info != null)
        {
            mContainer["CurResearchInfoRoot"].Active = true;

            mContainer["CurResearchNameText"].TextMeshProUGUI.text = info.GetName();
            mContainer["CurResearchDescText"].TextMeshProUGUI.text = info.GetDesc();
            var detailInfo = SingletonMonoBehaviour<TechnologyModel>.Instance.GetDetailInfo(info);
            mContainer["AddDescText"].TextMeshProUGUI.text = detailInfo;

            var researchData = SingletonMonoBehaviour<TechnologyModel>.Instance.GetResearchDataById(mCurResearchID);
            // 设置研究按钮显隐
            if(researchData.status == ResearchStatus.Unlocked || researchData.status == ResearchStatus.OnDeveloping)
            {
                mContainer["StartBtn"].Active = true;
            }
            else
            {
                mContainer["StartBtn"].Active = false;
            }

            // 设置研发消耗
            if (researchData.status == ResearchStatus.Unlocked || researchData.status == ResearchStatus.Locked)
            {
                mContainer["CostRoot"].Active = true;
                mCostItemList.Clear(true);

                if(info.Cost > 0)
                {
                    var ic = mContainer[mCostItemList.InstantiateItem()];
                    if (info.Cost <= SingletonMonoBehaviour<ItemModel>.Instance.GetMoney())
                    {
                        ic.TextMeshProUGUI.text = SingletonMonoBehaviour<ItemModel>.Instance.GetMoneyText(info.Cost);
                    }
                    else
                    {
                        ic.TextMeshProUGUI.text = Singleton<LocalizationManager>.Instance.Format(
                            "<color=#ff0000>{0}</color>"
                        , SingletonMonoBehaviour<ItemModel>.Instance.GetMoneyText(info.Cost));
                    }
                }
                if (info.RequiredPrestige > 0)
                {
                    var ic = mContainer[mCostItemList.InstantiateItem()];
                    if (info.RequiredPrestige <= SingletonMonoBehaviour<SchoolModel>.Instance.GetPrestige())
                    {
                        ic.TextMeshProUGUI.text = Singleton<LocalizationManager>.Instance.Format(
                            "声望≥{0}"
                        , info.RequiredPrestige.ToString());
                    }
                    else
                    {
                        ic.TextMeshProUGUI.text = Singleton<LocalizationManager>.Instance.Format(
                            "<color=#ff0000>声望≥{0}</color>"
                        , info.RequiredPrestige.ToString());
                    }
                }
                if (info.RequireSchoolLevel > 0)
                {
                    var ic = mContainer[mCostItemList.InstantiateItem()];
                    if (info.RequireSchoolLevel <= SingletonMonoBehaviour<SchoolModel>.Instance.GetSchoolLevel())
                    {
                        ic.TextMeshProUGUI.text = Singleton<LocalizationManager>.Instance.Format(
                            "门派规模≥{0}"
                        , info.RequireSchoolLevel.ToString());
                    }
                    else
                    {
                        ic.TextMeshProUGUI.text = Singleton<LocalizationManager>.Instance.Format(
                            "<color=#ff0000>门派规模≥{0}</color>"
                        , info.RequireSchoolLevel.ToString());
                    }
                }

                // Item costs are checked against the Vault inventory. Above 999 owned, "*"
                // replaces the count; below the needed amount, the count is red; otherwise it is
                // plain.
                foreach(var kv in info.CostMap)
                {
                    SingletonMonoBehaviour<ItemModel>.Instance.TryGetItemInfo(kv.Key, out var itemInfo);
                    var own = SingletonMonoBehaviour<ItemModel>.Instance.Inventory[InventoryType.Vault].GetItemAmount(kv.Key);
                    var ic = mContainer[mCostItemList.InstantiateItem()];
                    if (own > 999)
                    {
                        ic.TextMeshProUGUI.text = Singleton<LocalizationManager>.Instance.Format(
                            "{0} */{1}"
                        , itemInfo?.GetText("Name")
                        , kv.Value.ToString());
                    }
                    else if (own < kv.Value)
                    {
                        ic.TextMeshProUGUI.text = Singleton<LocalizationManager>.Instance.Format(
                            "{0} <color=#ff0000>{1}</color>/{2}"
                        , itemInfo?.GetText("Name")
                        , own.ToString()
                        , kv.Value.ToString());
                    }
                    else
                    {
                        ic.TextMeshProUGUI.text = Singleton<LocalizationManager>.Instance.Format(
                            "{0} {1}/{2}"
                        , itemInfo?.GetText("Name")
                        , own.ToString()
                        , kv.Value.ToString());
                    }
                }

                // If there is no money, prestige, level or item requirement, one row reading "无"
                // is added so the cost area is never empty.
                if(mCostItemList.Count == 0)
                {
                    var ic = mContainer[mCostItemList.InstantiateItem()];
                    ic.TextMeshProUGUI.text = "无";
                }
            }
            else
            {
                mContainer["CostRoot"].Active = false;
            }
        }
        else
        {
            mContainer["CurResearchInfoRoot"].Active = false;
        }

    }

    /// <summary>
    /// Does nothing when the selected research has no data. An Unlocked research starts only if
    /// CanResearch passes; otherwise the click has no effect. An OnDeveloping research is made
    /// current again without restarting. Both successful paths close the panel and then broadcast
    /// so the main hall shows the new current research.
    /// </summary>
    private void OnStartBtnClick()
    {
        var researchData = SingletonMonoBehaviour<TechnologyModel>.Instance.GetResearchDataById(mCurResearchID);
        if (researchData == null)
        {
            return;
        }

        if (researchData.status == ResearchStatus.Unlocked)
        {
            if (SingletonMonoBehaviour<TechnologyModel>.Instance.CanResearch(mCurResearchID))
            {
                SingletonMonoBehaviour<TechnologyModel>.Instance.StartResearch(mCurResearchID);
                SingletonMonoBehaviour<TechnologyModel>.Instance.SetCurResearch(mCurResearchID);

                SingletonMonoBehaviour<UIManager>.Instance.Close(this);
                EventDispatcher.Broadcast("MainHall.UpdateCurResearch");
            }
        }
        else if(researchData.status == ResearchStatus.OnDeveloping)
        {
            SingletonMonoBehaviour<TechnologyModel>.Instance.SetCurResearch(mCurResearchID);
            SingletonMonoBehaviour<UIManager>.Instance.Close(this);
            EventDispatcher.Broadcast("MainHall.UpdateCurResearch");
        }
    }
}
