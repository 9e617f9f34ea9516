/*
 * A dialog for a duration stored as a count of one TimeUnit. Show takes the value, an Action<int>
 * and an optional unit index that locks the unit dropdown. The duration appears twice: split into
 * day, hour, quarter, minute and second fields, and as a total in the chosen unit. Editing either
 * side recomputes the other through TimeModel.ConvertTimePeriod, and OK passes mValue to the
 * callback. Each field's end-edit listener is detached while the code writes its text and
 * reattached afterwards.
 */
using System;
using UnityEngine.UI;
using UnityEngine;
using TMPro;
using DG.Tweening;
using UnityEngine.Events;
using Steamworks;


public class PanelEditorTimePeriod : PanelBase
{
    /// <summary>
    /// Duration counted in the unit mUnit, kept current by both UpdateTime and the total-field
    /// handlers.
    /// </summary>
    int mValue;

    /// <summary>
    /// Index into both TimeUnit and the unit dropdown's options. Without a third Show argument it
    /// keeps its previous value.
    /// </summary>
    int mUnit;
    Dropdown mTotalUnitDropdown;

    Action<int> mCallback;

    public override void Init(params object[] args)
    {
        mContainer["TotalUnitDropdown"].SetDropdownOnValueChanged(OnTotalUnitDropdownValueChanged);
        mContainer["OKBtn"].SetButtonOnClick(OnOKBtnClick);
        mContainer["CloseBtn"].SetButtonOnClick(OnCloseBtnClick);

        mTotalUnitDropdown = mContainer["TotalUnitDropdown"].Dropdown;
    }

    public override void UnInit()
    {
        
    }

    public override void Show(params object[] args)
    {       
        mValue = (int)args[0];
        mCallback = (Action<int>)args[1];
        if(args.Length > 2)
        {
            mUnit = (int)args[2];
            // mUnit is set before the dropdown value so that the value-changed handler, if it
            // runs, converts between equal units and leaves mValue unchanged.
            mTotalUnitDropdown.value = mUnit;
            mTotalUnitDropdown.captionText.text = mTotalUnitDropdown.options[mUnit].text;
            mTotalUnitDropdown.interactable = false;
        }
        else
        {
            mTotalUnitDropdown.interactable = true;
        }
       
        UpdateDate();
        UpdateTime();
    }

    public override void Refresh(params object[] args)
    {
        
    }

    public override void Hide()
    {

    }
    void UpdateDate()
    {
        // Converts the value to seconds and peels off days, hours, quarters, minutes and seconds
        // in turn, so minutes fall within a quarter (0 to 14). Example: 90061 s gives 1 day, then
        // 3661 gives 1 hour, then 61 gives 0 quarters, 1 minute and 1 second.
        int seconds = (int)TimeModel.Instance.ConvertTimePeriod(mValue, (TimeUnit)mUnit, TimeUnit.Second);
        int days = seconds / (24 * 60 * 60);
        mContainer["DaysInputField"].SetInputFieldOnEndEdit(null);
        mContainer["DaysInputField"].InputField.text = days.ToString();
        mContainer["DaysInputField"].SetInputFieldOnEndEdit(OnDaysInputFieldValueChanged);
        seconds = seconds % (24 * 60 * 60);
        int hours = seconds / (60 * 60);
        mContainer["HoursInputField"].SetInputFieldOnEndEdit(null);
        mContainer["HoursInputField"].InputField.text = hours.ToString();
        mContainer["HoursInputField"].SetInputFieldOnEndEdit(OnHoursInputFieldValueChanged);
        seconds = seconds % (60 * 60);
        int quarters = seconds / (15 * 60);
        mContainer["QuartersInputField"].SetInputFieldOnEndEdit(null);
        mContainer["QuartersInputField"].InputField.text = quarters.ToString();
        mContainer["QuartersInputField"].SetInputFieldOnEndEdit(OnQuartersInputFieldValueChanged);
        seconds = seconds % (15 * 60);
        int mins = seconds / 60;
        mContainer["MinsInputField"].SetInputFieldOnEndEdit(null);
        mContainer["MinsInputField"].InputField.text = mins.ToString();
        mContainer["MinsInputField"].SetInputFieldOnEndEdit(OnMinsInputFieldValueChanged);
        seconds = seconds % 60;
        mContainer["SecondsInputField"].SetInputFieldOnEndEdit(null);
        mContainer["SecondsInputField"].InputField.text = seconds.ToString();
        mContainer["SecondsInputField"].SetInputFieldOnEndEdit(OnSecondsInputFieldValueChanged);
    }
    void OnDaysInputFieldValueChanged(string content)
    {
        // Days have only a lower bound of 0. The other part fields clamp to hours 0-23, quarters
        // 0-3, minutes 0-14 and seconds 0-59, then each recomputes the total.
        int.TryParse(content, out int days);
        if(days < 0)
        {
            days = 0;
        }

        mContainer["DaysInputField"].InputField.text = days.ToString();
        UpdateTime();

    }

