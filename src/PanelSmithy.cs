/*
 * Smithy building panel: Init binds four buttons that each open another panel through
 * UIManager.OpenUnique, Show sets up the shared PanelBuildingRoot with the smithy's ID and the
 * paired tab names, and Hide releases that root again. The mixed forge button works only when a
 * technology flag is set, and while it is locked a warning names the research that unlocks it.
 */
using UnityEngine;
using UnityEngine.UI;
using TMPro;

public class PanelSmithy : PanelBase
{
    /// <summary>
    /// Display names for the building root; entry i pairs with entry i of ContentRootTransNames, so
    /// both arrays must keep the same length and order.
    /// </summary>
    private readonly string[] ContentRootNames = new string[] { "信息", "锻造" };
    private readonly string[] ContentRootTransNames = new string[] { "SummaryRoot", "SmithyRoot" };

    public override void Init(params object[] args)
    {
        mContainer["SocketBtn"].SetButtonOnClick(OnSocketBtn);
        mContainer["ForgeBtn"].SetButtonOnClick(OnForgeBtn);
        mContainer["RepairBtn"].SetButtonOnClick(OnRepairBtn);
        mContainer["MixedForgeBtn"].SetButtonOnClick(OnMixedForgeBtn);
    }
    public override void UnInit()
    {
    }
    public override void Show(params object[] args)
    {
        // Show initializes the root on every opening and Hide un-initializes it, so the two calls
        // must stay paired.
        var rootComp = mContainer["PanelBuildingRoot"].GetComponent<PanelBuildingRoot>();
        rootComp.Init(this, SingletonMonoBehaviour<SmithyModel>.Instance.SmithyData.ID, ContentRootNames, ContentRootTransNames);
        bool isAvailable = SingletonMonoBehaviour<TechnologyModel>.Instance.GetFlag("special_forge");
        mContainer["MixedForgeBtn"].Button.interactable = isAvailable;
        mContainer["specialforge_warning"].Active = !isAvailable;
        if (!isAvailable)
        {
            var info = SingletonMonoBehaviour<TechnologyModel>.Instance.GetResearchInfoById("research_high_smithy");
            mContainer["specialforge_warning"].TextMeshProUGUI.text = Singleton<LocalizationManager>.Instance.FormatTextID("2011", info.GetName());
        }
    }
    public override void Refresh(params object[] args)
    {
    }
    public override void Hide()
    {
        var rootComp = mContainer["PanelBuildingRoot"].GetComponent<PanelBuildingRoot>();
        rootComp.UnInit();
    }

    private void OnForgeBtn()
    {
        UIManager.Instance.OpenUnique(PanelEnum.Forge);
    }

    private void OnRepairBtn()
    {
        UIManager.Instance.OpenUnique(PanelEnum.RepairEquip, PanelRepairEquip.RepairType.Smithy);
    }

    private void OnSocketBtn()
    {
        UIManager.Instance.OpenUnique(PanelEnum.Enchase);
    }

    private void OnMixedForgeBtn()
    {
        UIManager.Instance.OpenUnique(PanelEnum.MixedForge);
    }
}
