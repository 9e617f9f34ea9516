/*
 * Timed progress bar. Before opening it, SetArgs stores the duration, step count, texts and
 * callbacks in the static mArgs. Update advances the slider and, at each passed step boundary,
 * shows that step's text and calls StepCallback. When the slider reaches full it calls
 * FinishCallback and closes the panel. Between Show and Hide, the "InteractionProgress.UpdateText"
 * event can also replace the text, and every text shown is added to RecordModel.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// 进度条
/// </summary>
public class PanelInteractionProgress : PanelBase
{
    private class Args
    {
        public float Duration;
        public int Step;
        public List<string> Texts;
        public Action<int> StepCallback;
        public Action FinishCallback;

        public void Reset()
        {
            // Texts must already exist here, which is why SetArgs creates the instance with an
            // empty list.
            Texts.Clear();
            StepCallback = null;
            FinishCallback = null;
        }
    }

    public TMPro.TextMeshProUGUI Text;
    public Slider mSlider;
    
    private float ElapsedTime = 0;
    private float TimeSlice = 0;
    private int CurStep;
    
    private static Args mArgs;

    public static void SetArgs(float duration, int step, List<string> texts, System.Action<int> stepCallback, System.Action finishCallback)
    {
        if (mArgs == null)
        {
            mArgs = new Args(){Texts = new List<string>()};
        }

        mArgs.Reset();

        mArgs.Duration = duration;
        mArgs.Step = step;
        // The caller's texts are copied, so later changes to their list do not affect a running
        // bar.
        mArgs.Texts.AddRange(texts);
        mArgs.StepCallback = stepCallback;
        mArgs.FinishCallback = finishCallback;

    }

    public override void Init(params object[] args)
    {
    }

    public override void Show(params object[] args)
    {
        this.mSlider.value = 0;
        ElapsedTime = 0;
        // Steps are numbered from 1. Texts[0] is shown at the start and Texts[k] when step k
        // fires.
        CurStep = 1;
        
        // A non-positive duration or step count is replaced with 1, which keeps both divisions
        // below from dividing by zero.
        if (mArgs.Duration <= 0)
        {
            mArgs.Duration = 1f;
        }

        if (mArgs.Texts != null && mArgs.Texts.Count > 0)
        {
            UpdateText(mArgs.Texts[0]);
        }
        else
        {
            this.Text.text = string.Empty;
        }

        if (mArgs.Step <= 0)
        {
            mArgs.Step = 1;
        }
        // With a duration of 3 and 3 steps, each slice lasts 1 second. Steps fire at 1, 2 and 3
        // seconds with Texts[1] to Texts[3] where they exist. With only three texts, step 3 just
        // calls the callback.
        TimeSlice = mArgs.Duration / mArgs.Step;
        
        EventDispatcher.AddListener<string>("InteractionProgress.UpdateText", UpdateText);
    }

    public override void Refresh(params object[] args)
    {
    }

    public override void Hide()
    {
        EventDispatcher.RemoveListener<string>("InteractionProgress.UpdateText", UpdateText);
    }

    public override void UnInit()
    {
    }

    private void UpdateText(string text)
    {
        this.Text.text = text;
        SingletonMonoBehaviour<RecordModel>.Instance.AddRecord(CustomColor.Normal,text);
    }
    
    private void Update()
    {
        if (isOpen)
        {
            ElapsedTime+= Time.deltaTime;
            mSlider.value = ElapsedTime/mArgs.Duration;
            
            // Every step whose time has passed fires this frame, so a long frame skips no
            // steps.
            while (CurStep <= mArgs.Step && ElapsedTime >= TimeSlice *CurStep)
            {
                if (mArgs.Texts.Count > CurStep)
                {
                    UpdateText(mArgs.Texts[CurStep]);
                    
                }
                mArgs.StepCallback?.Invoke(CurStep);
                CurStep++;
            }

            // The slider reaches full in the same frame that the last step boundary is passed, so
            // all steps fire before FinishCallback.
            if (mSlider.value >= 1)
            {
                ElapsedTime = 0;
                mArgs.FinishCallback?.Invoke();
                SingletonMonoBehaviour<UIManager>.Instance.Close(this);       
            }
        }
    }
    
    /// <summary>
    /// This empty override means a cancel request leaves the bar running until it finishes.
    /// </summary>
    public override void OnCancel()
    {
    }
}
