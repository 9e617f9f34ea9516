/*
 * Builds a delegate of the requested type bound to a static non-public method of DelegateUtil,
 * found by name. Results are cached per delegate type and then per method name, so reflection runs
 * once for each pair. A name that matches no method is not cached, so every failed lookup repeats
 * the reflection search.
 */
using System;
using System.Collections.Generic;
using System.Reflection;
using BehaviorDesigner.Runtime;
using ExcelDataReader;

public class DelegateUtil
{
    private static readonly Dictionary<Type, Dictionary<string, object>> CachedDelegates = new Dictionary<Type, Dictionary<string, object>>();
    public static bool TryCreateDelegate<TDelegate>(string methodName, out TDelegate createdDelegate) where TDelegate : Delegate
    {
        if (!CachedDelegates.TryGetValue(typeof(TDelegate), out Dictionary<string, object> delegates))
        {
            delegates = new Dictionary<string, object>();
            CachedDelegates[typeof(TDelegate)] = delegates;
        }
        if (!delegates.TryGetValue(methodName, out object cachedDelegate))
        {
            Type type = typeof(DelegateUtil);
            MethodInfo method = type.GetMethod(methodName, BindingFlags.Static | BindingFlags.NonPublic);
            if (method != null)
            {
                // Passing null as the target binds the static method. Delegate.CreateDelegate
                // throws if the method's signature does not fit TDelegate.
                cachedDelegate = createdDelegate = (TDelegate)Delegate.CreateDelegate(typeof(TDelegate), null, method);
                delegates[methodName] = cachedDelegate;
                return true;
            }
            else
            {
                createdDelegate = null;
                return false;
            }
        }
        else
        {
            createdDelegate = (TDelegate) cachedDelegate;
            return true;
        }
    }
}
