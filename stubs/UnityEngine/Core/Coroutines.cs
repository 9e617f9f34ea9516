// Stand-in for the Unity engine: coroutines and yield instructions. A coroutine runs to its first yield at
// once; `yield return null` resumes next frame (after Update), WaitForSeconds on scaled Time.time,
// WaitForSecondsRealtime on Time.realtimeSinceStartup (the stand-in's unscaled frame clock),
// WaitForEndOfFrame at the end of the frame, a nested IEnumerator or Coroutine when it finishes,
// CustomYieldInstruction (WaitUntil/WaitWhile) while keepWaiting. Coroutines stop with their object.
using System;
using System.Collections;
using System.Collections.Generic;

namespace UnityEngine
{
    public class YieldInstruction { }

    public sealed class Coroutine : YieldInstruction
    {
        internal MonoBehaviour m_Owner;
        internal IEnumerator m_Root;
        internal string m_MethodName;
        internal readonly Stack<IEnumerator> m_Stack = new Stack<IEnumerator>();
        internal bool m_Done, m_Stopped;
        internal Coroutines.Wait m_Wait;
        internal int m_ReadyFrame;
        internal float m_WaitUntil;
        internal AsyncOperation m_Async;
        internal List<Coroutine> m_Waiters;
        internal Coroutine() { }
    }

    public sealed class WaitForSeconds : YieldInstruction
    {
        internal float m_Seconds;
        public WaitForSeconds(float seconds) { m_Seconds = seconds; }
    }
    public sealed class WaitForEndOfFrame : YieldInstruction { }

    public abstract class CustomYieldInstruction : IEnumerator
    {
        public abstract bool keepWaiting { get; }
        public object Current => null;
        public bool MoveNext() => keepWaiting;
        public virtual void Reset() { }
    }
    public class WaitForSecondsRealtime : CustomYieldInstruction
    {
        private float m_WaitUntilTime = -1f;
        public float waitTime { get; set; }
        public WaitForSecondsRealtime(float time) { waitTime = time; }
        public override bool keepWaiting
        {
            get
            {
                if (m_WaitUntilTime < 0f) m_WaitUntilTime = Time.realtimeSinceStartup + waitTime;
                bool wait = Time.realtimeSinceStartup < m_WaitUntilTime;
                if (!wait) m_WaitUntilTime = -1f;
                return wait;
            }
        }
        public override void Reset() { m_WaitUntilTime = -1f; }
    }
    public sealed class WaitUntil : CustomYieldInstruction
    {
        private readonly Func<bool> m_Predicate;
        public WaitUntil(Func<bool> predicate) { m_Predicate = predicate; }
        public override bool keepWaiting => !m_Predicate();
    }
    public sealed class WaitWhile : CustomYieldInstruction
    {
        private readonly Func<bool> m_Predicate;
        public WaitWhile(Func<bool> predicate) { m_Predicate = predicate; }
        public override bool keepWaiting => m_Predicate();
    }

    /// <summary>The stand-in's coroutine scheduler (main thread only).</summary>
    internal static class Coroutines
    {
        internal enum Wait { None, NextFrame, Seconds, EndOfFrame, Coroutine, Async }
        private static readonly List<Coroutine> s_All = new List<Coroutine>();

        internal static void Clear() { s_All.Clear(); }

        internal static Coroutine Start(MonoBehaviour owner, IEnumerator routine, string methodName)
        {
            if (owner.m_Destroyed || (object)owner.m_GameObject == null || !owner.m_GameObject.activeInHierarchy)
            {
                Debug.LogError("Coroutine couldn't be started because the the game object '" + owner.name + "' is inactive!");
                return null;
            }
            var co = new Coroutine { m_Owner = owner, m_Root = routine, m_MethodName = methodName };
            co.m_Stack.Push(routine);
            s_All.Add(co);
            (owner.m_Coroutines ??= new List<Coroutine>()).Add(co);
            Step(co);
            return co;
        }

