/*
 * Dialog for entering an integer within a range. Before opening it, callers fill the shared UIArgs
 * obtained from GetArgs. Show reads the title, start value and optional content. Every edit clamps
 * Value into [MinValue, MaxValue] and updates the Max and Min buttons, and confirming passes Value
 * to Callback and closes. Hide resets only Content and Callback, so callers set every field again
 * before each opening.
 */
using UnityEngine.UI;
using UnityEngine;
using UnityEngine.Events;

/// <summary>
/// 输入数值界面
/// </summary>
public class PanelInputAmount : PanelBase
{
    public TMPro.TMP_InputField InputField;
    public TMPro.TextMeshProUGUI TitleText;
    public TMPro.TextMeshProUGUI ContentText;

    /// <summary>
    /// The last clamped input. OnConfirm passes it to Callback.
    /// </summary>
    private int Value;

    public class UIArgs
    {
        public int MinValue;
        public int MaxValue;
        public int CurValue;
        public string Title;
        public string Content;
        public System.Action<int> Callback;

        public void Reset()
        {
            Content = null;
            Callback = null;
        }
    }

    /// <summary>
    /// A single instance shared by every opening. GetArgs creates it on first use.
    /// </summary>
    private static UIArgs Args;

    public static UIArgs GetArgs()
    {
        if (Args == null)
        {
            Args = new UIArgs();
            Args.Reset();
        }
        return Args;
    }

    public override void Init(params object[] args)
    {
        mContainer["ConfirmBtn"].SetButtonOnClick(OnConfirm);
        mContainer["CancelBtn"].SetButtonOnClick(OnCancel);
        mContainer["MaxBtn"].SetButtonOnClick(delegate ()
        {
            InputField.text = Args.MaxValue.ToString();
        });
        mContainer["MinBtn"].SetButtonOnClick(delegate()
        {
            InputField.text = Args.MinValue.ToString();
        });
        InputField.onValueChanged.AddListener(OnInputValueChanged);
        // Both the live edit and the end of editing run the same clamping, so the final text is
        // corrected even when the live edit left it alone.
        InputField.onEndEdit.AddListener(OnInputValueChanged);
    }

    public override void Show(params object[] args)
    {
        TitleText.text = Args.Title;
        // Setting the text fires onValueChanged, so Value and both button states are already set
        // when the dialog appears.
        InputField.text = Args.CurValue.ToString();
        if (!string.IsNullOrEmpty(Args.Content))
        {
            ContentText.text = Args.Content;
            mContainer["TextRoot"].Active = true;
        }else
        {
            mContainer["TextRoot"].Active = false;
        }
        
    }

    public override void Refresh(params object[] args)
    {
    }

    public override void Hide()
    {
        Args.Reset();
    }

    public override void UnInit()
    {
    }
    
    private void OnInputValueChanged(string value)
    {
        // Unparsable, empty or too small input counts as MinValue, so Value is always within
        // [MinValue, MaxValue]; the text snaps to MinValue once editing ends.
        if (!int.TryParse(value, out Value))
        {
            Value = Args.MinValue;
            if (!InputField.isFocused) InputField.SetTextWithoutNotify(Value.ToString());
        }else if (Value < Args.MinValue)
        {
            Value = Args.MinValue;
            if (!InputField.isFocused) InputField.SetTextWithoutNotify(Value.ToString());
        }else if (Value > Args.MaxValue)
        {
            // Values above the maximum snap back at once, even mid-typing: with a maximum of 50,
            // typing 75 leaves 50 in the field.
            Value = Args.MaxValue;
            InputField.SetTextWithoutNotify(Value.ToString());
        }

        // The Max button is disabled once Value reaches MaxValue, and the Min button once it
        // reaches MinValue.
        mContainer["MaxBtn"].Button.interactable = (Value < Args.MaxValue);
        mContainer["MinBtn"].Button.interactable = (Value > Args.MinValue);
    }

    public override void OnConfirm()
    {
        // Callback receives the clamped Value before the dialog closes.
        Args.Callback(Value);
        SingletonMonoBehaviour<UIManager>.Instance.Close(this);
    }
}
