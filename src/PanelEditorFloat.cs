/*
 * Edits one float in a modal panel: Show fills and focuses the input field, and OK (or OnConfirm)
 * parses it and passes the result to the callback before closing.
 */
using System;
using UnityEngine.Events;

public class PanelEditorFloat : PanelBase
{
    private Action<float> mCallback;
    
    private float mValue;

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
            // TryParse writes 0 to mValue when parsing fails, so text like "abc" hands 0 to the
            // callback.
            float.TryParse(mContainer["ValueInputField"].InputField.text, out mValue);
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
        // args[0] must be a boxed float; a boxed double or int makes the unboxing cast throw.
        mValue = (float)args[0];
        mCallback = (Action<float>)args[1];
        mContainer["ValueInputField"].InputField.text = mValue.ToString();
        // Focuses the field on open, so the user can type at once and confirm.
        mContainer["ValueInputField"].InputField.ActivateInputField();
    }
    
    public override void Refresh(params object[] args)
    {
    }

    public override void Hide()
    {
        mCallback = null;
    }

    public override void OnConfirm()
    {
        OnOKBtnClick();
    }
}
