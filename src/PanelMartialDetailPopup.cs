/*
 * Displays a martial skill's details in a popup closed by CloseBtn. Show resolves args[0] from
 * either a MartialSkillData (by ID) or a MartialSkillInfo, and takes an optional Character as
 * args[1]. It passes -1 as the character ID when args[1] is not a Character.
 */
using UnityEngine.EventSystems;
using UnityEngine.UI;

public class PanelMartialDetailPopup : PanelBase
{
    public MartialDetailUI MartialDetailUI;
    public override void Init(params object[] args)
    {
        MartialDetailUI.Init(mContainer["InfoRoot"]);
        mContainer["CloseBtn"].SetButtonOnClick(OnCancel);
    }

    public override void Show(params object[] args)
    {
        MartialSkillInfo info;
        if (args[0] is MartialSkillData data)
        {
            info = SingletonMonoBehaviour<MartialSkillModel>.Instance.GetSkillInfoByID(data.ID);
        }
        else
        {
            info = (args[0] as MartialSkillInfo);
        }
        Character character = args[1] as Character;

        if (character != null)
        {
            MartialDetailUI.ShowInfo(character.ID, info);
        }
        else
        {
            MartialDetailUI.ShowInfo(-1, info);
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
