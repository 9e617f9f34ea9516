/*
 * Busy panel that shows args[0] as its message, or a fixed default when no argument is given; a
 * non-string argument sets the text to null.
 */
using UnityEngine;
using UnityEngine.UI;
using TMPro;

public class PanelBusy : PanelBase
{
    public override void Init( params object[] args )
    {

    }

    public override void Show( params object[] args )
    {
        if(args.Length>0)
            mContainer["Text"].TextMeshProUGUI.text = args[0] as string;
        else
            mContainer["Text"].TextMeshProUGUI.text = "请稍后……";
    }

    public override void Refresh( params object[] args )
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
