/*
 * Shows a log of text messages: Show and Refresh each append args[0] as a row, one button closes
 * the panel, and another opens a per-user folder under local app data in the system shell.
 */
using System;
using DG.Tweening;
using UnityEngine;
using UnityEngine.EventSystems;

public class PanelConsole : PanelBase {
    public ItemList mItemList = null;
    public override void Init(params object[] args)
    {
        mItemList.Init(null);

        mContainer["CloseBtn"].SetButtonOnClick(OnCloseBtn);
        mContainer["OpenBtn"].SetButtonOnClick(OnOpenBtn);
    }

    public override void Show(params object[] args)
    {
        AddMessage(args[0] as string);
    }

    public override void Refresh(params object[] args)
    {
        AddMessage(args[0] as string);
    }

    public override void Hide()
    {
    }

    public override void UnInit()
    {
    }

    private void AddMessage(string msg)
    {
        const int LimitCount = 120;
        // Above 120 rows the whole list is cleared before adding, so it holds at most 121: at 120
        // rows a message makes 121, and the next one clears the list and leaves 1.
        if (mItemList.Count > LimitCount)
        {
            mItemList.Clear(true);
        }

        var tran = mItemList.InstantiateItem(-1, true);
        var cachedContainer = mContainer[tran];

        cachedContainer.Text.text = msg;
    }

    private void OnCloseBtn()
    {
        SingletonMonoBehaviour<UIManager>.Instance.Close(this);
    }

    private void OnOpenBtn()
    {
        string name = Environment.UserName;
        string path = $"C:\\Users\\{name}\\AppData\\LocalLow\\Jaldalia\\FromJianghu";
        System.Diagnostics.Process.Start(path);
    }
}
