/*
 * Displays the details of one Poison passed to Show: its progress, poisoner, status and treatment
 * effect, plus fields from the poison effect definition looked up by EffectID. Every field is
 * written once in ShowInfo, and Refresh does nothing, so the panel must be shown again to reflect
 * a changed poison.
 */
using TMPro;
using UnityEngine;

public class PanelPoisonDetail : PanelBase
{
    public TextMeshProUGUI NameText;
    public TextMeshProUGUI ProgressText;
    public TextMeshProUGUI DeadlyText;
    public TextMeshProUGUI TriggerTypeText;
    public TextMeshProUGUI PoisonerText;
    public TextMeshProUGUI EffectText;
    public TextMeshProUGUI StatusText;
    public TextMeshProUGUI TreatEffectText;
    private Poison mPoison;
    public override void Init(params object[] args)
    {
    }
    public override void Show(params object[] args)
    {
        // args[0] is expected to be the Poison to display.
        mPoison = args[0] as Poison;
        ShowInfo();
    }
    public override void Refresh(params object[] args)
    {
    }
    public override void Hide()
    {
        mPoison = null;
    }
    public override void UnInit()
    {
    }
    private void ShowInfo()
    {
        // Progress is divided by 1000 before display, so a stored 45000 appears as 45%.
        ProgressText.SetText("{0}%", mPoison.Progress / 1000f);
        var poisoner = SingletonMonoBehaviour<CharacterModel>.Instance.GetChrByID(mPoison.PoisonerID);
        // A poisoner ID that resolves to no character shows the localized unknown text.
        if (poisoner != null)
        {
            PoisonerText.SetText(poisoner.GetName());
        }
        else
        {
            PoisonerText.SetText(Singleton<LocalizationManager>.Instance.GetText(ConstText.Unknown));
        }
        StatusText.SetText(mPoison.GetStatusText());
        TreatEffectText.SetText("{0}%", mPoison.TreatEffect);
        var effect = SingletonMonoBehaviour<PoisonModel>.Instance.GetPoisonEffect(mPoison.EffectID);
        if (effect != null)
        {
            NameText.SetText(effect.GetText("Name"));
            if (effect.Deadly)
            {
                DeadlyText.SetText(Singleton<LocalizationManager>.Instance.GetText(ConstText.Yes));
                DeadlyText.color = Color.red;
            }
            else
            {
                DeadlyText.SetText(Singleton<LocalizationManager>.Instance.GetText(ConstText.No));
                DeadlyText.color = Color.white;
            }
            TriggerTypeText.SetText(SingletonMonoBehaviour<PoisonModel>.Instance.GetTriggerTypeText((int)effect.TriggerType));
            // An effect of type None describes itself through EffectProperty. Other types use a
            // per-type format string filled with EffectValue, or blank text when no such string
            // exists.
            if (effect.Type == PoisonEffectType.None)
            {
                EffectText.SetText(effect.EffectProperty.GetDetail(mPoison.EffectValue));
            }
            else
            {
                var effectTypeText = SingletonMonoBehaviour<PoisonModel>.Instance.GetEffectTypeText((int)effect.Type);
                if (effectTypeText != null)
                {
                    EffectText.SetText(effectTypeText, mPoison.EffectValue);
                }
                else
                {
                    EffectText.SetText(string.Empty);
                }
            }
        }
        else
        {
            // Without an effect definition, the name falls back to a fixed literal and the fields
            // taken from the effect are blanked. Progress, poisoner, status and treatment were
            // already set above.
            NameText.SetText("未知毒性");
            DeadlyText.SetText(string.Empty);
            TriggerTypeText.SetText(string.Empty);
            EffectText.SetText(string.Empty);
        }
    }
}
