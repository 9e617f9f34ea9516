// Stand-in for the DOTween tween library: keeps the playing tweens and advances them once a frame
// from a hidden component on the engine's frame loop (scaled time, or unscaled time for tweens set
// with SetUpdate(true)). The engine's Reset drops every tween.
using System;
using System.Collections.Generic;
using UnityEngine;

namespace DG.Tweening
{
    internal static class TweenManager
    {
        static readonly List<Tween> tweens = new List<Tween>();
        static DOTweenComponent driver;

        static TweenManager()
        {
            Engine.OnReset += () =>
            {
                foreach (Tween tween in tweens.ToArray())
                {
                    tween.active = false;
                    tween.isPlaying = false;
                }
                tweens.Clear();
                driver = null;
            };
        }

        internal static IReadOnlyList<Tween> All => tweens;

        internal static void Add(Tween tween)
        {
            tweens.Add(tween);
            EnsureDriver();
        }

        internal static void Remove(Tween tween)
        {
            tweens.Remove(tween);
        }

        internal static void PauseTween(Tween tween) => tween.isPlaying = false;

        internal static void PlayTween(Tween tween)
        {
            if (tween.active && tween.sequenceParent == null && !(tween.isComplete && !tween.isBackwards))
                tween.isPlaying = true;
        }

        internal static void EnsureDriver()
        {
            if (driver != null)
                return;
            var go = new GameObject("[DOTween]");
            go.hideFlags = HideFlags.HideAndDontSave;
            UnityEngine.Object.DontDestroyOnLoad(go);
            driver = go.AddComponent<DOTweenComponent>();
        }

        internal static void Update()
        {
            if (tweens.Count == 0)
                return;
            foreach (Tween tween in tweens.ToArray())
            {
                try
                {
                    tween.Update(tween.isIndependentUpdate ? Time.unscaledDeltaTime : Time.deltaTime);
                }
                catch (Exception ex)
                {
                    Debug.LogException(ex);
                }
            }
        }
    }

    /// <summary>The hidden component that drives the tweens each frame.</summary>
    public sealed class DOTweenComponent : MonoBehaviour
    {
        void Update()
        {
            TweenManager.Update();
        }
    }
}
