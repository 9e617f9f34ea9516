using TMPro;
using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// Hover card of a disciple row: name and title, health, weapon and description, and a hint for
/// the click actions the row offers (click for details, Ctrl + click for the work place).
/// </summary>
public class PanelDiscipleToolTip : PanelBase
{
    public TextMeshProUGUI NameText;
    public TextMeshProUGUI HealthText;
    public TextMeshProUGUI WeaponText;
    public TextMeshProUGUI DescText;
    public TextMeshProUGUI ClickHintText;
    public TextMeshProUGUI RightClickHintText;

    public override void Init(params object[] args)
    {
    }

    /// <summary>
    /// Expects args: the Character, whether a click action is set, whether a Ctrl + click action is
    /// set.
    /// </summary>
    public override void Show(params object[] args)
    {
        Refresh(args);
    }

    public override void Refresh(params object[] args)
    {
        var chr = args[0] as Character;
        bool canClick = args.Length > 1 && (bool)args[1];
        bool canRightClick = args.Length > 2 && (bool)args[2];
        if (chr == null)
        {
            return;
        }

        string title = chr.GetTitle();
        NameText.text = title.Length > 0
            ? Singleton<LocalizationManager>.Instance.Format("{0} {1}", title, chr.GetName())
            : chr.GetName();
        HealthText.text = chr.GetHealthDesc();
        WeaponText.text = chr.GetWeaponName();
        DescText.text = chr.GetDesc();

        ClickHintText.gameObject.SetActive(canClick);
        RightClickHintText.gameObject.SetActive(canRightClick);
    }

    public override void Hide()
    {
    }

    public override void UnInit()
    {
    }
}
