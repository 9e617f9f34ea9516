/*
 * Shows one toggle per alliance so the user can tick several, then writes the ticked IDs into the
 * list the caller passed. Show copies the caller's list into mTempValues, and the toggles edit
 * only that copy. OK commits the copy into mValues and then invokes the argument-less callback, so
 * the caller reads the result from its own list. Closing without OK leaves the caller's list
 * unchanged.
 */
using System.Collections.Generic;
using System;
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.Events;

public class PanelSelectAllianceList : PanelBase
{
    ItemList mItemList;
    Action mCallback;
    List<string> mValues;
    /// <summary>
    /// Working copy edited by the toggles. It is cleared and refilled on each Show, so edits from
    /// an earlier opening are dropped.
    /// </summary>
    List<string> mTempValues = new List<string>();

    public override void Init(params object[] args)
    {
        mItemList = mContainer["ItemList"].ItemList;
        mItemList.Init();
        mContainer["OKBtn"].SetButtonOnClick(OnOKBtn);
        mContainer["CloseBtn"].SetButtonOnClick(OnCloseBtn);
    }

    public override void Show(params object[] args)
    {
        mCallback = args[0] as Action;
        mValues = args[1] as List<string>;
        mTempValues.Clear();
        if (mValues != null)
        {
            mTempValues.AddRange(mValues);
        }

        ShowList();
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

    void ShowList()
    {
        mItemList.Clear(true);
        var dict = SingletonMonoBehaviour<AllianceModel>.Instance.GetAllAllianceInfo();
        foreach (var kvp in dict)
        {
            var allianceInfo = kvp.Value;
            var trans = mItemList.InstantiateItem();
            var container = mContainer[trans];
            container["Name"].Text.text = allianceInfo.GetName();
            // The initial state is set without notifying, so restoring previously chosen alliances
            // does not fire the listener and add them to mTempValues a second time.
            container.Toggle.SetIsOnWithoutNotify(mTempValues.Contains(allianceInfo.ID));
            container.Toggle.onValueChanged.AddListener((bool isOn) =>
            {
                if (isOn)
                {
                    mTempValues.Add(allianceInfo.ID);
                }
                else
                {
                    // Remove drops only the first matching ID. The check in SetIsOnWithoutNotify
                    // above keeps ticked IDs from being listed twice through the toggles.
                    mTempValues.Remove(allianceInfo.ID);
                }
            });
        }
    }

    void OnOKBtn()
    {
        // With nothing ticked, the caller's list is emptied. A list created
        // here when none was passed is not visible to the caller.
        if (mValues != null || mTempValues.Count > 0)
        {
            if (mValues == null)
            {
                mValues = new List<string>();
            }

            mValues.Clear();
            mValues.AddRange(mTempValues);
        }

        mCallback?.Invoke();
        SingletonMonoBehaviour<UIManager>.Instance.Close(this);
    }

    void OnCloseBtn()
    {
        SingletonMonoBehaviour<UIManager>.Instance.Close(this);
    }

    public override void OnConfirm()
    {
        OnOKBtn();
    }
}
