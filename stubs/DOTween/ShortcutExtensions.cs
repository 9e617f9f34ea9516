// Stand-in for the DOTween tween library: the DO... shortcuts the game calls, on transforms,
// cameras, canvas groups, UI graphics (Image, TextMesh Pro text...) and sprite renderers. The
// tween's target is the component.
using System;
using UnityEngine;
using UnityEngine.UI;

namespace DG.Tweening
{
    public static class ShortcutExtensions
    {
        static float Lerp(float a, float b, float t) => a + (b - a) * t;

        #region Transform
        public static Tweener DOLocalMove(this Transform target, Vector3 endValue, float duration, bool snapping = false)
        {
            var t = DOTween.Create(() => target.localPosition, v => target.localPosition = Snap(v, snapping), endValue, duration, Vector3.LerpUnclamped);
            t.target = target;
            return t;
        }

        public static Tweener DOLocalMoveY(this Transform target, float endValue, float duration, bool snapping = false)
        {
            var t = DOTween.Create(() => target.localPosition.y, v =>
            {
                Vector3 p = target.localPosition;
                p.y = snapping ? Mathf.Round(v) : v;
                target.localPosition = p;
            }, endValue, duration, Lerp);
            t.target = target;
            return t;
        }

        public static Tweener DOScale(this Transform target, float endValue, float duration)
        {
            return target.DOScale(new Vector3(endValue, endValue, endValue), duration);
        }

        public static Tweener DOScale(this Transform target, Vector3 endValue, float duration)
        {
            var t = DOTween.Create(() => target.localScale, v => target.localScale = v, endValue, duration, Vector3.LerpUnclamped);
            t.target = target;
            return t;
        }

        /// <summary>Moves to endValue while jumping numJumps times jumpPower high (on local Y).</summary>
        public static Sequence DOLocalJump(this Transform target, Vector3 endValue, float jumpPower, int numJumps, float duration, bool snapping = false)
        {
            if (numJumps < 1) numJumps = 1;
            Vector3 start = default(Vector3);
            var move = DOTween.Create(() => 0f, p =>
            {
                Vector3 v = Vector3.LerpUnclamped(start, endValue, p);
                float jumpPhase = p * numJumps;
                float inJump = jumpPhase - (float)Math.Floor(jumpPhase);
                if (p < 1f)
                    v.y += jumpPower * 4f * inJump * (1f - inJump);
                target.localPosition = Snap(v, snapping);
            }, 1f, duration, Lerp);
            move.easeType = Ease.Linear;
            move.onStart = () => start = target.localPosition;
            move.target = target;
            Sequence sequence = DOTween.Sequence();
            sequence.target = target;
            sequence.Append(move);
            return sequence;
        }

        static Vector3 Snap(Vector3 v, bool snapping)
        {
            return snapping ? new Vector3(Mathf.Round(v.x), Mathf.Round(v.y), Mathf.Round(v.z)) : v;
        }
        #endregion

        #region Camera
        /// <summary>Shakes the camera's local position, fading out, and puts it back at the end.</summary>
        public static Tweener DOShakePosition(this Camera target, float duration, float strength = 3f, int vibrato = 10, float randomness = 90f, bool fadeOut = true)
        {
            Transform transform = target.transform;
            Vector3 origin = default(Vector3);
            // The randomness argument is never read: each step draws offsets uniformly within plus
            // or minus power, whereas DOTween uses randomness to vary the direction of the shake.
            var random = new System.Random();
            int lastStep = -1;
            Vector3 offset = Vector3.zero;
            var t = DOTween.Create(() => 0f, p =>
            {
                if (p >= 1f)
                {
                    transform.localPosition = origin;
                    return;
                }
                int step = (int)(p * Math.Max(1, vibrato));
                if (step != lastStep)
                {
                    lastStep = step;
                    float power = strength * (fadeOut ? 1f - p : 1f);
                    offset = new Vector3((float)(random.NextDouble() * 2 - 1), (float)(random.NextDouble() * 2 - 1), 0f) * power;
                }
                transform.localPosition = origin + offset;
            }, 1f, duration, Lerp);
            t.easeType = Ease.Linear;
            t.onStart = () => origin = transform.localPosition;
            t.target = target;
            return t;
        }
        #endregion

        #region UI and renderers
        public static Tweener DOFade(this CanvasGroup target, float endValue, float duration)
        {
            var t = DOTween.Create(() => target.alpha, v => target.alpha = v, endValue, duration, Lerp);
            t.target = target;
            return t;
        }

        public static Tweener DOFade(this Graphic target, float endValue, float duration)
        {
            var t = DOTween.Create(() => target.color.a, v =>
            {
                Color c = target.color;
                c.a = v;
                target.color = c;
            }, endValue, duration, Lerp);
            t.target = target;
            return t;
        }

        public static Tweener DOColor(this Graphic target, Color endValue, float duration)
        {
            var t = DOTween.Create(() => target.color, v => target.color = v, endValue, duration, Color.LerpUnclamped);
            t.target = target;
            return t;
        }

        public static Tweener DOFade(this SpriteRenderer target, float endValue, float duration)
        {
            var t = DOTween.Create(() => target.color.a, v =>
            {
                Color c = target.color;
                c.a = v;
                target.color = c;
            }, endValue, duration, Lerp);
            t.target = target;
            return t;
        }
        #endregion
    }
}
