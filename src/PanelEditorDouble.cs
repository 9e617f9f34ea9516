/*
 * Edits one double in a modal panel: Show puts the start value and callback in place, OK reads the
 * field back and hands it to the callback, and Hide drops the callback.
 */
using System;
using UnityEngine.Events;

public class PanelEditorDouble : PanelBase
{
    private Action<double> mCallback;
    
    private double mValue;

    public override void Init(params object[] args)
    {
        mContainer["OKBtn"].SetButtonOnClick(OnOKBtnClick);
        mContainer["CloseBtn"].SetButtonOnClick(OnCloseBtnClick);
    }

    public override void UnInit()
    {
    }

    public void OnOKBtnClick()
    {
        if (mCallback != null)
        {
            // The field is parsed only when a callback is set, so closing a panel with no callback
            // never reads the text; double.Parse throws if the text is not a number.
            mValue = double.Parse(mContainer["ValueInputField"].InputField.text);
            mCallback(mValue);
        }
        SingletonMonoBehaviour<UIManager>.Instance.Close(this);
    }

    public void OnCloseBtnClick()
    {
        SingletonMonoBehaviour<UIManager>.Instance.Close(this);
    }
    
    public override void Show(params object[] args)
    {
        // The unboxing casts require args[0] to be a boxed double and args[1] an Action<double>; a
        // boxed float or int at args[0] makes the cast throw.
        mValue = (double)args[0];
        mCallback = (Action<double>)args[1];
        mContainer["ValueInputField"].InputField.text = mValue.ToString();
    }
    
    public override void Refresh(params object[] args)
    {
    }

    public override void Hide()
    {
        mCallback = null;
    }
}
