/*
 * Confirmation dialog that only proceeds when the user types a given keyword. Show takes the
 * message, the keyword and a callback, and clears the input. Confirming with matching text runs
 * the callback and closes the dialog.
 */
using UnityEngine;
using UnityEngine.Events;

/// <summary>
/// 二级确认界面
/// </summary>
public class PanelInputConfirm : PanelBase
{
    public TMPro.TextMeshProUGUI ContentText;
    public TMPro.TMP_InputField InputField;

    private string KeyWord;
    private System.Action Callback;

    public override void Init(params object[] args)
    {
        mContainer["ConfirmBtn"].SetButtonOnClick(OnConfirm);
        mContainer["CancelBtn"].SetButtonOnClick(OnCancel);
    }

    public override void Show(params object[] args)
    {
        ContentText.text = args[0] as string;
        KeyWord = args[1] as string;
        Callback = args[2] as System.Action;
        InputField.text = string.Empty;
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
        // The typed text must equal the keyword exactly, case included. An empty keyword can never
        // be confirmed, and on a mismatch the dialog stays open.
        if (InputField.text.Length > 0 && InputField.text == KeyWord)
        {
            Callback?.Invoke();
            SingletonMonoBehaviour<UIManager>.Instance.Close(this);
        }
    }
}
