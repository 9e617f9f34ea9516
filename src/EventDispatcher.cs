/*
 * Routes game messages from senders to subscribed callbacks through one shared map from key
 * objects to delegate lists, guarded by a lock. Every public overload wraps the three private
 * helpers: Add, Remove and GetListeners. Broadcast takes a copy of the key's listeners under the
 * lock, then calls them outside it in subscription order. It checks each delegate's type against
 * the broadcast's argument types and logs a warning for any that do not fit. An exception thrown
 * by a listener leaves Broadcast and skips the listeners after it.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Game-wide message hub. Listeners subscribe under an event key (a string from Events and its
/// groups, or an Events.EventType) with an Action of 0 to 5 typed arguments; Broadcast calls every
/// listener of the key whose Action takes the broadcast argument types. String keys and EventType
/// keys never reach each other. The listener list is copied before the calls, so listeners may add
/// or remove listeners while they run.
/// </summary>
public static class EventDispatcher
{
    /// <summary>
    /// Keys are boxed as object, so a string and an Events.EventType value never compare equal even
    /// when they look alike.
    /// </summary>
    private static readonly Dictionary<object, List<Delegate>> mListenerMap = new Dictionary<object, List<Delegate>>();

    /// <summary>
    /// Null listeners are ignored. The same delegate added twice is stored twice and called twice
    /// per broadcast.
    /// </summary>
    private static void Add(object eventKey, Delegate listener)
    {
        if (listener == null)
        {
            return;
        }
        lock (mListenerMap)
        {
            if (!mListenerMap.TryGetValue(eventKey, out List<Delegate> list))
            {
                list = new List<Delegate>();
                mListenerMap[eventKey] = list;
            }
            list.Add(listener);
        }
    }

    /// <summary>
    /// List.Remove drops only the first equal delegate, so a listener added twice needs two
    /// removals. An emptied list is removed from the map so GetListeners returns null.
    /// </summary>
    private static void Remove(object eventKey, Delegate listener)
    {
        if (listener == null)
        {
            return;
        }
        lock (mListenerMap)
        {
            if (mListenerMap.TryGetValue(eventKey, out List<Delegate> list))
            {
                list.Remove(listener);
                if (list.Count == 0)
                {
                    mListenerMap.Remove(eventKey);
                }
            }
        }
    }

    private static Delegate[] GetListeners(object eventKey)
    {
        lock (mListenerMap)
        {
            if (mListenerMap.TryGetValue(eventKey, out List<Delegate> list))
            {
                // The copy is taken under the lock, and the caller iterates it after the lock is
                // released; a listener removed during a broadcast still gets that broadcast.
                return list.ToArray();
            }
        }
        return null;
    }

    private static void WarnMismatch(object eventKey, Delegate listener)
    {
        // Names the listener's method and the key so a subscriber whose Action arity or types
        // differ from the broadcast can be found.
        Debug.LogWarningFormat("EventDispatcher: listener {0} of \"{1}\" does not take the broadcast arguments.", listener.Method.Name, eventKey);
    }

    public static void AddListener(string eventType, Action listener)
    {
        Add(eventType, listener);
    }

    public static void RemoveListener(string eventType, Action listener)
    {
        Remove(eventType, listener);
    }

    public static void Broadcast(string eventType)
    {
        Delegate[] listeners = GetListeners(eventType);
        if (listeners == null)
        {
            return;
        }
        foreach (Delegate listener in listeners)
        {
            // Only an exact Action matches; a listener subscribed under this key with arguments is
            // warned about, not called.
            if (listener is Action action)
            {
                action();
            }
            else
            {
                WarnMismatch(eventType, listener);
            }
        }
    }

    public static void AddListener<T1>(string eventType, Action<T1> listener)
    {
        Add(eventType, listener);
    }

    public static void RemoveListener<T1>(string eventType, Action<T1> listener)
    {
        Remove(eventType, listener);
    }

    public static void Broadcast<T1>(string eventType, T1 arg1)
    {
        Delegate[] listeners = GetListeners(eventType);
        if (listeners == null)
        {
            return;
        }
        foreach (Delegate listener in listeners)
        {
            // The type test honours delegate variance: an Action<object> listener receives
            // Broadcast<string>, but an Action<long> listener does not receive Broadcast<int>,
            // since value types have no variance.
            if (listener is Action<T1> action)
            {
                // T1 is inferred at the call site, so Broadcast(key, 5) uses int even when
                // listeners expect another numeric type.
                action(arg1);
            }
            else
            {
                WarnMismatch(eventType, listener);
            }
        }
    }

    public static void AddListener<T1, T2>(string eventType, Action<T1, T2> listener)
    {
        Add(eventType, listener);
    }

    public static void RemoveListener<T1, T2>(string eventType, Action<T1, T2> listener)
    {
        Remove(eventType, listener);
    }

    public static void Broadcast<T1, T2>(string eventType, T1 arg1, T2 arg2)
    {
        Delegate[] listeners = GetListeners(eventType);
        if (listeners == null)
        {
            return;
        }
        foreach (Delegate listener in listeners)
        {
            // Argument order and types must match exactly. Action<int, string> and Action<string,
            // int> are different types and miss each other.
            if (listener is Action<T1, T2> action)
            {
                action(arg1, arg2);
            }
            else
            {
                WarnMismatch(eventType, listener);
            }
        }
    }

    public static void AddListener<T1, T2, T3>(string eventType, Action<T1, T2, T3> listener)
    {
        Add(eventType, listener);
    }

    public static void RemoveListener<T1, T2, T3>(string eventType, Action<T1, T2, T3> listener)
    {
        Remove(eventType, listener);
    }

    public static void Broadcast<T1, T2, T3>(string eventType, T1 arg1, T2 arg2, T3 arg3)
    {
        Delegate[] listeners = GetListeners(eventType);
        if (listeners == null)
        {
            return;
        }
        foreach (Delegate listener in listeners)
        {
            if (listener is Action<T1, T2, T3> action)
            {
                action(arg1, arg2, arg3);
            }
            else
            {
                WarnMismatch(eventType, listener);
            }
        }
    }

    public static void AddListener<T1, T2, T3, T4>(string eventType, Action<T1, T2, T3, T4> listener)
    {
        Add(eventType, listener);
    }

    public static void RemoveListener<T1, T2, T3, T4>(string eventType, Action<T1, T2, T3, T4> listener)
    {
        Remove(eventType, listener);
    }

    public static void Broadcast<T1, T2, T3, T4>(string eventType, T1 arg1, T2 arg2, T3 arg3, T4 arg4)
    {
        Delegate[] listeners = GetListeners(eventType);
        if (listeners == null)
        {
            return;
        }
        foreach (Delegate listener in listeners)
        {
            if (listener is Action<T1, T2, T3, T4> action)
            {
                action(arg1, arg2, arg3, arg4);
            }
            else
            {
                WarnMismatch(eventType, listener);
            }
        }
    }

    public static void AddListener<T1, T2, T3, T4, T5>(string eventType, Action<T1, T2, T3, T4, T5> listener)
    {
        Add(eventType, listener);
    }

    public static void RemoveListener<T1, T2, T3, T4, T5>(string eventType, Action<T1, T2, T3, T4, T5> listener)
    {
        Remove(eventType, listener);
    }

    public static void Broadcast<T1, T2, T3, T4, T5>(string eventType, T1 arg1, T2 arg2, T3 arg3, T4 arg4, T5 arg5)
    {
        Delegate[] listeners = GetListeners(eventType);
        if (listeners == null)
        {
            return;
        }
        foreach (Delegate listener in listeners)
        {
            if (listener is Action<T1, T2, T3, T4, T5> action)
            {
                action(arg1, arg2, arg3, arg4, arg5);
            }
            else
            {
                WarnMismatch(eventType, listener);
            }
        }
    }

    /// <summary>
    /// Enum keys share the same map and lock as string keys but form their own entries.
    /// </summary>
    public static void AddListener(Events.EventType eventType, Action listener)
    {
        Add(eventType, listener);
    }

    public static void RemoveListener(Events.EventType eventType, Action listener)
    {
        Remove(eventType, listener);
    }

    public static void Broadcast(Events.EventType eventType)
    {
        Delegate[] listeners = GetListeners(eventType);
        if (listeners == null)
        {
            return;
        }
        foreach (Delegate listener in listeners)
        {
            // Enum-keyed listeners follow the same matching and warning rules as the string-keyed
            // overloads.
            if (listener is Action action)
            {
                action();
            }
            else
            {
                WarnMismatch(eventType, listener);
            }
        }
    }

    public static void AddListener<T1>(Events.EventType eventType, Action<T1> listener)
    {
        Add(eventType, listener);
    }

    public static void RemoveListener<T1>(Events.EventType eventType, Action<T1> listener)
    {
        Remove(eventType, listener);
    }

    public static void Broadcast<T1>(Events.EventType eventType, T1 arg1)
    {
        Delegate[] listeners = GetListeners(eventType);
        if (listeners == null)
        {
            return;
        }
        foreach (Delegate listener in listeners)
        {
            // Variance applies here as well: a reference-typed argument reaches listeners declared
            // with a base type.
            if (listener is Action<T1> action)
            {
                action(arg1);
            }
            else
            {
                WarnMismatch(eventType, listener);
            }
        }
    }

    public static void AddListener<T1, T2>(Events.EventType eventType, Action<T1, T2> listener)
    {
        Add(eventType, listener);
    }

    public static void RemoveListener<T1, T2>(Events.EventType eventType, Action<T1, T2> listener)
    {
        Remove(eventType, listener);
    }

    public static void Broadcast<T1, T2>(Events.EventType eventType, T1 arg1, T2 arg2)
    {
        Delegate[] listeners = GetListeners(eventType);
        if (listeners == null)
        {
            return;
        }
        foreach (Delegate listener in listeners)
        {
            if (listener is Action<T1, T2> action)
            {
                action(arg1, arg2);
            }
            else
            {
                WarnMismatch(eventType, listener);
            }
        }
    }

    public static void AddListener<T1, T2, T3>(Events.EventType eventType, Action<T1, T2, T3> listener)
    {
        Add(eventType, listener);
    }

    public static void RemoveListener<T1, T2, T3>(Events.EventType eventType, Action<T1, T2, T3> listener)
    {
        Remove(eventType, listener);
    }

    public static void Broadcast<T1, T2, T3>(Events.EventType eventType, T1 arg1, T2 arg2, T3 arg3)
    {
        Delegate[] listeners = GetListeners(eventType);
        if (listeners == null)
        {
            return;
        }
        foreach (Delegate listener in listeners)
        {
            if (listener is Action<T1, T2, T3> action)
            {
                action(arg1, arg2, arg3);
            }
            else
            {
                WarnMismatch(eventType, listener);
            }
        }
    }

    public static void AddListener<T1, T2, T3, T4>(Events.EventType eventType, Action<T1, T2, T3, T4> listener)
    {
        Add(eventType, listener);
    }

    public static void RemoveListener<T1, T2, T3, T4>(Events.EventType eventType, Action<T1, T2, T3, T4> listener)
    {
        Remove(eventType, listener);
    }

    public static void Broadcast<T1, T2, T3, T4>(Events.EventType eventType, T1 arg1, T2 arg2, T3 arg3, T4 arg4)
    {
        Delegate[] listeners = GetListeners(eventType);
        if (listeners == null)
        {
            return;
        }
        foreach (Delegate listener in listeners)
        {
            if (listener is Action<T1, T2, T3, T4> action)
            {
                action(arg1, arg2, arg3, arg4);
            }
            else
            {
                WarnMismatch(eventType, listener);
            }
        }
    }

    public static void AddListener<T1, T2, T3, T4, T5>(Events.EventType eventType, Action<T1, T2, T3, T4, T5> listener)
    {
        Add(eventType, listener);
    }

    public static void RemoveListener<T1, T2, T3, T4, T5>(Events.EventType eventType, Action<T1, T2, T3, T4, T5> listener)
    {
        Remove(eventType, listener);
    }

    /// <summary>
    /// The five-argument form is the largest arity; listeners needing more arguments cannot
    /// subscribe through this class.
    /// </summary>
    public static void Broadcast<T1, T2, T3, T4, T5>(Events.EventType eventType, T1 arg1, T2 arg2, T3 arg3, T4 arg4, T5 arg5)
    {
        Delegate[] listeners = GetListeners(eventType);
        if (listeners == null)
        {
            return;
        }
        foreach (Delegate listener in listeners)
        {
            // A listener of any other arity under this key is warned about and skipped, and the
            // loop goes on to the next one.
            if (listener is Action<T1, T2, T3, T4, T5> action)
            {
                action(arg1, arg2, arg3, arg4, arg5);
            }
            else
            {
                WarnMismatch(eventType, listener);
            }
        }
    }
}
