/*
 * Shows a true-or-false choice and hands the result to a callback supplied by whoever opens the
 * panel. Show reads the start value, both labels and the callback from its arguments, then sets
 * the toggles and labels. OK or OnConfirm reads the true toggle, invokes the callback if one is
 * set, and closes. The close button closes without calling it, and Hide drops the callback.
 */
using System;
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.Events;

public class PanelEditorBoolean : PanelBase 
{
    public Toggle TrueToggle;
    public Toggle FalseToggle;
    public ToggleGroup mToggleGroup;

    private Action<bool> mCallback;
    private bool mValue;
    
    #region 系统函数

    //在此写初始化代码
    public override void Init(params object[] args)
    {
        mContainer["OKBtn"].SetButtonOnClick(OnOKBtnClick);
        mContainer["CloseBtn"].SetButtonOnClick(OnCloseBtnClick);
    }

    //在此写释放数据内存的代码
    public override void UnInit()
    {
    }

    public void OnOKBtnClick()
    {
        if(mCallback != null)
        {
            mValue = TrueToggle.isOn;
            mCallback(mValue);
        }

        UIManager.Instance.Close(this);
    }

    public void OnCloseBtnClick()
    {
        UIManager.Instance.Close(this);
    }

    //在此写显示逻辑
    public override void Show(params object[] args)
    {
        // The arguments must be, in order, a bool, two strings and an Action<bool>; a missing or
        // mistyped element throws here.
        mValue = (bool)args[0];
        string TrueText = (string)args[1];
        string FalseText = (string)args[2];
        mCallback = (Action<bool>)args[3];

		// Switch-off is allowed while both toggles are written, so the group cannot force the old
		// choice back on. It is then disabled so that one choice always stays selected.
		mToggleGroup.allowSwitchOff = true;
		TrueToggle.isOn = mValue;
		FalseToggle.isOn = !mValue;
		mToggleGroup.allowSwitchOff = false;

        if(TrueText != null)
        {
            mContainer["TrueText"].Text.text = TrueText;
        }
        else
        {
            mContainer["TrueText"].Text.text = "是";
        }

        if(FalseText != null)
        {
            mContainer["FalseText"].Text.text = FalseText;
        }
        else
        {
            mContainer["FalseText"].Text.text = "不是";
        }
    }

    //在此写刷新逻辑
    public override void Refresh(params object[] args) { }

    //在此写隐藏逻辑
    public override void Hide()
    {
        mCallback = null;
    }

    public override void OnConfirm()
    {
        OnOKBtnClick();
    }

    #endregion
}
