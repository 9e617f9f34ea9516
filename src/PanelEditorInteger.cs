/*
 * Integer entry dialog. Open fills the static Args and asks UIManager to show the panel, and Show
 * then fills the title, range and value from Args. Each edit clamps the value into [Min, Max], and
 * confirming passes Args.Value to the callback and closes the panel.
 */
using TMPro;
using UnityEngine;

public class PanelEditorInteger : PanelBase
{
    public class UIArgs
    {
        public int Value;
        public int Min;
        public int Max;
        public string Title;
        public System.Action<int> Callback;
    }
    /// <summary>
    /// Static and shared, so only one request is held at a time; a second Open replaces the values
    /// and the callback of the first.
    /// </summary>
    private static UIArgs Args;

    public TMP_InputField ValueInput;
    public TextMeshProUGUI Title;
    public TextMeshProUGUI Range;

    public static void Open(int value, int min, int max, string title, System.Action<int> callback)
    {
        if (Args == null)
        {
            Args = new UIArgs();
        }
        Args.Value = value;
        Args.Min = min;
        Args.Max = max;
        Args.Title = title;
        Args.Callback = callback;
        UIManager.Instance.OpenUnique(PanelEnum.EditorInteger);
    }

    public override void Init(params object[] args)
    {
        mContainer["ConfirmBtn"].SetButtonOnClick(OnConfirm);
        mContainer["CancelBtn"].SetButtonOnClick(OnCancel);
        ValueInput.onEndEdit.AddListener(OnEndEditValue);
    }

    public override void UnInit()
    {
    }

    public override void OnConfirm()
    {
        // Hide sets Callback to null, so this runs only while the panel is shown.
        Args.Callback(Args.Value);
        UIManager.Instance.Close(this);
    }

    public override void Show(params object[] args)
    {
        Title.text = string.IsNullOrEmpty(Args.Title) ? "整数" : Args.Title;
        Range.SetText("范围：[{0},{1}]", Args.Min, Args.Max);
        ValueInput.text = Args.Value.ToString();
        ValueInput.ActivateInputField();
    }

    public override void Refresh(params object[] args)
    {
    }

    public override void Hide()
    {
        Args.Callback = null;
    }

    private void OnEndEditValue(string value)
    {
        if (ValueInput.wasCanceled)
        {
            GameTempValue.CanCancel = false;
        }
        // Unreadable text gives 0, which is then clamped; for example, with Min 5 and Max 10,
        // "abc" becomes 5 and "15" becomes 10.
        int.TryParse(ValueInput.text, out Args.Value);
        Args.Value = Mathf.Clamp(Args.Value, Args.Min, Args.Max);
        ValueInput.text = Args.Value.ToString();
    }
}
