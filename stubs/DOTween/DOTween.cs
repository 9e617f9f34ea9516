// Stand-in for the DOTween tween library: the static entry point (Init, Sequence, TweensById).
using System;
using System.Collections.Generic;
using UnityEngine;

namespace DG.Tweening
{
    public interface IDOTweenInit
    {
    }

    public static class DOTween
    {
        sealed class InitResult : IDOTweenInit { }

        const Ease DefaultEaseType = Ease.OutQuad;

        /// <summary>
        /// Init ignores its three settings here and only makes sure the driver exists, whereas
        /// DOTween applies the recycling, safe mode and log behaviour they set.
        /// </summary>
        public static IDOTweenInit Init(bool? recycleAllByDefault = null, bool? useSafeMode = null, LogBehaviour? logBehaviour = null)
        {
            TweenManager.EnsureDriver();
            return new InitResult();
        }

        public static Sequence Sequence()
        {
            var sequence = new Sequence();
            TweenManager.Add(sequence);
            return sequence;
        }

        internal static TweenerCore<T> Create<T>(DOGetter<T> getter, DOSetter<T> setter, T endValue, float duration, Func<T, T, float, T> lerp)
        {
            var tweener = new TweenerCore<T>(getter, setter, endValue, duration, lerp)
            {
                easeType = DefaultEaseType,
            };
            TweenManager.Add(tweener);
            return tweener;
        }

        public static List<Tween> TweensById(object id, bool playingOnly = false, List<Tween> fillableList = null)
        {
            List<Tween> result = fillableList ?? new List<Tween>();
            foreach (Tween tween in TweenManager.All)
            {
                if (tween.active && Equals(tween.id, id) && (!playingOnly || tween.isPlaying))
                    result.Add(tween);
            }
            return result;
        }
    }
}
