/*
 * Shows a dropdown of every alliance plus an empty choice, and returns the chosen alliance ID to a
 * callback. Show fills the dropdown and mAllianceIDList side by side, so the dropdown value
 * indexes the ID list. OK or Confirm passes that ID on and closes the panel, while Close closes
 * without calling back.
 */
using System.Collections.Generic;
using System;
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.Events;

public class PanelSelectAlliance : PanelBase
{
    Dropdown mDropdown;
    /// <summary>
    /// Alliance IDs in dropdown order. Entry 0 is the empty ID that belongs to the first option.
    /// </summary>
    List<string> mAllianceIDList = new List<string>();
    Action<string> mCallback;

    public override void Init(params object[] args)
    {
        mDropdown = mContainer["Dropdown"].Dropdown;
        mContainer["OKBtn"].SetButtonOnClick(OnOKBtn);
        mContainer["CloseBtn"].SetButtonOnClick(OnCloseBtn);
    }

    public override void UnInit()
    {
    }

    public override void Show(params object[] args)
    {
        var currAllianceID = (string)args[0];
        mCallback = (Action<string>)args[1];

        mDropdown.ClearOptions();
        // Stays 0, the empty option, when the current alliance ID is not found.
        var index = 0;
        mAllianceIDList.Add(string.Empty);
        var option = new Dropdown.OptionData("无");
        mDropdown.options.Add(option);
        foreach (var allianceInfo in SingletonMonoBehaviour<AllianceModel>.Instance.AllianceInfoMap.Values)
        {
            mAllianceIDList.Add(allianceInfo.ID);
            option = new Dropdown.OptionData(allianceInfo.GetName());
            mDropdown.options.Add(option);
            if (currAllianceID == allianceInfo.ID)
            {
                index = mAllianceIDList.Count - 1;
            }
        }

        mDropdown.value = index;
        mDropdown.RefreshShownValue();
    }

    public override void Refresh(params object[] args)
    {
    }

    public override void Hide()
    {
        // Cleared here so that the next Show does not append after old entries.
        mAllianceIDList.Clear();
    }

    public void OnCloseBtn()
    {
        SingletonMonoBehaviour<UIManager>.Instance.Close(this);
    }

    public void OnOKBtn()
    {
        mCallback.Invoke(mAllianceIDList[mDropdown.value]);
        SingletonMonoBehaviour<UIManager>.Instance.Close(this);
    }

    public override void OnConfirm()
    {
        OnOKBtn();
    }
}
