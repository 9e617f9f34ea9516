// Stand-in for the DOTween tween library: tweens, tweeners and sequences. A tween plays by itself
// from the frame after it is made (on the frame loop, see TweenManager), waits its delay, takes its
// start value when it starts, eases to its end value and fires its callbacks (OnStart, OnUpdate,
// OnComplete, OnRewind). It is killed on completion unless SetAutoKill(false). Tweens in a
// Sequence are driven by the sequence and start when the sequence reaches them.
using System;
using System.Collections.Generic;
using UnityEngine;

namespace DG.Tweening
{
    public abstract class Tween
    {
        public object target;
        public object id;
        public float timeScale = 1f;

        internal float duration;
        internal float delay;
        internal int loops = 1;
        internal LoopType loopType = LoopType.Restart;
        internal Ease easeType = Ease.OutQuad;
        internal bool autoKill = true;
        internal bool isIndependentUpdate;
        internal bool active = true;
        internal bool isPlaying = true;
        internal bool isBackwards;
        internal bool isComplete;
        internal bool startupDone;
        internal bool playedOnce;
        internal bool delayComplete;
        internal float elapsedDelay;
        internal float fullPosition;
        internal Sequence sequenceParent;

        internal TweenCallback onStart, onUpdate, onComplete, onRewind;

        internal float FullDuration => loops < 0 ? float.PositiveInfinity : duration * loops;

        /// <summary>Takes the start values (once, when the tween first starts).</summary>
        internal abstract void Startup();

        /// <summary>Sets the values for a time inside one loop, 0..duration.</summary>
        internal abstract void Apply(float loopTime);

        internal void DoStartup()
        {
            startupDone = true;
            Startup();
        }

        internal void RenderFull(float full)
        {
            fullPosition = full;
            float t;
            if (duration <= 0f)
            {
                t = 0f;
            }
            else
            {
                int loopIndex = (int)Math.Floor(full / duration);
                t = full - loopIndex * duration;
                if (loops >= 0 && loopIndex >= loops)
                {
                    loopIndex = loops - 1;
                    t = duration;
                }
                // LoopType.Incremental plays like Restart here, whereas DOTween adds each loop's
                // change on top of where the previous loop ended.
                if (loopType == LoopType.Yoyo && (loopIndex & 1) == 1)
                    t = duration - t;
            }
            Apply(t);
        }

        /// <summary>One frame of a tween that is not in a sequence.</summary>
        internal void Update(float deltaTime)
        {
            if (!active || !isPlaying || sequenceParent != null)
                return;
            if (IsTargetDestroyed())
            {
                Kill();
                return;
            }
            float dt = deltaTime * timeScale;
            if (!delayComplete)
            {
                if (isBackwards)
                    return;
                elapsedDelay += dt;
                if (elapsedDelay < delay)
                    return;
                dt = elapsedDelay - delay;
                delayComplete = true;
            }
            if (!startupDone)
                DoStartup();
            if (!playedOnce)
            {
                playedOnce = true;
                Fire(onStart);
            }
            Goto(fullPosition + (isBackwards ? -dt : dt));
        }

        void Goto(float to)
        {
            float total = FullDuration;
            if (!isBackwards && to >= total)
            {
                RenderFull(total);
                isComplete = true;
                isPlaying = false;
                Fire(onUpdate);
                Fire(onComplete);
                if (autoKill && active)
                    Kill();
            }
            else if (isBackwards && to <= 0f)
            {
                RenderFull(0f);
                isComplete = false;
                isPlaying = false;
                Fire(onUpdate);
                Fire(onRewind);
            }
            else
            {
                RenderFull(Math.Max(0f, to));
                isComplete = false;
                Fire(onUpdate);
            }
        }

        /// <summary>Moves a tween inside a sequence to a local time (its delay included).</summary>
        internal void NestedGoto(float local)
        {
            if (!active)
                return;
            float afterDelay = local - delay;
            if (afterDelay < 0f)
            {
                if (startupDone)
                {
                    RenderFull(0f);
                    isComplete = false;
                }
                return;
            }
            if (!startupDone)
                DoStartup();
            if (!playedOnce)
            {
                playedOnce = true;
                Fire(onStart);
            }
            float total = FullDuration;
            RenderFull(Math.Min(afterDelay, total));
            Fire(onUpdate);
            if (afterDelay >= total)
            {
                if (!isComplete)
                {
                    isComplete = true;
                    Fire(onComplete);
                }
            }
            else
            {
                isComplete = false;
            }
        }

        bool IsTargetDestroyed()
        {
            return target is UnityEngine.Object unityObject && unityObject == null;
        }

        internal static void Fire(TweenCallback callback)
        {
            if (callback == null)
                return;
            try
            {
                callback();
            }
            catch (Exception ex)
            {
                Debug.LogException(ex);
            }
        }

        #region control
        public void Kill(bool complete = false)
        {
            if (!active || sequenceParent != null)
                return;
            if (complete)
            {
                Complete();
                if (!active)
                    return;
            }
            active = false;
            isPlaying = false;
            TweenManager.Remove(this);
            OnKilled();
        }

        internal virtual void OnKilled()
        {
        }

