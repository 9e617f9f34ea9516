/*
 * Shows a text tooltip whose width follows its content. Show and Refresh both accept either a
 * string or a Func<string> in args[0] and then resize the layout.
 */
using UnityEngine;
using UnityEngine.UI;
using System;
using DG.Tweening;
using TMPro;
using UnityEngine.EventSystems;


public class PanelToolTip : PanelBase
{

    public TextMeshProUGUI DescText;
    public LayoutElement mLayoutElement;
    public override void Init(params object[] args)
    {

    }

    public override void Show(params object[] args)
    {
        // args[0] must exist; any value other than a string or Func<string> leaves the previous
        // text in place.
        if (args[0] is string text1)
        {
            DescText.text = text1;
        }
        else if (args[0] is Func<string> func)
        {
            DescText.text = func();
        }

        // Width follows the text but is held between 10 and 440. For example, a preferred width of
        // 600 becomes 440, and the text wraps onto more lines.
        mLayoutElement.preferredWidth = Mathf.Clamp(DescText.preferredWidth, 10f, 440f);
        // Forces the layout to rebuild now, so the new size applies in this frame.
        LayoutRebuilder.ForceRebuildLayoutImmediate(mContainer["Root"].rectTransform);
    }

    public override void Refresh(params object[] args)
    {
        
        if (args[0] is string text1)
        {
            DescText.text = text1;
        }
        else if (args[0] is Func<string> func)
        {
            DescText.text = func();
        }
        
        mLayoutElement.preferredWidth = Mathf.Clamp(DescText.preferredWidth, 10f, 440f);
        LayoutRebuilder.ForceRebuildLayoutImmediate(mContainer["Root"].rectTransform);
    }

    public override void Hide()
    {

    }

    public override void UnInit()
    {

    }


}
