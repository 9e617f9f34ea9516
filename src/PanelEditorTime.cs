/*
 * A dialog for a game date and time packed into one int. Show takes the int and an Action<int>,
 * then uses TimeModel.ConvertToGameDateTime to load years into a text field and month, day, hour
 * and quarter into dropdowns. OK packs the controls back as years*1000000 + months*100000 +
 * days*1000 + hour*10 + quarter and passes the result to the callback.
 */
using System;
using UnityEngine.UI;
using UnityEngine;
using TMPro;

public class PanelEditorTime : PanelBase
{
    Action<int> mCallback;
    int mValue;

    public override void Init(params object[] args)
    {
        mContainer["OKBtn"].SetButtonOnClick(OnOKBtnClick);
        mContainer["CloseBtn"].SetButtonOnClick(OnCloseBtnClick);

        Dropdown Days = mContainer["Days"]["Dropdown"].Dropdown;
        Days.ClearOptions();
        Days.options.Add(new Dropdown.OptionData("0"));
        // The Days dropdown holds "0" and then 1 to 30 as Chinese numerals, so each option's index
        // equals its day number.
        for (int i = 1; i < 31; i++)
        {
            Days.options.Add(new Dropdown.OptionData(Singleton<LocalizationManager>.Instance.GetChineseNumber(i)));
        }
    }

    public override void UnInit()
    {

    }

    public override void Show(params object[] args)
    {
        mValue = (int)args[0];
        if (mValue == 0)
        {
            mValue = 230;
        }
        mCallback = (Action<int>)args[1];
        ShowTime();       
    }

    public override void Refresh(params object[] args)
    {

    }

    public override void Hide()
    {
        mCallback = null;
    }

    public void ShowTime()
    {
        GameDateTime date = TimeModel.Instance.ConvertToGameDateTime(mValue);
        mContainer["InputField"].InputField.text = date.Years.ToString();
        mContainer["Months"]["Dropdown"].Dropdown.value = date.Months;
        mContainer["Days"]["Dropdown"].Dropdown.value = date.Days;
        // Index 0 stands for hour 24, and any other hour maps to (hour+1)%24/2+1, which gives
        // two-hour bands. Hour 23 gives index 1, hour 1 gives 2, hour 12 gives 7.
        mContainer["Hours"]["Dropdown"].Dropdown.value = date.Hours == 24 ? 0 : (date.Hours + 1) % 24 / 2 + 1;
        mContainer["Quarters"]["Dropdown"].Dropdown.value = date.Quarters;
        mContainer["InputField"].SetInputFieldOnEndEdit((string a) =>
        {
            OnInputFieldEndEdit(mContainer["InputField"].InputField);
        });
    }

    public void OnInputFieldEndEdit(InputField input)
    {
        // Empty input becomes 0 and negative years are raised to 0 before being written back.
        if (input.text.Length == 0)
        {
            input.text = "0";
        }
        
        int years = int.Parse(input.text);
        if (years < 0)
        {
            years = 0;
        }
        input.text = years.ToString();
    }

    public void OnOKBtnClick()
    {
        if (mCallback != null)
        {
            int q = mContainer["Quarters"]["Dropdown"].Dropdown.value;
            int h = mContainer["Hours"]["Dropdown"].Dropdown.value;
            // Inverts the hour mapping. Index 0 gives 24; otherwise the hour is
            // (2*(index-1)+23)%24, plus 1 when the quarter is 4 or more, and a result of 24
            // becomes 0. Index 1 with quarter 0 gives 23; index 2 gives 1, or 2 with quarter 4.
            if (h != 0)
            {
                h--;
                h = q < 4 ? (h * 2 + 23) % 24 : (h * 2 + 23) % 24 + 1;
                if (h == 24)
                {
                    h = 0;
                }
            }
            else
            {
                h = 24;
            }

            // Example: year 3, month 2, day 15, hour 23 and quarter 0 pack to
            // 3000000+200000+15000+230+0 = 3215230.
            mValue = int.Parse(mContainer["InputField"].InputField.text) * 1000000 
                + mContainer["Months"]["Dropdown"].Dropdown.value * 100000
                + mContainer["Days"]["Dropdown"].Dropdown.value * 1000
                + h * 10
                + q;
            mCallback(mValue);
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
