using System;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// 选择数量界面
/// Picks a whole number between MinValue and MaxValue with a slider, an input field and min/max
/// buttons. Callers fill the shared GetArgs() before opening. Confirm hands the value to Callback;
/// any other way of closing calls CancelCallback, so exactly one of the two runs per open.
/// </summary>
public class PanelEditAmount : PanelBase
{
    public TextMeshProUGUI TitleText;
    public TextMeshProUGUI AmountLabelText;
    public TextMeshProUGUI CostText;
    public Slider AmountSlider;
    public TMP_InputField InputField;

    public class UIArgs
    {
        public int MinValue;
        public int MaxValue;
        public int CurValue;
        public string Title;
        /// <summary>
        /// What is counted, such as the item's name; hidden when empty.
        /// </summary>
        public string AmountLabel;
        /// <summary>
        /// Price of one unit; the total shows after CostLabel when CostLabel is set.
        /// </summary>
        public int Cost;
        public string CostLabel;
        public Action<int> Callback;
        public Action CancelCallback;

        public void Reset()
        {
            AmountLabel = null;
            Cost = 0;
            CostLabel = null;
            Callback = null;
            CancelCallback = null;
        }
    }

    private static UIArgs Args;

    /// <summary>
    /// One shared argument object; Hide clears the callbacks and the optional labels.
    /// </summary>
    public static UIArgs GetArgs()
    {
        if (Args == null)
        {
            Args = new UIArgs();
            Args.Reset();
        }
        return Args;
    }

    private int Value;
    private bool mConfirmed;

    public override void Init(params object[] args)
    {
        mContainer["ConfirmBtn"].SetButtonOnClick(OnConfirm);
        mContainer["CancelBtn"].SetButtonOnClick(OnCancel);
        mContainer["MaxBtn"].SetButtonOnClick(delegate
        {
            SetValue(Args.MaxValue);
        });
        mContainer["MinBtn"].SetButtonOnClick(delegate
        {
            SetValue(Args.MinValue);
        });
        AmountSlider.wholeNumbers = true;
        AmountSlider.onValueChanged.AddListener(delegate (float value)
        {
            SetValue(Mathf.RoundToInt(value));
        });
        InputField.onValueChanged.AddListener(OnInputValueChanged);
    }

    public override void Show(params object[] args)
    {
        mConfirmed = false;
        TitleText.text = Args.Title;
        bool hasLabel = !string.IsNullOrEmpty(Args.AmountLabel);
        AmountLabelText.gameObject.SetActive(hasLabel);
        if (hasLabel)
        {
            AmountLabelText.text = Args.AmountLabel;
        }
        CostText.gameObject.SetActive(!string.IsNullOrEmpty(Args.CostLabel));

        // A max below the min leaves only the min to choose.
        AmountSlider.minValue = Args.MinValue;
        AmountSlider.maxValue = Mathf.Max(Args.MinValue, Args.MaxValue);
        SetValue(Args.CurValue);
    }

    public override void Refresh(params object[] args)
    {
        Show(args);
    }

    public override void Hide()
    {
        Action cancelCallback = mConfirmed ? null : Args.CancelCallback;
        Args.Reset();
        cancelCallback?.Invoke();
    }

    public override void UnInit()
    {
    }

    public override void OnConfirm()
    {
        mConfirmed = true;
        Action<int> callback = Args.Callback;
        SingletonMonoBehaviour<UIManager>.Instance.Close(this);
        callback?.Invoke(Value);
    }

    private void OnInputValueChanged(string text)
    {
        // Text that is not a number falls back to the minimum.
        if (!int.TryParse(text, out int value))
        {
            value = Args.MinValue;
        }
        SetValue(value);
        if (text.Length == 0 && InputField.isFocused) // an emptied box stays empty while it is typed in
            InputField.SetTextWithoutNotify(text);
    }

    /// <summary>
    /// Clamps the value and shows it everywhere without raising the controls' own events again.
    /// </summary>
    private void SetValue(int value)
    {
        int max = Mathf.Max(Args.MinValue, Args.MaxValue);
        Value = Mathf.Clamp(value, Args.MinValue, max);
        AmountSlider.SetValueWithoutNotify(Value);
        InputField.SetTextWithoutNotify(Value.ToString());
        if (!string.IsNullOrEmpty(Args.CostLabel))
        {
            CostText.text = Args.CostLabel + (Value * Args.Cost);
        }
        // Max and Min buttons are disabled when they would not change the value.
        mContainer["MaxBtn"].Button.interactable = Value < max;
        mContainer["MinBtn"].Button.interactable = Value > Args.MinValue;
    }
}
