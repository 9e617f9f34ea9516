/*
 * Fills a tooltip with one special move's name, description and cooldown, looked up through the
 * martial-skill model by the ID passed to Show. Name and description go to assigned text fields,
 * while the cooldown area is reached through the panel's container. Init, Refresh, Hide and UnInit
 * do nothing, so each Show rewrites every field.
 */
using TMPro;
using UnityEngine;

public class PanelMartialSpecialTooltip : PanelBase
{
    public TextMeshProUGUI NameText;
    public TextMeshProUGUI DescText;
    public TextMeshProUGUI CooldownText;
    
    public override void Init(params object[] args)
    {

    }
    
    /// <summary>
    /// args[0] must be a boxed int move ID. An unknown ID blanks the texts and hides the cooldown.
    /// </summary>
    public override void Show(params object[] args)
    {
        // The unboxing cast throws if args is empty or args[0] holds any other type, even a boxed
        // long or short.
        int id = (int) args[0];
        if (!SingletonMonoBehaviour<MartialSkillModel>.Instance.TryGetMartialSpecial(id, out MartialSpecial ms))
        {
            NameText.text = string.Empty;
            DescText.text = string.Empty;
            mContainer["CDRoot"].Active = false;
        }
        else
        {
            NameText.text = ms.Name;
            DescText.text = ms.GetDesc();
            
            int CD = ms.GetCooldown();
            // Same three-way cooldown display as the special-move list rows.
            if (CD > 0)
            {
                mContainer["CDRoot"].Active = true;
                // TextMeshPro's SetText places CD into the localized format's placeholder.
                mContainer["Cooldown"].TextMeshProUGUI.SetText(Singleton<LocalizationManager>.Instance.GetText(ConstText.MoveCDText), CD);
            }
            else if (CD == 0)
            {
                mContainer["CDRoot"].Active = true;
                mContainer["Cooldown"].TextMeshProUGUI.text = Singleton<LocalizationManager>.Instance.GetText("883");
            }
            else
            {
                mContainer["CDRoot"].Active = false;
            }
        }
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
}