    void OnHoursInputFieldValueChanged(string content)
    {
        int.TryParse(content, out int hours);
        if (hours < 0)
        {
            hours = 0;
        }
        if(hours > 23)
        {
            hours = 23;
        }
        mContainer["HoursInputField"].InputField.text = hours.ToString();
        UpdateTime();
    }

    void OnQuartersInputFieldValueChanged(string content)
    {
        int.TryParse(content, out int quarters);
        if (quarters < 0)
        {
            quarters = 0;
        }
        if (quarters > 3)
        {
            quarters = 3;
        }
        mContainer["QuartersInputField"].InputField.text = quarters.ToString();
        UpdateTime();
    }

    void OnMinsInputFieldValueChanged(string content)
    {
        int.TryParse(content, out int mins);
        if (mins < 0)
        {
            mins = 0;
        }
        if (mins > 14)
        {
            mins = 14;
        }
        mContainer["MinsInputField"].InputField.text = mins.ToString();
        UpdateTime();
    }

    void OnSecondsInputFieldValueChanged(string content)
    { 
        int.TryParse(content, out int seconds);        
        if (seconds < 0)
        {
            seconds = 0;
        }
        if (seconds > 59)
        {
            seconds = 59;
        }
        mContainer["SecondsInputField"].InputField.text = seconds.ToString();
        UpdateTime();
    }
    /// <summary>
    /// Editing the total replaces mValue, with negatives or unparsable text becoming 0, and spreads
    /// it back into the part fields.
    /// </summary>
    void OnTotalInputFieldValueChanged(string content)
    { 
        int.TryParse(content, out int val);
        if(val < 0)
        {
            val = 0;
        }
        mValue = val;
        UpdateDate();
    }
    void OnTotalUnitDropdownValueChanged(int unit)
    {
        // Converts the current value from the old unit to the new one and shows it as the total.
        // The part fields stay as they are, because the duration itself does not change.
        int val = (int)(TimeModel.Instance.ConvertTimePeriod(mValue, (TimeUnit)mUnit, (TimeUnit)unit));
        mUnit = unit;
        mValue = val;
        mContainer["TotalInputField"].InputField.text = val.ToString();
    }
    /// <summary>
    /// Sums the part fields into seconds and converts that to the current unit. Example: 1 day and
    /// 1 hour give 90000 s, which stays 90000 when the unit is Second.
    /// </summary>
    int GetTimePeriod()
    {
        int days = int.Parse(mContainer["DaysInputField"].InputField.text);
        int hours = int.Parse(mContainer["HoursInputField"].InputField.text);
        int quarters = int.Parse(mContainer["QuartersInputField"].InputField.text);
        int mins = int.Parse(mContainer["MinsInputField"].InputField.text);
        int secs = int.Parse(mContainer["SecondsInputField"].InputField.text);
        int seconds = secs + mins * 60 + quarters * (15 * 60) + hours * (60 * 60) + days * (24 * 60 * 60);
        int ret = (int)TimeModel.Instance.ConvertTimePeriod(seconds, TimeUnit.Second, (TimeUnit)mUnit);
        return ret;
    }
    void UpdateTime()
    {
        // Recomputes mValue from the part fields and writes it to the total field with its
        // listener detached.
        mValue = GetTimePeriod();
        mContainer["TotalInputField"].SetInputFieldOnEndEdit(null);
        mContainer["TotalInputField"].InputField.text = mValue.ToString();
        mContainer["TotalInputField"].SetInputFieldOnEndEdit(OnTotalInputFieldValueChanged);    
    }
    public void OnOKBtnClick()
    {
        // mValue already holds the latest edit from either side, so it is passed on as it stands.
        mCallback?.Invoke(mValue);
        UIManager.Instance.Close(this);
    }

    public void OnCloseBtnClick()
    {
        UIManager.Instance.Close(this);
    }

    #region IModel interface
    public override void OnConfirm()
    {
        OnOKBtnClick();
    }
    #endregion IModel interface
}
