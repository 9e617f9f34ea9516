// Stand-in for NGUI's tween components (UITweener, TweenAlpha, TweenRotation) placed on UI
// objects in prefabs. When enabled a tweener plays once from 'from' to 'to' over 'duration' after
// 'delay' (on the frame loop), then disables itself and calls the callback set with SetOnFinished.
using System;
using UnityEngine;
using UnityEngine.UI;

public abstract class UITweener : MonoBehaviour
{
    public float delay;
    public float duration = 1f;
    public bool ignoreTimeScale = true;

    float elapsed;
    Action onFinished;

    /// <summary>Replaces the callback run when the tween finishes.</summary>
    public void SetOnFinished(Action callback)
    {
        onFinished = callback;
    }

    float tweenFactor;

    protected virtual void OnEnable()
    {
        elapsed = 0f;
        tweenFactor = 0f;
        Sample(0f);
    }

    protected virtual void Update()
    {
        elapsed += ignoreTimeScale ? Time.unscaledDeltaTime : Time.deltaTime;
        if (elapsed < delay)
            return;
        tweenFactor = duration > 0f ? Mathf.Clamp01((elapsed - delay) / duration) : 1f;
        Sample(tweenFactor);
        if (tweenFactor >= 1f)
        {
            enabled = false;
            onFinished?.Invoke();
        }
    }

    protected abstract void Sample(float factor);
}

public class TweenAlpha : UITweener
{
    public float from = 1f;
    public float to = 1f;

    protected override void Sample(float factor)
    {
        float alpha = Mathf.Lerp(from, to, factor);
        var group = GetComponent<CanvasGroup>();
        if (group != null)
        {
            group.alpha = alpha;
            return;
        }
        var graphic = GetComponent<Graphic>();
        if (graphic != null)
        {
            Color c = graphic.color;
            c.a = alpha;
            graphic.color = c;
        }
    }
}

public class TweenRotation : UITweener
{
    public Vector3 from;
    public Vector3 to;

    protected override void Sample(float factor)
    {
        transform.localRotation = Quaternion.Euler(Vector3.Lerp(from, to, factor));
    }
}
