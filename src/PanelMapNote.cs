/*
 * Shows a text-entry popup beside a target UI element, prefilled with given text, and reports the
 * result through callbacks passed to Show. Confirm hands the edited text to the confirm callback
 * and cancel runs the optional cancel callback; both then close the panel through UIManager.
 */
using UnityEngine;
using UnityEngine.UI;
using TMPro;
using System;

public class PanelMapNote : PanelBase
{
    [SerializeField]
    private TMP_InputField m_Input;

    [SerializeField]
    private Button m_ConfirmBtn;
    [SerializeField]
    private Button m_CancelBtn;

    private Action<string> m_OnConfirm;
    private Action m_OnCancel;

    public override void Init(params object[] args)
    {
        m_Input.onEndEdit.AddListener(OnEndEditText);
        m_ConfirmBtn.onClick.AddListener(OnConfirm);
        m_CancelBtn.onClick.AddListener(OnCancel);
    }

    /// <summary>
    /// Expects args as target RectTransform, initial text, confirm callback, and an optional cancel
    /// callback at index 3.
    /// </summary>
    public override void Show(params object[] args)
    {
        RectTransform target = args[0] as RectTransform;
        m_Input.text = args[1] as string;
        m_OnConfirm = args[2] as Action<string>;
        if (args.Length > 3)
        {
            m_OnCancel = args[3] as Action;
        }

        m_Input.ActivateInputField();

        SetChildPositionRelativeToTarget(UIDirection.TopRight, UIDirection.TopLeft,
            target, 0, 5);
    }

    public override void Refresh(params object[] args)
    {

    }

    public override void Hide()
    {
        // Callbacks are dropped on hide, so a later Show without a cancel callback cannot run an
        // old one.
        m_OnConfirm = null;
        m_OnCancel = null;
    }

    public override void UnInit()
    {

    }

    private void OnEndEditText(string value)
    {
        // Runs only when editing ended by cancel, and then clears GameTempValue.CanCancel.
        if (m_Input.wasCanceled)
        {
            GameTempValue.CanCancel = false;
        }
    }

    public override void OnConfirm()
    {
        m_OnConfirm(m_Input.text);
        UIManager.Instance.Close(this);
    }

    public override void OnCancel()
    {
        if (m_OnCancel != null)
        {
            m_OnCancel();
        }
        UIManager.Instance.Close(this);
    }
}
