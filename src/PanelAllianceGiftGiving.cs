/*
 * A dialog for giving an alliance some of the item it asks for, taken from the vault. Show takes
 * the alliance data and a completion callback, and ShowContent limits the slider to the smaller of
 * the vault stock and the amount still asked for. On confirm, the panel first works out the
 * relation gain and shows it in a prompt. The gain is halved when prestige is below 500 and halved
 * again when the relation is negative. Only when the player accepts that prompt does OnConfirm
 * take the items, lower the demand, apply the gain, run the callback and close the panel.
 */
using UnityEngine;
using TMPro;
using UnityEngine.UI;
using System.Text;
using Custom;

public class PanelAllianceGiftGiving : PanelBase
{
    private AllianceData mAllianceData;

    public Slider mSlider;
    public TextMeshProUGUI DemandText;
    public TextMeshProUGUI StockText;
    public TextMeshProUGUI ValueText;

    private System.Action mCallback;

    public override void Init(params object[] args)
    {
        // The Add and Minus buttons only move the slider, and the slider keeps its value inside
        // its range, so the value changed handler is the one place that updates the text and
        // buttons.
        mContainer["ConfirmBtn"].SetButtonOnClick(OnConfirmBtn);
        mContainer["CancelBtn"].SetButtonOnClick(OnCancel);
        mContainer["AddBtn"].SetButtonOnClick(() => { mSlider.value += 1; });
        mContainer["MinusBtn"].SetButtonOnClick(() => { mSlider.value -= 1; });
        mSlider.onValueChanged.AddListener(OnSliderValueChanged);
    }

    public override void Show(params object[] args)
    {
        // Expects args[0] to be the AllianceData and args[1] an Action that runs after a gift has
        // been made.
        mAllianceData = args[0] as AllianceData;
        mCallback = args[1] as System.Action;
        ShowContent();
    }

    public override void Refresh(params object[] args)
    {

    }

    public override void Hide()
    {

    }

    public override void UnInit()
    {

    }

    //展示物品需要的个数，以及个数-数量的值

    private void ShowContent()
    {
        AllianceInfo allianceInfo = AllianceModel.Instance.GetAllianceInfo(mAllianceData.ID);
        // Stock counts only the demanded item in the vault inventory, and it bounds the slider
        // below.
        int StockAmount = ItemModel.Instance.Inventory[InventoryType.Vault].GetItemAmount(mAllianceData.DemandItemInfoID, true);
        if (ItemModel.Instance.TryGetItemInfo(mAllianceData.DemandItemInfoID, out ItemInfo demandItemInfo))
        {
            string itemNameString = demandItemInfo.GetFullName(mAllianceData.DemandItemAmount);
            DemandText.SetText(Singleton<LocalizationManager>.Instance.Format(Singleton<LocalizationManager>.Instance.GetText(ConstText.AllianceDemandText), allianceInfo.GetName() , itemNameString));
            StockText.SetText("{0}", StockAmount);
        }
        else
        {
            DemandText.SetText(string.Empty);
            StockText.SetText(string.Empty);
        }
        // With a stock of 7 and a demand of 10 the slider goes up to 7, so the player cannot give
        // more than they hold or more than is asked for.
        mSlider.maxValue = Mathf.Min(StockAmount, mAllianceData.DemandItemAmount);
        // The value is set without notification, so the handler is called directly on the next
        // line to refresh the value text and the button states.
        mSlider.SetValueWithoutNotify(1);
        OnSliderValueChanged(1);
    }

    private void OnSliderValueChanged(float value)
    {
        ValueText.SetText("{0}", value);
        // Each button is hidden once the slider reaches that end of its range.
        mContainer["AddBtn"].Active = value < mSlider.maxValue;
        mContainer["MinusBtn"].Active = value > mSlider.minValue;
    }

