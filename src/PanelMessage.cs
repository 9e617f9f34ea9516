/*
 * Shows a title and message body taken from args[0] and args[1]. Non-string arguments become null
 * through as. Confirm does the same as closing.
 */
using UnityEngine;
using UnityEngine.UI;
using TMPro;
using UnityEngine.Events;

public class PanelMessage : PanelBase
{
    public TextMeshProUGUI Title;
    public TextMeshProUGUI Content;

    public override void Init(params object[] args)
    {
        mContainer["CloseBtn"].SetButtonOnClick(OnCancel);
    }

    public override void Show(params object[] args)
    {
        Title.text = args[0] as string;
        Content.text = args[1] as string;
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

    public override void OnConfirm()
    {
        OnCancel();
    }
}