        public void Complete()
        {
            if (!active || sequenceParent != null || loops < 0)
                return;
            if (isComplete && fullPosition >= FullDuration)
                return;
            if (!startupDone)
                DoStartup();
            if (!playedOnce)
            {
                playedOnce = true;
                Fire(onStart);
            }
            delayComplete = true;
            isBackwards = false;
            Goto(FullDuration);
        }

        internal void Rewind(bool includeDelay)
        {
            if (!active || sequenceParent != null)
                return;
            isPlaying = false;
            isBackwards = false;
            isComplete = false;
            if (includeDelay)
            {
                delayComplete = delay <= 0f;
                elapsedDelay = 0f;
            }
            if (startupDone)
            {
                bool moved = fullPosition > 0f;
                RenderFull(0f);
                if (moved)
                    Fire(onRewind);
            }
        }

        public void Restart(bool includeDelay = true, float changeDelayTo = -1f)
        {
            if (!active || sequenceParent != null)
                return;
            if (changeDelayTo >= 0f)
                delay = changeDelayTo;
            Rewind(includeDelay);
            isPlaying = true;
        }

        public void PlayForward()
        {
            if (!active || sequenceParent != null)
                return;
            isBackwards = false;
            if (!isComplete)
                isPlaying = true;
        }

        public void PlayBackwards()
        {
            if (!active || sequenceParent != null)
                return;
            isBackwards = true;
            if (startupDone && fullPosition > 0f)
                isPlaying = true;
        }

        public bool IsPlaying() => active && isPlaying;
        #endregion
    }

    public abstract class Tweener : Tween
    {
    }

    /// <summary>A tweener that eases a value from its start value (read on start) to an end value.</summary>
    public sealed class TweenerCore<T> : Tweener
    {
        readonly DOGetter<T> getter;
        readonly DOSetter<T> setter;
        readonly Func<T, T, float, T> lerp;
        public T startValue;
        public T endValue;

        internal TweenerCore(DOGetter<T> getter, DOSetter<T> setter, T endValue, float duration, Func<T, T, float, T> lerp)
        {
            this.getter = getter;
            this.setter = setter;
            this.endValue = endValue;
            this.duration = Math.Max(0f, duration);
            this.lerp = lerp;
        }

        internal override void Startup()
        {
            startValue = getter();
        }

        internal override void Apply(float loopTime)
        {
            if (target is UnityEngine.Object unityObject && unityObject == null)
                return;
            float progress = EaseManager.Evaluate(easeType, loopTime, duration);
            setter(lerp(startValue, endValue, progress));
        }
    }

    public sealed class Sequence : Tween
    {
        readonly List<(float at, Tween tween)> items = new List<(float, Tween)>();
        readonly List<(float at, TweenCallback callback)> callbacks = new List<(float, TweenCallback)>();
        float lastInsertAt;
        float lastAppliedTime = -1f;

        internal Sequence()
        {
            easeType = Ease.Linear;
        }

        public Sequence Append(Tween t) => Insert(duration, t);

        public Sequence Join(Tween t) => Insert(lastInsertAt, t);

        public Sequence Insert(float atPosition, Tween t)
        {
            if (t == null || !t.active || t.sequenceParent != null)
                return this;
            TweenManager.Remove(t);
            t.sequenceParent = this;
            t.isPlaying = false;
            if (t.loops < 0)
                t.loops = 1;
            items.Add((atPosition, t));
            items.Sort((a, b) => a.at.CompareTo(b.at));
            lastInsertAt = atPosition;
            duration = Math.Max(duration, atPosition + t.delay + t.FullDuration);
            return this;
        }

        public Sequence InsertCallback(float atPosition, TweenCallback callback)
        {
            callbacks.Add((atPosition, callback));
            duration = Math.Max(duration, atPosition);
            return this;
        }

        internal override void Startup()
        {
            lastAppliedTime = -1f;
        }

        internal override void Apply(float loopTime)
        {
            float time = easeType == Ease.Linear || duration <= 0f
                ? loopTime
                : EaseManager.Evaluate(easeType, loopTime, duration) * duration;
            float previous = lastAppliedTime;
            bool forward = time >= previous;
            if (forward)
            {
                for (int i = 0; i < items.Count; i++)
                    ApplyItem(items[i], time);
            }
            else
            {
                for (int i = items.Count - 1; i >= 0; i--)
                    ApplyItem(items[i], time);
            }
            lastAppliedTime = time;
            if (forward)
            {
                foreach (var (at, callback) in callbacks.ToArray())
                {
                    if ((previous < at && at <= time) || (at <= 0f && previous < 0f))
                        Fire(callback);
                }
            }
        }

        static void ApplyItem((float at, Tween tween) item, float time)
        {
            float local = time - item.at;
            if (local < 0f)
            {
                if (item.tween.startupDone)
                    item.tween.NestedGoto(0f);
                return;
            }
            item.tween.NestedGoto(Math.Min(local, item.tween.delay + item.tween.FullDuration));
        }

        internal override void OnKilled()
        {
            foreach (var (_, tween) in items)
            {
                tween.active = false;
                tween.isPlaying = false;
            }
        }
    }
}
