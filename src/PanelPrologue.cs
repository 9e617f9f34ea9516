/*
 * Shows a list of prologue lines one at a time in a scrolling list. Show takes the lines and a
 * completion Action. Each call to Next adds a row with localized text that has its School
 * parameter filled in, sliding it up from 40 units below while fading it from transparent to white
 * over 1.5 seconds. A new line follows on its own every 3 seconds while the panel is open, or at
 * once on a click, which finishes the current animations. Once the lines run out, a click fades in
 * PrologueMask; when that fade ends, the callback runs and the panel closes.
 */
using System;
using UnityEngine;
using UnityEngine.Events;
using DG.Tweening;
using TMPro;
using System.Collections.Generic;

using Custom;

/// <summary>
/// 说明文字相关内容
/// </summary>
public class PanelPrologue : PanelBase
{
    /// <summary>
    /// Names of elements looked up in the panel's container.
    /// </summary>
    private class UIs
    {
        public const string InputNameRoot = "InputNameRoot";
        public const string NameInputField = "NameInputField";
        public const string InputNameOKBtn = "InputNameOKBtn";
        public const string PrologueMask = "PrologueMask";
        public const string ClickMask = "ClickMask";
    }

    private ItemList mDescItemList;
    private int mDescIdx;
    private List<PrologueDesc> mDescList;
    private PrologueDesc mCurDesc;
    private string mDescText;
    private TransformContainer mDescTextUI;
    private Action Callback;
    private Tweener PosTweener;   //Position
    private Tweener ColorTweener; //Color

    private float charsPerSecond = 0.008f; //每字出现时间 Time to appear per word
    private float LinePerSecond = 3f;   //每行出现时间 Time to appear per line
    private float mTime;

    private float MoveOffset = 40f;
    private Vector3 StartOffset = new Vector3(0, -40, 0);
    private float LineDuration = 1.5f;
    private Color StartColor = new Color(1, 1, 1, 0);

    public bool mWriting = false;

    private int mCurPos = 0;
    public override void Init(params object[] args)
    {
        mDescItemList = mContainer["DescItemList"].ItemList;
        mDescItemList.Init();
        mContainer[UIs.ClickMask].SetButtonOnClick(OnMaskClick);
    }

    public override void UnInit()
    {
    }

    public override void Show(params object[] args)
    {
        mDescList = args[0] as List<PrologueDesc>;
        // args[0] must be a List<PrologueDesc> and args[1] an Action, since Callback is invoked
        // later without a null check.
        Callback = args[1] as Action;
        mTime = 0;
        mDescItemList.Clear();
        mDescIdx = -1;
        mWriting = false;
        Next();
    }

    public override void Refresh(params object[] args)
    {
    }

    public override void Hide()
    {
        Callback = null;
    }

    void Update()
    {
        if (mWriting && isOpen == true)
        {
            mTime += Time.deltaTime;
            // mTime adds frame time, so with LinePerSecond at 3 a line shown at t=0 is followed by
            // the next at about t=3, unless a click resets mTime first.
            if (mTime >= LinePerSecond)
            {
                mTime = 0;
                mCurPos += 1;
                Next();
            }
        }
    }

    /// <summary>
    /// 出现下一段文本
    /// </summary>
    private void Next()
    {
        ++mDescIdx;
        // Past the last line Next does nothing, and since mWriting stays true, later Update ticks
        // only push mDescIdx further.
        if (mDescList.Count > mDescIdx)
        {
            mCurDesc = mDescList[mDescIdx];
            Transform descTrans = mDescItemList.InstantiateItem();
            var descCtn = mContainer[descTrans];
            mDescTextUI = descCtn["DescText"];
            //TweenEffect
            System.Text.StringBuilder sb = Util.GetStringBuilder();
            sb.Clear();
            sb.Append(Singleton<LocalizationManager>.Instance.GetText(mCurDesc.TextID));
            sb.ReplaceParam("School", SingletonMonoBehaviour<SchoolModel>.Instance.mUserData.SchoolName);
            mDescTextUI.TextMeshProUGUI.SetText(sb);
            Util.RecycleStringBuiler(sb);
            // Starts 40 units down and transparent, then tweens to y 0 and white over
            // LineDuration.
            mDescTextUI.transform.localPosition = StartOffset;
            PosTweener = mDescTextUI.transform.DOLocalMoveY(0, LineDuration, false);
            mDescTextUI.TextMeshProUGUI.color = StartColor;
            ColorTweener = mDescTextUI.TextMeshProUGUI.DOColor(Color.white, LineDuration);

            mWriting = true;
            mCurPos = -1;
        }
    }

    private void OnMaskClick()
    {
        // ColorTweener stays set after its tween ends, so this branch runs for each shown line;
        // Kill(true) snaps both tweens to their end state before the next line appears. When Next
        // finds no line, ColorTweener stays null and the next click takes the branch below.
        if (ColorTweener != null)
        {
            mTime = 0;
            ColorTweener.Kill(true);
            ColorTweener = null;
            PosTweener.Kill(true);
            PosTweener = null;
            Next();
        }
        else
        {
            // Only after every line has been shown; the callback and Close wait for the mask's
            // fade to finish.
            if (mDescList.Count <= mDescIdx)
            {
                mContainer[UIs.PrologueMask].Active = true;
                TweenAlpha tweenAlpha = mContainer[UIs.PrologueMask].GetComponent<TweenAlpha>();
                tweenAlpha.SetOnFinished(() =>
                {
                    Callback();
                    SingletonMonoBehaviour<UIManager>.Instance.Close(this);
                });
            }
        }
    }
}
