/*
 * Prompt shown when intruders arrive. Show takes the message, a list of intruder ids and a
 * callback. Battle calls the callback with true and Escape with false, and both close the prompt.
 * Detail opens a read-only character view over the list. OnCancel is empty, so the prompt is
 * answered only through its buttons.
 */
using System.Collections.Generic;
using UnityEngine.Events;

public class PanelInvade : PanelBase
{
    private List<int> IntruderList;

    private System.Action<bool> Callback;

    public override void Init(params object[] args)
    {
        mContainer["BattleBtn"].SetButtonOnClick(OnConfirmBtn);
        mContainer["EscapeBtn"].SetButtonOnClick(OnCancelBtn);
        mContainer["DetailBtn"].SetButtonOnClick(OnDetailBtn);
    }

    public override void Show(params object[] args)
    {
        mContainer["Content"].TextMeshProUGUI.text = args[0] as string;
        IntruderList = args[1] as List<int>;
        Callback = args[2] as System.Action<bool>;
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

    private void OnConfirmBtn()
    {
        Callback(true);
        SingletonMonoBehaviour<UIManager>.Instance.Close(this);
    }
    
    private void OnCancelBtn()
    {
        Callback(false);
        SingletonMonoBehaviour<UIManager>.Instance.Close(this);
    }

    public override void OnCancel()
    {
    }

    private void OnDetailBtn()
    {
        // The detail view starts at the first id, so the list must not be empty.
        SingletonMonoBehaviour<UIManager>.Instance.OpenUnique(PanelEnum.CharacterDetailWithList,IntruderList, IntruderList[0], UIAccess.ReadOnly);
    }
}