    private void OnConfirmBtn()
    {
        int Amount = (int)mSlider.value; //赠予的物品数量
        // This is the base gain before the halving rules below; the same final value is both shown
        // in the prompt and applied when the gift is confirmed.
        int increaseValue = AllianceModel.Instance.GetPresentBonus(mAllianceData.DemandItemInfoID, Amount);
        AllianceInfo allianceInfo = AllianceModel.Instance.GetAllianceInfo(mAllianceData.ID);
        SchoolModel.Instance.TryGetAllianceRelation(allianceInfo.ID, out AllianceRelationForSchool relation);
        int relationValue = relation.RelationValue;
        AllianceRelationInfo relationInfo = AllianceModel.Instance.GetRelationInfo(relationValue);
        string relationStr = Singleton<LocalizationManager>.Instance.GetText(relationInfo.NameID);
        
        StringBuilder sb = Util.GetStringBuilder();
        string tip500 = null, tip0 = null;
        float multiFactor = 1;
        if (SchoolModel.Instance.GetPrestige() < 500)
        {
            multiFactor *= 0.5f;
            tip500 = Singleton<LocalizationManager>.Instance.GetText("602");
        }
        if (relation.GetActualValue() < 0)
        {
            multiFactor *= 0.5f;
            tip0 = Singleton<LocalizationManager>.Instance.GetText(ConstText.EnemyGiftTips);
        }
        // The factors multiply: a base gain of 15 with both penalties becomes 15 * 0.25 = 3.75,
        // which rounds up to 4.
        increaseValue = Mathf.CeilToInt(increaseValue * multiFactor);
        // The relation after the gift is only used for the preview text; it is clamped to the two
        // ends of FriendinessInterval.
        int after = Mathf.Clamp(relationValue + increaseValue, AllianceModel.Instance.mGameData.FriendinessInterval[0], AllianceModel.Instance.mGameData.FriendinessInterval[1]);
        relationInfo = AllianceModel.Instance.GetRelationInfo(after);
        var afterRelationStr = Singleton<LocalizationManager>.Instance.GetText(relationInfo.NameID);
        sb.AppendFormat(Singleton<LocalizationManager>.Instance.GetText(ConstText.ConfirmToAllianeGift), allianceInfo.GetName(), relationStr , relationValue, afterRelationStr, after);
        sb.Append("<line-height=150%>\n</line-height>");
        if (tip500 != null)
        {
            sb.AppendLine(tip500);
        }
        if (tip0 != null)
        {
            sb.AppendLine(tip0);
        }
        System.Action<bool> callback = (bool confirm) =>
        {
            if (confirm)
            {
                // The gain worked out for the prompt is captured here, while OnConfirm reads the
                // slider again for the number of items to take.
                OnConfirm(increaseValue);
            }
        };
        UIManager.Instance.OpenUnique(PanelEnum.Prompt,
                new PromptData() { Content = sb.ToString(),
                                    Callback = callback,
                                    Buttons = PromptButton.Ok | PromptButton.Cancel });
        // The prompt already holds the string made from the builder, so the builder can go back to
        // the pool right away.
        Util.RecycleStringBuiler(sb);
    }

    private void OnConfirm(int increaseValue)
    {
        int Amount = (int)mSlider.value;
        ItemModel.Instance.Inventory.ConsumeItemByInfoID(InventoryType.Vault, mAllianceData.DemandItemInfoID, Amount, true, MsgShowType.None);
        // The outstanding demand goes down by the amount given, so the next ShowContent caps the
        // slider at what is still asked for.
        mAllianceData.DemandItemAmount -= Amount;
        AllianceInfo allianceInfo = AllianceModel.Instance.GetAllianceInfo(mAllianceData.ID);
        SchoolModel.Instance.ChangeAllianceRelationValue(mAllianceData.ID, increaseValue, ValueAlterMode.Increase, MsgShowType.Record, true);
        mCallback();
        UIManager.Instance.Close(this);
    }

    public override void OnConfirm()
    {
        // The panel-level confirm goes through the same prompt instead of giving the items
        // directly.
        OnConfirmBtn();
    }
}
