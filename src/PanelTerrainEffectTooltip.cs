/*
 * Shows one terrain effect as a tooltip. Show takes the template from args[0] and a live instance
 * from args[1], and ShowInfo fills the labels from both, formatting the description with the
 * instance. The owner, maximum trigger count and duration lines appear only when they apply; the
 * triggered count is always shown.
 */
using TMPro;

public class PanelTerrainEffectTooltip : PanelBase
{
    public TextMeshProUGUI NameText;
    public TextMeshProUGUI DescText;
    public TextMeshProUGUI OwnerText;
    public TextMeshProUGUI MaxTriggerCountText;
    public TextMeshProUGUI TriggeredCountText;
    public TextMeshProUGUI DurationText;
    
    private TerrainEffectTemplate EffectTemplate;
    private TerrainEffectInstance EffectInstance;
    
    public override void Init(params object[] args)
    {
    }

    public override void Show(params object[] args)
    {
        // Both arguments are needed, because ShowInfo reads the template and the instance.
        EffectTemplate = args[0] as TerrainEffectTemplate;
        EffectInstance = args[1] as TerrainEffectInstance;
        
        ShowInfo();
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

    private void ShowInfo()
    {
        NameText.text = EffectTemplate.GetName();
        DescText.text = EffectTemplate.GetFormatDesc(EffectInstance);

        // The owner line appears only when the owner ID resolves to an entity.
        BattleEntity owner = BattleManager.Instance.GetEntityByID(EffectInstance.OwnerID);
        if (owner != null)
        {
            OwnerText.gameObject.SetActive(true);
            OwnerText.text = Singleton<LocalizationManager>.Instance.FormatTextID("1907", owner.Chr.GetName());
        }
        else
        {
            OwnerText.gameObject.SetActive(false);
        }

        // Values of 0 or less hide the line, both here and for the duration below.
        if (EffectTemplate.MaxTriggerCount > 0)
        {
            MaxTriggerCountText.gameObject.SetActive(true);
            MaxTriggerCountText.SetText(Singleton<LocalizationManager>.Instance.GetText("1905"), EffectTemplate.MaxTriggerCount);
        }
        else
        {
            MaxTriggerCountText.gameObject.SetActive(false);
        }

        if (EffectInstance.Duration > 0)
        {
            DurationText.gameObject.SetActive(true);
            DurationText.SetText(Singleton<LocalizationManager>.Instance.GetText("1457"), EffectInstance.Duration);
        }
        else
        {
            DurationText.gameObject.SetActive(false);
        }
        
        TriggeredCountText.SetText(Singleton<LocalizationManager>.Instance.GetText("1906"), EffectInstance.TriggeredCount);
    }
}
