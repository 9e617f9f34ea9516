/*
 * Shows a saving notice: if Show gets exactly one argument, it is cast to a string for the Content
 * text; otherwise a fixed default message is shown. The other lifecycle hooks and OnCancel do
 * nothing.
 */
using TMPro;
using UnityEngine;
using UnityEngine.UI;

public class PanelAutoSave : PanelBase
{
    public TextMeshProUGUI Content;

    public override void Init(params object[] args)
    {
    }


    public override void Show(params object[] args)
    {
        if (args.Length == 1)
        {
            Content.text = args[0] as string;
        }
        else
        {
            Content.text = "存档中，请勿关闭游戏";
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
    public override void OnCancel()
    {
    }
}
