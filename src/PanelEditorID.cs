/*
 * Edits one string plus an on/off toggle and returns both through a callback. Show takes the text,
 * a flag that both enables and presets the toggle, and the callback; OnConfirm passes the current
 * text and toggle state, then closes.
 */
using System;
using TMPro;
using UnityEngine.UI;

public class PanelEditorID : PanelBase
{
    public TMP_InputField mInputField;
    public UnityEngine.UI.Toggle mToggle;
    Action<string, bool> Callback;
    public override void Init(params object[] args)
    {
        mContainer["CloseBtn"].SetButtonOnClick(OnCancel);
        mContainer["OKBtn"].SetButtonOnClick(OnConfirm);
        mInputField.onEndEdit.AddListener(content =>
        {
            if (mInputField.wasCanceled)
            {
                GameTempValue.CanCancel = false;
            }
        });
    }

    public override void Show(params object[] args)
    {
        mInputField.SetTextWithoutNotify(args[0] as string);
        // args[1] must be a boxed bool, or the cast throws.
        bool editable = (bool)args[1];
        Callback = args[2] as Action<string, bool>;
        mToggle.interactable = editable;
        mToggle.isOn = editable;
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
        Callback(mInputField.text, mToggle.isOn);
        UIManager.Instance.Close(this);
    }
}
