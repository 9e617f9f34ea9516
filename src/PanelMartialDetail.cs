/*
 * Shows a martial skill's details in a scroll area whose height is fixed one frame after Show.
 * Show accepts either a MartialSkillData, looked up by ID, or a MartialSkillInfo as args[0], plus
 * an optional Character as args[1] (ID -1 when absent) and a bool as args[2] that picks the prompt
 * text. UpdateHeight caps the area at 790, then UpdateTips decides whether the content overflows.
 * UpdateTips also runs on every scroll change, and its result gates TryScroll and the Tips
 * indicator.
 */
using System.Collections;
using TMPro;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

public class PanelMartialDetail : PanelBase
{
    public MartialDetailUI MartialDetailUI;
    public ScrollRect ScrollRect;
    public LayoutElement ScrollLayoutElement;
    public RectTransform ContentRectTrans;
    public GameObject Tips;
    public TextMeshProUGUI ControlPromptText;

    /// <summary>
    /// Kept so that a new Show or a Hide can stop a height update that is still pending.
    /// </summary>
    private Coroutine Coroutine;
    /// <summary>
    /// Set by UpdateTips; it stays false until the content measures taller than the scroll area.
    /// </summary>
    private bool Scrollable = false;
    public override void Init(params object[] args)
    {
        MartialDetailUI.Init(mContainer["InfoRoot"]);
        ScrollRect.onValueChanged.AddListener(OnScrollValueChanged);
    }
    public override void Show(params object[] args)
    {
        Scrollable = false;
        MartialSkillInfo info;
        if (args[0] is MartialSkillData data)
        {
            info = SingletonMonoBehaviour<MartialSkillModel>.Instance.GetSkillInfoByID(data.ID);
        }
        else
        {
            info = (args[0] as MartialSkillInfo);
        }
        Character character = args[1] as Character;

        if (character != null)
        {
            MartialDetailUI.ShowInfo(character.ID, info);
        }
        else
        {
            MartialDetailUI.ShowInfo(-1, info);
        }

        // args[2] is unboxed directly, so it must be a bool; null or another type throws.
        bool IsDouble = (bool)args[2];
        if (IsDouble)
        {
            ControlPromptText.text = Singleton<LocalizationManager>.Instance.GetText("1788");
        }
        else
        {
            ControlPromptText.text = Singleton<LocalizationManager>.Instance.GetText("1789");
        }

        if (Coroutine != null)
        {
            StopCoroutine(Coroutine);
        }
        Coroutine = StartCoroutine(UpdateHeight());
    }

    public override void Refresh(params object[] args)
    {
    }
    public override void Hide()
    {
        if (Coroutine != null)
        {
            StopCoroutine(Coroutine);
        }
    }
    public override void UnInit()
    {
    }

    /// <summary>
    /// Returns whether the scroll was consumed, forwarding it to the ScrollRect only while the
    /// content overflows.
    /// </summary>
    public override bool TryScroll(PointerEventData eventData)
    {
        if (Scrollable)
        {
            ScrollRect.OnScroll(eventData);
            return true;
        }
        else
        {
            return false;
        }
    }

    private void OnScrollValueChanged(Vector2 pos)
    {
        UpdateTips();
    }


    private void UpdateTips()
    {
        // Example: content 900 tall gives minHeight 790 and is scrollable, while content 500 tall
        // gives minHeight 500 and is not.
        if (ContentRectTrans.rect.height > ScrollLayoutElement.minHeight && !Mathf.Approximately(ContentRectTrans.rect.height, ScrollLayoutElement.minHeight))
        {
            Scrollable = true;
            // Tips shows only at the very top (normalized y of 1) and hides once the view scrolls
            // down.
            if (Mathf.Approximately(ScrollRect.normalizedPosition.y, 1))
            {
                if (!Tips.activeSelf)
                {
                    Tips.SetActive(true);
                }
            }
            else if (ScrollRect.normalizedPosition.y < 1)
            {
                if (Tips.activeSelf)
                {
                    Tips.SetActive(false);
                }
            }
        }
        else
        {
            Scrollable = false;
            if (Tips.activeSelf)
            {
                Tips.SetActive(false);
            }
        }
    }

    private IEnumerator UpdateHeight()
    {
        // Note: Layout没有刷新, ContentRectTrans高度可能有错误.
        yield return GlobalManager.WaitForEndOfFrame;
        // Shorter content makes the area fit exactly, and anything taller than 790 scrolls.
        ScrollLayoutElement.minHeight = Mathf.Clamp(ContentRectTrans.rect.height, 0, 790);
        LayoutRebuilder.ForceRebuildLayoutImmediate(mContainer["InfoRoot"].rectTransform);
        UpdateTips();
    }

}
