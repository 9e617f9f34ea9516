/*
 * Dialog for editing an integer range. Show takes the starting minimum, the maximum and a
 * callback. While either input field is edited, min is kept no greater than max, and OK parses
 * both values and passes them to the callback before closing.
 */
using System;
using TMPro;
using UnityEngine.UI;
using UnityEngine.Events;
using UnityEngine;

public class PanelEditorIntRange : PanelBase
{
    private Action<int, int> mCallback;
    private int MinValue;
    private int MaxValue;

    public InputField MinInput;
    public InputField MaxInput;

    public override void Init(params object[] args)
    {
        mContainer["OKBtn"].SetButtonOnClick(OnOKBtnClick);
        mContainer["CloseBtn"].SetButtonOnClick(OnCloseBtnClick);

        MinInput.onEndEdit.AddListener((value) =>
        {
            int maxValue;
            int.TryParse(MaxInput.text, out maxValue);
            int minValue;
            int.TryParse(value, out minValue);

            // Raising min above max pulls max up to match; for example, min 10 with max 5 sets max
            // to 10. Unreadable text counts as 0.
            if (maxValue < minValue)
            {
                maxValue = minValue;
                MaxInput.text = maxValue.ToString();
            }
        });

        MaxInput.onEndEdit.AddListener((value) =>
        {
            int minValue;
            int.TryParse(MinInput.text, out minValue);
            int maxValue;
            int.TryParse(value, out maxValue);

            // The mirror rule applies here: lowering max below min pulls min down to match, so max
            // 3 with min 8 sets min to 3.
            if (maxValue < minValue)
            {
                minValue = maxValue;
                MinInput.text = minValue.ToString();
            }
        });
    }

    public override void Show(params object[] args)
    {
        // args must hold two ints and then an Action<int, int>, in that order; any other types
        // throw on these casts.
        MinValue = (int)args[0];
        MaxValue = (int)args[1];
        mCallback = (Action<int, int>)args[2];

        MinInput.text = MinValue.ToString();
        MaxInput.text = MaxValue.ToString();
    }

    public override void Refresh(params object[] args)
    {

    }

    public override void Hide()
    {
        mCallback = null;
    }

    public override void UnInit()
    {

    }

    public void OnOKBtnClick()
    {
        if (mCallback != null)
        {
            // Unreadable text parses to 0 before it is passed on.
            int.TryParse(MinInput.text, out MinValue);
            int.TryParse(MaxInput.text, out MaxValue);

            mCallback(MinValue, MaxValue);
        }

        UIManager.Instance.Close(this);
    }

    public void OnCloseBtnClick()
    {
        UIManager.Instance.Close(this);
    }

    public override void OnConfirm()
    {
        OnOKBtnClick();
    }
}
