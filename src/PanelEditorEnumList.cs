/*
 * Edits a list of enum ints as a checklist, working on a pooled scratch copy. Show copies the
 * caller's list into mTempValues and ticks the matching toggles. Toggle changes edit only the
 * copy, OK writes it back into the caller's list in place and fires the no-argument callback, and
 * Hide empties the copy, so a cancel leaves the caller's list unchanged.
 */
using System;
using System.Collections.Generic;
using UnityEngine.Events;

public class PanelEditorEnumList : PanelBase
{
    private Action mCallback;
    
    private Type mType;
    
    private List<int> mValues;

    private List<int> mTempValues;
    
    private ItemList mItemList;

    public override void Init(params object[] args)
    {
        // The scratch list comes from the pool once per Init and goes back in UnInit, and Hide
        // clears it between shows.
        mTempValues = ListPool<int>.Get();
        mItemList = mContainer["ItemList"].ItemList;
        mItemList.Init(null);
        mContainer["OKBtn"].SetButtonOnClick(OnOKBtn);
        mContainer["CloseBtn"].SetButtonOnClick(OnCloseBtn);
    }

    public override void UnInit()
    {
        ListPool<int>.Recycle(mTempValues);
    }
    
    public override void Show(params object[] args)
    {
        mType = (Type)args[0];
        // The caller's list is kept by reference, because OK overwrites its contents instead of
        // returning a new list.
        mValues = args[1] as List<int>;
        mTempValues.AddRange(mValues);
        mCallback = (Action)args[2];
        ShowList();
    }
    
    public override void Refresh(params object[] args)
    {
    }
    
    public override void Hide()
    {
        mTempValues.Clear();
        mCallback = null;
        mValues = null;
        mType = null;
    }
    
    private void ShowList()
    {
        mItemList.Clear(true);
        var values = Enum.GetValues(mType);
        foreach (Enum value in values)
        {
            var name = value.ToChinese();
            if (name.Equals("Count"))
            {
                continue;
            }
            var container = mContainer[mItemList.InstantiateItem(-1, true)];
            container["Name"].Text.text = name;
            var intValue = Convert.ToInt32(value);
            // Old listeners are removed before isOn is set, so that assignment fires no stale
            // handler and does not edit mTempValues.
            container.Toggle.onValueChanged.RemoveAllListeners();
            container.Toggle.isOn = mTempValues.Contains(intValue);
            container.Toggle.onValueChanged.AddListener(delegate(bool isOn) {
                if (isOn)
                {
                    mTempValues.Add(intValue);
                }
                else
                {
                    mTempValues.Remove(intValue);
                }
            });
        }
    }

    private void OnOKBtn()
    {
        // The list is cleared and refilled rather than replaced, so the caller, which the callback
        // does not pass anything to, reads its own reference.
        mValues.Clear();
        mValues.AddRange(mTempValues);
        mCallback();
        SingletonMonoBehaviour<UIManager>.Instance.Close(this);
    }

    private void OnCloseBtn()
    {
        SingletonMonoBehaviour<UIManager>.Instance.Close(this);
    }
}
