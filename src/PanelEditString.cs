using TMPro;
using UnityEngine.UI;

/// <summary>
/// Player-facing text input (names, notes, archive comments): shows a title and the current text,
/// limits the length, and hands the text to the caller on confirm.
/// </summary>
public class PanelEditString : PanelBase
{
    public TextMeshProUGUI Title;
    public TMP_InputField InputField;
    public Button OKBtn;
    public Button CloseBtn;

    private EditStringArgs Args;

    public override void Init(params object[] args)
    {
        OKBtn.onClick.AddListener(OnConfirm);
        CloseBtn.onClick.AddListener(OnCancel);
        InputField.onEndEdit.AddListener((string value) =>
        {
            if (InputField.wasCanceled)
            {
                // Escape inside the field cancels editing; this flag keeps the same key press from
                // also closing the panel.
                GameTempValue.CanCancel = false;
            }
        });
    }

    /// <summary>
    /// Expects args: an EditStringArgs.
    /// </summary>
    public override void Show(params object[] args)
    {
        Args = args[0] as EditStringArgs;
        Title.text = Args.Title;
        InputField.lineType = Args.LineType;
        InputField.SetTextWithoutNotify(Args.Value ?? string.Empty);
        InputField.ActivateInputField();
    }

    public override void Refresh(params object[] args)
    {
    }

    public override void Hide()
    {
        Args = null;
    }

    public override void UnInit()
    {
    }

    public override void OnConfirm()
    {
        var callback = Args?.Callback;
        string value = InputField.text;
        // Text past the limit is cut off, so a name never grows longer than the caller allows.
        if (Args != null && Args.MaxLength > 0 && value.Length > Args.MaxLength)
        {
            value = value.Substring(0, Args.MaxLength);
        }
        SingletonMonoBehaviour<UIManager>.Instance.Close(this);
        callback?.Invoke(value);
    }

    public override void OnCancel()
    {
        SingletonMonoBehaviour<UIManager>.Instance.Close(this);
    }
}
