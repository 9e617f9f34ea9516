/*
 * Shows modal prompts described by PromptData from a static queue, one at a time. Show queues the
 * data and displays the head; Refresh, called while the panel is open, only queues more. Each
 * answer removes the head, calls its callback with true for Yes and false for No, and shows the
 * next prompt. The panel closes when the queue is empty or after an UnloadUserData event. Every
 * prompt ignores clicks for 0.2 seconds, and a countdown can answer it automatically.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using TMPro;
using UnityEngine.Events;

public class PromptData
{
    public string Content;
    public string YesText;
    public string NoText;
    public string CancelText;
    public Action<bool> Callback;
    public PromptButton Buttons;
    /// <summary>
    /// 0 means NextPrompt picks the countdown itself; a positive value is a countdown in seconds.
    /// </summary>
    public int Countdown;   // 倒计时，默认才会倒计时

    // 便利生成默认弹窗所需数据的函数
    public static PromptData GetNormalData(string content)
    {
        // Yes-only with Countdown left at 0, so NextPrompt gives it a 20-second countdown that
        // confirms on its own.
        return new PromptData() { Content = content, Buttons = PromptButton.Yes, YesText = Singleton<LocalizationManager>.Instance.GetText(ConstText.Confirm) };
    }

    // 便利生成确认弹窗所需数据的函数
    public static PromptData GetConfirmationData(string content, Action<bool> callback)
    {
        // Two buttons with Countdown 0, so no countdown runs; null button texts fall back to
        // localized Yes and No.
        return new PromptData() { Content = content, Buttons = PromptButton.Yes | PromptButton.No, Callback = callback };
    }
}

public class PanelPrompt : PanelBase
{
    /// <summary>
    /// Static, so prompts are shared across instances; Hide empties it.
    /// </summary>
    static readonly Queue<PromptData> mDataQueue = new Queue<PromptData>();

    public TextMeshProUGUI CountdownText;
    private TextMeshProUGUI ContentText;

    private int CountDown;
    private float Duration;
    /// <summary>
    /// Set by UnloadUserData; the next answer then closes the panel, and Hide drops any prompts
    /// left in the queue.
    /// </summary>
    private bool EndGame;
    private float DisableClickTime;
    private bool Clickable;

    public override void Init(params object[] args)
    {
        mContainer["YesBtn"].SetButtonOnClick(OnYesBtn);
        mContainer["NoBtn"].SetButtonOnClick(OnNoBtn);
        mContainer["CancelBtn"].SetButtonOnClick(OnCancelBtn);
        ContentText = mContainer["Content"].TextMeshProUGUI;
    }

    public override void UnInit()
    {
    }

    public override void Show(params object[] args)
    {
        var data = args[0] as PromptData;
        mDataQueue.Enqueue(data);
        NextPrompt();
        EventDispatcher.AddListener("UnloadUserData", UnLoadUserData);
    }

    public override void Refresh(params object[] args)
    {
        var data = args[0] as PromptData;
        // Only queued; it appears once the prompts ahead of it are answered.
        mDataQueue.Enqueue(data);
    }

    public override void Hide()
    {
        EventDispatcher.RemoveListener("UnloadUserData", UnLoadUserData);
        mDataQueue.Clear();
        EndGame = false;
    }

    private void UnLoadUserData()
    {
        EndGame = true;
    }

    public void OnYesBtn()
    {
        if (Clickable)
        {
            ProcessResult(PromptResult.Yes);
        }
    }

    private void OnNoBtn()
    {
        if (Clickable)
        {
            ProcessResult(PromptResult.No);
        }
    }

    private void OnCancelBtn()
    {
        if (Clickable)
        {
            ProcessResult(PromptResult.Cancel);
        }
    }

    private void ProcessResult(PromptResult result)
    {
        // The head is the prompt on screen; Cancel removes it without calling the callback.
        var data = mDataQueue.Dequeue();
        switch (result)
        {
            case PromptResult.Yes:
                data.Callback?.Invoke(true);
                break;
            case PromptResult.No:
                data.Callback?.Invoke(false);
                break;
        }
        if (mDataQueue.Count == 0 || EndGame)
        {
            SingletonMonoBehaviour<UIManager>.Instance.Close(this);
            return;
        }
        else
        {
            NextPrompt();
        }
    }

    private void NextPrompt()
    {
        Clickable = false;
        // Clicks stay ignored for 0.2 seconds after each prompt appears.
        DisableClickTime = 0.2f;
        CountDown = 0;
        var data = mDataQueue.Peek();
        ContentText.text = data.Content;
        mContainer["YesBtn"]["Text"].TextMeshProUGUI.text = data.YesText ?? Singleton<LocalizationManager>.Instance.GetText(ConstText.Yes);
        mContainer["NoBtn"]["Text"].TextMeshProUGUI.text = data.NoText ?? Singleton<LocalizationManager>.Instance.GetText(ConstText.No);
        mContainer["CancelBtn"]["Text"].TextMeshProUGUI.text = data.CancelText ?? Singleton<LocalizationManager>.Instance.GetText(ConstText.Cancel);
        // Buttons is a flag set; each button shows only if its flag is present.
        mContainer["YesBtn"].Active = (data.Buttons & PromptButton.Yes) == PromptButton.Yes;
        mContainer["NoBtn"].Active = (data.Buttons & PromptButton.No) == PromptButton.No;
        mContainer["CancelBtn"].Active = (data.Buttons & PromptButton.Cancel) == PromptButton.Cancel;
        CountdownText.SetText(string.Empty);
        // e.g. Buttons = Yes with Countdown 0 counts down from 20, Countdown = 5 counts from 5
        // whatever the buttons, and any other case shows no countdown.
        if (data.Buttons == PromptButton.Yes && data.Countdown == 0)
        {
            CountDown = 20;
            CountdownText.SetText(Singleton<LocalizationManager>.Instance.GetText(ConstText.PromptCountdown), CountDown);
        }
        else if (data.Countdown > 0)
        {
            CountDown = data.Countdown;
            CountdownText.SetText(Singleton<LocalizationManager>.Instance.GetText(ConstText.PromptCountdown), CountDown);
        }
        else
        {
            CountdownText.SetText(string.Empty);
        }
    }



    public override void OnConfirm()
    {
        OnYesBtn();
    }

    public override void OnCancel()
    {
        // Picks the most cancel-like visible button: Cancel, then No, then Yes.
        if (mContainer["CancelBtn"].Active)
        {
            OnCancelBtn();
        }
        else if (mContainer["NoBtn"].Active)
        {
            OnNoBtn();
        }
        else
        {
            OnYesBtn();
        }
    }

    private void Update()
    {
        if (isOpen == false)
            return;

        if (CountDown > 0)
        {
            // Unscaled time, so the countdown runs even when the game's time scale is 0; Duration
            // resets to 0 on each tick, dropping any time past one second.
            Duration += Time.unscaledDeltaTime;
            if (Duration >= 1f)
            {
                --CountDown;
                CountdownText.SetText(Singleton<LocalizationManager>.Instance.GetText(ConstText.PromptCountdown), CountDown);
                Duration = 0f;
                if (CountDown == 0)
                {
                    // When time runs out, the same order as OnCancel picks the answer, and it
                    // still goes through the Clickable check.
                    if (mContainer["CancelBtn"].Active)
                    {
                        OnCancelBtn();
                    }
                    else if (mContainer["NoBtn"].Active)
                    {
                        OnNoBtn();
                    }
                    else
                    {
                        OnYesBtn();
                    }
                }
            }
        }

        if (DisableClickTime > 0)
        {
            // The click lock also counts down in unscaled time.
            DisableClickTime -= Time.unscaledDeltaTime;
            if (DisableClickTime <= 0)
            {
                Clickable = true;
            }
        }
    }
}