        private static void Step(Coroutine co)
        {
            while (true)
            {
                if (co.m_Stopped || co.m_Done) return;
                var top = co.m_Stack.Peek();
                bool moved;
                try { moved = top.MoveNext(); }
                catch (Exception e) { Debug.LogException(e, co.m_Owner); Finish(co); return; }
                if (co.m_Stopped) return;
                if (!moved)
                {
                    co.m_Stack.Pop();
                    if (co.m_Stack.Count == 0) { Finish(co); return; }
                    continue;
                }
                object cur = top.Current;
                switch (cur)
                {
                    case null:
                        co.m_Wait = Wait.NextFrame; co.m_ReadyFrame = Engine.FrameNumber + 1; return;
                    case WaitForSeconds w:
                        co.m_Wait = Wait.Seconds; co.m_ReadyFrame = Engine.FrameNumber + 1; co.m_WaitUntil = Time.time + w.m_Seconds; return;
                    case WaitForEndOfFrame _:
                        co.m_Wait = Wait.EndOfFrame; return;
                    case Coroutine c:
                        if (c.m_Done) continue;
                        co.m_Wait = Wait.Coroutine; (c.m_Waiters ??= new List<Coroutine>()).Add(co); return;
                    case AsyncOperation op:
                        if (op.isDone) continue;
                        co.m_Wait = Wait.Async; co.m_Async = op; return;
                    case IEnumerator e:
                        co.m_Stack.Push(e); continue;
                    default:
                        co.m_Wait = Wait.NextFrame; co.m_ReadyFrame = Engine.FrameNumber + 1; return;
                }
            }
        }

        private static void Finish(Coroutine co)
        {
            co.m_Done = true; co.m_Wait = Wait.None;
            s_All.Remove(co);
            co.m_Owner.m_Coroutines?.Remove(co);
            if (co.m_Waiters != null)
                foreach (var w in co.m_Waiters.ToArray()) if (!w.m_Stopped && !w.m_Done && w.m_Wait == Wait.Coroutine) { w.m_Wait = Wait.None; Step(w); }
        }

        private static void Kill(Coroutine co)
        {
            co.m_Stopped = true; co.m_Wait = Wait.None;
            s_All.Remove(co);
            co.m_Owner.m_Coroutines?.Remove(co);
        }

        internal static void RunUpdatePhase()
        {
            foreach (var co in s_All.ToArray())
            {
                if (co.m_Stopped || co.m_Done) continue;
                if (co.m_Owner.m_Destroyed) { Kill(co); continue; }
                bool ready = co.m_Wait switch
                {
                    Wait.NextFrame => Engine.FrameNumber >= co.m_ReadyFrame,
                    Wait.Seconds => Engine.FrameNumber >= co.m_ReadyFrame && Time.time >= co.m_WaitUntil,
                    Wait.Async => co.m_Async.isDone,
                    _ => false,
                };
                if (ready) { co.m_Wait = Wait.None; Step(co); }
            }
        }

        internal static void RunEndOfFrame()
        {
            foreach (var co in s_All.ToArray())
            {
                if (co.m_Stopped || co.m_Done || co.m_Wait != Wait.EndOfFrame) continue;
                if (co.m_Owner.m_Destroyed) { Kill(co); continue; }
                co.m_Wait = Wait.None; Step(co);
            }
        }

        internal static void Stop(MonoBehaviour owner, IEnumerator routine)
        {
            if (routine == null || owner.m_Coroutines == null) return;
            foreach (var co in owner.m_Coroutines.ToArray()) if (ReferenceEquals(co.m_Root, routine)) Kill(co);
        }
        internal static void Stop(MonoBehaviour owner, Coroutine routine)
        {
            if (routine == null) return;
            if (!routine.m_Done && !routine.m_Stopped) Kill(routine);
        }
        internal static void Stop(MonoBehaviour owner, string methodName)
        {
            if (owner.m_Coroutines == null) return;
            foreach (var co in owner.m_Coroutines.ToArray()) if (co.m_MethodName == methodName) Kill(co);
        }
        internal static void StopAll(MonoBehaviour owner)
        {
            if (owner.m_Coroutines == null) return;
            foreach (var co in owner.m_Coroutines.ToArray()) Kill(co);
        }
    }
}
