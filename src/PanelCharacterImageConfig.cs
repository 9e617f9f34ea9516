using DG.Tweening;
using System;
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.Events;
using TMPro;

/// <summary>
/// Panel for picking a character's look; with a callback the chosen image set is handed back on
/// confirm, and with only a sex argument a random set is shown and nothing is reported.
/// </summary>
public class PanelCharacterImageConfig : PanelBase {

    public CharacterImageConfigUI ConfigUI;

    private CharacterImageSet mImageSet;
    private Action<CharacterImageSet> mCallback;
    
    public override void Init(params object[] args)
    {
        ConfigUI.Init(mContainer[ConfigUI.transform]);

        mContainer["CloseBtn"].SetButtonOnClick(new UnityAction(delegate
        {
            OnCancel();
        }));

        mContainer["OKBtn"].SetButtonOnClick(new UnityAction(delegate
        {
            OnConfirm();
        }));
    }

    public override void Show(params object[] args)
    {
        int age = 0;
        // Two or more arguments mean (image set, callback, age), and args[2] is read too, so all
        // three must be given. A single argument is the sex used to roll a random set.
        if (args.Length > 1)
        {
            mImageSet = args[0] as CharacterImageSet;
            mCallback = args[1] as Action<CharacterImageSet>;
            age = (int)args[2];
        }
        else
        {
            mImageSet = CharacterImageSet.GetRandom((int)args[0]);
        }
        ConfigUI.Show(mImageSet, age);
    }

    public override void Refresh(params object[] args)
    {

    }

    public override void Hide()
    {
        ConfigUI.Hide();
        // Cleared so a later open without a callback cannot report to the previous caller.
        mCallback = null;
        mImageSet = null;
    }

    public override void UnInit()
    {
        ConfigUI.UnInit();
    }

    public override void OnConfirm()
    {
        // The callback gets the same image set that was shown. Any edits made by ConfigUI reach
        // the caller through that object.
        mCallback?.Invoke(mImageSet);
        UIManager.Instance.Close(this);
    }

    public override void OnCancel()
    {
        UIManager.Instance.Close(this);
    }


}
